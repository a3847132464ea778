namespace AndroidTools
{
    /// <summary>
    /// Whether the FPS check of the first run is still to be done; 0, the unsaved value, is the first run.
    /// </summary>
    public enum FirstRunState
    {
        FirstRun
    }
}
