using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;

namespace RENVOBEX
{
    /// <summary>
    /// About window class
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// InitializeComponent must run first, because the named controls assigned below are only
        /// created when the XAML is loaded.
        /// </summary>
        public About()
        {
            // Required to initialize variables
            InitializeComponent();

            // set Copyright
            DateTime dt = DateTime.Now;
            StringBuilder Copyright = new StringBuilder("© ");
            Copyright.Append(dt.Year.ToString());
            Copyright.Append(" Melvorio");
            this.Copyright.Content = Copyright.ToString();

            // Set version
            StringBuilder Version = new StringBuilder();
            Version.Append("Mask Surf Everything");
            Version.Append(" " + MainWindow.GetTranslation("version", "About dialog"));
            Version.Append(" " + App.AppVersion);
            this.Version.Content = Version.ToString();
            // Clearing the builder after ToString does not change the label, because the label
            // already holds its own string.
            Version.Clear();

            // Set local
            this.SocialInformation.Content = MainWindow.GetTranslation("Mask Surf on social networks", "About dialog");
            // Each lookup passes a key plus a context ("About dialog" or "Common"), so the same
            // key can translate differently per dialog.
            this.TorProjectDisclaimer.Content = MainWindow.GetTranslation("The Tor Project disclaimer", "About dialog");
            this.tbTorProjectDisclaimer.Text = MainWindow.GetTranslation("Disclaimer", "About dialog");
            this.btnOK.Content = MainWindow.GetTranslation("OK", "Common");
        }

        /// <summary>
        /// Press to the ok button
        /// </summary>
        private void OK(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The folder "Mask Surf Everything" must already exist under the application data folder,
        /// because StreamWriter does not create directories and throws DirectoryNotFoundException.
        /// </summary>
        private static void ExtractAppSettings()
        {
            //Put configuration file in the user directory
            string LogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            LogPath = LogPath + "\\Mask Surf Everything\\settings.txt";

            StringBuilder TextLine = new StringBuilder();
            TextLine.Append("ProgramsInList: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.ProgramsInList.ToString());

            TextLine.Append("ProgramsNames: ");
            // Every item is followed by ", ", so the line keeps a trailing separator: the names a
            // and b give "ProgramsNames: a, b, ", and an empty list gives "ProgramsNames: " only.
            foreach (String p in RENVOBEX.Properties.Settings.Default.ProgramsNames)
            {
                TextLine.Append(p);
                TextLine.Append(", ");
            }
            // The empty AppendLine ends the list line, so the next setting starts on its own line.
            TextLine.AppendLine("");

            TextLine.Append("ProgramsPaths: ");
            foreach (String p in RENVOBEX.Properties.Settings.Default.ProgramsPaths)
            {
                TextLine.Append(p);
                TextLine.Append(", ");
            }
            TextLine.AppendLine("");

            TextLine.Append("SelectedCountriesList: ");
            foreach (String p in RENVOBEX.Properties.Settings.Default.SelectedCountriesList)
            {
                TextLine.Append(p);
                TextLine.Append(", ");
            }
            TextLine.AppendLine("");

            TextLine.Append("CountriesListRadioExclude: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.CountriesListRadioExclude.ToString());

            TextLine.Append("CurrentSpeedValue: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.CurrentSpeedValue);

            TextLine.Append("TorModeRadio: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.TorModeRadio.ToString());

            TextLine.Append("RelayNickname: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.RelayNickname);

            TextLine.Append("RelayContactEmail: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.RelayContactEmail);

            TextLine.Append("RelayPort: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.RelayPort.ToString());

            TextLine.Append("RelayDirectoryPort: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.RelayDirectoryPort.ToString());

            TextLine.Append("RelayBandwidth: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.RelayBandwidth.ToString());

            TextLine.Append("RelayIsExit: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.RelayIsExit.ToString());

            TextLine.Append("RelayBridgeAddress: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.RelayBridgeAddress);

            TextLine.Append("RelayBridgeAddressDistribute: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.RelayBridgeAddressDistribute.ToString());

            TextLine.Append("TorCommPort: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.TorCommPort.ToString());

            TextLine.Append("AnonDNSPort: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.AnonDNSPort.ToString());

            TextLine.Append("UseBridge: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.UseBridge.ToString());

            TextLine.Append("CurrentAppLanguage: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.CurrentAppLanguage);

            TextLine.Append("RunOnStartup: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.RunOnStartup.ToString());

            TextLine.Append("EnableProxy: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.EnableProxy.ToString());

            TextLine.Append("ProxyProtocolRadio: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.ProxyProtocolRadio.ToString());

            TextLine.Append("ProxyHost: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.ProxyHost);

            TextLine.Append("ProxyPort: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.ProxyPort.ToString());

            TextLine.Append("ProxyUsername: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.ProxyUsername);

            TextLine.Append("ProxyPassword: ");
            // Only whether a password is set is recorded. A null or empty password gives an empty
            // value, and any other password gives eight asterisks whatever its length.
            TextLine.AppendLine(String.IsNullOrEmpty(RENVOBEX.Properties.Settings.Default.ProxyPassword) ? "" : "********");

            TextLine.Append("UseBridgeAddress: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.UseBridgeAddress);

            TextLine.Append("SpeedFilterByFreeBandwidth: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.SpeedFilterByFreeBandwidth.ToString());

            TextLine.Append("NetworkFiltersBandwidthFrom: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.NetworkFiltersBandwidthFrom.ToString());

            TextLine.Append("NetworkFiltersBandwidthTo: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.NetworkFiltersBandwidthTo.ToString());

            TextLine.Append("NetworkFiltersCountry: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.NetworkFiltersCountry);

            TextLine.Append("SpeedSettingsStatus: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.SpeedSettingsStatus);

            TextLine.Append("bNotShowOptionalUpdates: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.bNotShowOptionalUpdates.ToString());

            TextLine.Append("bIsFirstRun: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.bIsFirstRun.ToString());

            TextLine.Append("bSaveProgramsList: ");
            TextLine.AppendLine(RENVOBEX.Properties.Settings.Default.bSaveProgramsList.ToString());

            // Without the append flag, the StreamWriter replaces settings.txt on each call instead
            // of adding to it.
            using (StreamWriter w = new StreamWriter(LogPath))
            {
                w.Write(TextLine.ToString());
            }
        }

        private void btnFB_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute hands the URL to the shell, which opens the default browser; it can
            // throw if no handler is registered.
            Process.Start(new ProcessStartInfo("https://facebook.com/example.product") { UseShellExecute = true });
        }

        /// <summary>
        /// Works like btnFB_Click, opening its page through the shell with the default handler.
        /// </summary>
        private void btnGP_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://plus.google.com/000000000000000000000") { UseShellExecute = true });
        }

        /// <summary>
        /// Works like btnFB_Click, opening its page through the shell with the default handler.
        /// </summary>
        private void btnVK_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://vk.com/example.product") { UseShellExecute = true });
        }
    }
}
