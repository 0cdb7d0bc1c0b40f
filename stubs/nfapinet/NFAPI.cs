// Stand-in for the .NET API of the nfapinet network-filter driver, which can't be had here.
// No driver and no network: nf_init keeps the handler, nf_addRule keeps the rule, and the
// post calls keep what was posted per connection id, where a caller can read it back.
// NFUtil does its address conversions for real.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace nfapinet
{
    /// <summary>
    /// The SDK's NF_STATUS also has failure values; this one has only success, and every call in
    /// this stub returns it.
    /// </summary>
    public enum NF_STATUS
    {
        NF_STATUS_SUCCESS = 0
    }

    public enum NF_DIRECTION
    {
        NF_D_IN = 1,
        NF_D_OUT = 2
    }

    [Flags]
    public enum NF_FILTERING_FLAG
    {
        NF_FILTER = 1,
        NF_INDICATE_CONNECT_REQUESTS = 2
    }

    public class NF_TCP_CONN_INFO
    {
        public uint filteringFlag;
        public uint processId;
        public byte direction;
        public byte[] localAddress;
        public byte[] remoteAddress;
    }

    public class NF_UDP_CONN_INFO
    {
    }

    public class NF_UDP_CONN_REQUEST
    {
    }

    public class NF_UDP_OPTIONS
    {
    }

    public class NF_RULE
    {
        public int protocol;
        public uint processId;
        public byte direction;
        public uint filteringFlag;
    }

    public unsafe interface NF_EventHandler
    {
        void threadStart();
        void threadEnd();
        void tcpConnectRequest(UInt64 id, NF_TCP_CONN_INFO connInfo);
        void tcpConnected(UInt64 id, NF_TCP_CONN_INFO connInfo);
        void tcpClosed(UInt64 id, NF_TCP_CONN_INFO connInfo);
        void tcpReceive(UInt64 id, byte* buf, Int32 len);
        void tcpSend(UInt64 id, byte* buf, Int32 len);
        void tcpCanReceive(UInt64 id);
        void tcpCanSend(UInt64 id);
        void udpCreated(UInt64 id, NF_UDP_CONN_INFO connInfo);
        void udpConnectRequest(UInt64 id, NF_UDP_CONN_REQUEST connReq);
        void udpClosed(UInt64 id, NF_UDP_CONN_INFO connInfo);
        void udpReceive(UInt64 id, byte[] remoteAddress, byte* buf, Int32 len, NF_UDP_OPTIONS options);
        void udpSend(UInt64 id, byte[] remoteAddress, byte* buf, Int32 len, NF_UDP_OPTIONS options);
        void udpCanReceive(UInt64 id);
        void udpCanSend(UInt64 id);
    }

    public static unsafe class NFAPI
    {
        public static NF_EventHandler Handler;
        public static readonly List<NF_RULE> Rules = new List<NF_RULE>();
        public static readonly Dictionary<UInt64, List<byte[]>> TcpSent = new Dictionary<UInt64, List<byte[]>>();
        public static readonly Dictionary<UInt64, List<byte[]>> TcpReceived = new Dictionary<UInt64, List<byte[]>>();
        public static readonly Dictionary<UInt64, List<(byte[] remoteAddress, byte[] data)>> UdpSent = new Dictionary<UInt64, List<(byte[], byte[])>>();
        public static readonly Dictionary<UInt64, List<(byte[] remoteAddress, byte[] data)>> UdpReceived = new Dictionary<UInt64, List<(byte[], byte[])>>();
        public static readonly HashSet<UInt64> FilteringDisabled = new HashSet<UInt64>();

        /// <summary>
        /// driverName is ignored and no event thread starts, so the stub never calls the handler
        /// itself. The SDK's nf_init fails when the named driver isn't there.
        /// </summary>
        public static NF_STATUS nf_init(string driverName, NF_EventHandler handler)
        {
            Handler = handler;
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static void nf_free()
        {
            Handler = null;
        }

        public static NF_STATUS nf_addRule(NF_RULE rule, int toHead)
        {
            lock (Rules)
            {
                if (toHead != 0) Rules.Insert(0, rule); else Rules.Add(rule);
            }
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_tcpPostSend(UInt64 id, byte* buf, int len)
        {
            Keep(TcpSent, id, Copy(buf, len));
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_tcpPostReceive(UInt64 id, byte* buf, int len)
        {
            Keep(TcpReceived, id, Copy(buf, len));
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        /// <summary>
        /// In the SDK this call stops passing the connection's data to the handler; here the id is
        /// only added to FilteringDisabled.
        /// </summary>
        public static NF_STATUS nf_tcpDisableFiltering(UInt64 id)
        {
            lock (FilteringDisabled) FilteringDisabled.Add(id);
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_udpPostSend(UInt64 id, byte[] remoteAddress, byte* buf, int len, NF_UDP_OPTIONS options)
        {
            Keep(UdpSent, id, ((byte[])remoteAddress.Clone(), Copy(buf, len)));
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        public static NF_STATUS nf_udpPostReceive(UInt64 id, byte[] remoteAddress, byte* buf, int len, NF_UDP_OPTIONS options)
        {
            Keep(UdpReceived, id, ((byte[])remoteAddress.Clone(), Copy(buf, len)));
            return NF_STATUS.NF_STATUS_SUCCESS;
        }

        static byte[] Copy(byte* buf, int len)
        {
            byte[] data = new byte[len];
            Marshal.Copy((IntPtr)buf, data, 0, len);
            return data;
        }

        static void Keep<T>(Dictionary<UInt64, List<T>> posted, UInt64 id, T item)
        {
            lock (posted)
            {
                if (!posted.ContainsKey(id)) posted[id] = new List<T>();
                posted[id].Add(item);
            }
        }
    }

    public static class NFUtil
    {
        /// <summary>
        /// The driver's socket-address bytes as a SocketAddress, byte for byte.
        /// </summary>
        public static SocketAddress convertAddress(byte[] buf)
        {
            SocketAddress address = new SocketAddress(AddressFamily.InterNetwork, buf.Length);
            for (int i = 0; i < buf.Length; i++)
            {
                address[i] = buf[i];
            }
            return address;
        }

        /// <summary>
        /// "address:port", e.g. "203.0.113.5:443".
        /// </summary>
        public static string addressToString(SocketAddress address)
        {
            IPAddress any = address.Family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
            return new IPEndPoint(any, 0).Create(address).ToString();
        }

        public static IPEndPoint stringToAddress(string text)
        {
            return IPEndPoint.Parse(text);
        }

        public static byte[] stringToBuffer(string text)
        {
            return Encoding.Latin1.GetBytes(text);
        }
    }
}
