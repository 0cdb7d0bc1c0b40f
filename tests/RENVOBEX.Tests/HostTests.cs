/*
 * Drives EventHandler through the stubbed NFAPI the way the filter driver would, then checks what
 * the handler posted back. Driver installs a fresh handler through nf_init, and Connect replays
 * the connect-request and connected events for one connection id. NFAPI's collections are static
 * and shared by every test, so each test uses its own id (101 to 105) and uses Single to check
 * that exactly one item was posted for it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using nfapinet;
using Xunit;

namespace RENVOBEX.Tests
{
    /// <summary>
    /// EventHandler as MainWindow joins it to the driver: nf_init hands it over, and the driver
    /// calls it through NF_EventHandler.
    /// </summary>
    public unsafe class HostTests
    {
        static readonly byte[] Target = Address("203.0.113.5:443");

        /// <summary>
        /// Serializing an IPEndPoint gives the sockaddr bytes the driver works with. For IPv4 these
        /// are the family, the port in network order and the four address bytes, padded to 16.
        /// </summary>
        static byte[] Address(string text)
        {
            SocketAddress address = NFUtil.stringToAddress(text).Serialize();
            byte[] bytes = new byte[address.Size];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = address[i];
            }
            return bytes;
        }

        static NF_EventHandler Driver(EventHandler.PROXY_TYPE proxyType)
        {
            EventHandler handler = new EventHandler();
            handler.m_proxyType = proxyType;
            handler.redirectTo = NFUtil.stringToAddress("127.0.0.1:9050").Serialize();
            Assert.Equal(NF_STATUS.NF_STATUS_SUCCESS, NFAPI.nf_init("renvobex", handler));
            return NFAPI.Handler;
        }

        /// <summary>
        /// remoteAddress is a clone because the handler may change it, as the first test checks,
        /// and Target must stay unchanged for later tests.
        /// </summary>
        static NF_TCP_CONN_INFO Connect(NF_EventHandler driver, UInt64 id, byte[] target = null)
        {
            NF_TCP_CONN_INFO connInfo = new NF_TCP_CONN_INFO
            {
                direction = (byte)NF_DIRECTION.NF_D_OUT,
                localAddress = Address("192.0.2.1:50000"),
                remoteAddress = (byte[])(target ?? Target).Clone()
            };
            driver.tcpConnectRequest(id, connInfo);
            driver.tcpConnected(id, connInfo);
            return connInfo;
        }

        [Fact]
        public void SocksConnectionIsRedirectedToTorWithASocks4Request()
        {
            NF_EventHandler driver = Driver(EventHandler.PROXY_TYPE.PT_SOCKS);
            NF_TCP_CONN_INFO connInfo = Connect(driver, 101);

            Assert.Equal(Address("127.0.0.1:9050"), connInfo.remoteAddress);
            Assert.NotEqual(0u, connInfo.filteringFlag & (uint)NF_FILTERING_FLAG.NF_FILTER);
            Assert.Equal(new byte[] { 4, 1, 0x01, 0xBB, 203, 0, 113, 5, 0 }, NFAPI.TcpSent[101].Single());

            // A connection to the proxy itself is left alone: no filter, no handshake.
            NF_TCP_CONN_INFO toProxy = Connect(driver, 105, Address("127.0.0.1:9050"));
            Assert.Equal(0u, toProxy.filteringFlag & (uint)NF_FILTERING_FLAG.NF_FILTER);
            Assert.False(NFAPI.TcpSent.ContainsKey(105));
        }

        [Fact]
        public void HttpsConnectionSendsConnectForTheOriginalTarget()
        {
            Connect(Driver(EventHandler.PROXY_TYPE.PT_HTTPS), 102);

            Assert.Equal("CONNECT 203.0.113.5:443 HTTP/1.0\r\n\r\n", Encoding.ASCII.GetString(NFAPI.TcpSent[102].Single()));
        }

        [Fact]
        public void ProxyReplyIsSwallowedAndLaterDataPassedOn()
        {
            NF_EventHandler driver = Driver(EventHandler.PROXY_TYPE.PT_SOCKS);
            Connect(driver, 103);
            // A SOCKS4 reply: version byte 0 and status 90 (request granted), followed by port and
            // address bytes.
            byte[] reply = { 0, 90, 0, 0, 0, 0, 0, 0 };
            byte[] data = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n");
            fixed (byte* p = reply) driver.tcpReceive(103, p, reply.Length);
            fixed (byte* p = data) driver.tcpReceive(103, p, data.Length);

            // The 8-byte proxy reply is not passed on to the application; only the data after it
            // reaches nf_tcpPostReceive.
            Assert.Equal(data, NFAPI.TcpReceived[103].Single());
            Assert.Contains(103UL, NFAPI.FilteringDisabled);
        }

        [Fact]
        public void TorrifiedDnsQueryGoesToLocalhostAndItsReplyComesBackFromTheServer()
        {
            NF_EventHandler driver = Driver(EventHandler.PROXY_TYPE.PT_SOCKS);
            ((EventHandler)driver).TorrifyDNS();
            Assert.Contains(NFAPI.Rules, r => r.protocol == (int)ProtocolType.Udp && r.direction == (byte)NF_DIRECTION.NF_D_OUT && (r.filteringFlag & (uint)NF_FILTERING_FLAG.NF_FILTER) != 0);
            Assert.Contains(NFAPI.Rules, r => r.protocol == (int)ProtocolType.Udp && r.direction == (byte)NF_DIRECTION.NF_D_IN && (r.filteringFlag & (uint)NF_FILTERING_FLAG.NF_FILTER) != 0);
            // The server's port is the AnonDNSPort setting; the handler is expected to keep that
            // port and swap the address for 127.0.0.1.
            byte[] server = Address("198.51.100.53:" + Properties.Settings.Default.AnonDNSPort);
            byte[] query = { 1, 2, 3 };
            byte[] answer = { 4, 5, 6 };
            fixed (byte* p = query) driver.udpSend(104, server, p, query.Length, new NF_UDP_OPTIONS());
            fixed (byte* p = answer) driver.udpReceive(104, Address("127.0.0.1:53"), p, answer.Length, new NF_UDP_OPTIONS());

            Assert.Equal(Address("127.0.0.1:" + Properties.Settings.Default.AnonDNSPort), NFAPI.UdpSent[104].Single().remoteAddress);
            Assert.Equal(query, NFAPI.UdpSent[104].Single().data);
            Assert.Equal(server, NFAPI.UdpReceived[104].Single().remoteAddress);
        }

        [Fact]
        public void TorrifyProcessAddsATcpRuleForTheProcess()
        {
            // Works without nf_init. The rule lands in the static NFAPI.Rules shared with the
            // other tests, so the check looks for this process id among all rules.
            new EventHandler().TorrifyProcess(4321);

            Assert.Contains(NFAPI.Rules, r => r.processId == 4321 && r.protocol == (int)ProtocolType.Tcp);
        }

        [Fact]
        public void ProtectorModuleLoadsAndShowsItsRegistrationWindow()
        {
            // Passes when Init returns true and showing the window doesn't throw; nothing else is
            // checked.
            Assert.True(IntelliProtectorService.IntelliProtector.Init());
            IntelliProtectorService.IntelliProtector.ShowRegistrationWindow();
        }
    }
}
