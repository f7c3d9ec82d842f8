using System;
using System.IO;
using System.Windows.Forms;

namespace SFDLauncher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            //The launcher updates and starts the game in its own folder
            Environment.CurrentDirectory = Path.GetDirectoryName( Application.ExecutablePath );
            Application.Run( new Form1() );
        }
    }
}
