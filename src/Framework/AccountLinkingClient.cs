/*
 * Client side of account linking: each of the three requests first checks the network connection.
 * When there is none, it calls the caller's callback at once with a failure reply built locally.
 * Otherwise it sends a named RPC and hands the server's reply to the same callback. The three
 * reply types carry a result code. Only a successful code-creation reply also carries a claim code
 * and lifetime, so writer and reader must branch on the same result value.
 */
using System;
using Framework.UnityPort;

namespace Framework
{
    public class AccountLinkingClient : NetworkBehaviour
    {
        /// <summary>
        /// The callback runs synchronously, before this method returns, when disconnected;
        /// otherwise it runs when the RPC reply arrives through HandleReply.
        /// </summary>
        public void CreateAccountLinkingCode(Action<CreateAccountLinkingCodeReply> onComplete)
        {
            if (NetworkEntity.IsConnected == false)
            {
                // A failure built here carries a null claim code and a TTL of -1, whereas a
                // failure read off the wire leaves the TTL at 0 because Deserialise skips it.
                onComplete(new CreateAccountLinkingCodeReply(CreateAccountLinkingCodeReplyCode.FailedNotConnectedToServer, null, -1));
                return;
            }
            NetworkRPCWithReply<CreateAccountLinkingCodeReply>("CreateAccountLinkingCode").HandleReply(onComplete);
        }

        public void ConsumeAccountLinkingCode(string claimCode, Action<ConsumeAccountLinkingCodeReply> onComplete)
        {
            if (NetworkEntity.IsConnected == false)
            {
                onComplete(new ConsumeAccountLinkingCodeReply(ConsumeAccountLinkingCodeReplyCode.FailedNotConnectedToServer));
                return;
            }
            // claimCode is sent as the single RPC argument exactly as given.
            NetworkRPCWithReply<ConsumeAccountLinkingCodeReply>("ConsumeAccountLinkingCode", claimCode).HandleReply(onComplete);
        }

        public void LinkAccount(Action<LinkAccountReply> onComplete)
        {
            if (NetworkEntity.IsConnected == false)
            {
                onComplete(new LinkAccountReply(LinkAccountReplyCode.FailedNotConnectedToServer));
                return;
            }
            NetworkRPCWithReply<LinkAccountReply>("LinkAccount").HandleReply(onComplete);
        }
    }

    public class CreateAccountLinkingCodeReply : NetworkSerialisable
    {
        /// <summary>
        /// Left empty so an instance can be created first and then filled by Deserialise.
        /// </summary>
        public CreateAccountLinkingCodeReply()
        {
        }

        public CreateAccountLinkingCodeReply(CreateAccountLinkingCodeReplyCode _result, string _claimCode, int _ttlSeconds)
        {
            Result = _result;
            ClaimCode = _claimCode;
            TtlSeconds = _ttlSeconds;
        }

        public CreateAccountLinkingCodeReplyCode Result { get; private set; }

        public string ClaimCode { get; private set; }

        public int TtlSeconds { get; private set; }

        public void Serialise(NetworkWriter writer)
        {
            writer.WriteEnum(Result);
            // ClaimCode and TtlSeconds go on the wire only for Success; Deserialise mirrors this
            // test, so the two must change together or the stream falls out of step.
            if (Result == CreateAccountLinkingCodeReplyCode.Success)
            {
                writer.Write(ClaimCode);
                writer.Write(TtlSeconds);
            }
        }

        public void Deserialise(NetworkReader reader)
        {
            Result = reader.ReadEnum<CreateAccountLinkingCodeReplyCode>();
            if (Result == CreateAccountLinkingCodeReplyCode.Success)
            {
                ClaimCode = reader.ReadString();
                TtlSeconds = reader.ReadInt32();
            }
        }
    }

    public class ConsumeAccountLinkingCodeReply : NetworkSerialisable
    {
        public ConsumeAccountLinkingCodeReply()
        {
        }

        public ConsumeAccountLinkingCodeReply(ConsumeAccountLinkingCodeReplyCode _result)
        {
            Result = _result;
        }

        public ConsumeAccountLinkingCodeReplyCode Result { get; private set; }

        public void Serialise(NetworkWriter writer)
        {
            writer.WriteEnum(Result);
        }

        public void Deserialise(NetworkReader reader)
        {
            Result = reader.ReadEnum<ConsumeAccountLinkingCodeReplyCode>();
        }
    }

    public class LinkAccountReply : NetworkSerialisable
    {
        public LinkAccountReply()
        {
        }

        public LinkAccountReply(LinkAccountReplyCode _result)
        {
            Result = _result;
        }

        public LinkAccountReplyCode Result { get; private set; }

        public void Serialise(NetworkWriter writer)
        {
            writer.WriteEnum(Result);
        }

        public void Deserialise(NetworkReader reader)
        {
            Result = reader.ReadEnum<LinkAccountReplyCode>();
        }
    }
}
