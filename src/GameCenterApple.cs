/*
 * A singleton component that declares a signed-identity result holder and two status enums;
 * GetSignInStatus reports FAILED on every call.
 */
using UnityEngine;

public class GameCenterApple : MonoSingleton<GameCenterApple> {
	public class SignedIdentityResult {
		/// <summary>
		/// The fields are readonly and set only by the constructor, but the byte arrays are stored
		/// as passed, so they stay shared with the caller.
		/// </summary>
		public readonly string publicKeyURL;
		public readonly byte[] signature;
		public readonly byte[] salt;
		public readonly ulong timestamp;
		public readonly string bundleID;

		public SignedIdentityResult(string publicKeyURL, byte[] signature, byte[] salt, ulong timestamp, string bundleID) {
			this.publicKeyURL = publicKeyURL;
			this.signature = signature;
			this.salt = salt;
			this.timestamp = timestamp;
			this.bundleID = bundleID;
		}
	}

	public enum GameCenterAppleSignedIdentityStatus {
		NOT_STARTED,
		IN_PROGRESS,
		FAILED,
		SUCCEEDED
	}

	public enum GameCenterAppleSignInStatus {
		NOT_STARTED, IN_PROGRESS, FAILED_TRY_NON_QUIET, FAILED, SUCCEEDED, FAILED_REJECTED_POP_UP
	}

	public GameCenterAppleSignInStatus GetSignInStatus() {
		return GameCenterAppleSignInStatus.FAILED;
	}
}
