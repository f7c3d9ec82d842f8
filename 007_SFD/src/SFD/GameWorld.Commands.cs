/*
 * Interprets slash commands typed by users, applies incoming object records to the world, and
 * builds the records that describe the current world. HandleCommand reduces a command to an
 * upper-case keyword plus space-separated parameters. It then tests the keyword against one block
 * per command, and the first matching block that returns decides the result, changing a Cheats
 * instance, slow motion, extension scripts or players. HandleNewObjectData reads a NewObjectData
 * record in the order its writer wrote it and dispatches on its type. GetCurrentWorldObjectData
 * writes CreateTile and CreatePlayer records that the CreateTile and CreatePlayer branches of
 * HandleNewObjectData read back. The melee and kick helpers keep per-player lists with no
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using Box2D.XNA;

using Lidgren.Network;

using SFD.Objects;
using SFD.Weapons;
using SFD.Effects;
using SFD.States;

namespace SFD
{
    public partial class GameWorld
    {
        #region Commands
        /// <summary>
        /// Returns true when a command was recognized and applied. globalMessageCommand carries the
        /// text reported for the command: success paths keep it, replace it with a summary, or
        /// clear it. The final fall-through clears it, but some early rejections return false while
        /// it still holds the raw command. Example: "/ia 1" gives the keyword "IA", inParam "1" and
        /// commandParams ["1"], sets cheats.InfiniteAmmo and returns true with "INFINITE AMMO ON".
        /// </summary>
        internal bool HandleCommand(string command, GameUser senderGameUser, Cheats cheats, out string globalMessageCommand)
        {
            //Strip the leading slash
            if (command.StartsWith("/"))
            {
                // Only one leading slash is removed, so "//ia 1" keeps a slash and matches no
                // keyword.
                command = command.Remove(0, 1);
            }
            // This is set before the keyword is split off, so it holds the whole command,
            // parameters included, in its original case.
            globalMessageCommand = command;

            // Most blocks require this, so a client world refuses them. R requires a local game,
            // PLAYERS has no such test, and HELP tests it together with a local owner.
            bool commandAllowed = GameOwner != GameOwnerEnum.Client;

            //RECOGNIZE COMMANDS
            //-----------------------------
            int param = command.IndexOf(' ');
            // When there is no space, param is -1 and this takes the whole string, which is why
            // inParam is emptied below. Example: "GIVE 0 ammo" gives param 4 and inParam "0 ammo".
            string inParam = command.Substring(param + 1, command.Length - (param + 1));

            if (param != -1)
            {
                // The keyword is everything before the first space, and the parameters are
                // everything after it.
                command = command.Substring(0, param);
            }
            else
            {
                inParam = "";
            }

            // Only the keyword is upper-cased, so keywords match in any case while parameters keep
            // their case for file names and item lookups.
            command = command.ToUpper();

            // Split always returns at least one element, so an empty inParam gives [""] and
            // commandParams[0] can always be read.
            string[] commandParams = inParam.Split(' ');

            bool reset = false;
            if (commandParams.Length > 0)
            {
                // This flag is shared by SLOMO, SETTIME, the infinite toggles, start items and
                // start health. It is true when the first parameter is CLEAR or RESET in any case.
                reset = commandParams[0].ToUpper() == "CLEAR" || commandParams[0].ToUpper() == "RESET";
            }

            // The command is logged before any permission or keyword check, so refused and unknown
            // commands are logged too.
            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Server: Running command: '" + command + "' with parameters '" + inParam + "'");

            if (command == "GAMEOVER" && commandAllowed)
            {
                SetGameOver(GameWorld.GameOverReason.Default);
                return true;
            }

            if ((command == "CLEAR" || command == "RESET") && commandAllowed)
            {
                // This resets both the cheat settings and any slow motion in effect. It differs
                // from the CLEAR or RESET parameter, which clears only the named cheat.
                cheats.Reset();
                SlowmotionHandler.Reset();
                return true;
            }

            // This works only in a local game during an editor test run. It sets a flag rather
            // than restarting directly; the restart is acted on elsewhere.
            if (command == "R" && GameOwner == GameOwnerEnum.Local && m_game.CurrentState == State.EditorTestRun)
            {
                m_restartInstant = true;
                return true;
            }

            if ((command == "LOADSCRIPT" || command == "STARTSCRIPT") && commandAllowed)
            {
                // An empty script name is rejected before globalMessageCommand is cleared.
                if (string.IsNullOrWhiteSpace(inParam)) return false;

                // fileName keeps its case for the file path, while the upper-cased inParam becomes
                // the ExtensionScripts key. "Arena" and "ARENA" therefore count as the same
                // script.
                string fileName = inParam;
                inParam = inParam.ToUpperInvariant();

                // This refuses a second instance under the same key and reports it only to the
                // local chat.
                if (ExtensionScripts.ContainsKey(inParam))
                {
                    ChatMessage.Show(String.Format("Script {0} already loaded", inParam), Color.Yellow);
                    globalMessageCommand = "";
                    return false;
                }

                string relativeFolder = Constants.Paths.ScriptPath;

                string file = System.IO.Path.Combine(relativeFolder, fileName);
                // .txt is appended unless the name already ends in lower-case ".txt". Example:
                // "arena" becomes ScriptPath/arena.txt, while "arena.TXT" becomes arena.TXT.txt.
                if (!file.EndsWith(".txt")) file = file + ".txt";

                string code = "";
                // A missing file is reported as "can't find". Any exception from the existence
                // check or the read is reported as a load failure.
                try
                {
                    if (System.IO.File.Exists(file))
                    {
                        code = System.IO.File.ReadAllText(file);
                    }
                    else
                    {
                        ChatMessage.Show(String.Format("Can't find script file {0}", inParam), Color.Yellow);
                        globalMessageCommand = "";
                        return false;
                    }
                }
                catch
                {
                    ChatMessage.Show(String.Format("Failed to load script file {0}", inParam), Color.Yellow);
                    globalMessageCommand = "";
                    return false;
                }

                // A file that is empty or only whitespace skips this block and ends at the final
                // return false, with a cleared message and no chat notice.
                if (!string.IsNullOrWhiteSpace(code))
                {
                    if (ExtensionScripts.ContainsKey(inParam))
                    {
                        ChatMessage.Show(String.Format("Script {0} already started", inParam), Color.Yellow); ;
                        globalMessageCommand = "";
                        return false;
                    }

                    // On success, the summary in globalMessageCommand announces the start. On
                    // failure, only the local chat is told.
                    if (StartExtensionScript(inParam, code))
                    {
                        globalMessageCommand = String.Format("Script {0} started", inParam);
                        return true;
                    }
                    else
                    {
                        ChatMessage.Show(String.Format("Failed to start script {0}", inParam), Color.Yellow);
                        globalMessageCommand = "";
                        return false;
                    }
                }

                globalMessageCommand = "";
                return false;
            }

            if ((command == "UNLOADSCRIPT" || command == "STOPSCRIPT") && commandAllowed)
            {
                if (string.IsNullOrWhiteSpace(inParam)) return false;

                inParam = inParam.ToUpperInvariant();

                // Stopping first clears the session data kept under the instance's
                // ScriptInstanceID, then stops the instance. After that, the script is looked up
                // by the same upper-cased key used when it was started.
                if (ExtensionScripts.ContainsKey(inParam))
                {
                    SandboxInstance instance = ExtensionScripts[inParam];

                    ClearSessionData(instance.ScriptInstanceID);
                    StopScript(instance);

                    globalMessageCommand = String.Format("Script {0} stopped", inParam);

                    return true;
                }
                else
                {
                    ChatMessage.Show(String.Format("Script {0} not loaded", inParam), Color.Yellow);
                    globalMessageCommand = "";
                    return false;
                }
            }

            if (command == "ACTIVATE" && commandAllowed)
            {
                if (commandParams.Length <= 0) { return false; }

                // Only the SLOWMOTION parameter is recognized. It adds one slow-motion effect on
                // top of any already active without resetting them; any other word returns false.
                if (commandParams[0].ToUpper() == "SLOWMOTION")
                {
                    SlowmotionHandler.AddSlowmotion(new Slowmotion(100, 5000, 200, 0.2f, 0));
                    return true;
                }
                return false;
            }

            if (command == "SLOMO" && commandAllowed)
            {
                if (commandParams.Length <= 0)
                {
                    return false;
                }

                // "1" or "TRUE" enables, "0" or "FALSE" disables, and CLEAR or RESET clears. These
                // are tested in that order, so a numeric "1" never reaches the reset test.
                if (commandParams[0] == "1" || commandParams[0].ToUpper() == "TRUE")
                {
                    // SlomoTime records the same 0.3 scale as the effect added here. Resetting
                    // first keeps this effect from stacking on earlier ones.
                    cheats.SlomoTime = 0.3f;
                    SlowmotionHandler.Reset();
                    SlowmotionHandler.AddSlowmotion(new Slowmotion(100, 600000, 1000, 0.3f, 0));
                    return true;
                }
                else if (commandParams[0] == "0" || commandParams[0].ToUpper() == "FALSE")
                {
                    cheats.SlomoTime = 1.0f;
                    SlowmotionHandler.Reset();
                    return true;
                }
                else if (reset)
                {
                    cheats.SlomoTime = 1.0f;
                    SlowmotionHandler.Reset();
                    // This differs from the "0" branch only in that it also clears SlomoTimeIsSet.
                    cheats.SlomoTimeIsSet = false;
                    return true;
                }


                return false;
            }

            if (command == "SETTIME" && commandAllowed)
            {
                if (commandParams.Length <= 0) { return false; }

                float timeSet = 1.0f;
                // float.TryParse uses the current culture, so whether "1.5" or "1,5" parses
                // depends on the machine's settings. A value that is not a number falls to the
                // reset test.
                if (float.TryParse(commandParams[0], out timeSet))
                {
                    // The value is clamped to 0.1 to 2.0: "5" becomes 2.0 and "0.05" becomes 0.1.
                    if (timeSet < 0.1f)
                    {
                        timeSet = 0.1f;
                    }
                    if (timeSet > 2.0f)
                    {
                        timeSet = 2.0f;
                    }

                    // Two decimals are shown, so 0.5 reports "Time set to x0.50".
                    globalMessageCommand = "Time set to x" + timeSet.ToString("0.00");

                    SlowmotionHandler.Reset();
                    // At exactly 1.0, no effect is added, so only the reset above applies and
                    // speed returns to normal.
                    if (timeSet != 1.0f)
                    {
                        SlowmotionHandler.AddSlowmotion(new Slowmotion(100, 86400000f, 1000, timeSet, 0));
                        
                    }

                    // The clamped value, not the typed one, is stored.
                    cheats.SlomoTime = timeSet;

                    return true;
                }
                else if (reset)
                {
                    cheats.SlomoTime = 1.0f;
                    SlowmotionHandler.Reset();
                    cheats.SlomoTimeIsSet = false;
                    return true;
                }

                return false;
            }

            // Four aliases share one handler. The same on, off and clear pattern is repeated for
            // ammo and energy below.
            if ((command == "INFINITE_LIFE" || command == "INFINITE_HEALTH" || command == "IL" || command == "IH") && commandAllowed)
            {
                if (commandParams.Length <= 0) { return false; }

                if (commandParams[0] == "1" || commandParams[0].ToUpper() == "TRUE")
                {
                    cheats.InfiniteLife = true;
                    globalMessageCommand = "INFINITE HEALTH ON";
                    return true;
                }
                else if (commandParams[0] == "0" || commandParams[0].ToUpper() == "FALSE")
                {
                    cheats.InfiniteLife = false;
                    globalMessageCommand = "INFINITE HEALTH OFF";
                    return true;
                }
                else if (reset)
                {
                    cheats.InfiniteLife = false;
                    // Clearing InfiniteLifeIsSet sets "cleared" apart from an explicit off, which
                    // leaves the flag as it was.
                    cheats.InfiniteLifeIsSet = false;
                    globalMessageCommand = "INFINITE HEALTH CLEARED";
                    return true;
                }

                return false;
            }

            if ((command == "INFINITE_AMMO" || command == "IA") && commandAllowed)
            {
                if (commandParams.Length <= 0) { return false; }

                if (commandParams[0] == "1" || commandParams[0].ToUpper() == "TRUE")
                {
                    cheats.InfiniteAmmo = true;
                    globalMessageCommand = "INFINITE AMMO ON";
                    return true;
                }
                else if (commandParams[0] == "0" || commandParams[0].ToUpper() == "FALSE")
                {
                    cheats.InfiniteAmmo = false;
                    globalMessageCommand = "INFINITE AMMO OFF";
                    return true;
                }
                else if (reset)
                {
                    cheats.InfiniteAmmo = false;
                    // As with health, only the clear branch touches InfiniteAmmoIsSet.
                    cheats.InfiniteAmmoIsSet = false;
                    globalMessageCommand = "INFINITE AMMO CLEARED";
                    return true;
                }

                return false;
            }

            if ((command == "INFINITE_ENERGY" || command == "IE") && commandAllowed)
            {
                if (commandParams.Length <= 0) { return false; }

                if (commandParams[0] == "1" || commandParams[0].ToUpper() == "TRUE")
                {
                    cheats.InfiniteEnergy = true;
                    globalMessageCommand = "INFINITE ENERGY ON";
                    return true;
                }
                else if (commandParams[0] == "0" || commandParams[0].ToUpper() == "FALSE")
                {
                    cheats.InfiniteEnergy = false;
                    globalMessageCommand = "INFINITE ENERGY OFF";
                    return true;
                }
                else if (reset)
                {
                    cheats.InfiniteEnergy = false;
                    // As with health, only the clear branch touches InfiniteEnergyIsSet.
                    cheats.InfiniteEnergyIsSet = false;
                    globalMessageCommand = "INFINITE ENERGY CLEARED";
                    return true;
                }

                return false;
            }

            // Six spellings share this handler.
            if ((command == "STARTITEMS" || command == "STARTITEM" || command == "SETSTARTITEMS" || command == "SETSTARTITEM" || command == "SETSTARTUPITEMS" || command == "SETSTARTUPITEM") && commandAllowed)
            {
                // The list is replaced before any parsing, so every use of this command discards
                // the previous start items. A list that no word matches stays empty, which differs
                // from the null set by DEFAULT or a reset.
                cheats.StartWeapons = new List<WeaponItem>();

                if (string.IsNullOrEmpty(inParam))
                {
                    globalMessageCommand = "Start equipment set to nothing";
                    return true;
                }

                string[] itemIDs = inParam.Split(' ');
                if (itemIDs.Length == 0)
                {
                    globalMessageCommand = "Start equipment set to nothing";
                    return true;
                }
                else if (inParam.ToUpper() == "DEFAULT")
                {
                    cheats.StartWeapons = null;
                    globalMessageCommand = "Start equipment set to default";
                    return true;
                }
                else if (reset)
                {
                    cheats.StartWeapons = null;
                    cheats.StartWeaponsIsSet = false;
                    globalMessageCommand = "Start equipment set to cleared";
                    return true;
                }
                else
                {
                    globalMessageCommand = "";
                    foreach (string itemID in itemIDs)
                    {
                        WeaponItem item = null;

                        int id = 0;
                        // Each word is tried first as a numeric ID and otherwise as a weapon name.
                        if (int.TryParse(itemID, out id))
                        {
                            item = WeaponDatabase.GetWeapon((short)id);
                        }
                        else
                        {
                            item = WeaponDatabase.GetWeapon(itemID);
                        }

                        // Unknown words and weapon IDs 22 and 7 are skipped without notice.
                        // Example: "1 foo 22" adds only the weapon with ID 1, and its name is
                        // appended to the message.
                        if (item != null && item.BaseProperties.WeaponID != 22 && item.BaseProperties.WeaponID != 7)
                        {
                            cheats.StartWeapons.Add(item);
                            globalMessageCommand += " " + item.BaseProperties.WeaponNameID;
                        }
                    }

                    if (cheats.StartWeapons.Count > 0)
                    {
                        // Each collected name starts with a space, and the prefix is added only
                        // after every word has been tried.
                        globalMessageCommand = "Start equipment set to " + globalMessageCommand;
                    }
                    else
                    {
                        globalMessageCommand = "Start equipment set to nothing";
                    }

                    return true;
                }
            }

            if ((command == "SETSTARTHEALTH" || command == "SETSTARTLIFE" || command == "STARTHEALTH" || command == "STARTLIFE") && commandAllowed)
            {
                // Start health is clamped to 1 through 100: "0" becomes 1 and "250" becomes 100. A
                // non-number falls to the reset test, which restores 100 and clears
                // StartHealthIsSet.
                if (commandParams.Length < 1) { return false; }

                float health = 100.0f;

                if (float.TryParse(commandParams[0], out health))
                {
                    if (health < 1)
                    {
                        health = 1;
                    }
                    if (health > 100)
                    {
                        health = 100;
                    }

                    globalMessageCommand = "Starthealth set to " + health.ToString("0.00");
                    cheats.StartHealth = health;
                    return true;
                }
                else if (reset)
                {
                    cheats.StartHealth = 100.0f;
                    cheats.StartHealthIsSet = false;
                    globalMessageCommand = "Starthealth cleared";
                    return true;
                }

                return false;
            }

            if (command == "GIVE" && commandAllowed)
            {
                // GIVE needs a target word and an item word, and any further words are ignored.
                if (commandParams.Length <= 1) { return false; }

                // The target text is resolved to a user relative to the sender, then to that
                // user's player through UserIdentifier. If there is no user or no player, the
                // command returns false.
                GameUser toGiveGameUser = GameInfo.GetGameUserByStringInput(commandParams[0], senderGameUser);
                Player playerToGive = null;
                if (toGiveGameUser != null)
                {
                    playerToGive = GetPlayerByUserIdentifier(toGiveGameUser.UserIdentifier);
                }
                if (playerToGive == null) { return false; }

                // AMMO refills the spare magazines of the handgun and rifle slots to their maxima.
                // It returns true even when the player holds neither.
                if (commandParams[1].ToUpper() == "AMMO")
                {
                    if (playerToGive.CurrentHandgunWeapon != null)
                    {
                        playerToGive.CurrentHandgunWeapon.CurrentSpareMags = playerToGive.CurrentHandgunWeapon.Properties.MaxCarriedSpareMags;
                        // When running as the server, a PlayerReceiveItem message is sent for each
                        // refilled weapon.
                        if (GameOwner == GameOwnerEnum.Server)
                        {
                            NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(playerToGive.GetID(), playerToGive.CurrentHandgunWeapon, NetMessage.PlayerReceiveItem.ReceiveSourceType.GrabWeaponAmmo);
                            m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
                        }
                    }
                    if (playerToGive.CurrentRifleWeapon != null)
                    {
                        playerToGive.CurrentRifleWeapon.CurrentSpareMags = playerToGive.CurrentRifleWeapon.Properties.MaxCarriedSpareMags;
                        if (GameOwner == GameOwnerEnum.Server)
                        {
                            NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(playerToGive.GetID(), playerToGive.CurrentRifleWeapon, NetMessage.PlayerReceiveItem.ReceiveSourceType.GrabWeaponAmmo);
                            m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
                        }
                    }

                    return true;
                }
                try
                {
                    // The item is looked up by name first. Failing that, int.Parse throws on
                    // non-numeric text and the catch below returns false.
                    WeaponItem itemGiven = WeaponDatabase.GetWeapon(commandParams[1]);
                    if (itemGiven == null)
                    {
                        int itemID = int.Parse(commandParams[1]);
                        // The number must lie in 0 up to TotalWeapons minus one before it is cast
                        // to short.
                        if (itemID >= 0 && itemID < WeaponDatabase.TotalWeapons())
                        {
                            itemGiven = WeaponDatabase.GetWeapon((short)itemID);
                            if (itemGiven == null) { return false; }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // Weapon IDs 7 and 22 are refused here, as they are in the start-item and
                    // listing code.
                    if (itemGiven.BaseProperties.WeaponID == 7 || itemGiven.BaseProperties.WeaponID == 22) { return false; }

                    playerToGive.GrabWeaponItem(itemGiven);

                    return true;
                }
                catch
                {
                    return false;
                }
            }

            if (command == "REMOVE" && commandAllowed)
            {
                if (commandParams.Length <= 1) { return false; }

                // The target is resolved the same way as for GIVE.
                GameUser toGiveGameUser = GameInfo.GetGameUserByStringInput(commandParams[0], senderGameUser);
                Player playerToGive = null;
                if (toGiveGameUser != null)
                {
                    playerToGive = GetPlayerByUserIdentifier(toGiveGameUser.UserIdentifier);
                }
                if (playerToGive == null) { return false; }

                try
                {
                    // The word resolves in turn as a weapon name, giving that weapon's Type, then
                    // as a type name, then as a number cast to WeaponItemType. A parse failure
                    // leaves NONE.
                    string itemString = commandParams[1].ToUpper();
                    WeaponItemType itemType = WeaponItemType.NONE;

                    WeaponItem itemGivenObj = WeaponDatabase.GetWeapon(itemString);

                    if (itemGivenObj == null)
                    {
                        itemType = WeaponDatabase.GetWeaponType(itemString);

                        if (itemType == WeaponItemType.NONE)
                        {
                            try
                            {
                                itemType = (WeaponItemType)int.Parse(itemString);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (itemGivenObj.BaseProperties.WeaponID != 22 && itemGivenObj.BaseProperties.WeaponID != 7)
                    {
                        itemType = itemGivenObj.Type;
                    }

                    if (itemType == WeaponItemType.NONE)
                    {
                        // This second type-name lookup covers a word that matched weapon ID 22 or
                        // 7, which skipped the lookups above.
                        itemType = WeaponDatabase.GetWeaponType(itemString);
                    }
                    if (itemType == WeaponItemType.NONE) { return false; }
                    // Removal is by type, so naming a weapon removes whatever the player holds of
                    // that weapon's type.
                    playerToGive.RemoveWeaponItem(itemType, true);

                    return true;
                }
                catch
                {
                    return false;
                }
            }

            if ((command == "ITEMS" || command == "LISTITEMS") && commandAllowed)
            {
                Color clientColor = Color.Yellow;
                ChatMessage.Show("Listing items", clientColor);

                // IDs run from 0 to TotalWeapons minus one. Empty entries and IDs 22 and 7 are
                // skipped, and each remaining weapon is shown as "ID: name" in the local chat
                // only.
                for (int i = 0; i < WeaponDatabase.TotalWeapons(); i++)
                {
                    WeaponItem weapon = WeaponDatabase.GetWeapon((short)i);
                    if (weapon != null && weapon.BaseProperties.WeaponID != 22 && weapon.BaseProperties.WeaponID != 7)
                    {
                        ChatMessage.Show(string.Format("{0}: {1}", weapon.BaseProperties.WeaponID, weapon.BaseProperties.WeaponNameID), clientColor);
                    }
                }
            }

            // Listing happens only in a local game, where the number shown is the player's
            // position in Players. Other owners return true and show nothing.
            if ((command == "PLAYERS" || command == "LISTPLAYERS" || command == "SHOWPLAYERS"))
            {
                Color clientColor = Color.Yellow;

                // The message is cleared so that the command text is not reported back.
                globalMessageCommand = "";

                if (GameOwner == GameOwnerEnum.Local)
                {
                    for (int i = 0; i < Players.Count; i++)
                    {
                        string s = string.Format("{0}: {1}", i, Players[i].Name);

                        ChatMessage.Show(s, clientColor);
                    }
                }

                return true;
            }

            if ((command == "MSG" || command == "MESSAGE") && commandAllowed)
            {
                // An empty message is rejected while globalMessageCommand still holds the raw
                // command.
                if (inParam.Length <= 0) { return false; }

                globalMessageCommand = "";

                // The server writes a red chat message into a Lidgren message and sends it to
                // every connection with no exclusion, reliable and ordered, on sequence channel 1.
                // Any other owner shows the text only in its own chat.
                if (GameOwner == GameOwnerEnum.Server)
                {
                    var chatMessageData = new NetMessage.ChatMessage.Data(inParam, Constants.COLORS.RED);
                    NetOutgoingMessage message = NetMessage.ChatMessage.Write(ref chatMessageData, m_game.Server.NetServer.CreateMessage());

                    ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Server: Sending chat message '" + inParam + "'");

                    m_game.Server.NetServer.SendToAll(message, null, NetDeliveryMethod.ReliableOrdered, 1);
                }
                else
                {
                    ChatMessage.Show(inParam, Constants.COLORS.RED);
                }

                return true;
            }

            if ((command == "MAPS" || command == "LISTMAPS" || command == "SHOWMAPS") && commandAllowed)
            {
                globalMessageCommand = "";

                Color clientColor = Color.Yellow;
                ChatMessage.Show("Listing your maps", clientColor);

                // The number shown is the map's index in MapList, templates included, so the
                // listed numbers can skip where templates are hidden.
                for (int i = 0; i < MapHandler.MapList.Count; i++)
                {
                    if (!MapHandler.MapList[i].IsTemplate)
                    {
                        ChatMessage.Show(string.Format("{0}: {1}", i, MapHandler.MapList[i].Name), clientColor);
                    }
                }
                return true;
            }

            if (command == "HELP")
            {
                // Help is printed only in a local game. Otherwise control falls to the final clear
                // and return false.
                if (commandAllowed && GameOwner == GameOwnerEnum.Local)
                {
                    globalMessageCommand = "";

                    Color clientColor = Color.Yellow;

                    ChatMessage.Show("'/PLAYERS' or '/LISTPLAYERS' to list all players.", clientColor);
                    ChatMessage.Show("'/MSG [TEXT]' to show a message to everyone.", clientColor);
                    ChatMessage.Show("'/GAMEOVER' to restart the game.", clientColor);
                    ChatMessage.Show("'/TIMELIMIT [X]' (or /TL) to set time limit to X seconds (range 30-600). 0=disable.", clientColor);
                    ChatMessage.Show("'/SUDDENDEATH 0/1' (or /SD 0/1) to set sudden death on/off.", clientColor);
                    ChatMessage.Show("'/SETTIME [0,1-2,0]'", clientColor);
                    ChatMessage.Show("'/INFINITE_AMMO 0/1' (or /IA)", clientColor);
                    ChatMessage.Show("'/INFINITE_LIFE 0/1' (or /IL)", clientColor);
                    ChatMessage.Show("'/INFINITE_ENERGY 0/1' (or /IE)", clientColor);
                    ChatMessage.Show("'/GIVE [PLAYER] [ITEM]'", clientColor);
                    ChatMessage.Show("'/REMOVE [PLAYER] [ITEM/SLOT]'", clientColor);
                    ChatMessage.Show("'/ITEMS' or '/LISTITEMS'", clientColor);
                    ChatMessage.Show("'/STARTLIFE' [1-100] (or /STARTHEALTH)", clientColor);
                    ChatMessage.Show("'/SETSTARTITEMS ID ID ID ...' to set start items", clientColor);
                    ChatMessage.Show("'/CLEAR or /RESET to reset cheats'", clientColor);

                    return true;
                }
            }
            // This is reached for unknown keywords and for known ones whose permission or owner
            // test failed.
            globalMessageCommand = "";
            return false;
        }
        #endregion

        #region NewObject Handling

        /// <summary>
        /// Collection of objects that collects multiple objects into a single parent object.
        /// </summary>
        public NewObjectCollection NewObjectsCollection { get; set; }

        /// <summary>
        /// Collection of ObjectData that should be activated on startup.
        /// Note that an object can remove itself from this list on deactivation,
        /// removing all activate on startup indicators at this point does not remove
        /// the property instance. This list is only intended to reduce the amount of
        /// ObjectData objects each frame needs to be checked for reactivation on startup 
        /// or when triggered.
        /// </summary>
        public List<ObjectData> CheckActivateOnStartupObjects { get; private set; }

        #endregion

        /// <summary>
        /// Each branch reads fields from cod in the order they were written, and reading out of
        /// order would misread every later field. Any exception is rethrown as a new exception
        /// whose message holds the original's full text.
        /// </summary>
        public void HandleNewObjectData(NewObjectData cod)
        {
            try
            {
                switch (cod.Type)
                {
                    case NewObjectType.GameWorldInformation:
                        {
                            // For this type, the payload travels whole in Tag instead of being
                            // read field by field.
                            NetMessage.GameWorldInformation.Data data = (NetMessage.GameWorldInformation.Data)cod.Tag;

                            //Set world properties
                            PropertiesWorld.SetValues(data.WorldProperties);

                            // Thirty render categories are rebuilt. Every category must still be
                            // empty, so this record must be handled before anything adds a layer,
                            // or it throws.
                            for (int c = 0; c < 30; c++)
                            {
                                //Check amount of layers (should only be 0 when loading)
                                if (RenderCategories.Categories[c].TotalLayers > 0)
                                {
                                    throw new System.NotImplementedException("GameWorldInformation must be run first in the loading sequence.");
                                }

                                //Add layers to current category
                                for (int l = 0; l < data.CategoryLayersInfo[c].TotalLayers; l++)
                                {
                                    // Each layer is added, given default properties, then given
                                    // the received layer properties when its tag points at an
                                    // object.
                                    RenderCategories[c].AddLayer(l);

                                    //Set default layers properties
                                    this.SetLayerPropertiesData(c, l);

                                    Layer<ObjectData> layer = RenderCategories[c].GetLayer(l);
                                    if (layer.Tag != null)
                                    {
                                        SFDLayerTag sfdLayerTag = (SFDLayerTag)layer.Tag;
                                        if (sfdLayerTag != null)
                                        {
                                            if (sfdLayerTag.Object != null)
                                            {
                                                sfdLayerTag.Properties.SetValues(data.CategoryLayersInfo[c].LayerProperties[l], true);
                                            }
                                        }
                                        else
                                        {
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "GameWorldInformation layerTag is null, this should never happen");
                                        }
                                    }
                                }

                            }
                        }
                        return;
                    case NewObjectType.Remove:
                    case NewObjectType.Destroy:
                        // Remove and Destroy share this path: an ID is read, and an unknown ID is
                        // ignored.
                        int id = cod.ReadInt();
                        ObjectData data1 = this.GetObjectDataByID(id);
                        if (data1 != null)
                        {
                            // While the world is loading, Destroy is downgraded to Remove.
                            if (cod.Type == NewObjectType.Remove || this.InLoading)
                            {
                                data1.Remove();
                            }
                            else
                            {
                                data1.Destroy();
                            }
                        }
                        return;
                    case NewObjectType.CreateTile:
                        // The spawn information is read with the current owner passed in.
                        CreateTile(cod.ReadSpawnObjectInformation(GameOwner));
                        return;
                    case NewObjectType.CreatePlayer:
                        // The fields are read as spawn information, then profile, then team. This
                        // matches the order GetCurrentWorldObjectData writes them.
                        CreatePlayer(cod.ReadSpawnObjectInformation(GameOwner), cod.ReadProfile(), (Team)cod.ReadInt());
                        return;
                    case NewObjectType.PropertyUpdate:
                        {
                            // A property update holds an object ID, a property ID, a value type
                            // ID, and then a single value of that type.
                            int oId = cod.ReadInt();
                            ObjectPropertyID propertyID = (ObjectPropertyID)cod.ReadInt();
                            int valueTypeId = cod.ReadInt();

                            //Property value
                            string stringValue = "";
                            float floatValue = 0.0f;
                            int intValue = 0;
                            bool boolValue = false;

                            // An unrecognized value type reads no value, and the second switch
                            // below then assigns nothing.
                            switch (valueTypeId)
                            {
                                case (int)ObjectPropertyValueType.String:
                                    stringValue = cod.ReadString();
                                    break;
                                case (int)ObjectPropertyValueType.Float:
                                    floatValue = cod.ReadFloat();
                                    break;
                                case (int)ObjectPropertyValueType.Int:
                                    intValue = cod.ReadInt();
                                    break;
                                case (int)ObjectPropertyValueType.Bool:
                                    boolValue = cod.ReadBoolean();
                                    break;
                            }

                            ObjectData oData = GetObjectDataByID(oId);
                            // The fixed ID 2147483646 falls back to the world's own object data
                            // when no object has that ID.
                            if (oData == null && oId == 2147483646)
                            {
                                oData = this.m_objectWorldData;
                            }

                            if (oData != null)
                            {
                                ObjectPropertyInstance propertyInstance = oData.Properties.Get(propertyID);
                                // A property that the object does not have is ignored.
                                if (propertyInstance != null)
                                {
                                    switch (valueTypeId)
                                    {
                                        case (int)ObjectPropertyValueType.String:
                                            propertyInstance.Value = stringValue;
                                            break;
                                        case (int)ObjectPropertyValueType.Float:
                                            propertyInstance.Value = floatValue;
                                            break;
                                        case (int)ObjectPropertyValueType.Int:
                                            propertyInstance.Value = intValue;
                                            break;
                                        case (int)ObjectPropertyValueType.Bool:
                                            propertyInstance.Value = boolValue;
                                            break;
                                    }
                                }
                            }

                        }
                        return;
                    case NewObjectType.SetAllowedCameraModes:
                        int allowedCameraModes = cod.ReadInt();
                        // The integer read is cast straight to CameraMode before it is applied.
                        SetAllowedCameraModes((CameraMode)allowedCameraModes);
                        return;
                    case NewObjectType.SetCurrentCameraMode:
                        int currentCameraMode = cod.ReadInt();
                        SetCameraModeForPlayers((CameraMode)currentCameraMode);
                        return;
                    case NewObjectType.GroupSpawnSync:

                        // The unsigned short read here is passed to GroupSyncFinilize.
                        GroupSyncFinilize(cod.ReadUShort());

                        return;
                    default:
                        // Unhandled types are logged as errors rather than thrown.
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: GameWorld.HandleNewObject() NewObjectType." + cod.Type.ToString());
                        return;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Error: Could not handle new object\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// The tile gets a newly allocated ID from IDCounter.NextObjectData for this map object.
        /// Building and creating then go through CreateTile(SpawnObjectInformation), the same path
        /// used for CreateTile records.
        /// </summary>
        public Body CreateTile(string mapObjectID, Vector2 worldPosition, float angle)
        {
            SpawnObjectInformation info = new SpawnObjectInformation(this.IDCounter.NextObjectData(mapObjectID), worldPosition, angle);
            return CreateTile(info);
        }

        /// <summary>
        /// This overload also passes the facing direction and the initial linear and angular
        /// velocity.
        /// </summary>
        public Body CreateTile(string mapObjectID, Vector2 worldPosition, float angle, short faceDirection, Vector2 linearVelocity, float angularVelocity)
        {
            SpawnObjectInformation info = new SpawnObjectInformation(this.IDCounter.NextObjectData(mapObjectID), worldPosition, angle, faceDirection, linearVelocity, angularVelocity);
            return CreateTile(info);
        }

        /// <summary>
        /// Local variants draw their ID from IDCounter.NextLocalObjectData instead; everything else
        /// matches CreateTile.
        /// </summary>
        public Body CreateLocalTile(string mapObjectID, Vector2 worldPosition, float angle)
        {
            SpawnObjectInformation info = new SpawnObjectInformation(this.IDCounter.NextLocalObjectData(mapObjectID), worldPosition, angle);
            return CreateTile(info);
        }

        /// <summary>
        /// This is the local counterpart of the velocity overload above.
        /// </summary>
        public Body CreateLocalTile(string mapObjectID, Vector2 worldPosition, float angle, short faceDirection, Vector2 linearVelocity, float angularVelocity)
        {
            SpawnObjectInformation info = new SpawnObjectInformation(this.IDCounter.NextLocalObjectData(mapObjectID), worldPosition, angle, faceDirection, linearVelocity, angularVelocity);
            return CreateTile(info);
        }

        /// <summary>
        /// Static objects, then dynamic objects, then players are written into the returned list.
        /// Tiles carry position, angle, facing, layer, colors and property values, and
        /// OriginalObjectData links each record back to its source object.
        /// </summary>
        public List<NewObjectData> GetCurrentWorldObjectData()
        {
            //Tiles
            List<NewObjectData> newObjects = new List<NewObjectData>();
            // Static and dynamic objects are both written as CreateTile records.
            foreach (KeyValuePair<int, ObjectData> kvData in this.StaticObjects)
            {
                ObjectData objData = kvData.Value;
                SpawnObjectInformation soi = new SpawnObjectInformation(
                    objData,
                    objData.GetWorldPosition(), objData.GetAngle(), objData.FaceDirection,
                    objData.LocalRenderLayer);

                soi.Colors = objData.Colors;
                soi.PropertyValues = ObjectProperties.Load(objData.Properties, true);

                NewObjectData newObj = new NewObjectData(NewObjectType.CreateTile);
                newObj.Write(soi);
                newObj.OriginalObjectData = objData;

                newObjects.Add(newObj);
            }
            foreach (KeyValuePair<int, ObjectData> kvData in this.DynamicObjects)
            {
                ObjectData objData = kvData.Value;
                SpawnObjectInformation soi = new SpawnObjectInformation(
                    objData,
                    objData.GetWorldPosition(), objData.GetAngle(), objData.FaceDirection,
                    objData.LocalRenderLayer);

                soi.Colors = objData.Colors;
                soi.PropertyValues = ObjectProperties.Load(objData.Properties, true);

                NewObjectData newObj = new NewObjectData(NewObjectType.CreateTile);
                newObj.Write(soi);
                newObj.OriginalObjectData = objData;

                newObjects.Add(newObj);
            }
            //Players
            foreach (Player player in this.Players)
            {
                if (!player.IsRemoved)
                {
                    ObjectData objData = player.ObjectData;
                    SpawnObjectInformation soi = new SpawnObjectInformation(
                        objData,
                        objData.GetWorldPosition(), objData.GetAngle(), objData.FaceDirection,
                        objData.LocalRenderLayer);

                    NewObjectData newObj = new NewObjectData(NewObjectType.CreatePlayer);
                    newObj.Write(soi);
                    newObj.Write(player.GetProfile());
                    // Team is written as an int after the profile, the order the CreatePlayer
                    // branch reads it back.
                    newObj.Write((int)player.CurrentTeam);

                    newObjects.Add(newObj);
                }
            }
            return newObjects;
        }

        #region ContactListener

        /// <summary>
        /// Checks whether this player has received input to either punch or kick during the
        /// last frame in melee combat. Used to check if punch or kick should be ended when
        /// the animation goes from active to frame to nonactive frame.
        /// </summary>
        public bool MeleePendingPlayerHit(Player player)
        {
            // This is a linear search in the list of players with a pending melee hit.
            return m_meleePlayersList.Contains(player);
        }

        /// <summary>
        /// Adds this player to the collection of players that are active in melee. Used to 
        /// check if a melee hit should end when the animation leaves the active melee frame.
        /// </summary>
        public void MeleeAddPlayerHit(Player player)
        {
            // The check keeps each player in the list at most once.
            if (!m_meleePlayersList.Contains(player))
            {
                m_meleePlayersList.Add(player);
            }
        }

        /// <summary>
        /// Checks whether this player has received input to kick during the
        /// last frame in melee combat. Used to check if kick should be ended when
        /// the animation goes from active to frame to nonactive frame.
        /// </summary>
        public bool KickPendingPlayerHit(Player player)
        {
            // This is a linear search in the list of players with a pending kick hit.
            return m_kickPlayersList.Contains(player);
        }

        /// <summary>
        /// Adds this player to the collection of players that are active in kicking. Used to 
        /// check if a kick hit should end when the animation leaves the active kick frame.
        /// </summary>
        public void KickAddPlayerHit(Player player)
        {
            // The check keeps each player in the list at most once.
            if (!m_kickPlayersList.Contains(player))
            {
                m_kickPlayersList.Add(player);
            }
        }

        #endregion
    }
}
