namespace ParkingGame.Cameras
{
    /// <summary>
    /// The view the player drives with: the camera following the vehicle, or the cabin camera.
    /// </summary>
    public enum CameraType
    {
        Outside,
        Cabin
    }

    /// <summary>
    /// Where a camera sits relative to the vehicle.
    /// </summary>
    public enum RelativeCameraPosition
    {
    }
}
