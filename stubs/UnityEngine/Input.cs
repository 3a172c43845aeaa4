// Stand-in for Unity's Input.location (the location service never runs here): not Unity.
namespace UnityEngine
{
    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude;
        public float longitude;
    }

    public class LocationService
    {
        public LocationServiceStatus status => LocationServiceStatus.Stopped;
        public LocationInfo lastData => default;
        public void Start() { }
        public void Stop() { }
    }

    public static class Input
    {
        public static LocationService location { get; } = new LocationService();
    }
}
