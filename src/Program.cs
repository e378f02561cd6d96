/*
 * Runs the usage dialog as the main window, with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace welbeRex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new UsageDialog());
        }
    }
}
