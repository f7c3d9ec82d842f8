/*
 * Shows host-game settings for the GameInfo of the local server, or of the client when no server
 * exists, and applies them on confirm. The constructor resolves that GameInfo first, creating a
 * Server for a new game. It then picks the starting map and builds the menu, whose items take
 * their start values from the GameInfo. While editable, Update ties each yes/no switch to its
 * dependent item and picks up a map chosen in CustomMapPanel through its static SelectedCustomMap.
 * While read-only, it copies the live GameInfo into the items every frame. Confirming, or going
 * back from a new game, stores the choices in Constants and saves the config.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace SFD.MenuControls
{
    public class HostGamePanel : Panel
    {
        /// <summary>
        /// Loaded before the constructor body runs. The map dropdown lists these maps first and in
        /// this order, so a dropdown index below the custom entry is also an index into this list.
        /// </summary>
        private List<MapInfo> m_officialMaps = MapHandler.GetOfficialMaps(false);
        private List<MapInfo> m_customMaps = MapHandler.GetAllCustomMaps(false);
        private MenuItemText m_menuItemName;
        private MenuItemDropdown m_menuItemGameMode;
        private MenuItemDropdown m_menuItemOpenSlots;
        private MenuItemDropdown m_menuItemMaps;
        private MenuItemDropdown m_menuItemMapRotationActive;
        private MenuItemDropdown m_menuItemMapRotationInterval;
        private MenuItemDropdown m_menuItemMapRotationMapsType;
        private MenuItemDropdown m_menuItemPublicGame;
        private MenuItemDropdown m_menuItemDropIn;
        private MenuItemDropdown m_menuItemEvenTeams;
        private MenuItemDropdown m_menuItemShuffleTeamsActive;
        private MenuItemDropdown m_menuItemShuffleTeamsInverval;
        private MenuItemDropdown m_menuItemTimeLimitActive;
        private MenuItemDropdown m_menuItemSuddenDeathEnabled;
        private MenuItemDropdown m_menuItemKickAFKActive;
        private MenuItemDropdown m_menuItemMaxPingActive;
        private MenuItemTime m_menuItemTimeLimit;
        private MenuItemTime m_menuItemKickAFKTimeLimit;
        private MenuItemSlider m_menuItemMaxPingValue;
        /// <summary>
        /// Index of the trailing "custom map" entry in the map dropdown. It equals the official map
        /// count, or 1 when there are none and entry 0 is a "[none]" placeholder.
        /// </summary>
        private int m_customMapIndex;
        /// <summary>
        /// Dropdown index of the last official map chosen, used to put the dropdown back when the
        /// custom entry is picked.
        /// </summary>
        private int m_oldOfficialMapIndexValue;
        /// <summary>
        /// Last map this panel acted on. Update compares it with CustomMapPanel.SelectedCustomMap
        /// to spot a newly chosen custom map, so setting it to null makes the next editable Update
        /// take the selected custom map.
        /// </summary>
        private MapInfo m_oldMapInfoValue;
        /// <summary>
        /// Map that ok passes to UpdateGameInfo and SaveHostOptions stores. It is null when there
        /// are no official maps and no stored map.
        /// </summary>
        private MapInfo m_currentMapInfoValue;
        private GameInfo m_gameInfo;
        private bool m_isEditable = true;
        private bool m_isNewGame = true;
        private string m_gameName = "";
        /// <summary>
        /// Starts at -1, which no dropdown index equals, so the first Update always sets the sudden
        /// death tooltip.
        /// </summary>
        private int m_menuItemTimeLimitActiveOldValue = -1;
        public HostGamePanel(bool isEditable, bool isNewGame) : base(LanguageHelper.GetText("menu.hostGame"), 400, 510)
        {
            m_isEditable = isEditable;
            m_isNewGame = isNewGame;
            // Must run first, because every start value below is read from m_gameInfo.
            InitGameInfo(isNewGame);
            // An existing game starts from its current map. A new game defaults to the first
            // official map, or null when there are none.
            if (!m_isNewGame)
            {
                m_oldMapInfoValue = m_gameInfo.CurrentMapInfo;
                m_currentMapInfoValue = m_gameInfo.CurrentMapInfo;
            }
            else if (m_officialMaps.Count > 0)
            {
                m_currentMapInfoValue = m_officialMaps[0];
                m_oldMapInfoValue = m_currentMapInfoValue;
            }
            else
            {
                m_currentMapInfoValue = null;
                m_oldMapInfoValue = null;
            }
            string[] mapNames;
            // Official map names are followed by one "custom map" entry. With 3 official maps the
            // array has 4 slots and m_customMapIndex is 3.
            if (m_officialMaps.Count > 0)
            {
                mapNames = new string[m_officialMaps.Count + 1];
                for (int i = 0; i < mapNames.Length - 1; i++)
                {
                    mapNames[i] = m_officialMaps[i].Name;
                }
                m_customMapIndex = mapNames.Length - 1;
                mapNames[m_customMapIndex] = LanguageHelper.GetText("menu.hostGame.customMap");
            }
            else
            {
                mapNames = new string[2];
                m_customMapIndex = 1;
                mapNames[0] = "[" + LanguageHelper.GetText("general.none") + "]";
                mapNames[m_customMapIndex] = LanguageHelper.GetText("menu.hostGame.customMap");
            }
            m_oldOfficialMapIndexValue = 0;
            if (m_isNewGame)
            {
                // A new game prefers the map stored from earlier hosting, overriding the
                // first-official default.
                MapInfo storedMapInfo = GameInfo.GetStoredMapInfo();
                if (storedMapInfo != null)
                {
                    m_currentMapInfoValue = storedMapInfo;
                    m_oldMapInfoValue = storedMapInfo;
                }
            }
            if (m_currentMapInfoValue != null && m_currentMapInfoValue.IsOfficial)
            {
                // IndexOf compares with Equals. A stored official map that is not found in the
                // list falls back to index 0.
                m_oldOfficialMapIndexValue = m_officialMaps.IndexOf(m_currentMapInfoValue);
                if (m_oldOfficialMapIndexValue == -1)
                {
                    m_oldOfficialMapIndexValue = 0;
                }
            }
            // Runs before the menu items are built, so they read the GameInfo as updated here with
            // startup: true.
            if (m_isNewGame)
            {
                m_gameName = GameInfo.DefaultGameName();
                m_gameInfo.GameName = m_gameName;
                m_gameInfo.UpdateGameInfo(GameSFD.Handle.Server, m_currentMapInfoValue, startup: true);
            }
            else
            {
                m_gameName = m_gameInfo.GameName;
            }
            // A custom starting map is handed to CustomMapPanel.SelectedCustomMap, and
            // m_oldMapInfoValue is cleared. The next editable Update then sees the two differ and
            // writes the map's name over the map dropdown.
            if (m_currentMapInfoValue != null && !m_currentMapInfoValue.IsOfficial)
            {
                m_oldMapInfoValue = null;
                CustomMapPanel.SelectedCustomMap = m_currentMapInfoValue;
            }
            // Starts from GameInfo.GameName, which for a new game was just set to the default
            // name.
            m_menuItemName = new MenuItemText(LanguageHelper.GetText("menu.hostGame.name").ToUpper(), m_gameInfo.GameName);
            m_menuItemName.Tooltip = LanguageHelper.GetText("menu.hostGame.name.tooltip");
            // Rejects too-short names; the rule is in TextSetValidationItem_TextValidationEvent.
            m_menuItemName.TextSetValidationItem.TextValidationEvent += TextSetValidationItem_TextValidationEvent;
            m_menuItemGameMode = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.gameMode").ToUpper(), new string[1]
            {
                LanguageHelper.GetText("menu.hostGame.gameMode.versus")
            });
            m_menuItemGameMode.Tooltip = LanguageHelper.GetText("menu.hostGame.gameMode.tooltip");
            m_menuItemOpenSlots = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.openSlots").ToUpper(), new string[8]
            {
                "0",
                "1",
                "2",
                "3",
                "4",
                "5",
                "6",
                "7"
            });
            m_menuItemOpenSlots.Tooltip = LanguageHelper.GetText("menu.hostGame.openSlots.tooltip");
            // The stored setting is one more than the dropdown index, matching SaveHostOptions'
            // ValueId + 1. A stored 3 selects index 2, labelled "2", and any value outside 1..8
            // falls back to index 0.
            int valueId = Constants.HOST_GAME_OPEN_SLOTS - 1;
            m_menuItemOpenSlots.SetStartValue((valueId >= 0 && valueId <= 7) ? valueId : 0);
            m_menuItemMaps = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.map").ToUpper(), mapNames);
            m_menuItemMaps.Tooltip = LanguageHelper.GetText("menu.hostGame.map.tooltip");
            m_menuItemMaps.ValueSelectedEvent += m_menuItemMaps_ValueChangedEvent;
            // Index 0 is also used when the starting map is custom or null. For a custom map,
            // Update later overlays its name.
            m_menuItemMaps.SetStartValue(m_oldOfficialMapIndexValue);
            m_menuItemMapRotationActive = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.mapRotationActive").ToUpper(), new string[2]
            {
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no")
            });
            m_menuItemMapRotationActive.Tooltip = LanguageHelper.GetText("menu.hostGame.mapRotationActive.tooltip");
            // Every yes/no dropdown uses index 0 for yes and 1 for no. A true setting therefore
            // starts at 0, and ValueId == 0 reads back as true.
            m_menuItemMapRotationActive.SetStartValue(m_gameInfo.MapRotation.Active ? 0 : 1);
            m_menuItemMapRotationInterval = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.mapRotationInterval").ToUpper(), new string[9]
            {
                "1",
                "2",
                "3",
                "4",
                "5",
                "6",
                "7",
                "8",
                "9"
            });
            m_menuItemMapRotationInterval.Tooltip = LanguageHelper.GetText("menu.hostGame.mapRotationInterval.tooltip");
            // Intervals 1..9 map to index Interval - 1. Out-of-range values clamp to an end: 0
            // selects index 0 ("1") and 12 selects index 8 ("9").
            if (m_gameInfo.MapRotation.Interval >= 1 && m_gameInfo.MapRotation.Interval <= 9)
            {
                m_menuItemMapRotationInterval.SetStartValue(m_gameInfo.MapRotation.Interval - 1);
            }
            else
            {
                m_menuItemMapRotationInterval.SetStartValue((m_gameInfo.MapRotation.Interval < 5) ? 0 : 8);
            }
            m_menuItemMapRotationMapsType = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.mapRotationMapsType").ToUpper(), new string[3]
            {
                MapRotationInfo.GetMapOrderCategoryTypeText(MapRotationInfo.MapOrderCategoryType.Official),
                MapRotationInfo.GetMapOrderCategoryTypeText(MapRotationInfo.MapOrderCategoryType.Custom),
                MapRotationInfo.GetMapOrderCategoryTypeText(MapRotationInfo.MapOrderCategoryType.All)
            });
            m_menuItemMapRotationMapsType.Tooltip = LanguageHelper.GetText("menu.hostGame.mapRotationMapsType.tooltip");
            // The enum is cast straight to an index and SaveHostOptions stores the index back. The
            // entries must therefore stay in the order Official, Custom, All to match
            // MapOrderCategoryType.
            m_menuItemMapRotationMapsType.SetStartValue((int)m_gameInfo.MapRotation.MapOrderCategory);
            m_menuItemTimeLimitActive = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.timeLimitActive").ToUpper(), new string[2]
            {
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no")
            });
            m_menuItemTimeLimitActive.Tooltip = LanguageHelper.GetText("menu.hostGame.timeLimitActive.tooltip");
            m_menuItemTimeLimitActive.SetStartValue(m_gameInfo.TimeLimit.Active ? 0 : 1);
            m_menuItemTimeLimit = new MenuItemTime(LanguageHelper.GetText("menu.hostGame.timeLimit").ToUpper(), m_gameInfo.TimeLimit.GetTimeSpan(), TimeSpan.FromSeconds(15.0), TimeSpan.FromSeconds(600.0));
            m_menuItemTimeLimit.Tooltip = LanguageHelper.GetText("menu.hostGame.timeLimit.tooltip");
            m_menuItemSuddenDeathEnabled = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.suddenDeath").ToUpper(), new string[2]
            {
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no")
            });
            m_menuItemSuddenDeathEnabled.Tooltip = LanguageHelper.GetText("menu.hostGame.suddenDeath.tooltip");
            m_menuItemSuddenDeathEnabled.SetStartValue(m_gameInfo.TimeLimit.SuddenDeathEnabled ? 0 : 1);
            m_menuItemShuffleTeamsActive = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.shuffleTeamsActive").ToUpper(), new string[2]
            {
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no")
            });
            m_menuItemShuffleTeamsActive.Tooltip = LanguageHelper.GetText("menu.hostGame.shuffleTeamsActive.tooltip");
            m_menuItemShuffleTeamsActive.SetStartValue(m_gameInfo.ShuffleTeams.Active ? 0 : 1);
            m_menuItemShuffleTeamsInverval = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.shuffleTeamsInterval").ToUpper(), new string[9]
            {
                "1",
                "2",
                "3",
                "4",
                "5",
                "6",
                "7",
                "8",
                "9"
            });
            m_menuItemShuffleTeamsInverval.Tooltip = LanguageHelper.GetText("menu.hostGame.shuffleTeamsInterval.tooltip");
            // Same clamping as the map rotation interval: below 1 gives "1", above 9 gives "9".
            if (m_gameInfo.ShuffleTeams.Interval >= 1 && m_gameInfo.ShuffleTeams.Interval <= 9)
            {
                m_menuItemShuffleTeamsInverval.SetStartValue(m_gameInfo.ShuffleTeams.Interval - 1);
            }
            else
            {
                m_menuItemShuffleTeamsInverval.SetStartValue((m_gameInfo.ShuffleTeams.Interval < 5) ? 0 : 8);
            }
            m_menuItemPublicGame = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.publicGame"), new string[2]
            {
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no")
            });
            m_menuItemPublicGame.Tooltip = LanguageHelper.GetText("menu.hostGame.publicGame.tooltip");
            m_menuItemPublicGame.SetStartValue(m_gameInfo.PublicGame ? 0 : 1);
            m_menuItemDropIn = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.allowDropIn"), new string[2]
            {
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no")
            });
            m_menuItemDropIn.Tooltip = LanguageHelper.GetText("menu.hostGame.allowDropIn.tooltip");
            m_menuItemDropIn.SetStartValue(m_gameInfo.AllowDropIn ? 0 : 1);
            m_menuItemEvenTeams = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.evenTeams"), new string[2]
            {
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no")
            });
            m_menuItemEvenTeams.Tooltip = LanguageHelper.GetText("menu.hostGame.evenTeams.tooltip");
            m_menuItemEvenTeams.SetStartValue(m_gameInfo.EvenTeams ? 0 : 1);
            m_menuItemKickAFKActive = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.kickAFKActive").ToUpper(), new string[2]
            {
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no")
            });
            m_menuItemKickAFKActive.Tooltip = LanguageHelper.GetText("menu.hostGame.kickAFKActive.tooltip");
            m_menuItemKickAFKActive.SetStartValue(m_gameInfo.KickAFKInfo.Active ? 0 : 1);
            m_menuItemKickAFKTimeLimit = new MenuItemTime(LanguageHelper.GetText("menu.hostGame.kickAFKTime").ToUpper(), m_gameInfo.KickAFKInfo.GetTimeSpan(), TimeSpan.FromSeconds(10.0), TimeSpan.FromSeconds(600.0));
            m_menuItemKickAFKTimeLimit.Tooltip = LanguageHelper.GetText("menu.hostGame.kickAFKTime.tooltip");
            m_menuItemMaxPingActive = new MenuItemDropdown(LanguageHelper.GetText("menu.hostGame.maxPingActive").ToUpper(), new string[2]
            {
                LanguageHelper.GetText("general.yes"),
                LanguageHelper.GetText("general.no")
            });
            m_menuItemMaxPingActive.Tooltip = LanguageHelper.GetText("menu.hostGame.maxPingActive.tooltip");
            m_menuItemMaxPingActive.SetStartValue(m_gameInfo.MaxPingInfo.Active ? 0 : 1);
            m_menuItemMaxPingValue = new MenuItemSlider(LanguageHelper.GetText("menu.hostGame.maxPingValue"), m_gameInfo.MaxPingInfo.MaxPingValue, 50, 500, 5);
            m_menuItemMaxPingValue.Tooltip = LanguageHelper.GetText("menu.hostGame.maxPingValue.tooltip");
            m_menuItemMaxPingValue.SetValue(m_gameInfo.MaxPingInfo.MaxPingValue);
            m_menuItemMaxPingValue.Focus = Focus.None;
            // The menu starts 50 units below the panel's top and fills the remaining height of the
            // 400 by 510 panel.
            Menu menu = new Menu(new Vector2(0f, 50f), Width, Height - 50, this);
            menu.Add(new MenuItemSeparator(LanguageHelper.GetText("menu.hostGame.group.game")));
            menu.Add(m_menuItemName);
            menu.Add(m_menuItemMaps);
            menu.Add(m_menuItemMapRotationActive);
            menu.Add(m_menuItemMapRotationInterval);
            menu.Add(m_menuItemMapRotationMapsType);
            menu.Add(m_menuItemTimeLimitActive);
            menu.Add(m_menuItemTimeLimit);
            menu.Add(m_menuItemSuddenDeathEnabled);
            menu.Add(m_menuItemShuffleTeamsActive);
            menu.Add(m_menuItemShuffleTeamsInverval);
            menu.Add(m_menuItemEvenTeams);
            menu.Add(new MenuItemSeparator(LanguageHelper.GetText("menu.hostGame.group.serverStatus")));
            // The open slots item is listed only for a new game. SaveHostOptions still reads it
            // when an existing game is updated.
            if (m_isNewGame)
            {
                menu.Add(m_menuItemOpenSlots);
            }
            menu.Add(m_menuItemPublicGame);
            menu.Add(m_menuItemDropIn);
            // The cleanup group (AFK kick and max ping) is listed only when the game is not
            // locally owned. Update refreshes those items under the same condition.
            if (m_gameInfo.GameOwner != GameOwnerEnum.Local)
            {
                menu.Add(new MenuItemSeparator(LanguageHelper.GetText("menu.hostGame.group.cleanup")));
                menu.Add(m_menuItemKickAFKActive);
                menu.Add(m_menuItemKickAFKTimeLimit);
                menu.Add(m_menuItemMaxPingActive);
                menu.Add(m_menuItemMaxPingValue);
            }
            menu.Add(new MenuItemSeparator(""));
            // A read-only panel gets no host or update button, only back. The button label depends
            // on whether the game is new, and both labels call ok.
            if (m_isEditable)
            {
                menu.Add(new MenuItemButton(LanguageHelper.GetText(m_isNewGame ? "menu.hostGame.hostGame" : "menu.hostGame.updateGame").ToUpperInvariant(), ok, "micon_ok"));
            }
            menu.Add(new MenuItemButton(LanguageHelper.GetText("button.back").ToUpperInvariant(), exit, "micon_cancel"));
            // Disables every setting item, including ones not listed, so a read-only panel only
            // displays the values Update refreshes.
            if (!m_isEditable)
            {
                m_menuItemName.Enabled = false;
                m_menuItemGameMode.Enabled = false;
                m_menuItemMaps.Enabled = false;
                m_menuItemOpenSlots.Enabled = false;
                m_menuItemPublicGame.Enabled = false;
                m_menuItemDropIn.Enabled = false;
                m_menuItemEvenTeams.Enabled = false;
                m_menuItemTimeLimitActive.Enabled = false;
                m_menuItemTimeLimit.Enabled = false;
                m_menuItemSuddenDeathEnabled.Enabled = false;
                m_menuItemMapRotationActive.Enabled = false;
                m_menuItemMapRotationInterval.Enabled = false;
                m_menuItemMapRotationMapsType.Enabled = false;
                m_menuItemShuffleTeamsActive.Enabled = false;
                m_menuItemShuffleTeamsInverval.Enabled = false;
                m_menuItemKickAFKActive.Enabled = false;
                m_menuItemKickAFKTimeLimit.Enabled = false;
                m_menuItemMaxPingActive.Enabled = false;
                m_menuItemMaxPingValue.Enabled = false;
            }
            base.members.Add(menu);
        }
        /// <summary>
        /// For a new game, creates a Server when none exists. If one already exists, it logs an
        /// error, shuts it down and clears it, so the lookup below falls through to the client's
        /// GameInfo. Throws when no GameInfo is found, so the rest of the panel uses m_gameInfo
        /// without null checks.
        /// </summary>
        private void InitGameInfo(bool isNewGame)
        {
            m_gameInfo = null;
            if (isNewGame)
            {
                if (GameSFD.Handle.Server != null)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "HostGamePanel with isNewGame shouldn't be possible when there's a server already running");
                    GameSFD.Handle.Server.Shutdown();
                    GameSFD.Handle.Server = null;
                }
                else
                {
                    GameSFD.Handle.Server = new Server(GameSFD.Handle);
                }
            }
            if (GameSFD.Handle.Server != null)
            {
                m_gameInfo = GameSFD.Handle.Server.GameInfo;
            }
            else
            {
                m_gameInfo = GameSFD.Handle.Client.GameInfo;
            }
            if (m_gameInfo == null)
            {
                throw new Exception("HostGamePanel.InitGameInfo() couldn't find a GameInfo. Musn't happen!");
            }
        }
        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            // Read-only: each frame copies the live GameInfo into the items, so changes made
            // elsewhere show up. Name and map are shown as temporary text rather than selected
            // values.
            if (!m_isEditable)
            {
                m_menuItemName.ShowTempText(m_gameInfo.GameName);
                m_menuItemMaps.ShowTempText(m_gameInfo.CurrentMapName);
                m_menuItemMapRotationActive.SetStartValue(m_gameInfo.MapRotation.Active ? 0 : 1);
                if (m_gameInfo.MapRotation.Interval >= 1 && m_gameInfo.MapRotation.Interval <= 9)
                {
                    m_menuItemMapRotationInterval.SetStartValue(m_gameInfo.MapRotation.Interval - 1);
                }
                else
                {
                    m_menuItemMapRotationInterval.SetStartValue((m_gameInfo.MapRotation.Interval < 5) ? 0 : 8);
                }
                m_menuItemMapRotationMapsType.SetStartValue((int)m_gameInfo.MapRotation.MapOrderCategory);
                m_menuItemTimeLimitActive.SetStartValue(m_gameInfo.TimeLimit.Active ? 0 : 1);
                m_menuItemTimeLimit.SetValue(m_gameInfo.TimeLimit.GetTimeSpan());
                m_menuItemSuddenDeathEnabled.SetStartValue(m_gameInfo.TimeLimit.SuddenDeathEnabled ? 0 : 1);
                m_menuItemShuffleTeamsActive.SetStartValue(m_gameInfo.ShuffleTeams.Active ? 0 : 1);
                if (m_gameInfo.ShuffleTeams.Interval >= 1 && m_gameInfo.ShuffleTeams.Interval <= 9)
                {
                    m_menuItemShuffleTeamsInverval.SetStartValue(m_gameInfo.ShuffleTeams.Interval - 1);
                }
                else
                {
                    m_menuItemShuffleTeamsInverval.SetStartValue((m_gameInfo.ShuffleTeams.Interval < 5) ? 0 : 8);
                }
                m_menuItemPublicGame.SetStartValue(m_gameInfo.PublicGame ? 0 : 1);
                m_menuItemDropIn.SetStartValue(m_gameInfo.AllowDropIn ? 0 : 1);
                m_menuItemEvenTeams.SetStartValue(m_gameInfo.EvenTeams ? 0 : 1);
                if (m_gameInfo.GameOwner != GameOwnerEnum.Local)
                {
                    m_menuItemKickAFKActive.SetStartValue(m_gameInfo.KickAFKInfo.Active ? 0 : 1);
                    m_menuItemKickAFKTimeLimit.SetValue(m_gameInfo.KickAFKInfo.GetTimeSpan());
                    m_menuItemMaxPingActive.SetStartValue(m_gameInfo.MaxPingInfo.Active ? 0 : 1);
                    // Focus is saved and restored around SetValue, so the per-frame refresh leaves
                    // the slider's focus as it was.
                    Focus old = m_menuItemMaxPingValue.Focus;
                    m_menuItemMaxPingValue.SetValue(m_gameInfo.MaxPingInfo.MaxPingValue);
                    m_menuItemMaxPingValue.Focus = old;
                }
            }
            else
            {
                // Editable: a non-null SelectedCustomMap that differs from the last map acted on
                // becomes the current map, and its name is shown over the dropdown. Recording it
                // in m_oldMapInfoValue stops this from repeating each frame.
                if (m_oldMapInfoValue != CustomMapPanel.SelectedCustomMap && CustomMapPanel.SelectedCustomMap != null)
                {
                    m_currentMapInfoValue = CustomMapPanel.SelectedCustomMap;
                    m_oldMapInfoValue = m_currentMapInfoValue;
                    m_menuItemMaps.ShowTempText(m_currentMapInfoValue.Name);
                }
                // Dependent items can be edited only while their switch is on yes (index 0).
                m_menuItemMapRotationInterval.Enabled = (m_menuItemMapRotationActive.ValueId == 0);
                m_menuItemMapRotationMapsType.Enabled = (m_menuItemMapRotationActive.ValueId == 0);
                m_menuItemTimeLimit.Enabled = (m_menuItemTimeLimitActive.ValueId == 0);
                m_menuItemKickAFKTimeLimit.Enabled = (m_menuItemKickAFKActive.ValueId == 0);
                m_menuItemMaxPingValue.Enabled = (m_menuItemMaxPingActive.ValueId == 0);
                m_menuItemShuffleTeamsInverval.Enabled = (m_menuItemShuffleTeamsActive.ValueId == 0);
            }
            // EnabledStyle is set in both modes, so a read-only panel still draws dependent items
            // dimmed when their switch is off.
            m_menuItemMapRotationInterval.EnabledStyle = (m_menuItemMapRotationActive.ValueId == 0);
            m_menuItemMapRotationMapsType.EnabledStyle = (m_menuItemMapRotationActive.ValueId == 0);
            m_menuItemTimeLimit.EnabledStyle = (m_menuItemTimeLimitActive.ValueId == 0);
            m_menuItemKickAFKTimeLimit.EnabledStyle = (m_menuItemKickAFKActive.ValueId == 0);
            m_menuItemMaxPingValue.EnabledStyle = (m_menuItemMaxPingActive.ValueId == 0);
            m_menuItemShuffleTeamsInverval.EnabledStyle = (m_menuItemShuffleTeamsActive.ValueId == 0);
            // The tooltip is rebuilt only when the time limit switch changes, not every frame. The
            // text key chosen depends on whether the time limit is on.
            if (m_menuItemTimeLimitActive.ValueId != m_menuItemTimeLimitActiveOldValue)
            {
                m_menuItemTimeLimitActiveOldValue = m_menuItemTimeLimitActive.ValueId;
                if (m_menuItemTimeLimitActive.ValueId == 0)
                {
                    m_menuItemSuddenDeathEnabled.Tooltip = LanguageHelper.GetText("menu.hostGame.suddenDeath.tooltip", 45.ToString());
                }
                else
                {
                    m_menuItemSuddenDeathEnabled.Tooltip = LanguageHelper.GetText("menu.hostGame.suddenDeath.tooltip.timeLimitDisabled", 45.ToString());
                }
            }
        }
        /// <summary>
        /// A name is invalid when it has 3 or fewer characters once spaces are removed. For
        /// example, " a b c " becomes "abc" (3) and is rejected, while "abcd" passes.
        /// </summary>
        private void TextSetValidationItem_TextValidationEvent(string textToValidate, TextValidationEventArgs e)
        {
            e.Invalid = (textToValidate.Trim().Replace(" ", "").Length <= 3);
            if (e.Invalid)
            {
                MessageStack.Show(LanguageHelper.GetText("error.invalidName"), MessageStackType.Information);
            }
        }
        /// <summary>
        /// Picking the custom entry first puts the dropdown back to the previous map, then opens
        /// CustomMapPanel; the previous map is shown by its official index, or by index -1 with the
        /// custom map's name as text. The actual switch to a custom map happens in Update once one
        /// is selected there.
        /// </summary>
        private void m_menuItemMaps_ValueChangedEvent(MenuItem sender)
        {
            if (m_menuItemMaps.ValueId == m_customMapIndex)
            {
                if (m_oldMapInfoValue != null)
                {
                    if (m_oldMapInfoValue.IsOfficial)
                    {
                        m_menuItemMaps.SetStartValue(m_oldOfficialMapIndexValue);
                    }
                    else
                    {
                        m_menuItemMaps.SetStartValue(-1);
                        m_menuItemMaps.ShowTempText(m_oldMapInfoValue.Name);
                    }
                }
                OpenSubPanel(new CustomMapPanel());
            }
            else if (m_officialMaps.Count > 0)
            {
                // Clearing SelectedCustomMap keeps Update from reapplying an earlier custom map.
                CustomMapPanel.SelectedCustomMap = null;
                // ValueId indexes m_officialMaps directly because the dropdown lists them first,
                // in the same order.
                m_currentMapInfoValue = m_officialMaps[m_menuItemMaps.ValueId];
                m_oldOfficialMapIndexValue = m_menuItemMaps.ValueId;
                m_oldMapInfoValue = m_currentMapInfoValue;
            }
        }
        /// <summary>
        /// Saves the options before applying them, then pushes the name and map into the GameInfo
        /// with startup: false. A new game moves on to the lobby only if the GameInfo ends up with
        /// a map; otherwise the panel stays open. An existing game closes the panel.
        /// </summary>
        private void ok(object sender)
        {
            SaveHostOptions();
            m_gameName = m_menuItemName.Value;
            m_gameInfo.GameName = m_gameName;
            m_gameInfo.UpdateGameInfo(GameSFD.Handle.Server, m_currentMapInfoValue, startup: false);
            if (m_isNewGame && m_gameInfo.CurrentMapInfo != null)
            {
                OpenSubPanel(new LobbyPanel(isHostStarting: true));
            }
            if (!m_isNewGame)
            {
                close();
            }
        }
        /// <summary>
        /// Only a new game's choices are saved on back, so backing out of a settings update leaves
        /// the stored host defaults unchanged.
        /// </summary>
        private void exit(object sender)
        {
            if (m_isNewGame)
            {
                SaveHostOptions();
            }
            close();
        }
        /// <summary>
        /// For a new game, the Server from InitGameInfo is dropped and a garbage collection is
        /// forced before the parent closes this sub-panel.
        /// </summary>
        private void close()
        {
            m_gameInfo = null;
            if (m_isNewGame)
            {
                GameSFD.Handle.Server = null;
                GC.Collect();
            }
            base.ParentPanel.CloseSubPanel();
        }
        /// <summary>
        /// Converts each item back to its stored form: yes/no index 0 becomes true, and interval
        /// and slot indices get one added. Times are rounded to whole seconds, so 90.6 s becomes
        /// 91. A null map stores empty GUID and name strings.
        /// </summary>
        private void SaveHostOptions()
        {
            Constants.HOST_GAME_PUBLIC_GAME = (m_menuItemPublicGame.ValueId == 0);
            Constants.HOST_GAME_ALLOW_DROPIN = (m_menuItemDropIn.ValueId == 0);
            Constants.HOST_GAME_EVEN_TEAMS = (m_menuItemEvenTeams.ValueId == 0);
            Constants.HOST_GAME_OPEN_SLOTS = m_menuItemOpenSlots.ValueId + 1;
            if (m_currentMapInfoValue != null)
            {
                Constants.HOST_GAME_MAP_GUID = m_currentMapInfoValue.Guid.ToString();
                Constants.HOST_GAME_MAP_NAME = m_currentMapInfoValue.Name;
            }
            else
            {
                Constants.HOST_GAME_MAP_GUID = "";
                Constants.HOST_GAME_MAP_NAME = "";
            }
            Constants.HOST_GAME_MAP_ROTATION_ACTIVE = (m_menuItemMapRotationActive.ValueId == 0);
            Constants.HOST_GAME_MAP_ROTATION_INTERVAL = m_menuItemMapRotationInterval.ValueId + 1;
            Constants.HOST_GAME_MAP_ROTATION_MAPS_TYPE = m_menuItemMapRotationMapsType.ValueId;
            Constants.HOST_GAME_TIME_LIMIT_ENABLED = (m_menuItemTimeLimitActive.ValueId == 0);
            Constants.HOST_GAME_TIME_LIMIT_SECONDS = (int)Math.Round(m_menuItemTimeLimit.Value.TotalSeconds);
            Constants.HOST_GAME_KICK_AFK_ENABLED = (m_menuItemKickAFKActive.ValueId == 0);
            Constants.HOST_GAME_KICK_AFK_TIME_VALUE = (int)Math.Round(m_menuItemKickAFKTimeLimit.Value.TotalSeconds);
            Constants.HOST_GAME_KICK_MAX_PING_ENABLED = (m_menuItemMaxPingActive.ValueId == 0);
            Constants.HOST_GAME_KICK_MAX_PING_VALUE = m_menuItemMaxPingValue.Value;
            Constants.HOST_GAME_TIME_SUDDEN_DEATH = (m_menuItemSuddenDeathEnabled.ValueId == 0);
            Constants.HOST_GAME_SHUFFLE_TEAMS_ACTIVE = (m_menuItemShuffleTeamsActive.ValueId == 0);
            Constants.HOST_GAME_SHUFFLE_TEAMS_INTERVAL = m_menuItemShuffleTeamsInverval.ValueId + 1;
            // Any exception from SaveConfig is caught and ignored, so hosting or closing goes on
            // even if saving fails.
            try
            {
                SFDConfig.SaveConfig(SFDConfigSaveMode.HostGameOptions);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Escape acts as back only while no sub-panel is open. Otherwise the key is passed on to
        /// the base panel's handling.
        /// </summary>
        public override void KeyPress(Keys key)
        {
            if (base.subPanel == null && key == Keys.Escape)
            {
                exit(null);
            }
            else
            {
                base.KeyPress(key);
            }
        }
        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
        }
        /// <summary>
        /// Removes the two handlers the constructor added, before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            m_menuItemMaps.ValueSelectedEvent -= m_menuItemMaps_ValueChangedEvent;
            m_menuItemName.TextSetValidationItem.TextValidationEvent -= TextSetValidationItem_TextValidationEvent;
            base.Dispose();
        }
    }
}
