/*
 * Enables visual styles, sets Host debug and offline flags from command-line switches, then starts
 * the app on the shared Host instance.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using SysaLix.Cocoa;

namespace KeyboardBacklight
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Unanchored, case-sensitive match: any argument containing -debug or \debug counts,
            // e.g. --debug matches but /debug does not.
            if (args.Any(d => Regex.IsMatch(d, @"[-\\]debug")))
            {
                MessageBox.Show("DebugMode");
                Host.Instance.DebugMode = true;
            }
            if (args.Any(d => Regex.IsMatch(d, @"[-\\]offline")))
            {
                Host.Instance.IsOffline = true;
            }
            Host.Start(new KeyboardBacklightApp(Host.Instance));
        }
    }
}
