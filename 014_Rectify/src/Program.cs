/*
 * Entry point that turns on visual styles and runs the frmTest window on an STA thread until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace Rectify
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmTest());
        }
    }
}
