/*
 * A menu element that shows the shared game chat and passes typed keys to it. Initialize
 * subscribes to the chat's message-entered event, whose handler marks the chat as in the lobby;
 * Dispose removes that subscription and leaves the lobby only when no input is pending.
 */
using SFD.MenuControls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    public class ChatBox : Element
    {
        public ChatBox(Vector2 localPosition, int width, int height, Panel parentPanel) : base(localPosition, width, height, parentPanel)
        {
            this.Transparent = true;
            this.ShowBorder = true;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Must be paired with the removal in Dispose, or the static event keeps calling this
            // control after it is gone.
            GameChat.EnterMessageEvent += new GameChat.EnterMessage(GameChat_EnterMessageEvent);
        }

        public override void MouseClick(Rectangle mouseSelection)
        {

        }

        void GameChat_EnterMessageEvent(string message)
        {
            GameChat.InLobby(true);
        }

        public override void KeyPress(Keys key)
        {
            base.KeyPress(key);
            switch (key)
            {
                case Keys.Down: { ParentPanel.SelectMember(NeighborDownId); break; }
                case Keys.Left: { ParentPanel.SelectMember(NeighborLeftId); break; }
                case Keys.Up: { ParentPanel.SelectMember(NeighborUpId); break; }
                case Keys.Right: { ParentPanel.SelectMember(NeighborRightId); break; }

                // Arrow keys move focus to neighbouring elements; every other key is typed into
                // the chat.
                default: GameChat.KeyPress(key); break;
            }
        }

        public override void MouseMove(Rectangle currentSelection, Rectangle previousSelection)
        {
        }

        public bool Transparent { get; set; }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            // Y works out to BorderArea.Height - BorderArea.Y - 6; with Y = 400 and Height = 100
            // that is -306.
            Vector2 boxPos = new Vector2(BorderArea.X - 10, -(BorderArea.Y - BorderArea.Height + 6));
            GameChat.Draw(batch, elapsed, boxPos, Focus != Focus.None);
        }

        public override void Dispose()
        {
            if (GameChat.CurrentInput == "")
            {
                GameChat.InLobby(false);
            }
            
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in Initialize.
            GameChat.EnterMessageEvent -= new GameChat.EnterMessage(GameChat_EnterMessageEvent);

            base.Dispose();
        }
    }
}
