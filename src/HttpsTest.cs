/*
 * Sends one HTTPS GET to a local ping endpoint when the object starts and logs either the error or
 * the response text.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Networking;

public class HttpsTest : MonoBehaviour {
    

	// Use this for initialization
	IEnumerator Start()
    {
        WWW testRequest = new WWW( "https://localhost:3000/gameserver/ping" );
        
        // Yielding the WWW suspends Start until the request completes.
        yield return testRequest;
        
        if( testRequest.error != null )
        {
            Debug.Log( "HTTPS error: " + testRequest.error );
        }
        else
        {
            Debug.Log( "Https response: " + testRequest.text );
        }
    }

    // Update is called once per frame
    void Update() {
	
	}
}
