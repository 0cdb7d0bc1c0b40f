using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using nfapinet;

namespace RENVOBEX
{
    public unsafe class EventHandler : NF_EventHandler
    {
        public enum PROXY_TYPE
        {
            PT_NONE, PT_HTTPS, PT_SOCKS
        }
        /// <summary>
        /// Selects the handshake tcpConnected writes; with PT_NONE no original address is stored
        /// and connections are only redirected, not filtered further.
        /// </summary>
        public PROXY_TYPE m_proxyType = PROXY_TYPE.PT_NONE;

        /// <summary>
        /// Serialized address every intercepted TCP connection is rewritten to; tcpConnectRequest
        /// reads its Size unconditionally, so it has to be assigned before any connect request
        /// arrives.
        /// </summary>
        public SocketAddress redirectTo = null;

        public class ORIGINAL_CONN_INFO
        {
            public byte[] remoteAddress;
        }
        /// <summary>
        /// Keyed by TCP connection id; an entry lives from the connect request until the first data
        /// is received or the connection closes, and its presence in tcpReceive marks that the
        /// proxy reply has not yet been dropped.
        /// </summary>
        private Hashtable connInfoMap = new Hashtable();
        /// <summary>
        /// Keyed by UDP socket id, holding the destination a redirected DNS query was originally
        /// sent to.
        /// </summary>
        private Hashtable UDPconnInfoMap = new Hashtable();

        /// <summary>
        /// The interface passes raw pointers; these forwarders route each callback into the public
        /// overloads below, which carry the behaviour.
        /// </summary>
        unsafe void NF_EventHandler.tcpReceive(UInt64 id, byte* buf, Int32 len)
        {
            tcpReceive(id, buf, len);
        }

        unsafe void NF_EventHandler.tcpSend(UInt64 id, byte* buf, Int32 len)
        {
            tcpSend(id, buf, len);
        }

        unsafe void NF_EventHandler.udpReceive(UInt64 id, byte[] remoteAddress, byte* buf, Int32 len, NF_UDP_OPTIONS options)
        {
            udpReceive(id, remoteAddress, buf, len, options);
        }

        unsafe void NF_EventHandler.udpSend(UInt64 id, byte[] remoteAddress, byte* buf, Int32 len, NF_UDP_OPTIONS options)
        {
            udpSend(id, remoteAddress, buf, len, options);
        }

        public void threadStart()
        {
        }

        public void threadEnd()
        {
        }

        public void tcpConnectRequest(UInt64 id, NF_TCP_CONN_INFO connInfo)
        {
            SocketAddress orig = NFUtil.convertAddress(connInfo.remoteAddress);
            if (m_proxyType != PROXY_TYPE.PT_NONE) 
            {
                ORIGINAL_CONN_INFO conn = new ORIGINAL_CONN_INFO();
                // Cloned because connInfo.remoteAddress is overwritten in place a few lines down,
                // and the handshake later needs the address the application asked for.
                conn.remoteAddress = (byte[])connInfo.remoteAddress.Clone();
                connInfoMap[id] = conn;
            }

            // Connections already aimed at redirectTo, such as those to the proxy itself, are left
            // untouched, so the redirect does not apply to itself.
            if (!orig.Equals(redirectTo))
            {
                // Copies redirectTo.Size bytes into the buffer the driver will connect to, so that
                // buffer must be at least that long.
                for (int i = 0; i < redirectTo.Size; i++)
                {
                    connInfo.remoteAddress[i] = redirectTo[i];
                }

                if (m_proxyType != PROXY_TYPE.PT_NONE)
                {
                    // NF_FILTER makes the driver report tcpConnected and the data callbacks for
                    // this connection, which the handshake and the reply dropping depend on.
                    connInfo.filteringFlag = (uint)NF_FILTERING_FLAG.NF_FILTER;
                }
            }
        }

        public void tcpConnected(UInt64 id, NF_TCP_CONN_INFO connInfo)
        {
            // Only outbound connections flagged in tcpConnectRequest get a handshake; a missing
            // map entry means no original address was saved, so nothing is sent.
            if (((connInfo.filteringFlag & (uint)NF_FILTERING_FLAG.NF_FILTER) > 0) && (connInfo.direction == (byte)NF_DIRECTION.NF_D_OUT))
            {
                switch (m_proxyType)
                {
                    case PROXY_TYPE.PT_HTTPS:
                        {
                            if (!connInfoMap.ContainsKey(id)) return;
                            ORIGINAL_CONN_INFO conn = (ORIGINAL_CONN_INFO)connInfoMap[id];
                            SocketAddress originalAddress = NFUtil.convertAddress(conn.remoteAddress);
                            string req = "CONNECT " + NFUtil.addressToString(originalAddress) + " HTTP/1.0\r\n\r\n";
                            fixed (byte* buf = NFUtil.stringToBuffer(req))
                            {
                                NFAPI.nf_tcpPostSend(id, buf, req.Length);
                            }
                            break;
                        }
                    case PROXY_TYPE.PT_SOCKS:
                        {
                            //socks 4 only
                            if (!connInfoMap.ContainsKey(id)) return;
                            ORIGINAL_CONN_INFO conn = (ORIGINAL_CONN_INFO)connInfoMap[id];
                            SocketAddress originalAddress = NFUtil.convertAddress(conn.remoteAddress);

                            //ignore ipv6
                            if (originalAddress.Family == AddressFamily.InterNetworkV6) return;

                            // IPEndPoint.Create turns the saved SocketAddress back into an
                            // endpoint; the dummy instance only supplies the method.
                            IPEndPoint ipep = new IPEndPoint(0, 0);
                            IPEndPoint origEP = (IPEndPoint)ipep.Create(originalAddress);

                            SOCKS4_REQUEST socksReq = new SOCKS4_REQUEST();
                            socksReq.version = 4;
                            socksReq.command = 1;
                            // SOCKS4 carries the port in network byte order, so port 443 (0x01BB)
                            // goes out as byte 0x01 then 0xBB.
                            socksReq.port = IPAddress.HostToNetworkOrder((short)origEP.Port);
                            socksReq.ip = (int)origEP.Address.Address;
                            socksReq.userid = 0;
                            // Nine bytes are posted: version, command, two port bytes, four
                            // address bytes and the zero byte ending the empty user id. Command 1
                            // is the SOCKS4 CONNECT request.
                            NFAPI.nf_tcpPostSend(id, (byte*)(&socksReq), 9);
                            break;
                        }
                }
            }
        }

        public void tcpClosed(UInt64 id, NF_TCP_CONN_INFO connInfo)
        {
            if (m_proxyType != PROXY_TYPE.PT_NONE) 
            {
                // Clears any entry left over if the connection closed before data arrived.
                connInfoMap.Remove(id);
            }
        }

        public unsafe void tcpReceive(UInt64 id, byte[] buf)
        {
            fixed (byte* p = buf)
            {
                NFAPI.nf_tcpPostReceive(id, p, buf.Length);
            }
        }

        public unsafe void tcpReceive(UInt64 id, byte* buf, Int32 len)
        {
            // On a proxied connection the first data received is the proxy's answer to the
            // handshake; it is dropped and the entry removed, so the application never sees it.
            if (m_proxyType != PROXY_TYPE.PT_NONE) 
            {
                if (connInfoMap.ContainsKey(id))
                {
                    connInfoMap.Remove(id);
                    return;
                }
            }

            byte[] bytesBuffer = new byte[len];
            Marshal.Copy((IntPtr)buf, bytesBuffer, 0, len);

            tcpReceive(id, bytesBuffer);

            // After the first forwarded chunk, filtering is turned off, so the rest of the
            // connection no longer passes through this handler.
            NFAPI.nf_tcpDisableFiltering(id);
        }

        public unsafe void tcpSend(UInt64 id, byte[] buf)
        {
            fixed (byte* p = buf)
            {
                NFAPI.nf_tcpPostSend(id, p, buf.Length);
            }
        }

        public unsafe void tcpSend(UInt64 id, byte* buf, Int32 len)
        {
            // Outgoing data is copied to managed memory and posted on unchanged.
            byte[] bytesBuffer = new byte[len];
            Marshal.Copy((IntPtr)buf, bytesBuffer, 0, len);

            tcpSend(id, bytesBuffer);
        }

        public void tcpCanReceive(UInt64 id)
        {
        }

        public void tcpCanSend(UInt64 id)
        {
        }

        public void udpCreated(UInt64 id, NF_UDP_CONN_INFO connInfo)
        {
        }

        public void udpConnectRequest(UInt64 id, NF_UDP_CONN_REQUEST connReq)
        {
        }


        public void udpClosed(UInt64 id, NF_UDP_CONN_INFO connInfo)
        {
            if (m_proxyType != PROXY_TYPE.PT_NONE)
            { 
                UDPconnInfoMap.Remove(id);
            }
        }

        public unsafe void udpReceive(UInt64 id, byte[] remoteAddress, byte* buf, Int32 len, NF_UDP_OPTIONS options)
        {
            // A socket with a recorded original destination gets its replies tagged with that
            // address, so a reply from the local resolver appears to come from the server the
            // application queried.
            if (UDPconnInfoMap.ContainsKey(id))
            {
                ORIGINAL_CONN_INFO conn = new ORIGINAL_CONN_INFO();
                conn.remoteAddress = ((ORIGINAL_CONN_INFO)UDPconnInfoMap[id]).remoteAddress;
                
                NFAPI.nf_udpPostReceive(id, conn.remoteAddress, buf, len, options);
            }
            else
                NFAPI.nf_udpPostReceive(id, remoteAddress, buf, len, options);
        }

        public unsafe void udpSend(UInt64 id, byte[] remoteAddress, byte* buf, Int32 len, NF_UDP_OPTIONS options)
        {
            SocketAddress addr = NFUtil.convertAddress(remoteAddress);

            ORIGINAL_CONN_INFO connInfo = new ORIGINAL_CONN_INFO();

            // The address is turned into text and split on ':' to get host and port; with fewer
            // than two parts the datagram is sent unchanged.
            string arrIn = NFUtil.addressToString(addr);
            string[] strArrayIn = arrIn.Split(':');
            string hostname, port;
            if (strArrayIn.GetLength(0) < 2)
            {
                NFAPI.nf_udpPostSend(id, remoteAddress, buf, len, options);
                return;
            }
            hostname = strArrayIn[0];
            port = strArrayIn[1];

            if (String.IsNullOrWhiteSpace(port))
            {
                NFAPI.nf_udpPostSend(id, remoteAddress, buf, len, options);
            }
            else
            {
                if (port == Properties.Settings.Default.AnonDNSPort.ToString()) 
                {
                    //resend to localhost on the AnonDNSPort and remember the original address for the reply

                    IPAddress addr2 = IPAddress.Parse(hostname);
                    if (addr2.AddressFamily == AddressFamily.InterNetwork)
                    {
                        String ipString = "127.0.0.1:";
                        ipString += Properties.Settings.Default.AnonDNSPort.ToString();
                        IPEndPoint ipep = NFUtil.stringToAddress(ipString);
                        SocketAddress redirTo = ipep.Serialize();

                        byte[] bytesBuffer = new byte[redirTo.Size];
                        
                        for (int i = 0; i < redirTo.Size; i++)
                        {
                            bytesBuffer[i] = redirTo[i];
                        }

                        // Stored per socket id, so a later redirected query on the same socket
                        // replaces the earlier original address.
                        connInfo.remoteAddress = remoteAddress;
                        UDPconnInfoMap[id] = connInfo;

                        NFAPI.nf_udpPostSend(id, bytesBuffer, buf, len, options);
                        return;
                    } 
                }
                NFAPI.nf_udpPostSend(id, remoteAddress, buf, len, options);
            }
        }

        public void udpCanReceive(UInt64 id)
        {
        }

        public void udpCanSend(UInt64 id)
        {
        }


        public void TorrifyProcess(UInt32 ProcessID)
        {
            NF_RULE rule = new NF_RULE();
            rule.protocol = (int)ProtocolType.Tcp;
            // Indicating connect requests for all TCP from this process is what routes its
            // connections through tcpConnectRequest.
            rule.filteringFlag = (uint)NF_FILTERING_FLAG.NF_INDICATE_CONNECT_REQUESTS;
            rule.processId = ProcessID;
            NFAPI.nf_addRule(rule, 1);
        }

        public void TorrifyDNS() 
        {
            // UDP DNS
            NF_RULE rule = new NF_RULE();
            rule.protocol = (int)ProtocolType.Udp;
            // Outbound UDP is filtered so udpSend can redirect it, and inbound UDP so udpReceive
            // can restore the reply's source. Neither rule names a port or process, so every UDP
            // datagram reaches the handler and the port check happens in udpSend.
            rule.filteringFlag = (uint)NF_FILTERING_FLAG.NF_FILTER | (uint)NF_FILTERING_FLAG.NF_INDICATE_CONNECT_REQUESTS;
            rule.direction = (byte)NF_DIRECTION.NF_D_OUT;
            NFAPI.nf_addRule(rule, 1);

            rule = new NF_RULE();
            rule.protocol = (int)ProtocolType.Udp;
            rule.filteringFlag = (uint)NF_FILTERING_FLAG.NF_FILTER;
            rule.direction = (byte)NF_DIRECTION.NF_D_IN;
            NFAPI.nf_addRule(rule, 1);
        }

        public void TorrifyAll()
        {
            // Like TorrifyProcess but with no process id, so TCP connections from any process are
            // indicated.
            NF_RULE rule = new NF_RULE();
            rule.protocol = (int)ProtocolType.Tcp;
            rule.filteringFlag = (uint)NF_FILTERING_FLAG.NF_INDICATE_CONNECT_REQUESTS;
            NFAPI.nf_addRule(rule, 1);
        }
    }
}
