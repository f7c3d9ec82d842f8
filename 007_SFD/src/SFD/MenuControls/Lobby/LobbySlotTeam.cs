/*
 * The team cell of a slot. The dropdown index picked becomes Value, so the list order is team
 * numbers 0 to 4. With showNextTeam set, the large icon shows PreviousValue, and a small icon for
 * Value appears at the right when the two differ. Without it, the large icon shows Value. Unless
 * iconOnly is set, a label with the team name in the team's chat colour follows the icon.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD.MenuControls
{
    /// <summary>
    /// The team cell of a slot. Value is the team the slot will have next fight, PreviousValue the team it has now
    /// </summary>
    public class LobbySlotTeam : LobbySlot
    {
        public int PreviousValue { get; private set; }

        /// <summary>
        /// Hides the team name label and leaves only the icons.
        /// </summary>
        private bool m_iconOnly;
        /// <summary>
        /// Makes the large icon show PreviousValue and adds a small icon for Value when the team is
        /// about to change.
        /// </summary>
        private bool m_showNextTeam;
        private Label m_label;

        public LobbySlotTeam(Vector2 localPosition, int width, Panel parentPanel, bool iconOnly, bool showNextTeam)
            : base(localPosition, width, parentPanel)
        {
            this.m_iconOnly = iconOnly;
            this.m_showNextTeam = showNextTeam;
            this.m_label = new Label("");
            this.m_label.Width = width - 24;
            this.SetValue((int)Team.Independent, (int)Team.Independent);
        }

        public void SetValue(int value, int previousValue)
        {
            this.Value = value;
            this.PreviousValue = previousValue;
            this.m_label.SetText(GetTeamName(value));
        }

        private static string GetTeamName(int team)
        {
            // Values at or below Team.Independent, or above Team.Team4, use the independent name;
            // the rest use "team." plus the number.
            if (team <= (int)Team.Independent || team > (int)Team.Team4)
            {
                return LanguageHelper.GetText("team.independent");
            }
            return LanguageHelper.GetText("team." + team);
        }

        protected override void Choose()
        {
            this.OpenDropdown(GetTeamName(0), GetTeamName(1), GetTeamName(2), GetTeamName(3), GetTeamName(4));
        }

        public override void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            base.Draw(spriteBatch, elapsed);

            Rectangle area = this.Area;
            // The large icon is drawn at twice the texture size and centred vertically. For
            // example, an 8×8 icon becomes 16×16, starting 8 pixels above the cell's centre.
            int shownTeam = this.m_showNextTeam ? this.PreviousValue : this.Value;
            Texture2D icon = Textures.GetTexture("TeamIcon" + shownTeam);
            if (icon != null)
            {
                spriteBatch.Draw(icon, new Rectangle(area.X + 4, area.Center.Y - icon.Height, icon.Width * 2, icon.Height * 2), Color.White);
            }
            if (this.m_showNextTeam && this.Value != this.PreviousValue)
            {
                Texture2D nextIcon = Textures.GetTexture("TeamIcon" + this.Value);
                if (nextIcon != null)
                {
                    spriteBatch.Draw(nextIcon, new Rectangle(area.Right - 4 - nextIcon.Width, area.Center.Y - nextIcon.Height / 2, nextIcon.Width, nextIcon.Height), Color.White);
                }
            }
            if (!this.m_iconOnly)
            {
                // The label colour follows Value, the next team, even when the large icon shows
                // PreviousValue.
                this.m_label.Color = Constants.COLORS.GetTeamColor((Team)this.Value, Constants.COLORS.TeamColorType.ChatName);
                this.m_label.Draw(spriteBatch, elapsed, new Vector2(area.X + 24, area.Y + (HEIGHT - Label.HEIGHT) / 2));
            }
        }
    }
}
