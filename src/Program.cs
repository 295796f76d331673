using System;
using System.Windows.Forms;
using System.IO;

namespace Microsoft.Tools.WICGrinder
{
	class Program
	{
        /// <summary>
        /// STAThread is required because both Windows Forms and the WPF viewer windows need a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Declare inbuilt managed and unmanaged functions.
            UnmanagedDeclarations.PerformDeclarations();
            ManagedDeclarations.PerformDeclarations();
            
            // Sets the directory to use for running scripts so relative pathing
            // of the input and output files is always written to one folder and
            // readden from the same one. The Scripts directory is created if it
            // does not already exist.
            Directory.SetCurrentDirectory(Application.StartupPath);
            // Created relative to the startup folder set just above, so it always sits beside the
            // executable whatever the launch directory was.
            Directory.CreateDirectory("Scripts");
            Directory.SetCurrentDirectory(Application.StartupPath + "\\Scripts");
            
            // Check if running in GUI mode or PSH mode. Only relevent for a user
            // who changed the output type to "Windows Application".
            if ((args.Length >= 1) && (String.Compare(args[0].ToUpperInvariant(), "-GUI") == 0))
            {
                Console.WriteLine("Loading GUI...");
                frmMDI.Inst.Show();
                Application.Run(frmMDI.Inst);
            }
            else
            {
                Console.WriteLine("IMPORTANT: Use -gui switch as first and only switch to enable GUI.");
                Console.WriteLine();
                // Every argument, including any first argument that is not -gui, is passed on
                // unchanged to the console entry point.
                ConsoleMain.main(args);				
            }
        }
	}
}
