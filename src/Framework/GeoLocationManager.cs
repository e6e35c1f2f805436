/*
 * A static reference count shared by all location users: Add increments it, and Remove decrements
 * it and stops Input.location once it reaches zero.
 */
using UnityEngine;

namespace Framework
{
    public class GeoLocationManager 
    {
        private static int referenceCounter = 0;

        public static void AddUsageOfLocationServices() { referenceCounter++; }

        public static void RemoveUsageOfLocationServicesAndStopIfUnused()
        {
            referenceCounter--;

            // Using <= 0 also stops the service after extra removals, which can leave the counter
            // negative.
            if (referenceCounter <= 0)
            {
                Input.location.Stop();
            }
        }
    }
}
