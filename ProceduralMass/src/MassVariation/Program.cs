/*
 * Starts the program: any command-line argument hands control to CommandLine.Run, otherwise the
 * main window opens.
 */
using System;
using System.Windows.Forms;

namespace ProceduralMass.MassVariation
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                CommandLine.Run(args);
            }
            else
            {
                // Windows Forms requires these settings before the first window, which
                // Application.Run creates next.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FormMain());
            }
        }
    }
}
