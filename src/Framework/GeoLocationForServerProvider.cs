/*
 * Reads the device position and sends it to the server as a "SetGeoLocation" RPC on the active
 * client's player network entity. It starts the location service if it is stopped, registers with
 * GeoLocationManager, then polls the status. In the editor, fixed coordinates are sent if the
 * service is not running. Start and OnDisable have empty bodies, so GetGeoLocation only runs if
 * something starts it as a coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using Convert = System.Convert;

namespace Framework
{
    public class GeoLocationForServerProvider : MonoBehaviour
    {

        void Start()
        {
        }

        public void OnDisable()
        {
        }

        IEnumerator GetGeoLocation()
        {
            if (Input.location.status == LocationServiceStatus.Stopped)
            {
                Input.location.Start();
            }

            GeoLocationManager.AddUsageOfLocationServices();

            // 20 polls of 0.25 s each cap the wait at about 5 seconds.
            int maxWait = 20;

            while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
            {
                yield return new WaitForSeconds(0.25f);
                maxWait--;
            }

            if (Input.location.status == LocationServiceStatus.Running)
            {
                Debug.Log("LocationProvider: Location service response code -> " + Input.location.status);

                double latitude = Input.location.lastData.latitude;
                double longitude = Input.location.lastData.longitude;
                // Needs NetworkClientFactory to have an active client with a player entity when
                // the service comes up.
                NetworkClientFactory.Instance.ActiveClient.PlayerNetworkEntity.NetworkRPC("SetGeoLocation", new object[] { latitude, longitude });
            }
            else
            {
                // Outside the editor, a service that is not running results in nothing being sent.
                if (Application.isEditor)
                {
                    Debug.Log("LocationProvider: Setting fallback geolocation");
                    var latitude = 51.503252;
                    var longitude = -0.127899;
                    NetworkClientFactory.Instance.ActiveClient.PlayerNetworkEntity.NetworkRPC("SetGeoLocation", new object[] { latitude, longitude });
                }
            }
        }
    }
}
