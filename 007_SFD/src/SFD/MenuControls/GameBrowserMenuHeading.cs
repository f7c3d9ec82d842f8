/*
 * Draws one orange, upper-case title for each game browser column, placed and sized from
 * GameBrowserMenuItem.COLUMNS so the titles line up with the rows below. Up and Down move the
 * panel selection to the neighbor members; other keys are ignored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    /// <summary>
    /// The column headings above the game browser
    /// </summary>
    public class GameBrowserMenuHeading : Element
    {
        private GameBrowserMenu m_browser;
        private Label[] m_labels;

        public GameBrowserMenuHeading(Vector2 localPosition, int width, Panel parentPanel, GameBrowserMenu browser)
            : base(localPosition, width, 28, parentPanel)
        {
            m_browser = browser;
            string[] names = new string[]
            {
                LanguageHelper.GetText("menu.browseGames.header.name"),
                LanguageHelper.GetText("menu.browseGames.header.players"),
                LanguageHelper.GetText("menu.browseGames.header.map"),
                LanguageHelper.GetText("menu.browseGames.header.mode"),
                LanguageHelper.GetText("menu.browseGames.header.ping")
            };
            // The loop indexes COLUMNS with every name index, so there must never be more names
            // than columns.
            m_labels = new Label[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                m_labels[i] = new Label(names[i].ToUpper());
                m_labels[i].Color = Constants.COLORS.MENU_ORANGE;
                // Each title spans from its column start to the next column start, and the last
                // one to the full width, minus 4 pixels. With a browser 800 wide, the players
                // title gets (0.57 - 0.42) * 800 - 4 = 116.
                float end = (i + 1 < GameBrowserMenuItem.COLUMNS.Length) ? GameBrowserMenuItem.COLUMNS[i + 1] : 1f;
                m_labels[i].Width = (int)((end - GameBrowserMenuItem.COLUMNS[i]) * browser.Width) - 4;
            }
        }

        public override void KeyPress(Keys key)
        {
            switch (key)
            {
                case Keys.Up:
                    ParentPanel.SelectMember(NeighborUpId);
                    break;
                case Keys.Down:
                    ParentPanel.SelectMember(NeighborDownId);
                    break;
            }
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            for (int i = 0; i < m_labels.Length; i++)
            {
                // X is taken from the browser's position, not the heading's, so the titles sit
                // over the row columns. Y is the heading's own position.
                m_labels[i].Draw(batch, elapsed, new Vector2(m_browser.Position.X + GameBrowserMenuItem.COLUMNS[i] * m_browser.Width, this.Position.Y));
            }
        }
    }
}
