/*
 * Base for third-party sign-in data: it writes the auth type enum first. Its static Deserialise
 * reads that enum and picks the concrete type that reads the rest. Game Center data is checked
 * against the expected iOS or macOS bundle id, and Google Play data against the expected server
 * client id. A mismatch or an unknown type raises IOException.
 */
using System;
using System.IO;
using Framework;
using Newtonsoft.Json.Linq;

public class ThirdPartyAuthData
{
    public ThirdPartyAuthData()
    {
        Type = ThirdPartyAuthType.NONE;
    }

    protected ThirdPartyAuthData(ThirdPartyAuthType type)
    {
        Type = type;
    }

    public ThirdPartyAuthType Type { get; private set; }

    public virtual void Serialise(NetworkWriter s)
    {
        s.WriteEnum(Type);
    }

    public static ThirdPartyAuthData Deserialise(NetworkReader r, string expectedIosBundleId, string expectedOSXBundleId, string expectedAndroidServerClientId)
    {
        var type = r.ReadEnum<ThirdPartyAuthType>();

        // NONE has no further fields, so nothing more is read from the stream.
        if (type == ThirdPartyAuthType.NONE)
        {
            return new ThirdPartyAuthData(type);
        }
        else if (type == ThirdPartyAuthType.GAME_CENTER_IOS || type == ThirdPartyAuthType.GAME_CENTER_OSX)
        {
            var gameCenterAuthData = new GameCenterAuthData(type);
            gameCenterAuthData.DeserialiseDerived(r);
            // Unavailable data has no bundle id, so the check is skipped and the object is
            // returned with Available false.
            if (gameCenterAuthData.Available)
            {
                if (type == ThirdPartyAuthType.GAME_CENTER_IOS)
                {
                    gameCenterAuthData.ValidateBundleId(expectedIosBundleId);
                }
                else
                {
                    gameCenterAuthData.ValidateBundleId(expectedOSXBundleId);
                }
            }
            return gameCenterAuthData;
        }
        else if (type == ThirdPartyAuthType.GOOGLE_PLAY)
        {
            var googlePlayAuthData = new GooglePlayAuthData();
            googlePlayAuthData.DeserialiseDerived(r);
            if (googlePlayAuthData.Available)
            {
                if (googlePlayAuthData.ServerClientId != expectedAndroidServerClientId)
                {
                    throw new IOException("Server Client ID provided by the client does not match.  Got " + googlePlayAuthData.ServerClientId + " and expected " + expectedAndroidServerClientId);
                }
            }
            return googlePlayAuthData;
        }

        throw new IOException("Unknown ThirdPartyAuthType in ThirdPartyAuthData.Deserialise(): " + type);
    }

    public virtual void SerialiseToJson(JObject thirdPartyAuthJson)
    {
        // The type is stored as its integer value, not its name.
        thirdPartyAuthJson["type"] = (int) Type;
    }
}
