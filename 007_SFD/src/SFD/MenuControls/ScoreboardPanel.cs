/*
 * Shows the in-game scoreboard: a heading with the current map and map-rotation status above a
 * header row and eight player rows of seven cells each. FillPlayerList builds the cells and wires
 * keyboard neighbours as a grid seven wide. Each frame Update reads the GameInfo of the network
 * client or of the running local world, refreshes the labels and rows, repositions the panel, and
 * enables or disables the slots depending on whether the game menu panel is active. Pressing Left
 * on the leftmost column hands focus back to the owning GameMenu.
 */
using SFD;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.MenuControls;
using SFD;

namespace SFD.MenuControls
{
    public class ScoreboardPanel : Panel
    {
        /// <summary>
        /// Map heading drawn at the panel's top; the second, orange scrolling label below it shows
        /// the map-rotation countdown.
        /// </summary>
        Label m_mapLabel = new Label("");
        Label m_mapLabel2 = new Label("");
        LobbySlotRow[] m_slotsRows;
        GameMenu m_gameMenu;

        /// <summary>
        /// Cells per player row; members are laid out row by row with this stride, and the
        /// neighbour wiring depends on it.
        /// </summary>
        int m_slotsPerRow = 7;

        List<LobbySlotHeaderColumn> m_headers = new List<LobbySlotHeaderColumn>();

        /// <summary>
        /// Set when Visible changes, so the next Update passes a forced refresh to every row.
        /// </summary>
        bool m_forceUpdateLabels = false;
        bool m_visible;

        /// <summary>
        /// Keeps the missing-GameInfo message to a single report; nothing here resets it.
        /// </summary>
        bool m_warningDone = false;

        public ScoreboardPanel(GameMenu gameMenu)
            : base(560, 512)
        {
            m_gameMenu = gameMenu;

            m_mapLabel.Width = Width;
            m_mapLabel2.Width = Width;
            m_mapLabel2.Color = Constants.COLORS.MENU_ORANGE;
            m_mapLabel2.SetScrollingText(true);

            FillPlayerList();
        }

        /// <summary>
        /// Header widths are 150, 50, 90, 50, 75, 75 and 50, totalling 540 of the 560-pixel width;
        /// the row cells below use the same widths so the columns line up.
        /// </summary>
        public void FillPlayerList()
        {
            m_slotsRows = new LobbySlotRow[8];

            //Add header column
            int currX = 0;
            int currY = 64;

            LobbySlotHeaderColumn header;

            header = new LobbySlotHeaderColumn(LanguageHelper.GetText("menu.scoreboard.header.status"), new Vector2(currX, currY), 150, this);
            currX += header.Width;
            m_headers.Add(header);

            header = new LobbySlotHeaderColumn("-", new Vector2(currX, currY), 50, this);
            currX += header.Width;
            m_headers.Add(header);

            header = new LobbySlotHeaderColumn(LanguageHelper.GetText("menu.scoreboard.header.team"), new Vector2(currX, currY), 90, this);
            currX += header.Width;
            m_headers.Add(header);

            header = new LobbySlotHeaderColumn(LanguageHelper.GetText("menu.scoreboard.header.ping"), new Vector2(currX, currY), 50, this);
            currX += header.Width;
            m_headers.Add(header);

            header = new LobbySlotHeaderColumn(LanguageHelper.GetText("menu.scoreboard.header.wins"), new Vector2(currX, currY), 75, this);
            currX += header.Width;
            m_headers.Add(header);

            header = new LobbySlotHeaderColumn(LanguageHelper.GetText("menu.scoreboard.header.losses"), new Vector2(currX, currY), 75, this);
            currX += header.Width;
            m_headers.Add(header);

            header = new LobbySlotHeaderColumn("-", new Vector2(currX, currY), 50, this);
            m_headers.Add(header);

            // True when a server handle exists; passed to every team cell and row.
            bool isClient = GameSFD.Handle.Server != null;

            for (int i = 0; i < 8; ++i)
            {
                int x = 0;
                // Rows sit 28 pixels below the header line and 50 pixels apart: row 0 at y = 92,
                // row 7 at y = 442.
                int y = 64 + 28 + i * 50;

                LobbySlotStatus statusPanel = new LobbySlotStatus(new Vector2(x, y), 150, this);
                members.Add(statusPanel);
                x += statusPanel.Width;

                LobbySlotPortrait portraitPanel = new LobbySlotPortrait(new Vector2(x, y), 50, this);
                members.Add(portraitPanel);
                x += portraitPanel.Width;

                LobbySlotTeam teamPanel = new LobbySlotTeam(new Vector2(x, y), 90, this, true, isClient);
                members.Add(teamPanel);
                x += teamPanel.Width;

                LobbySlotLatency latencyPanel = new LobbySlotLatency(new Vector2(x, y), 50, this);
                members.Add(latencyPanel);
                x += latencyPanel.Width;

                LobbySlotWinsLosses winsPanel = new LobbySlotWinsLosses(new Vector2(x, y), 75, this);
                members.Add(winsPanel);
                x += winsPanel.Width;

                LobbySlotWinsLosses lossesPanel = new LobbySlotWinsLosses(new Vector2(x, y), 75, this);
                members.Add(lossesPanel);
                x += lossesPanel.Width;

                LobbySlotLoadingProgress loadingPanel = new LobbySlotLoadingProgress(new Vector2(x, y), 50, this);
                members.Add(loadingPanel);

                // The row object takes the seven cells just added to members.
                m_slotsRows[i] = new LobbySlotRow(i, isClient, statusPanel, portraitPanel, teamPanel, latencyPanel, winsPanel, lossesPanel, loadingPanel);

            }

            // With 7 cells per row, member id = row * 7 + column. For example id 8 (row 1, column
            // 1) gets left 7, right 9, up 1 and down 15, while id 55, the last cell, gets no right
            // or down neighbour. Column 0 never gets a left neighbour, which KeyPress relies on.
            for (int id = 0; id < members.Count; id++)
            {
                if (id % m_slotsPerRow != 0)
                {
                    members[id].NeighborLeftId = id - 1;
                }

                if (id % m_slotsPerRow != m_slotsPerRow - 1)
                {
                    members[id].NeighborRightId = id + 1;
                }

                if (id - m_slotsPerRow >= 0)
                {
                    members[id].NeighborUpId = id - m_slotsPerRow;
                }

                if (id + m_slotsPerRow < members.Count)
                {
                    members[id].NeighborDownId = id + m_slotsPerRow;
                }
            }
        }

        public override void Initialize(Panel parentPanel, GameSFD game)
        {
            base.Initialize(parentPanel, game);
            // Starts with nothing focused, so the scoreboard does not take input when it first
            // appears.
            SelectedMember.SetFocus(Focus.None);
        }

        public override void KeyPress(Keys key)
        {
            // Left on a cell with no left neighbour drops focus and returns selection to the game
            // menu instead of moving.
            if (key == Keys.Left && SelectedMember.NeighborLeftId == -1)
            {
                if (m_gameMenu != null)
                {
                    SelectedMember.SetFocus(Focus.None);
                    m_gameMenu.DeselectScoreboard();
                    return;
                }
            }

            base.KeyPress(key);
        }

        /// <summary>
        /// Only a real change sets the refresh flag.
        /// </summary>
        public bool Visible
        {
            get
            {
                return m_visible;
            }
            set
            {
                if (m_visible != value)
                {
                    m_forceUpdateLabels = true;
                    m_visible = value;
                }
            }
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            // GameInfo comes from the network client when there is one, otherwise from the active
            // world of the running state; either source can be absent.
            GameInfo gameInfo = null;
            if (GameSFD.Handle.Client != null)
            {
                gameInfo = GameSFD.Handle.Client.GameInfo;
            }
            else
            {
                States.IState state = GameSFD.Handle.GetRunningState();
                var world = state != null ? state.GetActiveGameWorld() : null;
                if (world != null)
                {
                    gameInfo = world.GameInfo;
                }
            }

            if (gameInfo == null || gameInfo.IsDisposed)
            {
                if (!m_warningDone)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Scoreboard information couldn't find a running GameInfo");
                    m_warningDone = true;
                }
            }
            else
            {

                // Format arguments in order: upper-cased map name, official or custom text,
                // rotation category, interval and fights left.
                string mapLabel = string.Format(LanguageHelper.GetText("menu.scoreboard.heading.nowPlaying"),
                    gameInfo.CurrentMapName.ToUpper(),
                    LanguageHelper.GetText(gameInfo.CurrentMapIsOfficial ? "menu.scoreboard.officialMap" : "menu.scoreboard.customMap"),
                    gameInfo.MapRotation.MapOrderCategory, gameInfo.MapRotation.Interval,
                    gameInfo.MapRotation.IntervalFightsLeft);
                m_mapLabel.SetText(mapLabel);

                string map2Label = "";
                // Countdown text appears only for an active rotation with a positive interval. For
                // example, interval 3 with 2 fights left gives the in-X-rounds text with 2, then
                // the plural text with the category and 3; with 1 fight left the next-round text
                // is used instead.
                if (gameInfo.MapRotation.Active && gameInfo.MapRotation.Interval > 0)
                {
                    if (gameInfo.MapRotation.IntervalFightsLeft == 1)
                    {
                        map2Label = LanguageHelper.GetText("menu.scoreboard.mapRotation.nextRound");
                    }
                    else
                    {
                        map2Label = string.Format(LanguageHelper.GetText("menu.scoreboard.mapRotation.inXRounds"), gameInfo.MapRotation.IntervalFightsLeft);
                    }
                    map2Label += " " + string.Format(LanguageHelper.GetText(gameInfo.MapRotation.Interval > 1 ? "menu.scoreboard.mapRotation.plural" : "menu.scoreboard.mapRotation.singular"), gameInfo.MapRotation.MapOrderCategory.ToString(), gameInfo.MapRotation.Interval);
                }
                m_mapLabel2.SetText(map2Label);

                // Player rows are refreshed only when a client exists.
                if (GameSFD.Handle.Client != null)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        m_slotsRows[i].Update(elapsed, gameInfo, m_forceUpdateLabels);
                    }
                }

                // Cleared only after a pass that found GameInfo, so a forced refresh waits until
                // one is available.
                m_forceUpdateLabels = false;

            }

            // Position and slot enablement are applied every frame, even without GameInfo.
            UpdatePosition();
            if (GameMenu.GameMenuPanelActive)
            {
                Enable();
            }
            else
            {
                Disable();
            }
        }

        /// <summary>
        /// Centres the panel, but when the game menu panel is visible and the centred x would fall
        /// below 240, it centres in the area right of x = 240 instead; with a screen 800 wide, 400
        /// - 280 = 120 &lt; 240, so x = 240 + (280 - 280) = 240. With tips active, the vertical
        /// centre is taken over HEIGHT - 80.
        /// </summary>
        public override void UpdatePosition()
        {
            float posX = 0;
            float posY = 0;

            if (m_gameMenu != null && m_gameMenu.GameMenuPanelVisible)
            {
                posX = GameSFD.WIDTH * 0.5f - Width * 0.5f;
                if (posX < 240)
                {
                    posX = 240 + ((GameSFD.WIDTH - 240) * 0.5f - Width * 0.5f);
                }
            }
            else
            {
                posX = GameSFD.WIDTH * 0.5f - Width * 0.5f;
            }

            if (GameplayTips.TipsActive)
            {
                posY = (GameSFD.HEIGHT - 80) * 0.5f - Height * 0.5f;
            }
            else
            {
                posY = GameSFD.HEIGHT * 0.5f - Height * 0.5f;
            }
            Position = new Vector2(posX, posY);
        }

        private void Enable()
        {
            foreach (Element e in members)
            {
                if (e.GetType() == typeof(LobbySlot))
                {
                    LobbySlot l = (LobbySlot)e;
                    l.Enable();
                }
            }
        }

        private void Disable()
        {
            foreach (Element e in members)
            {
                if (e.GetType() == typeof(LobbySlot))
                {
                    LobbySlot l = (LobbySlot)e;
                    l.Disable();
                }
            }
        }

        /// <summary>
        /// A translucent black backing at alpha 128 extends 10 pixels past the panel on every side;
        /// headers are drawn before the members, and the two map labels last, the second 28 pixels
        /// below the first.
        /// </summary>
        public override void Draw(SpriteBatch batch, float elapsed)
        {
            //DRAW BACKGROUND
            Color background = new Color(0, 0, 0, 128);
            Rectangle area = this.Area;
            area.Inflate(10, 10);
            batch.Draw(Constants.WhitePixel, area, background);

            foreach (LobbySlotHeaderColumn c in m_headers)
            {
                c.Draw(batch, elapsed);
            }
            base.Draw(batch, elapsed);
            m_mapLabel.Draw(batch, elapsed, Position + new Vector2(0, 0));
            m_mapLabel2.Draw(batch, elapsed, Position + new Vector2(0, 28));
        }

        /// <summary>
        /// Rows are disposed before the base panel disposes its members.
        /// </summary>
        public override void Dispose()
        {
            for (int i = 0; i < m_slotsRows.Length; i++)
            {
                m_slotsRows[i].Dispose();
                m_slotsRows[i] = null;
            }
            m_slotsRows = null;
            base.Dispose();
        }
    }
}
