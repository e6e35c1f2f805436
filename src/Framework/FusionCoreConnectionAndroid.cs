/*
 * Wraps a Java BLE connection object and turns its raw six-stage state into the framework's
 * coarser connection state. Service is meant to run every tick. It reads the raw state and reacts
 * only to changes since the previous tick: on reaching CONNECTED it runs SetupConnectionState and
 * resets the retry counter, and on reaching DISCONNECTED it resets state and retries up to three
 * times unless Disconnect asked for the drop. ReadIncomingPackets drains queued characteristic
 * updates through raw JNI and passes each byte array to the receive state.
 */
using System;
using UnityEngine;

namespace Framework
{
    // Interface to Fusion Core's native Android class
    public class FusionCoreConnectionAndroid : FusionCoreConnectionBluetooth
    {
        AndroidJavaObject connection;
        /// <summary>
        /// Holds the raw state seen at the end of the last Service call, and ConnectionState maps
        /// this cached value. It starts as DISCONNECTED (0), so before the first Service a non-null
        /// connection reports DISCONNECTED.
        /// </summary>
        FusionCoreConnectionStateAndroid lastState;
        bool wantDisconnect;        // Has user disconnect been requested?
        /// <summary>
        /// Reset to 0 only when CONNECTED is reached, so the limit of three counts drops since the
        /// last good connection.
        /// </summary>
        int reconnectionAttempts;   // How many times have we tried to re-connect?

        public FusionCoreConnectionAndroid(FusionCoreConnection.OnMessageReceived _onMessageReceived, AndroidJavaObject _connection) : base(_onMessageReceived)
        {
            connection = _connection;
        }

        public override FusionCoreConnection.FusionCoreConnectionState ConnectionState
        {
            get
            {
                // A missing Java connection is reported as still connecting.
                if (connection == null)
                    return FusionCoreConnection.FusionCoreConnectionState.CONNECTING;

                switch (lastState)
                {
                    case FusionCoreConnectionStateAndroid.DISCONNECTED: return FusionCoreConnection.FusionCoreConnectionState.DISCONNECTED;
                    case FusionCoreConnectionStateAndroid.CONNECTING: return FusionCoreConnection.FusionCoreConnectionState.CONNECTING;
                    // The intermediate setup stages all appear to callers as CONNECTING.
                    case FusionCoreConnectionStateAndroid.AWAITING_DISCOVERY: return FusionCoreConnection.FusionCoreConnectionState.CONNECTING;
                    case FusionCoreConnectionStateAndroid.SETTING_UP_NOTIFICATIONS: return FusionCoreConnection.FusionCoreConnectionState.CONNECTING;
                    case FusionCoreConnectionStateAndroid.CONNECTED: return FusionCoreConnection.FusionCoreConnectionState.CONNECTED;
                    case FusionCoreConnectionStateAndroid.DISCONNECTING: return FusionCoreConnection.FusionCoreConnectionState.DISCONNECTING;
                }

                // A raw value outside the named members, possible because GetRawConnectionState
                // casts any int, also maps to CONNECTING.
                return FusionCoreConnection.FusionCoreConnectionState.CONNECTING;
            }
        }

        public override bool Reconnect()
        {
            // Clearing the flag re-enables automatic reconnects in Service.
            wantDisconnect = false;
            return connection.Call<bool>("reconnect");
        }

        public override void Disconnect()
        {
            // Set before the Java call, so the DISCONNECTED transition that Service sees next is
            // not retried.
            wantDisconnect = true;
            connection.Call("disconnect");
        }

        public override void RequestRssiUpdate()
        {
            connection.Call("requestRssiUpdate");
        }

        public override int GetLastRssi()
        {
            return connection.Call<int>("getLastRssi");
        }

        // State internal to the connection
        public enum FusionCoreConnectionStateAndroid
        {
            DISCONNECTED = 0,
            CONNECTING = 1,
            AWAITING_DISCOVERY = 2,
            SETTING_UP_NOTIFICATIONS = 3,
            CONNECTED = 4,
            DISCONNECTING = 5
        }

        public FusionCoreConnectionStateAndroid GetRawConnectionState()
        {
            return (FusionCoreConnectionStateAndroid)connection.Call<int>("getConnectionState");
        }

        public override void ReadIncomingPackets(ConnectionReceiveState receiveState)
        {
            // The method id is looked up once per call, before the loop. The raw JNI call returns
            // a local reference that the loop deletes itself after each packet.
            IntPtr intPtr = AndroidJNIHelper.GetMethodID<byte[]>(connection.GetRawClass(), "receiveNextCharacteristicUpdate", new Type[0], false);
            jvalue[] parameterArray = new jvalue[0];

            // Loops while Java reports data, so one call drains every queued update.
            while (connection.Call<bool>("hasData"))
            {
                IntPtr received = IntPtr.Zero;

                try
                {
                    received = AndroidJNI.CallObjectMethod(connection.GetRawObject(), intPtr, parameterArray);
                }
                finally
                {
                    // A pending Java exception has to be cleared before further JNI calls. When
                    // one occurred, received stays zero and the packet is skipped.
                    IntPtr exception = AndroidJNI.ExceptionOccurred();
                    if (exception != IntPtr.Zero)
                    {
                        AndroidJNI.ExceptionDescribe();
                        AndroidJNI.ExceptionClear();
                        AndroidJNI.DeleteLocalRef(exception);
                    }
                }

                if (received != IntPtr.Zero)
                {
                    // The conversion copies into a managed array, so the local reference can be
                    // deleted right after; without the delete, local references would build up
                    // across loop iterations.
                    byte[] receivedData = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(received);
                    receiveState.ProcessReceivedPacket(receivedData);
                    AndroidJNI.DeleteLocalRef(received);
                }
            }
        }

        public override void SendToNextCharacteristic(byte[] data)
        {
            connection.Call("sendToNextCharacteristic", data);
        }

        public override int GetGattOperationQueueSize()
        {
            return connection.Call<int>("getGattOperationQueueSize");
        }

        public override long GetLastPacketSentTime()
        {
            return connection.Call<long>("getLastPacketSentTime");
        }

        public override void NotifyEndOfPacketQueued()
        {
            connection.Call("notifyEndOfPacketQueued");
        }

        public override void Service()
        {
            bool serviceDone = false;   // Has service been called in this function?

            FusionCoreConnectionStateAndroid currentState = GetRawConnectionState();

            // If we're now connected... reset connection state and set up notifications
            if (currentState == FusionCoreConnectionStateAndroid.CONNECTED && lastState != currentState)
            {
                // Set the service to have been done this tick.
                serviceDone = true;

                SetupConnectionState();

                reconnectionAttempts = 0;
            }

            // If we've just become disconnected for some reason, try to reconnect
            if (currentState == FusionCoreConnectionStateAndroid.DISCONNECTED && lastState != currentState)
            {
                // Example: the connection drops three times without reaching CONNECTED in between,
                // and attempts go to 1, 2 and 3; a fourth drop is not retried.
                ResetConnectionState();

                if (!wantDisconnect && reconnectionAttempts < 3) {
                    reconnectionAttempts++;
                    Reconnect();
                    // The state is re-read so lastState records what Reconnect produced. If it is
                    // still DISCONNECTED, later ticks see no transition and make no further
                    // attempt.
                    currentState = GetRawConnectionState();
                }
            }

            lastState = currentState;

            // On the tick the connection became CONNECTED, only SetupConnectionState runs, and the
            // base Service work resumes on the next tick.
            if (!serviceDone)
            {
                base.Service();
            }
        }
    };
}
