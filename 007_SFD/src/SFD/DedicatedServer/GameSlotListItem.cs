/*
 * Shows one game slot as a five-column row in a WinForms list view. The constructor names the
 * columns, binds the slot and fills the row once. Nothing here watches the slot, so Update must be
 * called again whenever the slot changes. Update collects texts and optional colors into a
 * temporary list, then copies them into the columns by position, so what each column holds depends
 * on the slot state and not on the column name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SFD.DedicatedServer
{
    public class GameSlotListItem : ListViewItem
    {
        /// <summary>
        /// Used to store information for the item text and color for the subitems
        /// </summary>
        private class ListItem
        {
            public string Text;
            /// <summary>
            /// Null means no color was chosen, and Update then uses black for the first column and
            /// gray for the others.
            /// </summary>
            public System.Drawing.Color? Color;

            public ListItem(string text)
            {
                this.Text = text;
                this.Color = null;
            }

            public ListItem(string text, System.Drawing.Color c)
            {
                this.Text = text;
                this.Color = c;
            }
        }

        public class GroupHeader
        {
            public const string HEADER_0 = "User";
            public const string HEADER_1 = "Name";
            public const string HEADER_2 = "Team";

            public const string HEADER_3 = "ip";
            public const string HEADER_4 = "ping";
        }

        public GameSlot GameSlot { get; private set; }

        /// <summary>
        /// The base row starts with five empty columns and image index 0, and Update fills them
        /// before the constructor returns.
        /// </summary>
        public GameSlotListItem(GameSlot gameSlot)
            :
            base(new string[] { "", "", "", "", "" }, 0)
        {
            this.SubItems[0].Name = GroupHeader.HEADER_0;
            this.SubItems[1].Name = GroupHeader.HEADER_1;
            this.SubItems[2].Name = GroupHeader.HEADER_2;
            this.SubItems[3].Name = GroupHeader.HEADER_3;
            this.SubItems[4].Name = GroupHeader.HEADER_4;

            this.GameSlot = gameSlot;
            // Turned off so that the per-column ForeColor values set in Update are drawn instead
            // of the row's own style.
            this.UseItemStyleForSubItems = false;
            this.Update();
        }

        /// <summary>
        /// Team.None gives only its team string, and any other team adds its color string in
        /// parentheses after the name.
        /// </summary>
        internal static string CreateTeamString(Team team)
        {
            if(team == Team.None)
            {
                return Constants.GetTeamString(team) + "";
            }

            return Constants.GetTeamString(team) + " (" + Constants.GetTeamColorString(team) + ")";
        }
        
        private string CreateTeamString()
        {
            // While a team change is pending, the cell shows the current team, then " -> ", then
            // the next team.
            if (this.GameSlot.CurrentTeam != this.GameSlot.NextTeam)
            {
                return CreateTeamString(this.GameSlot.CurrentTeam) + " -> " + CreateTeamString(this.GameSlot.NextTeam);
            }
            else
            {
                return CreateTeamString(this.GameSlot.CurrentTeam);
            }
        }

        public void Update()
        {
            List<ListItem> itemTexts = new List<ListItem>();
            GameUser gameUser;

            // Each state adds its texts in column order. A state other than the three handled here
            // leaves the list empty, so the loop below blanks every column.
            switch(this.GameSlot.CurrentState)
            {
                case GameSlot.State.Occupied:

                    //Check if user were assigned to the game
                    gameUser = this.GameSlot.GameUser;
                    // An occupied slot whose user is not assigned yet shows only "Updating..." in
                    // the first column.
                    if (gameUser != null)
                    {
                        itemTexts.Add(new ListItem(gameUser.IsUser ? "User" : "Bot"));

                        //Name
                        itemTexts.Add(new ListItem(gameUser.GetProfileName()));

                        //Team
                        itemTexts.Add(new ListItem(this.CreateTeamString(), Constants.GetTeamColor(this.GameSlot.CurrentTeam).ToWinDrawColor()));

                        //Get the connection tag
                        GameConnectionTag connectionTag = gameUser.GetGameConnectionTag();

                        //IP
                        if (connectionTag != null 
                            && connectionTag.NetConnection != null
                            && connectionTag.NetConnection.RemoteEndPoint != null)
                        {
                            // IP and ping are added only when the user has a connection with a
                            // remote endpoint; otherwise the row ends after the team column.
                            itemTexts.Add(new ListItem("IP: " + connectionTag.NetConnection.RemoteEndPoint.Address.ToString()));

                            //Ping
                            int ping = gameUser.Ping;
                            itemTexts.Add(new ListItem("Ping: " + ping.ToString(), Constants.GetPingColor(ping).ToWinDrawColor()));
                        }

                    }
                    else
                    {
                        itemTexts.Add(new ListItem("Updating..."));
                    }

                    break;

                // A closed slot puts its label in the first column and its team in the second, one
                // column to the left of where an occupied slot shows its team.
                case GameSlot.State.Closed:

                    //Closed
                    itemTexts.Add(new ListItem("- " + LanguageHelper.GetText("menu.lobby.slot.closed") + " -"));

                    //Team
                    itemTexts.Add(new ListItem(this.CreateTeamString(), Constants.GetTeamColor(this.GameSlot.CurrentTeam).ToWinDrawColor()));

                    break;

                // An open slot fills three columns: "Empty", the open label, then the team.
                case GameSlot.State.Open:

                    //Empty
                    itemTexts.Add(new ListItem("Empty"));

                    //Open
                    itemTexts.Add(new ListItem("- " + LanguageHelper.GetText("menu.lobby.slot.open") + " -"));

                    //Team
                    itemTexts.Add(new ListItem(this.CreateTeamString(), Constants.GetTeamColor(this.GameSlot.CurrentTeam).ToWinDrawColor()));

                    break;
            }

            //Set the texts
            for (int i = 0; i < this.SubItems.Count; i++)
            {
                // Columns past the collected entries are reset to empty black text, which clears
                // what an earlier state left behind. For example, an occupied row showing IP and
                // ping that becomes closed keeps only columns 0 and 1.
                if (i < itemTexts.Count)
                {
                    this.SubItems[i].Text = itemTexts[i].Text;
                    if (itemTexts[i].Color.HasValue)
                    {
                        // Chosen colors are passed through the form's NormalizeColor before they
                        // are shown.
                        this.SubItems[i].ForeColor = SFDDedicatedServerForm.NormalizeColor(itemTexts[i].Color.Value);
                    }
                    else
                    {
                        this.SubItems[i].ForeColor = i == 0 ? System.Drawing.Color.Black : System.Drawing.Color.Gray;
                    }
                }
                else
                {
                    this.SubItems[i].Text = "";
                    this.SubItems[i].ForeColor = System.Drawing.Color.Black;
                }
            }

            
            // Image 1 marks a closed slot and image 0 marks every other state.
            this.ImageIndex = this.GameSlot.IsClosed ? 1 : 0;
        }
    }
}
