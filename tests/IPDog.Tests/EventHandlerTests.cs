using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using gallerex.IPDog;
using ReceiveAll;
using Xunit;

public class EventHandlerTests
{
    readonly ListView incoming = new ListView(), outgoing = new ListView(), ports = new ListView();
    readonly gallerex.IPDog.EventHandler handler;

    public EventHandlerTests()
    {
        // Must run before the handler writes rows, so that the subitem indexes the asserts read
        // exist.
        ListViewHandler.SetupListViews(incoming, outgoing, ports);
        handler = new gallerex.IPDog.EventHandler(incoming, outgoing, ports, "127.0.0.1");
        // The file is deleted right after Load, so the port 80 lookups later rely on what Load
        // keeps in memory.
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "80;tcp;http;World Wide Web HTTP;\n");
        formMain.ports = new gallerex.Ports.Ports { PortFilename = file };
        formMain.ports.Load();
        File.Delete(file);
    }

    /// <summary>
    /// The same port serves as origin and destination, so the port column holds it whichever
    /// direction the handler shows.
    /// </summary>
    static RawSocket.PacketArrivedEventArgs Packet(string from, string to, string port)
    {
        return new RawSocket.PacketArrivedEventArgs { OriginationAddress = from, DestinationAddress = to,
            OriginationPort = port, DestinationPort = port, Protocol = "TCP", PacketLength = 40 };
    }

    /// <summary>
    /// Matches on column 1, the IP address; null means "not yet arrived" to the polling loop.
    /// </summary>
    static ListViewItem Row(ListView lv, string address)
    {
        foreach (ListViewItem item in lv.Items)
            if (item.SubItems[1].Text == address)
                return item;
        return null;
    }

    [Fact]
    public void SetupListViewsGivesTheColumnsTheHandlerWrites()
    {
        foreach (ListView lv in new[] { incoming, outgoing })
        {
            Assert.Equal(7, lv.Columns.Count);
            Assert.Contains("IP", lv.Columns[1].Text);
            Assert.Contains("Host", lv.Columns[2].Text);
            Assert.Equal("#Accesses", lv.Columns[3].Text);
        }
        Assert.Equal("#Accesses", ports.Columns[1].Text);
        Assert.Equal("Port#", ports.Columns[2].Text);
    }

    [Fact]
    public void MonitoringListsLoopbackPackets()
    {
        // RawSocket.Run captures this context and posts PacketArrival onto this thread; those
        // posts run only when Application.DoEvents pumps messages below.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        RawSocket sockets = new RawSocket();
        sockets.CreateAndBindSocket("127.0.0.1");
        sockets.PacketArrival += new RawSocket.PacketArrivedEventHandler(handler.Handler);
        sockets.KeepRunning = true;
        sockets.Run();

        UdpClient local = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 0));
        UdpClient from = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
        UdpClient to = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 0));
        from.Send(new byte[5], 5, (IPEndPoint) local.Client.LocalEndPoint);
        local.Send(new byte[7], 7, (IPEndPoint) to.Client.LocalEndPoint);

        ListViewItem inRow = null, outRow = null;
        // Polls at most 100 times 50 ms, about five seconds, until both rows appear.
        for (int i = 0; i < 100 && (inRow == null || outRow == null); i++)
        {
            Thread.Sleep(50);
            Application.DoEvents();
            inRow = Row(incoming, "127.0.0.2");
            outRow = Row(outgoing, "127.0.0.3");
        }
        // Closing the sockets makes the blocked Receive calls throw, which ends the receiving
        // threads.
        sockets.Shutdown();
        sockets.KeepRunning = false;

        Assert.False(sockets.Running);
        Assert.NotNull(inRow);
        Assert.Equal(((IPEndPoint) from.Client.LocalEndPoint).Port.ToString(), inRow.SubItems[4].Text);
        // IPv4 total length: a 20-byte IP header, an 8-byte UDP header and the payload, so 5 bytes
        // give 33 and 7 give 35; column 4 holds the remote side's port.
        Assert.Equal("33", inRow.SubItems[5].Text);
        Assert.Equal("UDP", inRow.SubItems[6].Text);
        Assert.NotNull(outRow);
        Assert.Equal(((IPEndPoint) to.Client.LocalEndPoint).Port.ToString(), outRow.SubItems[4].Text);
        Assert.Equal("35", outRow.SubItems[5].Text);
    }

    [Fact]
    public void HostNameIsWrittenOnTheListsThread()
    {
        // Reading Handle creates the window, so the list has an owning thread for the cross-thread
        // check to compare against.
        IntPtr handle = incoming.Handle;
        ListViewItem row = incoming.Items.Add("now");
        row.SubItems.Add("127.0.0.1");
        row.SubItems.Add("");
        Resolver resolver = new Resolver { Lvi = row, ColIndexIPAdress = 1, ColIndexHostname = 2 };
        Exception error = null;
        // Makes a direct write from the resolver thread throw instead of passing; the error is
        // captured and asserted null. It is reset in finally because the setting is static.
        Control.CheckForIllegalCrossThreadCalls = true;
        try
        {
            new Thread(delegate () { try { resolver.ResolveIP(); } catch (Exception ex) { error = ex; } }).Start();
            // Waits while the host name is empty or still "resolving...", pumping messages so
            // writes marshalled to this thread can run.
            for (int i = 0; i < 100 && error == null && (row.SubItems[2].Text == "" || row.SubItems[2].Text == "resolving..."); i++)
            {
                Thread.Sleep(50);
                Application.DoEvents();
            }
        }
        finally
        {
            Control.CheckForIllegalCrossThreadCalls = false;
        }
        Assert.Null(error);
        Assert.Equal(Dns.Resolve("127.0.0.1").HostName, row.SubItems[2].Text);
    }

    [Fact]
    public void RepeatedAddressCountsAndOwnAddressGoesOut()
    {
        handler.Handler(null, Packet("127.0.0.2", "127.0.0.1", "80"));
        handler.Handler(null, Packet("127.0.0.2", "127.0.0.1", "80"));
        handler.Handler(null, Packet("127.0.0.1", "127.0.0.3", "80"));

        Assert.Single(incoming.Items);
        Assert.Equal("2", incoming.Items[0].SubItems[3].Text);
        Assert.Equal("127.0.0.3", Row(outgoing, "127.0.0.3").SubItems[1].Text);
    }

    [Fact]
    public void ExcludedAddressAddsNoRow()
    {
        // A static table shared by all tests; the key is removed in finally so later tests see no
        // exclusion.
        Config.htExcludeIncomingIPAdress.Add("127.0.0.4", null);
        try
        {
            handler.Handler(null, Packet("127.0.0.4", "127.0.0.1", "80"));
            Assert.Empty(incoming.Items);
        }
        finally
        {
            Config.htExcludeIncomingIPAdress.Remove("127.0.0.4");
        }
    }

    [Fact]
    public void PortRowNamesThePortOrTheReason()
    {
        // The newest port row comes first, hence 82, 81, 80. Port 80 is in the file and shows
        // http, 81 is not and shows "<Unbekannt>", and 82 arrives after a failed load, so both its
        // text columns carry ErrorReason.
        handler.Handler(null, Packet("127.0.0.2", "127.0.0.1", "80"));
        handler.Handler(null, Packet("127.0.0.2", "127.0.0.1", "81"));
        formMain.ports = new gallerex.Ports.Ports { PortFilename = "/nonexistent/IPDog_Ports.txt" };
        formMain.ports.Load();
        handler.Handler(null, Packet("127.0.0.2", "127.0.0.1", "82"));

        Assert.Equal(new[] { "82", "81", "80" }, new[] { ports.Items[0].SubItems[2].Text, ports.Items[1].SubItems[2].Text, ports.Items[2].SubItems[2].Text });
        Assert.Equal("http", ports.Items[2].SubItems[3].Text);
        Assert.Equal("<Unbekannt>", ports.Items[1].SubItems[4].Text);
        Assert.Equal(formMain.ports.ErrorReason, ports.Items[0].SubItems[3].Text);
        Assert.Equal(formMain.ports.ErrorReason, ports.Items[0].SubItems[4].Text);
    }

    [Fact]
    public void ClearedListFillsAgainFromOne()
    {
        handler.Handler(null, Packet("127.0.0.2", "127.0.0.1", "80"));
        handler.Handler(null, Packet("127.0.0.5", "127.0.0.1", "80"));
        // After clearing, the same address starts a new row counted 1 rather than continuing from
        // 2.
        handler.ClearList(incoming);
        handler.Handler(null, Packet("127.0.0.2", "127.0.0.1", "80"));

        Assert.Single(incoming.Items);
        Assert.Equal("1", incoming.Items[0].SubItems[3].Text);
    }
}
