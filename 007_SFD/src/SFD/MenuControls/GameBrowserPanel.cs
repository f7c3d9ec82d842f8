/*
 * Fetches the list of online game servers on a background timer thread, pings each IPv4 server,
 * and shows the servers that pass the ping, has-players and not-full filters as rows in a sortable
 * browser menu. The constructor builds the top action menu, the filter dropdowns and the browser,
 * then requests a first refresh. refresh starts a one-shot timer whose handler fills
 * m_browserGameServers under a lock and sets m_updateBrowser. Update runs on the game loop and
 * rebuilds the rows when that flag is set; otherwise it polls ping completion and queues further
 * rebuilds. Filter and sort choices are written to Constants, saved to config, and then queue a
 * rebuild the same way.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using System.Timers;
using SFD.SFDOnlineServices;

namespace SFD.MenuControls
{
    /// <summary>
    /// Panel listing online game servers with filters and sorting
    /// </summary>
    public class GameBrowserPanel : Panel
    {
        private GameSFD m_game = GameSFD.Handle;
        private GameBrowserMenu m_browser;
        private Menu m_topMenu;
        private Menu m_filterMenu;
        private MenuItemDropdown m_filterMenuItemPing;
        private MenuItemDropdown m_filterMenuItemHasPlayers;
        private MenuItemDropdown m_filterMenuItemNotFull;
        private MenuItemDropdown m_filterMenuItemNoPassword;
        /// <summary>
        /// Text drawn near the bottom of the screen by Draw. Update builds it from the total server
        /// count and, when the filter hides some servers, adds the shown and hidden counts. It
        /// stays null until the first rebuild.
        /// </summary>
        private string m_gamesCountLabel;

        /// <summary>
        /// Client for the online service. It is null when construction failed or after exit has
        /// disposed it; in that case the timer handler reports an error instead of fetching.
        /// </summary>
        private SFDServices m_onlineServices;
        /// <summary>
        /// Starts at DateTime.MinValue so that the first refresh call passes the two-second
        /// throttle.
        /// </summary>
        private DateTime m_lastRefreshTime = DateTime.MinValue;

        /// <summary>
        /// One-shot timer (1 ms, AutoReset false) that moves the fetch off the calling thread. Each
        /// accepted refresh starts it once more.
        /// </summary>
        private System.Timers.Timer m_refreshTimer;
        /// <summary>
        /// All fetched IPv4 servers, unfiltered. The timer thread writes this list and Update reads
        /// it, both under m_browserGamesResourceObject.
        /// </summary>
        private List<SFDGameServerInstance> m_browserGameServers;
        /// <summary>
        /// True from an accepted refresh until the timer handler stores results or hits a service
        /// exception. refresh and Update's ping polling read it under m_refreshingResourceObject.
        /// </summary>
        private bool m_refreshing;
        private object m_refreshingResourceObject;
        private object m_browserGamesResourceObject;
        /// <summary>
        /// Set when at least one server ping was started. Update keeps polling ping state while it
        /// is true and clears it once every listed ping has completed.
        /// </summary>
        private bool m_pingingInAction;

        /// <summary>
        /// Last seen PingCompleted value for each PingTag, so Update can detect a change and queue
        /// a rebuild. Cleared on every accepted refresh.
        /// </summary>
        private Dictionary<PingTag, bool> m_lastPingTagCompletedValues;
        /// <summary>
        /// Maps each server from the last rebuild to its row, or to null if the filter hid it. This
        /// lets ping polling update the ping text of visible rows.
        /// </summary>
        private Dictionary<SFDGameServerInstance, GameBrowserMenuItem> m_gameServerMenuItems;

        /// <summary>
        /// Rebuild request read by Update on the game loop. It is set from the timer thread, from
        /// filter changes and from sort changes.
        /// </summary>
        private bool m_updateBrowser;
        /// <summary>
        /// When true, the next rebuild tries to keep the previously selected row index. Only
        /// ping-driven rebuild requests set it.
        /// </summary>
        private bool m_updateBrowserPreservSelection;

        /// <summary>
        /// Get a new instance of GameBrowserPanel
        /// </summary>
        public GameBrowserPanel() : base(LanguageHelper.GetText("menu.browseGames"), 790, 590)
        {
            // A failed service creation does not stop the panel from being built. Later fetches
            // then report that no service is available.
            try
            {
                m_onlineServices = new SFD.SFDOnlineServices.SFDServices();
            }
            catch
            {
                m_onlineServices = null;
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to create SFDServices for GameBrowserPanel to gameportal.example");
                MessageStack.Show(LanguageHelper.GetText("error.onlineService.createFailed", "gameportal.example"), MessageStackType.Error);
            }

            m_lastPingTagCompletedValues = new Dictionary<PingTag, bool>();
            m_browserGameServers = new List<SFDGameServerInstance>();
            m_browserGamesResourceObject = new object();
            m_gameServerMenuItems = new Dictionary<SFDGameServerInstance, GameBrowserMenuItem>();

            int itemHeight = 56;
            int topItemWidth = 375;

            //Add actionmenu
            m_topMenu = new Menu(new Vector2(0, 50), topItemWidth, itemHeight, this, new MenuItem[]{
                new MenuItemButton(LanguageHelper.GetText("button.refresh").ToUpper(), new SFD.MenuControls.ControlEvents.ChooseEvent(this.refresh)),
                new MenuItemButton(LanguageHelper.GetText("button.back").ToUpper(), new SFD.MenuControls.ControlEvents.ChooseEvent(this.exit), "micon_cancel")
            });
            // Neighbor ids refer to this panel's members by the order they are added: 0 top menu,
            // 1 filter menu, 2 heading, 3 browser.
            m_topMenu.NeighborRightId = 1;
            m_topMenu.NeighborDownId = 2;
            this.members.Add(m_topMenu);

            int filterItemWidth = 375;

            //Add filter menu
            m_filterMenuItemPing = new MenuItemDropdown(LanguageHelper.GetText("menu.browseGames.filter.ping"), new string[]
            {
                LanguageHelper.GetText("menu.browseGames.filter.ping.50"),
                LanguageHelper.GetText("menu.browseGames.filter.ping.75"),
                LanguageHelper.GetText("menu.browseGames.filter.ping.100"),
                LanguageHelper.GetText("menu.browseGames.filter.ping.150"),
                LanguageHelper.GetText("menu.browseGames.filter.ping.200"),
                LanguageHelper.GetText("menu.browseGames.filter.ping.300"),
                LanguageHelper.GetText("menu.browseGames.filter.ping.all")
            });
            m_filterMenuItemHasPlayers = new MenuItemDropdown(LanguageHelper.GetText("menu.browseGames.filter.hasPlayers"), new string[]{ LanguageHelper.GetText("general.on"), LanguageHelper.GetText("general.off")});
            m_filterMenuItemNotFull = new MenuItemDropdown(LanguageHelper.GetText("menu.browseGames.filter.notFull"), new string[] { LanguageHelper.GetText("general.on"), LanguageHelper.GetText("general.off")});
            m_filterMenuItemNoPassword = new MenuItemDropdown(LanguageHelper.GetText("menu.browseGames.filter.noPassword"), new string[] { LanguageHelper.GetText("general.on"), LanguageHelper.GetText("general.off")});

            // Only the ping and not-full dropdowns are placed in the filter menu. The has-players
            // and no-password items are still created and given start values, so UpdateFilter can
            // read their ValueId.
            m_filterMenu = new Menu(new Vector2(Width - filterItemWidth - 30, 50), filterItemWidth, itemHeight, this,
                new MenuItem[]
                {
                    m_filterMenuItemPing,
                    m_filterMenuItemNotFull,
                }
            );

            // The checks run from loosest to tightest, so the last matching one wins. A saved
            // limit of 120 sets 5, then 4, then 3 and stops there, selecting the 150 entry. A
            // limit of 0 passes every check and ends on 6, the "all" entry. A value above 300
            // matches nothing and leaves the dropdown's default.
            if (Constants.FILTER_MAX_PING <= 300) { m_filterMenuItemPing.SetStartValue(5); }
            if (Constants.FILTER_MAX_PING <= 200) { m_filterMenuItemPing.SetStartValue(4); }
            if (Constants.FILTER_MAX_PING <= 150) { m_filterMenuItemPing.SetStartValue(3); }
            if (Constants.FILTER_MAX_PING <= 100) { m_filterMenuItemPing.SetStartValue(2); }
            if (Constants.FILTER_MAX_PING <= 75) { m_filterMenuItemPing.SetStartValue(1); }
            if (Constants.FILTER_MAX_PING <= 50) { m_filterMenuItemPing.SetStartValue(0); }
            if (Constants.FILTER_MAX_PING <= 0) { m_filterMenuItemPing.SetStartValue(6); }

            // Index 0 is "on" and 1 is "off", which matches the ValueId == 0 tests in
            // UpdateFilter.
            m_filterMenuItemHasPlayers.SetStartValue(Constants.FILTER_HAS_PLAYERS ? 0 : 1);
            m_filterMenuItemNotFull.SetStartValue(Constants.FILTER_NOT_FULL ? 0 : 1);
            m_filterMenuItemNoPassword.SetStartValue(Constants.FILTER_NO_PASSWORD ? 0 : 1);

            // Only items in m_filterMenu get the change handler. The cast assumes that every item
            // there is a dropdown.
            for (int i = 0; i < m_filterMenu.ItemCount; i++)
            {
                MenuItemDropdown item = (MenuItemDropdown)m_filterMenu.ItemAt(i);
                item.ValueChangedEvent += new MenuItemValueChangedEvent(UpdateFilter);
            }

            m_filterMenu.NeighborLeftId = 0;
            m_filterMenu.NeighborDownId = 2;
            this.members.Add(m_filterMenu);

            //Add browser
            m_browser = new GameBrowserMenu(new Vector2(0, itemHeight + 100), Width - 22, Height - itemHeight - 100, this, null);
            GameBrowserMenuHeading heading = new GameBrowserMenuHeading(new Vector2(0, m_browser.Position.Y - 32), Width - 10, this, m_browser);
            heading.NeighborDownId = 3;
            heading.NeighborUpId = 0;
            m_browser.NeighborUpId = 2;
            this.members.Add(heading);
            this.members.Add(m_browser);

            //Timer object
            this.m_refreshTimer = new System.Timers.Timer(1);
            // With AutoReset false, each Start fires Elapsed once. System.Timers.Timer raises
            // Elapsed on a thread-pool thread, so the fetch does not run on the game loop.
            this.m_refreshTimer.AutoReset = false;
            this.m_refreshTimer.Elapsed += new ElapsedEventHandler(refreshTimer_Elapsed);

            //Update locks
            this.m_refreshingResourceObject = new object();

            //Update
            this.refresh(this);
            // Writes the initial dropdown values into Constants, saves them and queues a first
            // rebuild before any servers have arrived.
            UpdateFilter(null);
        }

        public override void Initialize(Panel parentPanel, GameSFD game)
        {
            // Selects member 0, the top menu, once the base panel is set up.
            base.Initialize(parentPanel, game);
            SelectMember(0);
        }

        /// <summary>
        /// Detaches every row from its server and from Connect, then removes all rows. It also
        /// empties the server-to-row map, so the next rebuild or exit starts from nothing.
        /// Unsubscribing with a new delegate works because delegates compare equal by target and
        /// method.
        /// </summary>
        private void ClearBrowserItemsWithEvents()
        {
            m_gameServerMenuItems.Clear();
            // Selection is reset before the rows are removed. Update saves the old index
            // beforehand when it wants to restore it.
            m_browser.SelectedIndex = 0;
            for (int i = 0; i < m_browser.ItemCount; i++)
            {
                GameBrowserMenuItem item = (GameBrowserMenuItem)m_browser.ItemAt(i);
                item.Game = null;
                item.ChooseEvent -= new SFD.MenuControls.ControlEvents.ChooseEvent(Connect);
            }
            this.m_browser.RemoveAll();
        }

        /// <summary>
        /// Update the GameBrowserPanel
        /// </summary>
        /// <param name="elapsed">Time elapsed since last update</param>
        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            
            // While ClientGotoLobby is set, the lobby panel opens as a sub-panel and the browser
            // does no other work this frame.
            if (LobbyPanel.ClientGotoLobby == true)
            {
                OpenSubPanel(new LobbyPanel(false));
                return;
            }

            // A queued rebuild takes priority; ping polling waits for a frame with no rebuild
            // pending.
            if (m_updateBrowser)
            {
                int visibleCount = 0;
                int invisibleCount = 0;
                int lastSelectedIndex = m_browser.SelectedIndex;

                // The rows are cleared before the lock is taken, so every rebuild starts from an
                // empty browser.
                ClearBrowserItemsWithEvents();
                lock (m_browserGamesResourceObject)
                {
                // SortBrowserGames takes the same lock again. Monitor locks are re-entrant on one
                // thread, so this nested call does not block.
                SortBrowserGames();

                for (int i = 0; i < m_browserGameServers.Count; i++)
                {
                    SFDGameServerInstance gameServer = m_browserGameServers[i];
                    // Servers the filter hides still get a null entry in m_gameServerMenuItems, so
                    // the map's keys match the full server list.
                    if (this.IncludeGameInFilter(gameServer))
                    {
                        GameBrowserMenuItem item = new GameBrowserMenuItem()
                        {
                            Game = gameServer,
                            Name = gameServer.SFDGameServer.GameName,
                            Ping = gameServer.PingTag.ToString(),
                            Players = gameServer.SFDGameServer.Players + "/" + gameServer.SFDGameServer.MaxPlayers,
                            Map = gameServer.SFDGameServer.MapName,
                            Mode = "VS",
                        };
                        item.ChooseEvent += new SFD.MenuControls.ControlEvents.ChooseEvent(Connect);
                        this.m_browser.Add(item);
                        m_gameServerMenuItems.Add(gameServer, item);
                        visibleCount++;
                    }
                    else
                    {
                        m_gameServerMenuItems.Add(gameServer, null);
                        invisibleCount++;
                    }
                }
                }
                m_updateBrowser = false;
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "m_updateBrowser performed");

                // Nothing is selected when no servers were fetched.
                if (m_browserGameServers.Count > 0)
                {
                    // The selection goes to the first row when preservation is off or when the old
                    // index is greater than the total server count. Otherwise, an index past the
                    // visible rows is clamped to the last visible row. Example: old index 7, 10
                    // servers and 4 visible rows give index 3.
                    if (m_updateBrowserPreservSelection == false || m_browserGameServers.Count < lastSelectedIndex)
                    {
                        lastSelectedIndex = 0;
                    }
                    else if (visibleCount <= lastSelectedIndex)
                    {
                        lastSelectedIndex = visibleCount - 1;
                    }
                    m_browser.SelectItem(lastSelectedIndex);
                }
                // Preservation applies to one rebuild only.
                m_updateBrowserPreservSelection = false;

                // The label always shows the total fetched count. The shown/hidden part is added
                // only when the filter hid at least one server, for example 12 found with 9 shown
                // and 3 hidden.
                m_gamesCountLabel = LanguageHelper.GetText("menu.browseGames.findResult", m_browserGameServers.Count.ToString());
                if (invisibleCount > 0)
                {
                    m_gamesCountLabel += " (" + LanguageHelper.GetText("menu.browseGames.showAndFilterResult", visibleCount.ToString(), invisibleCount.ToString()) + ")";
                }
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, m_gamesCountLabel);
                
                // Forces a full collection after each rebuild, once the previous rows have been
                // dropped.
                GC.Collect();
            }
            else if (m_pingingInAction)
            {
                lock (m_refreshingResourceObject)
                {
                    // Ping polling is skipped while m_refreshing is set, that is, while a
                    // requested fetch has not yet stored its results.
                    if (!m_refreshing)
                    {
                        bool pingsNotYetCompleted = false;
                        for (int i = 0; i < m_browserGameServers.Count; i++)
                        {
                            SFDGameServerInstance gameServer = m_browserGameServers[i];
                            GameBrowserMenuItem gameBrowserMenuItem = null;
                            if (!m_gameServerMenuItems.TryGetValue(gameServer, out gameBrowserMenuItem)) { gameBrowserMenuItem = null; }

                            //Determine if a line needs to be added or removed from the browser and queue an update
                            if (m_lastPingTagCompletedValues.ContainsKey(gameServer.PingTag))
                            {
                                // A change in PingCompleted can move a server in or out of the
                                // ping filter, so it queues a rebuild that keeps the selection.
                                // Servers whose value did not change only get their ping text
                                // refreshed.
                                if (m_lastPingTagCompletedValues[gameServer.PingTag] != gameServer.PingTag.PingCompleted)
                                {
                                    m_lastPingTagCompletedValues[gameServer.PingTag] = gameServer.PingTag.PingCompleted;
                                    m_updateBrowserPreservSelection = true;
                                    m_updateBrowser = true;
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "m_updateBrowser queued");
                                }
                            }
                            else
                            {
                                // The first sighting of a tag also queues a rebuild. Because
                                // refresh clears this map, the first polling pass after a fetch
                                // with servers always queues one.
                                m_lastPingTagCompletedValues.Add(gameServer.PingTag, gameServer.PingTag.PingCompleted);
                                m_updateBrowserPreservSelection = true;
                                m_updateBrowser = true;
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "m_updateBrowser queued");
                            }

                            //Update browser ping time of browser item in any case
                            if (gameBrowserMenuItem != null)
                            {
                                // Visible rows get new ping text on every polling frame without a
                                // rebuild. Hidden servers map to null and are skipped.
                                gameBrowserMenuItem.Ping = gameServer.PingTag.ToString();
                            }

                            if (!gameServer.PingTag.PingCompleted)
                            {
                                pingsNotYetCompleted = true;
                            }
                        }
                        // Polling stops only once every listed server reports PingCompleted. A
                        // later fetch turns it back on.
                        if (!pingsNotYetCompleted)
                        {
                            m_pingingInAction = false;
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Event method for choosing a game from the browser menu
        /// </summary>
        /// <param name="sender">The sender object</param>
        public void Connect(object sender)
        {
            // The sender is the chosen row. Its Game is set in Update and cleared only in
            // ClearBrowserItemsWithEvents, which also unsubscribes this handler.
            GameBrowserMenuItem item = (GameBrowserMenuItem)sender;
            SFDGameServer selectedGameServer = item.Game.SFDGameServer;
            JoinGamePanel panel = new JoinGamePanel(selectedGameServer);
            OpenSubPanel(panel);
        }

        /// <summary>
        /// Event method for closing the subpanel
        /// </summary>
        /// <param name="sender">The sender object</param>
        public void exit(object sender)
        {
            // Rows and their handlers are released and the service client is disposed before the
            // panel closes itself through its parent.
            ClearBrowserItemsWithEvents();

            if (m_onlineServices != null)
            {
                m_onlineServices.Dispose();
                m_onlineServices = null;
            }

            ParentPanel.CloseSubPanel();
        }

        /// <summary>
        /// Event method for searching new games
        /// </summary>
        /// <param name="sender">The sender object</param>
        public void refresh(object sender)
        {
            // Accepts at most one call per two seconds and ignores calls while a fetch or rebuild
            // is pending. These checks and the state changes share a lock with Update's ping
            // polling, so both see the same m_refreshing.
            lock (m_refreshingResourceObject)
            {
                if (DateTime.Now.Subtract(m_lastRefreshTime).TotalSeconds < 2.0)
                {
                    return;
                }
                else if (this.m_refreshing || this.m_updateBrowser)
                {
                    return;
                }
                // Clearing the ping history makes the next polling pass treat every server as new
                // and queue a rebuild.
                m_lastPingTagCompletedValues.Clear();
                m_lastRefreshTime = DateTime.Now;
                m_refreshing = true;
            }
            // The timer starts outside the lock; the fetch itself happens in refreshTimer_Elapsed.
            this.m_refreshTimer.Start();
        }

        /// <summary>
        /// Method responsible for drawing the GameBrowserPanel
        /// </summary>
        /// <param name="batch">The SpriteBatch to draw on</param>
        /// <param name="elapsed">Time elapsed since last update</param>
        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);

            // The count label is centred on the full game width, 50 pixels above the bottom of the
            // screen, not relative to the panel.
            Constants.DrawString(
                batch,
                Constants.Font1,
                m_gamesCountLabel,
                new Vector2(0.5f * GameSFD.WIDTH - 0.5f * Constants.MeasureString(Constants.Font1, m_gamesCountLabel).X, GameSFD.HEIGHT - 50),
                Color.White
            );
        }

        public override void Dispose()
        {
            // Detaching the handler means a later timer tick no longer reaches this panel.
            this.m_refreshTimer.Elapsed -= new ElapsedEventHandler(refreshTimer_Elapsed);
            this.m_refreshTimer = null;
            
            base.Dispose();
        }

        private void refreshTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This runs on a thread-pool thread, so the culture is set for this thread before any
            // text is formatted.
            Constants.SetThreadCultureInfo(Thread.CurrentThread);

            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Running GET GAMES");
            SFDGameServer[] gameServers = null;
            try
            {
                if (m_onlineServices != null)
                {
                    gameServers = this.m_onlineServices.GetGameServers();
                }
                else
                {
                    // A missing client is reported to the console and the message stack, and no
                    // fetch is made.
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "No existing SFDServices for GameBrowserPanel to gameportal.example");
                    MessageStack.Show(LanguageHelper.GetText("error.onlineService.noServiceAvailable", "gameportal.example"), MessageStackType.Error);
                    return;
                }
            }
            catch
            {
                // A service exception is reported and clears m_refreshing, so a later refresh can
                // run.
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Online service failed to respond (get games)");
                MessageStack.Show(LanguageHelper.GetText("error.onlineService.callFailed", "gameportal.example"), MessageStackType.Error);
                m_refreshing = false;
                return;
            }

            if (gameServers == null)
            {
                // A null result is reported as an error and leaves the current list and the
                // rebuild flag unchanged.
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Running GET GAMES returned nothing");
                MessageStack.Show("Online service returned nothing ?", MessageStackType.Error);
                m_refreshing = false;
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Running GET GAMES returned " + gameServers.Length + " games");
                // The list is replaced under m_browserGamesResourceObject, so Update never sorts
                // or reads it while it is half-filled.
                lock (m_browserGamesResourceObject)
                {
                this.m_browserGameServers.Clear();
                for (int i = 0; i < gameServers.Length; i++)
                {
                    SFDGameServerInstance gameServer = new SFDGameServerInstance(gameServers[i]);

                    //Only support IPv4 - server must be IPv4
                    if (gameServer.IsIPv4)
                    {
                        // Each kept server has its ping started at once. m_pingingInAction turns
                        // on only if at least one server is kept.
                        m_browserGameServers.Add(gameServer);
                        SFD.Pinging.Ping(gameServer.PingTag);
                        m_pingingInAction = true;
                    }
                }
                }
                // Clearing m_refreshing and setting m_updateBrowser lets the next Update rebuild
                // the rows and then start ping polling.
                m_refreshing = false;
                m_updateBrowser = true;
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "m_updateBrowser queued");
            }
        }


        /// <summary>
        /// Choosing the current sort column flips its direction, and choosing another column sorts
        /// it ascending. The choice is stored in Constants and saved, and a rebuild is queued.
        /// Example: column 1 ascending, chosen again, becomes column 1 descending.
        /// </summary>
        public void SetSortColumn(int columnIndex)
        {
            if (Constants.FILTER_COLUMN_SORT_INDEX == columnIndex)
            {
                Constants.FILTER_COLUMN_SORT_ASCENDING = !Constants.FILTER_COLUMN_SORT_ASCENDING;
            }
            else
            {
                Constants.FILTER_COLUMN_SORT_ASCENDING = true;
            }
            Constants.FILTER_COLUMN_SORT_INDEX = columnIndex;

            SaveFilters();

            m_updateBrowser = true;
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "m_updateBrowser queued");
        }
        
        /// <summary>
        /// Sorts the full server list in place by the saved column: 0 game name, 1 player count, 2
        /// game mode, 3 map name, 4 ping. Any other index uses the list's default comparison. For
        /// descending order, columns 0 to 3 swap the comparison arguments.
        /// </summary>
        public void SortBrowserGames()
        {
            lock (m_browserGamesResourceObject)
            {
                switch (Constants.FILTER_COLUMN_SORT_INDEX)
                {
                    case 0: m_browserGameServers.Sort((SFDGameServerInstance x, SFDGameServerInstance y) => { return Constants.FILTER_COLUMN_SORT_ASCENDING ? string.Compare(x.SFDGameServer.GameName, y.SFDGameServer.GameName) : string.Compare(y.SFDGameServer.GameName, x.SFDGameServer.GameName); }); break;
                    // Numeric columns compare by subtraction, which gives a negative, zero or
                    // positive difference as Sort expects.
                    case 1: m_browserGameServers.Sort((SFDGameServerInstance x, SFDGameServerInstance y) => { return Constants.FILTER_COLUMN_SORT_ASCENDING ? (x.SFDGameServer.Players - y.SFDGameServer.Players) : (y.SFDGameServer.Players - x.SFDGameServer.Players); }); break;
                    case 2: m_browserGameServers.Sort((SFDGameServerInstance x, SFDGameServerInstance y) => { return Constants.FILTER_COLUMN_SORT_ASCENDING ? (x.SFDGameServer.GameMode - y.SFDGameServer.GameMode) : (y.SFDGameServer.GameMode - x.SFDGameServer.GameMode); }); break;
                    case 3: m_browserGameServers.Sort((SFDGameServerInstance x, SFDGameServerInstance y) => { return Constants.FILTER_COLUMN_SORT_ASCENDING ? string.Compare(x.SFDGameServer.MapName, y.SFDGameServer.MapName) : string.Compare(y.SFDGameServer.MapName, x.SFDGameServer.MapName); }); break;
                    // Pings are first rounded to whole milliseconds, and equal values compare
                    // equal. A rounded value of -990 or below sorts after the other regardless of
                    // direction. A completed ping sorts before one that has not completed.
                    // Otherwise the round-trip time decides: ascending, 40 against 120 returns -1,
                    // so 40 comes first.
                    case 4: m_browserGameServers.Sort((SFDGameServerInstance x, SFDGameServerInstance y) =>
                    {
                        int xPing = (int)Math.Round(x.PingTag.RoundtripTime);
                        int yPing = (int)Math.Round(y.PingTag.RoundtripTime);
                        if (xPing == yPing) { return 0; }
                        else if (xPing <= -990) { return 1; }
                        else if (yPing <= -990) { return -1; }
                        else if (x.PingTag.PingCompleted == false && y.PingTag.PingCompleted) { return 1; }
                        else if (x.PingTag.PingCompleted && y.PingTag.PingCompleted == false) { return -1; }
                        else if (Constants.FILTER_COLUMN_SORT_ASCENDING)
                        {
                            if (xPing > yPing) { return 1; }
                            else { return -1; }
                        }
                        else
                        {
                            if (xPing > yPing) { return -1; }
                            else { return 1; }
                        }
                    }); break;
                    default: m_browserGameServers.Sort(); break;
                }
            }
        }

        /// <summary>
        /// Copies the dropdown choices into Constants, saves them and queues a rebuild.
        /// FILTER_MAX_PING starts at 0 and stays 0 for index 6, the "all" entry, which
        /// IncludeGameInFilter treats as no ping limit. Example: index 3 sets 150.
        /// </summary>
        private void UpdateFilter(MenuItem sender)
        {
            Constants.FILTER_HAS_PLAYERS = (m_filterMenuItemHasPlayers.ValueId == 0);
            Constants.FILTER_NOT_FULL = (m_filterMenuItemNotFull.ValueId == 0);
            Constants.FILTER_NO_PASSWORD = (m_filterMenuItemNoPassword.ValueId == 0);
            Constants.FILTER_MAX_PING = 0;

            switch (m_filterMenuItemPing.ValueId)
            {
                case 0: Constants.FILTER_MAX_PING = 50; break;
                case 1: Constants.FILTER_MAX_PING = 75; break;
                case 2: Constants.FILTER_MAX_PING = 100; break;
                case 3: Constants.FILTER_MAX_PING = 150; break;
                case 4: Constants.FILTER_MAX_PING = 200; break;
                case 5: Constants.FILTER_MAX_PING = 300; break;
            }

            SaveFilters();
            m_updateBrowser = true;
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "m_updateBrowser queued");
        }

        private bool IncludeGameInFilter(SFDGameServerInstance gameServer)
        {
            // Ping limits apply only once a ping has completed, so servers still being pinged stay
            // visible. A completed ping that is unavailable, or that is above the limit, hides the
            // server: with a limit of 100, 130 ms is hidden.
            if (Constants.FILTER_MAX_PING != 0 && gameServer.PingTag.PingCompleted)
            {
                if (gameServer.PingTag.PingUnavailable)
                {
                    return false;
                }
                else if (gameServer.PingTag.RoundtripTime > Constants.FILTER_MAX_PING)
                {
                    return false;
                }
            }
            // With has-players on, empty servers are hidden. With not-full on, servers whose
            // Players is at or above MaxPlayers are hidden.
            if (Constants.FILTER_HAS_PLAYERS && gameServer.SFDGameServer.Players == 0)
            {
                return false;
            }
            if (Constants.FILTER_NOT_FULL && gameServer.SFDGameServer.Players >= gameServer.SFDGameServer.MaxPlayers)
            {
                return false;
            }
            return true;
        }

        private void SaveFilters()
        {
            // Save errors are swallowed, so a failed config write never interrupts a filter or
            // sort change.
            try
            {
                SFDConfig.SaveConfig(SFDConfigSaveMode.BrowserServerFilters);
            }
            catch
            {
            }
        }

        public override void KeyPress(Microsoft.Xna.Framework.Input.Keys key)
        {
            // Escape leaves the browser only when no sub-panel is open; otherwise the base Panel
            // handles the key.
            if (subPanel == null && key == Keys.Escape)
            {
                exit(null);
            }
            else
            {
                base.KeyPress(key);
            }
        }
    }
}
