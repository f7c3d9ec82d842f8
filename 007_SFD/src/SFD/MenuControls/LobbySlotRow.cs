/*
 * Ties one lobby slot's UI widgets to the matching entry in GameInfo.GameSlots. The constructor
 * enables or disables widgets from allowChanges and the slot index, and hooks up the Status and
 * Team change events. Update is called repeatedly: it reads the slot and its GameUser and writes
 * state, name, team, profile, ping, score and loading progress into the widgets. When the user
 * changes Status or Team, the handlers send a GameSlotChange message to the server. Dispose
 * removes the same handlers under the same conditions and nulls every widget, so Update must not
 * run after Dispose.
 */
using System;

namespace SFD.MenuControls
{
    public class LobbySlotRow
    {
        private bool m_lastScoreboardPanelIsVisible;

        /// <summary>
        /// Index into GameInfo.GameSlots, also sent as the slot id in change messages.
        /// </summary>
        public int Index { get; private set; }
        /// <summary>
        /// When false, every widget stays read-only and no change events are subscribed.
        /// </summary>
        public bool AllowChanges { get; private set; }

        public LobbySlotStatus Status { get; private set; }
        public LobbySlotPortrait Portrait { get; private set; }
        public LobbySlotTeam Team { get; private set; }
        public LobbySlotLatency Latency { get; private set; }
        public LobbySlotWinsLosses Wins { get; private set; }
        public LobbySlotWinsLosses Losses { get; private set; }
        public LobbySlotLoadingProgress LoadingProgress { get; private set; }

        public LobbySlotRow(int lobbySlotIndex, bool allowChanges, LobbySlotStatus lobbySlotStatus, LobbySlotPortrait lobbySlotPortrait, LobbySlotTeam lobbySlotTeam, LobbySlotLatency lobbySlotLatency, LobbySlotWinsLosses lobbySlotWins, LobbySlotWinsLosses lobbySlotLosses, LobbySlotLoadingProgress lobbySlotLoadingProgress)
        {
            this.Index = lobbySlotIndex;
            this.AllowChanges = allowChanges;

            this.Status = lobbySlotStatus;
            this.Portrait = lobbySlotPortrait;
            this.Team = lobbySlotTeam;
            this.Latency = lobbySlotLatency;
            this.Wins = lobbySlotWins;
            this.Losses = lobbySlotLosses;
            this.LoadingProgress = lobbySlotLoadingProgress;

            if (allowChanges)
            {
                this.Status.Enable();
                this.Portrait.Enable();
                this.Team.Enable();

                // Slot 0's status is never editable, even when changes are allowed; only higher
                // slots get the status change handler.
                if (this.Index > 0)
                {
                    this.Status.LobbySlotValueChanged += new LobbySlotValueChanged(LobbyStatus_LobbySlotValueChanged);
                }
                else
                {
                    this.Status.Disable();
                }

                this.Team.LobbySlotValueChanged += new LobbySlotValueChanged(LobbyTeam_LobbySlotValueChanged);
            }
            else
            {
                this.Status.Disable();
                this.Portrait.Disable();
                this.Team.Disable();
            }

            // The info widgets start disabled. Update enables them only while a user (not a bot)
            // occupies the slot.
            this.Latency.Disable();
            this.Wins.Disable();
            this.Losses.Disable();
            this.LoadingProgress.Disable();
        }

        /// <summary>
        /// Copies the slot state into the widgets. forceUpdateLabels makes Status redraw its label
        /// even when nothing changed.
        /// </summary>
        public void Update(float elapsed, GameInfo gameInfo, bool forceUpdateLabels)
        {
            if (gameInfo == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Scoreboard information couldn't find a running GameInfo");
                return;
            }

            // Records the last step that completed, so the error log shows where an exception came
            // from. For example, if Index is past the end of GameSlots, the message ends in "@ 0".
            // The exception is then rethrown.
            int progress = 0;
            try
            {
                GameSlot gameSlot = gameInfo.GameSlots[this.Index];
                progress = 1;

                GameUser gameUser = gameSlot.GameUser;
                progress = 2;

                // Empty slots show a ping of 0.
                this.Latency.Ping = (gameUser != null ? gameUser.Ping : 0);
                progress = 3;

                string defaultName = "";
                Profile profile = this.Portrait.PlayerPreview.GetProfile();
                progress = 4;
                Profile newProfile = null;
                // Bots and empty slots keep latency, wins, losses and loading progress hidden.
                bool playerCanViewInformation = gameUser != null && gameUser.IsUser;
                switch (gameSlot.CurrentState)
                {
                    case GameSlot.State.Occupied:
                        if (gameUser != null)
                        {
                            // SetValue runs only when the shown state differs from the slot's
                            // state, so an unchanged slot is not set again on every update. Bots
                            // map to BotFilled and players to PlayerFilled.
                            if (this.Status.Value != (gameUser.IsBot ? (int)LobbySlotStatus.State.BotFilled : (int)LobbySlotStatus.State.PlayerFilled))
                            {
                                this.Status.SetValue((gameUser.IsBot ? (int)LobbySlotStatus.State.BotFilled : (int)LobbySlotStatus.State.PlayerFilled));
                            }
                            if (gameUser.Profile != null)
                            {
                                defaultName = gameUser.Profile.Name;
                                newProfile = gameUser.Profile;
                            }
                            else
                            {
                                // With no profile, the name falls back to the localized CPU or
                                // player text.
                                defaultName = LanguageHelper.GetText(gameUser.IsBot ? "menu.lobby.cpu" : "menu.lobby.player");
                            }
                        }
                        break;
                    case GameSlot.State.Closed:
                        if (this.Status.Value != (int)LobbySlotStatus.State.Closed)
                        {
                            this.Status.SetValue((int)LobbySlotStatus.State.Closed);
                        }
                        break;
                    case GameSlot.State.Open:
                        if (this.Status.Value != (int)LobbySlotStatus.State.Open)
                        {
                            this.Status.SetValue((int)LobbySlotStatus.State.Open);
                        }
                        break;
                }
                progress = 5;

                if (forceUpdateLabels)
                {
                    this.Status.ForceLabelRedraw();
                }
                // Open and Closed slots leave defaultName empty, so the Status text is left
                // unchanged.
                if (!string.IsNullOrEmpty(defaultName))
                {
                    this.Status.SetText(defaultName);
                }

                // Team keeps both the next team (Value) and the current team (PreviousValue). It
                // is refreshed when either one differs from the slot.
                if (this.Team.Value != (int)gameSlot.NextTeam || this.Team.PreviousValue != (int)gameSlot.CurrentTeam)
                {
                    this.Team.SetValue((int)gameSlot.NextTeam, (int)gameSlot.CurrentTeam);
                }

                // Reference comparison. An open, closed or profile-less slot gives newProfile
                // null, and null is applied to the preview.
                if (profile != newProfile)
                {
                    this.Portrait.PlayerPreview.ApplyProfile(newProfile, true);
                    profile = newProfile;
                }
                // The preview animation advances only while a profile is shown.
                if (profile != null)
                {
                    this.Portrait.PlayerPreview.ProgressAnimation(elapsed);
                }
                progress = 6;

                if (gameUser != null)
                {
                    // Both the Wins and Losses widgets get all three totals. Only Count differs:
                    // wins for one, losses for the other.
                    GameUserScore gameUserScore = gameUser.Score;

                    if (gameUserScore != null)
                    {
                        this.Wins.Count = gameUserScore.TotalWins;
                        this.Wins.TotalGames = gameUserScore.TotalGames;
                        this.Wins.TotalWins = gameUserScore.TotalWins;
                        this.Wins.TotalLosses = gameUserScore.TotalLosses;

                        this.Losses.Count = gameUserScore.TotalLosses;
                        this.Losses.TotalGames = gameUserScore.TotalGames;
                        this.Losses.TotalWins = gameUserScore.TotalWins;
                        this.Losses.TotalLosses = gameUserScore.TotalLosses;
                    }
                }
                progress = 7;

                if (playerCanViewInformation)
                {
                    this.Latency.Enable();
                    this.Wins.Enable();
                    this.Losses.Enable();
                    this.LoadingProgress.Enable();
                }
                else
                {
                    this.Latency.Disable();
                    this.Wins.Disable();
                    this.Losses.Disable();
                    this.LoadingProgress.Disable();
                }
                progress = 8;

                if (gameUser != null)
                {
                    this.LoadingProgress.Percent = gameUser.LastLoadingProgress;
                    this.LoadingProgress.ShowLoadingProgress = gameUser.ShowLoadingProgress;
                }
                else
                {
                    // An empty slot reports 100 percent and hides the progress display.
                    this.LoadingProgress.Percent = 100;
                    this.LoadingProgress.ShowLoadingProgress = false;
                }
            }
            catch
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "LobbySlotRow error @ " + progress);
                throw;
            }
        }

        /// <summary>
        /// Sends the slot index, change type State and the new value to the server. With no client
        /// or NetClient, it only logs, and the next Update resets the widget to the slot's state.
        /// </summary>
        private void LobbyStatus_LobbySlotValueChanged(LobbySlot sender, int value)
        {
            if (GameSFD.Handle.Client != null && GameSFD.Handle.Client.NetClient != null)
            {
                GameSFD.Handle.Client.SendMessage(MessageType.GameInfo_GameSlotChange, new NetMessage.GameInfo.GameSlotChange.Data(this.Index, NetMessage.GameInfo.GameSlotChange.DataChangeType.State, value));
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "LobbyStatus_LobbySlotValueChanged no existing Client/NetClient");
            }
        }

        /// <summary>
        /// Same as the status handler, but sends change type Team.
        /// </summary>
        private void LobbyTeam_LobbySlotValueChanged(LobbySlot sender, int value)
        {
            if (GameSFD.Handle.Client != null && GameSFD.Handle.Client.NetClient != null)
            {
                GameSFD.Handle.Client.SendMessage(MessageType.GameInfo_GameSlotChange, new NetMessage.GameInfo.GameSlotChange.Data(this.Index, NetMessage.GameInfo.GameSlotChange.DataChangeType.Team, value));
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "LobbyTeam_LobbySlotValueChanged no existing Client/NetClient");
            }
        }

        /// <summary>
        /// Mirrors the constructor's subscription conditions, so it removes only the handlers that
        /// were added. A new delegate with the same target and method removes the earlier one.
        /// </summary>
        public void Dispose()
        {
            if (this.AllowChanges)
            {
                if (this.Index > 0)
                {
                    this.Status.LobbySlotValueChanged -= new LobbySlotValueChanged(LobbyStatus_LobbySlotValueChanged);
                }

                this.Team.LobbySlotValueChanged -= new LobbySlotValueChanged(LobbyTeam_LobbySlotValueChanged);
            }	

            this.Status = null;
            this.Portrait = null;
            this.Team = null;
            this.Latency = null;
            this.Wins = null;
            this.Losses = null;
            this.LoadingProgress = null;
        }
    } //LobbySlotRow
}
