/*
 * Drives ZebarUse against the in-memory reader: it connects reader "1", runs an inventory on
 * antennas 1 and 2 while tags are placed, and prints the recorded rows. It then rewrites one tag's
 * EPC with selectTM16 and runs the inventory again.
 */
using System;
using System.Data;
using Zebars;

// The reader here is the stand-in in stubs/Symbol.RFID3: PlaceTag carries tags past its antennas.
ZebarUse use = new ZebarUse();
Console.WriteLine("RFID_Use 127.0.0.1: " + use.RFID_Use(new Reader { Read_ID = "1", Read_IP = "127.0.0.1" }));
// An empty address fails the stub's IP check in Connect, so this line prints False.
Console.WriteLine("RFID_Use empty Read_IP: " + use.RFID_Use(new Reader { Read_ID = "2", Read_IP = "" }));

Symbol.RFID3.RFIDReader rfid = ZebarUse.Controls["1"].rfidreader;
rfid.PlaceTag(1, "E28068940000400A1B2C3D01");
rfid.PlaceTag(2, "E28068940000400A1B2C3D02");
rfid.PlaceTag(3, "E28068940000400A1B2C3D03");

DataTable antennas = new DataTable();
antennas.Columns.Add("Antenna_Num");
antennas.Rows.Add(1);
antennas.Rows.Add(2);
// Tags 01 and 02 are read as soon as the inventory starts. Tag 03 sits on antenna 3, which is not
// in the list, so it is not read.
use.RFID_Perform_Start("1", antennas);
rfid.PlaceTag(1, "E28068940000400A1B2C3D04");
use.RFID_Perform_End("1");
Print();

Console.WriteLine("selectTM16 1234 into E28068940000400A1B2C3D01: " + use.selectTM16("1234", "E28068940000400A1B2C3D01", "1"));
use.RFID_Perform_Start("1", antennas);
use.RFID_Perform_End("1");
Print();

static void Print()
{
    Console.WriteLine("host\tantenna\ttag ID");
    foreach (DataTable table in ZebarUse.ds.Tables)
        foreach (DataRow row in table.Rows)
            Console.WriteLine(row["hostname"] + "\t" + row["AntennaID"] + "\t" + row["taID"]);
}
