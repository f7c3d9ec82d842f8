// Stand-in for the game's online web-service server: plain replacement written for this project.
// An HTTP listener on 127.0.0.1 answering the SOAP 1.1 operations of SFD.SFDOnlineServices.SFDServices:
// the public game-server list (kept in memory, one entry per caller address, expiring without heartbeats),
// the number of hosted games, news messages read from a text file and crash reports saved to a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace OnlineServices
{
    public class OnlineServicesServer : IDisposable
    {
        private static readonly XNamespace SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace ServiceNs = "urn:SFDOnlineServices";

        private class GameServerEntry
        {
            public XElement Fields;
            public DateTime LastSeen;
        }

        private HttpListener m_listener;
        private Thread m_listenThread;
        private string m_newsFile;
        private string m_reportsFolder;
        private int m_reportCount;
        private object m_lock = new object();
        private Dictionary<string, GameServerEntry> m_gameServers = new Dictionary<string, GameServerEntry>();

        /// <summary> A game server without add or heartbeat for this long leaves the list (the game beats every 15 s). </summary>
        private static readonly TimeSpan Expiry = TimeSpan.FromSeconds(60);

        public OnlineServicesServer(int port, string newsFile, string reportsFolder)
        {
            m_newsFile = newsFile;
            m_reportsFolder = reportsFolder;
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            m_listener.Start();
            m_listenThread = new Thread(Listen);
            m_listenThread.IsBackground = true;
            m_listenThread.Start();
        }

        public void Dispose()
        {
            if (m_listener.IsListening)
            {
                m_listener.Stop();
            }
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
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            XElement body;
            try
            {
                XDocument request;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request = XDocument.Load(reader);
                }
                XElement operation = request.Root.Element(SoapNs + "Body").Elements().First();
                IPAddress caller = context.Request.RemoteEndPoint.Address;
                body = new XElement(ServiceNs + (operation.Name.LocalName + "Response"), Run(operation, caller));
            }
            catch (Exception ex)
            {
                status = 500;
                body = new XElement(SoapNs + "Fault",
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", ex.Message));
            }

            XDocument response = new XDocument(new XElement(SoapNs + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SoapNs), new XElement(SoapNs + "Body", body)));
            byte[] bytes = new UTF8Encoding(false).GetBytes(response.ToString(SaveOptions.DisableFormatting));
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary> Runs one operation and returns the content of its response element. </summary>
        private object Run(XElement operation, IPAddress caller)
        {
            string address = caller.ToString();
            switch (operation.Name.LocalName)
            {
                case "NewsMessages":
                    return Result(operation, ReadNews());

                case "GetGameServers":
                    lock (m_lock)
                    {
                        RemoveExpired();
                        return Result(operation, m_gameServers.Values.Select(s => new XElement(ServiceNs + "SFDGameServer", s.Fields.Elements())).ToArray());
                    }

                case "GetNumberOfHostedGames":
                    lock (m_lock)
                    {
                        RemoveExpired();
                        return Result(operation, m_gameServers.Count);
                    }

                case "AddGameServer":
                    XElement fields = new XElement(Argument(operation, "server"));
                    fields.Elements(ServiceNs + "AddressIPv4").Remove();
                    fields.Add(new XElement(ServiceNs + "AddressIPv4", caller.AddressFamily == AddressFamily.InterNetwork ? address : ""));
                    lock (m_lock)
                    {
                        m_gameServers[address] = new GameServerEntry() { Fields = fields, LastSeen = DateTime.UtcNow };
                    }
                    return null;

                case "Heartbeat":
                    lock (m_lock)
                    {
                        RemoveExpired();
                        GameServerEntry entry;
                        bool alive = m_gameServers.TryGetValue(address, out entry);
                        if (alive)
                        {
                            entry.LastSeen = DateTime.UtcNow;
                        }
                        return Result(operation, alive ? "true" : "false");
                    }

                case "RemoveGameServer":
                    lock (m_lock)
                    {
                        m_gameServers.Remove(address);
                    }
                    return null;

                case "SFDReportGameError":
                    SaveReport(Argument(operation, "gameError"), address);
                    return null;

                default:
                    throw new InvalidOperationException("Unknown operation " + operation.Name.LocalName);
            }
        }

        private static XElement Result(XElement operation, object content)
        {
            return new XElement(ServiceNs + (operation.Name.LocalName + "Result"), content);
        }

        private static XElement Argument(XElement operation, string name)
        {
            XElement argument = operation.Element(ServiceNs + name);
            if (argument == null)
            {
                throw new ArgumentException("Missing " + name);
            }
            return argument;
        }

        private void RemoveExpired()
        {
            DateTime oldest = DateTime.UtcNow - Expiry;
            foreach (string address in m_gameServers.Where(s => s.Value.LastSeen < oldest).Select(s => s.Key).ToList())
            {
                m_gameServers.Remove(address);
            }
        }

        /// <summary> The news file's non-empty lines, separated by '\n' as the main menu splits them. </summary>
        private string ReadNews()
        {
            if (!File.Exists(m_newsFile))
            {
                return "";
            }
            return string.Join("\n", File.ReadAllLines(m_newsFile).Where(l => l.Trim() != ""));
        }

        private void SaveReport(XElement gameError, string address)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("From: " + address);
            text.AppendLine("Received: " + DateTime.UtcNow.ToString("u"));
            foreach (XElement field in gameError.Elements())
            {
                text.AppendLine(field.Name.LocalName + ": " + field.Value);
            }

            Directory.CreateDirectory(m_reportsFolder);
            string name = string.Format("report_{0:yyyyMMdd_HHmmss}_{1}.txt", DateTime.UtcNow, Interlocked.Increment(ref m_reportCount));
            File.WriteAllText(Path.Combine(m_reportsFolder, name), text.ToString());
        }
    }
}
