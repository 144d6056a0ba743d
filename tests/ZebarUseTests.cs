/*
 * Checks ZebarUse against the in-memory reader. Connecting keeps the Reader under its ID. An
 * inventory records one row per tag and antenna, only on the listed antennas and only while it
 * runs. selectTM16 replaces a tag's EPC with the zero-padded asset number. Failing calls return
 * false instead of throwing.
 */
using System;
using System.Data;
using System.Linq;
using Symbol.RFID3;
using Xunit;
using Zebars;

public class ZebarUseTests
{
    private readonly ZebarUse use = new ZebarUse();

    // ZebarUse.Controls and ZebarUse.ds are static: each test has its own reader ID and host.
    private RFIDReader Connect(String id, String ip)
    {
        Assert.True(use.RFID_Use(new Reader { Read_ID = id, Read_IP = ip }));
        return ZebarUse.Controls[id].rfidreader;
    }

    private static DataTable Antennas(params int[] antennas)
    {
        DataTable data = new DataTable();
        data.Columns.Add("Antenna_Num");
        foreach (int antenna in antennas)
            data.Rows.Add(antenna);
        return data;
    }

    /// <summary>
    /// Rows are read from the DataSet table named after the reader's host. They are sorted so the
    /// assertions do not depend on the order in which reads arrived.
    /// </summary>
    private static String[] Rows(String host)
    {
        return ZebarUse.ds.Tables[host].Rows.Cast<DataRow>()
            .Select(r => r["hostname"] + " " + r["AntennaID"] + " " + r["taID"]).OrderBy(s => s).ToArray();
    }

    [Fact]
    public void RFID_Use_connects_and_keeps_reader_under_its_ID()
    {
        Reader reader = new Reader { Read_ID = "connect", Read_IP = "127.0.0.1" };
        Assert.True(use.RFID_Use(reader));
        Assert.Same(reader, ZebarUse.Controls["connect"].reader);
    }

    [Fact]
    public void Inventory_records_one_row_per_tag_and_antenna_on_its_antennas()
    {
        RFIDReader rfid = Connect("inventory", "127.0.0.2");
        rfid.PlaceTag(1, "E20000000000000000000001");
        rfid.PlaceTag(3, "E20000000000000000000003");
        Assert.True(use.RFID_Perform_Start("inventory", Antennas(1, 2)));
        rfid.PlaceTag(1, "E20000000000000000000001");
        rfid.PlaceTag(2, "E20000000000000000000001");
        rfid.PlaceTag(2, "E20000000000000000000002");
        // Tag 1 on antenna 1 is read twice, once when the inventory starts and once when placed
        // again, yet it yields one row. Tag 3 on antenna 3 is outside the list and gives none.
        Assert.Equal(new[] {
            "127.0.0.2 1 E20000000000000000000001",
            "127.0.0.2 2 E20000000000000000000001",
            "127.0.0.2 2 E20000000000000000000002" }, Rows("127.0.0.2"));
    }

    [Fact]
    public void Tag_placed_after_RFID_Perform_End_is_not_recorded()
    {
        RFIDReader rfid = Connect("stop", "127.0.0.3");
        rfid.PlaceTag(1, "E20000000000000000000001");
        Assert.True(use.RFID_Perform_Start("stop", Antennas(1)));
        Assert.True(use.RFID_Perform_End("stop"));
        rfid.PlaceTag(1, "E20000000000000000000002");
        Assert.Equal(new[] { "127.0.0.3 1 E20000000000000000000001" }, Rows("127.0.0.3"));
    }

    [Fact]
    public void SelectTM16_writes_padded_asset_number_into_the_tags_EPC()
    {
        RFIDReader rfid = Connect("write", "127.0.0.4");
        rfid.PlaceTag(1, "E20000000000000000000009");
        Assert.True(use.selectTM16("1234", "E20000000000000000000009", "write"));
        // No tag with this ID is in the field, so WriteWait throws and selectTM16 is expected to
        // return false.
        Assert.False(use.selectTM16("5678", "E2000000000000000000000A", "write"));
        use.RFID_Perform_Start("write", Antennas(1));
        // The write changes the byte array held in the field, so the inventory reads the tag under
        // its new EPC: 1234 padded on the left to 24 hex digits.
        Assert.Equal(new[] { "127.0.0.4 1 000000000000000000001234" }, Rows("127.0.0.4"));
    }

    [Fact]
    public void Failures_return_false()
    {
        Assert.False(use.RFID_Use(new Reader { Read_ID = "unreachable", Read_IP = "" }));
        Assert.False(ZebarUse.Controls.ContainsKey("unreachable"));
        Assert.False(use.RFID_Perform_Start("unknown", Antennas(1)));
        Assert.False(use.RFID_Perform_End("unknown"));
        Connect("badhex", "127.0.0.5").PlaceTag(1, "E20000000000000000000005");
        // 12G4 holds a non-hex digit, and the test expects false even though the tag is in the
        // field.
        Assert.False(use.selectTM16("12G4", "E20000000000000000000005", "badhex"));
    }
}
