/*
 * Talks to a local Tor over its control port and manages the torrc that Tor starts with.
 * SetNewConnection opens and authenticates a socket, and GetBigData reads one command's whole
 * reply; SendSignal does this either on a socket the caller owns or on a fresh connection for each
 * call. LoadNetworkMap runs on its own thread when GetNetworkMap starts it. It keeps one
 * authenticated socket for many GETINFO queries, joins consensus entries with their descriptors by
 * fingerprint, and tags each relay with a country from the code table at the end. The static lists
 * it refills are shared with the rest of the program, and SpeedWait and MainWindow's flag signal
 * when a refill has finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RENVOBEX
{
    /// <summary>
    /// Tor's control port (127.0.0.1:9051, guarded by the control password), its torrc file and
    /// the relay lists that the tabs show.
    /// </summary>
    public static class Tor
    {
        const int ControlPort = 9051;
        /// <summary>
        /// Sent in plain text by SetNewConnection. Tor accepts it only when it hashes to the
        /// HashedControlPassword line of the torrc Tor is running with, so the two constants must
        /// change together.
        /// </summary>
        const string ControlPassword = "vihjAGvqJRY6S76HnCZncoli";
        /// <summary>
        /// The control password as `tor --hash-password` prints it, for HashedControlPassword.
        /// </summary>
        public const string HashedControlPassword = "16:4E50EACCE56B798360362392B6EA2DB688771C208C0E726484B3AEED32";

        /// <summary>
        /// The torrc written on the first start and by Options' reset.
        /// </summary>
        public const string DefaultTorrc = "SocksPort 9050 # what port to open for local application connections\r\n" +
                "SocksListenAddress 127.0.0.1 # accept connections only from localhost\r\n" +
                "ControlPort 9051\r\n" +
                "ClientOnly 1 ##Tor as client only\r\n" +
                "HashedControlPassword " + HashedControlPassword + "\r\n" +
                "MaxCircuitDirtiness 1800 ##circuit reuse time\r\n" +
                "NewCircuitPeriod 1800 ##circuit using time\r\n" +
                "WarnUnsafeSocks 0\r\n" +
                "UseMicrodescriptors 0\r\n" +
                "DNSPort 53\r\n";

        /// <summary>
        /// Replaced as a whole at the end of each LoadNetworkMap. The new relays are first gathered
        /// in a local list, then this list is cleared and refilled, so it is empty after a run that
        /// couldn't reach Tor.
        /// </summary>
        public static List<Router> NetworkMap = new List<Router>();
        public static List<Router> NetworkMapFiltered = new List<Router>();
        /// <summary>
        /// Country names, not codes, of the relays from the last LoadNetworkMap, each listed once
        /// in the order first met.
        /// </summary>
        public static List<string> AllRoutersCountries = new List<string>();
        public static ObservableCollection<Country> ExitCountriesList = new ObservableCollection<Country>();
        public static List<Country> WorkCountriesList = new List<Country>();
        public static List<string> ExitListNames = new List<string>();
        public static List<string> ExitListIPs = new List<string>();
        /// <summary>
        /// Signalled each time GetNetworkMap has refilled the map.
        /// </summary>
        public static AutoResetEvent SpeedWait = new AutoResetEvent(false);

        /// <summary>
        /// The torrc that LaunchTor hands Tor with -f.
        /// </summary>
        public static string TorrcPath
        {
            // A path under the roaming application-data folder. Nothing here creates that folder,
            // so WriteTorrc throws DirectoryNotFoundException if it is missing.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Mask Surf Everything\\torrc"; }
        }

        public static string ReadTorrc()
        {
            // A missing file reads as an empty torrc instead of raising an exception.
            return File.Exists(TorrcPath) ? File.ReadAllText(TorrcPath) : "";
        }

        public static void WriteTorrc(string torrc)
        {
            // Overwrites the whole file. A Tor that is already running sees the change only after
            // SendReload or a restart.
            File.WriteAllText(TorrcPath, torrc);
        }

        /// <summary>
        /// Connects the socket to the control port and authenticates; false when Tor isn't there or
        /// refuses the password.
        /// </summary>
        public static bool SetNewConnection(Socket sock)
        {
            // The socket must be new and unconnected. A refused or absent control port raises
            // SocketException, and this turns it into false.
            try
            {
                sock.Connect(IPAddress.Loopback, ControlPort);
            }
            catch (SocketException)
            {
                return false;
            }
            // GetBigData drops the final CRLF, so a successful AUTHENTICATE reads exactly "250
            // OK". A 515 reply, or an empty string from a closed connection, gives false.
            return SendSignal("AUTHENTICATE \"" + ControlPassword + "\"\r\n", sock) == "250 OK";
        }

        /// <summary>
        /// Sends the command and returns Tor's whole reply without its final CRLF.
        /// </summary>
        public static string SendSignal(string command, Socket sock)
        {
            // 64 KiB is only the size of each Receive; longer replies such as ns/all are gathered
            // over several reads.
            return GetBigData(command, 65536, sock);
        }

        /// <summary>
        /// SendSignal on a connection of its own; "" when there is none.
        /// </summary>
        public static string SendSignal(string command)
        {
            // Each call pays for a connect and an AUTHENTICATE, and the socket is closed on
            // return. Code that sends many commands passes one socket to the other overload
            // instead, as LoadNetworkMap does.
            using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // When Tor can't be reached or refuses the password, this gives "", the same as a
                // reply with no text.
                return SetNewConnection(sock) ? SendSignal(command, sock) : "";
            }
        }

        public static bool SendSimpleSignal(string command)
        {
            // Only a single-line success counts. A multi-line reply such as "250-...\r\n250 OK",
            // or any error code, gives false.
            return SendSignal(command) == "250 OK";
        }

        public static bool SendReload()
        {
            // RELOAD makes Tor reread its torrc; this returns true only on a plain "250 OK".
            return SendSimpleSignal("SIGNAL RELOAD\r\n");
        }

        /// <summary>
        /// Sends the command and reads the reply in pieces of the given size up to its last line
        /// (the first line, outside a "250+" data block, whose fourth character is a space). On a
        /// timeout or an unconnected socket it returns what came.
        /// </summary>
        public static string GetBigData(string command, int size, Socket sock)
        {
            // reply collects finished lines. pending holds decoded text after the last CRLF seen,
            // which may be half a line. inData is true from a "250+" line until its lone "." line.
            StringBuilder reply = new StringBuilder();
            string pending = "";
            bool inData = false;
            byte[] buffer = new byte[size];
            // GetMaxCharCount(size) is the most chars one full buffer can decode to, so GetChars
            // never runs out of room.
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(size)];
            // Unlike Encoding.GetString, a Decoder keeps a UTF-8 sequence split across two Receive
            // calls and finishes it on the next one.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            try
            {
                // Commands go out as ASCII, so any non-ASCII character in a command is sent as
                // '?'.
                sock.Send(Encoding.ASCII.GetBytes(command));
                int received;
                // Receive returns 0 once Tor closes the connection; the loop then ends and
                // whatever is still pending is appended below.
                while ((received = sock.Receive(buffer)) > 0)
                {
                    pending += new string(chars, 0, decoder.GetChars(buffer, 0, received, chars, 0));
                    int start = 0, end;
                    // Splits off every complete line in the text received so far; start marks
                    // where the next line begins.
                    while ((end = pending.IndexOf("\r\n", start, StringComparison.Ordinal)) >= 0)
                    {
                        string line = pending.Substring(start, end - start);
                        start = end + 2;
                        // Every line goes into the reply, including data lines and the closing "."
                        // line. Only the line that ends the reply gets no CRLF after it.
                        reply.Append(line);
                        if (inData)
                        {
                            // Inside a data block only a lone "." ends the block. A body line such
                            // as "r a b" has a space as its fourth character and would otherwise
                            // end the reply early, so the status checks are skipped here.
                            inData = line != ".";
                        }
                        else if (line.Length > 3 && line[3] == '+')
                        {
                            // Trace for "250+ns/all=\r\nr a b\r\n.\r\n250 OK\r\n": the first line
                            // sets inData, "r a b" and "." are copied through, and "250 OK"
                            // returns "250+ns/all=\r\nr a b\r\n.\r\n250 OK".
                            inData = true;
                        }
                        else if (line.Length > 3 && line[3] == ' ')
                        {
                            // A three-digit code followed by a space ends the reply, as in "250
                            // OK" or an error line. "250-" lines, and lines of three characters or
                            // fewer, just continue.
                            return reply.ToString();
                        }
                        reply.Append("\r\n");
                    }
                    // Keeps the unfinished tail for the next Receive.
                    pending = pending.Substring(start);
                }
            }
            catch (SocketException)
            {
            }
            // Reached when Tor closes the connection or on a SocketException, such as a receive
            // timeout or an unconnected socket. The partial tail is kept so the caller sees all
            // that arrived.
            return reply.Append(pending).ToString();
        }

        public static string GetCurrentCircuits()
        {
            // Returns the raw multi-line reply, status lines included; nothing is parsed here.
            return SendSignal("GETINFO circuit-status\r\n");
        }

        /// <summary>
        /// The address Tor reports for this machine, or "" when it doesn't know it.
        /// </summary>
        public static string GetCurrentIP()
        {
            string reply = SendSignal("GETINFO address\r\n");
            int end = reply.IndexOf("\r\n", StringComparison.Ordinal);
            // An error reply, the empty reply of a failed connection, and a one-line reply with no
            // CRLF all give "".
            if (!reply.StartsWith("250-address=", StringComparison.Ordinal) || end < 0)
            {
                return "";
            }
            return reply.Substring(12, end - 12);
        }

        /// <summary>
        /// Builds the network map on a thread of its own, then tells the Network tab and the speed
        /// settings that it is there.
        /// </summary>
        public static void GetNetworkMap()
        {
            // This is not a background thread, so it keeps the process alive until the map has
            // loaded.
            new Thread(() =>
            {
                LoadNetworkMap();
                // Set only after LoadNetworkMap returns, including when Tor couldn't be reached
                // and the map is empty.
                MainWindow.bNetworkMapUpdated = true;
                // An AutoResetEvent lets one waiting thread through for each Set; with no thread
                // waiting, it stays signalled until the next wait.
                SpeedWait.Set();
            }) { Name = "Network map thread" }.Start();
        }

        /// <summary>
        /// Refills NetworkMap from ns/all, the descriptors of desc/all-recent and ip-to-country, and
        /// AllRoutersCountries with each relay country once.
        /// </summary>
        public static void LoadNetworkMap()
        {
            // Built in locals so the shared lists are touched only once, at the end.
            List<Router> map = new List<Router>();
            List<string> countries = new List<string>();
            using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // If Tor can't be reached or refuses the password, nothing is added and the shared
                // lists below end up empty.
                if (SetNewConnection(sock))
                {
                    // Joins descriptors to consensus entries. If a fingerprint appears twice, this
                    // dictionary keeps the later Router, while both stay in map.
                    Dictionary<string, Router> byFingerprint = new Dictionary<string, Router>();
                    // Each "r " line starts one relay in ns/all; Entries drops the "250+" header
                    // that comes before the first one.
                    foreach (string entry in Entries(SendSignal("GETINFO ns/all\r\n", sock), "r "))
                    {
                        Router router = new Router(entry);
                        map.Add(router);
                        byFingerprint[router.Fingerprint] = router;
                    }
                    foreach (string descriptor in Entries(SendSignal("GETINFO desc/all-recent\r\n", sock), "router "))
                    {
                        // Entries joined the descriptor's lines with '\n', so the fingerprint line
                        // is found by its leading newline. A descriptor without one is skipped.
                        int start = descriptor.IndexOf("\nfingerprint ", StringComparison.Ordinal);
                        if (start < 0)
                        {
                            continue;
                        }
                        // The appended '\n' gives the line an end even when the fingerprint line
                        // is the descriptor's last.
                        int end = (descriptor + "\n").IndexOf('\n', start + 1);
                        Router router;
                        // 13 is the length of "\nfingerprint ". The rest of that line is the hex
                        // fingerprint in space-separated groups, and the spaces are removed before
                        // the lookup. Descriptors of relays that are not in ns/all are ignored.
                        if (byFingerprint.TryGetValue(descriptor.Substring(start + 13, end - start - 13).Replace(" ", ""), out router))
                        {
                            router.ReadDescriptor(descriptor);
                        }
                    }
                    foreach (Router router in map)
                    {
                        string reply = SendSignal("GETINFO ip-to-country/" + router.IP + "\r\n", sock);
                        int start = reply.IndexOf('=');
                        int end = reply.IndexOf("\r\n", StringComparison.Ordinal);
                        // A reply with no '=' before its first CRLF, such as an error, leaves the
                        // relay's country unset and adds nothing to countries.
                        if (start > 0 && end > start)
                        {
                            router.CountryCode = reply.Substring(start + 1, end - start - 1).ToUpper();
                            router.Country = CodeToCountry(router.CountryCode);
                            // Keeps each country name once, in first-seen order.
                            if (!countries.Contains(router.Country))
                            {
                                countries.Add(router.Country);
                            }
                        }
                    }
                }
            }
            // The shared lists change only here, so until this point readers still see the
            // previous map.
            NetworkMap.Clear();
            NetworkMap.AddRange(map);
            AllRoutersCountries.Clear();
            AllRoutersCountries.AddRange(countries);
        }

        /// <summary>
        /// The entries of a reply, each from a line that starts with 'first' up to the next one,
        /// with its lines joined by '\n'.
        /// </summary>
        static List<string> Entries(string reply, string first)
        {
            // Lines before the first line that starts with 'first' are dropped. Every later line
            // joins the current entry, so the reply's closing "." and "250 OK" lines end up on the
            // last entry. Example: "250+x=\r\nr A\r\ns B\r\nr C\r\n.\r\n250 OK" with "r " gives "r
            // A\ns B" and "r C\n.\n250 OK".
            List<string> entries = new List<string>();
            foreach (string line in reply.Split(new string[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line.StartsWith(first, StringComparison.Ordinal))
                {
                    entries.Add(line);
                }
                else if (entries.Count > 0)
                {
                    entries[entries.Count - 1] += "\n" + line;
                }
            }
            return entries;
        }

        /// <summary>
        /// The English name of an ISO 3166-1 two-letter code; an unknown code comes back unchanged.
        /// </summary>
        public static string CodeToCountry(string code)
        {
            string name;
            // Lookups are case-sensitive, so "de" is not found and comes back as "de"; this is why
            // LoadNetworkMap uppercases codes first.
            return Countries.TryGetValue(code, out name) ? name : code;
        }

        /// <summary>
        /// The ISO 3166-1 two-letter code of an English country name; an unknown name comes back
        /// unchanged.
        /// </summary>
        public static string CountryToCode(string name)
        {
            // A linear scan that returns the first code whose name matches exactly. Unknown names
            // come back as given, including codes that CodeToCountry passed through unchanged, so
            // "ZZ" maps to "ZZ" both ways.
            foreach (KeyValuePair<string, string> country in Countries)
            {
                if (country.Value == name)
                {
                    return country.Key;
                }
            }
            return name;
        }

        /// <summary>
        /// CountryNames is a const, so its text is available when this initializer runs even though
        /// it is declared further down.
        /// </summary>
        static readonly Dictionary<string, string> Countries = CountryTable();

        static Dictionary<string, string> CountryTable()
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            foreach (string entry in CountryNames.Split('|'))
            {
                // Each entry is a two-letter code, one space and the name: "AD Andorra" gives "AD"
                // and "Andorra". A repeated code would make Add throw, and with it the type
                // initializer of the whole class.
                table.Add(entry.Substring(0, 2), entry.Substring(3));
            }
            return table;
        }

        /// <summary>
        /// Entries are separated by '|', which no name contains; commas and parentheses inside a
        /// name are part of it.
        /// </summary>
        const string CountryNames =
            "AD Andorra|AE United Arab Emirates|AF Afghanistan|AG Antigua and Barbuda|AI Anguilla|AL Albania|" +
            "AM Armenia|AO Angola|AQ Antarctica|AR Argentina|AS American Samoa|AT Austria|AU Australia|AW Aruba|" +
            "AX Aland Islands|AZ Azerbaijan|BA Bosnia and Herzegovina|BB Barbados|BD Bangladesh|BE Belgium|" +
            "BF Burkina Faso|BG Bulgaria|BH Bahrain|BI Burundi|BJ Benin|BL Saint Barthelemy|BM Bermuda|" +
            "BN Brunei|BO Bolivia|BQ Bonaire, Sint Eustatius and Saba|BR Brazil|BS Bahamas|BT Bhutan|" +
            "BV Bouvet Island|BW Botswana|BY Belarus|BZ Belize|CA Canada|CC Cocos (Keeling) Islands|" +
            "CD Congo (Democratic Republic)|CF Central African Republic|CG Congo|CH Switzerland|CI Cote d'Ivoire|" +
            "CK Cook Islands|CL Chile|CM Cameroon|CN China|CO Colombia|CR Costa Rica|CU Cuba|CV Cabo Verde|" +
            "CW Curacao|CX Christmas Island|CY Cyprus|CZ Czechia|DE Germany|DJ Djibouti|DK Denmark|DM Dominica|" +
            "DO Dominican Republic|DZ Algeria|EC Ecuador|EE Estonia|EG Egypt|EH Western Sahara|ER Eritrea|" +
            "ES Spain|ET Ethiopia|FI Finland|FJ Fiji|FK Falkland Islands|FM Micronesia|FO Faroe Islands|" +
            "FR France|GA Gabon|GB United Kingdom|GD Grenada|GE Georgia|GF French Guiana|GG Guernsey|GH Ghana|" +
            "GI Gibraltar|GL Greenland|GM Gambia|GN Guinea|GP Guadeloupe|GQ Equatorial Guinea|GR Greece|" +
            "GS South Georgia and the South Sandwich Islands|GT Guatemala|GU Guam|GW Guinea-Bissau|GY Guyana|" +
            "HK Hong Kong|HM Heard Island and McDonald Islands|HN Honduras|HR Croatia|HT Haiti|HU Hungary|" +
            "ID Indonesia|IE Ireland|IL Israel|IM Isle of Man|IN India|IO British Indian Ocean Territory|IQ Iraq|" +
            "IR Iran|IS Iceland|IT Italy|JE Jersey|JM Jamaica|JO Jordan|JP Japan|KE Kenya|KG Kyrgyzstan|" +
            "KH Cambodia|KI Kiribati|KM Comoros|KN Saint Kitts and Nevis|KP North Korea|KR South Korea|KW Kuwait|" +
            "KY Cayman Islands|KZ Kazakhstan|LA Laos|LB Lebanon|LC Saint Lucia|LI Liechtenstein|LK Sri Lanka|" +
            "LR Liberia|LS Lesotho|LT Lithuania|LU Luxembourg|LV Latvia|LY Libya|MA Morocco|MC Monaco|" +
            "MD Moldova|ME Montenegro|MF Saint Martin (French part)|MG Madagascar|MH Marshall Islands|" +
            "MK North Macedonia|ML Mali|MM Myanmar|MN Mongolia|MO Macao|MP Northern Mariana Islands|" +
            "MQ Martinique|MR Mauritania|MS Montserrat|MT Malta|MU Mauritius|MV Maldives|MW Malawi|MX Mexico|" +
            "MY Malaysia|MZ Mozambique|NA Namibia|NC New Caledonia|NE Niger|NF Norfolk Island|NG Nigeria|" +
            "NI Nicaragua|NL Netherlands|NO Norway|NP Nepal|NR Nauru|NU Niue|NZ New Zealand|OM Oman|PA Panama|" +
            "PE Peru|PF French Polynesia|PG Papua New Guinea|PH Philippines|PK Pakistan|PL Poland|" +
            "PM Saint Pierre and Miquelon|PN Pitcairn|PR Puerto Rico|PS Palestine|PT Portugal|PW Palau|" +
            "PY Paraguay|QA Qatar|RE Reunion|RO Romania|RS Serbia|RU Russia|RW Rwanda|SA Saudi Arabia|" +
            "SB Solomon Islands|SC Seychelles|SD Sudan|SE Sweden|SG Singapore|SH Saint Helena|SI Slovenia|" +
            "SJ Svalbard and Jan Mayen|SK Slovakia|SL Sierra Leone|SM San Marino|SN Senegal|SO Somalia|" +
            "SR Suriname|SS South Sudan|ST Sao Tome and Principe|SV El Salvador|SX Sint Maarten (Dutch part)|" +
            "SY Syria|SZ Eswatini|TC Turks and Caicos Islands|TD Chad|TF French Southern Territories|TG Togo|" +
            "TH Thailand|TJ Tajikistan|TK Tokelau|TL Timor-Leste|TM Turkmenistan|TN Tunisia|TO Tonga|TR Turkey|" +
            "TT Trinidad and Tobago|TV Tuvalu|TW Taiwan|TZ Tanzania|UA Ukraine|UG Uganda|" +
            "UM United States Minor Outlying Islands|US United States|UY Uruguay|UZ Uzbekistan|VA Vatican City|" +
            "VC Saint Vincent and the Grenadines|VE Venezuela|VG British Virgin Islands|VI U.S. Virgin Islands|" +
            "VN Vietnam|VU Vanuatu|WF Wallis and Futuna|WS Samoa|YE Yemen|YT Mayotte|ZA South Africa|ZM Zambia|" +
            "ZW Zimbabwe";
    }
}
