using System;
using System.IO;
using MicroChipAPI_DVT;
using Xunit;

/// <summary>
/// The bootloader library against the stand-in for MicroChipAPILib.dll.
/// </summary>
public class BootloaderTests
{
    [Fact]
    public void EnumerationReturnsOnlyTheInstancesTheLibraryFilled()
    {
        Assert.Equal(new ushort[] { 0 }, APIWrapper.EnumerateDevices(DEVICETYPE.QSFPDD));
    }

    [Fact]
    public void APingThatCannotBeCarriedOutThrows()
    {
        var wrapper = new APIWrapper();

        Assert.Equal(PINGRESULT.RECEIVEDECHOREPLY, wrapper.Ping("127.0.0.1"));
        Assert.Throws<PingException>(() => wrapper.Ping(""));
    }

    [Fact]
    public void ASecondDisposeDoesNothing()
    {
        var wrapper = new APIWrapper(DEVICETYPE.QSFPDD, 0);

        wrapper.Dispose();
        wrapper.Dispose();
    }

    [Fact]
    public void AFirmwareUpdateRunsThroughItsStepsInOrder()
    {
        string hex = CommunicationLayerTests.WriteHexFile();
        using var wrapper = new APIWrapper(DEVICETYPE.QSFPDD, 0);

        Assert.True(wrapper.ConnectBootloader());
        Assert.False(wrapper.SendCommand((char)T_COMMANDS.PROGRAM_FLASH, 3, 5000));
        Assert.False(wrapper.LoadHexFile(hex + ".missing", false));
        Assert.True(wrapper.LoadHexFile(hex, false));
        Assert.True(wrapper.SendCommand((char)T_COMMANDS.ERASE_FLASH, 3, 5000));
        Assert.True(wrapper.SendCommand((char)T_COMMANDS.PROGRAM_FLASH, 3, 5000));
        Assert.True(wrapper.SendCommand((char)T_COMMANDS.READ_CRC, 3, 5000));
        Assert.True(wrapper.SendCommand((char)T_COMMANDS.JMP_TO_APP, 1, 10));
        File.Delete(hex);
    }

    [Fact]
    public void AnEncryptedHexDecryptsLoadsAndDumpsBack()
    {
        string hex = CommunicationLayerTests.WriteHexFile();
        string encrypted = hex + ".enc", decrypted = hex + ".dec", dump = hex + ".dump";
        using var wrapper = new APIWrapper("127.0.0.1");

        Assert.False(wrapper.DumpMemory(true, false, dump));
        Assert.True(wrapper.EncryptFile(hex, encrypted));
        Assert.NotEqual(File.ReadAllBytes(hex), File.ReadAllBytes(encrypted));
        Assert.True(wrapper.DecryptFile(decrypted, encrypted));
        Assert.Equal(File.ReadAllBytes(hex), File.ReadAllBytes(decrypted));
        Assert.True(wrapper.LoadHexFile(encrypted, true));
        Assert.True(wrapper.DumpMemory(true, false, dump));
        Assert.Contains(CommunicationLayerTests.HexRecord, File.ReadAllText(dump));
        foreach (string file in new[] { hex, encrypted, decrypted, dump })
            File.Delete(file);
    }
}
