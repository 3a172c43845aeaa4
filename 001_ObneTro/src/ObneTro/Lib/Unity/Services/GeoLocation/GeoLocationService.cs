using System;
using UnityEngine;
using ObneTro.Lib.Unity.Log;
using MiverelApplication.Utility;

namespace ObneTro.Lib.Unity.Services.GeoLocation {
    /// <summary>
    /// Answers location queries with the device location while the location service runs, else
    /// with the default location (conf.ini), else with nulls.
    /// </summary>
    public class GeoLocationService {
        private static GeoLocationService instance;

        public static GeoLocationService Instance => instance ?? (instance = new GeoLocationService());

        /// <summary>
        /// The callback gets the query's id, then latitude and longitude.
        /// </summary>
        public void Query(int id, Action<int, float?, float?> callback) {
            if (Input.location.status == LocationServiceStatus.Running) {
                callback(id, Input.location.lastData.latitude, Input.location.lastData.longitude);
                return;
            }
            Tuple<float?, float?> location = ApplicationUtility.Instance.General.GeoLocation;
            Logging.Log("GeoLocationService: Device location not running, use the default location " + location + ".");
            callback(id, location?.Item1, location?.Item2);
        }
    }
}
