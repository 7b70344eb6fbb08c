using System;
using System.Windows.Forms;

namespace Beetles
{
    /// <summary>
    /// Start: the main window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new FHLAVNI());
        }
    }
}
