/*
 * Runs Form1 as the language tool's main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace SFDLanguageTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
