// Stand-in for the raw-socket capture class ReceiveAll.RawSocket that the program was built
// against; that library is outside code and not to be had here. Written from its callers only.
// Linux has no receive-all socket control, so it opens one raw IPv4 socket each for TCP, UDP and
// ICMP: these see the packets that reach this host, including what the host sends itself over
// loopback, but not what it sends to other hosts. Needs root.
namespace ReceiveAll
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public class RawSocket
    {
        public class PacketArrivedEventArgs : EventArgs
        {
            public string OriginationAddress { get; set; }
            public string DestinationAddress { get; set; }
            public string OriginationPort { get; set; }
            public string DestinationPort { get; set; }
            public string Protocol { get; set; }
            public uint PacketLength { get; set; }
        }

        public delegate void PacketArrivedEventHandler(object sender, PacketArrivedEventArgs e);

        public event PacketArrivedEventHandler PacketArrival;

        static readonly ProtocolType[] protocols = { ProtocolType.Tcp, ProtocolType.Udp, ProtocolType.Icmp };
        Socket[] sockets;
        string ip;
        bool keepRunning;
        bool running;
        SynchronizationContext context;

        public bool KeepRunning
        {
          get { return keepRunning; }
          set { keepRunning = value; }
        }

        public bool Running
        {
          get { return running; }
        }

        /// <summary>
        /// Opens the raw sockets; throws the SocketException when that is not allowed (no root).
        /// </summary>
        public void CreateAndBindSocket(string ip)
        {
          this.ip = ip;
          sockets = new Socket[protocols.Length];
          for (int i = 0; i < protocols.Length; i++)
          {
            sockets[i] = new Socket(AddressFamily.InterNetwork, SocketType.Raw, protocols[i]);
            sockets[i].Bind(new IPEndPoint(IPAddress.Any, 0));
          }
        }

        /// <summary>
        /// Returns at once; background threads receive while KeepRunning is true and raise
        /// PacketArrival through the caller's SynchronizationContext.
        /// </summary>
        public void Run()
        {
          context = SynchronizationContext.Current;
          running = true;
          foreach (Socket socket in sockets)
          {
            Socket s = socket;
            Thread thread = new Thread(() => Receive(s));
            thread.IsBackground = true;
            thread.Start();
          }
        }

        public void Shutdown()
        {
          running = false;
          foreach (Socket socket in sockets)
            socket.Close();
        }

        void Receive(Socket socket)
        {
          byte[] buffer = new byte[65535];
          try
          {
            while (keepRunning)
            {
              int length = socket.Receive(buffer);
              PacketArrivedEventArgs e = Parse(buffer, length, socket.ProtocolType);
              if (e.OriginationAddress != ip && e.DestinationAddress != ip)
                continue;
              if (context != null)
                context.Post(delegate { Raise(e); }, null);
              else
                Raise(e);
            }
          }
          catch (Exception)
          {
            // The socket was closed by Shutdown: the receiving ends here.
          }
        }

        void Raise(PacketArrivedEventArgs e)
        {
          PacketArrivedEventHandler handler = PacketArrival;
          if (handler != null)
            handler(this, e);
        }

        /// <summary>
        /// Reads one packet from its IPv4 header; the ports of TCP and UDP are the first four
        /// bytes after the header.
        /// </summary>
        static PacketArrivedEventArgs Parse(byte[] buffer, int length, ProtocolType protocol)
        {
          int headerLength = (buffer[0] & 0x0F) * 4;
          PacketArrivedEventArgs e = new PacketArrivedEventArgs();
          e.OriginationAddress = new IPAddress(new byte[] { buffer[12], buffer[13], buffer[14], buffer[15] }).ToString();
          e.DestinationAddress = new IPAddress(new byte[] { buffer[16], buffer[17], buffer[18], buffer[19] }).ToString();
          e.PacketLength = (uint) (buffer[2] << 8 | buffer[3]);
          e.Protocol = protocol.ToString().ToUpper();
          e.OriginationPort = "0";
          e.DestinationPort = "0";
          if (protocol != ProtocolType.Icmp && length >= headerLength + 4)
          {
            e.OriginationPort = (buffer[headerLength] << 8 | buffer[headerLength + 1]).ToString();
            e.DestinationPort = (buffer[headerLength + 2] << 8 | buffer[headerLength + 3]).ToString();
          }
          return e;
        }
    }
}
