/*
 * Runs the main window of a Windows desktop app that starts a bundled Tor process, sends the
 * traffic of chosen programs to it through the NFAPI packet-filter driver, and edits Tor's torrc
 * file to pick exit countries, skip slow relays, or act as a relay or bridge. The constructor
 * first checks the protector module and the single-instance rules, then loads the language XML,
 * binds the grids, starts Tor on a worker thread and sets up the driver to redirect to Tor's local
 * SOCKS port. Tor's output lines arrive on a reader thread and drive the waiting state, the IP
 * check and recovery edits to torrc. Handlers read torrc with Tor.ReadTorrc, change it as text,
 * write it back with Tor.WriteTorrc and usually ask Tor to reload. Timers and worker threads touch
 * controls only through Dispatcher.Invoke, and Window_Closing ends Tor and frees the driver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Input;
using System.Xml;
using System.Reflection;
using System.IO.Packaging;
using System.Timers;
using System.Runtime.InteropServices;
using nfapinet;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace RENVOBEX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
     
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created already owned by this process under a fixed name. When another copy created it
        /// first, this copy is not granted ownership, and the zero-timeout WaitOne in the
        /// constructor then fails. Because the field is static, the mutex lives as long as the
        /// process, so the name stays taken while this copy runs.
        /// </summary>
        static Mutex RunMutex = new Mutex(true, "Mask Surf Everything");
        /// <summary>
        /// Points at the tor.exe that LaunchTor started. It is assigned in that method's finally
        /// block, so it is set even if hooking up the output handlers throws.
        /// </summary>
        public static Process TorProcess = new Process();
        /// <summary>
        /// Upper limit, in bytes, of the buffer CopyStream uses; files shorter than this get a
        /// buffer of exactly their own length.
        /// </summary>
        const long BUFFER_SIZE = 4096;
        /// <summary>
        /// True from SetWaitingState until RemoveWaitingState. While it is set, both Tor output
        /// handlers also copy each line into tbWaitingState. It is written on the UI thread and
        /// read on Tor's reader threads.
        /// </summary>
        public bool IsWaitingState
        {
            get { return bStartInitialization; }
            set { bStartInitialization = value; }
        }
        /// <summary>
        /// Country codes in braces joined by commas, such as "{us},{de}", built by
        /// GetCountriesListThread from the exit relays it finds. It stays null until that thread
        /// has found at least one country, and exclude mode in btnApplyCountriesList_Click reads
        /// it.
        /// </summary>
        string AllCountriesCodes;
        bool bStartInitialization;
        /// <summary>
        /// Set when the constructor shuts a copy down before it starts Tor and the driver, so
        /// Window_Closing leaves Tor and the driver of the running copy alone.
        /// </summary>
        bool bShutDownAtStart;
        /// <summary>
        /// Language picked at start-up: its Name, the path of its XML file and the loaded
        /// XmlDocument that GetTranslation searches. It is static so the static GetTranslation, and
        /// other windows, can reach it.
        /// </summary>
        public static Language CurrentLanguage;
        /// <summary>
        /// Shared by TorOutputDataReceived and TorErrorDataReceived for the line being handled.
        /// Each handler clears it before filling it, then reads it back when appending to the log
        /// boxes.
        /// </summary>
        StringBuilder strTorLogEntry = new StringBuilder();

        /// <summary>
        /// Read by ShowNetworkMapData on each NetworkDataTimer tick. A tick updates the network tab
        /// only while this is true, and clears it when finished.
        /// </summary>
        public static bool bNetworkMapUpdated = false;

        /// <summary>
        /// Started by the speed button or the network-info button with a 2-second period to call
        /// ShowNetworkMapData. System.Timers ticks run on thread-pool threads, which is why
        /// ShowNetworkMapData goes through Dispatcher.Invoke for every control it touches.
        /// </summary>
        public static System.Timers.Timer NetworkDataTimer;
        public static System.Timers.Timer NetworkMapDebugTimer;
        /// <summary>
        /// Created in the constructor only when the AutoChangeIP setting is on and the driver
        /// started. Each tick starts a new ChangeIPThread.
        /// </summary>
        public static System.Timers.Timer AutoChangeIPTimer;

        /// <summary>
        /// Picks which embedded icon SetAnonymityStatus puts into imgTorStatus.
        /// </summary>
        enum AnonymityStatus { OK, Wait, Broken };
        /// <summary>
        /// Bound to lcPrograms. Its entries follow the order of the settings lists, apart from
        /// entries LoadSettings skips because their path is empty or no icon came back.
        /// </summary>
        ProgramItems ProgramsCollection = new ProgramItems();
        /// <summary>
        /// Passed to nf_init, so it receives the driver's callbacks. It also holds the proxy type
        /// and the redirect address, and TorrifyProcess marks a process id for Tor.
        /// </summary>
        EventHandler EventHandler = new EventHandler();
        /// <summary>
        /// Ids already passed to TorrifyProcess. ProcessScanner checks it so each id is marked
        /// once, and removes the ids it added once their program has ended.
        /// </summary>
        List<int> AnonymizedProcess = new List<int>();

        /// <summary>
        /// CurrentRouter and CircuitsList are plain lists bound as ItemsSource. They raise no change
        /// events, so every change has to be followed by Items.Refresh on the grid.
        /// </summary>
        List<RouterDetailsEntry> CurrentRouter = new List<RouterDetailsEntry>();
        /// <summary>
        /// Filled by btnGetCircuitsInfo_Click and GetCircuitsInfoAsync with built circuits whose
        /// third hop is a known exit, one entry per circuit id.
        /// </summary>
        List<Circuit> CircuitsList = new List<Circuit>();
        /// <summary>
        /// The circuit being put together on the network tab. The three btnAdd...Node handlers fill
        /// its entry, middle and exit, and btnSetNewCircut_Click sends them to Tor.
        /// </summary>
        Circuit NewCircuit = new Circuit("");

        /// <summary>
        /// Columns of dgCountriesList created in code rather than XAML. The constructor binds them
        /// to Country.Name and Country.Number and gives them translated headers.
        /// </summary>
        DataGridTextColumn CountryColumn = new DataGridTextColumn();
        DataGridTextColumn IPsColumn = new DataGridTextColumn();

        /// <summary>
        /// The order matters. The protector, language, mutex and process checks all run before this
        /// copy starts Tor or the driver. Any early exit sets bShutDownAtStart and returns. The
        /// grids are bound before Tor starts. LaunchTor runs on its own thread, and the update
        /// check waits until the dispatcher is idle.
        /// </summary>
        public MainWindow()
        {
            // Must come first, because every later step that sets a control relies on the controls
            // declared in the XAML.
            InitializeComponent();
            // From here on, an exception thrown on the UI thread is logged and shown instead of
            // ending the process.
            Application.Current.DispatcherUnhandledException += App_DispatcherUnhandledException;
            // lang\, Tor\tor.exe and the Run-key value are found from the program's own folder,
            // whatever folder the program was started from.
            Environment.CurrentDirectory = AppContext.BaseDirectory;

            // The title gets the version here; CheckTrueIP later rebuilds it and adds the detected
            // IP.
            Title = "Mask Surf Everything" + " " + App.AppVersion;

            // If the protector module fails to start, the window shuts down before any language
            // file is read, which is why this message is plain text and not a translation.
            if (!IntelliProtectorService.IntelliProtector.Init())
            {
                MessageBox.Show("Cannot load protector module");
                bShutDownAtStart = true;
                // Shutdown only queues the end of the application. The return is what stops the
                // rest of the constructor from running.
                Application.Current.Shutdown();
                return;
            }

            //Load and setup xml language file
            String CurLangPath = System.Environment.CurrentDirectory;
            CurLangPath += "\\lang\\";
            // The stored language is a display name. Each of the four maps to a file in the lang
            // folder under the program's folder; "Italiano", for example, gives
            // "lang\Italian.xml". An empty setting means English.
            if (Properties.Settings.Default.CurrentAppLanguage == "English")
            {
                CurrentLanguage.Name = "English";
                CurLangPath += "English.xml";
                CurrentLanguage.Path = CurLangPath;
            }
            if (Properties.Settings.Default.CurrentAppLanguage == "Русский")
            {
                CurrentLanguage.Name = "Russian";
                CurLangPath += "Russian.xml";
                CurrentLanguage.Path = CurLangPath;
            }
            if (Properties.Settings.Default.CurrentAppLanguage == "العربية")
            {
                CurrentLanguage.Name = "Arabic";
                CurLangPath += "Arabic.xml";
                CurrentLanguage.Path = CurLangPath;
            }
            if (Properties.Settings.Default.CurrentAppLanguage == "Italiano")
            {
                CurrentLanguage.Name = "Italian";
                CurLangPath += "Italian.xml";
                CurrentLanguage.Path = CurLangPath;
            }
            if (String.IsNullOrWhiteSpace(Properties.Settings.Default.CurrentAppLanguage))
            {
                CurrentLanguage.Name = "English";
                CurLangPath += "English.xml";
                CurrentLanguage.Path = CurLangPath;
            }
            // GetTranslation reads this document on every call, so it has to be loaded before the
            // first translated message box below.
            CurrentLanguage.XML = new XmlDocument();
            CurrentLanguage.XML.Load(CurLangPath);


            // Records the language and version under the program's key in the current user's hive.
            // An existing key keeps the values it already has, and only absent ones are written.
            RegistryKey IS_key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Melvorio\RENVOBEX", true);
            if (IS_key != null)
            {
                // GetValue returns the "none" default when the value is absent, and that default
                // is what marks it for writing.
                string Language = (string)IS_key.GetValue("Language", "none");
                if (Language == "none")
                {
                    IS_key.SetValue("Language", Properties.Settings.Default.CurrentAppLanguage);
                }
                string Version = (string)IS_key.GetValue("Version", "none");
                if (Version == "none")
                {
                    IS_key.SetValue("Version", App.AppVersion);
                }
            }
            else
            {
                // A missing key is created and then opened again with write access, because both
                // values are written into it right away.
                Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Melvorio\RENVOBEX");
                IS_key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Melvorio\RENVOBEX", true);
                IS_key.SetValue("Language", Properties.Settings.Default.CurrentAppLanguage);
                IS_key.SetValue("Version", App.AppVersion);
            }

            // Another copy is running: this one shuts down before it can touch that copy's Tor.
            if (!RunMutex.WaitOne(TimeSpan.Zero, true))
            {
                MessageBox.Show(GetTranslation("Already running", "Messages"));
                bShutDownAtStart = true;
                Application.Current.Shutdown();
                return;
            }
            //check if another copy or any uncompatible software is running
            List<String> incompatibleProcesses = new List<String>();
            // A running process with exactly this name also stops start-up, even when the mutex
            // was free. The first match shows a message and shuts down, so the loop never reaches
            // a second match.
            incompatibleProcesses.Add("masksurf");
            IEnumerable<Process> runningMask = Process.GetProcesses().Where(p => incompatibleProcesses.Contains(p.ProcessName));
            foreach (Process s in runningMask)
            {
                MessageBox.Show(GetTranslation("Other Mask Surf already running", "Messages"));
                bShutDownAtStart = true;
                Application.Current.Shutdown();
                return;
            }

            // Creates the per-user folder under the roaming application-data folder. That folder
            // later holds torrc, the log files, the settings dump and the downloaded version
            // files.
            StringBuilder LogPath = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            LogPath.Append(@"\Mask Surf Everything");
            if (!Directory.Exists(LogPath.ToString()))
            {
                Directory.CreateDirectory(LogPath.ToString());
            }
            App.IsLogging = Properties.Settings.Default.bLogging;
            // lcPrograms shows ProgramsCollection from the start, and RemoveWaitingState binds the
            // same collection again later.
            lcPrograms.ItemsSource = ProgramsCollection;

            // The countries grid shows Tor.ExitCountriesList, which GetCountriesListThread refills
            // on the UI thread.
            dgCountriesList.ItemsSource = Tor.ExitCountriesList;
            CountryColumn.Binding = new Binding("Name");
            CountryColumn.Header = GetTranslation("Country", "Country selection tab");
            CountryColumn.Width = 200;
            IPsColumn.Binding = new Binding("Number");
            IPsColumn.Header = GetTranslation("Number of IP’s", "Country selection tab");
            IPsColumn.Width = 40;
            dgCountriesList.Columns.Add(CountryColumn);
            dgCountriesList.Columns.Add(IPsColumn);

            // The relay grid starts on the full Tor.NetworkMap. The filter buttons switch its
            // ItemsSource between this list and Tor.NetworkMapFiltered.
            dgNetworkMap.ItemsSource = Tor.NetworkMap;
            // The country column shows the code stored on each relay, and no header is set for it
            // here.
            NetworkListCountry.Binding = new Binding("CountryCode");
            NetworkListRelayName.Header = GetTranslation("Relay name", "Network tab");
            NetworkListRelayName.Binding = new Binding("Name");
            NetworkListBandwidth.Header = GetTranslation("Bandwidth", "Contribution tab");
            NetworkListBandwidth.Binding = new Binding("DisplayBandwidth");
            NetworkListBandwidthFree.Header = GetTranslation("Free", "Network tab");
            NetworkListBandwidthFree.Binding = new Binding("DisplayBandwidthFree");
            NetworkListIsExit.Header = GetTranslation("Exit", "Menu");
            NetworkListIsExit.Binding = new Binding("IsExit");

            // CurrentRouter holds the name and value rows of the selected relay, rebuilt by
            // dgNetworkMap_SelectedCellsChanged.
            dgRelayDetails.ItemsSource = CurrentRouter;
            RouterDetailsName.Header = GetTranslation("Property", "Network tab");
            RouterDetailsName.Binding = new Binding("Name");
            RouterDetailsValue.Header = GetTranslation("Value", "Network tab");
            RouterDetailsValue.Binding = new Binding("Value");

            // The circuit columns show the hop names, the exit's country and the smallest non-zero
            // hop bandwidth found while parsing.
            dgCircuitsInfo.ItemsSource = CircuitsList;
            EntryRouterName.Header = GetTranslation("Entry", "Network tab");
            EntryRouterName.Binding = new Binding("EntryName");
            MiddleRouterName.Header = GetTranslation("Middle", "Network tab");
            MiddleRouterName.Binding = new Binding("MiddleName");
            ExitRouterName.Header = GetTranslation("Exit", "Menu");
            ExitRouterName.Binding = new Binding("ExitName");
            ExitRouterCountry.Header = GetTranslation("Country", "Country selection tab");
            ExitRouterCountry.Binding = new Binding("ExitCountry");
            BandwidthMin.Header = GetTranslation("Bandwidth min", "Network tab");
            BandwidthMin.Binding = new Binding("BandwidthMin");

            // On the first run, known program paths are searched and added. DetectPrograms also
            // clears bIsFirstRun and saves, so the next start skips the search even if the driver
            // fails to start this time.
            if (Properties.Settings.Default.bIsFirstRun)
            {
                DetectPrograms();
            }
            // The buttons that need a running Tor stay disabled until TorOutputDataReceived sees
            // Tor report that bootstrapping is complete.
            SetWaitingState();
            // Tor is launched off the UI thread. LaunchTor ends older tor processes and starts the
            // bundled one with the per-user torrc.
            new Thread(LaunchTor) { Name = "Launch Tor thread" }.Start();
            // Runs once the window is up; a failed download ends in App_DispatcherUnhandledException.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, CheckUpdates);

            //nfapinet
            //Init
            if (NFAPI.nf_init("renvobex", this.EventHandler) == NF_STATUS.NF_STATUS_SUCCESS)
            {
                // Connections the driver intercepts are handed to Tor as a SOCKS proxy.
                this.EventHandler.m_proxyType = global::RENVOBEX.EventHandler.PROXY_TYPE.PT_SOCKS;
                //省略了对bindIP以及tcp port的有效性检查
                string strRedirectTo = "127.0.0.1:";
                if (Properties.Settings.Default.TorCommPort > 0)
                {
                    strRedirectTo += Properties.Settings.Default.TorCommPort.ToString();
                }
                else
                {
                    strRedirectTo += "9050";
                }
                // The redirect target is stored as the serialized byte form of a socket address,
                // parsed from the "host:port" text.
                this.EventHandler.redirectTo = NFUtil.stringToAddress(strRedirectTo).Serialize();
                // DNS datagrams reach udpSend, which sends them to Tor's DNSPort, only under these rules.
                this.EventHandler.TorrifyDNS();


                // Only on this branch, where the driver started. The period is in minutes, so 15
                // gives a 900000 ms timer that repeats until the app ends.
                if (Properties.Settings.Default.AutoChangeIP)
                {
                    int TimerMs = Properties.Settings.Default.AutoChangeIPPeriod * 60000;
                    AutoChangeIPTimer = new System.Timers.Timer(TimerMs);
                    AutoChangeIPTimer.Elapsed += new System.Timers.ElapsedEventHandler(AutoChangeIP);
                    AutoChangeIPTimer.AutoReset = true;
                    AutoChangeIPTimer.Enabled = true;
                }

                // Saved settings and translated captions are applied only here, after the driver
                // has been set up.
                LoadSettings();
                Translate();

                // Usually already false here, because DetectPrograms clears it on the first run.
                // This assignment alone is saved by Window_Closing, not at once.
                if (Properties.Settings.Default.bIsFirstRun)
                {
                    Properties.Settings.Default.bIsFirstRun = false;
                }
            }
        }

        /// <summary>
        /// Logs the exception, then shows its message, source and stack trace in three separate
        /// boxes. Marking it handled keeps the dispatcher running, so the window stays open after
        /// an error in any UI-thread handler.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            App.WriteToLog("Unhandled exception", e.Exception.Message + "\r\n" + e.Exception.Source + "\r\n" + e.Exception.StackTrace);
            MessageBox.Show("Message: " + e.Exception.Message);
            MessageBox.Show(e.Exception.Source);
            MessageBox.Show(e.Exception.StackTrace);
            e.Handled = true;
        }

        /// <summary>
        /// Fills the controls from saved settings. Programs are rebuilt from the parallel
        /// ProgramsNames and ProgramsPaths lists, reading ProgramsInList entries, so both lists
        /// must hold at least that many items. The country, speed, contribution and filter controls
        /// follow, and each has its own default for a blank or unknown value.
        /// </summary>
        private void LoadSettings()
        {
            //List all anonymized programs
            SHFILEINFO fileinfo = new SHFILEINFO();
            // Clearing first means a second call does not duplicate the entries.
            ProgramsCollection.Clear();
            for (int i = 0; i < Properties.Settings.Default.ProgramsInList; i++)
            {
                string name = Properties.Settings.Default.ProgramsNames[i];
                string path = Properties.Settings.Default.ProgramsPaths[i];
                // Skips an empty path and the two-quote placeholder. Below, a file whose icon
                // handle comes back as 0 is skipped too, so ProgramsCollection can be shorter than
                // the settings lists.
                if (!String.IsNullOrEmpty(path) && path != "\"\"")
                {
                    // Fills fileinfo for the file at path, including the icon handle checked next.
                    // The same fileinfo is reused on every pass of the loop.
                    Win32.SHGetFileInfo(path, 0, ref fileinfo, (uint)Marshal.SizeOf(fileinfo), 0x000000100);
                    System.Drawing.Icon IconX = null;
                    // The handle is compared through its text, so "0" means no icon came back and
                    // the program is left out.
                    if (fileinfo.hIcon.ToString() != "0")
                    {
                        IconX = System.Drawing.Icon.FromHandle(fileinfo.hIcon);
                        ProgramsCollection.Add(new Program(name, path, IconX));
                    }
                }
            }
            //Load country list settings
            if (Properties.Settings.Default.CountriesListRadioExclude)
            {
                rbtnListModeInclude.IsChecked = false;
                rbtnListModeExclude.IsChecked = true;
            }
            else
            {
                rbtnListModeInclude.IsChecked = true;
                rbtnListModeExclude.IsChecked = false;
            }
            // Blank entries of the saved list are not shown, so the list box can hold fewer names
            // than SelectedCountriesList.
            for (int i = 0; i < Properties.Settings.Default.SelectedCountriesList.Count; i++)
            {
                if (!String.IsNullOrWhiteSpace(Properties.Settings.Default.SelectedCountriesList[i]))
                {
                    lbSelectedCountries.Items.Add(Properties.Settings.Default.SelectedCountriesList[i]);
                }
            }
            //Load speed settings
            if (String.IsNullOrWhiteSpace(Properties.Settings.Default.CurrentSpeedValue))
            {
                cbSpeedSettings.Text = "0.2";
            }
            else
            {
                // Only the three offered values are copied into the combo box. Anything else
                // leaves its text as it was, and the blank check below turns an empty box into
                // 0.2.
                if (Properties.Settings.Default.CurrentSpeedValue == "0.2")
                {
                    cbSpeedSettings.Text = "0.2";
                }
                if (Properties.Settings.Default.CurrentSpeedValue == "0.5")
                {
                    cbSpeedSettings.Text = "0.5";
                }
                if (Properties.Settings.Default.CurrentSpeedValue == "1")
                {
                    cbSpeedSettings.Text = "1";
                }
                if (string.IsNullOrWhiteSpace(cbSpeedSettings.Text))
                {
                    cbSpeedSettings.Text = "0.2";
                }
            }
	    
            // Free-bandwidth filtering is one radio button and average bandwidth the other; only
            // the chosen one is checked here.
            if(Properties.Settings.Default.SpeedFilterByFreeBandwidth)
            {
                rbtnFreeBandwidthSpeed.IsChecked = true;
            }
            else
            {
                rbtnAverageBandwidthSpeed.IsChecked = true;
            }
            
            // Shows the status text saved by the last speed-filter run, which is empty after it
            // was cancelled.
            tbSpeedSettingsStatus.Text = Properties.Settings.Default.SpeedSettingsStatus;
            //Load contribution settings
            switch (Properties.Settings.Default.TorModeRadio)
            {
                // Mode 0 is client only, 1 relay and 2 bridge, the same numbering
                // ApplyContributionSettings stores. Any other value shows client only.
                case 0: //Client Only
                    {
                        rbtnClientOnly.IsChecked = true;
                        rbtnRelay.IsChecked = false;
                        rbtnBridge.IsChecked = false;
                        break;
                    }
                case 1: //Relay
                    {
                        rbtnClientOnly.IsChecked = false;
                        rbtnRelay.IsChecked = true;
                        rbtnBridge.IsChecked = false;
                        break;
                    }
                case 2: //Bridge
                    {
                        rbtnClientOnly.IsChecked = false;
                        rbtnRelay.IsChecked = false;
                        rbtnBridge.IsChecked = true;
                        break;
                    }
                default:
                    {
                        rbtnClientOnly.IsChecked = true;
                        rbtnRelay.IsChecked = false;
                        rbtnBridge.IsChecked = false;
                        break;
                    }
            }
            tbNickname.Text = Properties.Settings.Default.RelayNickname;
            tbEmail.Text = Properties.Settings.Default.RelayContactEmail;
            // A saved port of 0 means unset and shows as an empty box. ApplyContributionSettings
            // leaves an empty box unstored, and turns 0 into 443 for ORPort or 9030 for DirPort in
            // torrc.
            if (Properties.Settings.Default.RelayPort == 0)
            {
                tbRelayPort.Text = string.Empty;
            }
            else
            {
                tbRelayPort.Text = Properties.Settings.Default.RelayPort.ToString();
            }
            if (Properties.Settings.Default.RelayDirectoryPort == 0)
            {
                tbDirectoryPort.Text = string.Empty;
            }
            else
            {
                tbDirectoryPort.Text = Properties.Settings.Default.RelayDirectoryPort.ToString();
            }
            cbBandwidth.Text = Properties.Settings.Default.RelayBandwidth.ToString();
            if (Properties.Settings.Default.RelayIsExit)
            {
                cbExitRelay.IsChecked = true;
            }
            else
            {
                cbExitRelay.IsChecked = false;
            }
            tbBridgeAddress.Text = Properties.Settings.Default.RelayBridgeAddress;
            if (Properties.Settings.Default.RelayBridgeAddressDistribute)
            {
                cbBridgeDistribute.IsChecked = true;
            }
            else
            {
                cbBridgeDistribute.IsChecked = false;
            }

            // Filter bounds are shown as saved. An empty lower bound becomes 0, and an empty or
            // zero upper bound becomes 1000000, so a fresh install starts with a wide range.
            cbBandwidthFrom.Text = Properties.Settings.Default.NetworkFiltersBandwidthFrom.ToString();
            cbBandwidthTo.Text = Properties.Settings.Default.NetworkFiltersBandwidthTo.ToString();

            if (string.IsNullOrWhiteSpace(cbBandwidthFrom.Text))
            {
                cbBandwidthFrom.Text = "0";
            }

            if (string.IsNullOrWhiteSpace(cbBandwidthTo.Text) || cbBandwidthTo.Text == "0")
            {
                cbBandwidthTo.Text = "1000000";
            }

            // The country filter box gets a single item here. ShowNetworkMapData refills it with
            // every relay country once the network map arrives.
            if(string.IsNullOrWhiteSpace(Properties.Settings.Default.NetworkFiltersCountry))
            {
                cbRelaysCountry.Items.Add(GetTranslation("All", "Common"));
                cbRelaysCountry.Text = GetTranslation("All", "Common");
            }
            else
            {
                // A saved country is added as the only item and selected, before any map is
                // loaded.
                cbRelaysCountry.Items.Add(Properties.Settings.Default.NetworkFiltersCountry);
                cbRelaysCountry.Text = Properties.Settings.Default.NetworkFiltersCountry;
            }
        }

        /// <summary>
        /// Looks for a fixed set of browser and mail-client executables and adds each one that
        /// exists. On 64-bit systems the 32-bit Program Files folder is searched, apart from one
        /// path checked under the plain Program Files folder in both branches. One browser is
        /// looked for under the local application-data folder on both kinds of system.
        /// </summary>
        private void DetectPrograms()
        {
            string strProgramfiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            StringBuilder path;
            if (Environment.Is64BitOperatingSystem)
            {
                string strProgramfilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                path = new StringBuilder(strProgramfilesX86);
                path.Append(@"\Internet Explorer\iexplore.exe");
                if (File.Exists(path.ToString()))
                {
                    // The two-argument AddProgram keeps the given display name. The one-argument
                    // calls below name the entry from the file's version information instead.
                    AddProgram(path.ToString(), "Internet Explorer");
                }
                // path is reused: each check clears it and builds the next full path from a base
                // folder.
                path.Clear();
                path.Append(strProgramfilesX86);
                path.Append(@"\Mozilla Firefox\firefox.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Firefox");
                }
                path.Clear();
                path.Append(strProgramfilesX86);
                path.Append(@"\Opera\opera.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Opera");
                }
                path.Clear();
                path.Append(strProgramfilesX86);
                path.Append(@"\Safari\Safari.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Safari");
                }
                path.Clear();
                path.Append(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                path.Append(@"\Google\Chrome\Application\chrome.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Chrome");
                }
                path.Clear();
                path.Append(strProgramfilesX86);
                path.Append(@"\Mozilla Thunderbird\thunderbird.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Thunderbird");
                }
                path.Clear();
                path.Append(strProgramfilesX86);
                path.Append(@"\Microsoft Office\OFFICE11\OUTLOOK.EXE");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString());
                }
                path.Clear();
                path.Append(strProgramfilesX86);
                path.Append(@"\Microsoft Office\Office12\OUTLOOK.EXE");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString());
                }
                path.Clear();
                path.Append(strProgramfilesX86);
                path.Append(@"\Microsoft Office\Office14\OUTLOOK.EXE");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString());
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\Microsoft Office\Office15\OUTLOOK.EXE");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString());
                }
                path.Clear();
                path.Append(strProgramfilesX86);
                path.Append(@"\The Bat!\thebat.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "The Bat");
                }
            }
            else
            {
                // 32-bit systems have a single Program Files folder, so every path but the one
                // under local application data is built from it.
                path = new StringBuilder(strProgramfiles);
                path.Append(@"\Internet Explorer\iexplore.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Internet Explorer");
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\Mozilla Firefox\firefox.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Firefox");
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\Opera\opera.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Opera");
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\Safari\Safari.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Safari");
                }
                path.Clear();
                path.Append(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                path.Append(@"\Google\Chrome\Application\chrome.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Chrome");
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\Mozilla Thunderbird\thunderbird.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "Thunderbird");
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\Microsoft Office\OFFICE11\OUTLOOK.EXE");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString());
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\Microsoft Office\Office12\OUTLOOK.EXE");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString());
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\Microsoft Office\Office14\OUTLOOK.EXE");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString());
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\Microsoft Office\Office15\OUTLOOK.EXE");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString());
                }
                path.Clear();
                path.Append(strProgramfiles);
                path.Append(@"\The Bat!\thebat.exe");
                if (File.Exists(path.ToString()))
                {
                    AddProgram(path.ToString(), "The Bat");
                }
            }
            // Clears the first-run flag and saves, which also stores the names and paths
            // AddProgram appended to the settings lists.
            Properties.Settings.Default.bIsFirstRun = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Sets the tab headers, labels, buttons, tooltips and menu captions from the current
        /// language through GetTranslation. Several keys are shared: "Add" from "Common", for
        /// example, is used on four buttons, so one change in the XML shows up in every place that
        /// uses it. A key that can't be found gives an empty caption.
        /// </summary>
        public void Translate()
        {
            //Применение перевода на вкладышах "защита", "список стран", "ограничение скорости", "вклад", "релеи", "лог tor"
            tiAnonymity.Header = GetTranslation("Anonymity tab title", "Anonymity tab");
            Launch_text.Content = GetTranslation("Launch text", "Anonymity tab");
            gbAnonymity.Header = GetTranslation("Anonymity", "Anonymity tab");
            // Each call makes new ToolTip objects, so calling Translate again replaces the old
            // ones.
            ToolTip tipTestIP = new ToolTip();
            tipTestIP.Content = GetTranslation("IP test", "Anonymity tab");
            btnTestIP.ToolTip = tipTestIP;
            ToolTip tipChangeIP = new ToolTip();
            tipChangeIP.Content = GetTranslation("Change false IP", "Anonymity tab");
            btnChangeIP.ToolTip = tipChangeIP;
            ToolTip tipAddProgram = new ToolTip();
            tipAddProgram.Content = GetTranslation("Add program", "Anonymity tab");
            btnAddProgram.ToolTip = tipAddProgram;
            ToolTip tipRemoveProgram = new ToolTip();
            tipRemoveProgram.Content = GetTranslation("Remove program", "Anonymity tab");
            btnRemoveProgram.ToolTip = tipRemoveProgram;

            tiCountries.Header = GetTranslation("Country selection tab title", "Country selection tab");
            btnGetCountriesList.Content = GetTranslation("Obtain the list of countries", "Country selection tab");
            btnAddCountry.Content = GetTranslation("Add", "Common");
            btnRemoveCountry.Content = GetTranslation("Remove", "Common");
            btnApplyCountriesList.Content = GetTranslation("Apply countries list", "Country selection tab");
            btnCancelCountriesList.Content = GetTranslation("Cancel countries selection", "Country selection tab");
            rbtnListModeInclude.Content = GetTranslation("Use this countries", "Country selection tab");
            rbtnListModeExclude.Content = GetTranslation("Exclude this countries", "Country selection tab");
            SelectedCountries.Content = GetTranslation("Exclude this countries", "Country selection tab");
            gbProgress.Header = GetTranslation("Operation progress", "Country selection tab");
            SelectedCountries.Content = GetTranslation("Selected countries", "Country selection tab");
            tbCountriesTotal.Text = GetTranslation("Countries total", "Country selection tab");
            tbExitsTotal.Text = GetTranslation("Exit relays total", "Network tab");
            // Joins two translations as "first(second)", with nothing added between them.
            string tmpstr = GetTranslation("The slow relays not being used", "Country selection tab");
            tmpstr += "(";
            tmpstr += GetTranslation("if the speed settings are set", "Country selection tab");
            tmpstr += ")";
            SpeedNote.Content = tmpstr;

            tiSpeed.Header = GetTranslation("Speed tab title", "Speed tab");
            tbSpeedDescription.Text = GetTranslation("Label1", "Speed tab");
            gbSpeedSettings.Header = GetTranslation("Speed settings", "Speed tab");
            SpeedSettingsDesc.Content = GetTranslation("Label2", "Speed tab");
            MbitSec.Content = GetTranslation("Mbsec", "Speed tab");
            btnSelectSpeedSettings.Content = GetTranslation("Select speed settings", "Speed tab");
            btnCancelSpeedSettings.Content = GetTranslation("Cancel selecting speed settings", "Speed tab");
            rbtnAverageBandwidthSpeed.Content = GetTranslation("Average bandwidth", "Speed tab");
            rbtnFreeBandwidthSpeed.Content = GetTranslation("Free bandwidth", "Speed tab");

            tiContribution.Header = GetTranslation("Contribution tab title", "Contribution tab");
            gbTorMode.Header = GetTranslation("Tor mode", "Contribution tab");
            rbtnClientOnly.Content = GetTranslation("Client only", "Contribution tab");
            rbtnRelay.Content = GetTranslation("Relay", "Contribution tab");
            rbtnBridge.Content = GetTranslation("Bridge", "Contribution tab");
            Nickname.Content = GetTranslation("Nickname", "Contribution tab");
            btnRandomNickname.Content = GetTranslation("Random", "Common");
            NicknameDesc.Content = GetTranslation("Latin only", "Contribution tab");
            tmpstr = GetTranslation("Contact email", "Contribution tab");
            tmpstr += "(";
            tmpstr += GetTranslation("optional", "Common");
            tmpstr += ")";
            Email.Content = tmpstr;
            tbRelayDirectoryPortsDesc.Text = GetTranslation("Ports text", "Contribution tab");
            RelayPort.Content = GetTranslation("Relay port", "Contribution tab");
            DirectoryPort.Content = GetTranslation("Directory port", "Contribution tab");
            Bandwidth.Content = GetTranslation("Bandwidth", "Contribution tab");
            MBitSec.Content = GetTranslation("Mbsec", "Speed tab");
            tbBandwithDesc.Text = GetTranslation("Bandwidth text", "Contribution tab");
            cbExitRelay.Content = GetTranslation("Exit relay", "Contribution tab");
            AbuseDesc.Text = GetTranslation("Traffic text", "Contribution tab");
            BridgeAddress.Content = GetTranslation("Bridge address", "Contribution tab");
            btnCopyBridgeAddress.Content = GetTranslation("Copy", "Common");
            cbBridgeDistribute.Content = GetTranslation("Distribute bridge address", "Contribution tab");
            btnApply.Content = GetTranslation("Apply", "Common");

            tiTorLog.Header = GetTranslation("Tor log tab title", "Tor log tab");
            LogDescription.Content = GetTranslation("Label", "Tor log tab");
            btnSaveToFile.Content = GetTranslation("Save to a file", "Tor log tab");
            btnClearLog.Content = GetTranslation("Clear log", "Tor log tab");

            tiNetwork.Header = GetTranslation("Network tab title", "Network tab");
            subtiView.Header = GetTranslation("View", "Network tab");
            subtiFilters.Header = GetTranslation("Filters", "Network tab");
            subtiCircuits.Header = GetTranslation("Circuits", "Network tab");

            TotalNetworkRouters.Content = GetTranslation("Relays total", "Network tab");
            TotalNetworkExits.Content = GetTranslation("Exit relays total", "Network tab");
            TotalNetworkBandwidth.Content = GetTranslation("Average bandwidth total", "Network tab");
            TotalNetworkBandwidthFree.Content = GetTranslation("Free bandwdth total", "Network tab");
            TotalNetworkOverload.Content = GetTranslation("Relays overload total", "Network tab");
            TotalNetworkLoad.Content = GetTranslation("Network load total", "Network tab");

            gbNetworkInfo.Header = GetTranslation("Network details", "Network tab");
            btnGetNetworkInfo.Content = GetTranslation("Get details", "Network tab");
            gbRelayDetails.Header = GetTranslation("Relay details", "Network tab");

            gbFilters.Header = GetTranslation("Filters", "Network tab");

            // Joins the "Bandwidth" and "from" translations, which come from two different
            // sections, with a single space.
            tmpstr = GetTranslation("Bandwidth", "Contribution tab");
            tmpstr += " ";
            tmpstr += GetTranslation("from", "Network tab");
            NetworkFiltersLabel1.Content = tmpstr;
            NetworkFiltersLabel2.Content = GetTranslation("to", "Network tab");
            NetworkFiltersLabel3.Content = GetTranslation("KB/s", "Network tab");
            NetworkFiltersLabel4.Content = GetTranslation("Country", "Country selection tab");
            btnNetworkInfoFltersApply.Content = GetTranslation("Apply", "Common");
            btnNetworkInfoFltersClear.Content = GetTranslation("Clear", "Common");

            gbCircuitsInfo.Header = GetTranslation("Current circuits", "Network tab");
            btnGetCircuitsInfo.Content = GetTranslation("Get circuits", "Network tab");

            gbNewCircut.Header = GetTranslation("New circuit", "Network tab");
            EntryLabel.Content = GetTranslation("Entry", "Network tab");
            MiddleLabel.Content = GetTranslation("Middle", "Network tab");
            ExitLabel.Content = GetTranslation("Exit", "Menu");
            CountryLabel.Content = GetTranslation("Country", "Country selection tab");
            btnAddEntryNode.Content = GetTranslation("Add", "Common");
            btnAddMiddleNode.Content = GetTranslation("Add", "Common");
            btnAddExitNode.Content = GetTranslation("Add", "Common");
            btnSetNewCircut.Content = GetTranslation("Set", "Common");


            //Напралвение перевода меню
            miFile.Header = GetTranslation("File", "Menu");
            miExit.Header = GetTranslation("Exit", "Menu");
            miTools.Header = GetTranslation("Tools", "Menu");
            miOptions.Header = GetTranslation("Options", "Menu");
            miToTray.Header = GetTranslation("Minimize to tray", "Menu");
            miHelp.Header = GetTranslation("Help", "Menu");
            miSupport.Header = GetTranslation("Support", "Menu");
            miRegister.Header = GetTranslation("Register", "Menu");
            miSaveSettings.Header = GetTranslation("Save settings", "Menu");
            // Appends the program's own name after the translated "About".
            string miAboutHeader = GetTranslation("About", "Menu");
            miAboutHeader += " Mask Surf Everything";
            miAbout.Header = miAboutHeader;
        }

        /// <summary>
        /// Asks for a zip path and puts diagnostics into it: the app's log.txt if it exists, a
        /// settings dump that is written and then deleted, and the current Tor log text. Each file
        /// is added through a separate open and close of the package.
        /// </summary>
        private void SaveSettings(object sender, RoutedEventArgs e)
        {
            //Сохраняет собранные логи и настройки с компьютера пользователя в zip-архив
            string log_user_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), filename;
            // All three files are read from, or written to, the per-user folder the constructor
            // creates.
            log_user_path += "\\Mask Surf Everything\\";

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".zip"; // Default file extension
            dlg.Filter = " |*.zip"; // Filter files by extension
            // The default name joins a fixed prefix, the Windows user name and ".zip", with any
            // colon turned into a dot.
            string defaultFilename = "RENVOBEX_settings_";
            defaultFilename += Environment.UserName;
            defaultFilename += ".zip";
            defaultFilename = defaultFilename.Replace(':', '.');
            dlg.FileName = defaultFilename;
            // ShowDialog returns null or false when cancelled, so only an explicit true goes on.
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                filename = dlg.FileName;

                // A missing log.txt is simply left out of the zip.
                if (File.Exists(log_user_path + "log.txt"))
                {
                    AddFileToZip(filename, log_user_path + "log.txt");
                }

                // Writes settings.txt, which is zipped and deleted right away so it does not stay
                // in the folder.
                ExtractAppSettings();
                if (File.Exists(log_user_path + "settings.txt"))
                {
                    AddFileToZip(filename, log_user_path + "settings.txt");
                    File.Delete(log_user_path + "settings.txt");
                }

                // The log box text is appended to Tor_log.txt, because the second argument is
                // true, and that file is then zipped and deleted.
                using (StreamWriter writer = new StreamWriter(log_user_path + "Tor_log.txt", true))
                {
                    // Reads the log box through Application.Current.MainWindow, which is this
                    // window.
                    writer.Write(((MainWindow)Application.Current.MainWindow).tbTorLog.Text);
                }

                if (File.Exists(log_user_path + "Tor_log.txt"))
                {
                    AddFileToZip(filename, log_user_path + "Tor_log.txt");
                    File.Delete(log_user_path + "Tor_log.txt");
                }
            }
        }

        /// <summary>
        /// Writes the saved settings as "Name: value" lines into settings.txt. Every string-list
        /// item is followed by ", ", so a list of a and b is written as "a, b, ". The proxy
        /// password is written as eight asterisks when set and as an empty value when not.
        /// </summary>
        private static void ExtractAppSettings()
        {
            string strLogUserPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strLogUserPath += "\\Mask Surf Everything\\settings.txt";
            StringBuilder strSettings = new StringBuilder();
            strSettings.Append("ProgramsInList: ");
            strSettings.AppendLine(Properties.Settings.Default.ProgramsInList.ToString());
            strSettings.Append("ProgramsNames: ");
            foreach (string item in Properties.Settings.Default.ProgramsNames)
            {
                strSettings.Append(item);
                strSettings.Append(", ");
            }
            strSettings.AppendLine("");
            strSettings.Append("ProgramsPaths: ");
            foreach (string item in Properties.Settings.Default.ProgramsPaths)
            {
                strSettings.Append(item);
                strSettings.Append(", ");
            }
            strSettings.AppendLine("");
            strSettings.Append("SelectedCountriesList: ");
            foreach (string item in Properties.Settings.Default.SelectedCountriesList)
            {
                strSettings.Append(item);
                strSettings.Append(", ");
            }
            strSettings.AppendLine("");
            strSettings.Append("CountriesListRadioExclude: ");
            strSettings.AppendLine(Properties.Settings.Default.CountriesListRadioExclude.ToString());
            strSettings.Append("CurrentSpeedValue: ");
            strSettings.AppendLine(Properties.Settings.Default.CurrentSpeedValue);
            strSettings.Append("TorModeRadio: ");
            strSettings.AppendLine(Properties.Settings.Default.TorModeRadio.ToString());
            strSettings.Append("RelayNickname: ");
            strSettings.AppendLine(Properties.Settings.Default.RelayNickname);
            strSettings.Append("RelayContactEmail: ");
            strSettings.AppendLine(Properties.Settings.Default.RelayContactEmail);
            strSettings.Append("RelayPort: ");
            strSettings.AppendLine(Properties.Settings.Default.RelayPort.ToString());
            strSettings.Append("RelayDirectoryPort: ");
            strSettings.AppendLine(Properties.Settings.Default.RelayDirectoryPort.ToString());
            strSettings.Append("RelayBandwidth: ");
            strSettings.AppendLine(Properties.Settings.Default.RelayBandwidth.ToString());
            strSettings.Append("RelayIsExit: ");
            strSettings.AppendLine(Properties.Settings.Default.RelayIsExit.ToString());
            strSettings.Append("RelayBridgeAddress: ");
            strSettings.AppendLine(Properties.Settings.Default.RelayBridgeAddress);
            strSettings.Append("RelayBridgeAddressDistribute: ");
            strSettings.AppendLine(Properties.Settings.Default.RelayBridgeAddressDistribute.ToString());
            strSettings.Append("TorCommPort: ");
            strSettings.AppendLine(Properties.Settings.Default.TorCommPort.ToString());
            strSettings.Append("AnonDNSPort: ");
            strSettings.AppendLine(Properties.Settings.Default.AnonDNSPort.ToString());
            strSettings.Append("UseBridge: ");
            strSettings.AppendLine(Properties.Settings.Default.UseBridge.ToString());
            strSettings.Append("CurrentAppLanguage: ");
            strSettings.AppendLine(Properties.Settings.Default.CurrentAppLanguage);
            strSettings.Append("RunOnStartup: ");
            strSettings.AppendLine(Properties.Settings.Default.RunOnStartup.ToString());
            strSettings.Append("EnableProxy: ");
            strSettings.AppendLine(Properties.Settings.Default.EnableProxy.ToString());
            strSettings.Append("ProxyProtocolRadio: ");
            strSettings.AppendLine(Properties.Settings.Default.ProxyProtocolRadio.ToString());
            strSettings.Append("ProxyHost: ");
            strSettings.AppendLine(Properties.Settings.Default.ProxyHost);
            strSettings.Append("ProxyPort: ");
            strSettings.AppendLine(Properties.Settings.Default.ProxyPort.ToString());
            strSettings.Append("ProxyUsername: ");
            strSettings.AppendLine(Properties.Settings.Default.ProxyUsername);
            strSettings.Append("ProxyPassword: ");
            strSettings.AppendLine(String.IsNullOrEmpty(Properties.Settings.Default.ProxyPassword) ? "" : "********");
            strSettings.Append("UseBridgeAddress: ");
            strSettings.AppendLine(Properties.Settings.Default.UseBridgeAddress);
            strSettings.Append("SpeedFilterByFreeBandwidth: ");
            strSettings.AppendLine(Properties.Settings.Default.SpeedFilterByFreeBandwidth.ToString());
            strSettings.Append("NetworkFiltersBandwidthFrom: ");
            strSettings.AppendLine(Properties.Settings.Default.NetworkFiltersBandwidthFrom.ToString());
            strSettings.Append("NetworkFiltersBandwidthTo: ");
            strSettings.AppendLine(Properties.Settings.Default.NetworkFiltersBandwidthTo.ToString());
            strSettings.Append("NetworkFiltersCountry: ");
            strSettings.AppendLine(Properties.Settings.Default.NetworkFiltersCountry);
            strSettings.Append("SpeedSettingsStatus: ");
            strSettings.AppendLine(Properties.Settings.Default.SpeedSettingsStatus);
            strSettings.Append("bNotShowOptionalUpdates: ");
            strSettings.AppendLine(Properties.Settings.Default.bNotShowOptionalUpdates.ToString());
            strSettings.Append("bIsFirstRun: ");
            strSettings.AppendLine(Properties.Settings.Default.bIsFirstRun.ToString());
            strSettings.Append("bSaveProgramsList: ");
            strSettings.AppendLine(Properties.Settings.Default.bSaveProgramsList.ToString());

            using (StreamWriter writer = new StreamWriter(strLogUserPath))
            {
                writer.Write(strSettings.ToString());
            }
        }

        /// <summary>
        /// Opens or creates the package at zipFilename and stores fileToAdd as a part named after
        /// the file name alone, so "C:\x\log.txt" becomes the part "/log.txt". An existing part
        /// with that name is deleted first, so saving into the same zip again replaces the file.
        /// </summary>
        private static void AddFileToZip(string zipFilename, string fileToAdd)
        {
            using (Package zip = System.IO.Packaging.Package.Open(zipFilename, FileMode.OpenOrCreate))
            {
                string destFilename = ".\\" + Path.GetFileName(fileToAdd);
                Uri uri = PackUriHelper.CreatePartUri(new Uri(destFilename, UriKind.Relative));
                if (zip.PartExists(uri))
                {
                    zip.DeletePart(uri);
                }
                // Parts are stored with maximum compression and an empty content type.
                PackagePart part = zip.CreatePart(uri, "", CompressionOption.Maximum);
                using (FileStream fileStream = new FileStream(fileToAdd, FileMode.Open, FileAccess.Read))
                {
                    using (Stream dest = part.GetStream())
                    {
                        CopyStream(fileStream, dest);
                    }
                }
            }
        }

        /// <summary>
        /// Copies in chunks of at most BUFFER_SIZE bytes. A 10000-byte file goes as 4096, 4096 and
        /// 1808 bytes, and a 100-byte file uses a 100-byte buffer in one pass. An empty file gets a
        /// zero-length buffer; the first Read then returns 0 and nothing is written.
        /// </summary>
        private static void CopyStream(FileStream inputStream, Stream outputStream)
        {
            long bufferSize = inputStream.Length < BUFFER_SIZE ? inputStream.Length : BUFFER_SIZE;
            byte[] buffer = new byte[bufferSize];
            int bytesRead = 0;
            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                outputStream.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Finds a string in the language XML. It looks for a root child whose "name" attribute
        /// equals SectionName, then a child of that with "name" equal to StringName, and returns
        /// its "value". ("Add", "Common") returns the value of the "Add" entry under the "Common"
        /// section. If a section lacks the string, later sections with the same name are still
        /// searched. A string that isn't found gives "".
        /// </summary>
        public static string GetTranslation(string StringName, string SectionName)
        {
            try
            {
                // Comment and text nodes are children too, and their Attributes is null. Meeting
                // one before the match throws; the catch shows the error and returns "".
                XmlNodeList xnl = CurrentLanguage.XML.DocumentElement.ChildNodes;
                foreach (XmlNode xn in xnl)
                {
                    if (xn.Attributes["name"].Value == SectionName)
                    {
                        XmlNodeList LangTranslateString = xn.ChildNodes;
                        foreach (XmlNode xn2 in LangTranslateString)
                        {
                            if (StringName == xn2.Attributes["name"].Value)
                            {
                                return xn2.Attributes["value"].Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
                return "";
            }
            return "";
        }

        /// <summary>
        /// Starts the default browser on an IP test page in the current language and routes it
        /// through Tor. The browser's path comes from the http handler command under HKLM, with the
        /// browser folder under Program Files as the fallback. The scanner thread starts before the
        /// browser, so further processes with the same name are also marked.
        /// </summary>
        private void btnTestIP_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder IPCheckSite = new StringBuilder();
            IPCheckSite.Append("http://iptest.example/programs/renvobex/ip-test/full/");
            RegistryKey IDKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\http\shell\open\command", false);
            String IEpath = IDKey.GetValue(null).ToString();
            // When the command doesn't end in "exe", it is cut after the last ".exe".
            // "\"C:\B\b.exe\" -- \"%1\"" becomes "\"C:\B\b.exe", and the quote loop below strips
            // it to C:\B\b.exe.
            if (!IEpath.EndsWith("exe"))
            {
                IEpath = IEpath.Substring(0, IEpath.LastIndexOf(".exe") + 4);
            }

            // Removes every double quote, one at a time.
            while (IEpath.IndexOf("\"") >= 0)
            {
                IEpath = IEpath.Remove(IEpath.IndexOf("\""), 1);
            }
            // A blank result, or one that isn't an existing file, falls back to the browser under
            // Program Files.
            if (string.IsNullOrWhiteSpace(IEpath) || !File.Exists(IEpath))
            {
                StringBuilder iePath = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                iePath.Append(@"\Internet Explorer\iexplore.exe");
                IEpath = iePath.ToString();
            }

            // The process name is the file name without its last four characters, so "b.exe" gives
            // "b". This is the name ProcessScanner compares against, ignoring case.
            string tmpstr = IEpath.Substring(IEpath.LastIndexOf("\\") + 1);
            string ProcessName = tmpstr.Substring(0, tmpstr.Length - 4);

            new Thread(ProcessScanner) { Name = "ProcessScanner thread", IsBackground = true }.Start(ProcessName);   //запускает сканер запущенных процессов с именем ProcessName 
            // The page address gets a language suffix for Russian, Italian and Arabic; English
            // adds nothing.
            if (Properties.Settings.Default.CurrentAppLanguage == "Русский")
            {
                IPCheckSite.Append("ru");
            }
            if (Properties.Settings.Default.CurrentAppLanguage == "Italiano")
            {
                IPCheckSite.Append("it");
            }
            if (Properties.Settings.Default.CurrentAppLanguage == "العربية")
            {
                IPCheckSite.Append("ar");
            }
            ProcessStartInfo procInfo = new ProcessStartInfo();
            procInfo.FileName = IEpath;
            procInfo.Arguments = IPCheckSite.ToString();
            // With UseShellExecute off, the file is started directly, and the returned Process
            // carries the id needed next.
            procInfo.UseShellExecute = false;
            procInfo.CreateNoWindow = false;
            Process p = System.Diagnostics.Process.Start(procInfo);

            this.EventHandler.TorrifyProcess((uint)p.Id);  //External, анонимизирует процесс с идентификатором p.Id
            AnonymizedProcess.Add(p.Id);
        }

        /// <summary>
        /// Changing the IP takes at least five seconds of sleeping, so it runs on a worker thread.
        /// </summary>
        private void btnChangeIP_Click(object sender, RoutedEventArgs e)
        {
            new Thread(ChangeIPThread) { Name = "ChangeIP thread" }.Start();
        }

        /// <summary>
        /// Points Tor for a few seconds at exits in three fixed countries, then restores the
        /// previous torrc, so Tor reloads twice with different exit rules. The waiting state is set
        /// and removed on the UI thread around this. AutoChangeIP's timer takes the same path.
        /// </summary>
        private void ChangeIPThread()
        {
            // SetWaitingState changes controls, so it is invoked on the UI thread; Invoke returns
            // only after it has run.
            this.Dispatcher.Invoke(() => { SetWaitingState(); });

            //Присвоит вкладышу "Защита" значок ожидания, деактивирует все лежащие на нем кнопки
            string newTorrc = Tor.DefaultTorrc + "StrictNodes 1\r\nExitNodes {US},{SE},{NL}\r\n";
            // The current torrc is held only in this local until it is written back below. The
            // temporary config sets its own SocksPort 9050, ControlPort 9051 and DNSPort 53,
            // whatever TorCommPort is.
            string backupTorrc = Tor.ReadTorrc();
            // Each write is followed by a reload so Tor reads the file. The 3-second and 2-second
            // sleeps give Tor time before the next step.
            Tor.WriteTorrc(newTorrc);
            Tor.SendReload();
            Thread.Sleep(3000);
            Tor.WriteTorrc(backupTorrc);
            Tor.SendReload();
            Thread.Sleep(2000);
            // The buttons come back only after the second reload and its wait.
            this.Dispatcher.Invoke(() => { RemoveWaitingState(); });
        }

        /// <summary>
        /// Lets the user pick an .exe and adds it to the list and to the three program settings.
        /// The display name is the product name, else the internal name, else the file name:
        /// "C:\x\tool.exe" with no version information becomes "tool.exe". Nothing is saved here;
        /// Window_Closing saves the settings.
        /// </summary>
        private void AddProgram(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".exe";
            string tmpstr = GetTranslation("Executable files", "Anonymity tab");
            tmpstr += " |*.exe";
            dlg.Filter = tmpstr;
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                string filename = dlg.FileName;
                FileVersionInfo newFile = System.Diagnostics.FileVersionInfo.GetVersionInfo(filename);
                string newProduct = newFile.ProductName;
                string newDescription = newFile.FileName;
                if (String.IsNullOrEmpty(newProduct))
                {
                    newProduct = newFile.InternalName;
                }
                if (String.IsNullOrEmpty(newProduct))
                {
                    newProduct = newDescription;
                    int i = newProduct.LastIndexOf(@"\");
                    newProduct = newProduct.Remove(0, i + 1);
                }
                SHFILEINFO fileinfo = new SHFILEINFO();
                Win32.SHGetFileInfo(newDescription, 0, ref fileinfo, (uint)Marshal.SizeOf(fileinfo), 0x000000100);
                System.Drawing.Icon IconX = System.Drawing.Icon.FromHandle(fileinfo.hIcon);
                // FileVersionInfo.FileName holds the path that was passed in, so only an empty
                // path fails this check.
                if (!String.IsNullOrEmpty(newDescription))
                {
                    ProgramsCollection.Add(new Program(newProduct, newDescription, IconX));
                    Properties.Settings.Default.ProgramsInList = Properties.Settings.Default.ProgramsInList + 1;
                    Properties.Settings.Default.ProgramsNames.Add(newProduct);
                    Properties.Settings.Default.ProgramsPaths.Add(newDescription);
                }
            }
        }

        /// <summary>
        /// Same as the dialog version but for a given path. DetectPrograms uses it for the entries
        /// that get no fixed display name.
        /// </summary>
        private void AddProgram(string filepath)
        {
            FileVersionInfo newFile = System.Diagnostics.FileVersionInfo.GetVersionInfo(filepath);
            string newProduct = newFile.ProductName;
            string newDescription = newFile.FileName;
            if (String.IsNullOrEmpty(newProduct))
            {
                newProduct = newFile.InternalName;
            }
            if (String.IsNullOrEmpty(newProduct))
            {
                newProduct = newDescription;
                int i = newProduct.LastIndexOf(@"\");
                newProduct = newProduct.Remove(0, i + 1);
            }
            SHFILEINFO fileinfo = new SHFILEINFO();
            Win32.SHGetFileInfo(newDescription, 0, ref fileinfo, (uint)Marshal.SizeOf(fileinfo), 0x000000100);
            System.Drawing.Icon IconX = System.Drawing.Icon.FromHandle(fileinfo.hIcon);
            if (!String.IsNullOrEmpty(newDescription))
            {
                ProgramsCollection.Add(new Program(newProduct, newDescription, IconX));
                Properties.Settings.Default.ProgramsInList = Properties.Settings.Default.ProgramsInList + 1;
                Properties.Settings.Default.ProgramsNames.Add(newProduct);
                Properties.Settings.Default.ProgramsPaths.Add(newDescription);
            }
        }

        /// <summary>
        /// Uses progname as the display name. Only when progname is empty does it fall back to the
        /// internal name and then to the file name.
        /// </summary>
        private void AddProgram(string filepath, string progname)
        {
            FileVersionInfo newFile = System.Diagnostics.FileVersionInfo.GetVersionInfo(filepath);
            string newProduct = progname;
            string newDescription = newFile.FileName;
            if (String.IsNullOrEmpty(newProduct))
            {
                newProduct = newFile.InternalName;
            }
            if (String.IsNullOrEmpty(newProduct))
            {
                newProduct = newDescription;
                int i = newProduct.LastIndexOf(@"\");
                newProduct = newProduct.Remove(0, i + 1);
            }
            SHFILEINFO fileinfo = new SHFILEINFO();
            Win32.SHGetFileInfo(newDescription, 0, ref fileinfo, (uint)Marshal.SizeOf(fileinfo), 0x000000100);
            System.Drawing.Icon IconX = System.Drawing.Icon.FromHandle(fileinfo.hIcon);
            if (!String.IsNullOrEmpty(newDescription))
            {
                ProgramsCollection.Add(new Program(newProduct, newDescription, IconX));
                Properties.Settings.Default.ProgramsInList = Properties.Settings.Default.ProgramsInList + 1;
                Properties.Settings.Default.ProgramsNames.Add(newProduct);
                Properties.Settings.Default.ProgramsPaths.Add(newDescription);
            }
        }

        private void RemoveProgram(object sender, RoutedEventArgs e)
        {
            //Программа для анонимизации из ProgramsCollection. Удаляет программу из сппсков.
            Program removeProg = (Program)lcPrograms.SelectedItem;
            // Programs are matched by path. The first settings entry with that path is removed
            // from all three settings, and the selected program from ProgramsCollection, which
            // lacks the entries skipped at load.
            int index = Properties.Settings.Default.ProgramsPaths.IndexOf(removeProg.Path);
            // A path not found in the settings leaves both the settings and the visible list
            // unchanged.
            if (index != -1)
            {
                Properties.Settings.Default.ProgramsNames.RemoveAt(index);
                Properties.Settings.Default.ProgramsPaths.RemoveAt(index);
                Properties.Settings.Default.ProgramsInList = Properties.Settings.Default.ProgramsInList - 1;
                ProgramsCollection.Remove(removeProg);
            }
        }

        /// <summary>
        /// Starts the selected program unless its file name is on the blocked list, then routes it
        /// through Tor. The process name is the file name without its last four characters, so
        /// "app.exe" gives "app".
        /// </summary>
        private void LaunchProgram(object sender, MouseButtonEventArgs e)
        {
            Program launchProg = (Program)lcPrograms.SelectedItem;
            string tmpstr = launchProg.Path.Substring(launchProg.Path.LastIndexOf("\\") + 1);
            // A blocked program is not started at all; the check has already shown its message.
            if (CheckProgramsExceptionList(launchProg.Path))
            {
                string ProcessName = tmpstr.Substring(0, tmpstr.Length - 4);

                // The scanner starts before the program, so later processes of the same name are
                // caught as well.
                new Thread(ProcessScanner) { Name = "ProcessScanner thread", IsBackground = true }.Start(ProcessName);

                ProcessStartInfo procInfo = new ProcessStartInfo();
                procInfo.FileName = launchProg.Path;
                procInfo.UseShellExecute = false;
                procInfo.CreateNoWindow = false;
                Process p = System.Diagnostics.Process.Start(procInfo);

                // The id is recorded here before TorrifyProcess is called. The scanner started
                // above skips ids already in the list, so this process is marked only once.
                AnonymizedProcess.Add(p.Id);
                this.EventHandler.TorrifyProcess((uint)p.Id);
           }
        }

        #region ProgramListKeyDelete
        /// <summary>
        /// Pressing Delete on the list removes the selected program, the same as the remove button.
        /// </summary>
        private void ProgramsList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                RemoveProgram(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// Starts an endless 20-second progress animation and fetches the countries on a worker
        /// thread. GetCountriesListThread stops the animation when it has a result.
        /// </summary>
        private void GetCountriesList(object sender, RoutedEventArgs e)
        {
            pbProgress.IsEnabled = true;
            Duration duration = new Duration(TimeSpan.FromSeconds(20));
            DoubleAnimation doubleAnimation = new DoubleAnimation(100, duration);
            doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
            pbProgress.BeginAnimation(ProgressBar.ValueProperty, doubleAnimation);
            new Thread(GetCountriesListThread) { Name = "GetCountriesList thread" }.Start();
        }

        /// <summary>
        /// Builds the list of exit countries. It asks Tor's control port for every relay status,
        /// keeps named relays flagged Exit, then asks Tor for the country of each one's IP over a
        /// second connection and counts relays per country. Results collect in
        /// Tor.WorkCountriesList and are copied into the bound Tor.ExitCountriesList on the UI
        /// thread. If no control connection is made, the lists are only cleared and the animation
        /// keeps running.
        /// </summary>
        public void GetCountriesListThread()
        {
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            bool hasSock = Tor.SetNewConnection(sock);
            StringBuilder rv = new StringBuilder();
            StringBuilder all = new StringBuilder();
            // All lists are cleared before the request, so a failed attempt leaves them empty
            // rather than stale.
            Tor.WorkCountriesList.Clear();
            Tor.ExitListNames.Clear();
            Tor.ExitListIPs.Clear();
            // ExitCountriesList is bound to the grid, so it is cleared on the UI thread.
            this.Dispatcher.Invoke(() => { Tor.ExitCountriesList.Clear(); });
            if (hasSock)
            {
                //Запрашиваем у TOR список всех маршрутизаторов с выходом и заносим их в ExitListNames[]
                rv.Append(Tor.SendSignal("GETINFO ns/all\r\n", sock));
                sock.Close();
                // The reply is split on "\n" alone, so each line keeps its trailing "\r".
                string[] tmpstr = rv.ToString().Split('\n');
                for (int i = 0; i < tmpstr.Length; i++)
                {
                    // Only lines starting with 'r' open a relay entry. Its flags are on its "s"
                    // line, after any "a" lines (IPv6 addresses).
                    if (tmpstr[i].ElementAt(0) == 'r')
                    {
                        // The last line has no status line after it to read, so an 'r' there is
                        // skipped.
                        if (i < tmpstr.Length - 1)
                        {
                            int s = i + 1;
                            // Skips the "a " lines so that s lands on the relay's "s" line, but
                            // never past the last line.
                            while (s < tmpstr.Length - 1 && tmpstr[s].StartsWith("a "))
                            {
                                s++;
                            }
                            string flags = tmpstr[s];

                            //Отсекаем узлы без флага exit
                            if (flags.Split().Contains("Exit"))
                            {
                                // A relay line splits on whitespace into r, nickname, identity,
                                // digest, date, time, IP, ORPort and DirPort. [1] is therefore the
                                // nickname and [6] the IPv4 address.
                                string[] IPs = tmpstr[i].Split();

                                //Тоже отсекаем без имений
                                if (IPs[1] != "Unnamed" && IPs[1] != "TorKServer" && !IPs[1].Contains("-"))
                                {
                                    // Names and IPs are added in pairs, so one index refers to the
                                    // same relay in both lists.
                                    Tor.ExitListNames.Add(IPs[1]);
                                    Tor.ExitListIPs.Add(IPs[6]);
                                }
                            }
                        }
                    }
                }

                // Country lookups use a second control connection, because the first was closed
                // after the status reply.
                Socket sockToCountry = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Tor.SetNewConnection(sockToCountry);
                int CurrentCountry = 0;
                // One request per exit IP, in the order the relays were found.
                while (CurrentCountry < Tor.ExitListIPs.Count())
                {
                    StringBuilder requestIPCountry = new StringBuilder();
                    requestIPCountry.Append("getinfo ip-to-country/");
                    requestIPCountry.Append(Tor.ExitListIPs[CurrentCountry]);
                    requestIPCountry.Append("\r\n");

                    string CountryCode = Tor.SendSignal(requestIPCountry.ToString(), sockToCountry);
                    // Takes the two characters just before the first line break.
                    // "250-ip-to-country/A.B.C.D=us\r\n250 OK\r\n" gives "us".
                    CountryCode = CountryCode.Substring(CountryCode.IndexOf("\r\n") - 2, 2);

                    string CountryName = Tor.CodeToCountry(CountryCode.ToUpper());

                    // CodeToCountry results "A1", "A2" and "??" are not counted and add no code.
                    if (CountryName != "A1" && CountryName != "A2" && CountryName != "??")
                    {
                        // A country already listed has its entry replaced, in the same position,
                        // by a new Country whose Number is one higher. A country seen three times
                        // ends with Number 3.
                        if (Tor.WorkCountriesList.Where(c => c.Name == CountryName).Count() > 0)
                        {
                            for (int i = 0; i < Tor.WorkCountriesList.Count; i++)
                            {
                                if (Tor.WorkCountriesList[i].Name == CountryName)
                                {
                                    Country NewCountry = new Country();
                                    NewCountry.Name = Tor.WorkCountriesList[i].Name;
                                    NewCountry.Number = Tor.WorkCountriesList[i].Number;
                                    NewCountry.Number++;
                                    Tor.WorkCountriesList.RemoveAt(i);
                                    Tor.WorkCountriesList.Insert(i, NewCountry);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            Country NewCountry = new Country();
                            NewCountry.Name = CountryName;
                            NewCountry.Number = 1;
                            Tor.WorkCountriesList.Add(NewCountry);

                            //Формирует все коды стран в "AllCountriesCodes".
                            all.Append("{");
                            // Each country's code is added once, at its first relay, in the case
                            // Tor returned it. btnApplyCountriesList_Click upper-cases the whole
                            // string.
                            all.Append(CountryCode);
                            all.Append("},");
                        }
                    }
                    CurrentCountry++;

                }
                sockToCountry.Close();
                // The trailing comma is cut, so two countries give "{us},{de}". With no countries
                // found, AllCountriesCodes keeps its earlier value.
                if (all.Length > 0)
                {
                    all.Remove(all.Length - 1, 1);
                    AllCountriesCodes = all.ToString();
                }

                // Dispatcher.Invoke waits until the UI thread has run the lambda, so the captured
                // i still holds the current index when it is read.
                for (int i = 0; i < Tor.WorkCountriesList.Count; i++)
                {
                    this.Dispatcher.Invoke(() => { Tor.ExitCountriesList.Add(Tor.WorkCountriesList.ElementAt(i)); });
                }

                // Stops the animation GetCountriesList started and leaves the bar full.
                this.Dispatcher.Invoke(() => { pbProgress.Value = 100; pbProgress.BeginAnimation(ProgressBar.ValueProperty, null); });
                this.Dispatcher.Invoke(() => { dgCountriesList.Items.Refresh(); });

                // Any earlier sorting is dropped and a single descending sort on Number is added,
                // so countries with more exit relays come first.
                this.Dispatcher.Invoke(() => { dgCountriesList.Items.SortDescriptions.Clear(); });

                string propertyName = "Number";
                this.Dispatcher.Invoke(() => { dgCountriesList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(propertyName, System.ComponentModel.ListSortDirection.Descending)); });

                // The totals show the number of countries kept and the number of named exit relays
                // found, including those whose country was not counted.
                this.Dispatcher.Invoke(() => { tbCountriesTotal.Text = GetTranslation("Countries total", "Country selection tab"); });
                this.Dispatcher.Invoke(() => { tbCountriesTotal.Text += " "; });
                this.Dispatcher.Invoke(() => { tbCountriesTotal.Text += Tor.WorkCountriesList.Count().ToString(); });
                this.Dispatcher.Invoke(() => { tbExitsTotal.Text = GetTranslation("Exit relays total", "Network tab"); });
                this.Dispatcher.Invoke(() => { tbExitsTotal.Text += " "; });
                this.Dispatcher.Invoke(() => { tbExitsTotal.Text += Tor.ExitListIPs.Count().ToString(); });
            }
        }

        /// <summary>
        /// Adds the selected country's name to the list box and to the saved list together, keeping
        /// them in the same order. Nothing stops a name being added twice.
        /// </summary>
        private void AddCountry(object sender, RoutedEventArgs e)
        {
            //Добавляет страну в список избранных. Например, US, UK. США, Великобритания.
            Country AddCountry = (Country)dgCountriesList.SelectedItem;
            // An empty name is not added.
            if (!string.IsNullOrEmpty(AddCountry.Name))
            {
                lbSelectedCountries.Items.Add(AddCountry.Name);
                Properties.Settings.Default.SelectedCountriesList.Add(AddCountry.Name);
            }
        }

        /// <summary>
        /// Removes the same index from the list box and from the saved list, which relies on both
        /// holding the same names in the same order.
        /// </summary>
        private void RemoveCountry(object sender, RoutedEventArgs e)
        {
            //Удаляет страну из списка избранных, для использования.
            int selectedIndex = lbSelectedCountries.SelectedIndex;
            // -1 means nothing is selected, and then nothing changes.
            if (selectedIndex != -1)
            {
                lbSelectedCountries.Items.RemoveAt(selectedIndex);
                Properties.Settings.Default.SelectedCountriesList.RemoveAt(selectedIndex);
            }
        }

        /// <summary>
        /// Writes the chosen countries into torrc as ExitNodes with StrictNodes, after removing the
        /// earlier lines, then reloads Tor and asks it for new circuits. Nothing happens while the
        /// list box is empty.
        /// </summary>
        private void btnApplyCountriesList_Click(object sender, RoutedEventArgs e)
        {
            if (lbSelectedCountries.Items.Count <= 0)
            {
                return;
            }
            // The include/exclude mode is saved before torrc is touched, so it is kept even if the
            // write below does not happen.
            Properties.Settings.Default.CountriesListRadioExclude = rbtnListModeExclude.IsChecked == true;
            Properties.Settings.Default.Save();
            StringBuilder strTorrc = new StringBuilder();
            StringBuilder CountryCodesList = new StringBuilder();
            strTorrc.Append(Tor.ReadTorrc());

            //Если ExitNodes уже существует, поменять существующий список на тот, который сейчас сформирован пользователем. 
            //1. Удалить существующий список
            if (!string.IsNullOrWhiteSpace(strTorrc.ToString()))
            {
                // Removes the 13 characters of "StrictNodes 1" and, below, the ExitNodes line up
                // to its line break. The line breaks themselves stay behind as empty lines.
                int index = strTorrc.ToString().IndexOf("StrictNodes 1\r\n");
                if (index != -1)
                {
                    strTorrc.Remove(index, 13);
                }
                index = strTorrc.ToString().IndexOf("ExitNodes");
                if (index != -1)
                {
                    // The search starts one past the match. With no line break after it, the rest
                    // of the file is removed.
                    int end = strTorrc.ToString().IndexOf("\r\n", index + 1);
                    if (end < 0)
                    {
                        strTorrc.Remove(index, (strTorrc.Length - index));
                    }
                    else
                    {
                        strTorrc.Remove(index, (end - index));
                    }
                }
            }

            //Формирует строку CountryCodesList вида {RU},{US} и записывает ExitNodes в torrc.
            if (rbtnListModeInclude.IsChecked == true)
            {
                // Include mode turns each selected name into "{CODE}," through Tor.CountryToCode,
                // and the last comma is cut. Two names whose codes are DE and FR give "{DE},{FR}".
                for (int i = 0; i < lbSelectedCountries.Items.Count; i++)
                {
                    CountryCodesList.Append("{");
                    CountryCodesList.Append(Tor.CountryToCode(lbSelectedCountries.Items.GetItemAt(i).ToString()));
                    CountryCodesList.Append("},");
                }
                // Cuts the final comma of the include list.
                CountryCodesList.Remove(CountryCodesList.Length - 1, 1);
            }
            if (rbtnListModeExclude.IsChecked == true)
            {
                // Exclude mode starts from every country code seen in the last country list and
                // strikes out the selected ones. The added comma makes every entry end in "}," so
                // each one can be removed with the same pattern. Example: "{US},{SE},{NL}" becomes
                // "{US},{SE},{NL},"; removing "{SE}," leaves "{US},{NL},", and the final comma is
                // dropped below. AllCountriesCodes is set only by GetCountriesListThread, so the
                // country list must have been obtained before this mode is applied.
                CountryCodesList.Append(AllCountriesCodes.ToUpper());
                CountryCodesList.Append(",");
                StringBuilder str = new StringBuilder();
                for (int i = 0; i < lbSelectedCountries.Items.Count; i++)
                {
                    str.Clear();
                    str.Append("{");
                    str.Append(Tor.CountryToCode(lbSelectedCountries.Items.GetItemAt(i).ToString()));
                    str.Append("},");
                    CountryCodesList.Replace(str.ToString(), "");
                }
                CountryCodesList.Remove(CountryCodesList.Length - 1, 1);
            }

            // When the code list comes out empty, nothing is written, so the removals above are
            // not saved either.
            if (!(String.IsNullOrEmpty(CountryCodesList.ToString())))
            {
                // The new lines are added at the end of torrc, each ending in CRLF.
                strTorrc.Append("StrictNodes 1\r\n");
                strTorrc.Append("ExitNodes ");
                strTorrc.Append(CountryCodesList);
                strTorrc.Append("\r\n");
                Tor.WriteTorrc(strTorrc.ToString());
            }

            // A 20-second looping animation runs while the signals below are sent on the UI
            // thread.
            Duration duration = new Duration(TimeSpan.FromSeconds(20));
            DoubleAnimation doubleAnimation = new DoubleAnimation(100, duration);
            doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
            pbProgress.BeginAnimation(ProgressBar.ValueProperty, doubleAnimation);
            //перезагружает tor и запрашивает новые маршруты, чтобы tor использовал новый список стран.
            Tor.SendSimpleSignal("SIGNAL RELOAD\r\n");
            // NEWNYM asks Tor to use new circuits for new connections, so the new exit rules apply
            // to them.
            Tor.SendSimpleSignal("SIGNAL NEWNYM\r\n");
            // The animation is stopped as soon as both signals have returned.
            pbProgress.Value = 100;
            pbProgress.BeginAnimation(ProgressBar.ValueProperty, null);
            MessageBox.Show(GetTranslation("Countries selected", "Messages"));
        }

        /// <summary>
        /// Removes the StrictNodes and ExitNodes lines from torrc, reloads Tor and clears the saved
        /// country selection. If torrc is empty or blank, nothing happens and no message appears.
        /// </summary>
        private void btnCancelCountriesList_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder strTorrc = new StringBuilder();
            strTorrc.Append(Tor.ReadTorrc());

            if (!string.IsNullOrWhiteSpace(strTorrc.ToString()))
            {
                int index = strTorrc.ToString().IndexOf("StrictNodes 1\r\n");
                if (index != -1)
                {
                    strTorrc.Remove(index, 13);
                }
                index = strTorrc.ToString().IndexOf("ExitNodes");
                if (index != -1)
                {
                    int end = strTorrc.ToString().IndexOf("\r\n", index + 1);
                    if (end < 0)
                    {
                        strTorrc.Remove(index, (strTorrc.Length - index));
                    }
                    else
                    {
                        strTorrc.Remove(index, (end - index));
                    }
                }
                string torrcNoExits = strTorrc.ToString();
                // Only this branch writes and reloads, so the file is left alone when it was
                // blank.
                Tor.WriteTorrc(torrcNoExits);
                Tor.SendReload();
                // The list box and the saved list are cleared together, keeping them in step.
                lbSelectedCountries.Items.Clear();
                Properties.Settings.Default.SelectedCountriesList.Clear();
                Properties.Settings.Default.Save();

                MessageBox.Show(GetTranslation("Countries selection cancelled", "Messages"));
            }
        }

        /// <summary>
        /// Saves the speed choice and writes an ExcludeNodes line of slow relays into torrc.
        /// Without a network map, it requests one with a 2-second display timer and lets
        /// SetSpeedAsync finish the work on a worker thread. With a map already loaded, it does the
        /// work here on the UI thread.
        /// </summary>
        private void btnSelectSpeedSettings_Click(object sender, RoutedEventArgs e)
        {
            //Выбирает скорость для анонимизации трафика. Устанавливает показатели скорости в settings.Default и исключает медленные узлы.
            Properties.Settings.Default.CurrentSpeedValue = cbSpeedSettings.Text;
	    if(rbtnFreeBandwidthSpeed.IsChecked == true)
            {
                Properties.Settings.Default.SpeedFilterByFreeBandwidth = true;
            }
            else
            {
                Properties.Settings.Default.SpeedFilterByFreeBandwidth = false;
            }
            Properties.Settings.Default.Save();
            // An empty map means there are no relays to measure yet, so the map has to be fetched
            // first.
            if (Tor.NetworkMap.Count <= 0)
            {
                //если networkmap пустой, выглядим кружочек-ползунок и запускаем новый поток - сбора данных.
                Duration duration = new Duration(TimeSpan.FromSeconds(20));
                DoubleAnimation doubleAnimation = new DoubleAnimation(100, duration);
                doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
                pbSpeedProgress.BeginAnimation(ProgressBar.ValueProperty, doubleAnimation);
                // This timer updates the network tab once the map arrives; SetSpeedAsync does the
                // filtering itself.
                NetworkDataTimer = new System.Timers.Timer(2000);
                NetworkDataTimer.Elapsed += new System.Timers.ElapsedEventHandler(ShowNetworkMapData);
                NetworkDataTimer.AutoReset = true;
                NetworkDataTimer.Enabled = true;
                new Thread(SetSpeedAsync) { Name = "SetSpeedAsync thread" }.Start();
            }
            else
            {
                double SpeedLimit;
                //если всё уже было запущено, продолжаем скорость
                if (!string.IsNullOrWhiteSpace(cbSpeedSettings.Text))
                {
                    // The combo text is parsed with the invariant culture, so "0.5" means one half
                    // whatever the Windows number format is.
                    SpeedLimit = Convert.ToDouble(cbSpeedSettings.Text, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    SpeedLimit = 0.2;
                }
                IEnumerable<Router> SlowRouters;

                if(rbtnFreeBandwidthSpeed.IsChecked == true)
                {
                    // The threshold is SpeedLimit × 1024 in the units of the Display values, so
                    // 0.5 gives 512.
                    SlowRouters = Tor.NetworkMap.Where(r => r.DisplayBandwidthFree < SpeedLimit * 1024);
                }
                else
                {
                    SlowRouters = Tor.NetworkMap.Where(r => r.DisplayBandwidth < SpeedLimit * 1024);
                }

                //составляем команду ExcludeNodes, которую в torrc записываем.
                StringBuilder ExcludeNodes = new StringBuilder();
                // Builds "ExcludeNodes a, b, Unnamed" plus a line break. Relays named "Unnamed"
                // are skipped in the loop because the line always ends with that name.
                ExcludeNodes.Append("ExcludeNodes ");
                foreach (Router router in SlowRouters)
                {
                    if(router.Name != "Unnamed")
                    {
                        ExcludeNodes.Append(router.Name);
                        ExcludeNodes.Append(", ");
                    }
                }
                ExcludeNodes.AppendLine("Unnamed");
                StringBuilder strTorrc = new StringBuilder();
                strTorrc.Append(Tor.ReadTorrc());
                // An existing ExcludeNodes line is removed together with its CRLF (the +2) before
                // the new one is appended at the end. If no line break follows it, the old line
                // stays.
                int index = strTorrc.ToString().IndexOf("ExcludeNodes");
                if (index != -1)
                {
                    int end = strTorrc.ToString().IndexOf("\r\n", index);
                    if (end > 0)
                    {
                        strTorrc.Remove(index, (end - index)+2);
                    }
                }
                strTorrc.Append(ExcludeNodes.ToString());
                Tor.WriteTorrc(strTorrc.ToString());
                // Reload makes Tor read the new ExcludeNodes line.
                Tor.SendReload();

                StringBuilder Response = new StringBuilder();
                Response.Append(GetTranslation("Slow routers number", "Speed tab"));
                Response.Append(" ");
                // SlowRouters is a deferred query, so Count() runs the filter again over the
                // current map.
                Response.AppendLine(SlowRouters.Count().ToString());
                Response.Append(GetTranslation("Total routers number", "Speed tab"));
                Response.Append(" ");
                Response.AppendLine(Tor.NetworkMap.Count.ToString());
                Response.Append(GetTranslation("Current speed settings", "Speed tab"));
                Response.Append(" ");
                Response.Append(SpeedLimit.ToString());
                Response.Append(" ");
                Response.AppendLine(GetTranslation("Mbsec", "Speed tab"));
                Response.Append(GetTranslation("Last update", "Speed tab"));
                Response.Append(" ");
                // The time is formatted with the current culture.
                Response.AppendLine(DateTime.Now.ToString());

                // The status is shown and saved, so LoadSettings shows it again on the next start.
                tbSpeedSettingsStatus.Text = Response.ToString();
                Properties.Settings.Default.SpeedSettingsStatus = Response.ToString();
                Properties.Settings.Default.Save();
                //останавливаем кружок-прогресс-бар.
                pbSpeedProgress.Value = 100;
                pbSpeedProgress.BeginAnimation(ProgressBar.ValueProperty, null);

                //для отладки
                if (App.IsTestMode)
                {
                    // In test mode, the line without its last character is also written to a fixed
                    // file for checking.
                    ExcludeNodes = ExcludeNodes.Remove(ExcludeNodes.Length - 1, 1);
                    using (StreamWriter slowip = new StreamWriter("D:\\slow.txt"))
                    {
                        slowip.Write(ExcludeNodes);
                    }
                }
            }
        }

        /// <summary>
        /// The worker-thread half of the speed filter. It requests the network map, waits on
        /// Tor.SpeedWait, reads the speed text and radio button on the UI thread, then writes and
        /// reloads the ExcludeNodes line the way the button handler does.
        /// </summary>
        private void SetSpeedAsync()
        {
            Tor.GetNetworkMap();

            // Waits with no timeout; the rest runs only after SpeedWait is signalled.
            Tor.SpeedWait.WaitOne();

            Double SpeedLimit;
            String SpeedSettings = "";
            Nullable <bool> bIsFreeBandwidthSpeed = false;
            // Controls belong to the UI thread, so their values are copied through Invoke, which
            // returns only after the copy is done.
            this.Dispatcher.Invoke(() => { SpeedSettings = cbSpeedSettings.Text; });
            this.Dispatcher.Invoke(() => { bIsFreeBandwidthSpeed = rbtnFreeBandwidthSpeed.IsChecked; });
            if (!string.IsNullOrWhiteSpace(SpeedSettings))
            {
                SpeedLimit = Convert.ToDouble(SpeedSettings, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                SpeedLimit = 0.2;
            }
            IEnumerable<Router> SlowRouters;
            if (bIsFreeBandwidthSpeed != true)
            {
                // In average mode this thread compares BandwidthAverage with SpeedLimit × 1024 ×
                // 1024, so 0.5 gives 524288. The free mode compares DisplayBandwidthFree with
                // SpeedLimit × 1024, as the button handler does.
                SlowRouters = Tor.NetworkMap.Where(r => r.BandwidthAverage < SpeedLimit * 1024 * 1024);
            }
            else
            {
                SlowRouters = Tor.NetworkMap.Where(r => r.DisplayBandwidthFree < SpeedLimit * 1024);
            }
            //all slow routers go to ExcludeNodes list
            StringBuilder ExcludeNodes = new StringBuilder();
            ExcludeNodes.Append("ExcludeNodes ");
            foreach (var item in SlowRouters)
            {
                if(item.Name != "Unnamed")
                {
                    ExcludeNodes.Append(item.Name);
                    ExcludeNodes.Append(", ");
                }
            }
            // The list always ends with "Unnamed", so a map with no slow relays still gives
            // "ExcludeNodes Unnamed".
            ExcludeNodes.AppendLine("Unnamed");

            //make changes in torrc - write new config
            StringBuilder strTorrc = new StringBuilder();
            strTorrc.Append(Tor.ReadTorrc());
            int index = strTorrc.ToString().IndexOf("ExcludeNodes");
            if (index != -1)
            {
                int end = strTorrc.ToString().IndexOf("\r\n", index);
                if (end > 0)
                {
                    strTorrc.Remove(index, (end - index) + 2);
                }
            }
            strTorrc.Append(ExcludeNodes);
            Tor.WriteTorrc(strTorrc.ToString());
            // Tor reads the new line only after this reload.
            Tor.SendReload();

            StringBuilder Response = new StringBuilder();
            Response.Append(GetTranslation("Slow routers number", "Speed tab"));
            Response.Append(" ");
            Response.AppendLine(SlowRouters.Count().ToString());
            Response.Append(GetTranslation("Total routers number", "Speed tab"));
            Response.Append(" ");
            Response.AppendLine(Tor.NetworkMap.Count.ToString());
            Response.Append(GetTranslation("Current speed settings", "Speed tab"));
            Response.Append(" ");
            Response.Append(SpeedLimit.ToString());
            Response.Append(" ");
            Response.AppendLine(GetTranslation("Mbsec", "Speed tab"));
            Response.Append(GetTranslation("Last update", "Speed tab"));
            Response.Append(" ");
            Response.AppendLine(DateTime.Now.ToString());
            this.Dispatcher.Invoke(() => { tbSpeedSettingsStatus.Text = Response.ToString(); });
            // Settings are written from this worker thread; only the control updates go through
            // the dispatcher.
            Properties.Settings.Default.SpeedSettingsStatus = Response.ToString();
            Properties.Settings.Default.Save();
            this.Dispatcher.Invoke(() => { pbSpeedProgress.Value = 100; pbSpeedProgress.BeginAnimation(ProgressBar.ValueProperty, null); });
            if (App.IsTestMode)
            {
                //write a file for checking in tests
                ExcludeNodes = ExcludeNodes.Remove(ExcludeNodes.Length - 1, 1);
                using (StreamWriter slowip = new StreamWriter("D:\\slow.txt"))
                {
                    slowip.Write(ExcludeNodes);
                }
            }
        }

        /// <summary>
        /// Removes the ExcludeNodes line with its CRLF, reloads Tor and clears the saved status.
        /// The other torrc lines stay as they are.
        /// </summary>
        private void btnCancelSpeedSettings_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder strTorrc = new StringBuilder();
            strTorrc.Append(Tor.ReadTorrc());
            int index = strTorrc.ToString().IndexOf("ExcludeNodes");
            if (index != -1)
            {
                int end = strTorrc.ToString().IndexOf("\r\n", index);
                if (end > 0)
                {
                    strTorrc.Remove(index, (end - index) + 2);
                }
            }
            Tor.WriteTorrc(strTorrc.ToString());
            Tor.SendReload();
            tbSpeedSettingsStatus.Text = string.Empty;
            Properties.Settings.Default.SpeedSettingsStatus = string.Empty;
            Properties.Settings.Default.Save();
        }

        #region MenuActions
        private void Exit(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The options window is modal, so this handler waits until it closes.
        /// </summary>
        private void Options(object sender, RoutedEventArgs e)
        {
            OptionsWindow TmpWnd = new OptionsWindow();
            TmpWnd.ShowDialog();
        }

        /// <summary>
        /// Hides the window behind a new tray icon. Double-clicking the icon disposes it and shows
        /// the window again. Each use of the menu item creates a fresh icon.
        /// </summary>
        private void MinimizeToTray(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.NotifyIcon trayIcon = new System.Windows.Forms.NotifyIcon();
            trayIcon.Icon = new System.Drawing.Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("RENVOBEX.Resources.AnonymityStatusOK.ico"));
            trayIcon.Text = Title;
            trayIcon.DoubleClick += (s, args) =>
            {
                trayIcon.Dispose();
                Show();
                Activate();
            };
            trayIcon.Visible = true;
            Hide();
        }

        /// <summary>
        /// Opens the support page through the shell so the default browser shows it; Russian adds a
        /// language parameter.
        /// </summary>
        private void GoToSupport(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.CurrentAppLanguage == "Русский")
            {
                Process.Start(new ProcessStartInfo("http://support.example/?language=Russian") { UseShellExecute = true });
            }
            else
            {
                Process.Start(new ProcessStartInfo("http://support.example") { UseShellExecute = true });
            }
        }

        private void Register(object sender, RoutedEventArgs e)
        {
            IntelliProtectorService.IntelliProtector.ShowRegistrationWindow();
        }

        private void About(object sender, RoutedEventArgs e)
        {
            About AboutWindow = new About();
            AboutWindow.ShowDialog();
        }
        #endregion


        private void BridgeAddressCopy(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(tbBridgeAddress.Text);
        }

        /// <summary>
        /// Client mode disables the relay and bridge fields. Their values stay in the boxes, and
        /// ApplyContributionSettings still reads and saves them.
        /// </summary>
        private void ClientMode(object sender, RoutedEventArgs e)
        {
            tbNickname.IsEnabled = false;
            tbEmail.IsEnabled = false;
            tbRelayPort.IsEnabled = false;
            tbDirectoryPort.IsEnabled = false;
            cbBandwidth.IsEnabled = false;
            cbExitRelay.IsEnabled = false;
            btnCopyBridgeAddress.IsEnabled = false;
            cbBridgeDistribute.IsEnabled = false;
        }

        /// <summary>
        /// Relay mode enables the relay fields, keeps the bridge controls off, and fills in a
        /// random nickname when the box is blank.
        /// </summary>
        private void RelayMode(object sender, RoutedEventArgs e)
        {
            tbNickname.IsEnabled = true;
            tbEmail.IsEnabled = true;
            tbRelayPort.IsEnabled = true;
            tbDirectoryPort.IsEnabled = true;
            cbBandwidth.IsEnabled = true;
            cbExitRelay.IsEnabled = true;
            btnCopyBridgeAddress.IsEnabled = false;
            cbBridgeDistribute.IsEnabled = false;
            if (String.IsNullOrWhiteSpace(tbNickname.Text))
            {
                // RandomNickname is called directly with null arguments, which it does not read.
                RandomNickname(null, null);
            }
        }

        /// <summary>
        /// Bridge mode turns off the directory port and the exit option, enables the bridge
        /// controls and asks Tor for the bridge address to show.
        /// </summary>
        private void BridgeMode(object sender, RoutedEventArgs e)
        {
            tbNickname.IsEnabled = true;
            tbEmail.IsEnabled = true;
            tbRelayPort.IsEnabled = true;
            tbDirectoryPort.IsEnabled = false; //порт для каталога отключен, так как не используется.
            cbBandwidth.IsEnabled = true;
            cbExitRelay.IsEnabled = false;
            btnCopyBridgeAddress.IsEnabled = true;
            cbBridgeDistribute.IsEnabled = true;
            if (String.IsNullOrWhiteSpace(tbNickname.Text))
            {
                RandomNickname(null, null);
            }
            GetBridgeAddress();
        }

        /// <summary>
        /// A generated name followed by a random number from 0 to 99. The generator's second
        /// argument is drawn from 4 to 7.
        /// </summary>
        private void RandomNickname(object sender, RoutedEventArgs e)
        {
            //создание ника в виде набора слогов с рандомным числом до 99. 
            string nick;
            Random rnd = new Random();
            int num = rnd.Next(100);
            RandomNameGenerator.MarkovNameGenerator gen = new RandomNameGenerator.MarkovNameGenerator(2, rnd.Next(4, 8));
            nick = gen.NextName;
            nick += num.ToString();
            tbNickname.Text = nick;
        }

        /// <summary>
        /// Saves the contribution tab and rewrites torrc to match. For relay or bridge it sets or
        /// replaces Nickname, ContactInfo, ORPort, DirPort, exit policy, bandwidth and bridge
        /// lines, and removes ClientOnly; for client only it makes sure "ClientOnly 1" is present.
        /// An existing key is edited by taking its text up to the next CRLF and passing that text
        /// to string.Replace, which changes every identical copy in the file. Tor is not reloaded
        /// here.
        /// </summary>
        private void ApplyContributionSettings(object sender, RoutedEventArgs e)
        {
            //Сохраняет режим "Client only", "Relay", "Bridge" и записывает соответствующие настройки в torrc
            if (rbtnClientOnly.IsChecked == true)
            {
                Properties.Settings.Default.TorModeRadio = 0;
            }
            else if (rbtnRelay.IsChecked == true)
            {
                Properties.Settings.Default.TorModeRadio = 1;
            }
            else if (rbtnBridge.IsChecked == true)
            {
                Properties.Settings.Default.TorModeRadio = 2;
            }
            else
            {
                // With no radio button checked, client only is stored.
                Properties.Settings.Default.TorModeRadio = 0;
            }

            Properties.Settings.Default.RelayNickname = tbNickname.Text;
            Properties.Settings.Default.RelayContactEmail = tbEmail.Text;

            //попытка исключить варианты портов и аддресов, не подходящие для использования.
            if (!string.IsNullOrWhiteSpace(tbRelayPort.Text))
            {
                // Values up to 65535 are stored; 65536 and above, or text that is not a whole
                // number, show a message and keep the previously stored port.
                uint relayPort;
                if (uint.TryParse(tbRelayPort.Text, out relayPort) && relayPort < 65536)
                {
                    Properties.Settings.Default.RelayPort = Convert.ToUInt16(tbRelayPort.Text);
                }
                else
                {
                    MessageBox.Show(GetTranslation("Invalid port number", "Messages"));
                }
            }
            if (!string.IsNullOrWhiteSpace(tbDirectoryPort.Text))
            {
                uint directoryPort;
                if (uint.TryParse(tbDirectoryPort.Text, out directoryPort) && directoryPort < 65536)
                {
                    Properties.Settings.Default.RelayDirectoryPort = Convert.ToUInt16(tbDirectoryPort.Text);
                }
                else
                {
                    MessageBox.Show(GetTranslation("Invalid port number", "Messages"));
                }
            }
            // Convert.ToInt32 throws when the bandwidth text is not a whole number. On the UI
            // thread that reaches App_DispatcherUnhandledException, and the rest of the method is
            // skipped, settings save included.
            Properties.Settings.Default.RelayBandwidth = Convert.ToInt32(cbBandwidth.Text);
            if (cbExitRelay.IsChecked == true)
            {
                Properties.Settings.Default.RelayIsExit = true;
            }
            else
            {
                Properties.Settings.Default.RelayIsExit = false;
            }
            Properties.Settings.Default.RelayBridgeAddress = tbBridgeAddress.Text;
            if (cbBridgeDistribute.IsChecked == true)
            {
                Properties.Settings.Default.RelayBridgeAddressDistribute = true;
            }
            else
            {
                Properties.Settings.Default.RelayBridgeAddressDistribute = false;
            }
            // The settings are saved before torrc is read and changed.
            Properties.Settings.Default.Save();
            // The torrc text is edited in memory below and written once at the end.
            string torrc = Tor.ReadTorrc();
            if (Properties.Settings.Default.TorModeRadio > 0)
            {
                // "nickname" для релея, бриджа
                string Tmp1 = Properties.Settings.Default.RelayNickname;
                string tmpstr = "Nickname ";
                tmpstr += Tmp1;
                // A blank nickname leaves any existing Nickname line as it is.
                if (!String.IsNullOrWhiteSpace(Tmp1))
                {
                    int index = torrc.IndexOf("Nickname");
                    if (index != -1)
                    {
                        int end = torrc.IndexOf("\r\n", index + 1);
                        if (end > 0)
                        {
                            string ReplaceStr = torrc.Substring(index, end - index);
                            torrc = torrc.Replace(ReplaceStr, tmpstr);
                        }
                    }
                    else
                    {
                        torrc += "Nickname ";
                        torrc += Tmp1;
                        torrc += "\r\n";
                    }
                }

                //Убирает ClientOnly, так как пользователь становится релеем.
                int i = torrc.IndexOf("ClientOnly");
                if (i != -1)
                {
                    // Becoming a relay or bridge removes the ClientOnly line's text, but its CRLF
                    // stays.
                    int end = torrc.IndexOf("\r\n", i + 1);
                    if (end > 0)
                    {
                        string ReplaceStr = torrc.Substring(i, end - i);
                        torrc = torrc.Replace(ReplaceStr, "");
                    }
                }

                // Заменяет email контакта пользователя в зависимости от найденных символов.
                string email = Properties.Settings.Default.RelayContactEmail;
                if (!string.IsNullOrWhiteSpace(email))
                {
                    if (email.IndexOf('@') != -1)
                    {
                        email = email.Replace("@", " at ");
                    }
                    if (email.IndexOf('.') != -1)
                    {
                        email = email.Replace(".", " dot ");
                    }
                }

                string tmpemail = "ContactInfo ";
                tmpemail += email;
                int index2 = torrc.IndexOf("ContactInfo");
                if (index2 != -1)
                {
                    int end = torrc.IndexOf("\r\n", index2 + 1);
                    if (end > 0)
                    {
                        string ReplaceStr = torrc.Substring(index2, end - index2);
                        torrc = torrc.Replace(ReplaceStr, tmpemail);
                    }
                }
                else
                {
                    // A blank email adds no ContactInfo line, but an existing one is still
                    // replaced with "ContactInfo " and nothing after it.
                    if (!String.IsNullOrWhiteSpace(email))
                    {
                        torrc += "ContactInfo ";
                        torrc += email;
                        torrc += "\r\n";
                    }
                }

                //Порты для ислользования, прописывая в torrc string port.
                string port = Properties.Settings.Default.RelayPort.ToString();
                // An unset port, 0, falls back to 443; the DirPort value below falls back to 9030.
                string tmpport = "ORPort ";
                if (Properties.Settings.Default.RelayPort == 0)
                {
                    port = "443";
                }
                tmpport += port;
                // ORPort and DirPort are each replaced in place or appended.
                int index3 = torrc.IndexOf("ORPort");
                if (index3 != -1)
                {
                    int end = torrc.IndexOf("\r\n", index3 + 1);
                    if (end > 0)
                    {
                        string ReplaceStr = torrc.Substring(index3, end - index3);
                        torrc = torrc.Replace(ReplaceStr, tmpport);
                    }
                }
                else
                {
                    torrc += "ORPort ";
                    torrc += port;
                    torrc += "\r\n";
                }

                string dirport = Properties.Settings.Default.RelayDirectoryPort.ToString();
                string tmpdirport = "DirPort ";
                if (Properties.Settings.Default.RelayDirectoryPort == 0)
                {
                    dirport = "9030";
                }
                tmpdirport += dirport;
                int index4 = torrc.IndexOf("DirPort");
                if (index4 != -1)
                {
                    int end = torrc.IndexOf("\r\n", index4 + 1);
                    if (end > 0)
                    {
                        string ReplaceStr = torrc.Substring(index4, end - index4);
                        torrc = torrc.Replace(ReplaceStr, tmpdirport);
                    }
                }
                else
                {
                    torrc += "DirPort ";
                    torrc += dirport;
                    torrc += "\r\n";
                }

                //Если флаг "exit" не поставлен или требуется бридж, записать ExitPolicy reject в torrc.
                if (!Properties.Settings.Default.RelayIsExit || Properties.Settings.Default.TorModeRadio == 2)
                {
                    // A non-exit relay or any bridge gets "ExitPolicy reject *:*". Replacing an
                    // existing ExitPolicy line puts this CRLF-terminated text in place of the line
                    // text, so an empty line follows it.
                    string tmpstr2 = "ExitPolicy reject *:*\r\n";
                    if (!(torrc.IndexOf("ExitPolicy reject *:*") >= 0))
                    {
                        int index5 = torrc.IndexOf("ExitPolicy");
                        if (index5 != -1)
                        {
                            int end = torrc.IndexOf("\r\n", index5 + 1);
                            if (end > 0)
                            {
                                string ReplaceStr = torrc.Substring(index5, end - index5);
                                torrc = torrc.Replace(ReplaceStr, tmpstr2);
                            }
                        }
                        else
                        {
                            torrc += "ExitPolicy reject *:*\r\n";
                        }
                    }
                }
                else if (Properties.Settings.Default.RelayIsExit == true && Properties.Settings.Default.TorModeRadio == 1)
                {
                    // For an exit relay, the first ExitPolicy line is removed, which leaves the
                    // policy to any other ExitPolicy lines or Tor's default.
                    int index5 = torrc.IndexOf("ExitPolicy");
                    if (index5 != -1)
                    {
                        int end = torrc.IndexOf("\r\n", index5 + 1);
                        if (end > 0)
                        {
                            string ReplaceStr = torrc.Substring(index5, end - index5);
                            torrc = torrc.Replace(ReplaceStr, "");
                        }
                    }
                }

                //Просчитывает и записывает значения скорости в зависимоти от степени вклада.
                string temp = Properties.Settings.Default.RelayBandwidth.ToString();
                // The text of a number is never blank, so this block always runs.
                if (!String.IsNullOrWhiteSpace(temp))
                {
                    int numtemp = Properties.Settings.Default.RelayBandwidth;
                    string tmpband1 = "RelayBandwidthRate ";
                    // Rate is one sixteenth and burst one eighth of the value × 1048576, in Int32
                    // arithmetic. 8 gives RelayBandwidthRate 524288 and RelayBandwidthBurst
                    // 1048576. Values above 2047 exceed Int32 before the division.
                    Int32 speed1 = (numtemp * 1024 * 1024 / 16);
                    Int32 speed2 = (numtemp * 1024 * 1024 / 8);
                    tmpband1 += speed1.ToString();
                    string tmpband2 = "RelayBandwidthBurst ";
                    tmpband2 += speed2.ToString();
                    int index = torrc.IndexOf("RelayBandwidthRate");
                    if (index != -1)
                    {
                        int end = torrc.IndexOf("\r\n", index + 1);
                        if (end > 0)
                        {
                            string ReplaceStr = torrc.Substring(index, end - index);
                            torrc = torrc.Replace(ReplaceStr, tmpband1);
                        }
                    }
                    else
                    {
                        torrc += tmpband1;
                        torrc += "\r\n";
                    }

                    index = torrc.IndexOf("RelayBandwidthBurst");
                    if (index != -1)
                    {
                        int end = torrc.IndexOf("\r\n", index + 1);
                        if (end > 0)
                        {
                            string ReplaceStr = torrc.Substring(index, end - index);
                            torrc = torrc.Replace(ReplaceStr, tmpband2);
                        }
                    }
                    else
                    {
                        torrc += tmpband2;
                        torrc += "\r\n";
                    }
                }
                //Присваивает новый текст в torrc в зависимости от выбранного режима.
                if (Properties.Settings.Default.TorModeRadio == 2) // Для того, чтобы оставаться бриджом, а не релеем, вносятся изменения в torrc.
                {
                    // Bridge mode sets BridgeRelay 1 and removes the DirPort line written just
                    // above. It adds PublishServerDescriptor 0 unless the address is to be
                    // distributed, in which case a "PublishServerDescriptor 0" line is removed.
                    string tmpstr2 = "BridgeRelay 1\r\n";
                    if (!(torrc.IndexOf("BridgeRelay 1") >= 0))
                    {
                        int index5 = torrc.IndexOf("BridgeRelay");
                        if (index5 != -1)
                        {
                            int end = torrc.IndexOf("\r\n", index5 + 1);
                            if (end > 0)
                            {
                                string ReplaceStr = torrc.Substring(index5, end - index5);
                                torrc = torrc.Replace(ReplaceStr, tmpstr2);
                            }
                        }
                        else
                        {
                            torrc += "BridgeRelay 1\r\n";
                        }
                    }
                    // Bridges run without a directory port, so the DirPort line is taken out
                    // again.
                    int index6 = torrc.IndexOf("DirPort");
                    if (index6 != -1)
                    {
                        int end = torrc.IndexOf("\r\n", index6 + 1);
                        if (end > 0)
                        {
                            string ReplaceStr = torrc.Substring(index6, end - index6);
                            torrc = torrc.Replace(ReplaceStr, "");
                        }
                    }
                    if (Properties.Settings.Default.RelayBridgeAddressDistribute == false)
                    {
                        string tmpstr3 = "PublishServerDescriptor 0\r\n";
                        if (!(torrc.IndexOf("PublishServerDescriptor 0") >= 0))
                        {
                            int index7 = torrc.IndexOf("PublishServerDescriptor");
                            if (index7 != -1)
                            {
                                int end = torrc.IndexOf("\r\n", index7 + 1);
                                if (end > 0)
                                {
                                    string ReplaceStr = torrc.Substring(index7, end - index7);
                                    torrc = torrc.Replace(ReplaceStr, tmpstr3);
                                }
                            }
                            else
                            {
                                torrc += "PublishServerDescriptor 0\r\n";
                            }
                        }
                    }
                    else
                    {
                        if (torrc.IndexOf("PublishServerDescriptor 0") != -1)
                        {

                            int index7 = torrc.IndexOf("PublishServerDescriptor");
                            if (index7 != -1)
                            {
                                int end = torrc.IndexOf("\r\n", index7 + 1);
                                if (end > 0)
                                {
                                    string ReplaceStr = torrc.Substring(index7, end - index7);
                                    torrc = torrc.Replace(ReplaceStr, "");
                                }
                            }
                        }
                    }
                }
                else //Удаляет из torrc настройки бриджа, так как выбран режим релея.
                {
                    // Relay mode removes the BridgeRelay and PublishServerDescriptor lines left
                    // over from bridge mode.
                    int index5 = torrc.IndexOf("BridgeRelay");
                    if (index5 != -1)
                    {
                        int end = torrc.IndexOf("\r\n", index5 + 1);
                        if (end > 0)
                        {
                            string ReplaceStr = torrc.Substring(index5, end - index5);
                            torrc = torrc.Replace(ReplaceStr, "");
                        }
                    }
                    int index7 = torrc.IndexOf("PublishServerDescriptor");
                    if (index7 != -1)
                    {
                        int end = torrc.IndexOf("\r\n", index7 + 1);
                        if (end > 0)
                        {
                            string ReplaceStr = torrc.Substring(index7, end - index7);
                            torrc = torrc.Replace(ReplaceStr, "");
                        }
                    }
                }
            }
            else
            {
                // Client mode starts again from the torrc on disk, so nothing built above is used
                // here. The trimmed text gets its final line break back, so every line ends in CRLF.
                torrc = Tor.ReadTorrc();
                torrc = torrc.Trim() + "\r\n";
                // A ClientOnly line with another value is replaced, and a missing one is appended.
                // Relay lines such as ORPort stay in the file.
                if (torrc.IndexOf("ClientOnly 1") == -1)
                {
                    int index = torrc.IndexOf("ClientOnly");
                    if (index != -1)
                    {
                        int end = torrc.IndexOf("\r\n", index + 1);
                        if (end > 0)
                        {
                            string ReplaceStr = torrc.Substring(index, end - index);
                            torrc = torrc.Replace(ReplaceStr, "ClientOnly 1");
                        }
                    }
                    else
                    {
                        torrc += "ClientOnly 1\r\n";
                    }
                }
            }
            // Written without a reload, so Tor sees the change only when it is next reloaded or
            // restarted.
            Tor.WriteTorrc(torrc);
        }


        private void SaveLogToFile(object sender, RoutedEventArgs e)
        {
            //Сохраняет лог в текстовый файл
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = "Tor_log";
            dlg.DefaultExt = ".txt";
            string tmpstr = GetTranslation("Text documents", "Tor log tab");
            tmpstr += " (.txt)|*.txt";
            dlg.Filter = tmpstr;
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                // The second argument is false, so an existing file is replaced.
                using (StreamWriter Writer = new StreamWriter(dlg.FileName, false))
                {
                    Writer.Write(tbTorLog.Text);
                }
            }
        }

        private void ClearLog(object sender, RoutedEventArgs e)
        {
            tbTorLog.Clear();
        }

        /// <summary>
        /// Starts tor.exe from the Tor folder under the program's folder, using the per-user torrc,
        /// after ending any running process named tor. Standard output and error are read
        /// asynchronously, and each line goes to TorOutputDataReceived or TorErrorDataReceived on a
        /// reader thread. A missing tor.exe only shows a message, and the window stays in its
        /// waiting state.
        /// </summary>
        private void LaunchTor()
        {
            //Путь, аргументы и проверка наличия Tor на компьютере
            StringBuilder processPath = new StringBuilder();
            // The constructor set the current directory to the program's folder, so this finds the
            // bundled Tor.
            processPath.Append(System.IO.Directory.GetCurrentDirectory());
            processPath.Append(@"\Tor\tor.exe");

            if (!File.Exists(processPath.ToString()))
            {
                MessageBox.Show(GetTranslation("Tor not found", "Messages"));
                return;
            }
            // On the first start there is no torrc yet, and Tor can't start without one.
            if (!File.Exists(Tor.TorrcPath))
            {
                Tor.WriteTorrc(Tor.DefaultTorrc);
            }
            StringBuilder Args = new StringBuilder();
            // Gives -f and the torrc path in the per-user folder, quoted so a space in the path
            // survives.
            Args.Append(" -f \"");
            Args.Append(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            Args.Append("\\Mask Surf Everything\\torrc\"");

            //Если уже запущен другой Tor, он закрывается. 
            //Данное действие выполняется для использования актуального торрц.
            List<String> processesToKill = new List<String>();
            processesToKill.Add("tor");
            IEnumerable<Process> runningTor = Process.GetProcesses().Where(p => processesToKill.Contains(p.ProcessName));
            foreach (Process s in runningTor)
            {
                s.Kill();
            }
            //Запуск Tor со скрытым окном и перенаправлением вывода в лог.
            Process torProcess = Process.Start(new ProcessStartInfo()
            {
                FileName = processPath.ToString(),
                Arguments = Args.ToString(),
                // Required to be set false if you redirect stdin/out/err
                UseShellExecute = false,
                // Required to be TRUE if you want to hide the window of that process
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            try
            {
                // The handlers are attached before reading starts, so the first lines reach them.
                torProcess.EnableRaisingEvents = true;
                torProcess.OutputDataReceived += new DataReceivedEventHandler(TorOutputDataReceived);
                torProcess.ErrorDataReceived += new DataReceivedEventHandler(TorErrorDataReceived);
                torProcess.BeginErrorReadLine();
                torProcess.BeginOutputReadLine();
            }
            finally
            {
                // Kept, not disposed: disposing the process would end the reading of its output.
                TorProcess = torProcess;
            }
        }

        /// <summary>
        /// Handles one line of Tor's standard output on a reader thread. On bootstrap completion it
        /// ends the waiting state and starts the IP check. On exit-selection failures it drops
        /// ExcludeNodes and reloads, and on an invalid exit list it drops ExcludeNodes and shuts
        /// down. Every line is then added to the log box, and to the waiting box while waiting. A
        /// null line at the end of the stream adds only a line break.
        /// </summary>
        private void TorOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            //Обработка всех конкретных выходящих сообщений в логе.
            strTorLogEntry.Clear();
            strTorLogEntry.AppendLine(e.Data);
            // The waiting state ends on the line containing "Bootstrapped 100%" (older Tor prints
            // "Bootstrapped 100%: Done", Tor 0.4 "Bootstrapped 100% (done): Done"). Until then,
            // the buttons disabled by SetWaitingState stay disabled.
            if (strTorLogEntry.ToString().Contains("Bootstrapped 100%"))
            {
                // A new 300000 ms timer is created for each such line. CheckTrueIP runs once now
                // and then every five minutes on a pool thread.
                this.Dispatcher.Invoke(() => { RemoveWaitingState(); });
                this.Dispatcher.Invoke(() =>
                {
                    CheckTrueIP(null, null);   //Проверяет IP и показывает его в заголовке окна. 
                    System.Timers.Timer CheckTrueIPTimer = new System.Timers.Timer(300000); //запускает таймер проверки ip каждые 5 минут
                    CheckTrueIPTimer.Elapsed += new ElapsedEventHandler(CheckTrueIP);
                    CheckTrueIPTimer.AutoReset = true;
                    CheckTrueIPTimer.Enabled = true;
                });
            }

            //Если Tor не может выбрать exit, удаляем ExcludeNodes из torrc и перезагружаем конфигурацию.
            if (strTorLogEntry.ToString().Contains("No specified exit routers seem to be running, and StrictNodes is set: can't choose an exit.") || strTorLogEntry.ToString().IndexOf("failed to choose an exit server", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                //remove ExcludeNodes
                StringBuilder strTorrc = new StringBuilder();
                // Only the ExcludeNodes line and its CRLF are removed; ExitNodes and StrictNodes
                // stay.
                strTorrc.Append(Tor.ReadTorrc());
                int index = strTorrc.ToString().IndexOf("ExcludeNodes");
                if (index != -1)
                {
                    int end = strTorrc.ToString().IndexOf("\r\n", index);
                    if (end > 0)
                    {
                        strTorrc.Remove(index, (end - index) + 2);
                    }
                }
                Tor.WriteTorrc(strTorrc.ToString());
                Tor.SendReload();
            }
            //Если список exit'ов невалиден, удаляем ExcludeNodes и просим перезапустить программу
            if (strTorLogEntry.ToString().Contains("Failed to parse/validate config: Invalid exit list "))
            {
                //remove ExcludeNodes
                StringBuilder strTorrc = new StringBuilder();
                // The same removal as above but with no reload, because the app is about to shut
                // down and asks for a restart.
                strTorrc.Append(Tor.ReadTorrc());
                int index = strTorrc.ToString().IndexOf("ExcludeNodes");
                if (index != -1)
                {
                    int end = strTorrc.ToString().IndexOf("\r\n", index);
                    if (end > 0)
                    {
                        strTorrc.Remove(index, (end - index) + 2);
                    }
                }
                Tor.WriteTorrc(strTorrc.ToString());
                // The message box blocks this reader thread until it is closed; the shutdown
                // follows.
                MessageBox.Show("Restart");
                // Shutdown belongs to the UI thread; this handler runs on the thread reading Tor's output.
                this.Dispatcher.Invoke(() => { Application.Current.Shutdown(); });
            }
            // Invoke runs the lambda before returning, so the shared builder still holds this line
            // when it is read.
            this.Dispatcher.Invoke(() =>
            {
                tbTorLog.Text += strTorLogEntry.ToString();
            });
            if (IsWaitingState)
            {
                //Показывает последние сообщения Tor в окне ожидания.
                this.Dispatcher.Invoke(() =>
                {
                    tbWaitingState.Text += strTorLogEntry.ToString();
                });
            }
        }

        /// <summary>
        /// Error lines get an "Error: " prefix and go to the app log and the log boxes. Empty or
        /// null lines are ignored.
        /// </summary>
        private void TorErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                strTorLogEntry.Clear();
                strTorLogEntry.Append("Error: ");
                strTorLogEntry.AppendLine(e.Data);
                // Written to the app log before the UI update, so the error is recorded even if
                // the window is busy.
                App.WriteToLog("Tor error: " + e.Data);
                this.Dispatcher.Invoke(() =>
                {
                    tbTorLog.Text += strTorLogEntry.ToString();
                });
                if (IsWaitingState)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        tbWaitingState.Text += strTorLogEntry.ToString();
                    });
                }
            }
        }

        /// <summary>
        /// Marks the waiting state, shows the wait icon, disables the buttons that need Tor, and
        /// shows the box where Tor's lines appear. It must run on the UI thread; ChangeIPThread
        /// reaches it through the dispatcher.
        /// </summary>
        public void SetWaitingState()
        {
            IsWaitingState = true;
            SetAnonymityStatus(AnonymityStatus.Wait);
            btnTestIP.IsEnabled = false;
            btnChangeIP.IsEnabled = false;
            btnAddProgram.IsEnabled = false;
            btnRemoveProgram.IsEnabled = false;
            btnGetCountriesList.IsEnabled = false;
            rbtnListModeInclude.IsEnabled = false;
            rbtnListModeExclude.IsEnabled = false;
            btnAddCountry.IsEnabled = false;
            btnRemoveCountry.IsEnabled = false;
            btnApplyCountriesList.IsEnabled = false;
            btnCancelCountriesList.IsEnabled = false;
            btnSelectSpeedSettings.IsEnabled = false;
            btnCancelSpeedSettings.IsEnabled = false;
            btnApply.IsEnabled = false;
            btnGetNetworkInfo.IsEnabled = false;
            tbWaitingState.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Undoes SetWaitingState. It enables the same buttons, binds the program list again,
        /// clears and hides the waiting box, and shows the OK icon.
        /// </summary>
        public void RemoveWaitingState()
        {
            IsWaitingState = false;
            btnTestIP.IsEnabled = true;
            btnChangeIP.IsEnabled = true;
            btnAddProgram.IsEnabled = true;
            btnRemoveProgram.IsEnabled = true;
            btnGetCountriesList.IsEnabled = true;
            rbtnListModeInclude.IsEnabled = true;
            rbtnListModeExclude.IsEnabled = true;
            btnAddCountry.IsEnabled = true;
            btnRemoveCountry.IsEnabled = true;
            btnApplyCountriesList.IsEnabled = true;
            btnCancelCountriesList.IsEnabled = true;
            btnSelectSpeedSettings.IsEnabled = true;
            btnCancelSpeedSettings.IsEnabled = true;
            btnApply.IsEnabled = true;
            btnGetNetworkInfo.IsEnabled = true;
            lcPrograms.ItemsSource = ProgramsCollection;
            tbWaitingState.Clear();
            // Invoke called from the UI thread itself runs the lambda at once, so these steps work
            // from either thread.
            this.Dispatcher.Invoke(() => { tbWaitingState.Clear(); });
            this.Dispatcher.Invoke(() => { tbWaitingState.Visibility = System.Windows.Visibility.Collapsed; });
            SetAnonymityStatus(AnonymityStatus.OK);
        }

        /// <summary>
        /// Loads the matching icon from the assembly's embedded resources and converts it into an
        /// image source for imgTorStatus.
        /// </summary>
        private void SetAnonymityStatus(AnonymityStatus Status)
        {
            switch (Status)
            {
                case AnonymityStatus.OK:
                    {
                        Assembly thisExe;
                        thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                        System.IO.Stream file = thisExe.GetManifestResourceStream("RENVOBEX.Resources.AnonymityStatusOK.ico");
                        System.Drawing.Icon icon = new System.Drawing.Icon(file);
                        imgTorStatus.Source = IconUtilities.ToImageSource(icon);
                        break;
                    }
                case AnonymityStatus.Wait:
                    {
                        Assembly thisExe;
                        thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                        System.IO.Stream file = thisExe.GetManifestResourceStream("RENVOBEX.Resources.AnonymityStatusWait.ico");
                        System.Drawing.Icon icon = new System.Drawing.Icon(file);
                        imgTorStatus.Source = IconUtilities.ToImageSource(icon);
                        break;
                    }
                case AnonymityStatus.Broken:
                    {
                        Assembly thisExe;
                        thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                        System.IO.Stream file = thisExe.GetManifestResourceStream("RENVOBEX.Resources.AnonymityStatusError.ico");
                        System.Drawing.Icon icon = new System.Drawing.Icon(file);
                        imgTorStatus.Source = IconUtilities.ToImageSource(icon);
                        break;
                    }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //При закрытии окна сохраняет настройки.
            Properties.Settings.Default.Save();
            if (bShutDownAtStart)
            {
                return;
            }

            //Завершение работы анонимного Tor`а и NetFilter.
            List<String> processesToKill = new List<String>();
            processesToKill.Add("tor");
            IEnumerable<Process> runningTor = Process.GetProcesses().Where(p => processesToKill.Contains(p.ProcessName));
            foreach (Process s in runningTor)
            {
                s.Kill();
            }
            // nf_free pairs with nf_init in the constructor and runs on every close past the start
            // checks, whether or not nf_init succeeded.
            NFAPI.nf_free();
        }

        /// <summary>
        /// Returns false, after a message, when the file name after the last backslash exactly
        /// matches one of a fixed list of file-sharing clients, and true otherwise. The comparison
        /// is case-sensitive, so a name that differs only in letter case passes.
        /// </summary>
        private bool CheckProgramsExceptionList(string strProgramPath)
        {
            //Проверка программ, не поддерживаемых в анонимном режиме.
            //Uncompatible software check
            String tmpstr;
            string err_title = GetTranslation("Warning", "Common");
            int i = strProgramPath.LastIndexOf('\\');
            // Takes everything after the last backslash; a path with none is used whole.
            tmpstr = strProgramPath.Substring(i + 1);
            if (tmpstr == "uTorrent.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "BitComet.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "BitLord.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "BitSpirit.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "BitThief.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "BitTorrent.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "btdownloadheadless.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "Azureus.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "Halite.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "LimeWire.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "Miro.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "MP3Rocket.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "Shareaza.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "tixati_Windows.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "swapper.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "OneSwarm.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "tribler.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }
            if (tmpstr == "emule.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }

            if (tmpstr == "Phex.exe")
            {
                MessageBox.Show(GetTranslation("Not supported p2p", "Messages"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Downloads two version files into the per-user folder. It reads the latest app version
        /// and download link from one, and this Tor version's status from the other, deletes both,
        /// and shows the update window when the app version differs. It runs on the UI thread at
        /// idle priority, so the window waits while the downloads run.
        /// </summary>
        private void CheckUpdates()
        {
            string log_user_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            log_user_path += "\\Mask Surf Everything\\";
            string GlobalVersionPath = log_user_path;
            const String UpdateVersionPath = "http://updates.example/version/RENVOBEX.xml";
            GlobalVersionPath += "RENVOBEX.xml";
            string TorVersionPath = log_user_path;
            const String TorUpdateVersionPath = "http://updates.example/version/Tor.xml";
            TorVersionPath += "Tor.xml";

            WebClient webClient = new WebClient();
            // A failed download throws out of this method before the files are read or deleted.
            webClient.DownloadFile(UpdateVersionPath, GlobalVersionPath);
            webClient.DownloadFile(TorUpdateVersionPath, TorVersionPath);

            XmlDocument doc = new XmlDocument();
            doc.Load(GlobalVersionPath);
            string latest_ver_value = "", latest_dwl_value = "";
            XmlNodeList xnl;
            try
            {
                xnl = doc.DocumentElement.ChildNodes;
                foreach (XmlNode xn in xnl)
                {
                    // Entries are matched on their "name" attribute. If a name appears twice, the
                    // later entry wins.
                    string Latest_version = xn.Attributes["name"].Value;
                    if (Latest_version == "Latest version")
                    {
                        latest_ver_value = xn.Attributes["value"].Value;
                    }
                    if (Latest_version == "Latest download link")
                    {
                        latest_dwl_value = xn.Attributes["value"].Value;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }

            // The same XmlDocument is reused; Load replaces its content with the Tor file.
            doc.Load(TorVersionPath);
            string TorUptodateStatus = "";

            try
            {
                // The Tor entries are read from the first child of the root. The entry whose
                // number equals App.TorVersion gives the status.
                XmlNode xn = doc.DocumentElement.FirstChild;
                xnl = xn.ChildNodes;

                foreach (XmlNode xnChild in xnl)
                {
                    string TorVersion = xnChild.Attributes["number"].Value;
                    if (TorVersion == App.TorVersion)
                    {
                        TorUptodateStatus = xnChild.Attributes["status"].Value;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }

            // Both files are deleted once read, whether or not their entries were found.
            File.Delete(GlobalVersionPath);
            File.Delete(TorVersionPath);

            // With no latest version read, nothing is shown.
            if (String.IsNullOrWhiteSpace(latest_ver_value))
            {
                return;
            }
            else
            {
                // Versions are compared as strings for equality, so any value other than
                // App.AppVersion opens the update window.
                if (App.AppVersion == latest_ver_value)
                {
                    return;
                }
                else
                {
                    UpdateWindow UpdWnd = new UpdateWindow();
                    UpdWnd.tbUpdateRENVOBEXCurVer.Text = App.AppVersion;
                    UpdWnd.tbUpdateRENVOBEXLatestVer.Text = latest_ver_value;
                    UpdWnd.tbUpdateTorVersion.Text = App.TorVersion;
                    // An obsolete Tor makes the update required and ignores the don't-show choice.
                    // Otherwise the update is optional and is skipped when that checkbox is
                    // already checked on the new window.
                    if (TorUptodateStatus == "obsolete")
                    {
                        UpdWnd.tbUpdateTorStatus.Text = GetTranslation("obsolete", "Update dialog");
                        UpdWnd.tbUpdateTorStatus.Foreground = Brushes.Red;
                        UpdWnd.tbUpdateTorVersion.Foreground = Brushes.Red;
                        UpdWnd.tbUpdateRENVOBEXCurVer.Foreground = Brushes.Red;
                        UpdWnd.tbUpdateMessage.Text = GetTranslation("Required update", "Update dialog");
                    }
                    else
                    {
                        if (UpdWnd.cbNotShowOptionalUpdates.IsChecked == true)
                        {
                            UpdWnd.Close();
                            return;
                        }
                        UpdWnd.tbUpdateTorStatus.Text = GetTranslation("normal", "Update dialog");
                        UpdWnd.tbUpdateTorStatus.Foreground = Brushes.ForestGreen;
                        UpdWnd.tbUpdateMessage.Text = GetTranslation("Optional update", "Update dialog");
                    }
                    // The download link is shown as text in the window, and the window is shown
                    // without blocking.
                    UpdWnd.tbUpdateDownloadLatestLink.Text = latest_dwl_value;
                    UpdWnd.Show();
                }

            }
        }

        /// <summary>
        /// Runs on a background thread for one process name. It polls every 50 ms until a process
        /// with that name exists, ignoring case, and marks for Tor each id not yet in
        /// AnonymizedProcess. It then keeps polling and marking new ones until none are left, and
        /// finally removes the ids it saw from AnonymizedProcess. If the program never starts, the
        /// first loop keeps polling until the app ends.
        /// </summary>
        public void ProcessScanner(object data)
        {
            //Анонимизирует все процессы программы с именем ProcessName по их идентификаторам.
            List<Int32> AnonTmp = new List<Int32>();
            string ProcessName = (string)data;
            int countAnonProcesses = 0;
            do
            {
                Process[] processes = Process.GetProcesses();
                // string.Compare with true ignores case, so "App" and "app" match.
                IEnumerable<Process> AnonProcesses = processes.Where(p => string.Compare(ProcessName, p.ProcessName, true) == 0);
                countAnonProcesses = AnonProcesses.Count();
                if (countAnonProcesses > 0)
                {
                    foreach (Process anonProcess in AnonProcesses)
                    {
                        Process p = anonProcess;
                        if (AnonymizedProcess.IndexOf(p.Id) == -1)
                        {
                            this.EventHandler.TorrifyProcess((uint)p.Id);
                            AnonymizedProcess.Add(p.Id);
                        }
                        // AnonTmp records every id this scanner saw, so only those are removed
                        // from AnonymizedProcess at the end.
                        if (AnonTmp.IndexOf(p.Id) == -1)
                        {
                            AnonTmp.Add(p.Id);
                        }
                    }
                }
                Thread.Sleep(50); //50MS ждем обработку в драйвере
            } while (countAnonProcesses == 0 );

            //check for program running
            while (true)
            {
                Process[] processes = Process.GetProcesses();
                IEnumerable<Process> AnonProcesses = processes.Where(p => string.Compare(ProcessName, p.ProcessName, true) == 0);
                // Once no process of that name is left, the ids are dropped and the thread ends.
                if (AnonProcesses.Count() == 0)
                {
                    for (int i = 0; i < AnonTmp.Count(); i++)
                    {
                        int index = AnonymizedProcess.IndexOf(AnonTmp.ElementAt(i));
                        if (index != -1)
                        {
                            AnonymizedProcess.RemoveAt(index);
                        }
                    }
                    break;
                }
                else
                {
                    foreach (Process anonProcess in AnonProcesses)
                    {
                        Process p = anonProcess;
                        if (AnonymizedProcess.IndexOf(p.Id) == -1)
                        {
                            this.EventHandler.TorrifyProcess((uint)p.Id);
                            AnonymizedProcess.Add(p.Id);
                        }
                        if (AnonTmp.IndexOf(p.Id) == -1)
                        {
                            AnonTmp.Add(p.Id);
                        }
                    }
                }
                Thread.Sleep(50); //50MS ждем обработку в драйвере

            }
        }

        /// <summary>
        /// Lets the top-row digits, the number-pad digits, Backspace and Delete through. Every
        /// other key is marked handled, so the box does not receive it.
        /// </summary>
        private void RelayPort_KeyPressed(object sender, KeyEventArgs e)
        {
            //Type the number with buttons on board or numpad
            string tmpstr = e.Key.ToString();
            if (tmpstr == "D0" || tmpstr == "D1" || tmpstr == "D2" || tmpstr == "D3" || tmpstr == "D4" || tmpstr == "D5" || tmpstr == "D6" || tmpstr == "D7" || tmpstr == "D8" || tmpstr == "D9"
                || tmpstr == "Back" || tmpstr == "Delete"
                || tmpstr == "NumPad0" || tmpstr == "NumPad1" || tmpstr == "NumPad2" || tmpstr == "NumPad3" || tmpstr == "NumPad4" || tmpstr == "NumPad5" || tmpstr == "NumPad6" || tmpstr == "NumPad7" || tmpstr == "NumPad8" || tmpstr == "NumPad9")
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The same key filter, for the directory port box.
        /// </summary>
        private void DirectoryPort_KeyPressed(object sender, KeyEventArgs e)
        {
            //Type the number with buttons on board or numpad
            string tmpstr = e.Key.ToString();
            if (tmpstr == "D0" || tmpstr == "D1" || tmpstr == "D2" || tmpstr == "D3" || tmpstr == "D4" || tmpstr == "D5" || tmpstr == "D6" || tmpstr == "D7" || tmpstr == "D8" || tmpstr == "D9"
                || tmpstr == "Back" || tmpstr == "Delete"
                || tmpstr == "NumPad0" || tmpstr == "NumPad1" || tmpstr == "NumPad2" || tmpstr == "NumPad3" || tmpstr == "NumPad4" || tmpstr == "NumPad5" || tmpstr == "NumPad6" || tmpstr == "NumPad7" || tmpstr == "NumPad8" || tmpstr == "NumPad9")
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Asks Tor for its external address and shows it as "IP:port fingerprint", ready to use as
        /// a bridge line. A reply of exactly "551 Address unknown" shows a translated note instead.
        /// "250-address=A.B.C.D\r\n250 OK\r\n" is cut at "250 OK", loses its 12-character prefix
        /// and its line break, and becomes "A.B.C.D".
        /// </summary>
        private void GetBridgeAddress()
        {
            //Получает адрес моста
            string BridgeIP = Tor.SendSignal("GETINFO address\r\n");
            if (BridgeIP == "551 Address unknown")
            {
                tbBridgeAddress.Text = GetTranslation("IP address unknown", "Contribution tab");
            }
            else
            {
                int index = BridgeIP.IndexOf("250 OK");
                if (index != -1)
                {
                    BridgeIP = BridgeIP.Remove(index, BridgeIP.Length - index);
                }
                index = BridgeIP.IndexOf("250-address=");
                if (index != -1)
                {
                    BridgeIP = BridgeIP.Remove(0, 12);
                }
                // Drops anything up to an "=" left over when the reply did not start with the
                // expected prefix.
                index = BridgeIP.IndexOf("=");
                if (index != -1)
                {
                    BridgeIP = BridgeIP.Remove(0, index + 1);
                }
                index = BridgeIP.IndexOf("\r\n");
                if (index != -1)
                {
                    BridgeIP = BridgeIP.Replace("\r\n", "");
                }

                // The port is the saved relay port as text, with a single space after it before
                // the fingerprint.
                StringBuilder BridgeAddress = new StringBuilder();
                BridgeAddress.Append(BridgeIP);
                BridgeAddress.Append(":");


                string Port = Properties.Settings.Default.RelayPort.ToString();
                if (Port == "-1")
                {
                    return;
                }
                BridgeAddress.Append(Port);
                BridgeAddress.Append(" ");

                String BridgeFingerprint = "";
                StringBuilder fingerprintPath = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                // The fingerprint file holds the nickname, a space and the fingerprint. Everything
                // after the first space is appended, including any trailing line break.
                fingerprintPath.Append(@"\Tor\fingerprint");             
                try
                {
                    using (StreamReader streamReader = new StreamReader(fingerprintPath.ToString()))
                    {
                        BridgeFingerprint = streamReader.ReadToEnd();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("The file could not be read:");
                    Console.WriteLine(e.Message);
                }
                index = BridgeFingerprint.IndexOf(" ");
                if (index != -1)
                {
                    BridgeFingerprint = BridgeFingerprint.Remove(0, index + 1);
                    BridgeAddress.Append(BridgeFingerprint);
                }

                tbBridgeAddress.Text = BridgeAddress.ToString();
            }
        }

        //Инициализация доп-вкладыша network

        private void btnGetNetworkInfo_Click(object sender, RoutedEventArgs e)
        {
            //кнопка подсчёта и покаказа данных о сетях Тор
            //перед получением данных показываем ползунок
            Duration duration = new Duration(TimeSpan.FromSeconds(20));
            // Starts an endless animation and a 2-second timer that polls ShowNetworkMapData, then
            // requests the map. The timer keeps ticking after the map has been shown, and each
            // tick does nothing until bNetworkMapUpdated is set again.
            DoubleAnimation doubleAnimation = new DoubleAnimation(100, duration);
            doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
            pbNetworkInfo.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, doubleAnimation);
            NetworkDataTimer = new System.Timers.Timer(2000);
            NetworkDataTimer.Elapsed += new System.Timers.ElapsedEventHandler(ShowNetworkMapData);
            NetworkDataTimer.AutoReset = true;
            NetworkDataTimer.Enabled = true;
            //получаем список узлов сети tor
            Tor.GetNetworkMap();

            GC.KeepAlive(NetworkDataTimer); /*Use the timer object so that GC doesn't collect it*/

        }

        /// <summary>
        /// Rebuilds the detail rows for the selected relay: name, IP, port, uptime, platform and
        /// bandwidth, then country, accept and, for exits only, reject when present. A blank row
        /// and a "Flags" row follow, then one "+" row per flag that is set. Nothing happens when
        /// the selection is cleared.
        /// </summary>
        private void dgNetworkMap_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            //при выборе узла из списка сетей
            //вывод его свойств в меню RelayDetails (dgRelayDetails)
            if (dgNetworkMap.SelectedIndex < 0)
            {
            }
            else
            {
                Router r = (Router)dgNetworkMap.SelectedItem;
                CurrentRouter.Clear();
                CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Relay name", "Network tab"), Value = r.Name });
                CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("IP address", "Network tab"), Value = r.IP });
                CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Port", "Proxy page"), Value = r.Port.ToString() });
                StringBuilder upt = new StringBuilder();

                // Days and hours appear only when non-zero, minutes always. 2 days, 0 hours and 5
                // minutes gives "2 days 5" followed directly by the minutes word.
                if (r.Uptime.Days > 0)
                {
                    upt.Append(r.Uptime.Days);
                    upt.Append(" ");
                    upt.Append(GetTranslation("days", "Network tab"));
                    upt.Append(" ");
                }

                if (r.Uptime.Hours > 0)
                {
                    upt.Append(r.Uptime.Hours);
                    upt.Append(" ");
                    upt.Append(GetTranslation("hours", "Network tab"));
                    upt.Append(" ");
                }
                upt.Append(r.Uptime.Minutes);
                upt.Append(GetTranslation("minutes", "Network tab"));

                CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Uptime", "Network tab"), Value = upt.ToString() });
                CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Platform", "Network tab"), Value = r.Platform });

                string bandWidth = r.DisplayBandwidth.ToString();
                bandWidth += " ";
                bandWidth += GetTranslation("KB/s", "Network tab");
                CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Bandwidth", "Contribution tab"), Value = bandWidth });
                if(!String.IsNullOrWhiteSpace(r.Country))
                {
                    CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Country", "Country selection tab"), Value = r.Country });
                }
                if (!String.IsNullOrWhiteSpace(r.Accept))
                {
                    CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Accept", "Network tab"), Value = r.Accept });
                }
                if (!String.IsNullOrWhiteSpace(r.Reject) && r.IsExit)
                {
                    CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Reject", "Network tab"), Value = r.Reject });
                }
                // A blank separator row sits between the properties and the flags.
                CurrentRouter.Add(new RouterDetailsEntry() { Name = "", Value = "" });
                CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Flags", "Network tab"), Value = "" });

                if (r.IsExit)
                {
                    CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Exit", "Menu"), Value = "+" });
                }
                if (r.IsStable)
                {
                    CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Stable", "Network tab"), Value = "+" });
                }
                if (r.IsValid)
                {
                    CurrentRouter.Add(new RouterDetailsEntry() { Name = GetTranslation("Valid", "Network tab"), Value = "+" });
                }

                dgRelayDetails.Items.Refresh();
            }

        }

        /// <summary>
        /// Timer handler on a pool thread. Once bNetworkMapUpdated is set, it stops the animation,
        /// refreshes the grid, refills the country filter with the sorted relay countries and shows
        /// the totals. Sums are divided by 1024 and labelled MB/s. Load is (total − free −
        /// overload) × 100 / total, where overload is the sum of negative free values. Total 1000,
        /// free 300 and overload −50 give 75%.
        /// </summary>
        public void ShowNetworkMapData(object source, ElapsedEventArgs e)
        {
            //Выводит данные о сетях Тор
            //function called by timer
            if (bNetworkMapUpdated == true)
            {
                this.Dispatcher.Invoke(() => { pbNetworkInfo.Value = 100; pbNetworkInfo.BeginAnimation(ProgressBar.ValueProperty, null); }); //Чистый кружочек
                this.Dispatcher.Invoke(() => { dgNetworkMap.Items.Refresh(); });  //Обновить
                this.Dispatcher.Invoke(() => { cbRelaysCountry.Items.Clear(); });
                this.Dispatcher.Invoke(() => { cbRelaysCountry.Items.Add(GetTranslation("All", "Common")); });

                int countriescount = Tor.AllRoutersCountries.Count;
                // Sorts Tor.AllRoutersCountries in place before the items are added.
                Tor.AllRoutersCountries.Sort();
                for (int i = 0; i < countriescount; i++)
                {
                    string tmpc = Tor.AllRoutersCountries[i];
                    this.Dispatcher.Invoke(() => { cbRelaysCountry.Items.Add(tmpc); });
                }

                // The saved country filter, or "All", is selected again after the list has been
                // refilled.
                this.Dispatcher.Invoke(() => {

                    if(string.IsNullOrWhiteSpace(Properties.Settings.Default.NetworkFiltersCountry))
                    {
                        cbRelaysCountry.Text = GetTranslation("All", "Common");
                    }
                    else
                    {
                        cbRelaysCountry.Text = Properties.Settings.Default.NetworkFiltersCountry;
                        
                    }
                });

                StringBuilder show = new StringBuilder();
                show.Append(GetTranslation("Relays total", "Network tab"));
                show.Append(" ");
                show.Append(Tor.NetworkMap.Count.ToString());
                this.Dispatcher.Invoke(() => { TotalNetworkRouters.Content = show.ToString(); });

                IEnumerable<Router> ExitRelays = Tor.NetworkMap.Where(router => router.IsExit);
                show.Clear();
                show.Append(GetTranslation("Exit relays total", "Network tab"));
                show.Append(" ");
                show.Append(ExitRelays.Count().ToString());
                this.Dispatcher.Invoke(() => { TotalNetworkExits.Content = show.ToString(); });

                show.Clear();
                show.Append(GetTranslation("Average bandwidth total", "Network tab"));
                show.Append(" ");
                ulong totalBandWidth = 0;

                // Average bandwidth is summed into an unsigned total. Free bandwidth is summed
                // into signed totals, so negative values can be collected separately as overload.
                foreach (Router r in Tor.NetworkMap)
                {
                    totalBandWidth += r.DisplayBandwidth;
                }
                totalBandWidth = totalBandWidth / 1024;
                show.Append(totalBandWidth.ToString());
                show.Append(" ");
                show.Append(GetTranslation("MB/s", "Network tab"));
                this.Dispatcher.Invoke(() => { TotalNetworkBandwidth.Content = show.ToString(); });

                show.Clear();
                show.Append(GetTranslation("Free bandwdth total", "Network tab"));
                show.Append(" ");
                long totalBandWidthFree = 0;

                foreach (Router r in Tor.NetworkMap)
                {
                    if (r.DisplayBandwidthFree > 0)
                    {
                        totalBandWidthFree += r.DisplayBandwidthFree;
                    }
                }
                totalBandWidthFree = totalBandWidthFree / 1024;
                show.Append(totalBandWidthFree.ToString());
                show.Append(" ");
                show.Append(GetTranslation("MB/s", "Network tab"));
                this.Dispatcher.Invoke(() => { TotalNetworkBandwidthFree.Content = show.ToString(); });

                show.Clear();
                show.Append(GetTranslation("Relays overload total", "Network tab"));
                show.Append(" ");
                long totalBandWidthOverload = 0;

                foreach (Router r in Tor.NetworkMap)
                {
                    if (r.DisplayBandwidthFree < 0)
                    {
                        totalBandWidthOverload += r.DisplayBandwidthFree;
                    }
                }
                totalBandWidthOverload = totalBandWidthOverload / 1024;
                // Overload is negative, so its absolute value is shown.
                show.Append(Math.Abs(totalBandWidthOverload).ToString());
                show.Append(" ");
                show.Append(GetTranslation("MB/s", "Network tab"));
                this.Dispatcher.Invoke(() => { TotalNetworkOverload.Content = show.ToString(); });

                show.Clear();
                show.Append(GetTranslation("Network load total", "Network tab"));
                show.Append(" ");
                long totalBandWidthLoad = (Convert.ToInt64(totalBandWidth) - totalBandWidthFree - totalBandWidthOverload) * 100 / Convert.ToInt64(totalBandWidth);
                show.Append(totalBandWidthLoad.ToString());
                show.Append("%");
                this.Dispatcher.Invoke(() => { TotalNetworkLoad.Content = show.ToString(); });


                // Cleared so later ticks skip the work until a new map is flagged.
                bNetworkMapUpdated = false;
            }
        }

        /// <summary>
        /// Each tick starts a new ChangeIPThread from the timer's pool thread.
        /// </summary>
        public void AutoChangeIP(object source, ElapsedEventArgs e)
        {
            new Thread(ChangeIPThread) { Name = "AutoChangeIP thread" }.Start();
        }

        /// <summary>
        /// Saves and applies the relay filters: DisplayBandwidth must lie from the lower to the
        /// upper bound, and a country other than "All" must match exactly. From 100 to 500 keeps
        /// relays with 100 ≤ DisplayBandwidth ≤ 500. With "All" and a lower bound at or above the
        /// upper one, nothing is filtered and the grid stays as it is. A bound that is not a whole
        /// number makes Convert.ToUInt32 throw.
        /// </summary>
        private void btnNetworkInfoFltersApply_Click(object sender, RoutedEventArgs e)
        {
            //кнопка применения фильтров
            uint BandwidthFrom = 0, BandwidthTo = 0;
            string country;
            country = cbRelaysCountry.Text;
            if (!string.IsNullOrWhiteSpace(cbBandwidthFrom.Text))
            {
                BandwidthFrom = Convert.ToUInt32(cbBandwidthFrom.Text);
                Properties.Settings.Default.NetworkFiltersBandwidthFrom = Convert.ToUInt32(cbBandwidthFrom.Text);
            }
            if (!string.IsNullOrWhiteSpace(cbBandwidthTo.Text))
            {
                BandwidthTo = Convert.ToUInt32(cbBandwidthTo.Text);
                Properties.Settings.Default.NetworkFiltersBandwidthTo = Convert.ToUInt32(cbBandwidthTo.Text);
            }
            Properties.Settings.Default.NetworkFiltersCountry = country;
            Properties.Settings.Default.Save();
            // This early return applies only to "All"; with a country chosen, the filter still
            // runs and may leave no rows.
            if ((country == GetTranslation("All", "Common")) && ((BandwidthFrom == BandwidthTo) || (BandwidthFrom > BandwidthTo)))
            {
                return;
            }
            if (country != GetTranslation("All", "Common"))
            {
                Tor.NetworkMapFiltered = Tor.NetworkMap.Where(router => router.Country == country && router.DisplayBandwidth >= BandwidthFrom && router.DisplayBandwidth <= BandwidthTo).ToList();
            }
            else
            {
                Tor.NetworkMapFiltered = Tor.NetworkMap.Where(router => router.DisplayBandwidth >= BandwidthFrom && router.DisplayBandwidth <= BandwidthTo).ToList();
            }
            // The grid now shows a separate list, and btnNetworkInfoFltersClear_Click puts
            // Tor.NetworkMap back.
            dgNetworkMap.ItemsSource = Tor.NetworkMapFiltered;
            dgNetworkMap.Items.Refresh();
            StringBuilder show2 = new StringBuilder();
            show2.Append(GetTranslation("Relays total", "Network tab"));
            show2.Append(" ");
            show2.Append(Tor.NetworkMapFiltered.Count.ToString());
            TotalNetworkRouters.Content = show2.ToString();

            IEnumerable<Router> ExitRelays = Tor.NetworkMapFiltered.Where(router => router.IsExit);
            show2.Clear();
            show2.Append(GetTranslation("Exit relays total", "Network tab"));
            show2.Append(" ");
            show2.Append(ExitRelays.Count().ToString());
            TotalNetworkExits.Content = show2.ToString();

            show2.Clear();
            show2.Append(GetTranslation("Average bandwidth total", "Network tab"));
            show2.Append(" ");
            ulong totalBandWidth = 0;
            foreach (Router r in Tor.NetworkMapFiltered)
            {
                totalBandWidth += r.DisplayBandwidth;
            }
            totalBandWidth = totalBandWidth / 1024;
            show2.Append(totalBandWidth.ToString());
            show2.Append(" ");
            show2.Append(GetTranslation("MB/s", "Network tab"));
            TotalNetworkBandwidth.Content = show2.ToString();

            show2.Clear();
            show2.Append(GetTranslation("Free bandwdth total", "Network tab"));
            show2.Append(" ");
            long totalBandWidthFree = 0;
            foreach (Router r in Tor.NetworkMapFiltered)
            {
                if (r.DisplayBandwidthFree > 0)
                {
                    totalBandWidthFree += r.DisplayBandwidthFree;
                }
            }
            totalBandWidthFree = totalBandWidthFree / 1024;
            show2.Append(totalBandWidthFree.ToString());
            show2.Append(" ");
            show2.Append(GetTranslation("MB/s", "Network tab"));
            // Already on the UI thread here, so Invoke runs the lambda at once.
            this.Dispatcher.Invoke(() => { TotalNetworkBandwidthFree.Content = show2.ToString(); });

            show2.Clear();
            long totalBandWidthOverload = 0;
            show2.Append(GetTranslation("Relays overload total", "Network tab"));
            show2.Append(" ");
            foreach (Router r in Tor.NetworkMapFiltered)
            {
                if (r.DisplayBandwidthFree < 0)
                {
                    totalBandWidthOverload += r.DisplayBandwidthFree;
                }
            }
            totalBandWidthOverload = totalBandWidthOverload / 1024;
            show2.Append(Math.Abs(totalBandWidthOverload).ToString());
            show2.Append(" ");
            show2.Append(GetTranslation("MB/s", "Network tab"));
            TotalNetworkOverload.Content = show2.ToString();

            show2.Clear();
            show2.Append(GetTranslation("Network load total", "Network tab"));
            show2.Append(" ");
            // Load here is 100 − free × 100 / total, without the overload term used in
            // ShowNetworkMapData. Total 1000 and free 300 give 70%.
            double BandUsed = totalBandWidthFree;
            double BandTotal = totalBandWidth;
            long totalBandWidthLoad = (long)(100 - (BandUsed / BandTotal) * 100);
            show2.Append(totalBandWidthLoad.ToString());
            show2.Append("%");
            TotalNetworkLoad.Content = show2.ToString();
        }


        /// <summary>
        /// Shows the full map in the grid again and recomputes the totals the same way the filter
        /// handler does.
        /// </summary>
        private void btnNetworkInfoFltersClear_Click(object sender, RoutedEventArgs e)
        {
            //кнопка сброса фильтров
            dgNetworkMap.ItemsSource = Tor.NetworkMap;
            dgNetworkMap.Items.Refresh();
            StringBuilder show2 = new StringBuilder();
            show2.Append(GetTranslation("Relays total", "Network tab"));
            show2.Append(" ");
            show2.Append(Tor.NetworkMap.Count.ToString());
            TotalNetworkRouters.Content = show2.ToString();

            IEnumerable<Router> ExitRelays = Tor.NetworkMap.Where(router => router.IsExit);
            show2.Clear();
            show2.Append(GetTranslation("Exit relays total", "Network tab"));
            show2.Append(" ");
            show2.Append(ExitRelays.Count().ToString());
            TotalNetworkExits.Content = show2.ToString();

            show2.Clear();
            show2.Append(GetTranslation("Average bandwidth total", "Network tab"));
            show2.Append(" ");
            ulong totalBandWidth = 0;
            foreach (Router r in Tor.NetworkMap)
            {
                totalBandWidth += r.DisplayBandwidth;
            }
            totalBandWidth = totalBandWidth / 1024;
            show2.Append(totalBandWidth.ToString());
            show2.Append(" ");
            show2.Append(GetTranslation("MB/s", "Network tab"));
            TotalNetworkBandwidth.Content = show2.ToString();

            show2.Clear();
            show2.Append(GetTranslation("Free bandwdth total", "Network tab"));
            show2.Append(" ");
            long totalBandWidthFree = 0;

            foreach (Router r in Tor.NetworkMap)
            {
                if (r.DisplayBandwidthFree > 0)
                {
                    totalBandWidthFree += r.DisplayBandwidthFree;
                }
            }
            totalBandWidthFree = totalBandWidthFree / 1024;
            show2.Append(totalBandWidthFree.ToString());
            show2.Append(" ");
            show2.Append(GetTranslation("MB/s", "Network tab"));
            TotalNetworkBandwidthFree.Content = show2.ToString();

            show2.Clear();
            long totalBandWidthOverload = 0;
            show2.Append(GetTranslation("Relays overload total", "Network tab"));
            show2.Append(" ");
            foreach (Router r in Tor.NetworkMap)
            {
                if (r.DisplayBandwidthFree < 0)
                {
                    totalBandWidthOverload += r.DisplayBandwidthFree;
                }
            }
            totalBandWidthOverload = totalBandWidthOverload / 1024;
            show2.Append(Math.Abs(totalBandWidthOverload).ToString());
            show2.Append(" ");
            show2.Append(GetTranslation("MB/s", "Network tab"));
            TotalNetworkOverload.Content = show2.ToString();

            show2.Clear();
            show2.Append(GetTranslation("Network load total", "Network tab"));
            show2.Append(" ");
            double BandUsed = totalBandWidthFree;
            double BandTotal = totalBandWidth;
            long totalBandWidthLoad = (long)(100 - (BandUsed / BandTotal) * 100);
            show2.Append(totalBandWidthLoad.ToString());
            show2.Append("%");
            TotalNetworkLoad.Content = show2.ToString();
        }

        /// <summary>
        /// Lists Tor's current built circuits. If the map is empty it requests it, then gets the
        /// circuit status. For each line containing BUILT it takes the id, parses up to three hops,
        /// and looks each fingerprint up in Tor.NetworkMap for names and bandwidth. A circuit is
        /// kept only when its third hop is a known exit, and once per id.
        /// </summary>
        private void btnGetCircuitsInfo_Click(object sender, RoutedEventArgs e)
        {
            //кнопка обновления информации о текущих маршрутах
            CircuitsList.Clear();
            if (Tor.NetworkMap.Count == 0)
            {
                Tor.GetNetworkMap();
            }

            string Circuits = Tor.GetCurrentCircuits();
            string[] tmpstr = Circuits.Split('\n');
            int i = 0;
            foreach (string tstr in tmpstr)
            {
                // Lines without BUILT, such as circuits still being built or the reply's framing
                // lines, are skipped.
                if (!(tstr.IndexOf("BUILT") != -1))
                {
                    continue;
                }
                int index1 = tstr.IndexOf("BUILT");
                // The id text is everything before "BUILT", such as "7 " for "7 BUILT ...",
                // trailing space included.
                String CircuitID = tstr.Substring(0, index1);
                // index2 is the first space after "BUILT ". A line with nothing after the path has
                // no such space and is skipped.
                int index2 = tstr.IndexOf(' ', index1 + 6);
                // Starts high so the entry's non-zero bandwidth replaces it, and later hops only
                // lower it. Entry 800, middle 300 and exit 500 give 300. If no hop has a
                // bandwidth, 1000000000 is shown.
                UInt64 minBandWidth = 1000000000;
                if (index2 != -1)
                {
                    Circuit CurrentCircuit = new Circuit("");
                    if (!string.IsNullOrWhiteSpace(CircuitID) && App.IsStringDigits(CircuitID))
                    {
                        CurrentCircuit.ID = Convert.ToInt32(CircuitID);
                    }
                    // The path ends at the first space after "BUILT " (before BUILD_FLAGS or PURPOSE),
                    // with a comma added so every hop, the last one included, ends in a comma. Example:
                    // "7 BUILT $FP1~r1,$FP2~r2,$FP3~r3," gives the hops "$FP1~r1", "$FP2~r2" and "$FP3~r3".
                    string tmpstr2 = tstr.Remove(index2, tstr.Length - index2);
                    tmpstr2 += ",";
                    do
                    {
                        // i numbers the hops 1 to 3. Any further hop falls outside the switch and
                        // is ignored, and i is reset after each circuit.
                        i++;
                        int dollar = tmpstr2.IndexOf('$');
                        if (dollar > 0)
                        {
                            int comma = tmpstr2.IndexOf(',', dollar);
                            string Node = tmpstr2.Substring(dollar, comma - dollar);
                            // Removing up to, but not past, the comma leaves the comma at position
                            // 0. The next '$' is then found at an index above 0, and the loop
                            // stops once no '$' remains.
                            tmpstr2 = tmpstr2.Remove(0, comma);
                            index1 = Node.IndexOf('=', dollar);
                            if (index1 == -1)
                            {
                                index1 = Node.IndexOf('~', dollar);
                            }
                            if (index1 > 0)
                            {
                                switch (i)
                                {
                                    case 1:
                                        {
                                            // The fingerprint is the text after '$' up to the '='
                                            // or '~' that comes before the relay name.
                                            CurrentCircuit.EntryFingerprint = Node.Substring(1, index1 - 1);
                                            IEnumerable<Router> availableEntry = Tor.NetworkMap.Where(router => router.Fingerprint == CurrentCircuit.EntryFingerprint);
                                            if (availableEntry.Count() != 0)
                                            {
                                                CurrentCircuit.EntryName = availableEntry.ElementAt(0).Name;
                                                if (availableEntry.ElementAt(0).DisplayBandwidth != 0)
                                                {
                                                    minBandWidth = availableEntry.ElementAt(0).DisplayBandwidth;
                                                }
                                            }
                                            break;
                                        }
                                    case 2:
                                        {
                                            CurrentCircuit.MiddleFingerprint = Node.Substring(1, index1 - 1);
                                            IEnumerable<Router> availableMiddle = Tor.NetworkMap.Where(router => router.Fingerprint == CurrentCircuit.MiddleFingerprint);
                                            if (availableMiddle.Count() != 0)
                                            {
                                                CurrentCircuit.MiddleName = availableMiddle.ElementAt(0).Name;
                                                if (minBandWidth > availableMiddle.ElementAt(0).DisplayBandwidth && availableMiddle.ElementAt(0).DisplayBandwidth != 0)
                                                {
                                                    minBandWidth = availableMiddle.ElementAt(0).DisplayBandwidth;
                                                }
                                            }
                                            break;
                                        }
                                    case 3:
                                        {
                                            string Fingerprint = Node.Substring(1, index1 - 1);
                                            IEnumerable<Router> availableExit = Tor.NetworkMap.Where(router => router.Fingerprint == Fingerprint);
                                            if (availableExit.Count() != 0)
                                            {
                                                // A third hop that is not flagged Exit in the map
                                                // leaves ExitFingerprint empty, so the circuit is
                                                // not listed.
                                                if (availableExit.ElementAt(0).IsExit)
                                                {
                                                    CurrentCircuit.ExitFingerprint = Fingerprint;
                                                    CurrentCircuit.ExitName = availableExit.ElementAt(0).Name;
                                                    CurrentCircuit.ExitCountry = availableExit.ElementAt(0).Country;
                                                    if (minBandWidth > availableExit.ElementAt(0).DisplayBandwidth && availableExit.ElementAt(0).DisplayBandwidth != 0)
                                                    {
                                                        minBandWidth = availableExit.ElementAt(0).DisplayBandwidth;
                                                    }

                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                    } while (tmpstr2.IndexOf('$') > 0); //string size > 0
                    i = 0;
                    CurrentCircuit.BandwidthMin = minBandWidth;
                    if (!string.IsNullOrEmpty(CurrentCircuit.ExitFingerprint))
                    {
                        // An exit found in the map with no name is shown as "Unnamed".
                        if (string.IsNullOrEmpty(CurrentCircuit.ExitName))
                        {
                            CurrentCircuit.ExitName = "Unnamed";
                        }
                        bool CircuitIDFound = false;
                        foreach (Circuit circuit in CircuitsList)
                        {
                            if (circuit.ID == CurrentCircuit.ID)
                            {
                                CircuitIDFound = true;
                            }
                        }
                        // A circuit whose id is already listed is not added again.
                        if (!CircuitIDFound)
                        {
                            CircuitsList.Add(CurrentCircuit);
                        }
                    }

                }
            }
            dgCircuitsInfo.Items.Refresh();
        }

        /// <summary>
        /// The same parsing as btnGetCircuitsInfo_Click, after a five-second wait for circuits to
        /// be rebuilt, but it does not request the network map. Its minimum starts at 0, so when
        /// the entry hop has no known bandwidth the result stays 0. btnSetNewCircut_Click calls it
        /// directly, so the wait happens on that thread; the grid refresh goes through the
        /// dispatcher.
        /// </summary>
        private void GetCircuitsInfoAsync()
        {
            //функция получения маршрутов после их перестроения
            Thread.Sleep(5000);//ждём перестроения маршрутов
            string Circuits = Tor.GetCurrentCircuits();
            CircuitsList.Clear();
            string[] tmpstr = Circuits.Split('\n');
            int i = 0;
            foreach (string tstr in tmpstr)
            {
                if (!(tstr.IndexOf("BUILT") != -1))
                {
                    continue;
                }
                int index1 = tstr.IndexOf("BUILT");
                String CircuitID = tstr.Substring(0, index1);
                int index2 = tstr.IndexOf(' ', index1 + 6);
                UInt64 minBandWidth = 0;
                if (index2 != -1)
                {
                    Circuit CurrentCircuit = new Circuit("");
                    if (!string.IsNullOrWhiteSpace(CircuitID) && App.IsStringDigits(CircuitID))
                    {
                        CurrentCircuit.ID = Convert.ToInt32(CircuitID);
                    }
                    string tmpstr2 = tstr.Remove(index2, tstr.Length - index2);
                    tmpstr2 += ",";
                    do
                    {
                        i++;
                        int dollar = tmpstr2.IndexOf('$');
                        if (dollar > 0)
                        {
                            int comma = tmpstr2.IndexOf(',', dollar);
                            string Node = tmpstr2.Substring(dollar, comma - dollar);
                            tmpstr2 = tmpstr2.Remove(0, comma);
                            index1 = Node.IndexOf('=', dollar);
                            if (index1 == -1)
                            {
                                index1 = Node.IndexOf('~', dollar);
                            }
                            if (index1 > 0)
                            {
                                switch (i)
                                {
                                    case 1:
                                        {
                                            CurrentCircuit.EntryFingerprint = Node.Substring(1, index1 - 1);
                                            IEnumerable<Router> availableEntry = Tor.NetworkMap.Where(router => router.Fingerprint == CurrentCircuit.EntryFingerprint);
                                            if (availableEntry.Count() != 0)
                                            {
                                                CurrentCircuit.EntryName = availableEntry.ElementAt(0).Name;
                                                if (availableEntry.ElementAt(0).DisplayBandwidth != 0)
                                                {
                                                    minBandWidth = availableEntry.ElementAt(0).DisplayBandwidth;
                                                }
                                            }
                                            break;
                                        }
                                    case 2:
                                        {
                                            CurrentCircuit.MiddleFingerprint = Node.Substring(1, index1 - 1);
                                            IEnumerable<Router> availableMiddle = Tor.NetworkMap.Where(router => router.Fingerprint == CurrentCircuit.MiddleFingerprint);
                                            if (availableMiddle.Count() != 0)
                                            {
                                                CurrentCircuit.MiddleName = availableMiddle.ElementAt(0).Name;
                                                if (minBandWidth > availableMiddle.ElementAt(0).DisplayBandwidth && availableMiddle.ElementAt(0).DisplayBandwidth != 0)
                                                {
                                                    minBandWidth = availableMiddle.ElementAt(0).DisplayBandwidth;
                                                }
                                            }
                                            break;
                                        }
                                    case 3:
                                        {
                                            string Fingerprint = Node.Substring(1, index1 - 1);
                                            IEnumerable<Router> availableExit = Tor.NetworkMap.Where(router => router.Fingerprint == Fingerprint);
                                            if (availableExit.Count() != 0)
                                            {
                                                if (availableExit.ElementAt(0).IsExit)
                                                {
                                                    CurrentCircuit.ExitFingerprint = Fingerprint;
                                                    CurrentCircuit.ExitName = availableExit.ElementAt(0).Name;
                                                    CurrentCircuit.ExitCountry = availableExit.ElementAt(0).Country;
                                                    if (minBandWidth > availableExit.ElementAt(0).DisplayBandwidth && availableExit.ElementAt(0).DisplayBandwidth != 0)
                                                    {
                                                        minBandWidth = availableExit.ElementAt(0).DisplayBandwidth;
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                    } while (tmpstr2.IndexOf('$') > 0); //string size > 0
                    i = 0;
                    CurrentCircuit.BandwidthMin = minBandWidth;
                    if (!string.IsNullOrEmpty(CurrentCircuit.ExitFingerprint))
                    {
                        if (string.IsNullOrEmpty(CurrentCircuit.ExitName))
                        {
                            CurrentCircuit.ExitName = "Unnamed";
                        }
                        bool CircuitIDFound = false;
                        foreach (Circuit circuit in CircuitsList)
                        {
                            if (circuit.ID == CurrentCircuit.ID)
                            {
                                CircuitIDFound = true;
                            }
                        }
                        if (!CircuitIDFound)
                        {
                            CircuitsList.Add(CurrentCircuit);
                        }
                    }

                }
            }
            this.Dispatcher.Invoke(() => { dgCircuitsInfo.Items.Refresh(); });
        }

        /// <summary>
        /// Asks Tor to build a new circuit through the three chosen relays with EXTENDCIRCUIT 0,
        /// naming each hop by fingerprint when it is known and by name otherwise, as in
        /// "EXTENDCIRCUIT 0 FP1,FP2,FP3\r\n". All three boxes must be filled. When the reply
        /// contains EXTENDED, the circuit list is reloaded after a five-second wait.
        /// </summary>
        private void btnSetNewCircut_Click(object sender, RoutedEventArgs e)
        {
            //кнопка применения нового маршрута
            StringBuilder req = new StringBuilder();
            req.Append("EXTENDCIRCUIT 0 ");
            if (String.IsNullOrWhiteSpace(tbEntryNode.Text) || String.IsNullOrWhiteSpace(tbMiddleNode.Text) || String.IsNullOrWhiteSpace(tbExitNode.Text))
            {
                MessageBox.Show(GetTranslation("Set all nodes", "Messages"));
                return;
            }
            if (!String.IsNullOrWhiteSpace(NewCircuit.EntryFingerprint))
            {
                req.Append(NewCircuit.EntryFingerprint);
                req.Append(",");
            }
            else
            {
                req.Append(NewCircuit.EntryName);
                req.Append(",");
            }
            if (!String.IsNullOrWhiteSpace(NewCircuit.MiddleFingerprint))
            {
                req.Append(NewCircuit.MiddleFingerprint);
                req.Append(",");
            }
            else
            {
                req.Append(NewCircuit.MiddleName);
                req.Append(",");
            }

            if (!String.IsNullOrWhiteSpace(NewCircuit.ExitFingerprint))
            {
                req.Append(NewCircuit.ExitFingerprint);
                req.Append("\r\n");
            }
            else
            {
                req.Append(NewCircuit.ExitName);
                req.Append("\r\n");
            }

            // The reply is checked only for "EXTENDED"; any other reply ends the method silently.
            string reply = Tor.SendSignal(req.ToString());
            if (!(reply.IndexOf("EXTENDED") != -1))
            {
                return;
            }
            GetCircuitsInfoAsync();
        }

        /// <summary>
        /// Copies the selected relay's fingerprint and name into NewCircuit's entry hop and shows
        /// the name.
        /// </summary>
        private void btnAddEntryNode_Click(object sender, RoutedEventArgs e)
        {
            //Создать ВХОД для нового маршрута из выделенного маршрутизатора. Сохраняются отпечаток и имя. 
            if (!(dgNetworkMap.SelectedIndex == -1))
            {
                Router rout = (Router)dgNetworkMap.SelectedItem;
                NewCircuit.EntryFingerprint = rout.Fingerprint;
                NewCircuit.EntryName = rout.Name;
                tbEntryNode.Text = rout.Name;
            }
            else
            {
                MessageBox.Show(GetTranslation("Relay not selected", "Messages"));
            }
        }

        /// <summary>
        /// Copies the selected relay into NewCircuit's middle hop; any relay can be chosen for this
        /// hop.
        /// </summary>
        private void btnAddMiddleNode_Click(object sender, RoutedEventArgs e)
        {
            //Создать СРЕДНИЙ узел для нового маршрута из выделенного маршрутизатора. Сохраняются отпечаток и имя.
            if (!(dgNetworkMap.SelectedIndex == -1))
            {
                Router rout = (Router)dgNetworkMap.SelectedItem;
                NewCircuit.MiddleFingerprint = rout.Fingerprint;
                NewCircuit.MiddleName = rout.Name;
                tbMiddleNode.Text = rout.Name;
            }
            else
            {
                MessageBox.Show(GetTranslation("Relay not selected", "Messages"));
            }
        }

        /// <summary>
        /// Only a relay flagged Exit can be the exit hop; its country is shown as well.
        /// </summary>
        private void btnAddExitNode_Click(object sender, RoutedEventArgs e)
        {
            //Создать ВЫХОД для нового маршрута из выделенного маршрутизатора-выхода. Сохраняются отпечаток, имя и страна.
            if (!(dgNetworkMap.SelectedIndex == -1))
            {
                Router rout = (Router)dgNetworkMap.SelectedItem;
                if (rout.IsExit)
                {
                    NewCircuit.ExitFingerprint = rout.Fingerprint;
                    NewCircuit.ExitName = rout.Name;
                    tbExitNode.Text = rout.Name;
                    tbCountry.Text = rout.Country;
                }
                else
                {
                    MessageBox.Show(GetTranslation("Selected relay not exit", "Messages"));
                }
            }
            else
            {
                MessageBox.Show(GetTranslation("Relay not selected", "Messages"));
            }
        }

        /// <summary>
        /// Builds the title from the app version and the IP returned by Tor.GetCurrentIP, adding
        /// the IP only when it is not blank. The bootstrap handler calls it with nulls, and the
        /// 5-minute timer calls it on a pool thread, so the title is set through the dispatcher.
        /// </summary>
        public void CheckTrueIP(object source, ElapsedEventArgs e)
        {
            //показ реального IP
            StringBuilder title = new StringBuilder();
            string TrueIP;

            TrueIP = Tor.GetCurrentIP();
            title.Append("Mask Surf Everything ");
            title.Append(App.AppVersion);
            if (!String.IsNullOrWhiteSpace(TrueIP))
            {
                title.Append("   ");
                title.Append(GetTranslation("True IP", "Common"));
                title.Append(" ");
                title.Append(TrueIP);

            }
            // Sets the title through Application.Current.MainWindow, which is this window.
            this.Dispatcher.Invoke(() => { ((MainWindow)Application.Current.MainWindow).Title = title.ToString(); });

        }
    }
}
