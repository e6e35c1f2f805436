/*
 * Captures the device's OS, GPU name, GPU and system memory sizes, model and processor type, and
 * round-trips them through a versioned binary format. Serialize writes a version number and then
 * the six fields in a fixed order. The reader constructor reads them back in that same order, so
 * both must change together. Data tagged with a version newer than this code's is rejected with an
 * exception.
 */
namespace Framework
{
    using System;
    using UnityEngine;
    using Framework.UnityPort;

    public class DeviceDetails
    {
        public DeviceDetails()
        {
            this.OperatingSystem = SystemInfo.operatingSystem;
            this.GraphicsDeviceName = SystemInfo.graphicsDeviceName;
            this.GraphicsMemorySize = SystemInfo.graphicsMemorySize;
            this.SystemMemorySize = SystemInfo.systemMemorySize;
            this.DeviceModel = SystemInfo.deviceModel;
            this.ProcessorType = SystemInfo.processorType;
        }

        /// <summary>
        /// Readers accept data tagged with this version or any lower one, and throw on a higher
        /// one.
        /// </summary>
        private const ushort VERSION = 1;

        public DeviceDetails(NetworkReader r)
        {
            // An older version passes this check but is still read with the current field layout.
            var version = r.ReadUInt16();
            if (version > VERSION)
            {
                throw new Exception("Unsupported DeviceDetails version: " + version + "(support up to " + VERSION + ")");
            }

            this.OperatingSystem = r.ReadString();
            this.GraphicsDeviceName = r.ReadString();
            // SystemInfo reports both memory sizes in megabytes as 32-bit integers.
            this.GraphicsMemorySize = r.ReadInt32();
            this.SystemMemorySize = r.ReadInt32();
            this.DeviceModel = r.ReadString();
            this.ProcessorType = r.ReadString();
        }

        public string OperatingSystem
        {
            get;private set;
        }

        public string GraphicsDeviceName
        {
            get; private set;
        }

        public int GraphicsMemorySize
        {
            get; private set;
        }

        public int SystemMemorySize
        {
            get; private set;
        }

        public string DeviceModel
        {
            get; private set;
        }

        public string ProcessorType
        {
            get; private set;
        }

        public void Serialize(NetworkWriter w)
        {
            // The cast makes the two-byte write explicit so it lines up with ReadUInt16 in the
            // reader constructor.
            w.Write((ushort)VERSION);
            w.Write(this.OperatingSystem);
            w.Write(this.GraphicsDeviceName);
            w.Write(this.GraphicsMemorySize);
            w.Write(this.SystemMemorySize);
            w.Write(this.DeviceModel);
            w.Write(this.ProcessorType);
        }
    }
}
