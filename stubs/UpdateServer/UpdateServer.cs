// Stand-in for the Superfighters Deluxe update server: plain replacement written for this project.
// Serves one folder over HTTP on 127.0.0.1: GET /filelist answers the folder's file list in the launcher's
// format ([path]|[base64 MD5] with a caret between files, '/' between folders), GET /files/<path> answers a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public class Server
    {
        private readonly string m_folder;
        private readonly HttpListener m_listener = new HttpListener();

        public Server(string folder, string prefix)
        {
            m_folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            m_listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: UpdateServer.exe <folder> [http://127.0.0.1:27840/]");
                return;
            }
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:27840/";
            new Server(args[0], prefix).Start();
            Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " at " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            byte[] body = null;
            if (path == "/filelist")
            {
                body = Encoding.UTF8.GetBytes(GetFileList());
            }
            else if (path.StartsWith("/files/"))
            {
                string file = Path.GetFullPath(Path.Combine(m_folder, path.Substring("/files/".Length)));
                if (file.StartsWith(m_folder + Path.DirectorySeparatorChar) && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                }
            }

            if (body == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private string GetFileList()
        {
            List<string> lines = new List<string>();
            using (MD5 md5 = MD5.Create())
            {
                foreach (string file in Directory.GetFiles(m_folder, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(m_folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                    lines.Add(relative + "|" + Convert.ToBase64String(md5.ComputeHash(File.ReadAllBytes(file))));
                }
            }
            return string.Join("^", lines.ToArray());
        }
    }
}
