/*
 * Exercises the licensing helpers with throwaway data: connection links are built from servers and
 * services and round-tripped through a keyed per-platform file, the CRC-8 routine is pinned to
 * known values, and bad licence codes are refused. Tests needing a key draw a fresh one from
 * NewKey. The file test deletes its storage folder afterwards, so nothing persists between runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ItpLibraryNet.Bo.Core;
using ItpLibraryNet.Bo.Core.Local;
using Xunit;

namespace RENVOBEX.Tests
{
    /// <summary>
    /// The licensing classes: connections file, checksum and licence codes.
    /// </summary>
    public class LicensingTests
    {
        /// <summary>
        /// Returns a fresh random AES key and vector on each call, so two calls stand for a right
        /// key and a wrong one.
        /// </summary>
        static SymmetricKey NewKey()
        {
            using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
            {
                return new SymmetricKey { Key = aes.Key, Vector = aes.IV };
            }
        }

        [Fact]
        public void ConnectionsPairEverySupportedServerWithEverySupportedService()
        {
            RemoteServices services = new RemoteServices
            {
                LicenseServers = new[]
                {
                    new LicenseServer { Host = "https://one.example", Version = 1 },
                    new LicenseServer { Host = "https://old.example", Version = 0 },
                    new LicenseServer { Host = "https://two.example", Version = 1 }
                },
                LicenseServices = new[]
                {
                    new LicenseService { RelativeUrl = "/register", Version = 1 },
                    new LicenseService { RelativeUrl = "/next", Version = 2 },
                    new LicenseService { RelativeUrl = "/manage", Version = 1 }
                }
            };

            // Only version 1 entries pair up, so the version 0 server and the version 2 service
            // are dropped. Links are expected server by server in input order, so 2 servers times
            // 2 services give these 4 links.
            Assert.Equal(
                new[] { "https://one.example/register", "https://one.example/manage", "https://two.example/register", "https://two.example/manage" },
                RemoteConnectionsFile.BuildConnections(services).ConnectionLinks);
        }

        [Fact]
        public void ConnectionsFileLoadsOnlyWithItsKey()
        {
            // A new Guid gives this run its own storage folder, which the finally block removes.
            Guid family = Guid.NewGuid();
            RemoteConnectionsFile file = new RemoteConnectionsFile(default(ItpLibraryNet.Bo.PlatformType), family);
            SymmetricKey key = NewKey();
            LocalRemoteConnections loaded;
            try
            {
                // Nothing is saved for this family yet, so loading must fail instead of yielding
                // empty links.
                Assert.False(file.TryLoadRemoteConnections(key, out loaded));

                RemoteServices services = new RemoteServices
                {
                    LicenseServers = new[] { new LicenseServer { Host = "https://a.example", Version = 1 }, new LicenseServer { Host = "https://b.example", Version = 1 } },
                    LicenseServices = new[] { new LicenseService { RelativeUrl = "/s", Version = 1 } }
                };
                Assert.True(file.SaveRemoteConnections(key, services));

                Assert.True(file.TryLoadRemoteConnections(key, out loaded));
                // The links are sorted because the test does not fix the order in which they load.
                Assert.Equal(new[] { "https://a.example/s", "https://b.example/s" }, loaded.ConnectionLinks.OrderBy(l => l));
                // The same saved file, read with a different random key, must be refused.
                Assert.False(file.TryLoadRemoteConnections(NewKey(), out loaded));
            }
            finally
            {
                Directory.Delete(StoragePaths.GetFolder(default(ItpLibraryNet.Bo.PlatformType), family), true);
            }
        }

        [Fact]
        public void Crc8IsTheStandardChecksumOfPolynomialD5()
        {
            // "123456789" is the usual CRC check input. A single 0x01 byte yields the polynomial
            // itself and an empty input yields 0, both consistent with a zero start value.
            Assert.Equal(0xBC, Crc8Calculator.ComputeCrc8(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(0xD5, Crc8Calculator.ComputeCrc8(new byte[] { 0x01 }));
            Assert.Equal(0, Crc8Calculator.ComputeCrc8(new byte[0]));
        }

        /// <summary>
        /// The three codes fail at different stages: no dotted parts, a five-character middle part
        /// that is not valid base64, and valid base64 checked against a key it was not made with.
        /// </summary>
        [Theory]
        [InlineData("not a licence code")]
        [InlineData("AB.abcde.00")]
        [InlineData("AB.AAECAwQFBgcICQoLDA0ODw==.00")]
        public void LicenceCodeThatIsMalformedOrOfAnotherKeyIsRefused(string code)
        {
            OfflineLicenseData registration;
            Assert.False(OfflineLicenseCodec.TryDecodeLicense(code, NewKey(), out registration));
        }
    }
}
