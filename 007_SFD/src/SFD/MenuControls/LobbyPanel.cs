/*
 * Builds the multiplayer lobby screen: eight player slots, each a row of four controls (status,
 * portrait, team, latency), plus a chat box and a start/exit menu. When the host opens the panel,
 * the constructor arms a one-shot timer, and Update starts it on the first frame. The timer's
 * handler starts the server and a local client on a timer thread and connects that client to the
 * loopback address. Each later frame copies the client's GameSlots into the slot controls, while
 * the host's edits to status or team are sent back as GameSlotChange messages. Setup and teardown
 * of the shared Server and Client are serialized on Constants.LobbySettingUpObject, and the timer
 * thread reports a failed startup through m_exit, which Update turns into exit.
 */
using System;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SFD.States;

namespace SFD.MenuControls
{
public class LobbyPanel : Panel
{
    /// <summary>
    /// Cleared whenever a lobby or main menu panel is constructed and again on exit; this class
    /// never sets it to true.
    /// </summary>
    public static bool ClientGotoLobby;

    private GameSFD m_game = GameSFD.Handle;
           
    private LobbySlotStatus[] slotsStatus;
    private LobbySlotPortrait[] slotsPortrait;
    private LobbySlotTeam[] slotsTeam;
    private LobbySlotLatency[] slotsLatency;

    private ChatBox chat;
                
    /// <summary>
    /// Set by connectEvent on the timer thread when startup fails; the next Update performs the
    /// exit and clears it.
    /// </summary>
    private bool m_exit;
    /// <summary>
    /// Set in host mode so that the first Update, not the constructor, starts m_connectTimer.
    /// </summary>
    private bool m_connect;
    private System.Timers.Timer m_connectTimer;
        
    public LobbyPanel(bool isHostStarting) : base(LanguageHelper.GetText("menu.lobby"), 790, 590)
    {
        // Resets the shared chat state so a new lobby does not carry over input, scroll position
        // or messages from an earlier session.
        ClientGotoLobby = false;
        GameChat.ResetScroll();
        GameChat.ResetCurrentInput();
        GameChat.ClearChat();
        slotsStatus = new LobbySlotStatus[8];
        slotsPortrait = new LobbySlotPortrait[8];
        slotsTeam = new LobbySlotTeam[8];
        slotsLatency = new LobbySlotLatency[8];
        int slot;
        // Even slots fill the left column. The row top is 50 + slot * 25, so slots 0, 2, 4 and 6
        // sit at 50, 100, 150 and 200. Each control starts where the previous one ends, giving a
        // row 145 + 50 + 145 + 50 = 390 wide.
        for (slot = 0; slot < 8; slot += 2)
        {
            int top = 50 + slot * 25;
            slotsStatus[slot] = new LobbySlotStatus(new Vector2(0f, top), 145, this);
            slotsPortrait[slot] = new LobbySlotPortrait(new Vector2(slotsStatus[slot].Width, top), 50, this);
            slotsTeam[slot] = new LobbySlotTeam(new Vector2(slotsStatus[slot].Width + slotsPortrait[slot].Width, top), 145, this, false, false);
            slotsLatency[slot] = new LobbySlotLatency(new Vector2(slotsStatus[slot].Width + slotsPortrait[slot].Width + slotsTeam[slot].Width, top), 50, this);
        }
        int slotIndex;
        // Odd slots form the right column, starting 4 past the panel's horizontal midpoint; (slot
        // - 1) * 25 puts slot 1 beside slot 0 at 50, slot 3 beside slot 2 at 100, and so on.
        for (slot = 1; slot < 8; slot += 2)
        {
            int top = 50 + (slot - 1) * 25;
            slotsStatus[slot] = new LobbySlotStatus(new Vector2(Width / 2 + 4, top), 145, this);
            slotsPortrait[slot] = new LobbySlotPortrait(new Vector2(Width / 2 + 4 + slotsStatus[slot].Width, top), 50, this);
            slotsTeam[slot] = new LobbySlotTeam(new Vector2(Width / 2 + 4 + slotsStatus[slot].Width + slotsPortrait[slot].Width, top), 145, this, false, false);
            slotsLatency[slot] = new LobbySlotLatency(new Vector2(Width / 2 + 4 + slotsStatus[slot].Width + slotsPortrait[slot].Width + slotsTeam[slot].Width, top), 50, this);
        }
        // Members are added slot by slot, four controls each, so member index = slot * 4 + control
        // (0 status, 1 portrait, 2 team, 3 latency). The chat then becomes member 32 and the menu
        // member 33, and the neighbor ids and setNeighbors depend on this order.
        for (slotIndex = 0; slotIndex < 8; slotIndex++)
        {
            // Only the host gets enabled controls and value-changed handlers; a joining client
            // sees every slot disabled and only mirrors the server state.
            if (isHostStarting)
            {
                // Slot 0's status is disabled for the host, so its state cannot be changed here;
                // for the other slots, the Tag holds the slot index that the handlers send.
                if (slotIndex > 0)
                {
                    slotsStatus[slotIndex].Enable();
                    slotsStatus[slotIndex].Tag = slotIndex;
                    slotsStatus[slotIndex].LobbySlotValueChanged += LobbyStatus_LobbySlotValueChanged;
                }
                else
                {
                    slotsStatus[slotIndex].Disable();
                }
                slotsPortrait[slotIndex].Enable();
                slotsTeam[slotIndex].Enable();
                slotsTeam[slotIndex].Tag = slotIndex;
                slotsTeam[slotIndex].LobbySlotValueChanged += LobbyTeam_LobbySlotValueChanged;
                slotsLatency[slotIndex].Enable();
            }
            else
            {
                slotsStatus[slotIndex].Disable();
                slotsPortrait[slotIndex].Disable();
                slotsTeam[slotIndex].Disable();
                slotsLatency[slotIndex].Disable();
            }
            members.Add(slotsStatus[slotIndex]);
            members.Add(slotsPortrait[slotIndex]);
            members.Add(slotsTeam[slotIndex]);
            members.Add(slotsLatency[slotIndex]);
        }
        chat = new ChatBox(new Vector2(0f, Height - 300), Width - 360, 300, this);
        // These ids are member indices: the chat's right neighbor is the menu, and its up neighbor
        // is member 24, slot 6's status control.
        chat.NeighborRightId = 33;
        chat.NeighborUpId = 24;
        members.Add(chat);
        Menu menu = new Menu(new Vector2(Width - 350, Height - 100), 350, 100, this, new MenuItem[2]
        {
            new MenuItemButton(LanguageHelper.GetText("menu.lobby.start"), fight, "micon_ok"),
            new MenuItemButton(LanguageHelper.GetText("menu.lobby.exit"), exit, "micon_cancel")
        });
        // The menu's left neighbor is the chat (32), and up goes to member 28, slot 7's status
        // control.
        menu.NeighborLeftId = 32;
        menu.NeighborUpId = 28;
        members.Add(menu);
        setNeighbors();
        if (isHostStarting)
        {
            ChatMessage.Show(LanguageHelper.GetText("menu.lobby.settingUpLobby"), Color.White, "", false);
            if (Constants.NET.USE_UPNP)
            {
                ChatMessage.Show(LanguageHelper.GetText("menu.connecting.portForwarding.settingUp") + "...", Color.Yellow, "", false);
            }
            // Status value 1 is the value UpdateSlot uses for an open slot.
            slotsStatus[0].SetValue(1);
            // This one-shot timer with a 1 ms interval runs connectEvent on a thread-pool thread,
            // so the server and client startup, including its sleeps and polling, stays off the
            // game loop.
            m_connectTimer = new System.Timers.Timer();
            m_connectTimer.Elapsed += connectEvent;
            m_connectTimer.AutoReset = false;
            m_connectTimer.Interval = 1.0;
            m_connect = true;
        }
    }

    /// <summary>
    /// Sends the host's chosen status for the slot stored in sender.Tag to the server as a State
    /// change; UpdateSlot later reconciles the control from GameInfo.
    /// </summary>
    private void LobbyStatus_LobbySlotValueChanged(LobbySlot sender, int value)
    {
        int index = (int)sender.Tag;
        if (m_game != null && m_game.Client != null && m_game.Client.NetClient != null)
        {
            m_game.Client.SendMessage(MessageType.GameInfo_GameSlotChange, new NetMessage.GameInfo.GameSlotChange.Data(index, NetMessage.GameInfo.GameSlotChange.DataChangeType.State, value));
        }
        else
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "LobbyStatus_LobbySlotValueChanged no existing Client/NetClient");
        }
    }

    /// <summary>
    /// Works like the status handler but sends a Team change.
    /// </summary>
    private void LobbyTeam_LobbySlotValueChanged(LobbySlot sender, int value)
    {
        int index = (int)sender.Tag;
        if (m_game != null && m_game.Client != null && m_game.Client.NetClient != null)
        {
            m_game.Client.SendMessage(MessageType.GameInfo_GameSlotChange, new NetMessage.GameInfo.GameSlotChange.Data(index, NetMessage.GameInfo.GameSlotChange.DataChangeType.Team, value));
        }
        else
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "LobbyTeam_LobbySlotValueChanged no existing Client/NetClient");
        }
    }

    public override void Initialize(Panel parentPanel, GameSFD game)
    {
        base.Initialize(parentPanel, game);
    }

    /// <summary>
    /// Handles at most one of three things per frame: a pending exit, the one-time timer start, or
    /// the normal slot refresh and portrait animation. As a result, slots are not refreshed on a
    /// frame that handles m_exit or m_connect.
    /// </summary>
    public override void Update(float elapsed)
    {
        base.Update(elapsed);
        if (m_exit)
        {
            exit(this);
            m_exit = false;
        }
        else if (m_connect)
        {
            m_connectTimer.Start();
            m_connect = false;
        }
        else
        {
            // Client is null until connectEvent creates it, and again after closeEvent clears it.
            if (m_game.Client != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    UpdateSlot(i);
                }
            }
            GameChat.InLobby(true);
            for (int j = 0; j < 8; j++)
            {
                slotsPortrait[j].PlayerPreview.ProgressAnimation(elapsed);
            }
        }
    }

    /// <summary>
    /// Copies GameSlots[index] into the four controls. Status values map as 0 closed, 1 open, 2
    /// bot, 3 human. SetValue is called only when a control's value differs, so unchanged slots are
    /// not re-set every frame.
    /// </summary>
    private void UpdateSlot(int index)
    {
        GameSlot gameSlot = m_game.Client.GameInfo.GameSlots[index];
        GameUser gameUser = gameSlot.GameUser;
        slotsLatency[index].Ping = gameUser != null ? gameUser.Ping : 0;
        // The portrait is cleared on every call and reapplied below only when an occupied slot has
        // a profile, so a slot that empties loses its preview.
        slotsPortrait[index].PlayerPreview.ApplyProfile(null, true);
        switch (gameSlot.CurrentState)
        {
            case GameSlot.State.Occupied:
                if (gameUser != null)
                {
                    if (slotsStatus[index].Value != (gameUser.IsBot ? 2 : 3))
                    {
                        slotsStatus[index].SetValue(gameUser.IsBot ? 2 : 3);
                    }
                    if (gameUser.Profile != null)
                    {
                        slotsStatus[index].SetText(gameUser.Profile.Name);
                        slotsPortrait[index].PlayerPreview.ApplyProfile(gameUser.Profile, true);
                    }
                    else
                    {
                        slotsStatus[index].SetText(LanguageHelper.GetText(gameUser.IsBot ? "menu.lobby.cpu" : "menu.lobby.player"));
                    }
                }
                break;
            case GameSlot.State.Closed:
                if (slotsStatus[index].Value != 0)
                {
                    slotsStatus[index].SetValue(0);
                }
                break;
            case GameSlot.State.Open:
                if (slotsStatus[index].Value != 1)
                {
                    slotsStatus[index].SetValue(1);
                }
                break;
        }
        if (slotsTeam[index].Value != (int)gameSlot.CurrentTeam)
        {
            slotsTeam[index].SetValue((int)gameSlot.CurrentTeam, 0);
        }
    }

    /// <summary>
    /// Host only: sends FightSignal through the local client, and a send failure is shown as an
    /// error rather than rethrown. A non-host gets a red chat notice instead.
    /// </summary>
    public void fight(object sender)
    {
        if (m_game.ImHosting)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Start game");
            try
            {
                if (m_game.Client != null && m_game.Client.NetClient != null)
                {
                    m_game.Client.SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.FightSignal, null));
                }
            }
            catch (Exception ex)
            {
                Program.ShowError(ex, "Error: Client could not send fight signal from lobby");
            }
        }
        else
        {
            ChatMessage.Show(LanguageHelper.GetText("menu.lobby.startHostOnly"), Color.Red, "", false);
        }
    }

    /// <summary>
    /// Shuts down networking before closing, so leaving through the menu, Escape or a failed
    /// startup all tear down the server and client.
    /// </summary>
    public void exit(object sender)
    {
        ClientGotoLobby = false;
        closeEvent();
        ParentPanel.CloseSubPanel();
    }

    /// <summary>
    /// Detaches the slot handlers and the timer's Elapsed handler so later value changes or timer
    /// ticks no longer reach this panel.
    /// </summary>
    public override void Dispose()
    {
        for (int i = 0; i < 8; i++)
        {
            slotsStatus[i].LobbySlotValueChanged -= LobbyStatus_LobbySlotValueChanged;
            slotsTeam[i].LobbySlotValueChanged -= LobbyTeam_LobbySlotValueChanged;
        }
        if (m_connectTimer != null)
        {
            m_connectTimer.Elapsed -= connectEvent;
            m_connectTimer = null;
        }
        base.Dispose();
    }

    /// <summary>
    /// Treats members 0 to 31 as a grid eight wide, where one grid row is one screen row (the even
    /// slot's four controls, then the odd slot's). Left and right step by 1 within a row; up and
    /// down step by 8. For example, member 13 (slot 3's portrait) goes left to 12, right to 14, up
    /// to 5 and down to 21. Bottom-row members 24 to 27 go down to the chat (32), and 28 to 31 go
    /// down to the menu (33).
    /// </summary>
    private void setNeighbors()
    {
        for (int i = 0; i < 32; i++)
        {
            if (i < 24)
            {
                members[i].NeighborDownId = i + 8;
            }
            else if (i < 28)
            {
                members[i].NeighborDownId = 32;
            }
            else
            {
                members[i].NeighborDownId = 33;
            }
            if (i % 8 != 0)
            {
                members[i].NeighborLeftId = i - 1;
            }
            if ((i + 1) % 8 != 0)
            {
                members[i].NeighborRightId = i + 1;
            }
            if (i > 7)
            {
                members[i].NeighborUpId = i - 8;
            }
        }
    }

    /// <summary>
    /// Takes the same lock as connectEvent so teardown cannot interleave with a startup in
    /// progress. Server is shut down but left assigned, while Client is set to null.
    /// </summary>
    private void closeEvent()
    {
        Constants.SetThreadCultureInfo(System.Threading.Thread.CurrentThread);
        lock (Constants.LobbySettingUpObject)
        {
            if (m_game.Server != null)
            {
                m_game.Server.Shutdown();
            }
            if (m_game.Client != null)
            {
                m_game.Client.Shutdown();
            }
            m_game.Client = null;
        }
        GC.Collect();
    }

    /// <summary>
    /// Elapsed handler for m_connectTimer. It starts the server, waits 10 ms, and exits through
    /// m_exit if the server is not running. Otherwise it creates and starts the Client, polls the
    /// server's peer status every 10 ms for up to 100 tries (about one second), then connects to
    /// the loopback address. A timeout also sets m_exit, while errors from the server start or the
    /// client setup are shown and return without setting it.
    /// </summary>
    private void connectEvent(object sender, System.Timers.ElapsedEventArgs e)
    {
        Constants.SetThreadCultureInfo(System.Threading.Thread.CurrentThread);
        lock (Constants.LobbySettingUpObject)
        {
            if (m_game.Server == null)
            {
                Program.ShowError(new Exception("Server hasn't been created yet"), "Error: Can't start server (2)");
                return;
            }
            try
            {
                m_game.Server.Start();
            }
            catch (Exception ex)
            {
                Program.ShowError(ex, "Error: Can't start server");
                return;
            }
            System.Threading.Thread.Sleep(10);
            if (!m_game.Server.Running)
            {
                m_game.Server.Shutdown();
                m_exit = true;
                return;
            }
            try
            {
                m_game.Client = new Client(m_game);
                if (m_game.ImHosting)
                {
                    m_game.Client.GameInfo.GameSlots[0].CurrentState = GameSlot.State.Open;
                }
                m_game.Client.Start();
                int attempts = 0;
                while (m_game.Server.GetStatus() != NetPeerStatus.Running && attempts < 100)
                {
                    System.Threading.Thread.Sleep(10);
                    attempts++;
                }
                if (attempts == 100)
                {
                    MessageStack.Show(LanguageHelper.GetText("error.serverStartupTimeout"), MessageStackType.Error);
                    m_exit = true;
                }
                else
                {
                    ChatMessage.Show(LanguageHelper.GetText("menu.lobby.connectingToLobby"), Color.White, "", false);
                    m_game.Client.Connect("127.0.0.1");
                }
            }
            catch (Exception ex)
            {
                Program.ShowError(ex, "Error: Can't start client");
            }
        }
    }

    /// <summary>
    /// Escape with no sub panel open leaves the lobby if the chat input is empty. Otherwise it only
    /// clears the typed text, and the key is still passed on to the base panel.
    /// </summary>
    public override void KeyPress(Microsoft.Xna.Framework.Input.Keys key)
    {
        if (subPanel == null && key == Microsoft.Xna.Framework.Input.Keys.Escape)
        {
            if (GameChat.CurrentInput == "")
            {
                exit(null);
                return;
            }
            GameChat.ResetCurrentInput();
        }
        base.KeyPress(key);
    }
}
}
