using System;
using System.Collections.Generic;
using UnityEngine;

namespace Hints
{
    /// <summary>
    /// LevelHint that contains info about all hints in one level.
    /// </summary>
    [Serializable]
    public class LevelHint
    {
        /// <summary>
        /// List of hints for this level.
        /// </summary>
        public List<StepHint> stepHints = new List<StepHint>();
        /// <summary>
        /// Level name for this level.
        /// </summary>
        public string levelName;

        /// <summary>
        /// Vreates level hint instance.
        /// </summary>
        public LevelHint()
        {
            levelName = "level00";
        }

        /// <summary>
        /// Serializable scruture for the hint in level.
        /// </summary>
        [Serializable]
        public class StepHint
        {
            public string hint_text;
            public int step_number;
            public int hint_id;
            public HintType hintType; //The type of icon to display.
        }

        /// <summary>
        /// The types of hint icons.
        /// </summary>
        public enum HintType
        {
            None,
            Info,
            Search,
            Patrol,
            Accident,
            Drowning,
            Fire,
            SinkingBoat,
            Emergency,
            Rescue,
            Hospital,
            Finish,
            HurryUp,
        }

    }
}
