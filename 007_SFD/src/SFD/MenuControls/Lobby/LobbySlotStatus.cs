/*
 * A slot cell showing the slot's state as localised text: closed, open, CPU or player. Its
 * dropdown offers the first three states, and the index chosen equals the State value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    /// <summary>
    /// The status cell of a slot: closed, open, a bot or a player (with the name)
    /// </summary>
    public class LobbySlotStatus : LobbySlot
    {
        /// <summary>
        /// Numbers match the dropdown order in Choose. PlayerFilled (3) is never offered there and
        /// can only come from SetValue.
        /// </summary>
        public enum State
        {
            Closed = 0,
            Open = 1,
            BotFilled = 2,
            PlayerFilled = 3
        }

        private Label m_label;

        public LobbySlotStatus(Vector2 localPosition, int width, Panel parentPanel)
            : base(localPosition, width, parentPanel)
        {
            this.m_label = new Label("");
            this.m_label.Width = width - 8;
            this.SetValue((int)State.Closed);
        }

        /// <summary>
        /// Sets Value without raising LobbySlotValueChanged. A number outside the enum changes
        /// Value but leaves the label text as it was.
        /// </summary>
        public void SetValue(int value)
        {
            this.Value = value;
            switch ((State)value)
            {
                case State.Closed:
                    this.m_label.SetText(LanguageHelper.GetText("menu.lobby.slot.closed"));
                    break;
                case State.Open:
                    this.m_label.SetText(LanguageHelper.GetText("menu.lobby.slot.open"));
                    break;
                case State.BotFilled:
                    this.m_label.SetText(LanguageHelper.GetText("menu.lobby.cpu"));
                    break;
                case State.PlayerFilled:
                    this.m_label.SetText(LanguageHelper.GetText("menu.lobby.player"));
                    break;
            }
        }

        /// <summary>
        /// Replaces the label text set by SetValue, and skips SetText when the text is already the
        /// same.
        /// </summary>
        public void SetText(string text)
        {
            if (this.m_label.Text != text)
            {
                this.m_label.SetText(text);
            }
        }

        public void ForceLabelRedraw()
        {
            this.m_label.ForceLabelReset();
        }

        protected override void Choose()
        {
            // Order Closed, Open, CPU makes the chosen index 0, 1 or 2 equal the matching State
            // value.
            this.OpenDropdown(LanguageHelper.GetText("menu.lobby.slot.closed"), LanguageHelper.GetText("menu.lobby.slot.open"), LanguageHelper.GetText("menu.lobby.cpu"));
        }

        public override void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            base.Draw(spriteBatch, elapsed);
            // A closed slot's text is gray; every other state is white.
            this.m_label.Color = (this.Value == (int)State.Closed) ? Color.Gray : Color.White;
            this.m_label.Draw(spriteBatch, elapsed, new Vector2(this.Position.X + 4, this.Position.Y + (HEIGHT - Label.HEIGHT) / 2));
        }
    }
}
