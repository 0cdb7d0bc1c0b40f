/*
 * Drives the static Tor control client against FakeControlPort, which answers commands from a
 * script dictionary, or against no listener at all. The tests cover authentication, reading
 * replies of any length, simple signals, the reported address, and building the network map from
 * status entries, descriptors and country lookups. Tor keeps static state such as NetworkMap, and
 * some calls take no socket. The class therefore sits in the "Control port" collection, whose
 * tests xUnit runs one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace RENVOBEX.Tests
{
    [Collection("Control port")]
    public class TorTests
    {
        static Socket NewSocket()
        {
            return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        [Fact]
        public void ConnectionAuthenticatesWithTheControlPassword()
        {
            // With nothing scripted, only authentication takes place, and it must succeed.
            using (new FakeControlPort(new Dictionary<string, string>()))
            using (Socket sock = NewSocket())
            {
                Assert.True(Tor.SetNewConnection(sock));
            }
        }

        [Fact]
        public void ConnectionRefusedByTorIsFalse()
        {
            // A different stored hash for which the test expects authentication to be refused.
            string otherHash = "16:" + new string('0', 16) + "60" + new string('0', 40);
            using (new FakeControlPort(new Dictionary<string, string>(), otherHash))
            using (Socket sock = NewSocket())
            {
                Assert.False(Tor.SetNewConnection(sock));
            }
        }

        [Fact]
        public void WithoutTorTheConnectionIsFalseAndTheAnonymousCheckGetsNothing()
        {
            // As CheckAnonAccessAsync asks: a 3 s receive timeout, connected or not.
            using (Socket sock = NewSocket())
            {
                sock.ReceiveTimeout = 3000;
                // No fake port is open, so connecting fails, and GetBigData and SendSignal must
                // then return an empty string instead of throwing.
                Assert.False(Tor.SetNewConnection(sock));
                Assert.Equal("", Tor.GetBigData("GETINFO ns/all\r\n", 1000, sock));
            }
            Assert.Equal("", Tor.SendSignal("GETINFO address\r\n"));
        }

        [Fact]
        public void LongReplyIsReadWholeWithoutItsFinalLineBreak()
        {
            StringBuilder reply = new StringBuilder("250+ns/all=\r\n");
            // Forty entries make a data block several thousand characters long. A reader ending at
            // any line whose fourth character is a space would stop at the first w line.
            for (int i = 0; i < 40; i++)
            {
                // "w a b" has a space as its fourth character, like a final line outside a block.
                reply.Append("r relay" + i + " AAECAwQFBgcICQoLDA0ODxAREhM x 2026-12-01 10:00:00 198.51.100." + i + " 9001 0\r\nw a b\r\n");
            }
            reply.Append(".\r\n250 OK\r\n");
            // The whole reply is expected back except the CRLF after 250 OK.
            string expected = reply.ToString().Substring(0, reply.Length - 2);
            using (new FakeControlPort(new Dictionary<string, string> { { "GETINFO ns/all", reply.ToString() } }))
            using (Socket sock = NewSocket())
            {
                Assert.True(Tor.SetNewConnection(sock));
                // Even with the second argument at 16 instead of 1000, the reply must come back
                // whole, and SendSignal on the same socket must give the same text.
                Assert.Equal(expected, Tor.GetBigData("GETINFO ns/all\r\n", 16, sock));
                Assert.Equal(expected, Tor.SendSignal("GETINFO ns/all\r\n", sock));
            }
        }

        [Fact]
        public void SimpleSignalIsTrueOnlyOnOk()
        {
            Dictionary<string, string> script = new Dictionary<string, string>
            {
                { "SIGNAL RELOAD", "250 OK\r\n" },
                { "SIGNAL BOGUS", "552 Unrecognized signal code \"BOGUS\"\r\n" }
            };
            using (new FakeControlPort(script))
            {
                // The script answers SIGNAL RELOAD with 250 OK, which makes SendReload true, while
                // the 552 reply makes the other call false.
                Assert.True(Tor.SendReload());
                Assert.False(Tor.SendSimpleSignal("SIGNAL BOGUS\r\n"));
            }
        }

        [Theory]
        [InlineData("250-address=203.0.113.7\r\n250 OK\r\n", "203.0.113.7")]
        [InlineData("551 Address unknown\r\n", "")]
        public void CurrentIPIsTheBareAddressTorReports(string reply, string ip)
        {
            using (new FakeControlPort(new Dictionary<string, string> { { "GETINFO address", reply } }))
            {
                // Only the value after address= is kept, and an error reply such as 551 gives an
                // empty string.
                Assert.Equal(ip, Tor.GetCurrentIP());
            }
        }

        [Fact]
        public void NetworkMapIsBuiltFromStatusDescriptorsAndCountries()
        {
            Dictionary<string, string> script = new Dictionary<string, string>
            {
                { "GETINFO ns/all", "250+ns/all=\r\n" +
                    "r alpha AAECAwQFBgcICQoLDA0ODxAREhM 3q2+7w 2026-12-01 10:00:00 198.51.100.10 9001 9030\r\n" +
                    "s Exit Fast Running Stable Valid\r\n" +
                    "w Bandwidth=1000\r\n" +
                    "r beta FBUWFxgZGhscHR4fICEiIyQlJic 3q2+7w 2026-12-01 10:00:00 198.51.100.20 443 0\r\n" +
                    "s Fast Running Valid\r\n" +
                    "r gamma KCkqKywtLi8wMTIzNDU2Nzg5Ojs 3q2+7w 2026-12-01 10:00:00 198.51.100.30 9002 0\r\n" +
                    "s Running Stable\r\n" +
                    ".\r\n250 OK\r\n" },
                { "GETINFO desc/all-recent", "250+desc/all-recent=\r\n" +
                    "router alpha 198.51.100.10 9001 0 9030\r\n" +
                    "platform Tor 0.4.8.9 on Linux\r\n" +
                    "uptime 93784\r\n" +
                    "bandwidth 2097152 4194304 1048576\r\n" +
                    "fingerprint 0001 0203 0405 0607 0809 0A0B 0C0D 0E0F 1011 1213\r\n" +
                    "reject 0.0.0.0/8:*\r\naccept *:80\r\naccept *:443\r\nreject *:*\r\n" +
                    "router-signature\r\n-----BEGIN SIGNATURE-----\r\nAAAA\r\n-----END SIGNATURE-----\r\n" +
                    "router beta 198.51.100.20 443 0 0\r\n" +
                    "platform Tor 0.4.7.1 on Windows\r\n" +
                    "uptime 60\r\n" +
                    "bandwidth 102400 204800 204800\r\n" +
                    "fingerprint 1415 1617 1819 1A1B 1C1D 1E1F 2021 2223 2425 2627\r\n" +
                    "reject *:*\r\n" +
                    ".\r\n250 OK\r\n" },
                { "GETINFO ip-to-country/198.51.100.10", "250-ip-to-country/198.51.100.10=de\r\n250 OK\r\n" },
                { "GETINFO ip-to-country/198.51.100.20", "250-ip-to-country/198.51.100.20=se\r\n250 OK\r\n" },
                { "GETINFO ip-to-country/198.51.100.30", "250-ip-to-country/198.51.100.30=de\r\n250 OK\r\n" }
            };
            using (new FakeControlPort(script))
            {
                // The map is loaded while the fake port is open and read after it closes, so
                // NetworkMap lives on in Tor's static state.
                Tor.LoadNetworkMap();
            }

            // Order follows the status entries, and gamma appears although it has no descriptor.
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, Tor.NetworkMap.Select(r => r.Name));
            Router alpha = Tor.NetworkMap[0];
            Assert.Equal("198.51.100.10", alpha.IP);
            Assert.Equal(9001, alpha.Port);
            // The fingerprint is the descriptor's fingerprint line with its spaces removed.
            Assert.Equal("000102030405060708090A0B0C0D0E0F10111213", alpha.Fingerprint);
            // Flags are read by name from each s line: alpha has all three, beta lacks Exit and
            // Stable, and gamma lacks Exit and Valid.
            Assert.True(alpha.IsExit && alpha.IsStable && alpha.IsValid);
            // BandwidthAverage is the first bandwidth number, and the display values are in units
            // of 1024, so 2097152 / 1024 = 2048. Free is average minus the third number: 2048 −
            // 1024 = 1024 for alpha and 100 − 200 = −100 for beta, hence the signed type.
            Assert.Equal(2097152UL, alpha.BandwidthAverage);
            Assert.Equal(2048UL, alpha.DisplayBandwidth);
            Assert.Equal(1024L, alpha.DisplayBandwidthFree);
            // Uptime is in seconds: 93784 = 86400 + 7200 + 180 + 4, that is 1 day, 2 h, 3 min and
            // 4 s. Beta's 60 gives one minute.
            Assert.Equal(new TimeSpan(1, 2, 3, 4), alpha.Uptime);
            Assert.Equal("Tor 0.4.8.9 on Linux", alpha.Platform);
            // Policy lines keep their order, are split by accept or reject, and are joined with ",
            // ".
            Assert.Equal("*:80, *:443", alpha.Accept);
            Assert.Equal("0.0.0.0/8:*, *:*", alpha.Reject);
            // The ip-to-country code is upper-cased and mapped to an English name.
            Assert.Equal("DE", alpha.CountryCode);
            Assert.Equal("Germany", alpha.Country);

            Router beta = Tor.NetworkMap[1];
            Assert.Equal("1415161718191A1B1C1D1E1F2021222324252627", beta.Fingerprint);
            Assert.Equal(443, beta.Port);
            Assert.False(beta.IsExit || beta.IsStable);
            Assert.True(beta.IsValid);
            Assert.Equal(100UL, beta.DisplayBandwidth);
            Assert.Equal(-100L, beta.DisplayBandwidthFree);
            Assert.Equal(TimeSpan.FromMinutes(1), beta.Uptime);
            Assert.Equal("Sweden", beta.Country);

            Router gamma = Tor.NetworkMap[2];
            Assert.Equal("28292A2B2C2D2E2F303132333435363738393A3B", gamma.Fingerprint);
            Assert.True(gamma.IsStable);
            Assert.False(gamma.IsExit || gamma.IsValid);
            // With no descriptor, gamma keeps zero bandwidth and a null platform but still gets a
            // country, since that comes from its address.
            Assert.Equal(0UL, gamma.BandwidthAverage);
            Assert.Null(gamma.Platform);
            Assert.Equal("DE", gamma.CountryCode);

            // Gamma's repeated Germany is counted once.
            Assert.Equal(new[] { "Germany", "Sweden" }, Tor.AllRoutersCountries);
        }

        [Fact]
        public void CountryCodesAndNamesConvertBothWays()
        {
            Assert.Equal("United States", Tor.CodeToCountry("US"));
            Assert.Equal("RU", Tor.CountryToCode("Russia"));
            // Unknown codes and names come back unchanged.
            Assert.Equal("A1", Tor.CodeToCountry("A1"));
            Assert.Equal("Atlantis", Tor.CountryToCode("Atlantis"));
        }
    }
}
