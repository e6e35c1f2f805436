// Stand-in for the toy base device ("Fusion Core"). The tests (and the start) run it in the same process
// on 127.0.0.1, where the client's desktop bridge (FusionCoreApiTcp) looks for a base, and it speaks the
// TCP framing of src/Framework/FusionCoreConnectionTcp.cs with the project's own channel and command
// numbers (FusionCoreMessageUtil), CRC16 and config layout (FusionCoreConfig). It holds no rules of its
// own: it answers from the values its starter sets (its flash memory too) and records every frame it is
// told.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Framework;
using static Framework.FusionCoreMessageUtil;

public class FusionCoreDevice
{
    /// <summary>The port at which the client's FusionCoreApiTcp looks for a base.</summary>
    public const int ClientPort = 8080;

    const uint Magic = 0x4489BEEF;
    const uint ChecksumMultiplier = 747796405;
    const int InfoRecordLength = 72;

    /// <summary>A frame the base was told.</summary>
    public class Frame
    {
        public byte Dest;
        public byte Channel;
        public byte Command;
        public byte PacketId;
        public byte[] Payload;
    }

    /// <summary>The EEPROM info record of the fusable seated in a slot.</summary>
    public class SlotRecord
    {
        public FusableId Id;
        public byte[] Signature = new byte[48];
        /// <summary>The colours of each of the four LED positions; 0 is no LED there.</summary>
        public byte[] LedColours = { 1, 1, 1, 0 };
    }

    readonly object m_Lock = new object();
    readonly List<Frame> m_Received = new List<Frame>();
    TcpListener m_Listener;
    Thread m_Thread;
    TcpClient m_Client;
    ulong m_WriteAcks;

    /// <summary>The fusables seated on the base; the status frame's slot mask is made from them.</summary>
    public readonly Dictionary<FusableSlot, SlotRecord> Slots = new Dictionary<FusableSlot, SlotRecord>();

    /// <summary>The buttons held down (FusionCore.SENSOR_BUTTON1_MASK, SENSOR_BUTTON2_MASK).</summary>
    public byte Buttons;
    public ushort BatteryMilliVolts;
    public byte BatteryPercentage;
    public FusionCore.ChargeState ChargeState;

    /// <summary>The claim code answered for any slot; 0 tells the client to ask again.</summary>
    public uint ClaimCode;

    /// <summary>The 48-byte configuration as FusionCoreConfig packs it; a config write replaces it.</summary>
    public byte[] Config = new FusionCoreConfig(null).Pack();

    /// <summary>The flash memory, erased to 0xFF; the flasher's writes land here and its CRC blocks are
    /// read from here.</summary>
    public readonly byte[] Flash = Enumerable.Repeat((byte)0xFF, 0x100000).ToArray();

    /// <summary>Commands answered with the error bit instead of their answer.</summary>
    public readonly HashSet<byte> ErrorCommands = new HashSet<byte>();

    /// <summary>How many of the coming flash writes land with their first byte inverted, as flash that
    /// does not take a write: the CRC of that block no longer matches what was sent.</summary>
    public int CorruptWrites;

    public int Port { get; private set; }

    /// <summary>How many client connections the base has accepted.</summary>
    public int Connections { get; private set; }

    public bool IsClientConnected { get { lock (m_Lock) { return m_Client != null; } } }

    /// <summary>Every frame the base was told, in order.</summary>
    public List<Frame> Received { get { lock (m_Lock) { return m_Received.ToList(); } } }

    /// <summary>The frames told with the command (FusionCoreMessageUtil.COMMAND_*): LEDs, clips,
    /// sequences, volume, vibration, config writes and stores, flash erases and writes, reboots.</summary>
    public List<Frame> Told(byte command)
    {
        lock (m_Lock) { return m_Received.Where(frame => frame.Command == command).ToList(); }
    }

    /// <summary>Starts listening on 127.0.0.1 at the port, for one client at a time.</summary>
    public void Start(int port = ClientPort)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        try
        {
            listener.Start();
        }
        catch (SocketException e)
        {
            throw new IOException("FusionCoreDevice: port " + port + " can't be bound (the client's FusionCoreApiTcp looks for a base at 127.0.0.1:" + ClientPort + ")", e);
        }
        m_Listener = listener;
        Port = port;
        m_Thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "FusionCoreDevice" };
        m_Thread.Start();
    }

    /// <summary>Stops listening and closes the client's connection.</summary>
    public void Stop()
    {
        if (m_Listener == null) return;
        m_Listener.Stop();
        lock (m_Lock)
        {
            m_Listener = null;
            if (m_Client != null) m_Client.Close();
        }
        m_Thread.Join();
    }

    /// <summary>Drops the client's connection as a base that is switched off does: the socket is reset.
    /// The base goes on listening.</summary>
    public void Drop()
    {
        lock (m_Lock)
        {
            if (m_Client == null) return;
            m_Client.Client.LingerState = new LingerOption(true, 0);
            m_Client.Close();
            m_Client = null;
        }
    }

    /// <summary>Sends a status frame: the buttons, the slot mask of the seated fusables and the battery.
    /// The radio clock, the sound CPU's uptime and the connection interval read 0.</summary>
    public void SendStatus()
    {
        var status = new byte[14];
        WriteUShort(BatteryMilliVolts, status, 8);
        status[10] = Buttons;
        foreach (FusableSlot slot in Slots.Keys)
        {
            status[11] |= (byte)(1 << (int)slot);
        }
        status[12] = BatteryPercentage;
        status[13] = (byte)ChargeState;
        SendToClient(MSG_STATUS, status);
    }

    /// <summary>Sends an accelerometer sample, each axis in 1/256 g.</summary>
    public void SendAccelerometerSample(short x, short y, short z)
    {
        var sample = new byte[6];
        WriteShort(x, sample, 0);
        WriteShort(y, sample, 2);
        WriteShort(z, sample, 4);
        SendToClient(MSG_ACCELEROMETER_SAMPLE, sample);
    }

    void SendToClient(byte message, byte[] payload)
    {
        Stream stream;
        lock (m_Lock)
        {
            if (m_Client == null) throw new InvalidOperationException("FusionCoreDevice: no client is connected");
            stream = m_Client.GetStream();
        }
        Write(stream, Pack(ROUTING_FUSIONCORE, CHANNEL_SENSOR, message, 0, payload));
    }

    void Serve(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                // Stop has closed the listener.
                return;
            }
            lock (m_Lock)
            {
                // A client accepted while Stop ran is closed, or its read would keep Stop waiting.
                if (m_Listener != listener)
                {
                    client.Close();
                    return;
                }
                m_Client = client;
                Connections++;
            }
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    Handle(stream, ReadFrame(stream));
                }
            }
            catch (IOException)
            {
                // The client closed the connection, or Drop or Stop did.
            }
            catch (ObjectDisposedException)
            {
            }
            lock (m_Lock)
            {
                if (m_Client == client) m_Client = null;
            }
            client.Close();
        }
    }

    void Handle(Stream stream, Frame frame)
    {
        lock (m_Lock)
        {
            m_Received.Add(frame);
        }
        bool error;
        byte[] answer = Answer(frame, out error);
        if (answer == null) return;
        // A reply keeps the command's low 6 bits, adds the OK or error bit, and keeps the channel and
        // the packet id; it comes from the unit the request went to.
        byte status = error ? FusionCore.REPLY_ERROR_BIT : FusionCore.REPLY_OK_BIT;
        Write(stream, Pack(frame.Dest, frame.Channel, (byte)((frame.Command & 0x3F) | status), frame.PacketId, answer));
    }

    /// <summary>The reply to a request, or null for a notification.</summary>
    byte[] Answer(Frame frame, out bool error)
    {
        byte[] payload = frame.Payload;
        error = ErrorCommands.Contains(frame.Command);
        if (error) return new byte[1];
        switch (frame.Command)
        {
            case COMMAND_GET_CLAIM_CODE:
                // The code is in bytes 4-7; byte 1, a wait before asking again, stays 0.
                var claim = new byte[8];
                WriteUInt(ClaimCode, claim, 4);
                return claim;
            case COMMAND_READ_INFODATA:
                SlotRecord record;
                error = !Slots.TryGetValue((FusableSlot)payload[0], out record);
                return error ? new byte[1] : InfoRecord(record);
            case COMMAND_CONFIG_GET:
                return Config;
            case COMMAND_CONFIG_SET:
                Config = payload;
                return new byte[1];
            case COMMAND_CONFIG_STORE:
                return new byte[1];
            case COMMAND_FLASH_ERASE:
                Array.Fill(Flash, (byte)0xFF, ReadInt(payload, 0), ReadInt(payload, 4));
                return new byte[1];
            case COMMAND_FLASH_WRITE:
                // The start's top byte is the chunk's index in its sector, with 0x80 on the last chunk,
                // which alone is answered, with a bit for each chunk received; the length's top half is
                // the chunk's CRC.
                uint start = ReadUInt(payload, 0);
                Array.Copy(payload, 8, Flash, (int)(start & 0xFFFFFF), ReadInt(payload, 4) & 0xFFFF);
                if (CorruptWrites > 0)
                {
                    CorruptWrites--;
                    Flash[start & 0xFFFFFF] ^= 0xFF;
                }
                m_WriteAcks |= 1UL << (int)((start >> 24) & 0x7F);
                if ((start & 0x80000000) == 0) return null;
                var acks = new byte[8];
                WriteULong(m_WriteAcks, acks, 0);
                m_WriteAcks = 0;
                return acks;
            case COMMAND_FLASH_CRCBLOCK:
                // The CRC is in bytes 4-7; the client does not read bytes 0-3.
                var crc = new byte[8];
                WriteInt(CRC16.CRC16ccitt(Flash, ReadInt(payload, 0), ReadInt(payload, 4), 0xFFFF), crc, 4);
                return crc;
        }
        return null;
    }

    /// <summary>The EEPROM info record: the CRC16 of the rest (bytes 0-3), the version (4-7), the fusable
    /// id (12-17), the signature (18-65) and the LED colours (67-70). It is a whole number of words, as
    /// the client's CRC covers the padding too.</summary>
    static byte[] InfoRecord(SlotRecord record)
    {
        var info = new byte[InfoRecordLength];
        WriteInt(FusionCore.ACCESSORY_STATE_LATEST, info, 4);
        for (int i = 0; i < 6; i++)
        {
            info[12 + i] = (byte)(record.Id.Id >> (8 * i));
        }
        Array.Copy(record.Signature, 0, info, 18, 48);
        Array.Copy(record.LedColours, 0, info, 67, 4);
        WriteInt(CRC16.CRC16ccitt(info, 4, info.Length - 4, 0xFFFF), info, 0);
        return info;
    }

    /// <summary>Reads a frame: the magic, the routing byte (source | dest &lt;&lt; 2 | channel &lt;&lt; 4),
    /// the command, the payload length - 1, the packet id, the payload padded with 0xFF to whole words,
    /// then the checksum.</summary>
    static Frame ReadFrame(Stream stream)
    {
        var frame = new byte[8];
        stream.ReadExactly(frame);
        int length = frame[6] + 1;
        Array.Resize(ref frame, 8 + Padded(length) + 4);
        stream.ReadExactly(frame, 8, frame.Length - 8);
        if (ReadUInt(frame, 0) != Magic || Checksum(frame) != ReadUInt(frame, frame.Length - 4))
        {
            throw new IOException("FusionCoreDevice: a frame with a bad magic or checksum");
        }
        return new Frame { Dest = (byte)((frame[4] >> 2) & 3), Channel = (byte)(frame[4] >> 4), Command = frame[5], PacketId = frame[7], Payload = frame.Skip(8).Take(length).ToArray() };
    }

    /// <summary>A frame from the base's unit source to the client (ROUTING_PCHOST).</summary>
    static byte[] Pack(byte source, byte channel, byte command, byte packetId, byte[] payload)
    {
        var frame = new byte[8 + Padded(payload.Length) + 4];
        WriteUInt(Magic, frame, 0);
        frame[4] = (byte)(source | (ROUTING_PCHOST << 2) | (channel << 4));
        frame[5] = command;
        frame[6] = (byte)(payload.Length - 1);
        frame[7] = packetId;
        Array.Copy(payload, 0, frame, 8, payload.Length);
        for (int i = 8 + payload.Length; i < frame.Length - 4; i++)
        {
            frame[i] = 0xFF;
        }
        WriteUInt(Checksum(frame), frame, frame.Length - 4);
        return frame;
    }

    /// <summary>The checksum over the words after the magic, up to the checksum word.</summary>
    static uint Checksum(byte[] frame)
    {
        uint checksum = 0;
        for (int i = 4; i < frame.Length - 4; i += 4)
        {
            checksum = checksum * ChecksumMultiplier + ReadUInt(frame, i);
        }
        return checksum;
    }

    static int Padded(int length)
    {
        return (length + 3) & ~3;
    }

    void Write(Stream stream, byte[] frame)
    {
        lock (m_Lock)
        {
            stream.Write(frame, 0, frame.Length);
        }
    }
}
