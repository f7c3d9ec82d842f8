/*
 * A centered 480 by 64 dialog with no heading shows a message above two buttons, Yes on the left
 * half and No on the right. Each button calls the ChooseEvent the caller passed in, and Escape
 * also triggers the No callback.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    public class ConfirmYesNoPanel : Panel
    {
        private GameSFD m_game = GameSFD.Handle;

        private ControlEvents.ChooseEvent m_yesEvent;
        private ControlEvents.ChooseEvent m_noEvent;

        private Label m_lblMessage;

        public ConfirmYesNoPanel(string message, string yesText, string noText, ControlEvents.ChooseEvent yesEvent, ControlEvents.ChooseEvent noEvent)
            : base("", 480, 64)
        {
            this.m_lblMessage = new Label(message);
            this.m_lblMessage.Width = this.Width;
            this.m_lblMessage.TextAlign = Align.Center;
            this.m_lblMessage.SetScrollingText(true);

            this.m_yesEvent = yesEvent;
            this.m_noEvent = noEvent;

            // Each half is Width / 2 - 4 = 236 pixels wide, which leaves an 8-pixel gap. The Yes
            // menu starts at x 0 and the No menu at 480 * 0.5 + 2 = 242, both 32 pixels below the
            // top.
            Menu mMenu1 = new Menu(new Vector2(0.0f, 32f), Width / 2 - 4, 28, this, new MenuItem[]
            {
                new MenuItemButton(yesText.ToUpperInvariant(), this.m_yesEvent, "micon_ok")
            });
            members.Add(mMenu1);
            // Neighbor ids are indexes into members, so Right from the Yes menu (index 0) moves to
            // the No menu (index 1), and the No menu links back with Left.
            mMenu1.NeighborRightId = 1;

            Menu mMenu2 = new Menu(new Vector2(Width * 0.5f + 2.0f, 32f), Width / 2 - 4, 28, this, new MenuItem[]
            {
                new MenuItemButton(noText.ToUpperInvariant(), this.m_noEvent, "micon_cancel")
            });
            members.Add(mMenu2);
            mMenu2.NeighborLeftId = 0;
        }

        public override void KeyPress(Microsoft.Xna.Framework.Input.Keys key)
        {
            // Escape counts as choosing No, with null passed in, but only while no sub-panel is
            // open; otherwise the key follows normal Panel routing.
            if(this.subPanel == null && key == Keys.Escape)
            {
                this.m_noEvent(null);
            }
            else
            {
                base.KeyPress(key);
            }
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            // The message is centered horizontally on screen at the panel's top edge, using the
            // same centering as Panel.UpdatePosition.
            this.m_lblMessage.Draw(batch, elapsed, new Vector2(GameSFD.WIDTHf * 0.5f, GameSFD.HEIGHTf * 0.5f - Height * 0.5f));
        }
    }
}
