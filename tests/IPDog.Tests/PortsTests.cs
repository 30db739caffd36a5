/*
 * Checks that gallerex.Ports.Ports loads a semicolon-separated port file, and that a missing file
 * is reported through Ok and ErrorReason.
 */
using System.IO;
using Xunit;

public class PortsTests
{
    [Fact]
    public void LoadKeepsFullLinesAndTheFirstEntryOfANumber()
    {
        string file = Path.GetTempFileName();
        // "81;tcp;short" has too few fields and is dropped, so Get returns null; the second 80
        // line is ignored because the first entry for a number is kept; the fifth field becomes
        // TrojanInfo.
        File.WriteAllLines(file, new[] { "80;tcp;http;World Wide Web;", "81;tcp;short", "80;tcp;other;Repeated;", "31337;udp;bo;Back door;Trojan" });
        gallerex.Ports.Ports ports = new gallerex.Ports.Ports { PortFilename = file };
        ports.Load();
        File.Delete(file);

        Assert.True(ports.Ok);
        Assert.Equal("http", ports.Get("80").Keyword);
        Assert.Null(ports.Get("81"));
        Assert.Equal("Trojan", ports.Get("31337").TrojanInfo);
    }

    [Fact]
    public void MissingFileGivesTheReason()
    {
        gallerex.Ports.Ports ports = new gallerex.Ports.Ports { PortFilename = "/nonexistent/IPDog_Ports.txt" };
        ports.Load();
        Assert.False(ports.Ok);
        Assert.Equal("File /nonexistent/IPDog_Ports.txt not found!", ports.ErrorReason);
    }
}
