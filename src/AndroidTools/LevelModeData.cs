namespace AndroidTools
{
    /// <summary>
    /// The level mode of a LevelDrawDistanceData entry; nothing reads its members.
    /// </summary>
    [System.Serializable]
    public class LevelModeData
    {
    }
}
