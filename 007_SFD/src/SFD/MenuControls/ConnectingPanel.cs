/*
 * Shows connection progress until the client joins or the user cancels. Each Update polls
 * ConnectingHelper.CurrentStatus and rewrites the centered, scrolling label only when the status
 * changes: a failure text on Stopped, or a lobby text on Running. When LobbyPanel.ClientGotoLobby
 * becomes true, the panel closes itself, so the parent panel can open the lobby. Cancel and Escape
 * both stop the connecting unless it has already stopped, then close the panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    /// <summary>
    /// Shown while ConnectingHelper connects to a game; cancel stops the connecting
    /// </summary>
    public class ConnectingPanel : Panel
    {
        private Label m_lblStatus;
        private MenuItemButton m_cancel;
        private ConnectingHelper.Status m_lastStatus;
        private string m_gameName;

        public ConnectingPanel(string gameName)
            : base(LanguageHelper.GetText("menu.connecting"), 400, 100)
        {
            m_gameName = gameName;
            m_lblStatus = new Label(LanguageHelper.GetText("menu.connecting.to", gameName));
            m_lblStatus.Width = Width;
            m_lblStatus.TextAlign = Align.Center;
            m_lblStatus.SetScrollingText(true);
            // Starting at SettingUp means the first Update changes the label only if the helper
            // already reports another status.
            m_lastStatus = ConnectingHelper.Status.SettingUp;

            m_cancel = new MenuItemButton(LanguageHelper.GetText("button.cancel").ToUpperInvariant(), new ControlEvents.ChooseEvent(this.cancel), "micon_cancel");
            Menu menu = new Menu(new Vector2(0, Height - 28), Width, 28, this, new MenuItem[] { m_cancel });
            members.Add(menu);
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            ConnectingHelper.Status status = ConnectingHelper.CurrentStatus;
            // The label is rewritten only on a change, so it is not reset every frame.
            if (status != m_lastStatus)
            {
                m_lastStatus = status;
                if (status == ConnectingHelper.Status.Stopped)
                {
                    m_lblStatus.SetText(LanguageHelper.GetText("menu.connecting.failed", m_gameName));
                }
                else if (status == ConnectingHelper.Status.Running)
                {
                    m_lblStatus.SetText(LanguageHelper.GetText("menu.lobby.connectingToLobby"));
                }
            }
            // The flag is only read here; the parent panel's own Update opens the lobby.
            if (LobbyPanel.ClientGotoLobby == true)
            {
                ParentPanel.CloseSubPanel();
            }
        }

        private void cancel(object sender)
        {
            // Once Stopped has been seen, no stop call is made; the panel just closes.
            if (m_lastStatus != ConnectingHelper.Status.Stopped)
            {
                ConnectingHelper.StopConnecting();
            }
            ParentPanel.CloseSubPanel();
        }

        public override void KeyPress(Keys key)
        {
            if (key == Keys.Escape)
            {
                cancel(null);
                return;
            }
            base.KeyPress(key);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            // The label is drawn at the panel's horizontal middle, 36 pixels below its top, and
            // its center alignment places the text around that point.
            m_lblStatus.Draw(batch, elapsed, new Vector2(Position.X + Width / 2, Position.Y + 36));
        }
    }
}
