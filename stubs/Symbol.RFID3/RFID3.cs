// Stand-in for Zebra's Symbol.RFID3 reader API and for the fixed RFID reader device behind it:
// only what src/Zebar.cs calls. The reader's field (the tags in reach of each antenna) is kept in memory,
// and PlaceTag carries a tag past an antenna. Replace it with the real Symbol.RFID3 assembly for real readers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Symbol.RFID3
{
    public class RFIDReader
    {
        // (antenna, EPC bank of a tag in its reach: 2 bytes CRC, 2 bytes PC, then the EPC)
        private readonly List<KeyValuePair<ushort, byte[]>> field = new List<KeyValuePair<ushort, byte[]>>();

        public Events Events { get; }
        public Actions Actions { get; }

        /// <summary>
        /// The port and timeout are ignored in this stub, unlike Symbol.RFID3, which uses them to
        /// reach the reader.
        /// </summary>
        public RFIDReader(String hostName, int port, int timeoutMilliseconds)
        {
            Events = new Events(hostName);
            Actions = new Actions(this);
        }

        public void Connect()
        {
            if (!IPAddress.TryParse(Events.HostName, out _))
                throw new OperationFailureException("Reader " + Events.HostName + " is not reachable");
        }

        /// <summary>Puts a tag in reach of an antenna; a running inventory on that antenna reads it.</summary>
        public void PlaceTag(ushort antenna, String epcHex)
        {
            byte[] bank = Find(epcHex, null) ?? new byte[4].Concat(Convert.FromHexString(epcHex)).ToArray();
            field.Add(new KeyValuePair<ushort, byte[]>(antenna, bank));
            Actions.Inventory.Read(antenna, bank);
        }

        internal IEnumerable<KeyValuePair<ushort, byte[]>> Field(ushort[] antennas)
        {
            return field.Where(t => antennas == null || antennas.Contains(t.Key));
        }

        internal byte[] Find(String tagID, ushort[] antennas)
        {
            return Field(antennas).Select(t => t.Value).FirstOrDefault(b => TagID(b).Equals(tagID, StringComparison.OrdinalIgnoreCase));
        }

        internal static String TagID(byte[] bank)
        {
            return Convert.ToHexString(bank, 4, bank.Length - 4);
        }
    }

    public class Events
    {
        public delegate void ReadNotifyHandler(object sender, ReadEventArgs e);

        public event ReadNotifyHandler ReadNotify;

        public String HostName { get; }

        internal Events(String hostName)
        {
            HostName = hostName;
        }

        internal void Notify(ushort antenna, byte[] bank)
        {
            ReadNotify?.Invoke(this, new ReadEventArgs { ReadEventData = new ReadEventData { TagData = new TagData { TagID = RFIDReader.TagID(bank), AntennaID = antenna } } });
        }

        public class ReadEventArgs : EventArgs
        {
            public ReadEventData ReadEventData { get; internal set; }
        }
    }

    public class ReadEventData
    {
        public TagData TagData { get; internal set; }
    }

    public class TagData
    {
        public String TagID { get; internal set; }
        public ushort AntennaID { get; internal set; }
    }

    public class Actions
    {
        public Inventory Inventory { get; }
        public TagAccess TagAccess { get; }

        internal Actions(RFIDReader reader)
        {
            Inventory = new Inventory(reader);
            TagAccess = new TagAccess(reader);
        }
    }

    public class Inventory
    {
        private readonly RFIDReader reader;
        private ushort[] running;

        internal Inventory(RFIDReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// postFilter and triggerInfo are ignored in this stub, unlike Symbol.RFID3, which applies
        /// them to the inventory.
        /// </summary>
        public void Perform(object postFilter, object triggerInfo, AntennaInfo antennaInfo)
        {
            running = antennaInfo.AntennaID;
            foreach (KeyValuePair<ushort, byte[]> tag in reader.Field(running))
                Read(tag.Key, tag.Value);
        }

        public void Stop()
        {
            running = null;
        }

        internal void Read(ushort antenna, byte[] bank)
        {
            if (running != null && running.Contains(antenna))
                reader.Events.Notify(antenna, bank);
        }
    }

    public class AntennaInfo
    {
        public ushort[] AntennaID { get; }

        public AntennaInfo(ushort[] antennaID)
        {
            AntennaID = antennaID;
        }
    }

    public class TagAccess
    {
        private readonly RFIDReader reader;

        internal TagAccess(RFIDReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// The access password and memory bank are ignored in this stub. It copies WriteData into
        /// the in-memory bank at ByteOffset, counted from the CRC, whereas Symbol.RFID3 writes to
        /// the tag through the reader.
        /// </summary>
        public void WriteWait(String tagID, WriteAccessParams writeAccessParams, AntennaInfo antennaInfo)
        {
            byte[] bank = reader.Find(tagID, antennaInfo?.AntennaID)
                ?? throw new OperationFailureException("Tag " + tagID + " is not in the field");
            Array.Copy(writeAccessParams.WriteData, 0, bank, writeAccessParams.ByteOffset, writeAccessParams.WriteDataLength);
        }

        public class WriteAccessParams
        {
            public uint AccessPassword { get; set; }
            public MEMORY_BANK MemoryBank { get; set; }
            public ushort ByteOffset { get; set; }
            public ushort WriteDataLength { get; set; }
            public byte[] WriteData { get; set; }
        }
    }

    public enum MEMORY_BANK
    {
        MEMORY_BANK_EPC
    }

    public class AccessOperationResult
    {
    }

    public class OperationFailureException : Exception
    {
        public OperationFailureException(String message) : base(message)
        {
        }
    }

    public class InvalidUsageException : Exception
    {
    }
}
