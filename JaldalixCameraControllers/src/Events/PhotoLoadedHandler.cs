namespace Jaldalix.CameraControllers.Events
{
    /// <summary>
    /// Handlers receive the loaded photo's bytes through PhotoLoadedEventArgs.
    /// </summary>
    public delegate void PhotoLoadedHandler(object sender, PhotoLoadedEventArgs photoLoadedEventArgs);
}
