using System.Collections.Generic;

using UnityEngine;
namespace Hints
{
    /// asset for level hints.
    public class LevelHintAsset : ScriptableObject
    {
        /// List of level hints
        public List<LevelHint> levelHints = new List<LevelHint>();
    }

}
