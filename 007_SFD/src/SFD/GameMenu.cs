/*
 * Manages the in-game pause menu and the scoreboard: it decides when each panel is shown, updated
 * and drawn, and routes mouse and keyboard input between them. The visibility flags are static, so
 * SetMenuActive and SetScoreboardActive work without an instance, while the panels themselves
 * belong to the instance. StateChanged rebuilds the menu panel and creates or destroys the
 * scoreboard as the game state changes. The scoreboard can only be turned on while a panel exists.
 * Every input handler returns early unless the game is in the Game, DSHome or Tutorial state. A
 * focus flag records whether selection is on the scoreboard or on the menu, and SelectScoreboard
 * and DeselectScoreboard move it between the two.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.MenuControls;
using SFD.States;

namespace SFD
{
    public class GameMenu
    {
        /// <summary>
        /// CreateScoreboard sets this shared flag and DestroyScoreboard clears it.
        /// SetScoreboardActive ANDs its argument with it, so the board cannot become active while
        /// no panel exists.
        /// </summary>
        private static bool m_scoreboardPanelAvailable = false;

        /// <summary>
        /// The key that holds the scoreboard open. It is Tab until InitializeKeys replaces it with
        /// the bound key.
        /// </summary>
        private static Keys m_keyShowScoreboard = Keys.Tab;

        private GameSFD m_game;
        private GameMenuPanel m_gameMenuPanel;
        private ScoreboardPanel m_scoreboardPanel;


        /// <summary>
        /// True while selection is on the scoreboard. MouseMove and KeyPress read it to decide
        /// which panel receives input.
        /// </summary>
        private bool m_scoreboardFocused;
        /// <summary>
        /// Moves focus to the scoreboard by removing focus from the menu list and clearing its
        /// selection with index -1.
        /// </summary>
        public void SelectScoreboard()
        {
            m_scoreboardFocused = true;
            m_gameMenuPanel.Menu.SetFocus(Focus.None);
            m_gameMenuPanel.Menu.SelectItem(-1);
        }

        /// <summary>
        /// Returns focus to the menu. If a scoreboard exists, it clears focus on the selected
        /// member and closes any scoreboard sub panel, then focuses and selects the first menu
        /// item. The menu panel must already exist, because it is used without a null check.
        /// </summary>
        public void DeselectScoreboard()
        {
            m_scoreboardFocused = false;
            m_gameMenuPanel.SelectMember(0);
            if (m_scoreboardPanel != null)
            {
                if (m_scoreboardPanel.SelectedMember != null)
                {
                    m_scoreboardPanel.SelectedMember.SetFocus(Focus.None);
                }
                m_scoreboardPanel.CloseSubPanel();
            }

            m_gameMenuPanel.Menu.SetFocus(Focus.Selected);
            m_gameMenuPanel.Menu.SelectItem(0);
        }

        public static void InitializeKeys()
        {
            // Replaces the Tab default with the physical key of the first binding found for
            // virtual key 0x26 at index 0.
            m_keyShowScoreboard = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(0x26, 0).PhysicalKeyValue;
        }

        public static bool GameMenuPanelActive { get; private set; }
        public static bool ScoreboardPanelActive { get; private set; }
        public static bool ScoreboardPanelAvailable { get { return m_scoreboardPanelAvailable; } }

        public bool GameMenuPanelVisible
        {
            get
            {
                return GameMenuPanelActive;
            }
        }

        public bool ScoreboardPanelVisible
        {
            get
            {
                // Three conditions can show the board: the client is loading, the board was
                // activated by its key, or the pause menu is open. It also needs an existing panel
                // and no open menu sub panel covering it. For example, with the menu open and one
                // of its sub panels open, this returns false.
                if((this.ShowLoadingScoreboard || ScoreboardPanelActive || GameMenuPanelActive) && m_scoreboardPanel != null)
                {
                    return !m_gameMenuPanel.HasSubPanelOpen;
                }
                return false;
            }
        }

        public static bool ScoreboardPanelIsVisible
        {
            get
            {
                // A static shortcut through the global game handle. It returns false when either
                // the game or its menu is missing.
                var game = GameSFD.Handle;
                if(game != null)
                {
                    var gameMenu = game.GameMenu;
                    if(gameMenu != null)
                    {
                        return gameMenu.ScoreboardPanelVisible;
                    }
                }
                return false;
            }
        }

        public bool ShowLoadingScoreboard
        {
            get
            {
                // True only when a client exists and is in the Loading state. This lets the
                // scoreboard show during loading without being activated.
                return GameSFD.Handle.Client != null && GameSFD.Handle.Client.CurrentState == ServerClientState.Loading;
            }
        }

        public GameMenu(GameSFD game)
        {
            m_game = game;
            // The menu flag is static, so constructing a GameMenu hides the menu for every user of
            // that flag.
            SetMenuActive(false);
        }

        public void SetupMenu()
        {
            //Dispose old menu if it's not null
            if (m_gameMenuPanel != null)
            {
                m_gameMenuPanel.Dispose();
                m_gameMenuPanel = null;
            }

            //Create new menu panel
            m_gameMenuPanel = new GameMenuPanel();
            // Runs after the old panel is disposed, so only one menu panel is alive at a time.
            m_gameMenuPanel.Initialize(null, m_game);
        }

        public void StateChanged(State newState)
        {
            // Loading, MainMenu and Editor hide both panels and remove the scoreboard. Every other
            // state rebuilds the menu panel. Tutorial drops the scoreboard, and the remaining
            // states create it or keep the existing one.
            if(newState == State.Loading || newState == State.MainMenu || newState == State.Editor)
            {
                SetMenuActive(false);
                SetScoreboardActive(false);
                this.DestroyScoreboard();
            }
            else
            {
                this.SetupMenu();
                if(newState == State.Tutorial)
                {
                    this.DestroyScoreboard();
                }
                else
                {
                    this.CreateScoreboard();
                }
            }
        }

        /// <summary>
        /// Disposes the panel and marks it unavailable, so later SetScoreboardActive(true) calls
        /// are forced to false. ScoreboardPanelActive is not reset here; StateChanged clears it
        /// separately in the Loading/MainMenu/Editor branch.
        /// </summary>
        private void DestroyScoreboard()
        {
            if (m_scoreboardPanel != null)
            {
                m_scoreboardPanel.Dispose();
                m_scoreboardPanel = null;
            }
            m_scoreboardPanelAvailable = false;
        }

        private void CreateScoreboard()
        {
            // An existing panel is kept across state changes and only built when missing. Its
            // border is turned off before Initialize runs.
            if (m_scoreboardPanel == null)
            {
                m_scoreboardPanel = (new ScoreboardPanel(this));
                m_scoreboardPanel.ShowBorder = false;
                m_scoreboardPanel.Initialize(null, m_game);
            }
            m_scoreboardPanelAvailable = true;
        }

        internal static void SetMenuActive(bool value)
        {
            // Logs on every call, even when the value does not change.
            ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, String.Format("GameMenu visibility: {0}", value));
            GameMenuPanelActive = value;
        }

        public static void SetScoreboardActive(bool value)
        {
            // For example, a call with true while no scoreboard exists becomes false. Logging and
            // assignment happen only when the value actually changes.
            value &= m_scoreboardPanelAvailable;
            if (ScoreboardPanelActive != value)
            {
                ScoreboardPanelActive = value;
                ConsoleOutput.ShowMessage(ConsoleOutputType.GameStatus, String.Format("Scoreboard visibility: {0}", value));
            }
        }

        public void Update(double elapsedGameTime)
        {
            if(m_scoreboardPanel != null)
            {
                // Visibility is recomputed every frame and copied to the panel's Visible flag. The
                // panel is updated only while it is visible.
                if(ScoreboardPanelVisible)
                {
                    m_scoreboardPanel.Visible = true;
                    m_scoreboardPanel.Update((float)elapsedGameTime);
                }
                else
                {
                    m_scoreboardPanel.Visible = false;
                }
            }

            if (m_gameMenuPanel != null)
            {
                // The menu panel is updated only while the menu is active.
                if(GameMenuPanelVisible)
                {
                    m_gameMenuPanel.Update((float)elapsedGameTime);
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, double elapsedGameTime)
        {
            if (GameMenuPanelVisible && m_gameMenuPanel != null)
            {
                m_gameMenuPanel.Draw(spriteBatch, (float)elapsedGameTime);
            }

            // The scoreboard is drawn after the menu within the same sprite batch call sequence.
            if (ScoreboardPanelVisible && m_scoreboardPanel != null)
            {
                m_scoreboardPanel.Draw(spriteBatch, (float)elapsedGameTime);
            }
        }

        public void PositionElements()
        {
            if (m_gameMenuPanel != null)
            {
                m_gameMenuPanel.UpdatePosition();
            }

            if(m_scoreboardPanel != null)
            {
                m_scoreboardPanel.UpdatePosition();
            }
        }

        public void MouseClick(Rectangle mouseSelection)
        {
            if(!this.InValidState())
            {
                return;
            }

            // Clicks are handled only while the pause menu is open. A board shown only by holding
            // its key gets no clicks. When both panels are visible, the scoreboard receives the
            // click first.
            if (GameMenuPanelActive)
            {
                if (this.ScoreboardPanelVisible)
                {
                    m_scoreboardPanel.MouseClick(mouseSelection);
                }

                m_gameMenuPanel.MouseClick(mouseSelection);
            }
        }

        public void MouseMove(Point currentLocation, Point previouslyLocation)
        {
            if(!this.InValidState())
            {
                return;
            }

            // The cursor is modeled as 1x1 rectangles so it can be tested against panel areas with
            // Intersects.
            Rectangle mouse = new Rectangle(currentLocation.X, currentLocation.Y, 1, 1);
            Rectangle mousePrev = new Rectangle(previouslyLocation.X, previouslyLocation.Y, 1, 1);
            if(GameMenuPanelActive || this.ScoreboardPanelVisible)
            {
                // While no menu sub panel is open, hovering over the scoreboard moves focus to it.
                // Moving back onto the menu list while the board has focus returns focus to the
                // menu. After either case, the menu panel always receives the move.
                if(!m_gameMenuPanel.HasSubPanelOpen && m_scoreboardPanel != null && mouse.Intersects(m_scoreboardPanel.Area))
                {
                    this.SelectScoreboard();
                    m_scoreboardPanel.MouseMove(mouse, mousePrev);
                }
                else
                {
                    if(m_scoreboardFocused && mouse.Intersects(m_gameMenuPanel.Menu.Area))
                    {
                        this.DeselectScoreboard();
                    }
                    
                }
                m_gameMenuPanel.MouseMove(mouse, mousePrev);
            }
        }

        public void MouseDown(Rectangle mouseSelection)
        {
            if (!this.InValidState())
            {
                return;
            }

            // Unlike MouseClick, a press reaches a visible scoreboard even when the menu is
            // closed.
            if(this.ScoreboardPanelVisible)
            {
                m_scoreboardPanel.MouseDown(mouseSelection);
            }

            if (GameMenuPanelActive)
                m_gameMenuPanel.MouseDown(mouseSelection);
        }

        public void MouseScrollEvent(Rectangle mouseSelection, int scrollValue)
        {
            if (!this.InValidState())
            {
                return;
            }

            if (ScoreboardPanelVisible)
                m_scoreboardPanel.MouseScroll(mouseSelection, scrollValue);

            if (GameMenuPanelActive)
                m_gameMenuPanel.MouseScroll(mouseSelection, scrollValue);
        }

        public void KeyPress(Keys key)
        {
            if(!this.InValidState())
            {
                return;
            }

            // Pressing the scoreboard key while the menu is closed first resets focus, but only if
            // the board is not already active. It then activates the board. Repeated presses while
            // the board is held skip the reset.
            if(key == m_keyShowScoreboard && !GameMenuPanelActive)
            {
                if(!ScoreboardPanelActive)
                {
                    this.DeselectScoreboard();
                }
                SetScoreboardActive(true);
            }
            
            // While a menu sub panel is open, it receives every key, Escape included.
            if(m_gameMenuPanel.HasSubPanelOpen)
            {
                m_gameMenuPanel.KeyPress(key);
            }
            else
            {
                if(key == Keys.Escape)
                {
                    // Escape toggles the menu when the menu is closed or when neither panel has a
                    // sub panel open. Closing the menu moves focus back to the menu list. The
                    // return keeps Escape from reaching either panel. If the scoreboard has a sub
                    // panel open while the menu is active, Escape falls through to the focused
                    // panel.
                    if(!GameMenuPanelActive || !this.SubPanelIsOpen())
                    {
                        SetMenuActive(!GameMenuPanelActive);
                        if (GameMenuPanelActive == false)
                        {
                            this.DeselectScoreboard();
                        }
                        return;
                    }
                }
                if (GameMenuPanelActive)
                {
                    if(m_scoreboardFocused && this.ScoreboardPanelVisible)
                    {
                        m_scoreboardPanel.KeyPress(key);                        
                    }
                    else
                    {
                        m_gameMenuPanel.KeyPress(key);
                    }


                    // Pressing Right on the menu, after the menu has handled the key, moves focus
                    // to the first scoreboard member. This does not happen if the key opened a
                    // menu sub panel.
                    if (m_scoreboardFocused == false && m_scoreboardPanel != null && key == Keys.Right && !m_gameMenuPanel.HasSubPanelOpen)
                    {
                        SelectScoreboard();
                        m_scoreboardPanel.SelectMember(0);
                    }
                }
                else if(ScoreboardPanelVisible)
                {
                    // With the menu closed but the board visible, the first key moves focus to the
                    // board and selects its first member without highlighting it. The board then
                    // handles that key.
                    if(!m_scoreboardFocused && m_scoreboardPanel != null)
                    {
                        SelectScoreboard();
                        m_scoreboardPanel.SelectMember(0);
                        m_scoreboardPanel.SelectedMember.SetFocus(Focus.None);
                    }
                    m_scoreboardPanel.KeyPress(key);
                }
            }
        }

        public bool SubPanelIsOpen()
        {
            if(m_gameMenuPanel.HasSubPanelOpen)
            {
                return true;
            }
            if(m_scoreboardPanel != null && m_scoreboardPanel.HasSubPanelOpen)
            {
                return true;
            }
            return false;
        }

        public void KeyRelease(Keys key)
        {
            if (!this.InValidState())
            {
                return;
            }
            // Releasing the key hides the board. While the menu is open, ScoreboardPanelVisible
            // still keeps the board on screen.
            if (key == m_keyShowScoreboard)
            {
                SetScoreboardActive(false);
            }
        }

        public bool InValidState()
        {
            // Input is accepted only in Game, DSHome or Tutorial.
            return m_game.CurrentState == State.Game || m_game.CurrentState == State.DSHome || m_game.CurrentState == State.Tutorial;
        }
    }
}
