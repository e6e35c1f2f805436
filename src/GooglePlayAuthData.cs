/*
 * Carries a Google Play server auth code and client id for third-party sign-in. The data is
 * written after the base type as an Available flag followed, when true, by the two strings, and
 * the JSON form mirrors this.
 */
using Framework;
using Newtonsoft.Json.Linq;

public class GooglePlayAuthData : ThirdPartyAuthData
{
    public GooglePlayAuthData () : base(ThirdPartyAuthType.GOOGLE_PLAY)
    {
        Available = false;
    }

    public GooglePlayAuthData(string serverAuthCode, string serverClientId) : base(ThirdPartyAuthType.GOOGLE_PLAY)
    {
        Available = true;
        ServerAuthCode = serverAuthCode;
        ServerClientId = serverClientId;
    }

    public bool Available { get; private set; }

    public string ServerAuthCode { get; private set; }

    public string ServerClientId { get; private set; }

    public override void Serialise(NetworkWriter s)
    {
        base.Serialise(s);
        if (Available)
        {
            s.Write(Available);
            s.Write(ServerAuthCode);
            s.Write(ServerClientId);
        }
        else
        {
            s.Write(Available);
        }
    }

    /// <summary>
    /// Starts at the Available flag because ThirdPartyAuthData.Deserialise reads the type enum
    /// before calling this; when the flag is false, both strings stay null.
    /// </summary>
    public void DeserialiseDerived(NetworkReader r)
    {
        Available = r.ReadBoolean();
        if (Available)
        {
            ServerAuthCode = r.ReadString();
            ServerClientId = r.ReadString();
        }
    }

    public override void SerialiseToJson(JObject thirdPartyAuthJson)
    {
        base.SerialiseToJson(thirdPartyAuthJson);
        thirdPartyAuthJson["available"] = Available;
        if (Available)
        {
            thirdPartyAuthJson["serverAuthCode"] = ServerAuthCode;
            thirdPartyAuthJson["serverClientId"] = ServerClientId;
        }
    }
}
