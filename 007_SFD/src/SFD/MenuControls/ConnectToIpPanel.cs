/*
 * Lets the user type a game address, splits off an optional port, saves the typed text and starts
 * connecting. The constructor builds a menu with the address field, a separator, and Connect and
 * Back buttons. When the input is bad, connect shows an error and the panel stays open. When it is
 * good, connect hands the host and port to ConnectingHelper and opens a ConnectingPanel. Update
 * watches the shared LobbyPanel.ClientGotoLobby flag, which the client sets when it has joined,
 * and then opens a lobby panel on top.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    /// <summary>
    /// Main menu "Connect to IP": an address (host or host:port), remembered as LAST_CONNECT_TO_IP
    /// </summary>
    public class ConnectToIpPanel : Panel
    {
        private Menu m_menu;
        private MenuItemText m_address;

        public ConnectToIpPanel()
            : base(LanguageHelper.GetText("button.connectToIP"), 400, 200)
        {
            m_address = new MenuItemText(LanguageHelper.GetText("menu.connectToIP.address"), Constants.LAST_CONNECT_TO_IP);

            m_menu = new Menu(new Vector2(0, 50), Width, Height - 50, this,
                new MenuItem[] {
                    m_address,
                    new MenuItemSeparator(""),
                    new MenuItemButton(LanguageHelper.GetText("button.connect").ToUpperInvariant(), new ControlEvents.ChooseEvent(this.connect), "micon_ok"),
                    new MenuItemButton(LanguageHelper.GetText("button.back").ToUpperInvariant(), new ControlEvents.ChooseEvent(this.exit), "micon_cancel"),
                });

            members.Add(m_menu);
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            if (LobbyPanel.ClientGotoLobby == true)
            {
                OpenSubPanel(new LobbyPanel(false));
            }
        }

        private void connect(object sender)
        {
            // Only the last colon counts, and only when it is not the first character. "host:7777"
            // gives host "host" and port 7777. ":7777" keeps the whole text as the address,
            // because the index is 0.
            string address = m_address.Value.Trim();
            // Stays 0 when the text has no port part, and is passed to ConnectingHelper as 0 in
            // that case.
            int port = 0;
            int portIndex = address.LastIndexOf(':');
            if (portIndex > 0)
            {
                // Port text that is not a whole number from 1 to 65535 rejects the whole address.
                // "host:0" and "host:abc" both fail here.
                if (!int.TryParse(address.Substring(portIndex + 1), out port) || port <= 0 || port > 65535)
                {
                    MessageStack.Show(LanguageHelper.GetText("menu.connectToIP.invalidAddress"), MessageStackType.Error);
                    return;
                }
                address = address.Substring(0, portIndex);
            }
            // An empty field, or one holding only a port such as "x:80" trimmed to an empty host,
            // ends here without saving anything.
            if (address.Length == 0)
            {
                MessageStack.Show(LanguageHelper.GetText("menu.connectToIP.invalidAddress"), MessageStackType.Error);
                return;
            }

            // The whole trimmed text is stored and saved, port included, rather than the split
            // host.
            Constants.LAST_CONNECT_TO_IP = m_address.Value.Trim();
            SFDConfig.SaveConfig(SFDConfigSaveMode.LastConnectToIP);

            ConnectingHelper.StartConnecting(address, port);

            // The connecting panel shows that same full text as the name of the game it connects
            // to.
            this.OpenSubPanel(new ConnectingPanel(Constants.LAST_CONNECT_TO_IP));
        }

        private void exit(object sender)
        {
            ParentPanel.CloseSubPanel();
        }

        public override void KeyPress(Keys key)
        {
            // While a sub panel such as the connecting or lobby panel is open, Escape falls
            // through to the base handling instead of closing this panel.
            if (subPanel == null && key == Keys.Escape)
            {
                this.ParentPanel.CloseSubPanel();
                return;
            }
            base.KeyPress(key);
        }
    }
}
