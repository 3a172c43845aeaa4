namespace ObneTro.Lib.Unity.Services.GeoLocation {
    /// <summary>
    /// GeoLocation
    /// </summary>
    public class Location {
        /// <summary>
        /// Longitude coordinate
        /// </summary>
        public float? longitude;
        /// <summary>
        /// Latitude coordinate
        /// </summary>
        public float? latitude;
        /// <summary>
        /// Create a new instance of Location.
        /// </summary>
        /// <param name="longitude">Longitude coordinate</param>
        /// <param name="latitude">Latitude coordinate</param>
        public Location(float? longitude, float? latitude) {
            // Longitude comes first in the parameter order; either coordinate may be null, and
            // readers must check it.
            this.longitude = longitude;
            this.latitude = latitude;
        }
    }
}
