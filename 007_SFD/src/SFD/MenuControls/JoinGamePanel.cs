/*
 * Shows a read-only summary of one listed game server (name, mode, map and player count) with
 * Connect and Back buttons. Choosing Connect starts a connection to the server's IPv4 address and
 * port, then opens a connecting sub panel that shows the game name. Back, or Escape while no sub
 * panel is open, closes this panel through its parent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.States;

namespace SFD.MenuControls
{
    public class JoinGamePanel : Panel
    {
        private Menu m_menu;
        private SFDOnlineServices.SFDGameServer m_server;

        public JoinGamePanel(SFDOnlineServices.SFDGameServer server)
            : base(LanguageHelper.GetText("menu.serverInfo"), 400, 300)
        {
            m_server = server;

            // The first four rows are disabled, so they only display values; the player row reads
            // as current over maximum, e.g. "3/8".
            m_menu = new Menu(new Vector2(0, 50), Width, Height - 50, this,
                new MenuItem[] { 
                    new MenuItemText(LanguageHelper.GetText("menu.hostGame.name"), this.m_server.GameName) {Enabled = false}, 
                    new MenuItemText(LanguageHelper.GetText("menu.hostGame.gameMode"), "VS") {Enabled = false},
                    new MenuItemText(LanguageHelper.GetText("general.map").ToUpper(), this.m_server.MapName) {Enabled = false},

                    new MenuItemText(LanguageHelper.GetText("menu.browseGames.header.players").ToUpper(), 
                    string.Format("{0}/{1}", this.m_server.Players.ToString(), this.m_server.MaxPlayers.ToString())) { Enabled = false },

                    new MenuItemSeparator(""),
                    new MenuItemButton(LanguageHelper.GetText("button.connect").ToUpperInvariant(), new ControlEvents.ChooseEvent(this.connect), "micon_ok"), 
                    new MenuItemButton(LanguageHelper.GetText("button.back").ToUpperInvariant(), new ControlEvents.ChooseEvent(this.exit), "micon_cancel"), 
                });

            members.Add(m_menu);
        }

        public override void Initialize(Panel parentPanel, GameSFD game)
        {
            base.Initialize(parentPanel, game);
            // Member 0 is the only member, the menu; within it, index ItemCount - 2 is the Connect
            // button (7 items, index 5), so Enter right away connects.
            SelectMember(0);
            m_menu.SelectItem(m_menu.ItemCount-2);
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
        }

        private void connect(object sender)
        {
            string address = m_server.AddressIPv4;
            int port = m_server.Port;
            string gameName = m_server.GameName;

            // The connection is started before the connecting panel opens, so that panel shows
            // progress for an attempt already under way.
            ConnectingHelper.StartConnecting(address, port);

            this.OpenSubPanel(new ConnectingPanel(gameName));
        }

        private void exit(object sender)
        {
            ParentPanel.CloseSubPanel();
        }

        public override void KeyPress(Keys key)
        {
            // Escape closes this panel only when nothing is stacked above it; with a sub panel
            // open the key is passed to the base handling.
            if (subPanel == null && key == Keys.Escape)
            {
                this.ParentPanel.CloseSubPanel();
                return;
            }
            base.KeyPress(key);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
