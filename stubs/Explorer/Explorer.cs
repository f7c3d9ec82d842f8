// Stand-in for Windows' explorer.exe: plain replacement written for this project.
// "explorer.exe <folder>" opens a window listing the folder's subfolders and files.
using System;
using System.IO;
using System.Windows.Forms;

namespace Explorer
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The launcher passes the path unquoted, so a path with spaces arrives in pieces.
            string folder = Path.GetFullPath(args.Length > 0 ? string.Join(" ", args) : ".");

            ListBox list = new ListBox { Dock = DockStyle.Fill };
            foreach (string entry in Directory.GetFileSystemEntries(folder))
            {
                list.Items.Add(Path.GetFileName(entry) + (Directory.Exists(entry) ? Path.DirectorySeparatorChar.ToString() : ""));
            }

            Form form = new Form { Text = folder, Width = 480, Height = 320 };
            form.Controls.Add(list);
            Application.Run(form);
        }
    }
}
