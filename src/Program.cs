/*
 * Entry point on an STA thread: turns on visual styles, makes controls draw text with GDI, then
 * runs Form1 until it closes.
 */
using System;
using System.Windows.Forms;

namespace CompanyServer
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
