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
            // A command that throws shows the code's message, and the window stays.
            Application.ThreadException += delegate(object o, System.Threading.ThreadExceptionEventArgs e) { MessageBox.Show(e.Exception.Message); };
            Application.Run(new FHLAVNI());
        }
    }
}
