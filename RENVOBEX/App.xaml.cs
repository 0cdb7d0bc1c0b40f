using System;
using System.Linq;
using System.Windows;
using System.ServiceProcess;
using System.IO;
using System.Text;
using System.Security.Principal;
using System.Net.NetworkInformation;

namespace RENVOBEX
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // app name constant
        public const string AppName = "Mask Surf Everything";
        // app version constant
        public const string AppVersion = "2.0";


        /// <summary>
        /// The Tor version that CheckUpdates looks up in the update list; it is never checked
        /// against the running Tor.
        /// </summary>
        public const string TorVersion = "0.2.2.39";
        /// <summary>
        /// Flag allow or not logging to %appdata%, disable by default
        /// </summary>
        public static bool IsLogging = false;

        /// <summary>
        /// Flag allow or not test mode - modify tor.cfg, disable by default
        /// </summary>
        public static bool IsTestMode = false;

        /// <summary>
        /// Static method for checking string as digit
        /// </summary>
        /// <param name="StringToTest"></param>
        /// <returns></returns>
        public static bool IsStringDigits(string StringToTest)
        {
            // Null, empty and whitespace-only strings all count as not digits.
            if (String.IsNullOrWhiteSpace(StringToTest))// if null
                return false;

            // Leading and trailing whitespace is ignored, so " 42 " passes, but inner spaces like
            // "4 2" fail.
            StringToTest = StringToTest.Trim();

            // Char.IsNumber accepts any Unicode numeric character, not just 0-9, so "½" or "٣"
            // also pass; int.Parse may still reject the result.
            for (int i = 0; i < StringToTest.Length; i++)
                if (!Char.IsNumber(StringToTest.ElementAt(i)))
                    return false;

            return true;
        }


        /// <summary>
        /// Static metod for logging (must have IsLoggin on true)
        /// </summary>
        /// <param name="NewText"></param>
        public static void WriteToLog(String NewText)
        {
            // With logging off nothing is touched on disk, so the log folder need not exist.
            if (!IsLogging)
                return;

            //Put log in user directory
            string LogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The "Mask Surf Everything" folder must already exist; StreamWriter does not create
            // folders and throws DirectoryNotFoundException otherwise.
            LogPath = LogPath + "\\Mask Surf Everything\\log.txt";

            // Opens in append mode and closes after each line, so the log grows across runs and
            // every call reopens the file.
            using (StreamWriter w = new StreamWriter(LogPath, true))
            {
                // DateTime.Now is formatted with the current culture, so timestamps differ between
                // machines.
                String TextLine = DateTime.Now + " ";
                TextLine = TextLine + NewText;
                w.WriteLine(TextLine);
            }
        }

        // Version with Comment and space betwin
        public static void WriteToLog(string Comment, string NewText)
        {
            if (!IsLogging)
                return;

            //Put log in user directory
            string LogPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            LogPath = LogPath + "\\Mask Surf Everything\\log.txt";

            StringBuilder TextLine = new StringBuilder();
            TextLine.Append(DateTime.Now + " ");
            TextLine.Append(Comment);
            TextLine.Append(": ");
            // AppendLine adds a newline and WriteLine adds another, so each entry ends with an
            // empty line, e.g. "12.03.2013 10:00:00 Start: ok" then a blank line.
            TextLine.AppendLine(NewText);

            using (StreamWriter w = new StreamWriter(LogPath, true))
            {
                w.WriteLine(TextLine.ToString());
            }
        }
    }
}
