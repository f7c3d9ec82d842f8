/*
 * Measures a server's round-trip time on a background thread. Four ICMP echoes are tried first; if
 * none succeeds, four game-level pings go out through the game client and are matched to answers
 * reported via SFDPingAnswerFrom. Both paths write an average time, a packet-loss ratio and a
 * completion flag into the shared PingTag, which the caller polls. Initialize must run before any
 * ping or answer, since it creates the shared list and lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net;
using Lidgren.Network;
using System.Net.NetworkInformation;

namespace SFD {
    public static class Pinging {
      /// <summary>
      /// Lock for pendingSFDPings: SFDPing adds and removes entries under it, and SFDPingAnswerFrom
      /// marks them.
      /// </summary>
      static object m_listResourceObject;
       /// <summary>
       /// Game-level pings awaiting answers, possibly from several tags at once, told apart by
       /// address, port and number.
       /// </summary>
       static List<SFDPingData> pendingSFDPings;
       private class SFDPingData {
            public PingTag Tag;
            public int PingNumber;
            public double SendTime;
            public double ReceiveTime;
            public Boolean GotAnswer;
            public SFDPingData(PingTag tag, int number, double sendTime) {
                Tag = tag;
                PingNumber = number;
                SendTime = sendTime;
                ReceiveTime = 0;
                GotAnswer = false;
            }
        }
        public static void Initialize() {
            pendingSFDPings = new List<SFDPingData>();
            m_listResourceObject = new Object();
        }
        public static void Ping(PingTag pingTag) {
            PingThread pinger = new PingThread(pingTag);
            Thread thread = new Thread(new ThreadStart(pinger.run));
            Constants.SetThreadCultureInfo(thread);
            thread.TrySetApartmentState(ApartmentState.MTA);
            thread.Start();
        }


        /// <summary>
        /// Marks each matching pending ping as answered and stamps its receive time. The address is
        /// compared as the IP's text form, so a tag holding a host name never matches. Answers that
        /// arrive after SFDPing has removed its entries find nothing and are dropped.
        /// </summary>
        public static void SFDPingAnswerFrom(IPEndPoint ipEndPoint, int pingNumber) {
            String receiveAddress = ipEndPoint.Address.ToString();
            lock (m_listResourceObject) {
                foreach (SFDPingData pingData in pendingSFDPings) {
                    if (pingData.Tag.Port == ipEndPoint.Port &&
                        pingData.Tag.Address == receiveAddress &&
                        pingData.PingNumber == pingNumber) {
                        pingData.ReceiveTime = NetTime.Now;
                        pingData.GotAnswer = true;
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: SFD Ping respons - " + ipEndPoint.ToString() + " is valid!");
                    }
                }
            }
        }



        static void SendSFDPing(SFDPingData pingTag) {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Client: Sending SFD Ping - " + pingTag.PingNumber.ToString());
            // With no game client the ping is skipped and later counts as lost.
            if(GameSFD.Handle.Client == null){
                return;
            }
            
            // Send failures are swallowed, so the ping just counts as unanswered.
            try{
                GameSFD.Handle.Client.SendSFDPing(pingTag.Tag.Address, pingTag.Tag.Port, pingTag.PingNumber);
            }
            catch{
                //ok
            }
        }
        /// <summary>
        /// Sends four numbered pings 150 ms apart, waits one more second, then scores them,
        /// blocking the calling thread for about 1.6 seconds.
        /// </summary>
        public static void SFDPing(PingTag pingTag) {
            List<SFDPingData> pingList = new List<SFDPingData>(4);
            for (int i = 0; i < 4; i++) {
                SFDPingData pingData = new SFDPingData(pingTag, i, NetTime.Now);
                pingList.Add(pingData);
                lock (m_listResourceObject) {
                    pendingSFDPings.Add(pingData);
                }
                SendSFDPing(pingData);
                // Restamped after the send call so the call's own duration is not counted.
                pingData.SendTime = NetTime.Now;
                Thread.Sleep(150);
            }
            Thread.Sleep(1000);
            // Entries leave the pending list before scoring, so answers after the wait are
            // ignored.
            lock (m_listResourceObject) {
                for (int i = 0; i < 4; i++) {
                    pendingSFDPings.Remove(pingList[i]);
                }
            }
            int goodAnswers = 0;
            int badAnswers = 0;
            Double totalTime = 0;
            foreach (SFDPingData pingData in pingList) {
                if (pingData.GotAnswer) {
                    goodAnswers++;
                    totalTime += pingData.ReceiveTime - pingData.SendTime;
                }
                else {
                    badAnswers++;
                }
            }
            // Example: three answers totalling 0.15 s give 150 ms / 3 = 50 ms, a loss of 1/4 =
            // 0.25, and a weighted time of 50 × 1.25 = 62.5 ms.
            if (goodAnswers > 0) {
                pingTag.RoundtripTime = totalTime * 1000;
                pingTag.RoundtripTime = pingTag.RoundtripTime / goodAnswers;
                pingTag.PacketLossRatio = badAnswers / (Double)4;
                pingTag.RoundtripTime *= pingTag.PacketLossRatio + 1;
            }
            else {
                // No-answer sentinel; PingUnavailable and ToString treat anything below -990 as
                // this value.
                pingTag.RoundtripTime = -999;
            }
            pingTag.PingCompleted = true;
            return;
        }
        private class PingThread {
            private PingTag pingTag;

            public PingThread(PingTag pingTag) {
                this.pingTag = pingTag;
                this.pingTag.PingCompleted = false;
            }
            public void run() {
                Ping pinger = new Ping();
                PingOptions options = new PingOptions();
                options.DontFragment = true;
                const string c_SendFixedBuffer = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(c_SendFixedBuffer);
                int timeout = 250;
                Boolean pingSuccess = false;
                int successes = 0;
                int failures = 0;
                // Four echoes with a 250 ms timeout each; exceptions count as failures, just like
                // replies that are not a success.
                for (int i = 0; i < 4; i++) {
                    try {
                        PingReply reply = pinger.Send(pingTag.Address, timeout, buffer, options);
                        if (reply.Status == IPStatus.Success) {
                            pingSuccess = true;
                            pingTag.RoundtripTime += reply.RoundtripTime;
                            successes++;
                        }
                        else {
                            failures++;
                        }
                    }
                    catch (Exception) {
                        failures++;
                    }
                }
                // Same weighting as SFDPing, but reply times are already in milliseconds. For
                // example, successes of 20 and 40 ms give 30 ms, a loss of 0.5 and a result of 45
                // ms.
                if (pingSuccess) {
                    pingTag.RoundtripTime = pingTag.RoundtripTime / successes;
                    pingTag.PacketLossRatio = failures / (Double)4;
                    pingTag.RoundtripTime *= pingTag.PacketLossRatio + 1;
                    pingTag.PingCompleted = true;
                    return;
                }
                // Falls back to game-level pings only when all four echoes fail; that path sets
                // PingCompleted itself.
                SFDPing(pingTag);
            }
        }
    }

    public class PingTag {
        public double RoundtripTime { get; set; }
        public double PacketLossRatio { get; set; }
        public Boolean PingCompleted { get; set; }
        public Boolean PingUnavailable { get { return (PingCompleted == false || RoundtripTime < -990); } }
        public string Address { get; set; }
        public int Port { get; set; }
        public PingTag(string address, int port) {
            Port = port;
            Address = address;
            PingCompleted = false;
            RoundtripTime = 0;
            PacketLossRatio = 0;
        }
        /// <summary>
        /// Shows "-" while pending, "???" for no answers, and at least "1" otherwise. Math.Round
        /// rounds halves to even, so 62.5 shows as 62.
        /// </summary>
        public override string ToString() {
            if (PingCompleted == false) {
                return "-";
            }
            if (RoundtripTime < -990) {
                return "???";
            }
            if (RoundtripTime < 1) {
                return "1";
            }
            return ((int)Math.Round(RoundtripTime)).ToString();
        }
    }
}
