/*
 * A dialog that shows translated update labels, two link text boxes and a checkbox tied to
 * Settings.Default.bNotShowOptionalUpdates. The constructor loads the checkbox from the setting
 * and picks the version archive link by the current language. The OK handler writes the checkbox
 * state back to the setting and closes the dialog. No Save call is made here, so the change stays
 * in memory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENVOBEX.Properties;
using System.ServiceProcess;
using System.Net.NetworkInformation;

namespace RENVOBEX
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            // Required to initialize variables
            InitializeComponent();

            // set current state
            if (Settings.Default.bNotShowOptionalUpdates)
            {
                // Only the true case is set, so the unchecked state comes from the XAML.
                cbNotShowOptionalUpdates.IsChecked = true;
            }
            
            // set local
            Title = MainWindow.GetTranslation("Update dialog title", "Update dialog");
            UpdateRENVOBEXCurVer.Content = MainWindow.GetTranslation("Current version", "Update dialog");
            UpdateRENVOBEXLatestVer.Content = MainWindow.GetTranslation("Latest version", "Update dialog");
            UpdateTorVersion.Content = MainWindow.GetTranslation("Tor version", "Update dialog");
            UpdateTorStatus.Content = MainWindow.GetTranslation("Status", "Update dialog");
            gbUpdateLinks.Header = MainWindow.GetTranslation("Links", "Update dialog");
            UpdateDownloadLatestLink.Content = MainWindow.GetTranslation("Download latest version", "Update dialog");
            UpdateVersionArchiveLink.Content = MainWindow.GetTranslation("Version archive", "Update dialog");
            cbNotShowOptionalUpdates.Content = MainWindow.GetTranslation("Not show optional updates", "Update dialog");
            btnUpdateOK.Content = MainWindow.GetTranslation("OK", "Common");

            // This is an exact string match on the stored language name. Any other value,
            // including an empty one, falls to the default archive link.
            if (Settings.Default.CurrentAppLanguage == "Русский")
            {
                tbUpdateVersionArchiveLink.Text = "http://updates.example/ru/version-archive/";
            }
            else
            {
                tbUpdateVersionArchiveLink.Text = "http://updates.example/version-archive/";            
            }
        }

        /// <summary>
        /// Selecting the whole text when the box takes the mouse lets the link be copied in one
        /// step.
        /// </summary>
        void tbUpdateDownloadLatestLink_GotMouseCapture(object sender, MouseEventArgs e)
        {
            tbUpdateDownloadLatestLink.SelectAll();
        }

        void tbUpdateVersionArchiveLink_GotMouseCapture(object sender, MouseEventArgs e)
        {
            tbUpdateVersionArchiveLink.SelectAll();
        }

        /// <summary>
        /// Memorize  update settings for current session
        /// </summary>
        void btnUpdateOK_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing to true treats both the unchecked and the
            // indeterminate state as false.
            if (cbNotShowOptionalUpdates.IsChecked == true)
            {// not to show
                Settings.Default.bNotShowOptionalUpdates = true;
            }
            else
                Settings.Default.bNotShowOptionalUpdates = false;

            Close();
        }
    }
}
