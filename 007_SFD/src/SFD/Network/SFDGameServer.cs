/*
 * Parses a typed command, strips a leading slash, upper-cases its first word as the command name
 * and keeps the rest as parameters, then tests it against a chain of command blocks that run in
 * lobby, loading and game states. Moderator rights come from fromServer or the sender's
 * IsModerator flag; most blocks act only for moderators, and a non-moderator whose command matches
 * such a block simply falls through to later checks. Settings commands change GameInfo, sync it to
 * clients and broadcast a green chat line, while player commands resolve a GameUser from the input
 * and act on its connection or its Player. Commands nothing here handles wait for the game world
 * while loading and, in game state, go to GameWorld.HandleCommand for moderators. The out
 * globalMessageCommand starts as the command text, and blocks clear it once they have sent their
 * own message.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SFD
{
	public partial class Server : ClientServerBase
	{
		/// <summary>
		/// The return value is not a plain success flag: BAN, MUTE and IGNORE return false even
		/// after acting, and the settings commands return true even when GameInfo reports no
		/// update, so callers should read it per command.
		/// </summary>
		public bool HandleCommand(string command, GameUser senderGameUser, bool fromServer, out string globalMessageCommand)
		{
			if (command.StartsWith("/"))
			{
				// Only one leading slash is removed, so "//kick" keeps a slash in its command name
				// and matches no block.
				command = command.Remove(0, 1);
			}
			// Keeps the slash-free text with its original case and parameters, because the command
			// variable below is cut to its first word and upper-cased; GameWorld.HandleCommand at
			// the end receives this untouched form.
			string originalCommand = command;

			//Default global command, for messages shown to many players.
			//Use this if you need to return a command for clients to display.
			globalMessageCommand = command;

			// Stays null when the command comes from the server or the sender has no connection
			// tag; later blocks check it before replying to the sender over the network.
			NetConnection senderConnection = null;
			GameConnectionTag senderGameConnectionTag = senderGameUser != null ? senderGameUser.GetGameConnectionTag() : null;
			if (senderGameConnectionTag != null)
			{
				senderConnection = senderGameConnectionTag.NetConnection;
			}

			bool isModerator = (fromServer == true || (senderGameUser != null && senderGameUser.IsModerator == true));

			/*
			 * 
			 * Server commands that get executed in both loading and ingame
			 * 
			 */

			string catchAllParameters = "";
			// Splits at the first space only, so "kick Bob Smith" gives index 4, parameters "Bob
			// Smith" and command "kick".
			int catchAllIndexOfSpace = command.IndexOf(' ');
			// Runs before the -1 check: with no space, IndexOf is -1 and this takes the whole
			// string, which the else branch then replaces with an empty string.
			catchAllParameters = command.Substring(catchAllIndexOfSpace + 1, command.Length - catchAllIndexOfSpace - 1);
			if (catchAllIndexOfSpace != -1)
			{
				command = command.Substring(0, catchAllIndexOfSpace);
			}
			else
			{
				catchAllParameters = "";
			}

			// Upper-casing makes every alias below case-insensitive; parameter text keeps its
			// case.
			command = command.ToUpper();
			// Splitting an empty string yields one empty entry, so parameters.Length is at least 1
			// and parameters[0] may be "". Double spaces also produce empty entries.
			string[] parameters = catchAllParameters.Split(' ');

			ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Server: Running command: '" + command + "' with parameters '" + catchAllParameters + "'");

			/*
			 * 
			 * MAX PING
			 * 
			 */

			if (command == "MAXPING" || command == "MAX_PING")
			{
				// With no argument, parameters[0] is empty, TryParse fails and the block returns
				// false without touching any setting.
				if (isModerator == true)
				{
					string maxPingParameterStr = "";
					int maxPingLimit = 0;
					if (parameters.Length >= 1)
					{
						maxPingParameterStr = parameters[0];
						if (int.TryParse(maxPingParameterStr, out maxPingLimit) == false)
						{
							return false;
						}
					}
					
					// Only a positive value turns the limit on; 0 or a negative value disables it.
					bool isActive = maxPingLimit > 0;
					// Values of 1 or below take the stored limit instead, so disabling keeps the
					// previous value for a later enable, and "/maxping 1" re-enables with that
					// stored value.
					if (maxPingLimit <= 1)
					{
						maxPingLimit = Constants.HOST_GAME_KICK_MAX_PING_VALUE;
					}

					if (isActive == true)
					{
						// Active limits are clamped to 50..500: "/maxping 20" becomes 50 and
						// "/maxping 700" becomes 500.
						if (maxPingLimit < 50)
						{
							maxPingLimit = 50;
						}
						if (maxPingLimit > 500)
						{
							maxPingLimit = 500;
						}
					}

					// The constants are written before the GameInfo update, whatever that update
					// returns.
					Constants.HOST_GAME_KICK_MAX_PING_ENABLED = isActive;
					Constants.HOST_GAME_KICK_MAX_PING_VALUE = maxPingLimit;

					// Syncing and announcing happen only when UpdateMaxPingLimit returns true.
					if (GameInfo.UpdateMaxPingLimit(isActive, maxPingLimit) == true)
					{
						ClientServerBase.SyncGameMaxPingInfo(null);
						//Informative message
						if (GameInfo.MaxPingInfo.Active)
						{
							globalMessageCommand = String.Format("Max ping set to {0}.", Constants.HOST_GAME_KICK_MAX_PING_VALUE);
						}
						else
						{
							globalMessageCommand = "Max ping disabled.";
						}
						
						if(globalMessageCommand != "")
						{
							// The message is broadcast here and then cleared, so the caller does
							// not show it a second time.
							this.SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(globalMessageCommand, Color.Green));
							globalMessageCommand = "";
						}
					}
					return true;
				}
			}

			/*
			 * 
			 * AUTO KICK IDLE
			 * 
			 */

			if (command == "AUTO_KICK_AFK" || command == "AUTOKICKAFK" || command == "KICK_AFK" || command == "KICKAFK" || 
				command == "AUTO_KICK_IDLE" || command == "AUTOKICKIDLE" || command == "KICK_IDLE" || command == "KICKIDLE")
			{
				// Follows the same parse, substitute and clamp steps as MAXPING, but in seconds
				// and within 10..600; for example "/kickidle 5" becomes 10 and "/kickidle 0"
				// disables.
				if (isModerator == true)
				{
					string kickAFKParameterStr = "";
					int kickAFKSeconds = 0;
					if (parameters.Length >= 1)
					{
						kickAFKParameterStr = parameters[0];
						if (int.TryParse(kickAFKParameterStr, out kickAFKSeconds) == false)
						{
							return false;
						}
					}

					bool isActive = (kickAFKSeconds > 0);
					if (kickAFKSeconds <= 1)
					{
						kickAFKSeconds = Constants.HOST_GAME_KICK_AFK_TIME_VALUE;
					}

					if (isActive == true)
					{
						if (kickAFKSeconds < 10)
						{
							kickAFKSeconds = 10;
						}
						if (kickAFKSeconds > 600)
						{
							kickAFKSeconds = 600;
						}
					}

					Constants.HOST_GAME_KICK_AFK_ENABLED = isActive;
					Constants.HOST_GAME_KICK_AFK_TIME_VALUE = kickAFKSeconds;

					if (GameInfo.UpdateAFKTimeLimit(isActive, kickAFKSeconds) == true)
					{
						ClientServerBase.SyncGameKickAFKInfo(null);
						//Informative message
						if (GameInfo.KickAFKInfo.Active)
						{
							// The announced value is read back from GameInfo's time span, not from
							// the local variable.
							globalMessageCommand = String.Format("Max idle time set to {0} seconds", GameInfo.KickAFKInfo.GetTimeSpan().TotalSeconds.ToString());
						}
						else
						{
							globalMessageCommand = "Auto kick idle players disabled";
						}

						if(globalMessageCommand != "")
						{
							this.SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(globalMessageCommand, Color.Green));
							globalMessageCommand = "";
						}
					}

					return true;
				}
			}

			/*
			 * 
			 * MESSAGE
			 * 
			 */

			if (command == "MSG" || command == "MESSAGE")
			{
				if (isModerator == true)
				{
					// The whole text after the command name is the message, so it may contain
					// spaces.
					if (catchAllParameters.Length <= 0) return false;
					globalMessageCommand = "";

					// A server-owned game sends the text to every client in red with the sender
					// attached; otherwise it is shown only in the local chat.
					if (GameOwner == GameOwnerEnum.Server)
					{
						SendClientChatMessageToAll(senderGameUser, catchAllParameters, Constants.COLORS.RED);
					}
					else
					{
						ChatMessage.Show(catchAllParameters, Constants.COLORS.RED, "");
					}
					return true;
				}
			}

			/*
			 * 
			 * BAN
			 * 
			 */

			if (command == "BAN" || (isModerator == true && command == "BAN_USER"))
			{
				if (isModerator == true)
				{
					if (catchAllParameters.Length <= 0) return false;
					globalMessageCommand = "";

					// BAN_USER takes a numeric user identifier, while BAN resolves free text
					// through GetGameUserByStringInput relative to the sender.
					bool commandUID = command == "BAN_USER";

					string userInput = catchAllParameters;

					GameUser gameUser = null;
					if (commandUID == true)
					{
						int userIndex = -1;
						if (int.TryParse(userInput, out userIndex) == true)
						{
							gameUser = GameInfo.GetGameUserByUserIdentifier(userIndex);
						}
					}
					else
					{
						gameUser = GameInfo.GetGameUserByStringInput(userInput, senderGameUser);
					}
					GameConnectionTag gameConnectionTag = gameUser != null ? gameUser.GetGameConnectionTag() : null;
					// Users without a connection tag cannot be banned here, and nothing is
					// reported back in that case.
					if (gameConnectionTag != null)
					{
						if (gameUser.IsHost)
						{
							SendClientChatMessage(senderGameUser, "You can't ban yourself.", Color.Red, senderGameUser);
						}
						else if (gameUser.IsModerator)
						{
							SendClientChatMessage(senderGameUser, "You can't ban a moderator.", Color.Red, senderGameUser);
						}
						else
						{
							// Banning disconnects with a reason key, records the remote IP address
							// together with the profile name in BanList and announces it in the
							// local chat.
							gameConnectionTag.NetConnection.Disconnect("connection.failed.banned");

							string ipAddress = gameConnectionTag.NetConnection.RemoteEndPoint.Address.ToString();
							string name = gameUser.GetProfileName();
							BanList.BanIP(ipAddress, name);
							ChatMessage.Show("Player '" + name + "' banned.", Color.Red, "");
						}
					}
					
					// Returns false even after a ban; globalMessageCommand was already cleared
					// above.
					return false;
				}

				// A non-moderator's BAN outside loading bans nothing on the server: it rewrites
				// the command and sends it back to the sender's own client as a client command.
				if (isModerator == false && this.CurrentState != ServerClientState.Loading)
				{
					if (catchAllParameters.Length <= 0) return false;
					globalMessageCommand = "";
					string userInput = catchAllParameters;

					GameUser gameUser = GameInfo.GetGameUserByStringInput(userInput, senderGameUser);
					GameConnectionTag gameConnectionTag = gameUser != null ? gameUser.GetGameConnectionTag() : null;
					if (gameConnectionTag != null)
					{
						// Comparing remote unique identifiers stops the sender from targeting
						// their own connection.
						if (gameConnectionTag.RemoteUniqueIdentifier == senderConnection.RemoteUniqueIdentifier)
						{
							SendClientChatMessage(senderGameUser, "You can't ban yourself.", Color.Red, senderGameUser);
						}
						else
						{
							string banCommand = String.Format("/ban {0} {1}", gameConnectionTag.NetConnection.RemoteEndPoint.Address.ToString(), gameUser.GetProfileName());
							// A host target gets a "/banhost" command that carries only the
							// profile name, because no address is sent for the host.
							if (gameUser.IsHost) banCommand = String.Format("/banhost {0}", gameUser.GetProfileName());
							NetOutgoingMessage playerListMessage = NetMessage.ClientCommand.Write(banCommand, m_server.CreateMessage());
							m_server.SendMessage(playerListMessage, senderConnection, NetMessage.ClientCommand.Delivery.Method, NetMessage.ClientCommand.Delivery.Channel);
						}
					}
					return false;
				}
			}

			/*
			 * 
			 * KICK
			 * 
			 */

			if (command == "KICK" || (isModerator == true && command == "KICK_USER") || (fromServer == true && command == "KICK_HIGH_PING") || (fromServer == true && command == "KICK_AFK_TIME"))
			{
				if (isModerator == true)
				{
					if (catchAllParameters.Length <= 0) return false;

					bool commandUID = false;
					Player.DeleteAndKickReason kickReason = Player.DeleteAndKickReason.ByUser;
					// These tests repeat the moderator check; because fromServer makes isModerator
					// true, both automatic commands reach them and get their own kick reason.
					if (isModerator == true && command == "KICK_HIGH_PING")
					{
						kickReason = Player.DeleteAndKickReason.AutoHighPing;
						commandUID = true;
					}
					if (isModerator == true && command == "KICK_AFK_TIME")
					{
						kickReason = Player.DeleteAndKickReason.AutoAFKTime;
						commandUID = true;
					}
					if (isModerator == true && command == "KICK_USER")
					{
						commandUID = true;
					}

					string userInput = catchAllParameters;

					GameUser gameUser = null;
					// Identifier-based kinds parse the input as a numeric user identifier, and a
					// parse failure leaves gameUser null so the block returns false.
					if (commandUID == true)
					{
						int userIndex = -1;
						if (int.TryParse(userInput, out userIndex) == true)
						{
							gameUser = GameInfo.GetGameUserByUserIdentifier(userIndex);
						}
					}
					else
					{
						gameUser = GameInfo.GetGameUserByStringInput(userInput, senderGameUser);
					}
					GameConnectionTag gameConnectionTag = gameUser != null ? gameUser.GetGameConnectionTag() : null;
					// Unlike BAN, this checks the user rather than the connection tag, so a user
					// with a Player in the world can be kicked through that Player.
					if (gameUser != null)
					{
						Player player = null;
						if (GameWorld != null)
						{
							player = GameWorld.GetPlayerByUserIdentifier(gameUser.UserIdentifier);
						}

						if (gameUser.IsHost)
						{
							SendClientChatMessage(senderGameUser, "You can't kick yourself.", Color.Red, senderGameUser);
						}
						else if (gameUser.IsModerator)
						{
							SendClientChatMessage(senderGameUser, "You can't kick a moderator.", Color.Red, senderGameUser);
						}
						else
						{
							// When the user has a Player, the kick goes through
							// Player.DeleteAndKick and globalMessageCommand carries the
							// announcement back to the caller.
							if (player != null)
							{
								switch (kickReason)
								{
									case Player.DeleteAndKickReason.AutoHighPing:
										globalMessageCommand = String.Format("'{0}' was kicked for having too high ping.", player.Name);
										break;
									case Player.DeleteAndKickReason.AutoAFKTime:
										globalMessageCommand = String.Format("'{0}' was kicked for standing still too long.", player.Name);
										break;
									default:
										// A manual kick leaves "KICK name" as the global command
										// for clients rather than a finished sentence.
										globalMessageCommand = String.Format("KICK {0}", player.Name);
										break;
								}
								player.DeleteAndKick(kickReason);
								return true;
							}

							// With no Player, for example when GameWorld is null, the connection
							// is disconnected directly with a reason key, provided the sender is
							// not kicking themself.
							if (gameConnectionTag != null && gameConnectionTag.NetConnection != null && senderGameUser != gameUser)
							{
								string disconnectReason = "";
								string profileName = gameUser.GetProfileName();
								switch (kickReason)
								{
									case Player.DeleteAndKickReason.AutoHighPing:
										globalMessageCommand = String.Format("'{0}' was kicked for having too high ping.", profileName);
										disconnectReason = "connection.failed.highping";
										break;
									case Player.DeleteAndKickReason.AutoAFKTime:
										globalMessageCommand = String.Format("'{0}' was kicked for standing still too long.", profileName);
										disconnectReason = "connection.failed.afktime";
										break;
									default:
										globalMessageCommand = String.Format("KICK {0}", profileName);
										disconnectReason = "connection.failed.kicked";
										break;
								}
								// KickList records the connection with the connection's first
								// profile name before the disconnect.
								KickList.Add(gameConnectionTag.NetConnection, gameConnectionTag.GetFirstGameUserProfileName());
								gameConnectionTag.NetConnection.Disconnect(disconnectReason);
								return true;
							}
						}
					}
					return false;
				}
			}

			/*
			 * 
			 * MUTE, IGNORE
			 * 
			 */

			if (command == "MUTE" || command == "UNMUTE" || command == "IGNORE" || command == "UNIGNORE")
			{
				if (catchAllParameters.Length <= 0) return false;
				globalMessageCommand = "";
				string userInput = catchAllParameters;

				GameUser gameUser = GameInfo.GetGameUserByStringInput(userInput, senderGameUser);
				GameConnectionTag gameConnectionTag = gameUser != null ? gameUser.GetGameConnectionTag() : null;
				if (gameConnectionTag != null && gameConnectionTag.NetConnection != null)
				{
					// Without a sender connection, for example a server-issued command, nothing is
					// sent.
					if (senderConnection != null)
					{
						if (gameConnectionTag.RemoteUniqueIdentifier == senderConnection.RemoteUniqueIdentifier)
						{
							// The message repeats the command in lower case, for example "You
							// can't mute yourself."
							SendClientChatMessage(senderGameUser, "You can't " + command.ToLowerInvariant() + " yourself.", Color.Red, senderGameUser);
						}
						else
						{
							string reformedCommand = String.Format("/{0} {1}", command, gameUser.GetProfileName());
							NetOutgoingMessage commandMessage = NetMessage.ClientCommand.Write(reformedCommand, m_server.CreateMessage());
							m_server.SendMessage(commandMessage, senderConnection, NetMessage.ClientCommand.Delivery.Method, NetMessage.ClientCommand.Delivery.Channel);
						}
					}
				}
				return false;
			}

			/*
			 * 
			 * TEAM
			 * 
			 */

			if (command == "T" || command == "TEAM")
			{
				if (catchAllParameters.Length <= 0) return false;
				globalMessageCommand = "";

				// Senders on the Independent team cannot use team chat, and the block returns
				// false for them.
				if (senderGameUser.GameSlotTeam != Team.Independent)
				{
					ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Server: Sending team message for team '" + senderGameUser.GameSlotTeam.ToString() + "'");
					
					string profileName = senderGameUser.GetProfileName();
					// The message is wrapped as team meta text with the sender's team icon and
					// colour, then passed with the sender to SendClientTeamMessage.
					string teamText = GameChat.ConstructMetaTextTeamChatMessage(catchAllParameters, profileName, senderGameUser.TeamIcon);
					NetMessage.ChatMessage.Data dataToSend = new NetMessage.ChatMessage.Data(teamText, Constants.COLORS.GetTeamColor(senderGameUser.TeamIcon, Constants.COLORS.TeamColorType.Default), profileName, true, senderGameUser.UserIdentifier);
					SendClientTeamMessage(senderGameUser, dataToSend);
					return true;
				}
				return false;
			}

			/*
			 * 
			 * WHISPER, MESSAGE, CHAT
			 * 
			 */

			if (command == "W" || command == "WHISPER")
			{
				// A whisper needs a target token and at least one more token; "/w Bob" alone
				// returns false.
				if (parameters.Length <= 1) return false;
				globalMessageCommand = "";
				GameUser receiverGameUser = GameInfo.GetGameUserByStringInput(parameters[0], senderGameUser);
				if (receiverGameUser == null)
				{
					// "ME" or "MY" lets a sender whisper to themself when no user matched that
					// text.
					if (parameters[0].ToUpper() == "ME" || parameters[0].ToUpper() == "MY")
					{
						receiverGameUser = senderGameUser;
					}
					else
					{
						return false;
					}
				}
				GameSlot receiverGameSlot = receiverGameUser != null ? receiverGameUser.GameSlot : null;
				GameConnectionTag receiverGameConnectionTag = receiverGameUser != null ? receiverGameUser.GetGameConnectionTag() : null;
				// Both the receiver's slot and connection and the sender's slot must exist, or the
				// whisper is dropped with false.
				if (receiverGameSlot == null || receiverGameConnectionTag == null || receiverGameConnectionTag.NetConnection == null || senderGameUser.GameSlot == null) return false;

				// Text after the target token and one space: "/w Bob hi there" gives parameters[0]
				// "Bob" and whisper text "hi there".
				string whisperToText = catchAllParameters.Substring(parameters[0].Length + 1);
				string formattedWhisperToText = GameChat.ConstructMetaTextWhisperToChatMessage(whisperToText, receiverGameUser.GetProfileName(), receiverGameUser.TeamIcon);
				// dataToReceiver is the "to receiver" version showing the receiver's name; it goes
				// to the sender as confirmation.
				NetMessage.ChatMessage.Data dataToReceiver = new NetMessage.ChatMessage.Data(formattedWhisperToText, Constants.COLORS.WHISPER_CHAT_MESSAGE, receiverGameUser.GetProfileName(), true, receiverGameUser.UserIdentifier);
				string formattedWhisperFromText = GameChat.ConstructMetaTextWhisperFromChatMessage(whisperToText, senderGameUser.GetProfileName(), senderGameUser.TeamIcon);
				NetMessage.ChatMessage.Data dataToSender = new NetMessage.ChatMessage.Data(formattedWhisperFromText, Constants.COLORS.WHISPER_CHAT_MESSAGE, senderGameUser.GetProfileName(), true, senderGameUser.UserIdentifier);

				if (senderConnection != null)
				{
					NetOutgoingMessage whisperOutgoingMessageForSender = NetMessage.ChatMessage.Write(ref dataToReceiver, m_server.CreateMessage());
					m_server.SendMessage(whisperOutgoingMessageForSender, senderConnection, NetDeliveryMethod.ReliableOrdered, 1);
				}

				// The receiver gets the "from sender" version, on the same reliable ordered
				// channel 1 as the sender's copy.
				NetOutgoingMessage whisperOutgoingMessageForReceiver = NetMessage.ChatMessage.Write(ref dataToSender, m_server.CreateMessage());
				m_server.SendMessage(whisperOutgoingMessageForReceiver, receiverGameConnectionTag.NetConnection, NetDeliveryMethod.ReliableOrdered, 1);

				ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Server: Whisper message '" + catchAllParameters + "'");
				return true;
			}

			/*
			 * 
			 * LISTMAPS
			 * 
			 */

			if (command == "MAPS" || command == "LISTMAPS" || command == "SHOWMAPS")
			{
				if (isModerator == true)
				{
					globalMessageCommand = "";
					Color consoleColor = Color.Yellow;
					ChatMessage.Show("Listing your maps", consoleColor, "");

					// The shown number is the position in the full MapList, templates included, so
					// numbers can skip and match the index that /MAP accepts.
					for (int i = 0; i < MapHandler.MapList.Count; i++)
					{
						if (MapHandler.MapList[i].IsTemplate == false)
						{
							ChatMessage.Show(String.Format("{0}: {1}", i, MapHandler.MapList[i].Name), consoleColor, "");
						}
					}
					return true;
				}
			}

			/*
			 * 
			 * NEXTMAP
			 * 
			 */

			if (command == "NEXTMAP")
			{
				if (isModerator == true)
				{
					if (GameInfo.MapRotation.Active == true)
					{
						globalMessageCommand = "";
						// Setting the remaining fights to 1 makes the rotation change map after
						// the current round.
						GameInfo.MapRotation.IntervalFightsLeft = 1;
						SyncGameMapInfo(null);
						SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data("Changing map next round", Color.ForestGreen));
						return true;
					}
					if (senderConnection != null)
					{
						// This error is sent only to the sender's connection, not broadcast.
						SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data("/NEXTMAP can only be applied while /MAPROTATION is active", Color.Yellow), null, senderConnection);
					}
					return false;
				}
			}

			/*
			 * 
			 * MAPROTATION
			 * 
			 */

			if (command == "MAPROTATION" || command == "MR")
			{
				if (isModerator == true)
				{
					if (string.IsNullOrEmpty(catchAllParameters)) return false;
					try
					{
						bool wasIntervalActive = false;
						bool wasCategoryActive = false;

						int parsedInterval = 0;
						string parsedCategory = "";

						int enableInterval = GameInfo.MapRotation.Interval;
						MapRotationInfo.MapOrderCategoryType enableCategory = GameInfo.MapRotation.MapOrderCategory;
						// Each numeric token sets the interval and each other token the category,
						// and the last of each kind wins: "/mr 3 custom" gives interval 3 and
						// category Custom.
						for (int i = 0; i < parameters.Length; i++)
						{
							if (int.TryParse(parameters[i], out parsedInterval))
							{
								wasIntervalActive = true;
								enableInterval = parsedInterval;
							}
							else
							{
								parsedCategory = parameters[i];
							}
						}

						// Unknown category words leave the current category, and with no number as
						// well the command returns false.
						switch (parsedCategory.ToUpperInvariant())
						{
							case "A":
							case "ALL":
								enableCategory = MapRotationInfo.MapOrderCategoryType.All;
								wasCategoryActive = true;
								break;
							case "O":
							case "OFFICIAL":
							case "OFFICIALS":
								enableCategory = MapRotationInfo.MapOrderCategoryType.Official;
								wasCategoryActive = true;
								break;
							case "C":
							case "CUSTOM":
							case "CUSTOMS":
								enableCategory = MapRotationInfo.MapOrderCategoryType.Custom;
								wasCategoryActive = true;
								break;
						}

						if (wasIntervalActive == true || wasCategoryActive == true)
						{
							// Rotation is active exactly when the interval is positive, so "/mr 0"
							// disables it.
							if (GameInfo.UpdateMapRotation((enableInterval > 0), enableInterval, enableCategory, false))
							{
								SyncGameMapInfo(null);

								//Informative message
								if (GameInfo.MapRotation.Active)
								{
									// The announcement goes through GameSFD.Handle.Server rather
									// than this instance.
									GameSFD.Handle.Server.SendMessage(MessageType.ChatMessage,
										new NetMessage.ChatMessage.Data(String.Format("Map rotation each {0} fights queued for {1} maps", GameInfo.MapRotation.Interval, GameInfo.MapRotation.MapOrderCategory.ToString().ToLowerInvariant()), Color.ForestGreen));
								}
								else //Disabled
								{
									GameSFD.Handle.Server.SendMessage(MessageType.ChatMessage,
										new NetMessage.ChatMessage.Data("Map rotation disabled", Color.ForestGreen));
								}
							}
							globalMessageCommand = "";
							return true;
						}
						return false;
					}
					catch
					{
						return false;
					}
				}
			}

			/*
			 * 
			 * CHANGEMAP
			 * 
			 */

			if (command == "MAP" || command == "CHANGEMAP")
			{
				if (isModerator == true)
				{
					if (string.IsNullOrEmpty(catchAllParameters)) return false;
					// The lookup is first done by name, with the second argument true for inputs
					// shorter than three characters.
					MapInfo mapInfo = MapHandler.GetMapInfo(catchAllParameters, catchAllParameters.Length < 3, false);
					if (mapInfo == null)
					{
						// If no map matches the name, the text is tried as an index into MapList,
						// as listed by /MAPS; parse failures and out-of-range indexes are caught
						// and leave null.
						try
						{
							int index = int.Parse(catchAllParameters);
							mapInfo = MapHandler.MapList[index];
						}
						catch
						{
							mapInfo = null;
						}
					}
					if (mapInfo != null)
					{
						// Template maps are refused with a red local message.
						if (mapInfo.IsTemplate == false)
						{
							QueueMapInfo(mapInfo, true);
							globalMessageCommand = "";
							return true;
						}
						ChatMessage.Show(String.Format("{0} is a Template map.", mapInfo.Name), Color.Red, "");
						return false;
					}
					return false;
				}
			}

			/*
			 * 
			 * SUDDENDEATH
			 * 
			 */

			if (command == "SUDDENDEATH" || command == "SD")
			{
				if (isModerator == true)
				{
					bool isSuddenDeath = false;
					if (parameters.Length >= 1)
					{
						// Only "1" or "true" in any case turns sudden death on; every other value,
						// including no argument, turns it off.
						isSuddenDeath = parameters[0] == "1" || parameters[0].ToUpper() == "TRUE";
					}

					if (GameInfo.UpdateSuddenDeath(isSuddenDeath) == true)
					{
						ClientServerBase.SyncGameTimeLimitInfo(null);
						//Informative message
						if (GameInfo.TimeLimit.SuddenDeathEnabled)
						{
							globalMessageCommand = "Sudden death activated";
						}
						else
						{
							globalMessageCommand = "Sudden death disabled";
						}

						if(globalMessageCommand != "")
						{
							SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(globalMessageCommand, Color.Green));
							globalMessageCommand = "";
						}
					}
					return true;
				}
			}

			/*
			 * 
			 * TIMELIMIT
			 * 
			 */

			if (command == "TIMELIMIT" || command == "TL")
			{
				if (isModerator == true)
				{
					string timeLimitParameterStr = "";
					int timeLimitSeconds = 0;
					if (parameters.Length >= 1)
					{
						timeLimitParameterStr = parameters[0];
						if (int.TryParse(timeLimitParameterStr, out timeLimitSeconds) == false)
						{
							return false;
						}
					}

					// Active limits are clamped to 15..600 seconds and 0 or less disables; unlike
					// MAXPING there is no substitution of the stored value, and no argument makes
					// TryParse fail and return false.
					bool isActive = timeLimitSeconds > 0;
					if (isActive == true)
					{
						if (timeLimitSeconds < 15)
						{
							timeLimitSeconds = 15;
						}
						if (timeLimitSeconds > 600)
						{
							timeLimitSeconds = 600;
						}
					}
					

					if (GameInfo.UpdateTimeLimit(isActive, timeLimitSeconds) == true)
					{
						ClientServerBase.SyncGameTimeLimitInfo(null);
						//Informative message
						if (GameInfo.TimeLimit.Active)
						{
							// The announced value is read back from GameInfo's time span.
							globalMessageCommand = String.Format("Time limit set to {0} seconds", GameInfo.TimeLimit.GetTimeSpan().TotalSeconds.ToString());
						}
						else
						{
							globalMessageCommand = "Time limit disabled";
						}

						if(globalMessageCommand != "")
						{
							SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(globalMessageCommand, Color.Green));
							globalMessageCommand = "";
						}
					}
					return true;
				}
			}

			/*
			 * 
			 * SHUFFLETEAMS,
			 * 
			 */

			if (command == "SHUFFLETEAMS" || command == "ST")
			{
				if (isModerator == true)
				{
					bool shuffleTeamsActive = GameInfo.ShuffleTeams.Active;
					int shuffleTeamsInterval = GameInfo.ShuffleTeams.Interval;
					bool shuffleTeamsQueued = GameInfo.ShuffleTeams.ShuffleQueued;

					// A non-numeric argument keeps the current interval.
					int parsedInterval = GameInfo.ShuffleTeams.Interval;
					if (parameters.Length >= 1 && parameters[0] != "")
					{
						if (int.TryParse(parameters[0], out parsedInterval) == false)
						{
							parsedInterval = GameInfo.ShuffleTeams.Interval;
						}
					}
					else
					{
						// With no argument a one-time shuffle is queued; the interval keeps its
						// current value, so an existing schedule stays as it is.
						shuffleTeamsQueued = true;
					}

					bool enableInterval = parsedInterval > 0;
					// An interval of 0 disables scheduled shuffling but keeps the old interval
					// value stored.
					if (parsedInterval == 0)
					{
						parsedInterval = shuffleTeamsInterval;
					}

					if (GameInfo.UpdateShuffleTeams(enableInterval, parsedInterval, shuffleTeamsQueued, false) == true)
					{
						SyncGameTeamRulesInfo(null);

						// Snapshots taken before the update decide the message: a change of active
						// state or interval announces the schedule, otherwise a queued shuffle is
						// announced.
						if (shuffleTeamsActive != GameInfo.ShuffleTeams.Active || shuffleTeamsInterval != GameInfo.ShuffleTeams.Interval)
						{
							if (GameInfo.ShuffleTeams.Active)
							{
								globalMessageCommand = String.Format("Shuffle teams each {0} matches queued", GameInfo.ShuffleTeams.IntervalFightsLeft);
							}
							else
							{
								globalMessageCommand = "Shuffle teams disabled";
							}
						}
						else if (GameInfo.ShuffleTeams.ShuffleQueued == true && CurrentState != ServerClientState.Lobby)
						{
							globalMessageCommand = "Shuffle teams queued";
						}

						if (globalMessageCommand != "")
						{
							SendMessage(MessageType.ChatMessage, new NetMessage.ChatMessage.Data(globalMessageCommand, Color.Green));
							globalMessageCommand = "";
						}
					}

					// In the lobby teams are shuffled at once, whether or not the update returned
					// true.
					if (CurrentState == ServerClientState.Lobby)
					{
						DoShuffleTeams();
					}
					return true;
				}
			}

			/*
			 * 
			 * SETTEAMS
			 * 
			 */

			if (command == "SETTEAMS")
			{
				if (isModerator == true)
				{
					if (parameters.Length <= 0) return false;
					// The argument must be exactly eight digits, one per game slot, such as
					// "11220000": 0 is independent and 1..4 are teams.
					if (parameters[0].Length != 8) return false;

					int[] teams = new int[8];

					try
					{
						for (int i = 0; i < teams.Length; i++)
						{
							// A non-digit character throws in int.Parse and is caught, returning
							// false.
							int team = int.Parse(parameters[0][i].ToString());
							if (team < 0 || team > 4)
							{
								team = 0;
								return false;
							}
							teams[i] = team;
						}
					}
					catch
					{
						return false;
					}

					// The eight digits map onto slots only when there are exactly eight game
					// slots.
					if (8 != GameInfo.GameSlots.Length)
					{
						return false;
					}

					for (int i = 0; i < teams.Length; i++)
					{
						// Each slot only gets a next team here; the changes are applied
						// immediately only in the lobby or when no one is playing.
						SetGameSlotNextTeam(GameInfo.GameSlots[i], (Team)teams[i]);
					}

					if (CurrentState == ServerClientState.Lobby || GameInfo.PlayingGameUserCount == 0)
					{
						UpdateGameSlotTeamChanges(true);
					}
					return true;
				}
			}

			/*
			 * 
			 * PLAYERS
			 * 
			 */
			if (command == "PLAYERS" || command == "LISTPLAYERS" || command == "SHOWPLAYERS")
			{
				// Player listing has no moderator check and replies only to a connected sender in
				// a server-owned game.
				Color consoleColor = Color.Yellow;
				globalMessageCommand = "";

				if (GameOwner == GameOwnerEnum.Server)
				{
					if (senderConnection != null)
					{
						List<Tuple<int, string>> sortedPlayerList = new List<Tuple<int, string>>();

						foreach (var userInfo in m_game.Server.GameInfo.GameUsers)
						{
							if (userInfo.IsUser)
							{
								// Users without a slot get index -1, so they sort ahead of slotted
								// users.
								sortedPlayerList.Add(new Tuple<int, string>(
									userInfo.GameSlot != null ? userInfo.GameSlot.GameSlotIndex : -1,
									userInfo.GetProfileName()));
							}
						}

						sortedPlayerList.Sort((item1, item2) => { return item1.Item1.CompareTo(item2.Item1); });

						foreach (var item in sortedPlayerList)
						{
							SendClientChatMessage(senderGameUser, String.Format("{0}: {1}", item.Item1, item.Item2), consoleColor, senderGameUser);
						}
					}
				}
				// Returns true even when nothing was sent.
				return true;
			}

			/*
			 * 
			 * HELP
			 * 
			 */
			if (command == "HELP")
			{
				// Help is shown in the local chat only, not sent to a remote sender; the in-game
				// cheat commands are listed only in game state.
				if (isModerator == true)
				{
					globalMessageCommand = "";
					Color consoleColor = Color.Yellow;
					ChatMessage.Show("'/MSG [TEXT]' to show a message to everyone.", consoleColor, "", true);
					ChatMessage.Show("'/GAMEOVER' to restart the game.", consoleColor, "");
					ChatMessage.Show("'/KICK [PLAYER]' to kick a player.", consoleColor, "");
					ChatMessage.Show("'/MAXPING [X]' to set a maximum ping where X is maximum ping (range 50-500). 0 to disable.", consoleColor, "");
					ChatMessage.Show("'/KICKIDLE [X]' to set a maximum idle time where X is time in seconds (range 30-600). 0 to disable.", consoleColor, "");
					ChatMessage.Show("'/MAPS' or '/LISTMAPS' to list all maps.", consoleColor, "");
					ChatMessage.Show("'/CHANGEMAP [MAP]' (or /MAP) to change the map next fight.", consoleColor, "");
					ChatMessage.Show("'/MAPROTATION [X]' enableds map rotation every X fights within the current category of maps.", consoleColor, "");
					ChatMessage.Show("'/MAPROTATION [CATEGORY (ALL | OFFICIAL | CUSTOM)]' change the category of maps in rotation (all, official, custom) and randomize the order.", consoleColor, "");
					ChatMessage.Show("'/NEXTMAP' change map in the current map rotation to the next map.", consoleColor, "");
					ChatMessage.Show("'/SHUFFLETEAMS' to shuffle the teams next fight. (or /ST)", consoleColor, "");
					ChatMessage.Show("'/SHUFFLETEAMS [X]' to shuffle the teams each X fights. (or /ST [X])", consoleColor, "");
					ChatMessage.Show("'/SETTEAMS 00000000' to set new teams next fight. 0=independent, 1=team1...", consoleColor, "");
					ChatMessage.Show("'/TIMELIMIT [X]' (or /TL) to set time limit to X seconds (range 30-600). 0=disable.", consoleColor, "");
					ChatMessage.Show("'/SUDDENDEATH 0/1' (or /SD 0/1) to set sudden death on/off.", consoleColor, "");
					if (CurrentState == ServerClientState.Game)
					{
						ChatMessage.Show("'/SETTIME [0,1-2,0]'", consoleColor, "");
						ChatMessage.Show("'/INFINITE_AMMO 0/1' (or /IA)", consoleColor, "");
						ChatMessage.Show("'/INFINITE_LIFE 0/1' (or /IL)", consoleColor, "");
						ChatMessage.Show("'/INFINITE_ENERGY 0/1' (or /IE)", consoleColor, "");
						ChatMessage.Show("'/GIVE [PLAYER] [ITEM]'", consoleColor, "");
						ChatMessage.Show("'/REMOVE [PLAYER] [ITEM/SLOT]'", consoleColor, "");
						ChatMessage.Show("'/ITEMS' or '/LISTITEMS'", consoleColor, "");
						ChatMessage.Show("'/SETSTARTITEMS ID ID ID ...' to set start items", consoleColor, "");
						ChatMessage.Show("'/CLEAR or /RESET to reset cheats'", consoleColor, "");
					}
					else
					{
						ChatMessage.Show("'More commands available in-game", consoleColor, "");
					}
					ChatMessage.Show("Scroll the chat using the scroll-wheel", consoleColor, "");
					return true;
				}
			}

			// In the menu no further commands apply.
			if (CurrentState == ServerClientState.Menu)
			{
				return false;
			}

			// While loading, the calling thread polls every 20 ms for up to 200 tries, about four
			// seconds, for the game world to appear, then gives up with false.
			int timeout = 200;
			while (GameWorld == null && CurrentState == ServerClientState.Loading)
			{
				timeout--;
				if (timeout <= 0)
				{
					return false;
				}
				Thread.Sleep(20);
			}

			// Only in game state do a moderator's unhandled commands reach the world, with the
			// original text and Cheat.User; GameWorld may overwrite globalMessageCommand through
			// its out parameter.
			if (CurrentState == ServerClientState.Game)
			{
				if (isModerator == true)
				{
					if (GameWorld.HandleCommand(originalCommand, senderGameUser, Cheat.User, out globalMessageCommand) == true)
					{
						return true;
					}
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Wraps plain text and a colour into chat data before sending it through the overload
		/// below.
		/// </summary>
		private void SendClientChatMessage(GameUser senderGameUser, string msg, Color c, GameUser recipientGameUser)
		{
			NetMessage.ChatMessage.Data data = new NetMessage.ChatMessage.Data(msg, c);
			SendClientChatMessage(senderGameUser, data, recipientGameUser);
		}

		/// <summary>
		/// The message goes only to the recipient's connection, on reliable ordered channel 1; a
		/// recipient without a connection tag or connection receives nothing and no error is
		/// raised.
		/// </summary>
		private void SendClientChatMessage(GameUser senderGameUser, NetMessage.ChatMessage.Data dataToSend, GameUser recipientGameUser)
		{
			GameConnectionTag recipientGameConnectionTag = recipientGameUser.GetGameConnectionTag();
			NetConnection recipientConnection = recipientGameConnectionTag != null ? recipientGameConnectionTag.NetConnection : null;
			if (recipientConnection != null)
			{
				NetOutgoingMessage outgoingMessage = NetMessage.ChatMessage.Write(ref dataToSend, m_server.CreateMessage());
				m_server.SendMessage(outgoingMessage, recipientConnection, NetDeliveryMethod.ReliableOrdered, 1);
			}
		}
	}
}
