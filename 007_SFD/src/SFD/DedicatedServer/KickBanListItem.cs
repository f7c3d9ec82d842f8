/*
 * Shows one kick or ban entry as a five-column row with named columns. A kick carries an expiry
 * time that drives Expired and the countdown text. A ban has neither, so its expiry and time-left
 * cells stay empty. The countdown is computed only inside Update, so Update must be called again
 * to refresh it.
 */
using System;
using System.Windows.Forms;

namespace SFD.DedicatedServer
{
    public class KickBanListItem : ListViewItem
    {
        public class GroupHeader 
        {
            public const string HEADER_IP = "ip";
            public const string HEADER_COMMENT = "comment";
            public const string HEADER_TYPE = "type";
            public const string HEADER_EXPIRE_TIME = "expireTime";
            public const string HEADER_TIME_LEFT = "timeLeft";
        }

        public enum KickBanType
        {
            Kick,
            Ban,
        }

        public string IP { get; private set; }
        public string Comment { get; set; }
        public KickBanType Type { get; private set; }
        public DateTime ExpireTime { get; set; }

        /// <summary>
        /// Only a kick can expire, and it counts as expired once the current time is past
        /// ExpireTime; a ban always reports false.
        /// </summary>
        public bool Expired { get { return this.Type == KickBanType.Kick ? (DateTime.Now - this.ExpireTime).TotalSeconds > 0.0f : false; } }
        public string GetExpireTimeString() { return this.Type == KickBanType.Kick ? this.ExpireTime.ToString("G") : ""; }
        public TimeSpan GetTimeLeft() { return this.Type == KickBanType.Kick ? this.ExpireTime - DateTime.Now : new TimeSpan(0); }
        public string GetTimeLeftString() 
        {
            TimeSpan timeLeft = this.GetTimeLeft();
            // Shows the hours, minutes and seconds parts of the remaining span, so 1 h 5 min 9 s
            // gives "01:05:09". Zero or negative time gives an empty cell.
            return timeLeft.TotalSeconds > 0.0f ? String.Format("{0:hh}:{0:mm}:{0:ss}", timeLeft) : "";
        }

        public KickBanListItem(string ip, KickBanType type, string comment, DateTime expire)
            :
            base(new string[] { "", "", "", "", "" })
        {
            this.SubItems[0].Name = GroupHeader.HEADER_IP;
            this.SubItems[1].Name = GroupHeader.HEADER_COMMENT;
            this.SubItems[2].Name = GroupHeader.HEADER_TYPE;
            this.SubItems[3].Name = GroupHeader.HEADER_EXPIRE_TIME;
            this.SubItems[4].Name = GroupHeader.HEADER_TIME_LEFT;
            this.IP = ip;
            this.Comment = comment;
            this.Type = type;
            this.ExpireTime = expire;
            this.Update();
        }

        public void Update()
        {
            this.SubItems[GroupHeader.HEADER_IP].Text = this.IP;
            this.SubItems[GroupHeader.HEADER_COMMENT].Text = this.Comment;
            this.SubItems[GroupHeader.HEADER_TYPE].Text = this.Type == KickBanType.Kick ? "Kicked" : "Banned";
            this.SubItems[GroupHeader.HEADER_EXPIRE_TIME].Text = this.GetExpireTimeString();
            this.SubItems[GroupHeader.HEADER_TIME_LEFT].Text = this.GetTimeLeftString();
        }
    }
}
