using System;
using System.Windows.Forms;

namespace Beetles
{
    /// <summary>
    /// Start: the main window, or with a parameter file the console experiment runner.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                _Program._Main(args);
                return;
            }
            Application.EnableVisualStyles();
            Application.Run(new FHLAVNI());
        }
    }
}
