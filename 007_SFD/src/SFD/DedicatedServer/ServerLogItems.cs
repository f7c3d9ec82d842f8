/*
 * Builds chat log rows whose time column is unique within each second. All ChatMessageListItem
 * instances share one static TimeStampHelper, which adds a counter to the time at one-second
 * resolution.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SFD.DedicatedServer
{
    public class TimeStampHelper
    {
        string m_lastLogTimeStamp = "";
        int m_lastLogTimeSpampEqualCount = 0;

        public TimeStampHelper() { }

        public string GetNow()
        {
            string timeStamp = DateTime.Now.ToString("G");
            // If this call falls in the same second as the last one, this candidate equals the
            // last stamp and the counter goes up; otherwise the counter restarts at 0. Three calls
            // in one second followed by one in the next second give ".0", ".1", ".2", then ".0".
            string timeStampFull = timeStamp + "." + m_lastLogTimeSpampEqualCount;

            //Change timestamp to contain the extra identifier if the time is already used
            if (timeStampFull == m_lastLogTimeStamp)
            {
                m_lastLogTimeSpampEqualCount += 1;
                 timeStampFull = timeStamp + "." + m_lastLogTimeSpampEqualCount;
            }
            else
            {
                m_lastLogTimeSpampEqualCount = 0;
                timeStampFull = timeStamp + "." + m_lastLogTimeSpampEqualCount;
            }

            m_lastLogTimeStamp = timeStampFull;

            return timeStampFull;
        }
    }

    public class ChatMessageListItem : ListViewItem
    {
        public class GroupHeader
        {
            public const string HEADER_TIME = "Time";
            public const string HEADER_IP = "ip";
            public const string HEADER_NAME = "Name";
            public const string HEADER_MESSAGE = "Message";
        }

        public int UserIdentifier;
        public DateTime Time;
        public string Message;
        public Color Color;

        public string Name;
        public string IP;

        private static TimeStampHelper TimeStampHelper;

        public ChatMessageListItem(int userIdentifier, string ip, string name, string msg, Color colorMessage, Color nameColor)
            :
            base(new string[4] { "", "", "", "" })
        {
            this.UserIdentifier = userIdentifier;

            this.Name = name;
            this.Message = msg;
            this.Color = colorMessage;
            this.Time = DateTime.Now;
            this.IP = ip;

            // Created by the first item and then shared by all later items.
            if (TimeStampHelper == null)
            {
                TimeStampHelper = new TimeStampHelper();
            }

            // Needed so that the name and message colors set below are drawn per column.
            this.UseItemStyleForSubItems = false;
            this.SubItems[0].Name = GroupHeader.HEADER_TIME;
            this.SubItems[1].Name = GroupHeader.HEADER_IP;
            this.SubItems[2].Name = GroupHeader.HEADER_NAME;
            this.SubItems[2].ForeColor = nameColor;
            this.SubItems[3].Name = GroupHeader.HEADER_MESSAGE;
            this.SubItems[3].ForeColor = colorMessage;

            this.SubItems[GroupHeader.HEADER_TIME].Text = TimeStampHelper.GetNow();
            this.SubItems[GroupHeader.HEADER_IP].Text = this.IP;
            this.SubItems[GroupHeader.HEADER_NAME].Text = this.Name;
            this.SubItems[GroupHeader.HEADER_MESSAGE].Text = this.Message;
        }
    }
}
