/*
 * One game browser row: five labels hold the Name, Players, Map, Mode and Ping texts, next to the
 * server instance the row stands for. Label widths depend on the menu width, so they are set in
 * Initialize rather than in the constructor. Selecting a row makes the name and map labels scroll,
 * and deselecting stops them. Dispose drops the server reference before the base dispose.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    /// <summary>
    /// One game server row in the game browser
    /// </summary>
    public class GameBrowserMenuItem : MenuItem
    {
        /// <summary>
        /// Start of each column (name, players, map, mode, ping) as a part of the row width
        /// </summary>
        public static readonly float[] COLUMNS = new float[] { 0f, 0.42f, 0.57f, 0.82f, 0.9f };

        public SFDGameServerInstance Game { get; set; }

        /// <summary>
        /// Each text property reads and writes one label by its index in COLUMNS order: 0 name, 1
        /// players, 2 map, 3 mode, 4 ping.
        /// </summary>
        public string Name { get { return m_columns[0].Text; } set { m_columns[0].SetText(value); } }
        public string Players { get { return m_columns[1].Text; } set { m_columns[1].SetText(value); } }
        public string Map { get { return m_columns[2].Text; } set { m_columns[2].SetText(value); } }
        public string Mode { get { return m_columns[3].Text; } set { m_columns[3].SetText(value); } }
        public string Ping { get { return m_columns[4].Text; } set { m_columns[4].SetText(value); } }

        private Label[] m_columns;

        public GameBrowserMenuItem()
        {
            // There is one label per COLUMNS entry, and each starts empty until a property sets
            // it.
            m_columns = new Label[COLUMNS.Length];
            for (int i = 0; i < m_columns.Length; i++)
            {
                m_columns[i] = new Label("");
            }
        }

        public override void Initialize(Menu parentMenu)
        {
            base.Initialize(parentMenu);
            for (int i = 0; i < m_columns.Length; i++)
            {
                float end = (i + 1 < COLUMNS.Length) ? COLUMNS[i + 1] : 1f;
                // The same width rule as the heading is used, but based on the parent menu's
                // width. In a menu 600 wide, ping runs from 0.9 to 1 and gets (1 - 0.9) * 600 - 4
                // = 56 pixels.
                m_columns[i].Width = (int)((end - COLUMNS[i]) * parentMenu.Width) - 4;
            }
        }

        public override void Select()
        {
            base.Select();
            // Only the name and map labels scroll while the row is selected; players, mode and
            // ping stay still.
            m_columns[0].SetScrollingText(true);
            m_columns[2].SetScrollingText(true);
        }

        public override void Deselect()
        {
            base.Deselect();
            m_columns[0].SetScrollingText(false);
            m_columns[2].SetScrollingText(false);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            for (int i = 0; i < m_columns.Length; i++)
            {
                // Each label is drawn at the row's X plus its column start times the row width, on
                // the row's top line.
                m_columns[i].Draw(batch, elapsed, new Vector2(this.Position.X + COLUMNS[i] * this.Width, this.Position.Y));
            }
        }

        public override void Dispose()
        {
            Game = null;
            base.Dispose();
        }
    }
}
