namespace AndroidTools
{
    /// <summary>
    /// Saved state of the low quality button; -1 when never saved.
    /// </summary>
    public enum ButtonQualityState
    {
    }
}
