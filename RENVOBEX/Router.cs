using System;
using System.Collections.Generic;
using System.Globalization;

namespace RENVOBEX
{
    /// <summary>
    /// A relay of the network map.
    /// </summary>
    public class Router
    {
        /// <summary>
        /// Built from one network-status entry, its "r" line and the lines after it ("" for none).
        /// </summary>
        public Router(string entry)
        {
            foreach (string line in entry.Split('\n'))
            {
                string[] parts = line.Trim().Split(' ');
                if (parts[0] == "r" && parts.Length > 7)
                {
                    // r nickname identity digest date time IP ORPort DirPort
                    Name = parts[1];
                    string identity = parts[2].PadRight((parts[2].Length + 3) / 4 * 4, '=');
                    Fingerprint = BitConverter.ToString(Convert.FromBase64String(identity)).Replace("-", "");
                    IP = parts[6];
                    Port = Convert.ToInt32(parts[7]);
                }
                if (parts[0] == "s")
                {
                    List<string> flags = new List<string>(parts);
                    IsExit = flags.Contains("Exit");
                    IsStable = flags.Contains("Stable");
                    IsValid = flags.Contains("Valid");
                }
            }
        }

        public string Name { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// 40 upper-case hex digits, as circuit-status has it after '$'.
        /// </summary>
        public string Fingerprint { get; set; }
        public bool IsExit { get; set; }
        public bool IsStable { get; set; }
        public bool IsValid { get; set; }
        /// <summary>
        /// Bytes per second.
        /// </summary>
        public ulong BandwidthAverage { get; set; }
        /// <summary>
        /// KB/s.
        /// </summary>
        public ulong DisplayBandwidth { get; set; }
        /// <summary>
        /// Average less observed bandwidth in KB/s, negative when the relay is overloaded.
        /// </summary>
        public long DisplayBandwidthFree { get; set; }
        public TimeSpan Uptime { get; set; }
        public string Platform { get; set; }
        public string Accept { get; set; }
        public string Reject { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// Takes bandwidth, uptime, platform and exit policy from the relay's server descriptor.
        /// </summary>
        public void ReadDescriptor(string descriptor)
        {
            List<string> accept = new List<string>();
            List<string> reject = new List<string>();
            foreach (string line in descriptor.Split('\n'))
            {
                string[] parts = line.Trim().Split(' ');
                switch (parts[0])
                {
                    case "bandwidth":
                        // bandwidth avg burst observed, in bytes/s
                        BandwidthAverage = Convert.ToUInt64(parts[1]);
                        DisplayBandwidth = BandwidthAverage / 1024;
                        DisplayBandwidthFree = ((long)BandwidthAverage - Convert.ToInt64(parts[3])) / 1024;
                        break;
                    case "uptime":
                        Uptime = TimeSpan.FromSeconds(Convert.ToDouble(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "platform":
                        Platform = line.Trim().Substring(9);
                        break;
                    case "accept":
                        accept.Add(parts[1]);
                        break;
                    case "reject":
                        reject.Add(parts[1]);
                        break;
                }
            }
            Accept = string.Join(", ", accept);
            Reject = string.Join(", ", reject);
        }
    }

    /// <summary>
    /// A circuit of Tor's circuit-status.
    /// </summary>
    public class Circuit
    {
        /// <summary>
        /// Callers pass "" and fill in the hops from their own reading of circuit-status.
        /// </summary>
        public Circuit(string status)
        {
        }

        public int ID { get; set; }
        public string EntryFingerprint { get; set; }
        public string EntryName { get; set; }
        public string MiddleFingerprint { get; set; }
        public string MiddleName { get; set; }
        public string ExitFingerprint { get; set; }
        public string ExitName { get; set; }
        public string ExitCountry { get; set; }
        public UInt64 BandwidthMin { get; set; }
    }

    /// <summary>
    /// An exit country and its number of exit relays.
    /// </summary>
    public class Country
    {
        public string Name { get; set; }
        public int Number { get; set; }
    }

    /// <summary>
    /// One row of the relay details grid.
    /// </summary>
    public class RouterDetailsEntry
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
