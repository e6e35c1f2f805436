/*
 * Carries Game Center identity data for third-party sign-in and writes it to the network stream
 * and to JSON. The base writes the auth type first. This class then writes an Available flag and,
 * only when it is true, the id, display name and signed identity fields. On reading,
 * ThirdPartyAuthData.Deserialise consumes the type and then calls DeserialiseDerived, which starts
 * at the flag.
 */
using System;
using System.IO;
using Framework;
using Newtonsoft.Json.Linq;

public class GameCenterAuthData : ThirdPartyAuthData
{
    /// <summary>
    /// Marks the data unavailable; DeserialiseDerived may later set it from the stream.
    /// </summary>
    public GameCenterAuthData(ThirdPartyAuthType type) : base(type)
    {
        Available = false;
    }

    public GameCenterAuthData(ThirdPartyAuthType type, string gameCenterID, string gameCenterDisplayName, GameCenterApple.SignedIdentityResult signedIdentity) : base(type)
    {
        Available = true;
        GameCenterID = gameCenterID;
        GameCenterDisplayName = gameCenterDisplayName;
        SignedIdentity = signedIdentity;
    }

    public bool Available { get; private set; }

    public string GameCenterID { get; private set; }

    public string GameCenterDisplayName { get; private set; }

    public GameCenterApple.SignedIdentityResult SignedIdentity { get; private set; }

    public override void Serialise(NetworkWriter s)
    {
        base.Serialise(s);
        // Field order here must match the reads in DeserialiseDerived one for one; the byte arrays
        // use WriteBytesFull, which is paired with ReadBytesAndSize on the reading side.
        if (Available)
        {
            s.Write(Available);
            s.Write(GameCenterID);
            s.Write(GameCenterDisplayName);
            s.Write(SignedIdentity.publicKeyURL);
            s.WriteBytesFull(SignedIdentity.signature);
            s.WriteBytesFull(SignedIdentity.salt);
            s.Write(SignedIdentity.timestamp);
            s.Write(SignedIdentity.bundleID);
        }
        else
        {
            s.Write(Available);
        }
    }

    public void DeserialiseDerived(NetworkReader r)
    {
        // The type enum has already been read by the caller, so reading starts at the Available
        // flag.
        Available = r.ReadBoolean();
        if (Available)
        {
            GameCenterID = r.ReadString();
            GameCenterDisplayName = r.ReadString();
            var publicKeyURL = r.ReadString();
            var signature = r.ReadBytesAndSize();
            var salt = r.ReadBytesAndSize();
            var timeStamp = r.ReadUInt64();
            var bundleID = r.ReadString();
            SignedIdentity = new GameCenterApple.SignedIdentityResult(publicKeyURL, signature, salt, timeStamp, bundleID);
        }
    }

    public void ValidateBundleId(string expectedIosBundleId)
    {
        // ThirdPartyAuthData.Deserialise calls this only when Available is true, so SignedIdentity
        // is set; a mismatch throws IOException, which aborts that deserialise.
        if (expectedIosBundleId != SignedIdentity.bundleID)
        {
            throw new IOException("Bundle identifier provided by client does not match, got: " + SignedIdentity.bundleID + " expected: " + expectedIosBundleId);
        }
    }

    public override void SerialiseToJson(JObject thirdPartyAuthJson)
    {
        base.SerialiseToJson(thirdPartyAuthJson);
        
        thirdPartyAuthJson["available"] = Available;
        if (Available)
        {
            thirdPartyAuthJson["gameCenterId"] = GameCenterID;
            thirdPartyAuthJson["publicKeyUrl"] = SignedIdentity.publicKeyURL;
            thirdPartyAuthJson["signature"] = Convert.ToBase64String(SignedIdentity.signature);
            thirdPartyAuthJson["salt"] = Convert.ToBase64String(SignedIdentity.salt);
            thirdPartyAuthJson["timestamp"] = SignedIdentity.timestamp;
            thirdPartyAuthJson["bundleId"] = SignedIdentity.bundleID;
        }
    }
}
