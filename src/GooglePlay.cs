/*
 * A singleton component that forwards sign-in calls through Unity's Java bridge. A Java object is
 * fetched once by a static getInstance call and cached in a static field. Each method then calls
 * the Java method of matching purpose and returns its result.
 */
using UnityEngine;

public class GooglePlay : MonoSingleton<GooglePlay> {

	// Matches: GooglePlay.java
	public enum GooglePlaySignInStatus {
		NOT_STARTED, IN_PROGRESS, FAILED, FAILED_TRY_NON_QUIET_MODE, SUCCEEDED, FAILED_REJECTED_BY_USER
	};
	private static AndroidJavaObject instance;


	public void Start() {
		AndroidJNI.AttachCurrentThread();
	}

	private static AndroidJavaObject GetGooglePlay() {
		if (instance == null) {
			instance = new AndroidJavaClass("com.zalvatro.googleplay.GooglePlay").CallStatic<AndroidJavaObject>("getInstance");
		}
		return instance;
	}

	public void CreateApiClient(string serverClientId, bool forceCodeForRefreshToken = false) {
		GetGooglePlay().Call("createApiClient", serverClientId, forceCodeForRefreshToken);
	}

	public void AttemptLogin(bool quiet) {
		GetGooglePlay().Call("requestLogin", quiet);
	}

	public bool IsGooglePlayServicesAvailable() {
		return new AndroidJavaClass("com.zalvatro.googleplay.GooglePlay").CallStatic<bool>("isGooglePlayServicesAvailable");
	}

	public GooglePlaySignInStatus GetSignInStatus() {
		// The Java int is cast straight to the enum, so member order here must match the numbering
		// on the Java side.
		return (GooglePlaySignInStatus)GetGooglePlay().Call<int>("getSignInStatus");
	}

	public int GetErrorCode() {
		return GetGooglePlay().Call<int>("getErrorCode");
	}

	public string GetErrorMessage() {
		return GetGooglePlay().Call<string>("getErrorMessage");
	}

	public string GetServerAuthCode() {
		return GetGooglePlay().Call<string>("getServerAuthCode");
	}
}
