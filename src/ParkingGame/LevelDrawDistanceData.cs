using UnityEngine;
using AndroidTools;

namespace ParkingGame {
    /// <summary>
    /// Serializable data that ties a level mode to a draw distance and a forceDistanceOnAllQuality
    /// flag.
    /// </summary>
    [System.Serializable]
    public class LevelDrawDistanceData {
        public LevelModeData levelModeData;
        public float drawDistance;
        public bool forceDistanceOnAllQuality;
    }
}
