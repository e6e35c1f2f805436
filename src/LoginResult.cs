/*
 * Wraps a LoginResultCode for the network layer. Serialise writes the code as an enum and
 * Deserialise reads it back with the same call shape.
 */
using Framework;
using UnityEngine;

public class LoginResult : NetworkLoginResult, NetworkSerialisable
{
    public LoginResult()
    {
    }

    public LoginResult(LoginResultCode resultCode)
    {
        this.ResultCode = resultCode;
    }

    public LoginResultCode ResultCode { get; private set; }

    public void Serialise(Framework.NetworkWriter writer)
    {
        writer.WriteEnum(this.ResultCode);
    }

    public void Deserialise(Framework.NetworkReader reader)
    {
        this.ResultCode = reader.ReadEnum<LoginResultCode>();
    }
}
