/*
 * Connects Zebra RFID readers through Symbol.RFID3, starts and stops inventory on chosen antennas,
 * collects each reported tag into an in-memory DataSet, and writes a hex value into a tag's EPC
 * memory. RFID_Use must run first for a reader: it connects, hooks the read callback and registers
 * the reader in the static Controls dictionary under its Read_ID. Every later call (start, stop,
 * write) looks the reader up there by that ID. Read callbacks from all readers feed the shared
 * static DataSet, one table per reader host name, with duplicates dropped.
 */
using System;
using System.Collections.Generic;
using Symbol.RFID3;
using System.Globalization;

namespace Zebars
{
    public class ZebarUse
    {
        /// <summary>
        /// Shared by every ZebarUse instance and every reader; holds one table per host name, and
        /// the read callback locks on it while adding rows.
        /// </summary>
        public static System.Data.DataSet ds = new System.Data.DataSet();

        #region  设别类型选择

        /// <summary>
        /// 设别类型选择
        /// </summary>
        /// <param name="readers">读写器</param>
        /// <returns></returns>
        public bool RFID_Use(Reader readers)
        {
            try
            {
                // Port 5084 and 10000 are passed as given; the port in Reader.Read_Port is not
                // used here.
                RFIDReader rFIDReader = new RFIDReader(readers.Read_IP, 5084, 10000);

                rFIDReader.Connect();

                // The handler is attached before registration, so if a later step throws, the
                // connected reader stays subscribed but is not in Controls.
                rFIDReader.Events.ReadNotify += new Symbol.RFID3.Events.ReadNotifyHandler(Events_ReadNotify);

                ZebarDeviceDriver zebar = new ZebarDeviceDriver(rFIDReader, readers);

                // Dictionary.Add throws when Read_ID is already registered, so registering the
                // same ID twice returns false.
                Controls.Add(readers.Read_ID, zebar);

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region  启动rfid

        /// <summary>
        /// 启动rfid
        /// </summary>
        /// <param name="ID">主机编号</param>
        /// <param name="data">天线数据</param>
        /// <returns></returns>
        public bool RFID_Perform_Start(String ID, System.Data.DataTable data)
        {
            try
            {
                //增加天线
                ushort[] a = new ushort[data.Rows.Count];
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    // Each row's Antenna_Num must parse as a ushort; a blank, non-numeric or
                    // over-65535 value throws and the method returns false.
                    a[i] = Convert.ToUInt16(data.Rows[i]["Antenna_Num"].ToString());
                }
                AntennaInfo ai = new AntennaInfo(a);
                // An ID not in Controls throws KeyNotFoundException, which the catch turns into
                // false; an empty table passes a zero-length antenna array.
                Controls[ID].rfidreader.Actions.Inventory.Perform(null, null, ai);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 关闭rfid
        /// </summary>
        /// <param name="ID">主机编号</param>
        /// <returns></returns>
        public bool RFID_Perform_End(String ID)
        {
            try
            {
                Controls[ID].rfidreader.Actions.Inventory.Stop();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private RFIDReader Connect(RFIDReader rFIDReader, Reader readers)
        {
            rFIDReader.Connect();
            return rFIDReader;
        }
        #endregion

        #region 读取到标签

        /// <summary>
        /// Keyed by Reader.Read_ID; static, so readers registered through one ZebarUse instance are
        /// visible to all others.
        /// </summary>
        public static Dictionary<string, ZebarDeviceDriver> Controls = new Dictionary<string, ZebarDeviceDriver>();
        #region 读取到标签后的相关数据
        private void Events_ReadNotify(object sender, Symbol.RFID3.Events.ReadEventArgs e)
        {
            try
            {
                String _taID = e.ReadEventData.TagData.TagID;

                String _hostName = ((Symbol.RFID3.Events)sender).HostName;

                String _AntennaID = e.ReadEventData.TagData.AntennaID.ToString();

                // Callbacks from several readers can arrive at once; locking the shared DataSet
                // keeps the table search and insert in Duplicateremoval from interleaving.
                lock (ds)
                {
                    Duplicateremoval(_taID, _hostName, _AntennaID);
                }
                return;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #region 标签数据插入表内且去重

        /// <summary>
        /// Keeps one row per (antenna, tag) pair in the host's table. Example: host "h1" reports
        /// tag T on antenna 1 twice, giving one row; T on antenna 2 then adds a second row.
        /// </summary>
        private void Duplicateremoval(String taID, String hostname, String AntennaID)
        {
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                // The table name is compared case-sensitively, so host names differing only in
                // case get separate tables.
                if (ds.Tables[i].TableName.Equals(hostname))
                {
                    System.Data.DataTable dt = ds.Tables[i];
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        String Antenna = dt.Rows[j]["AntennaID"].ToString();
                        String _taID = dt.Rows[j]["taID"].ToString();
                        if (Antenna.Equals(AntennaID))
                        {
                            if (taID.Equals(_taID))
                            {
                                return;
                            }
                        }
                    }
                    System.Data.DataRow dr = ds.Tables[i].NewRow();
                    dr["taID"] = taID;
                    dr["hostname"] = hostname;
                    dr["AntennaID"] = AntennaID;
                    ds.Tables[i].Rows.Add(dr);
                    return;
                }
            }
            // No table for this host yet: generate only builds it, so it is added to the DataSet
            // here after its first row.
            System.Data.DataTable dt2 = generate(hostname);
            System.Data.DataRow dr2 = dt2.NewRow();
            dr2["taID"] = taID;
            dr2["hostname"] = hostname;
            dr2["AntennaID"] = AntennaID;
            dt2.Rows.Add(dr2);
            ds.Tables.Add(dt2);
        }

        #endregion

        #endregion
        #region 生成表
        /// <summary>
        /// Returns a detached table named after the host with three string columns; the caller must
        /// add it to the DataSet.
        /// </summary>
        public System.Data.DataTable generate(String hostname)
        {
            System.Data.DataTable dt = new System.Data.DataTable(hostname);

            dt.Columns.Add("taID", typeof(String));
            dt.Columns.Add("hostname", typeof(String));
            dt.Columns.Add("AntennaID", typeof(String));
            return dt;
        }
        #endregion
        #endregion

        internal string m_SelectedTagID = "";
        internal RFIDReader m_ReaderAPI;

        internal AccessOperationResult m_AccessOpResult;

        #region 写标签

        /// <summary>
        /// Public and reused by every call to selectTM16, so settings from one write remain until
        /// the next call overwrites them.
        /// </summary>
        public TagAccess.WriteAccessParams m_WriteParams = new TagAccess.WriteAccessParams();

        /// <summary>
        /// Assets is the ID of the tag to write and Assets16 the hex value; indexs selects the
        /// reader in Controls. Unknown indexs or non-hex characters end in false.
        /// </summary>
        public bool  selectTM16(String Assets16, String Assets, String indexs)
        {
                m_SelectedTagID = Assets;

                try
                {
                    string strPassword = "";
                    m_WriteParams.AccessPassword = 0;

                    if (strPassword.Length > 0)
                    {
                        if (strPassword.StartsWith("0x"))
                        {
                            strPassword = strPassword.Substring(2, strPassword.Length - 2);
                        }
                        m_WriteParams.AccessPassword = UInt32.Parse(strPassword, NumberStyles.HexNumber);
                    }
                    m_WriteParams.MemoryBank = MEMORY_BANK.MEMORY_BANK_EPC;
                    // Data goes to the EPC bank at byte offset 4, four bytes into the bank.
                    m_WriteParams.ByteOffset = 4;

                    // Padding makes a whole number of 16-bit words, at least 12 bytes. Example:
                    // "ABCDEF" is 3 bytes, odd, so it becomes "00ABCDEF" (4 bytes), then 8 more
                    // "00" pairs give 24 hex characters. Values already over 12 bytes are kept
                    // whole.
                    if (Assets16.Length % 2 != 0)
                    {
                        Assets16 = "0" + Assets16;
                    }
                    if ((Assets16.Length / 2) % 2 != 0)
                    {
                        Assets16 = "00" + Assets16;
                    }
                    if (Assets16.Length / 2 < 12)
                    {
                        int arrlen = 12 - Assets16.Length / 2;
                        for (int i = 0; i < arrlen; i++)
                        {
                            Assets16 = "00" + Assets16;
                        }
                    }

                    // Length is in bytes, half the hex character count, and is always even after
                    // the padding above.
                    m_WriteParams.WriteDataLength = Convert.ToUInt16(Assets16.Length / 2);
                    byte[] WriteData = new byte[m_WriteParams.WriteDataLength];

                    //修改16进制
                    for (int i = 0; i < m_WriteParams.WriteDataLength; i += 2)
                    {
                        // Each pass fills two bytes (one word), reading hex pairs at character
                        // offsets i*2 and (i+1)*2.
                        WriteData[i] = byte.Parse(Assets16.Substring(i * 2, 2), NumberStyles.HexNumber);
                        WriteData[i + 1] = byte.Parse(Assets16.Substring((i + 1) * 2, 2), NumberStyles.HexNumber);
                    }
                    m_WriteParams.WriteData = WriteData;

                    try
                    {
                        // With an empty tag ID no write is issued and the method still returns
                        // true.
                        if (m_SelectedTagID != String.Empty)
                        {
                            Controls[indexs].rfidreader.Actions.TagAccess.WriteWait(m_SelectedTagID, m_WriteParams, null);
                        }
                    }
                    catch (OperationFailureException)
                    {
                        return false;
                    }
                    catch (InvalidUsageException)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                return true;

            
        }
        #endregion
    }

    /// <summary>
    /// Pairs a connected RFIDReader with the Reader settings it came from; these are the values
    /// stored in Controls.
    /// </summary>
    public class ZebarDeviceDriver
    {
        private Reader reader_ = null;
        public Reader reader
        {
            get { return reader_; }
            set { reader_ = value; }
        }
        private RFIDReader rfidreader_ = null;
        public RFIDReader rfidreader
        {
            get { return rfidreader_; }
            set { rfidreader_ = value; }
        }
        public ZebarDeviceDriver()
        {
        }
        public ZebarDeviceDriver(RFIDReader rFIDReader, Reader readers)
        {
            reader = readers;
            rfidreader = rFIDReader;
        }
    }
    /// <summary>
    /// Reader settings: Read_ID is the key into Controls and Read_IP is the host passed to the
    /// connection.
    /// </summary>
    public class Reader
    {
        public String Read_ID { get; set; }
        public String Read_IP { get; set; }
        public String Read_Port { get; set; }
    }

}
