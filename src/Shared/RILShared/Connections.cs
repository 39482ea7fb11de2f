using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Brarenix.Musketeer.Shared.RILShared
{
    /// <summary>The bytes of one read from a connection, exactly as many as were read.</summary>
    public class DataReadEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public DataReadEventArgs(byte[] data) { Data = data; }
    }

    /// <summary>Something a network writes frames to: a panel connection or the socket a <see cref="PortListner"/> accepted.</summary>
    public interface ICanSendData
    {
        bool Connected { get; }
        void SendData(byte[] data, int len);
    }

    /// <summary>
    /// A link to a panel (TCP client or serial port). What is read is raised by <see cref="SockRead"/> from a background
    /// reader thread; <see cref="SendData"/> is thread-safe; <see cref="Disconnect"/> stops the reader and closes the link.
    /// </summary>
    public abstract class BaseConnection : ICanSendData
    {
        private protected readonly object objSendLock = new object();
        private protected Thread thrReader;

        public event EventHandler<DataReadEventArgs> SockRead;

        public abstract bool Connected { get; }

        /// <summary>Opens the link (closing a previous one); true when it is open.</summary>
        public abstract bool Connect();

        public abstract void Disconnect();

        public abstract void SendData(byte[] data, int len);

        private protected void OnSockRead(byte[] data) => ConnTools.Raise(() => SockRead?.Invoke(this, new DataReadEventArgs(data)));
    }

    /// <summary>TCP client to a panel or to a TCP/serial converter; a remote close makes it not Connected.</summary>
    public sealed class Winsock : BaseConnection
    {
        private const int CONNECT_TIMEOUT = 5000;
        private readonly IPEndPoint ipeRemote;
        private readonly int iBufSize;
        private Socket sckSocket;

        /// <summary>Client to ip:port (4 or 16 address bytes), reading at most <paramref name="bufsize"/> bytes at a time.</summary>
        public Winsock(byte[] ip, int port, int bufsize)
        {
            ipeRemote = new IPEndPoint(new IPAddress(ip), port);
            iBufSize = bufsize > 0 ? bufsize : 4096;
        }

        public override bool Connected => sckSocket?.Connected == true;

        public override bool Connect()
        {
            Disconnect();
            var sck = new Socket(ipeRemote.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                IAsyncResult ar = sck.BeginConnect(ipeRemote, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT)) throw new TimeoutException("no answer in " + CONNECT_TIMEOUT + " ms");
                sck.EndConnect(ar);
            }
            catch (Exception ex) when (ex is SocketException || ex is TimeoutException)
            {
                RILCommonDebug.DBG("Winsock: connect to " + ipeRemote + " failed: " + ex.Message, false);
                ConnTools.Close(sck);
                return false;
            }
            sckSocket = sck;
            thrReader = ConnTools.StartThread("Winsock " + ipeRemote, () =>
            {
                ConnTools.ReadLoop(sck, iBufSize, OnSockRead);
                // closed by the other side or failed (not by Disconnect): no longer Connected
                if (Interlocked.CompareExchange(ref sckSocket, null, sck) == sck) RILCommonDebug.DBG("Winsock: " + ipeRemote + " closed", false);
                ConnTools.Close(sck);
            });
            return true;
        }

        public override void Disconnect()
        {
            ConnTools.Close(Interlocked.Exchange(ref sckSocket, null));
            ConnTools.Join(thrReader);
            thrReader = null;
        }

        public override void SendData(byte[] data, int len)
        {
            lock (objSendLock)
            {
                Socket sck = sckSocket;
                if (sck != null && !ConnTools.Send(sck, data, len) && Interlocked.CompareExchange(ref sckSocket, null, sck) == sck) ConnTools.Close(sck);
            }
        }
    }

    /// <summary>
    /// Serial port (RS-232/485 line or modem) through <see cref="SerialPort"/>: "COMn" on Windows; on Linux COMn is the first
    /// existing of /dev/ttyUSB(n-1), /dev/ttyACM(n-1), else /dev/ttyS(n-1). A reader thread raises SockRead, since Mono
    /// never raises SerialPort.DataReceived.
    /// </summary>
    public sealed class ComPort : BaseConnection
    {
        private const int READ_TIMEOUT = 200;
        private readonly SerialPort serPort;
        private volatile bool bOpen;

        public ComPort(int com, int speed, Parity parity, int databits, StopBits stop)
        {
            serPort = new SerialPort(GetPortName(com), speed, parity, databits, stop) { ReadTimeout = READ_TIMEOUT, WriteTimeout = 5000 };
        }

        public static bool PortExists(int com)
        {
            return ConnTools.IsUnix ? File.Exists(GetPortName(com)) : SerialPort.GetPortNames().Contains("COM" + com, StringComparer.OrdinalIgnoreCase);
        }

        private static string GetPortName(int com)
        {
            if (!ConnTools.IsUnix) return "COM" + com;
            return new[] { "/dev/ttyUSB", "/dev/ttyACM" }.Select(dev => dev + (com - 1)).FirstOrDefault(File.Exists) ?? "/dev/ttyS" + (com - 1);
        }

        public override bool Connected => bOpen && serPort.IsOpen;

        public override bool Connect()
        {
            Disconnect();
            try { serPort.Open(); }
            catch (Exception ex)
            {
                RILCommonDebug.DBG("ComPort: cannot open " + serPort.PortName + ": " + ex.Message, false);
                return false;
            }
            bOpen = true;
            thrReader = ConnTools.StartThread("ComPort " + serPort.PortName, ReadLoop);
            return true;
        }

        private void ReadLoop()
        {
            var buf = new byte[4096];
            while (bOpen)
            {
                try
                {
                    int n = serPort.Read(buf, 0, buf.Length);
                    if (n > 0) OnSockRead(buf.Take(n).ToArray());
                }
                catch (TimeoutException) { }
                catch (Exception ex)
                {
                    // closed by Disconnect, or the device went away
                    if (bOpen) RILCommonDebug.DBG("ComPort: " + serPort.PortName + " read failed: " + ex.Message, false);
                    bOpen = false;
                }
            }
        }

        public override void Disconnect()
        {
            bOpen = false;
            ConnTools.Join(thrReader);
            thrReader = null;
            lock (objSendLock)
            {
                try { if (serPort.IsOpen) serPort.Close(); }
                catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
            }
        }

        public override void SendData(byte[] data, int len)
        {
            lock (objSendLock)
            {
                try { if (Connected) serPort.Write(data, 0, len); }
                catch (Exception ex) { RILCommonDebug.DBG("ComPort: " + serPort.PortName + " write failed: " + ex.Message, false); }
            }
        }
    }

    /// <summary>
    /// TCP listener a panel connects to (the AC-825 event link), one accepted connection at a time: a new one replaces the
    /// previous. Each accepted connection raises SockConnected, SockRead for what it sends, and SockDisconnected when it ends
    /// (remote close, replacement or StopListen). SendData answers on the accepted connection.
    /// </summary>
    public sealed class PortListner : ICanSendData
    {
        private const int BUFFER_SIZE = 4096;
        private readonly object objLock = new object();
        private readonly object objSendLock = new object();
        private IPAddress ipaLocal;
        private TcpListener tclListener;
        private Thread thrAccept, thrClient;
        private Socket sckClient;
        private int iPort;

        public event EventHandler<DataReadEventArgs> SockRead;
        public event EventHandler SockConnected;
        public event EventHandler SockDisconnected;

        /// <summary>Listens on <paramref name="localIp"/>; null or empty: on every local address.</summary>
        public PortListner(string localIp)
        {
            ipaLocal = ParseIp(localIp);
        }

        public bool Connected => sckClient?.Connected == true;

        public bool IsListen => tclListener != null;

        /// <summary>First IPv4 address of this machine that is not loopback; 127.0.0.1 when there is none.</summary>
        public static string GetLocalIP()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                        (nic.OperationalStatus != OperationalStatus.Up && nic.OperationalStatus != OperationalStatus.Unknown)) continue;
                    UnicastIPAddressInformation uni = nic.GetIPProperties().UnicastAddresses.FirstOrDefault(
                        u => u.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(u.Address));
                    if (uni != null) return uni.Address.ToString();
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
            return IPAddress.Loopback.ToString();
        }

        /// <summary>Changes the local address; a running listener is restarted on it.</summary>
        public void SetLocalIp(string localIp)
        {
            ipaLocal = ParseIp(localIp);
            if (IsListen) StartListen(iPort);
        }

        /// <summary>(Re)starts listening; IsListen tells whether it worked.</summary>
        public void StartListen(int port)
        {
            StopListen();
            var lst = new TcpListener(ipaLocal, port);
            try
            {
                if (ConnTools.IsUnix) lst.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                lst.Start();
            }
            catch (SocketException ex)
            {
                RILCommonDebug.DBG("PortListner: cannot listen on " + ipaLocal + ":" + port + ": " + ex.Message, true);
                return;
            }
            lock (objLock)
            {
                tclListener = lst;
                iPort = port;
                thrAccept = ConnTools.StartThread("PortListner " + port, () => AcceptLoop(lst));
            }
        }

        /// <summary>Stops listening and closes the accepted connection.</summary>
        public void StopListen()
        {
            TcpListener lst;
            Socket sck;
            Thread thrA, thrC;
            lock (objLock)
            {
                lst = tclListener; sck = sckClient; thrA = thrAccept; thrC = thrClient;
                tclListener = null; sckClient = null; thrAccept = thrClient = null;
            }
            lst?.Stop();
            ConnTools.Close(sck);
            ConnTools.Join(thrA);
            ConnTools.Join(thrC);
        }

        public void SendData(byte[] data, int len)
        {
            lock (objSendLock)
            {
                Socket sck = sckClient;
                if (sck != null && !ConnTools.Send(sck, data, len)) ConnTools.Close(sck);
            }
        }

        private void AcceptLoop(TcpListener lst)
        {
            while (true)
            {
                Socket sck, sckOld;
                try { sck = lst.AcceptSocket(); }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    lock (objLock)
                    {
                        if (tclListener != lst) return; // StopListen
                        // failed while still wanted: no longer listening, the network starts it again
                        RILCommonDebug.DBG("PortListner: accept on " + iPort + " failed: " + ex.Message, true);
                        tclListener = null;
                    }
                    lst.Stop();
                    return;
                }
                try { sck.NoDelay = true; }
                catch (SocketException) { }
                lock (objLock)
                {
                    if (tclListener != lst) sckOld = sck; // stopped meanwhile
                    else
                    {
                        sckOld = sckClient;
                        sckClient = sck;
                        thrClient = ConnTools.StartThread("PortListner " + iPort + " client", () => ClientLoop(sck));
                    }
                }
                ConnTools.Close(sckOld);
            }
        }

        private void ClientLoop(Socket sck)
        {
            ConnTools.Raise(() => SockConnected?.Invoke(this, EventArgs.Empty));
            ConnTools.ReadLoop(sck, BUFFER_SIZE, data => ConnTools.Raise(() => SockRead?.Invoke(this, new DataReadEventArgs(data))));
            lock (objLock) if (sckClient == sck) sckClient = null;
            ConnTools.Close(sck);
            ConnTools.Raise(() => SockDisconnected?.Invoke(this, EventArgs.Empty));
        }

        private static IPAddress ParseIp(string localIp)
        {
            IPAddress ipa;
            if (string.IsNullOrEmpty(localIp)) return IPAddress.Any;
            if (IPAddress.TryParse(localIp.Trim(), out ipa)) return ipa;
            RILCommonDebug.DBG("PortListner: bad local address '" + localIp + "', listening on every address", true);
            return IPAddress.Any;
        }
    }

    /// <summary>Thread, socket and event helpers of the connections.</summary>
    internal static class ConnTools
    {
        internal static readonly bool IsUnix = Path.DirectorySeparatorChar == '/';

        internal static Thread StartThread(string name, ThreadStart start)
        {
            var thr = new Thread(start) { IsBackground = true, Name = name };
            thr.Start();
            return thr;
        }

        /// <summary>Waits for a reader thread to end, unless it is the calling thread (Disconnect from a SockRead handler).</summary>
        internal static void Join(Thread thr)
        {
            if (thr != null && thr != Thread.CurrentThread) thr.Join(2000);
        }

        internal static void Close(Socket sck)
        {
            if (sck == null) return;
            try { sck.Shutdown(SocketShutdown.Both); }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) { }
            sck.Close();
        }

        /// <summary>Reads until the socket is closed by either side or fails; <paramref name="onData"/> gets each read.</summary>
        internal static void ReadLoop(Socket sck, int size, Action<byte[]> onData)
        {
            var buf = new byte[size];
            int n;
            try { while ((n = sck.Receive(buf)) > 0) onData(buf.Take(n).ToArray()); }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) { }
        }

        /// <summary>Writes the first <paramref name="len"/> bytes; false when the socket failed.</summary>
        internal static bool Send(Socket sck, byte[] data, int len)
        {
            try
            {
                for (int off = 0; off < len;) off += sck.Send(data, off, len - off, SocketFlags.None);
                return true;
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                RILCommonDebug.DBG("Send failed: " + ex.Message, false);
                return false;
            }
        }

        /// <summary>Raises an event; a failing handler is logged and does not stop the reader.</summary>
        internal static void Raise(Action raise)
        {
            try { raise(); }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }
    }
}
