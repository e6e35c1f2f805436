/*
 * Tracks one outstanding request until it ends. Whichever of GotReply or the scheduled Timeout
 * comes first marks it done and fires the optional handler; anything arriving later is ignored.
 * Without a StartTimeout call, a request that gets no reply never completes, and coroutines
 * waiting on IsDone keep looping.
 */
using System;

namespace Framework
{
    public class FusionCoreMessage
    {
        public enum Result
        {
            Success = 0,
            Error = 1,
            Timeout = 2,
        }

        public readonly int rqChannel;
        public readonly int rqCommand;
        public readonly byte packetId;

        private Action<Result, byte[]> replyHandler;
        private readonly float timeout;

        // Properties

        public bool IsDone { get; private set; }
        public bool TimedOut { get; private set; }
        public bool Errored { get; private set; }
        public byte[] ReplyData { get; private set; }

        // Public methods

        public FusionCoreMessage(int _rqChannel, int _rqCommand, byte _packetId, Action<Result, byte[]> _replyHandler = null, float _timeout = 2.0f)
        {
            rqChannel = _rqChannel;
            rqCommand = _rqCommand;
			packetId = _packetId;
            replyHandler = _replyHandler;
            timeout = _timeout;
        }

        public void StartTimeout()
        {
            MonoSingleton<Async>.Instance.DelayReal(timeout, Timeout);
        }

        /// <summary>
        /// Errored only mirrors didError; the reply bytes are stored either way.
        /// </summary>
        public void GotReply(bool didError, byte[] message)
        {
            if (!(IsDone))
            {
                IsDone = true;
                Errored = didError;
                ReplyData = message;

                if (replyHandler != null)
                {
                    replyHandler(didError ? Result.Error : Result.Success, message);
                }
            }
        }

        // Private methods

        private void Timeout()
        {
            if (!(IsDone))
            {
                IsDone = true;
                TimedOut = true;

                if (replyHandler != null)
                    replyHandler(Result.Timeout, null);
            }
        }
    }
}
