/*
 * Reads the device position once per coroutine run for use at login. GetGeoLocation starts Unity's
 * location service if it is stopped, registers a user with GeoLocationManager, and waits frame by
 * frame while the service initialises. If the service is running, it stores the last reading and
 * sets ObtainedLocation. In the editor, fixed coordinates replace any reading. The coroutine has
 * to be started by a caller; StartLookup and StopLookup have empty bodies, and OnDisable only
 * calls StopLookup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Framework
{
    public class GeoLocationForLoginProvider : MonoSingleton<GeoLocationForLoginProvider>
    {
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public bool ObtainedLocation { get; private set; }

        private Coroutine lookupCoroutine;

        public void StartLookup()
        {
        }

        public void StopLookup()
        {
        }

        public void OnDisable()
        {
            StopLookup ();
        }

        public IEnumerator GetGeoLocation()
        {
            if (Input.location.status == LocationServiceStatus.Stopped)
            {
                Input.location.Start ();
            }

            // Increments the shared counter that GeoLocationManager checks before stopping the
            // location service.
            GeoLocationManager.AddUsageOfLocationServices ();

            // There is no timeout: this yields one frame per pass until the status leaves
            // Initializing.
            while (Input.location.status == LocationServiceStatus.Initializing)
                yield return null;

            if (Input.location.status == LocationServiceStatus.Running)
            {
                Latitude = Input.location.lastData.latitude;
                Longitude = Input.location.lastData.longitude;
                ObtainedLocation = true;
            }

            // This check runs after the Running check, so in the editor the fixed values overwrite
            // any real reading.
            if (Application.isEditor) {
                Latitude = 51.503252;
                Longitude = -0.127899;
                ObtainedLocation = true;
            }

            if (ObtainedLocation) {
                Debug.Log("Got geolocation: " + Latitude + "," + Longitude);
            }
        }
    }
}
