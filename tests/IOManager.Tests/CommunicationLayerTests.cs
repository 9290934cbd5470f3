/*
 * Exercises the IOManager communication wrappers end to end: comma-separated parameter parsing in
 * ConnectionWrapper.OpenConnection, hex-file extraction, reconnecting the CMIS link, register
 * write and read-back, send and receive echo, Ethernet and DHCP settings, and a USB scan checked
 * against ModuleDictionary. Tests that need an open link get it from OpenWrapper, which asserts
 * the open succeeded, so a failed open shows up inside the calling test. Where a test opened a
 * connection it calls CloseConnection before DestroyInstance. The hex test deletes its temporary
 * file only after its last assertion, so a failing assertion leaves the file behind.
 */
using System;
using System.IO;
using System.Linq;
using IOManager;
using Xunit;

/// <summary>
/// The communication layer against the stand-in for CommunicationManager.dll.
/// </summary>
public class CommunicationLayerTests
{
    /// <summary>
    /// Written as the first line of the temporary hex file; HexRecordData holds the 16 bytes that
    /// ExtractHexData is expected to return for it, and 16 is also the length the extraction test
    /// asserts.
    /// </summary>
    internal const string HexRecord = ":10010000214601360121470136007EFE09D2190140";
    internal static readonly byte[] HexRecordData = { 0x21, 0x46, 0x01, 0x36, 0x01, 0x21, 0x47, 0x01, 0x36, 0x00, 0x7E, 0xFE, 0x09, 0xD2, 0x19, 0x01 };

    internal static string WriteHexFile()
    {
        // A GUID file name keeps repeated or parallel runs from sharing a file; the caller owns
        // the returned path and must delete it.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hex");
        File.WriteAllLines(path, new[] { HexRecord, ":00000001FF" });
        return path;
    }

    /// <summary>
    /// Builds an RTOS/FPGA wrapper over Ethernet and opens it at loopback; the caller owns the
    /// returned wrapper and must close and destroy it.
    /// </summary>
    static CommunicationWrapper OpenWrapper()
    {
        var wrapper = new CommunicationWrapper(CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_RTOS_FPGA, CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION);
        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.OpenConnection("127.0.0.1"));
        return wrapper;
    }

    [Fact]
    public void ACommaParameterNeedsAWholeNumberTimeoutAsItsThirdField()
    {
        var connection = new ConnectionWrapper(CONNECTIONTYPE.SERIAL_CONNECTION);

        // As asserted here, a parameter with only port and baud fails with
        // IndexOutOfRangeException because the third field is missing, a non-numeric third field
        // fails with FormatException, and "COM3,115200,2000" succeeds.
        Assert.Throws<IndexOutOfRangeException>(() => connection.OpenConnection("COM3,115200", 0));
        Assert.Throws<FormatException>(() => connection.OpenConnection("COM3,115200,soon", 0));
        Assert.Equal(CONNECTIONSTATUS.CONNECTION_SUCCESS, connection.OpenConnection("COM3,115200,2000", 0));
        connection.CloseConnection();
        connection.DestroyInstance();
    }

    [Fact]
    public void HexExtractionGivesTheFileDataOrAnEmptyArray()
    {
        var wrapper = new CommunicationWrapper(CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_MICRO, CNXNAPI_CONNECTIONTYPE.CNXNAPI_ETHERNET_CONNECTION);
        string hex = WriteHexFile();

        // The out length must match the size of the returned array: 16 for the single record.
        Assert.Equal(HexRecordData, wrapper.ExtractHexData(hex, out uint length));
        Assert.Equal(16u, length);
        // A missing file must give a non-null empty array and a length of 0, not an exception.
        byte[] missing = wrapper.ExtractHexData(hex + ".missing", out length);
        Assert.NotNull(missing);
        Assert.Empty(missing);
        Assert.Equal(0u, length);
        wrapper.DestroyInstance();
        File.Delete(hex);
    }

    [Fact]
    public void TheInterconnectLinkConnectsAgainAfterADisconnect()
    {
        var cmis = new CMISAPIWrapper();

        // Connect on the same instance must succeed again after Disconnect(false);
        // Disconnect(true) ends the test.
        Assert.True(cmis.Connect(DEVICETYPE.QDD, 1));
        cmis.Disconnect(false);
        Assert.True(cmis.Connect(DEVICETYPE.QDD, 1));
        cmis.Disconnect(true);
    }

    [Fact]
    public void ARegisterWrittenAtAModuleIndexReadsBack()
    {
        CommunicationWrapper wrapper = OpenWrapper();
        var register = new RegisterInfo { index = 2, address = 0x1A };
        // read starts at 0, so the final check passes only if AccessRegister filled it through the
        // ref.
        ushort written = 0xBEEF, read = 0;

        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.AccessRegister(CNXNAPI_REGISTERACCESS.CNXNAPI_WRITE, register, ref written));
        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.AccessRegister(CNXNAPI_REGISTERACCESS.CNXNAPI_READ, register, ref read));
        Assert.Equal(0xBEEF, read);
        wrapper.CloseConnection();
        wrapper.DestroyInstance();
    }

    [Fact]
    public void SentBytesComeBackOnReceive()
    {
        CommunicationWrapper wrapper = OpenWrapper();
        byte[] sent = { 1, 20, 255 };
        // The buffer is far larger than the 3 sent bytes; received reports how many were filled,
        // so only buffer.Take(received) is compared with sent.
        var buffer = new byte[8192];
        int received = 0;

        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.Send(sent, sent.Length, 5));
        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.Receive(buffer, buffer.Length, 5, ref received));
        Assert.Equal(sent, buffer.Take(received));
        wrapper.CloseConnection();
        wrapper.DestroyInstance();
    }

    [Fact]
    public void EthernetSettingsAndDhcpAreAppliedAndReadBack()
    {
        CommunicationWrapper wrapper = OpenWrapper();
        var settings = new EthernetInfo { IPAddress = "127.0.0.5", mask = "255.0.0.0", gateway = "127.0.0.1", MAC = "02:00:00:00:00:05" };
        var read = new EthernetInfo();
        bool dhcp = false;

        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.SetEthernetInfo(settings));
        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.GetEthernetInfo(ref read));
        // read must equal settings by the equality that Assert.Equal applies to EthernetInfo.
        Assert.Equal(settings, read);
        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.SetDHCPMode(true));
        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.GetDHCPMode(ref dhcp));
        Assert.True(dhcp);
        // DHCP is set back to false without checking the status, before the connection is closed.
        wrapper.SetDHCPMode(false);
        wrapper.CloseConnection();
        wrapper.DestroyInstance();
    }

    [Fact]
    public void AUsbScanFindsAnInstrumentWhoseBoardInfoNamesACatalogueModel()
    {
        var devices = new UsbDevieInfo[30];
        int count = 0;
        // The 30-element array is the capacity given to the scan, and count reports how many
        // entries were filled; exactly one instrument must be attached.
        CommunicationWrapper.GetAllUsbDevices(devices, ref count);
        Assert.Equal(1, count);

        var wrapper = new CommunicationWrapper(CNXNAPI_COMMUNICATIONTYPE.CNXNAPI_LEG_FPGA, CNXNAPI_CONNECTIONTYPE.CNXNAPI_USB_CONNECTION);
        // The connection parameter joins port, vendor ID and product ID with commas, all taken
        // from the first scanned entry.
        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.OpenConnection($"{devices[0].port},{devices[0].v_id},{devices[0].p_id}"));
        var board = new BoardInfo();
        Assert.Equal(CNXNAPI_STATUS.CNXNAPI_SUCCESS, wrapper.GetBoardInfo(ref board));
        Assert.True(ModuleDictionary.SupportedDevices.ContainsKey(board.boardID));
        // The catalogue stores VID as a hex string, so it is parsed in base 16 before it is
        // compared with the numeric v_id from the scan.
        Assert.Equal(Convert.ToUInt16(ModuleDictionary.SupportedDevices[board.boardID].VID, 16), devices[0].v_id);
        Assert.False(string.IsNullOrEmpty(board.SN));
        wrapper.CloseConnection();
        wrapper.DestroyInstance();
    }
}
