/*
 * Edits the program's stored settings in a WPF dialog. The constructor copies
 * Properties.Settings.Default into the controls and sets captions from MainWindow.CurrentLanguage.
 * The Apply handler writes the controls back, rewrites torrc through Tor.ReadTorrc and
 * Tor.WriteTorrc, updates registry values and adjusts the shared MainWindow.AutoChangeIPTimer. The
 * troubleshooting tab runs two checks on worker threads: one fetches public web pages directly,
 * the other asks Tor's control connection for its router list. Each check reports back through
 * Dispatcher.Invoke to stop a looping progress animation and set a status icon. Reset restores
 * defaults, optionally keeping the program and country lists.
 */
using System;
using System.Net;
using System.Timers;
using System.Text;
using System.Windows;
using System.Xml;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Input;
using Microsoft.Win32;
using System.Threading;
using System.Collections.Specialized;



namespace RENVOBEX
{
	public partial class OptionsWindow : Window
	{
        /// <summary>
        /// Keywords searched for in the page bodies fetched by CheckDirectAccessAsync, paired in
        /// order with its five URLs. A page counts as reachable when its body contains its keyword,
        /// using IndexOf(string), which is case-sensitive and uses the current culture.
        /// </summary>
        const string DIRECTACCESSCHECK_SUCCESS1 = "Melvorio";
        const string DIRECTACCESSCHECK_SUCCESS2 = "Google";
        const string DIRECTACCESSCHECK_SUCCESS3 = "Yahoo";
        const string DIRECTACCESSCHECK_SUCCESS4 = "Wikipedia";
        const string DIRECTACCESSCHECK_SUCCESS5 = "Paltalk";
        /// <summary>
        /// Chooses the embedded icon that SetCheckStatus shows. OK and Broken are the two outcomes
        /// of a check, and Wait is shown while its worker thread runs.
        /// </summary>
        enum CheckStatus
        {
            OK,
            Wait,
            Broken
        };

        public OptionsWindow()
        {
			this.InitializeComponent();

            LoadSettings();

            // Translate reads MainWindow.CurrentLanguage.XML, which must already be loaded. If it
            // is not, every GetTranslation call shows its own error box and returns an empty
            // caption.
            Translate();

        }

        //apply settings and close the window
		private void btnOptionsApply_Click(object sender, RoutedEventArgs e)
		{
            // Every value on every tab is applied here in one pass. torrc is rebuilt in memory in
            // sbTorrc, written after the port, DNS and bridge edits, and written again after the
            // proxy edits. Settings.Save runs only at the end, so an exception part way through
            // leaves the earlier torrc write on disk but saves no settings.
            if (cbUseBridge.IsChecked == true)
            {
                // The bridge flag follows the checkbox alone, but the torrc bridge lines below are
                // written only when the address box is also non-blank. A checked box with an empty
                // address therefore stores UseBridge true while the bridge lines are stripped.
                RENVOBEX.Properties.Settings.Default.UseBridge = true;
            }
            else
            {
                RENVOBEX.Properties.Settings.Default.UseBridge = false;
            }
            
            //tor port setting
            if (!string.IsNullOrWhiteSpace(tbCommPort.Text))
            {
                // The box allows at most 5 characters, so a number is at most 99999 and fits in an
                // int. Values of 0 or 65536 and above, and text that is not a number (Shift or the
                // layout can turn a digit key into a symbol), fall back to 9050.
                int iCommPort;
                if (int.TryParse(tbCommPort.Text, out iCommPort) && iCommPort > 0 && iCommPort < 65536)
                {
                    RENVOBEX.Properties.Settings.Default.TorCommPort = iCommPort;
                }
                else
                {
                    RENVOBEX.Properties.Settings.Default.TorCommPort = 9050;
                }
            }
            else
            {
                RENVOBEX.Properties.Settings.Default.TorCommPort = 9050;
            }

            // sbTorrc holds the whole torrc text for every edit below. Each key is found with
            // IndexOf on a fresh ToString and replaced up to the next CRLF, so every line edited
            // this way must end in CRLF.
            StringBuilder sbTorrc = new StringBuilder();
            StringBuilder sbSocksPort = new StringBuilder();

            sbSocksPort.Append("SocksPort ");
            sbSocksPort.Append(RENVOBEX.Properties.Settings.Default.TorCommPort.ToString());

            //save tor parameters to torrc file
            sbTorrc.Append(Tor.ReadTorrc());
            int iParamLocation = 0;
            // Only the first "SocksPort " is located, but StringBuilder.Replace then rewrites
            // every occurrence of that exact line text. Example: with "SocksPort 9050\r\n" in the
            // file and 9150 in the box, the substring is "SocksPort 9050", which becomes
            // "SocksPort 9150" while the CRLF after it stays.
            iParamLocation = sbTorrc.ToString().IndexOf("SocksPort ");
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                // The rewrite needs a CRLF after the key. When none follows, IndexOf gives -1 and
                // the text stays as it was read.
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), sbSocksPort.ToString());
                }
            }
            else
            {
                // A missing key is added as a new line at the end, after whatever the file already
                // holds.
                sbTorrc.AppendLine(sbSocksPort.ToString());
            }


            if (!string.IsNullOrWhiteSpace(tbDNSPort.Text))
            {
                // Same rules as the SocksPort box: up to 5 characters, and 0, out-of-range values
                // or text that is not a number fall back to 53.
                int iDNSPort;
                if (int.TryParse(tbDNSPort.Text, out iDNSPort) && iDNSPort > 0 && iDNSPort < 65536)
                {
                    // AnonDNSPort is a ushort, so the checked int is cast. The range test above
                    // keeps the cast from wrapping: 70000 is rejected rather than becoming 4464.
                    RENVOBEX.Properties.Settings.Default.AnonDNSPort = (ushort)iDNSPort;
                }
                else
                {
                    RENVOBEX.Properties.Settings.Default.AnonDNSPort = 53;
                }
            }
            else
            {
                RENVOBEX.Properties.Settings.Default.AnonDNSPort = 53;
            }

            StringBuilder dns = new StringBuilder();
            dns.Append("DNSPort ");
            dns.Append(RENVOBEX.Properties.Settings.Default.AnonDNSPort.ToString());

            //write DNS port to torrc
            iParamLocation = sbTorrc.ToString().IndexOf("DNSPort ");
            // "SocksPort " does not contain "DNSPort ", so this search can only land on a DNSPort
            // line. The same first-match, replace-all rule as for SocksPort applies.
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), dns.ToString());
                }
            }
            else
            {
                sbTorrc.AppendLine(dns.ToString());
            }

            //bridge settings
            if (cbUseBridge.IsChecked == true && !string.IsNullOrWhiteSpace(tbBridgeAddress.Text))
            {
                // This is a substring test, so any text containing "UseBridges 1" counts as
                // present and no second line is added.
                iParamLocation = sbTorrc.ToString().IndexOf("UseBridges 1");
                if (iParamLocation == -1)
                {
                    sbTorrc.AppendLine("UseBridges 1");
                }
                // "UseBridges 1" does not contain "Bridge " because an s follows the word. This
                // search therefore finds a real Bridge line, which may sit before or after the
                // UseBridges line.
                iParamLocation = sbTorrc.ToString().IndexOf("Bridge ");
                if (iParamLocation != -1)
                {
                    int iParamLocation2 = 0;
                    iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                    if (iParamLocation2 > 0)
                    {
                        // The Bridge line is rewritten from "Bridge " up to the CRLF with the
                        // address in the box; a file without one gets a new Bridge line.
                        sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "Bridge " + tbBridgeAddress.Text);
                    }
                }
                else
                {
                    sbTorrc.AppendLine("Bridge " + tbBridgeAddress.Text);
                }
                // The address is stored exactly as typed, untrimmed, and LoadSettings puts it back
                // into the box the next time the window opens.
                RENVOBEX.Properties.Settings.Default.UseBridgeAddress = tbBridgeAddress.Text;
            }
            else
            {
                iParamLocation = sbTorrc.ToString().IndexOf("UseBridges 1");
                if (iParamLocation != -1)
                {
                    // Replace removes only the key text. The CRLF after it stays, so the file
                    // keeps an empty line where UseBridges was.
                    sbTorrc.Replace("UseBridges 1", "");
                }
                iParamLocation = sbTorrc.ToString().IndexOf("Bridge ");
                if (iParamLocation != -1)
                {
                    int iParamLocation2 = 0;
                    iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                    if (iParamLocation2 > 0)
                    {
                        // As with UseBridges, the CRLF stays behind. Only the first Bridge line is
                        // looked up, but Replace clears every line with identical text.
                        sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "");
                    }
                }
                // Clearing the stored address means the next opening shows an empty box, even if
                // an address had been typed before the box was unchecked.
                RENVOBEX.Properties.Settings.Default.UseBridgeAddress = string.Empty;
            }

            // This first write holds the port, DNS and bridge edits. The proxy section below works
            // on the same sbTorrc and writes the full result again.
            Tor.WriteTorrc(sbTorrc.ToString());

            //diplsay language switch
            if (!string.IsNullOrWhiteSpace(cbLanguage.Text))
            {
                // Language files are looked for under "lang" in the current directory, which the
                // main window sets to the program's folder.
                string RootPath = System.Environment.CurrentDirectory;
                // RootPath gains a file name only when the combo text is one of the four display
                // names below. Any other text leaves CurrentLanguage.Path unchanged, so the
                // previous language file is loaded again.
                RootPath += "\\lang\\";

                // The combo shows each language in its own script, while CurrentLanguage.Name and
                // the XML file name use the English name. For example, "Русский" maps to Russian
                // and lang\Russian.xml.
                if(cbLanguage.Text=="English")
                {
                    MainWindow.CurrentLanguage.Name = "English";
                    RootPath += "English.xml";
                    MainWindow.CurrentLanguage.Path = RootPath;
                }

                if (cbLanguage.Text == "Русский")
                {
                    MainWindow.CurrentLanguage.Name = "Russian";
                    RootPath += "Russian.xml";
                    MainWindow.CurrentLanguage.Path = RootPath;
                }

                if (cbLanguage.Text == "Italiano")
                {
                    MainWindow.CurrentLanguage.Name = "Italian";
                    RootPath += "Italian.xml";
                    MainWindow.CurrentLanguage.Path = RootPath;
                }

                if (cbLanguage.Text == "العربية")
                {
                    MainWindow.CurrentLanguage.Name = "Arabic";
                    RootPath += "Arabic.xml";
                    MainWindow.CurrentLanguage.Path = RootPath;
                }

                // The file is reloaded on every Apply, even when the language did not change. If
                // the file is missing or malformed, XmlDocument.Load throws here and the exception
                // leaves the handler.
                MainWindow.CurrentLanguage.XML = new XmlDocument();
                MainWindow.CurrentLanguage.XML.Load(MainWindow.CurrentLanguage.Path);
              
                // Comparing against the stored display name skips retranslating the main window
                // and rewriting the registry when the choice is unchanged. This window's own
                // captions are not retranslated, because it closes at the end of the handler.
                if (RENVOBEX.Properties.Settings.Default.CurrentAppLanguage != cbLanguage.Text)
                {
                    //translate main window
                    ((MainWindow)System.Windows.Application.Current.MainWindow).Translate();

                    //save current language to Settings
                    RENVOBEX.Properties.Settings.Default.CurrentAppLanguage = cbLanguage.Text;
                    //save current language to Registry
                    RegistryKey sURegKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Melvorio\\RENVOBEX", true);

                    // OpenSubKey returns null when the program's key does not exist. In that case
                    // the language is kept only in Settings and no key is created.
                    if (sURegKey != null)
                    {
                        sURegKey.SetValue("Language", RENVOBEX.Properties.Settings.Default.CurrentAppLanguage);
                        sURegKey.Close();
                    }


                }
            }


            //startup setting
            if (cbStartup.IsChecked == true)
            {
                // The Run value name is fixed, so checking the box again overwrites the same entry
                // instead of adding a second one.
                RENVOBEX.Properties.Settings.Default.RunOnStartup = true;
                // The Run entry points to renvobex.exe in the current directory, the program's folder.
                string RootPath = Directory.GetCurrentDirectory();
                RootPath += "\\renvobex.exe";
                RegistryKey rKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // Windows starts each program listed under this Run key when the user logs on,
                // using the full path stored as the value.
                rKey.SetValue("Mask Surf Everythng", RootPath);
                rKey.Close();
            }
            else
            {
                RegistryKey rKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // Passing false to DeleteValue turns a missing value into a no-op instead of an
                // exception. Unchecking therefore works even if the entry was never written.
                rKey.DeleteValue("Mask Surf Everythng", false);
                rKey.Close();
                RENVOBEX.Properties.Settings.Default.RunOnStartup = false;
            }

            //proxy settings
            if (cbEnableProxy.IsChecked == true)
            {
                RENVOBEX.Properties.Settings.Default.EnableProxy = true;
            }
            else
            {
                RENVOBEX.Properties.Settings.Default.EnableProxy = false;
            }
            // The radio buttons map to 0 HTTP, 1 HTTPS, 2 SOCKS4 and 3 SOCKS5, the same numbers
            // LoadSettings switches on. If none is checked, the stored value is kept.
            if (rbtnHTTPprotocol.IsChecked == true)
            {
                RENVOBEX.Properties.Settings.Default.ProxyProtocolRadio = 0;
            }
            if (rbtnHTTPSprotocol.IsChecked == true)
            {
                RENVOBEX.Properties.Settings.Default.ProxyProtocolRadio = 1;
            }
            if (rbtnSOCKS4protocol.IsChecked == true)
            {
                RENVOBEX.Properties.Settings.Default.ProxyProtocolRadio = 2;
            }
            if (rbtnSOCKS5protocol.IsChecked == true)
            {
                RENVOBEX.Properties.Settings.Default.ProxyProtocolRadio = 3;
            }

            // Blank boxes leave the stored host, port, username and password as they were, so
            // nothing here clears those fields. The password is looked at only when a username is
            // present.
            if (!string.IsNullOrWhiteSpace(tbHost.Text))
            {
                RENVOBEX.Properties.Settings.Default.ProxyHost = tbHost.Text;
            }
            if (!string.IsNullOrWhiteSpace(tbPort.Text))
            {
                int iProxyPort;
                // An invalid or out-of-range proxy port keeps the previous ProxyPort instead of
                // falling back to a default.
                if (int.TryParse(tbPort.Text, out iProxyPort) && iProxyPort > 0 && iProxyPort < 65536)
                {
                    RENVOBEX.Properties.Settings.Default.ProxyPort = iProxyPort;
                }
            }
            if (!string.IsNullOrWhiteSpace(tbUsername.Text))
            {
                RENVOBEX.Properties.Settings.Default.ProxyUsername = tbUsername.Text;
                if (!string.IsNullOrWhiteSpace(tbPassword.Password))
                {
                    RENVOBEX.Properties.Settings.Default.ProxyPassword = tbPassword.Password;
                }
            }
            //delete proxy parameters in torrc file
            iParamLocation = sbTorrc.ToString().IndexOf("HTTPProxy"); //there will be no "HTTPProxyPassword" in torrc
            // "HTTPSProxy" does not contain "HTTPProxy", so these two searches never hit each
            // other's lines. "HTTPProxy" is, however, a prefix of "HTTPProxyAuthenticator". Lines
            // written below put the proxy line before its authenticator line, so the first match
            // is the proxy line.
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "");
                }
            }
            iParamLocation = sbTorrc.ToString().IndexOf("HTTPSProxy"); //there will be no "HTTPSProxyPassword" in torrc
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "");
                }
            }
            // Every proxy key is cleared on each Apply, whether or not the proxy is enabled. The
            // block below adds back only the lines for the chosen protocol. Each removal leaves
            // its CRLF behind as an empty line.
            iParamLocation = sbTorrc.ToString().IndexOf("Socks4Proxy");
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "");
                }
            }
            iParamLocation = sbTorrc.ToString().IndexOf("Socks5Proxy");
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "");
                }
            }
            iParamLocation = sbTorrc.ToString().IndexOf("HTTPProxyAuthenticator");
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "");
                }
            }
            iParamLocation = sbTorrc.ToString().IndexOf("HTTPSProxyAuthenticator");
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "");
                }
            }
            // SOCKS5 credentials are kept under two separate keys, so each one is removed on its
            // own.
            iParamLocation = sbTorrc.ToString().IndexOf("Socks5ProxyUsername");
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "");
                }
            }
            iParamLocation = sbTorrc.ToString().IndexOf("Socks5ProxyPassword");
            if (iParamLocation != -1)
            {
                int iParamLocation2 = 0;
                iParamLocation2 = sbTorrc.ToString().IndexOf("\r\n", iParamLocation);
                if (iParamLocation2 > 0)
                {
                    sbTorrc.Replace(sbTorrc.ToString().Substring(iParamLocation, iParamLocation2 - iParamLocation), "");
                }
            }

            // Proxy lines reach torrc only when the proxy is enabled, a host is given and the port
            // box is non-blank. The stored settings above are updated in every case.
            if (cbEnableProxy.IsChecked == true && !string.IsNullOrWhiteSpace(tbHost.Text))
            {
                RENVOBEX.Properties.Settings.Default.ProxyHost = tbHost.Text;

                StringBuilder sbProxyParams = new StringBuilder();
                //proxy type
                if (rbtnHTTPprotocol.IsChecked == true)
                {
                    // Exactly one radio button is expected to be checked, so a single key is
                    // appended before the host.
                    sbProxyParams.Append("HTTPProxy ");
                }
                if (rbtnHTTPSprotocol.IsChecked == true)
                {
                    sbProxyParams.Append("HTTPSProxy ");
                }
                if (rbtnSOCKS4protocol.IsChecked == true)
                {
                    sbProxyParams.Append("Socks4Proxy ");
                }
                if (rbtnSOCKS5protocol.IsChecked == true)
                {
                    sbProxyParams.Append("Socks5Proxy ");
                }

                //host and port
                sbProxyParams.Append(tbHost.Text);
                if (!string.IsNullOrWhiteSpace(tbPort.Text))
                {
                    // When the port is not valid, the line is still appended below, holding the
                    // host with no port and ending in a single CRLF.
                    int iProxyPort;
                    if (int.TryParse(tbPort.Text, out iProxyPort) && iProxyPort > 0 && iProxyPort < 65536)
                    {
                        RENVOBEX.Properties.Settings.Default.ProxyPort = iProxyPort;
                        // AppendLine ends the proxy line with a CRLF, and the AppendLine into sbTorrc
                        // adds another. The result is "HTTPProxy host:8080" followed by a blank
                        // line.
                        sbProxyParams.Append(":");
                        sbProxyParams.AppendLine(iProxyPort.ToString());
                    }
                    //save proxy parameters to Tor config
                    sbTorrc.AppendLine(sbProxyParams.ToString());



                    //proxy username and password
                    if (!string.IsNullOrWhiteSpace(tbUsername.Text))
                    {
                        // Clear lets the builder be reused for the authentication lines, now that
                        // the proxy line has been copied into sbTorrc.
                        sbProxyParams.Clear();
                        RENVOBEX.Properties.Settings.Default.ProxyUsername = tbUsername.Text;
                        // For HTTP and HTTPS, the key and "user:" are only staged here. The line
                        // reaches sbTorrc in the password block below, giving
                        // "HTTPProxyAuthenticator user:pass". Without a password, nothing is
                        // written for these two protocols.
                        if (rbtnHTTPprotocol.IsChecked == true)
                        {
                            sbProxyParams.Append("HTTPProxyAuthenticator ");
                            sbProxyParams.Append(tbUsername.Text);
                            sbProxyParams.Append(":");
                        }
                        if (rbtnHTTPSprotocol.IsChecked == true)
                        {
                            sbProxyParams.Append("HTTPSProxyAuthenticator ");
                            sbProxyParams.Append(tbUsername.Text);
                            sbProxyParams.Append(":");
                        }
                        if (rbtnSOCKS5protocol.IsChecked == true)
                        {
                            // SOCKS5 writes the username as its own line at once and then clears
                            // the builder. The password block therefore starts empty and writes a
                            // separate Socks5ProxyPassword line.
                            sbProxyParams.Append("Socks5ProxyUsername ");
                            sbProxyParams.AppendLine(tbUsername.Text);
                            //save proxy parameters to Tor config
                            sbTorrc.AppendLine(sbProxyParams.ToString());

                            sbProxyParams.Clear();
                        }
                        // The password is considered only after a username was given, so an
                        // authenticator line always has both parts.
                        if (!string.IsNullOrWhiteSpace(tbPassword.Password))
                        {
                            RENVOBEX.Properties.Settings.Default.ProxyPassword = tbPassword.Password;
                            if (rbtnHTTPprotocol.IsChecked == true || rbtnHTTPSprotocol.IsChecked == true)
                            {
                                sbProxyParams.AppendLine(tbPassword.Password);
                            }
                            if (rbtnSOCKS5protocol.IsChecked == true)
                            {
                                sbProxyParams.Append("Socks5ProxyPassword ");
                                sbProxyParams.AppendLine(tbPassword.Password);
                            }
                            //save proxy parameters to Tor config
                            sbTorrc.AppendLine(sbProxyParams.ToString());
                        }
                    }
                }
            }

            //save proxy parameters to torrc file
            Tor.WriteTorrc(sbTorrc.ToString());

            //save programs list option
            if (rbtnSaveProgramsList.IsChecked == true)
            {
                // btnResetSettings_Click reads the radio button itself rather than this setting to
                // decide whether the program list survives a reset.
                RENVOBEX.Properties.Settings.Default.bSaveProgramsList = true;
            }
            else
            {
                RENVOBEX.Properties.Settings.Default.bSaveProgramsList = false;
            }

            //enable logging
            if (cbEnableLog.IsChecked == true)
            {
                // App.IsLogging is only ever set to true here. Unchecking changes the stored
                // setting but leaves the running flag as it is.
                App.IsLogging = true;
                RENVOBEX.Properties.Settings.Default.bLogging = true;
            }
            else
            {
                RENVOBEX.Properties.Settings.Default.bLogging = false;
            }


            RENVOBEX.Properties.Settings.Default.AutoChangeIP = (bool)cbAutoChangeIP.IsChecked;

            // Minutes below 5, text that is not a number, or values above 65535 keep the previous
            // period. Example: "15" gives an interval of 15 × 60000 = 900000 ms below.
            ushort time;
            if (ushort.TryParse(tbMinutes.Text, out time) && time >= 5)
            {
                RENVOBEX.Properties.Settings.Default.AutoChangeIPPeriod = time;
            }


            // MainWindow.AutoChangeIPTimer is shared with the main window, whose AutoChangeIP
            // method is the Elapsed handler. This block only enables, disables, creates or retimes
            // it.
            if (MainWindow.AutoChangeIPTimer != null)
            {

                if (cbAutoChangeIP.IsChecked == false)
                {
                    if (MainWindow.AutoChangeIPTimer != null)
                    {
                        // Disabling keeps the timer object. A later Apply with the box checked
                        // then takes the Enabled == false path and builds a new timer.
                        MainWindow.AutoChangeIPTimer.Enabled = false;
                    }
                }
                else
                {
                    if (MainWindow.AutoChangeIPTimer.Enabled == false)
                    {
                        int iInterval = RENVOBEX.Properties.Settings.Default.AutoChangeIPPeriod * 60000;
                        // A new System.Timers.Timer replaces the disabled one, with its Elapsed
                        // handler bound to the main window instance. With AutoReset true it fires
                        // once every period on a thread-pool thread, not on the UI thread.
                        MainWindow.AutoChangeIPTimer = new System.Timers.Timer(iInterval);
                        MainWindow.AutoChangeIPTimer.Elapsed += new ElapsedEventHandler(((MainWindow)System.Windows.Application.Current.MainWindow).AutoChangeIP);
                        MainWindow.AutoChangeIPTimer.AutoReset = true;
                        MainWindow.AutoChangeIPTimer.Enabled = true;
                    }
                    else
                    {
                        // Stop then Start restarts the countdown with the new interval. Any Apply
                        // with the box checked, even with an unchanged period, therefore pushes
                        // the next change a full period away.
                        MainWindow.AutoChangeIPTimer.Stop();
                        int iInterval = RENVOBEX.Properties.Settings.Default.AutoChangeIPPeriod * 60000;
                        MainWindow.AutoChangeIPTimer.Interval = iInterval;
                        MainWindow.AutoChangeIPTimer.Start();
                    }
                }

            }
            else
            {
                //create autochangeip timer only if-
                //user has explicitly enabled it
                if (cbAutoChangeIP.IsChecked == true)
                {
                    // The first timer is created on the first Apply that has the box checked,
                    // using the period saved just above.
                    if (MainWindow.AutoChangeIPTimer == null || MainWindow.AutoChangeIPTimer.Enabled == false)
                    {
                        int iInterval = RENVOBEX.Properties.Settings.Default.AutoChangeIPPeriod * 60000;
                        MainWindow.AutoChangeIPTimer = new System.Timers.Timer(iInterval);
                        MainWindow.AutoChangeIPTimer.Elapsed += new ElapsedEventHandler(((MainWindow)System.Windows.Application.Current.MainWindow).AutoChangeIP);
                        MainWindow.AutoChangeIPTimer.AutoReset = true;
                        MainWindow.AutoChangeIPTimer.Enabled = true;
                    }
                    else
                    {
                        MainWindow.AutoChangeIPTimer.Stop();
                        int iInterval = RENVOBEX.Properties.Settings.Default.AutoChangeIPPeriod * 60000;
                        MainWindow.AutoChangeIPTimer.Interval = iInterval;
                        MainWindow.AutoChangeIPTimer.Start();
                    }
                }

            }


            //save all settings to the file
            RENVOBEX.Properties.Settings.Default.Save();



            // Close is reached only after Save, so an exception anywhere earlier leaves the window
            // open.
            this.Close();

		}



        private void DigitOnlyTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are compared by their enum names. D0 to D9 are the top-row digits, NumPad0 to
            // NumPad9 the keypad, and Back and Delete allow editing. Marking any other key Handled
            // keeps it from reaching the box. Modifiers are not checked, so Shift with a digit key
            // still passes, which is why Apply re-parses the text.
            if (e.Key.ToString() == "D0" || e.Key.ToString() == "D1" || e.Key.ToString() == "D2" ||
                e.Key.ToString() == "D3" || e.Key.ToString() == "D4" || e.Key.ToString() == "D5" ||
                e.Key.ToString() == "D6" || e.Key.ToString() == "D7" || e.Key.ToString() == "D8" ||
                e.Key.ToString() == "D9" ||
                e.Key.ToString() == "Back" || e.Key.ToString() == "Delete" ||
                e.Key.ToString() == "NumPad0" || e.Key.ToString() == "NumPad1" || e.Key.ToString() == "NumPad2" ||
                e.Key.ToString() == "NumPad3" || e.Key.ToString() == "NumPad4" || e.Key.ToString() == "NumPad5" ||
                e.Key.ToString() == "NumPad6" || e.Key.ToString() == "NumPad7" || e.Key.ToString() == "NumPad8" ||
                e.Key.ToString() == "NumPad9")
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void cbUseBridge_Checked(object sender, RoutedEventArgs e)
        {
            // The address text is kept while the box is disabled, but Apply ignores it unless the
            // checkbox is checked.
            tbBridgeAddress.IsEnabled = true;
        }

        private void cbUseBridge_Unchecked(object sender, RoutedEventArgs e)
        {
            tbBridgeAddress.IsEnabled = false;
        }

        private void cbEnableProxy_Checked(object sender, RoutedEventArgs e)
        {
            // Every proxy control is enabled at once here; the SOCKS4 handlers below then control
            // only the credential boxes.
            rbtnHTTPprotocol.IsEnabled = true;
            rbtnHTTPSprotocol.IsEnabled = true;
            rbtnSOCKS4protocol.IsEnabled = true;
            rbtnSOCKS5protocol.IsEnabled = true;
            tbHost.IsEnabled = true;
            tbPort.IsEnabled = true;
            tbUsername.IsEnabled = true;
            tbPassword.IsEnabled = true;
        }

        private void cbEnableProxy_Unchecked(object sender, RoutedEventArgs e)
        {
            rbtnHTTPprotocol.IsEnabled = false;
            rbtnHTTPSprotocol.IsEnabled = false;
            rbtnSOCKS4protocol.IsEnabled = false;
            rbtnSOCKS5protocol.IsEnabled = false;
            tbHost.IsEnabled = false;
            tbPort.IsEnabled = false;
            tbUsername.IsEnabled = false;
            tbPassword.IsEnabled = false;
        }

        private void rbtnSOCKS4protocol_Checked(object sender, RoutedEventArgs e)
        {
            // The Apply handler writes no credential keys for SOCKS4, so the boxes are disabled
            // while it is selected. Their text is kept, and Apply still saves it to Settings when
            // non-blank.
            tbUsername.IsEnabled = false;
            tbPassword.IsEnabled = false;
        }

        private void rbtnSOCKS4protocol_Unchecked(object sender, RoutedEventArgs e)
        {
            // This runs when another protocol button takes the check from SOCKS4, and gives the
            // credential boxes back.
            tbUsername.IsEnabled = true;
            tbPassword.IsEnabled = true;
        }


        private void LoadSettings()
        {
            // The port boxes always show a number here, either a saved port or the fallback that
            // Apply stored.
            tbCommPort.Text = RENVOBEX.Properties.Settings.Default.TorCommPort.ToString();
            //anon DNS settings
            tbDNSPort.Text = RENVOBEX.Properties.Settings.Default.AnonDNSPort.ToString();


            //tor bridge settings
            if (RENVOBEX.Properties.Settings.Default.UseBridge)
            {
                // When UseBridge is false nothing is set, so the checkbox and the address box keep
                // their initial state.
                cbUseBridge.IsChecked = true;
                tbBridgeAddress.IsEnabled = true;
                tbBridgeAddress.Text = RENVOBEX.Properties.Settings.Default.UseBridgeAddress;
            }

            //proxy settings
            if (RENVOBEX.Properties.Settings.Default.EnableProxy)
            {
                // The enabled flags are set next to IsChecked because assigning IsChecked raises
                // Checked or Unchecked only when the value changes. This way the controls match
                // the stored flag in either case.
                cbEnableProxy.IsChecked = true;
                rbtnHTTPprotocol.IsEnabled = true;
                rbtnHTTPSprotocol.IsEnabled = true;
                rbtnSOCKS4protocol.IsEnabled = true;
                rbtnSOCKS5protocol.IsEnabled = true;
                tbHost.IsEnabled = true;
                tbPort.IsEnabled = true;
                tbUsername.IsEnabled = true;
                tbPassword.IsEnabled = true;
            }
            else
            {
                cbEnableProxy.IsChecked = false;
                rbtnHTTPprotocol.IsEnabled = false;
                rbtnHTTPSprotocol.IsEnabled = false;
                rbtnSOCKS4protocol.IsEnabled = false;
                rbtnSOCKS5protocol.IsEnabled = false;
                tbHost.IsEnabled = false;
                tbPort.IsEnabled = false;
                tbUsername.IsEnabled = false;
                tbPassword.IsEnabled = false;
            }

            // This switch maps the stored number back to a radio button, the reverse of the
            // mapping in the Apply handler. Any value outside 0 to 3 falls back to HTTP.
            switch (RENVOBEX.Properties.Settings.Default.ProxyProtocolRadio)
            {
                case 0:
                    rbtnHTTPprotocol.IsChecked = true;
                    rbtnHTTPSprotocol.IsChecked = false;
                    rbtnSOCKS4protocol.IsChecked = false;
                    rbtnSOCKS5protocol.IsChecked = false;
                    break;

                case 1:
                    rbtnHTTPprotocol.IsChecked = false;
                    rbtnHTTPSprotocol.IsChecked = true;
                    rbtnSOCKS4protocol.IsChecked = false;
                    rbtnSOCKS5protocol.IsChecked = false;
                    break;

                case 2:
                    rbtnHTTPprotocol.IsChecked = false;
                    rbtnHTTPSprotocol.IsChecked = false;
                    rbtnSOCKS4protocol.IsChecked = true;
                    rbtnSOCKS5protocol.IsChecked = false;
                    break;

                case 3:
                    rbtnHTTPprotocol.IsChecked = false;
                    rbtnHTTPSprotocol.IsChecked = false;
                    rbtnSOCKS4protocol.IsChecked = false;
                    rbtnSOCKS5protocol.IsChecked = true;
                    break;

                default:
                    rbtnHTTPprotocol.IsChecked = true;
                    rbtnHTTPSprotocol.IsChecked = false;
                    rbtnSOCKS4protocol.IsChecked = false;
                    rbtnSOCKS5protocol.IsChecked = false;
                    break;
            }

            //check if host is set
            tbHost.Text = RENVOBEX.Properties.Settings.Default.ProxyHost;
     
            //check if port is 0
            if (RENVOBEX.Properties.Settings.Default.ProxyPort == 0)
            {
                // A ProxyPort of 0 is treated as unset and shown as an empty box. Apply then
                // leaves the stored port alone, because blank ports are skipped.
                tbPort.Text = string.Empty;
            }
            else
            {
                tbPort.Text = RENVOBEX.Properties.Settings.Default.ProxyPort.ToString();
            }

            tbUsername.Text = RENVOBEX.Properties.Settings.Default.ProxyUsername;
            tbPassword.Password = RENVOBEX.Properties.Settings.Default.ProxyPassword;
            
            //language settings
            cbLanguage.Text = RENVOBEX.Properties.Settings.Default.CurrentAppLanguage;

            //startup settings
            if (RENVOBEX.Properties.Settings.Default.RunOnStartup)
            {
                // Only true is applied here. The Run entry in the registry itself is not read
                // back.
                cbStartup.IsChecked = true;
            }


            //save programs list options
            if (RENVOBEX.Properties.Settings.Default.bSaveProgramsList)
            {
                // Both buttons are set together so that exactly one is checked, since
                // btnResetSettings_Click reads them directly.
                rbtnSaveProgramsList.IsChecked = true;
                rbtnDeleteProgramsList.IsChecked = false;
            }
            else
            {
                rbtnSaveProgramsList.IsChecked = false;
                rbtnDeleteProgramsList.IsChecked = true;
            }

            //set logging
            if (RENVOBEX.Properties.Settings.Default.bLogging)
            {
                cbEnableLog.IsChecked = true;
                // Opening the window while logging is stored as on also switches the running flag
                // on.
                App.IsLogging = true;
            }

            cbAutoChangeIP.IsChecked = RENVOBEX.Properties.Settings.Default.AutoChangeIP;
            tbMinutes.Text = RENVOBEX.Properties.Settings.Default.AutoChangeIPPeriod.ToString();

            // tbMinutes follows the checkbox here just as in the Checked and Unchecked handlers,
            // so the period can be edited only while auto change is on.
            if (cbAutoChangeIP.IsChecked == true)
            {
                tbMinutes.IsEnabled = true;
            }
            else
            {
                tbMinutes.IsEnabled = false;
            }
        }



        /*
        * STRINGS TRANSLATION
        */
        public string GetTranslation(string StringName, string SectionName)
        {
            try
            {
                // Each child of the root is treated as a section matched by its name attribute,
                // and its children as strings matched the same way. Example:
                // GetTranslation("Apply", "Common") returns the value attribute of the node named
                // Apply inside the section named Common. The first match wins; a later section
                // with the same name is searched only if an earlier one lacks the string.
                XmlNodeList xmlNodes2 = MainWindow.CurrentLanguage.XML.DocumentElement.ChildNodes;//section
                foreach (XmlNode ConfNode in xmlNodes2)
                {
                    // A child without a name attribute, or a non-element node such as a comment
                    // whose Attributes is null, throws here. The catch turns that into a message
                    // box and an empty result, which ends the search.
                    if (ConfNode.Attributes["name"].Value == SectionName)
                    {
                        XmlNodeList fileNodes = ConfNode.ChildNodes;
                        //option
                        foreach (XmlNode chNode in fileNodes)
                        {
                            if (StringName == chNode.Attributes["name"].Value)
                            {
                                return chNode.Attributes["value"].Value;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failed lookup shows its own box, so an unloaded language can raise one box
                // per caption during Translate.
                System.Windows.MessageBox.Show("Error: " + ex.Message);
            }

            // An empty string is returned both when the string is not found and after an error,
            // leaving the caption blank.
            return "";
        }

        private void Translate()
        {
            //Tabs
            tiTor.Header = GetTranslation("Tor page title", "Tor page");
            tiProxy.Header = GetTranslation("Proxy page title", "Proxy page");
            tiLanguage.Header = GetTranslation("Language page title", "Language page");
            tiStartup.Header = GetTranslation("Startup page title", "Startup page");
            tiTroubleshooting.Header = GetTranslation("Troubleshooting page title", "Troubleshooting page");
            // One builder is reused for the composed captions and cleared before each one.
            StringBuilder sbTranslate = new StringBuilder();

            //Tor page
            TorOptionsDesc.Content = GetTranslation("Changes will take effect after restarting", "Tor page");

            gbCommPort.Header = GetTranslation("Communication port", "Tor page");
            CommLabel1.Content = GetTranslation("Port for communication between Mask Surf and Tor", "Tor page");
            // The default-port captions join the translated word with a fixed port number, e.g.
            // "Default 9050". These numbers match the fallbacks used by the Apply handler.
            sbTranslate.Append(GetTranslation("Default", "Common"));
            sbTranslate.Append(" ");
            sbTranslate.Append("9050");
            CommLabel2.Content = sbTranslate.ToString();

            cbUseBridge.Content = GetTranslation("Use bridge", "Tor page");
            gbBridgeAddress.Header = GetTranslation("Bridge address", "Tor page");
            BridgeAddressDesc.Content = GetTranslation("Bridge address description", "Tor page");

            gbAnonymousDNS.Header = GetTranslation("Anonymous DNS", "Tor page");
            DNSLabel1.Content = GetTranslation("DNS port", "Tor page");
            sbTranslate.Clear();
            sbTranslate.Append(GetTranslation("Default", "Common"));
            sbTranslate.Append(" ");
            sbTranslate.Append("53");
            DNSLabel2.Content = sbTranslate.ToString();


            //Proxy page
            ProxyDesc.Content = GetTranslation("Set this if you already use some proxy", "Proxy page");
            cbEnableProxy.Content = GetTranslation("Enable proxy", "Proxy page");
            Host.Content = GetTranslation("Host", "Proxy page");
            Port.Content = GetTranslation("Port", "Proxy page");
            sbTranslate.Clear();
            // No space is added before the parenthesis, giving for example "Authentication(if
            // required)".
            sbTranslate.Append(GetTranslation("Authentication", "Proxy page"));
            sbTranslate.Append("(");
            sbTranslate.Append(GetTranslation("if required", "Proxy page"));
            sbTranslate.Append(")");
            Authentication.Content = sbTranslate.ToString();

            Username.Content = GetTranslation("Username", "Proxy page");
            Password.Content = GetTranslation("Password", "Proxy page");

            //Language page
            gbLanguage.Header = GetTranslation("Current language", "Language page");

            //Startup page
            cbStartup.Content = GetTranslation("Startup option", "Startup page");

            //False IP page
            tiFalseIP.Header = GetTranslation("False IP page title", "False IP page");
            cbAutoChangeIP.Content = GetTranslation("Change IP", "False IP page");
            tbLabel.Text = GetTranslation("Label", "False IP page");

            //Troubleshooting page
            tiTroubleshooting.Header = GetTranslation("Troubleshooting page title", "Troubleshooting page");
            gbCheckDirectAccess.Header = GetTranslation("Check direct Internet access", "Troubleshooting page");
            gbCheckAnonymousAccess.Header = GetTranslation("Check anonymous Internet access", "Troubleshooting page");
            gbResetSettings.Header = GetTranslation("Reset program settings", "Troubleshooting page");
            rbtnSaveProgramsList.Content = GetTranslation("Save the list of programs", "Troubleshooting page");
            rbtnDeleteProgramsList.Content = GetTranslation("Delete the list of programs", "Troubleshooting page");
            btnCheckDirectAccess.Content = GetTranslation("Check", "Common");
            btnCheckAnonAccess.Content = GetTranslation("Check", "Common");
            btnResetSettings.Content = GetTranslation("Reset", "Common");
            cbEnableLog.Content = GetTranslation("Enable log", "Troubleshooting page");

            btnOptionsApply.Content = GetTranslation("Apply", "Common");
        }


        //sets the state of the check
        private void SetCheckStatus(CheckStatus Status, System.Windows.Controls.Image img)
        {
            // Each status loads its icon from an embedded .ico resource and converts it with
            // IconUtilities.ToImageSource. The icon and stream are disposed once the image source
            // is assigned.
            switch (Status)
            {
                case CheckStatus.OK:
                    Assembly _assembly = Assembly.GetExecutingAssembly();
                    Stream StreamIcon = _assembly.GetManifestResourceStream("RENVOBEX.Resources.AnonymityStatusOK.ico");
                    Icon ico = new Icon(StreamIcon);
                    img.Source = IconUtilities.ToImageSource(ico);
                    ico.Dispose();
                    StreamIcon.Dispose();
                    break;

                case CheckStatus.Wait:
                    _assembly = Assembly.GetExecutingAssembly();
                    StreamIcon = _assembly.GetManifestResourceStream("RENVOBEX.Resources.AnonymityStatusWait.ico");
                    ico = new Icon(StreamIcon);
                    img.Source = IconUtilities.ToImageSource(ico);
                    ico.Dispose();
                    StreamIcon.Dispose();
                    break;

                case CheckStatus.Broken:
                    _assembly = Assembly.GetExecutingAssembly();
                    StreamIcon = _assembly.GetManifestResourceStream("RENVOBEX.Resources.AnonymityStatusError.ico");
                    ico = new Icon(StreamIcon);
                    img.Source = IconUtilities.ToImageSource(ico);
                    ico.Dispose();
                    StreamIcon.Dispose();
                    break;
            }
        }


        private void btnCheckDirectAccess_Click(object sender, RoutedEventArgs e)
        {
            // The bar animates toward 100 over 20 seconds and repeats forever, serving only as a
            // busy indicator until Page_Check_Success or Page_Check_Failed removes the animation.
            Duration duration = new Duration(TimeSpan.FromSeconds(20));

            System.Windows.Media.Animation.DoubleAnimation doubleanimation = new System.Windows.Media.Animation.DoubleAnimation(100.0, duration);
            doubleanimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;

            pbCheckDirectAccess.BeginAnimation(System.Windows.Controls.ProgressBar.ValueProperty, doubleanimation);

            SetCheckStatus(CheckStatus.Wait, imgDirectAccessStatus);


            // The downloads run on their own thread so the UI stays responsive. Clicking again
            // starts another check, and whichever thread finishes last sets the final icon.
            Thread thCheckDirect = new Thread(new ThreadStart(CheckDirectAccessAsync));
            thCheckDirect.Name = "CheckDirectAccessAsync thread";
            thCheckDirect.Start();
        }


        private void CheckDirectAccessAsync()
        {
            // The five pages are tried one after another. Each page is fetched only when the
            // previous one loaded but lacked its keyword. Any WebException, such as a timeout or a
            // name lookup failure, ends the chain at once and reports failure without trying the
            // remaining pages.
            WebClient webClient = new WebClient();

            string URL = string.Empty;

            try
            {
                URL = @"http://www.melvorio.com";
                string body = webClient.DownloadString(URL);

                if (body.IndexOf(DIRECTACCESSCHECK_SUCCESS1) != -1)
                {
                    // Dispatcher.Invoke runs the result handler on the UI thread and blocks this
                    // worker until it returns, because only the thread that owns the controls may
                    // change them.
                    Dispatcher.Invoke(new Action(Page_Check_Success)); 
                }
                else
                {
                    URL = @"http://www.google.com";
                    body = webClient.DownloadString(URL);

                    if (body.IndexOf(DIRECTACCESSCHECK_SUCCESS2) != -1)
                    {
                        Dispatcher.Invoke(new Action(Page_Check_Success));
                    }
                    else
                    {
                        URL = @"http://www.yahoo.com";
                        body = webClient.DownloadString(URL);

                        if (body.IndexOf(DIRECTACCESSCHECK_SUCCESS3) != -1)
                        {
                            Dispatcher.Invoke(new Action(Page_Check_Success));
                        }
                        else
                        {
                            URL = @"http://www.wikipedia.org";
                            body = webClient.DownloadString(URL);

                            if (body.IndexOf(DIRECTACCESSCHECK_SUCCESS4) != -1)
                            {
                                Dispatcher.Invoke(new Action(Page_Check_Success));
                            }
                            else
                            {
                                URL = @"http://www.paltalk.com";
                                body = webClient.DownloadString(URL);

                                if (body.IndexOf(DIRECTACCESSCHECK_SUCCESS5) != -1)
                                {
                                    Dispatcher.Invoke(new Action(Page_Check_Success));
                                }
                                else
                                {
                                    // Reaching this point means all five pages loaded but none
                                    // contained its keyword.
                                    Dispatcher.Invoke(new Action(Page_Check_Failed));
                                }

                            }

                        }

                    }
                }
            }
            catch (WebException)
            {
                Dispatcher.Invoke(new Action(Page_Check_Failed));
            }

        }

        private void btnCheckAnonAccess_Click(object sender, RoutedEventArgs e)
        {
            Duration duration = new Duration(TimeSpan.FromSeconds(20));

            System.Windows.Media.Animation.DoubleAnimation doubleanimation = new System.Windows.Media.Animation.DoubleAnimation(100.0, duration);
            doubleanimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;

            // Same looping busy animation as the direct check, on the anonymous-access bar.
            pbCheckAnonAccess.BeginAnimation(System.Windows.Controls.ProgressBar.ValueProperty, doubleanimation);

            SetCheckStatus(CheckStatus.Wait, imgAnonAccessStatus);


            // The control-connection exchange runs off the UI thread, and its result comes back
            // through Anon_Access_Success or Anon_Access_Failed.
            Thread thCheckAnon = new Thread(new ThreadStart(CheckAnonAccessAsync));
            thCheckAnon.Name = "CheckAnonAccessAsync thread";
            thCheckAnon.Start();
        }


        private void CheckAnonAccessAsync()
        {
            // A fresh IPv4 TCP socket is used for this check alone. ReceiveTimeout makes a
            // blocking Receive on it give up after 3000 ms.
            Socket torSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            torSocket.ReceiveTimeout = 3000;
            Tor.SetNewConnection(torSocket);

            // GETINFO ns/all asks Tor's control port for the network status of every router it
            // knows. A data reply starts with "250+ns/all=", so finding that marker anywhere in
            // the reply counts as success.
            string Reply = Tor.GetBigData("GETINFO ns/all\r\n", 1000, torSocket);

            if (Reply.IndexOf("250+ns/all=") == -1) //no reply with the list of routers
            {
                Dispatcher.Invoke(new Action(Anon_Access_Failed));
            }
            else
            {
                Dispatcher.Invoke(new Action(Anon_Access_Success));
            }

            // The socket is closed after the dispatcher call returns, since Invoke blocks until
            // the UI update has run.
            torSocket.Close();
        }


        private void btnResetSettings_Click(object sender, RoutedEventArgs e)
        {
            // Settings.Reset restores every setting to its default, including the program and
            // country lists. The three collections are therefore copied into new StringCollections
            // first and added back afterwards.
            if (rbtnSaveProgramsList.IsChecked == true)
            {
                StringCollection ProgrNames = new StringCollection();
                StringCollection ProgrPaths = new StringCollection();
                StringCollection CountriesSelected = new StringCollection();

                foreach (string item in RENVOBEX.Properties.Settings.Default.ProgramsNames)
                {
                    ProgrNames.Add(item);
                }

                foreach (string item in RENVOBEX.Properties.Settings.Default.ProgramsPaths)
                {
                    ProgrPaths.Add(item);
                }

                foreach (string item in RENVOBEX.Properties.Settings.Default.SelectedCountriesList)
                {
                    CountriesSelected.Add(item);
                }

                // Reset also reverts CurrentAppLanguage, RunOnStartup and the other settings. The
                // registry values written by Apply are not touched here.
                RENVOBEX.Properties.Settings.Default.Reset();

                //put back what user had in his list before reset
                foreach (string item in ProgrNames)
                {
                    RENVOBEX.Properties.Settings.Default.ProgramsNames.Add(item);
                }


                foreach (string item in ProgrPaths)
                {
                    RENVOBEX.Properties.Settings.Default.ProgramsPaths.Add(item);
                }
                // ProgramsInList is set to the restored name count, so three names and three paths
                // give 3.
                RENVOBEX.Properties.Settings.Default.ProgramsInList = ProgrNames.Count;


                foreach (string item in CountriesSelected)
                {
                    RENVOBEX.Properties.Settings.Default.SelectedCountriesList.Add(item);
                }
            }
            else
            {
                RENVOBEX.Properties.Settings.Default.Reset();
            }


            // The controls of this window are not reloaded after the reset, so pressing Apply
            // afterwards writes the values still shown back into the settings.
            RENVOBEX.Properties.Settings.Default.Save();


            //recreate torrc file
            // This overwrites torrc entirely, dropping any bridge or proxy lines. The SocksPort
            // 9050 and DNSPort 53 lines match the reset settings. Every line ends in CRLF, which
            // the key lookups in btnOptionsApply_Click rely on.
            Tor.WriteTorrc(Tor.DefaultTorrc);
        }

        private void cbAutoChangeIP_Checked(object sender, RoutedEventArgs e)
        {
            // Only the enabled state changes; the minutes text is kept for the next Apply.
            tbMinutes.IsEnabled = true;
        }

        private void cbAutoChangeIP_Unchecked(object sender, RoutedEventArgs e)
        {
            tbMinutes.IsEnabled = false;
        }

        private void Page_Check_Success()
        {
            // Value is set to 100 while the animation still holds the property. Removing the
            // animation with null then reveals that base value, so the bar ends full rather than
            // wherever the loop was.
            pbCheckDirectAccess.Value = 100;

            pbCheckDirectAccess.BeginAnimation(System.Windows.Controls.ProgressBar.ValueProperty, null);
            SetCheckStatus(CheckStatus.OK, imgDirectAccessStatus);
        }

        private void Page_Check_Failed()
        {
            // Failure fills the bar the same way, so only the icon shows the outcome.
            pbCheckDirectAccess.Value = 100;

            pbCheckDirectAccess.BeginAnimation(System.Windows.Controls.ProgressBar.ValueProperty, null);
            SetCheckStatus(CheckStatus.Broken, imgDirectAccessStatus);
        }

        private void Anon_Access_Failed()
        {
            // Same pattern as the direct check: the bar is left full and the icon shows failure.
            pbCheckAnonAccess.Value = 100;

            pbCheckAnonAccess.BeginAnimation(System.Windows.Controls.ProgressBar.ValueProperty, null);
            SetCheckStatus(CheckStatus.Broken, imgAnonAccessStatus);
        }

        private void Anon_Access_Success()
        {
            // The bar is left full and the OK icon replaces the wait icon.
            pbCheckAnonAccess.Value = 100;

            pbCheckAnonAccess.BeginAnimation(System.Windows.Controls.ProgressBar.ValueProperty, null);
            SetCheckStatus(CheckStatus.OK, imgAnonAccessStatus);
        }


	}
}
