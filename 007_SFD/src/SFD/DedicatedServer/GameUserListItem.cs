/*
 * Keeps one row in a grouped list view for each joined user or bot, including those who have left.
 * Connected and Disconnected move the row between the online and offline groups given to the
 * constructor and record the join and disconnect times. Update reads fresh values from the live
 * GameUser when there is one, then rewrites the seven named columns. Once the user is gone or
 * disposed, the cached name, IP, ping and type keep their last values, so a departed user still
 * shows its old details.
 */
using System;
using System.Windows.Forms;

namespace SFD.DedicatedServer
{
    /// <summary>
    /// Represent a user or a bot joined on this server. Both current users and users who already left and still shall remain in the list.
    /// </summary>
    public class GameUserListItem : ListViewItem
    {
        public class GroupHeader 
        {
            public const string HEADER_NAME = "Name";
            public const string HEADER_IP = "ip";
            public const string HEADER_PING = "ping";
            public const string HEADER_STATUS = "Status";
            public const string HEADER_USER_TYPE = "userType";      
            public const string HEADER_TIME_JOINED = "timeJoined";
            public const string HEADER_TIME_DISCONNECTED = "timeDisconnected";     
        }

        public enum StatusType
        {
            Connected,
            Disconnected,
        }

        public enum DisconnectReasonType
        {
            Left,
            Kicked,
            Banned,
        }

        /// <summary>
        /// The groups belong to the caller, and the row only switches its Group between them.
        /// </summary>
        private ListViewGroup m_onlineGroup;
        private ListViewGroup m_offlineGroup;

        public GameUser GameUser { get; private set; }
        public string Name { get; private set; }
        public StatusType Status { get; private set; }
        /// <summary>
        /// The caller can set this to mark a kick or ban, and Connected resets it to Left.
        /// </summary>
        public DisconnectReasonType DisconnectReason { get; set;}
        public bool IsUser { get; private set; }
        public bool IsBot { get; private set; }
        public bool IsSpectator { get; private set; }
        public string IP { get; private set; }
        public int Ping { get; private set; }
        public string Type { get; private set; }
        public DateTime JoinedTime { get; private set; }
        public DateTime DisconnectTime { get; private set; }

        public int UserIdentifier { get; private set; }
        public int LocalUserIndex { get; private set; }
        public long RemoteUniqueIdentifier { get; private set; }

        /// <summary>
        /// Seven empty columns with image index 0. The column names set below are the keys that
        /// UpdateListText uses to reach each column.
        /// </summary>
        public GameUserListItem(GameUser gameUser, ListViewGroup onlineGroup, ListViewGroup offlineGroup)
            :
            base(new string[] { "", "", "", "", "", "", "" }, 0)
        {
            this.m_onlineGroup = onlineGroup;
            this.m_offlineGroup = offlineGroup;

            this.UseItemStyleForSubItems = false;
            this.SubItems[0].Name = GroupHeader.HEADER_NAME;
            this.SubItems[1].Name = GroupHeader.HEADER_IP;
            this.SubItems[2].Name = GroupHeader.HEADER_PING;
            this.SubItems[3].Name = GroupHeader.HEADER_STATUS;
            this.SubItems[4].Name = GroupHeader.HEADER_USER_TYPE;
            this.SubItems[5].Name = GroupHeader.HEADER_TIME_JOINED;
            this.SubItems[6].Name = GroupHeader.HEADER_TIME_DISCONNECTED;
            this.Connected(gameUser);
            this.Update();
        }

        public void Connected(GameUser gameUser)
        {
            // Records new data only when the row was offline or now belongs to a different
            // GameUser. Calling this again for the same connected user keeps the original join
            // time and only refreshes the texts.
            if (this.Status != StatusType.Connected || this.GameUser != gameUser)
            {
                this.Group = this.m_onlineGroup;
                this.Status = StatusType.Connected;
                this.DisconnectReason = DisconnectReasonType.Left;
                this.GameUser = gameUser;
                this.UserIdentifier = gameUser.UserIdentifier;
                this.LocalUserIndex = gameUser.LocalUserIndex;
                // The identifiers are copied here so they stay available after GameUser is cleared
                // on disconnect.
                this.RemoteUniqueIdentifier = gameUser.GetGameConnectionTagRemoteUniqueIdentifier();
                this.JoinedTime = DateTime.Now;
            }
            this.Update();
        }

        public void Disconnected()
        {
            // Repeated calls keep the first disconnect time. DisconnectReason is left unchanged,
            // so a Kicked or Banned value set beforehand appears in the status column.
            if (Status != StatusType.Disconnected)
            {
                this.Group = this.m_offlineGroup;
                this.Status = StatusType.Disconnected;
                this.GameUser = null;
                this.DisconnectTime = DateTime.Now;
            }
            this.Update();
        }


        private void UpdateInternalData()
        {
            // With no live user nothing is read and the cached values stay as they are. Update
            // still refreshes the list text afterwards.
            if (this.GameUser == null || this.GameUser.IsDisposed) { return; }

            this.Name = this.GameUser.GetProfileName();
            this.IsUser = this.GameUser.IsUser;
            this.IsBot = this.GameUser.IsBot;
            this.IsSpectator = this.GameUser.IsSpectator;
            this.IP = this.GameUser.GetNetIP();
            this.Ping = this.GameUser.Ping;

            // When more than one flag is true, Spectator takes priority over Player, and Player
            // over Bot.
            if (this.IsSpectator)
            {
                this.Type = "Spectator";
            }
            else if (this.IsUser)
            {
                this.Type = "Player";
            }
            else if (this.IsBot)
            {
                this.Type = "Bot";
            }
            else
            {
                this.Type = "";
            }

            UpdateListText();
        }

        private void UpdateListText()
        {
            this.SubItems[GroupHeader.HEADER_NAME].Text = this.Name;
            this.SubItems[GroupHeader.HEADER_STATUS].Text = this.GetStatusString();
            this.SubItems[GroupHeader.HEADER_USER_TYPE].Text = this.Type;
            // DisconnectTime stays at DateTime.MinValue until the first disconnect, and that value
            // shows as an empty cell.
            this.SubItems[GroupHeader.HEADER_TIME_DISCONNECTED].Text = this.DisconnectTime != DateTime.MinValue ? this.DisconnectTime.ToString("G") : "";
            this.SubItems[GroupHeader.HEADER_TIME_JOINED].Text = this.JoinedTime.ToString("G");

            this.SubItems[GroupHeader.HEADER_IP].Text = this.IP;

            //Update ping
            this.SubItems[GroupHeader.HEADER_PING].Text = this.IsUser ? this.Ping.ToString() : "";
            // The ping color is set even for non-users, whose ping text is empty.
            this.SubItems[GroupHeader.HEADER_PING].ForeColor = SFDDedicatedServerForm.NormalizeColor(Constants.GetPingColor(this.Ping).ToWinDrawColor());
        }

        /// <summary>
        /// A connected row reads "Online". A disconnected row shows "Kicked" or "Banned", or an
        /// empty cell when the user simply left.
        /// </summary>
        private string GetStatusString() 
        {
            if (this.Status == StatusType.Connected)
            {
                return "Online";
            }
            else if(this.Status == StatusType.Disconnected)
            {
                if (this.DisconnectReason == DisconnectReasonType.Left)
                {
                    return "";
                }
                else if(this.DisconnectReason == DisconnectReasonType.Kicked)
                {
                    return "Kicked";
                }
                else if (this.DisconnectReason == DisconnectReasonType.Banned)
                {
                    return "Banned";
                }
            }

            return "";
        }

        public void Update()
        {
            if (this.GameUser != null)
            {
                // A disposed user is dropped so that UpdateInternalData stops reading from it, and
                // Status is not changed here.
                if (this.GameUser.IsDisposed)
                {
                    this.GameUser = null;
                }
            }

            this.UpdateInternalData();
            this.UpdateListText();
        }

        public void Dispose()
        {
            // Only clears the references the row holds; the list view and the groups are left
            // untouched.
            this.GameUser = null;
            this.m_onlineGroup = null;
            this.m_offlineGroup = null;
        }

    }
}
