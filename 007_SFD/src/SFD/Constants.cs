using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using SFD.Tiles;
using System.Security;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace SFD
{
	/// <summary>
	/// Contains a list constants
	/// </summary>
	static class Constants
	{
		/// <summary>
		/// A FILTER_MAX_PING of 0 means ping is ignored.
		/// </summary>
		public const int FILTER_PING_INACTIVE = 0;
		public const float OVERALL_GAMESPEED = 0.85f;
		public const int CONNECTING_USERS = 1;
		public const int MAX_USERS_PER_CONNECTION = 2;
		public const int MAP_VICTORY_DELAY_TIME = 3000;
		public const int MAP_AUTO_RESTART_TIME = 10000;
		public const int MAP_VOTE_RESTART_TIME = 500;
		public const int MAXIMUM_SPECTATORS = 4;
		/// <summary>
		/// 12 is MAXIMUM_GAME_SLOTS (8) plus MAXIMUM_SPECTATORS (4).
		/// </summary>
		public const int MAXIMUM_USERS = 12;
		public const int MAXIMUM_GAME_SLOTS = 8;

		/// <summary> Indicates if the client is up to date </summary>
		public static bool UpToDate = false;

		/// <summary>
		/// Null until assigned. SetThreadCultureInfo then leaves each thread's culture as it is.
		/// </summary>
		public static CultureInfo AppCultureInfo;
		public static CultureInfo AppUICultureInfo;

		/// <summary>
		/// Load overwrites most of these from the config, so the initializers are defaults only.
		/// </summary>
		public struct EDITOR
		{
			public static Color WORKSPACE_COLOR = Color.Black;
			public static Color GRID_COLOR = new Color(30, 30, 30);
			public static Color WORLD_CENTER_H_COLOR = Color.Red;
			public static Color WORLD_CENTER_V_COLOR = Color.Blue;
			public static Color WORLD_CAMERA_COLOR = Color.Green;
			public static Color WORLD_BORDERS_COLOR = Color.White;
			public static Color WORLD_BOUNDS_COLOR = Color.Yellow;
			
			public static bool AUTO_SHOW_HELP_WHEN_VISIBLE = true;

			public struct STARTUP
			{
				public static bool OPEN_LAST_SAVED_FILE = false;
				/// <summary>
				/// Replaced by the EDITOR_LAST_SAVED_FILE config value in Load.
				/// </summary>
				public static string LAST_SAVED_FILE = "";
			}
		}

		public struct Paths
		{
			public const string DATA = "Data\\";
			public const string DATA_CURSORS = "Data\\Cursors\\";
			public const string DATA_EFFECTS_TEXTURES = "Data\\Effects\\Textures";
			public const string DATA_MISC = "Data\\Misc\\";
			public const string DATA_MISC_DS = "Data\\Misc\\DS\\";
			public const string DATA_MISC_HELPIMAGES = "Data\\Misc\\HelpImages\\";
			public const string DATA_MISC_LANGUAGE = "Data\\Misc\\Language\\";
			public const string DATA_IMAGES = "Data\\Images\\";
			public const string DATA_IMAGES_EDITOR = "Data\\Images\\Editor\\";
			public const string DATA_IMAGES_EFFECTS = "Data\\Images\\Effects\\";
			public const string DATA_IMAGES_MISC = "Data\\Images\\Misc\\";
			public const string DATA_IMAGES_OBJECTS = "Data\\Images\\Objects\\";
			public const string DATA_IMAGES_TILES = "Data\\Images\\Tiles\\";
			public const string DATA_IMAGES_WEAPONS = "Data\\Images\\Weapons\\";
			public const string DATA_ITEMS = "Data\\Items\\";
			public const string DATA_TILES = "Data\\Tiles\\";
			public const string DATA_TILES_MATERIALS = "Data\\Tiles\\Materials\\";
			public const string DATA_TILES_COLLISIONGROUPS = "Data\\Tiles\\CollisionGroups\\";
			public const string DATA_SOUNDS = "Data\\Sounds\\";
			public const string DATA_SOUNDS_AMBIENT = "Data\\Sounds\\Ambient\\";
			public const string DATA_SOUNDS_MUSIC = "Data\\Sounds\\Music\\";
			public const string DATA_ANIMATIONS = "Data\\Animations\\";
			public const string DATA_COLORS = "Data\\Colors\\";
			public const string DATA_COLORS_COLORS = "Data\\Colors\\Colors\\";
			public const string DATA_COLORS_PALETTES = "Data\\Colors\\Palettes\\";
			public const string DATA_WEAPONS = "Data\\Weapons\\";
			public const string DATA_FONTS = "Data\\Fonts\\";

			/// <summary>
			/// Null until SetupPaths assigns Constants.ExecutablePath.
			/// </summary>
			public static string ExecutablePath { get { return Constants.ExecutablePath; } }

			public static string SFDUserDataPath;
			public static string ProfilePath;

			public static string ContentOfficialMapsPath;
			public static string ContentDownloadedMapsPath;
			public static string DownloadedMapsPath;
			public static string ContentCustomMapsPath;
			public static string CustomMapsPath;

			public static string ScreenshotPath;
			public static string ScreenshotTimestampFormat;

			public static string ContentPath;
			public static string ReportPath;

			public static string ContentCustomPath;
			public static string ContentCustomLanguagePath;

			public static string ScriptPath;
			

			/// <summary>
			/// Order matters. ExecutablePath is set first because ContentPath is built from it. The
			/// user folders are created before the migrations move files into them.
			/// </summary>
			public static void SetupPaths()
			{
				Constants.ExecutablePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

				// SpecialFolder.Personal is the user's Documents folder on Windows.
				SFDUserDataPath = Path.GetFullPath(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Superfighters Deluxe"));
				ProfilePath = Path.GetFullPath(Path.Combine(SFDUserDataPath, "Profile"));

				ScreenshotPath = Path.GetFullPath(Path.Combine(SFDUserDataPath, "Screenshots"));
				
				// The forward slash is normalised to a backslash by Path.GetFullPath.
				DownloadedMapsPath = Path.GetFullPath(Path.Combine(SFDUserDataPath, "Maps/Downloaded"));
				CustomMapsPath = Path.GetFullPath(Path.Combine(SFDUserDataPath, "Maps/Custom"));

				ContentCustomPath = Path.GetFullPath(Path.Combine(SFDUserDataPath, "Content"));
				ContentCustomLanguagePath = Path.GetFullPath(Path.Combine(ContentCustomPath, "Data/Misc/Language"));

				// This is only the default. Load replaces it with the SCREENSHOTTIMESTAMPFORMAT
				// config value, unchecked.
				ScreenshotTimestampFormat = "yyyyMMddTHHmmss fff";

				ReportPath = Path.GetFullPath(Path.Combine(SFDUserDataPath, "Reports"));

				ScriptPath = Path.GetFullPath(Path.Combine(SFDUserDataPath, "Scripts"));

				//Game content
				ContentPath = Path.GetFullPath(Path.Combine(ExecutablePath, "Content"));
				// These in-content map folders are only sources for the migration below. Nothing
				// is created in them.
				ContentOfficialMapsPath = Path.GetFullPath(Path.Combine(ContentPath, "Data/Maps/Official"));
				ContentDownloadedMapsPath = Path.GetFullPath(Path.Combine(ContentPath, "Data/Maps/Downloaded"));
				ContentCustomMapsPath = Path.GetFullPath(Path.Combine(ContentPath, "Data/Maps/Custom"));

				//Create directories
				CreateDirectory(SFDUserDataPath);
				CreateDirectory(ProfilePath);

				CreateDirectory(ScreenshotPath);

				CreateDirectory(DownloadedMapsPath);
				CreateDirectory(CustomMapsPath);

				CreateDirectory(ReportPath);
				CreateDirectory(ScriptPath);
				CreateDirectory(ContentCustomPath);
				CreateDirectory(ContentCustomLanguagePath);

				//Move old maps to new location and delete old folders
				TryMoveOrDeleteFiles(ContentCustomMapsPath, CustomMapsPath, "*.sfdm");
				// Each migration sleeps one second whenever its source exists, so an install with
				// legacy files adds several seconds to startup.
				TryMoveOrDeleteFiles(ContentDownloadedMapsPath, DownloadedMapsPath, "*.sfdm");

				//Move the config.ini to either the app data folder or to the documents folder
				TryMoveOrDeleteFile(ExecutablePath, SFDUserDataPath, "config.ini");

				//Move the profile.profile to either the app data folder or to the documents folder
				TryMoveOrDeleteFile(GetPath(ExecutablePath, "Profile"), ProfilePath, "profile.sfdp");

				//Move the report files to either the app data folder or to the documents folder
				TryMoveOrDeleteFiles(GetPath(ExecutablePath, "Reports"), ReportPath, "*.*");
			}

			/// <summary>
			/// A path with an extension is treated as a file, and only its parent is created. A
			/// folder named like "v1.2" therefore creates just its parent. Errors are swallowed.
			/// </summary>
			public static void CreateDirectory(string path)
			{
				try
				{
					if (Path.HasExtension(path))
					{
						path = Path.GetDirectoryName(path);
					}

					if (!Directory.Exists(path))
					{
						Directory.CreateDirectory(path);
					}
				}
				catch { }
			}

			/// <summary>
			/// Path.Combine returns pathB alone when pathB is rooted. GetFullPath then makes the
			/// result absolute.
			/// </summary>
			public static string GetPath(string pathA, string pathB) 
			{
				return Path.GetFullPath(Path.Combine(pathA, pathB));
			}

			/// <summary>
			/// Precondition: path lies under ExecutablePath + "\Content". Example: with
			/// ExecutablePath "X:\Game", "X:\Game\Content\Data\Fonts\A.xnb" becomes "Data\Fonts\A".
			/// </summary>
			public static string GetContentAssetPathFromFullPath(string path)
			{
				string extension = Path.GetExtension(path);
				// An extensionless path has extension "", so nothing is removed.
				string loadPath = path.Remove(path.Length - extension.Length, extension.Length);

				// "Content\\" is 8 characters, but the separator counted is the one before
				// "Content", so one leading separator remains for the loop below.
				loadPath = loadPath.Remove(0, ExecutablePath.Length + "Content\\".Length);
				while (loadPath.StartsWith("\\") || loadPath.StartsWith("/"))
				{
					loadPath = loadPath.Remove(0, 1);
				}

				loadPath = GetLoadPath(loadPath);

				return loadPath;
			}

			public static string BuildContentRelativeAssetPath(string pathA, string pathB) { return GetLoadPath(Path.Combine(pathA, pathB)); }

			public static string GetContentFullPath(string path) { return GetPath(ContentPath, path); }

			/// <summary>
			/// Only top-level files matching searchPattern are moved. The emptiness check then
			/// counts every file in every subfolder, so the source folder is removed only when no
			/// file at all remains. Any exception stops the remaining moves without a report.
			/// </summary>
			public static void TryMoveOrDeleteFiles(string currentPath, string newPath, string searchPattern)
			{
				try
				{
					// The destination is created even when the source folder does not exist.
					if (!Directory.Exists(newPath))
					{
						Directory.CreateDirectory(newPath);
					}

					if (Directory.Exists(currentPath))
					{
						//Retrieve all original files
						string[] files = Directory.GetFiles(currentPath, searchPattern);

						//Move all to their new location
						foreach (string file in files)
						{
							string filePathNew = GetPath(newPath, Path.GetFileName(file));

							//If a file of this name already exists, only delete the old file
							if (File.Exists(filePathNew))
							{
								File.Delete(file);
							}
							//If the file doesn't exist, move it
							else
							{
								File.Move(file, filePathNew);
							}
						}

						//Retrieve remaining files (IO might not have finished so move was ignored)
						Thread.Sleep(1000);
						files = Directory.GetFiles(currentPath, "*.*", SearchOption.AllDirectories);

						//If there are no other files remaining, delete the entire folder
						if (files.Length == 0)
						{
							Directory.Delete(currentPath);
						}
					}
				}
				catch { }
			}

			/// <summary>
			/// Returns true when the file was handled or was never there. It returns false only
			/// when an exception was swallowed.
			/// </summary>
			public static bool TryMoveOrDeleteFile(string currentPath, string newPath, string filename)
			{
				try
				{
					//Determine paths
					string filePathCurrent = Path.Combine(currentPath, filename);
					string filePathNew = Path.Combine(newPath, filename);

					//Check for file
					if (File.Exists(filePathCurrent))
					{
						//Move or delete old file
						if (!File.Exists(filePathNew))
						{
							string directory = Path.GetDirectoryName(filePathNew);
							if (!Directory.Exists(directory))
							{
								Directory.CreateDirectory(directory);
							}
							File.Move(filePathCurrent, filePathNew);
						}
						else
						{
							File.Delete(filePathCurrent);
						}

						//Retrieve remaining files (IO might not have finished so move was ignored)
						Thread.Sleep(1000);
						// For config.ini, currentPath is the executable's own folder. That folder
						// still holds the entry assembly, so it is never deleted here.
						string[] files = Directory.GetFiles(currentPath, "*.*", SearchOption.AllDirectories);

						//If there are no other files remaining, delete the entire folder
						if (files.Length == 0)
						{
							Directory.Delete(currentPath);
						}

						return true;
					}
					else
					{
						return true;
					}
				}
				catch { }
				return false;
			}

		}

		public struct COLORS
		{
			public static Color SELECTION = new Color(68, 40, 188);
			public static Color COMPONENT = new Color(68, 40, 188);
			public static Color SELECTION_HIGHLIGHT = new Color(200, 200, 200);
			public static Color MENU_BLUE = new Color(32, 0, 192);
			public static Color MENU_ORANGE = new Color(255, 128, 0);

			public static Color DEATH_TEXT = new Color(255, 80, 80);
			public static Color SUDDEN_DEATH = new Color(255, 80, 80);

			public static Color TEAM_INDEPENDENT = Color.Gray;
			/// <summary> (64, 64, 128): The color for Team 1. </summary>
			public static Color TEAM_1 = new Color(64, 64, 128);
			/// <summary> (128, 40, 40): The color for Team 2. </summary>
			public static Color TEAM_2 = new Color(128, 40, 40);
			/// <summary> (0, 112, 0): The color for Team 3. </summary>
			public static Color TEAM_3 = new Color(0, 112, 0);
			/// <summary> (112, 112, 0): The color for Team 4. </summary>
			public static Color TEAM_4 = new Color(112, 112, 0);
			/// <summary> (180, 0, 180): The color for the server. </summary>
			public static Color TEAM_SERVER = new Color(180, 0, 180);

			/// <summary> (235, 235, 235): The default color when a user is logged into no team. </summary>
			public static Color TEAM_INDEPENDENT_CHAT_NAME = new Color(235, 235, 235);
			/// <summary> (90, 90, 255): The color when a user is logged into Team 1 </summary>
			public static Color TEAM_1_CHAT_NAME = new Color(90, 90, 255);
			/// <summary> (255, 90, 90): The color when a user is logged into Team 2 </summary>
			public static Color TEAM_2_CHAT_NAME = new Color(255, 90, 90);
			/// <summary> (10, 230, 10): The color when a user is logged into Team 3 </summary>
			public static Color TEAM_3_CHAT_NAME = new Color(10, 230, 10);
			/// <summary> (230, 230, 10): The color when a user is logged into Team 4 </summary>
			public static Color TEAM_4_CHAT_NAME = new Color(230, 230, 10);
			/// <summary> (230, 10, 230): The color for the server. </summary>
			public static Color TEAM_SERVER_CHAT_NAME = new Color(230, 10, 230);

			/// <summary> (125, 125, 255): The color when a user is logged into Team 1 </summary>
			public static Color TEAM_1_CHAT_TAG = new Color(125, 125, 255);
			/// <summary> (255, 125, 125): The color when a user is logged into Team 2 </summary>
			public static Color TEAM_2_CHAT_TAG = new Color(255, 125, 125);
			/// <summary> (125, 255, 125): The color when a user is logged into Team 3 </summary>
			public static Color TEAM_3_CHAT_TAG = new Color(125, 255, 125);
			/// <summary> (255, 255, 125): The color when a user is logged into Team 4 </summary>
			public static Color TEAM_4_CHAT_TAG = new Color(255, 255, 125);
			/// <summary> (255, 128, 255): The color for the server. </summary>
			public static Color TEAM_SERVER_CHAT_TAG = new Color(255, 128, 255);

			/// <summary> (205, 205, 205) </summary>
			public static Color CHAT_ALL_MESSAGE = new Color(205, 205, 205);
			/// <summary> (64, 64, 128) * 1.45f </summary>
			public static Color TEAM_1_CHAT_MESSAGE = new Color(64, 64, 128) * 1.45f;
			/// <summary> (128, 40, 40) * 1.45f </summary>
			public static Color TEAM_2_CHAT_MESSAGE = new Color(128, 40, 40) * 1.45f;
			/// <summary> (10, 128, 10) * 1.4f </summary>
			public static Color TEAM_3_CHAT_MESSAGE = new Color(10, 128, 10) * 1.4f;
			/// <summary> (128, 128, 10) * 1.4f </summary>
			public static Color TEAM_4_CHAT_MESSAGE = new Color(128, 128, 10) * 1.4f;
			/// <summary> (128, 0, 128) * 1.4f </summary>
			public static Color TEAM_SERVER_CHAT_MESSAGE = new Color(128, 0, 128) * 1.4f;

			/// <summary> (255, 125, 255) </summary>
			public static Color WHISPER_CHAT_TAG = new Color(255, 125, 255);
			/// <summary> (232, 119, 232) </summary>
			public static Color WHISPER_CHAT_NAME = new Color(232, 119, 232);
			/// <summary> (128, 40, 128) * 1.4f </summary>
			public static Color WHISPER_CHAT_MESSAGE = new Color(128, 40, 128) * 1.4f;

			/// <summary> (255, 80, 80) </summary>
			public static Color PING_RED = new Color(255, 80, 80);
			/// <summary> (224, 224, 0) </summary>
			public static Color PING_YELLOW = new Color(224, 224, 0);
			/// <summary> (0, 224, 0) </summary>
			public static Color PING_GREEN = new Color(0, 224, 0);

			/// <summary> (255, 64, 0, 125) </summary>
			public static Color LAZER = new Color(255, 64, 0, 125);
			public static Color LAZER_END_DOT = new Color(255, 64, 0, 220);

			/// <summary> (188, 188, 188) </summary>
			public static Color LIGHT_GRAY = new Color(188, 188, 188);
			/// <summary> (120, 120, 120) </summary>
			public static Color GRAY = new Color(120, 120, 120);


			/// <summary> (255, 56, 0) </summary>
			public static Color RED = new Color(255, 56, 0);
			public static Color YELLOW = new Color(255, 224, 0);
			/// <summary>
			/// Static initializers run in textual order, so RED must stay above this line.
			/// Otherwise LIFE_BAR reads an unset Color.
			/// </summary>
			public static Color LIFE_BAR = RED;
			public static Color ENERGY_BAR = Color.White;
			public static Color ARMOR_BAR = new Color(88, 120, 248);

			public static Color STATUS_TEXT = new Color(255, 224, 0);

			public static Color PLAYER_CONNECTED = new Color(248, 255, 0);
			public static Color SERVER_PREVIEW_CONNECTED = new Color(255, 0, 255);
			public static Color PLAYER_LEFT_GAME = new Color(255, 128, 0);
			public static Color PLAYER_DISCONNECTED = new Color(255, 56, 0);

			public static Color EFFECT_BLOOD = new Color(255, 64, 0);
			public static Color EFFECT_DUST = new Color(224, 224, 255, 128);
			public static Color EFFECT_SMOKE = new Color(48, 32, 32);
			public static Color EFFECT_ACID = new Color(184, 248, 24);
			public static Color EFFECT_DIRT = new Color(192, 160, 48);

			public static Color FIRE_NODE_AIR = new Color(241, 243, 120, 216);
			public static Color FIRE_NODE_GROUND = new Color(241, 243, 140);
			public static Color FIRE_NODE_FLAME_START = new Color(50, 100, 255, 216);
			public static Color FIRE_NODE_TRAIL_START = new Color(241, 243, 120, 216);
			public static Color FIRE_NODE_TRAIL_END = new Color(230, 120, 50, 25);

			public static Color EFFECT_WOOD = new Color(255, 213, 149);
			public static Color EFFECT_CLOTH = new Color(160, 160, 160);

			public static Color PLAYER_FLASH_LIGHT = new Color(255, 255, 255);

			public static Color CHAT_ICON = new Color(252, 224, 168);

			public static Color MENU_BLACK_ALPHA = new Color(0, 0, 0, 128);

			/// <summary>
			/// Alpha is a 0 to 1 fraction, truncated to a byte. For example, 0.5f gives 127.
			/// </summary>
			public static Color Create(Color c, float alpha)
			{
				return new Color((int)c.R, (int)c.G, (int)c.B, (int)(alpha * 255));
			}
			/// <summary>
			/// Alpha is on the 0 to 255 scale.
			/// </summary>
			public static Color Create(Color c, int alpha)
			{
				return new Color((int)c.R, (int)c.G, (int)c.B, alpha);
			}


			public enum TeamColorType
			{
				Default, ChatName, TeamMessage, ChatTag
			}
			/// <summary>
			/// Casts by numeric value, so Team and TeamIcon must share underlying values.
			/// </summary>
			public static Color GetTeamColor(Team team, TeamColorType type = TeamColorType.Default)
			{
				return GetTeamColor((TeamIcon)team, type);
			}
			/// <summary>
			/// Any team or type not matched falls through to white.
			/// </summary>
			public static Color GetTeamColor(TeamIcon team, TeamColorType type = TeamColorType.Default)
			{
				if (type == TeamColorType.Default)
				{
					switch (team)
					{
						case TeamIcon.Independent:
							return Constants.COLORS.TEAM_INDEPENDENT;
						case TeamIcon.Team1:
							return Constants.COLORS.TEAM_1;
						case TeamIcon.Team2:
							return Constants.COLORS.TEAM_2;
						case TeamIcon.Team3:
							return Constants.COLORS.TEAM_3;
						case TeamIcon.Team4:
							return Constants.COLORS.TEAM_4;
						case TeamIcon.Server:
							return Constants.COLORS.TEAM_SERVER;
					}
				}
				else if (type == TeamColorType.TeamMessage)
				{
					switch (team)
					{
						case TeamIcon.Independent:
							return Constants.COLORS.CHAT_ALL_MESSAGE;
						case TeamIcon.Team1:
							return Constants.COLORS.TEAM_1_CHAT_MESSAGE;
						case TeamIcon.Team2:
							return Constants.COLORS.TEAM_2_CHAT_MESSAGE;
						case TeamIcon.Team3:
							return Constants.COLORS.TEAM_3_CHAT_MESSAGE;
						case TeamIcon.Team4:
							return Constants.COLORS.TEAM_4_CHAT_MESSAGE;
						case TeamIcon.Server:
							return Constants.COLORS.TEAM_SERVER_CHAT_MESSAGE;
					}
				}
				else if (type == TeamColorType.ChatName)
				{
					switch (team)
					{
						case TeamIcon.Independent:
							return Constants.COLORS.TEAM_INDEPENDENT_CHAT_NAME;
						case TeamIcon.Team1:
							return Constants.COLORS.TEAM_1_CHAT_NAME;
						case TeamIcon.Team2:
							return Constants.COLORS.TEAM_2_CHAT_NAME;
						case TeamIcon.Team3:
							return Constants.COLORS.TEAM_3_CHAT_NAME;
						case TeamIcon.Team4:
							return Constants.COLORS.TEAM_4_CHAT_NAME;
						case TeamIcon.Server:
							return Constants.COLORS.TEAM_SERVER_CHAT_NAME;
					}
				}
				else if (type == TeamColorType.ChatTag)
				{
					switch (team)
					{
						case TeamIcon.Independent:
							return Constants.COLORS.TEAM_INDEPENDENT_CHAT_NAME;
						case TeamIcon.Team1:
							return Constants.COLORS.TEAM_1_CHAT_TAG;
						case TeamIcon.Team2:
							return Constants.COLORS.TEAM_2_CHAT_TAG;
						case TeamIcon.Team3:
							return Constants.COLORS.TEAM_3_CHAT_TAG;
						case TeamIcon.Team4:
							return Constants.COLORS.TEAM_4_CHAT_TAG;
						case TeamIcon.Server:
							return Constants.COLORS.TEAM_SERVER_CHAT_TAG;
					}
				}
				return Color.White;
			}
		}

		public struct NET
		{
			/// <summary>
			/// Integer division: 120 / 24 = 5 here, and 120 / 12 = 10 for the server.
			/// </summary>
			public const int MESSAGES_PER_SECOND_CLIENT = 120 / 24;

			public const int MESSAGES_PER_SECOND_SERVER = 120 / 12;

			/// <summary> "Superfighters Deluxe" </summary>
			public const string APP_IDENTIFIER = "Superfighters Deluxe";

			/// <summary> "Superfighters Deluxe" </summary>
			public const string APP_NAME = "Superfighters Deluxe";

			/// <summary> "cbye" </summary>
			public const string CLIENT_BYE_MESSAGE = "cbye";
			/// <summary> "sbye" </summary>
			public const string SERVER_BYE_MESSAGE = "sbye";

			/// <summary> "cbyeF" </summary>
			public const string CLIENT_BYE_MESSAGE_LEFT_GAME = "cbyeF";
			/// <summary> "connection.failed.serverBusyLoading" </summary>
			public const string SERVER_BYE_MESSAGE_CURRENTLY_LOADING = "connection.failed.serverBusyLoading";
			/// <summary> "connection.failed.kicked" </summary>
			public const string SERVER_BYE_MESSAGE_KICKED = "connection.failed.kicked";
			/// <summary> "connection.failed.highping" </summary>
			public const string SERVER_BYE_MESSAGE_HIGH_PING = "connection.failed.highping";
			/// <summary> "connection.failed.afktime" </summary>
			public const string SERVER_BYE_MESSAGE_AFK_TIME = "connection.failed.afktime";
			/// <summary> "connection.failed.slowLoading" </summary>
			public const string SERVER_BYE_MESSAGE_SLOW_LOADING = "connection.failed.slowLoading";
			/// <summary> "connection.failed.banned" </summary>
			public const string SERVER_BYE_MESSAGE_BANNED = "connection.failed.banned";


			/// <summary> (20) The maximum number of projectiles sent each packet. 
			/// When sending projectile to a new player and a total of one hundred projectiles exist, 
			/// ((100 / 20) + 1) = 6 packets will be sent containing one hundred projectiles in total. </summary>
			public const int MAXIMUM_PROJECTILES_EACH_PACKET = 20;

			/// <summary> (40) The maximum number of object position and velocity updates each packet.
			/// The object update packet is the second largest packet sent in the game. </summary>
			public const int MAXIMUM_OBJ_POS_UPDATES_EACH_PACKET = 40;

			public static int HOST_PORT = 52233;
			public static int JOIN_PORT = 0;

			/// <summary> (1) The number of updates per second the server reads NetMessages (nm). </summary>
			public const int READ_TIME_INTERVAL_SERVER = 1;

			/// <summary> (1) The number of updates per second the client reads NetMessages (nm). </summary>
			public const int READ_TIME_INTERVAL_CLIENT = 1;

			public const int READ_TIME_INTERVAL_SLOWLY = 4;

			/// <summary> (10) The number of updates per second the client sends NetMessages.
			/// (This is now deprecated. Packages are sent immediately once complete to ensure removal of delay caused by logic.) </summary>
			public const int UPDATE_TIME_INTERVAL_CLIENT = 10;

			/// <summary> (10) The number of updates per second the server sends NetMessages.
			/// (This is now deprecated. Packages are sent immediately once complete to ensure removal of delay caused by logic.) </summary>
			public const int UPDATE_TIME_INTERVAL_SERVER = 10;

			/// <summary> (20) The number of pings sent without response before considering the connection lost. </summary>
			public const int MAXIMUM_PINGS_BEFORE_CONNECTION_LOST = 20;

			/// <summary> (500 ms) The minimum number of milliseconds between sending pings. </summary>
			public const int PING_TIME_INTERVAL = 500;

			public static bool USE_UPNP = false;
		}

		/// <summary>
		/// How often to update effects.
		/// </summary>
		public struct EffectLevel
		{
			/// <summary> 1: Low detail </summary>
			public const int LOW = 1;
			/// <summary> 2: Medium detail </summary>
			public const int MEDIUM = 2;
			/// <summary> 3: Default </summary>
			public const int HIGH = 3;
		}

		/// <summary>
		/// A fraction from 0 to 1. SOUND_VOLUME_I exposes it as a percentage.
		/// </summary>
		public static float SOUND_VOLUME = 1f;
		public static float MUSIC_VOLUME = 1f;

		public static int HOST_GAME_KICK_AFK_TIME_VALUE = 60;
		public static bool HOST_GAME_KICK_AFK_ENABLED = false;

		public static int HOST_GAME_KICK_MAX_PING_VALUE = 200;
		public static bool HOST_GAME_KICK_MAX_PING_ENABLED = false;
		public static bool HOST_GAME_KICK_MAX_PING_SAMPLE_DURING_LOADING = true;
		public static int HOST_GAME_KICK_MAX_PING_SAMPLE_RATE_MS = 3000;
		public static int HOST_GAME_KICK_MAX_PING_SAMPLE_COUNT = 5;

		public static bool ENABLE_MAP_SCRIPTS = true;

		public static float AMBIENT_VOLUME = 1f;

		/// <summary> (15.0f) The preffered size of a gameworld simulation chunk. </summary>
		public static float PREFFERED_GAMEWORLD_SIMULATION_CHUNK_SIZE = 15.0f;
		/// <summary> (30.0f) The maximum size of a gameworld simulation chunk. </summary>
		public static float MAX_GAMEWORLD_SIMULATION_CHUNK_SIZE = 30.0f;
		/// <summary> (66.0f) The preffered gameworld simulation updates per second. </summary>
		public static float PREFFERED_GAMEWORLD_SIMULATION_UPDATE_FPS = 66.0f;
		/// <summary> (50.0f) The default world space simulation updates per second. </summary>
		public static float BOX2D_SIMULATION_FPS = 50.0f;
		/// <summary> (20.0f) The default world space simulation time per chunk in milliseconds. </summary>
		public static float BOX2D_SIMULATION_CHUNK_TIME_MS = 20.0f;


		/// <summary> The old last saved ip </summary>
		public static string LAST_CONNECT_TO_IP = "127.0.0.1";

		public static bool FILTER_HAS_PLAYERS = false;
		public static bool FILTER_NOT_FULL = false;
		public static bool FILTER_NO_PASSWORD = false;
		/// <summary> (FILTER_PING_INACTIVE = 0) 0: Ignores Ping. </summary>
		public static int FILTER_MAX_PING = 0;
		public static int FILTER_COLUMN_SORT_INDEX = 0;
		public static bool FILTER_COLUMN_SORT_ASCENDING = true;

		/// <summary> The map guid </summary>
		public static string HOST_GAME_MAP_GUID = "";
		/// <summary> The map name </summary>
		public static string HOST_GAME_MAP_NAME = "";
		/// <summary> The last game description </summary>
		public static string HOST_GAME_NAME = "";
		/// <summary> The last number of open slots </summary>
		public static int HOST_GAME_OPEN_SLOTS = 3;
		/// <summary> The last public setting </summary>
		public static bool HOST_GAME_PUBLIC_GAME = true;
		/// <summary> The last dropin setting </summary>
		public static bool HOST_GAME_ALLOW_DROPIN = true;
		/// <summary> The last even teams setting </summary>
		public static bool HOST_GAME_EVEN_TEAMS = true;

		/// <summary> The last active state of map rotation </summary>
		public static bool HOST_GAME_MAP_ROTATION_ACTIVE = true;
		/// <summary> The last number of games before rotating the map </summary>
		public static int HOST_GAME_MAP_ROTATION_INTERVAL = 3;
		/// <summary> The last type of maps to use for the map rotation 
		/// (0: All maps, 1: Only official maps, 2: Only custom maps) </summary>
		public static int HOST_GAME_MAP_ROTATION_MAPS_TYPE = 0;

		/// <summary> The last active state of team shuffling </summary>
		public static bool HOST_GAME_SHUFFLE_TEAMS_ACTIVE = true;
		/// <summary> The last number of games before shuffling teams </summary>
		public static int HOST_GAME_SHUFFLE_TEAMS_INTERVAL = 1;

		/// <summary> The last active state of the game's timer </summary>
		public static bool HOST_GAME_TIME_LIMIT_ENABLED = true;
		/// <summary> The last number of seconds to play each game </summary>
		public static int HOST_GAME_TIME_LIMIT_SECONDS = 3 * 60;
		/// <summary> The last active state of sudden death </summary>
		public static bool HOST_GAME_TIME_SUDDEN_DEATH = true;

		/// <summary>
		/// Matches EffectLevel.HIGH. Load accepts only 1 to 3 for it.
		/// </summary>
		public static int EFFECT_LEVEL = 3;
		public static int VSYNC = 0;

		public static bool ENABLE_WEATHER = true;

		public static bool ENABLE_FARBG = true;

		/// <summary>
		/// Load replaces this with FIXED_ZOOM from the config, without a range check.
		/// </summary>
		public static float FIXED_ZOOM = 2.6f;

		public static bool WAIT_FOR_DEVICE = true;
		
		/// <summary>
		/// Null until Paths.SetupPaths runs. Everything built from it depends on that call
		/// happening first.
		/// </summary>
		public static string ExecutablePath;

		/// <summary>
		/// Must stay in the "&lt;prefix&gt; v.&lt;numbers&gt;" shape so VersionGetPrefix and
		/// GetVersionNumberValue can split it.
		/// </summary>
		public const string VERSION = "Pre-Alpha v.1.10.2b";
		/// <summary>
		/// Order is rank: an entry listed earlier is treated as older by VersionCheckDifference.
		/// Inserting a prefix changes how existing versions compare.
		/// </summary>
		private static string[] VERSION_PREFIXES = new string[]
		{
			"Pre-Alpha",
			"Alpha",
			"Beta",
			" "
		};

		/// <summary>
		/// A ThreadStatic field initializer would run on one thread only, so each thread builds its
		/// own instance lazily in the getter.
		/// </summary>
		[ThreadStatic]
		private static SFDRandom random;
		public static SFDRandom RANDOM
		{
			get
			{
				// The first access on each thread allocates its own SFDRandom, so values are not
				// shared across threads.
				if (random == null)
				{
					random = new SFDRandom();
				}
				return random;
			}
		}

		public static bool EnableScreenshots;

		/// <summary>
		/// The white pixel texture.
		/// </summary>
		public static Texture2D WhitePixel;

		/// <summary>
		/// The error texture 8x8.
		/// </summary>
		public static Texture2D ErrorTexture8x8;

		/// <summary>
		/// The chat bubble with three dots texture.
		/// </summary>
		public static Texture2D ChatIcon;
		public static Texture2D TeamIcon0;
		public static Texture2D TeamIcon1;
		public static Texture2D TeamIcon2;
		public static Texture2D TeamIcon3;
		public static Texture2D TeamIcon4;

		public static Texture2D DistanceArrow;
		public static Texture2D DistanceArrowD;

		

		/// <summary>
		/// Null cultures are skipped. Matching LCIDs avoid a needless reassignment, and errors are
		/// swallowed.
		/// </summary>
		public static void SetThreadCultureInfo(Thread thread)
		{
			try
			{
				if (AppCultureInfo != null && thread.CurrentCulture.LCID != AppCultureInfo.LCID)
				{
					thread.CurrentCulture = AppCultureInfo;
				}

				if (AppUICultureInfo != null && thread.CurrentUICulture.LCID != AppUICultureInfo.LCID)
				{
					thread.CurrentUICulture = AppUICultureInfo;
				}
			}
			catch { }
		}

		/// <summary>
		/// Path.GetTempFileName creates an empty file on disk on every call and returns its path.
		/// </summary>
		public static string GetScriptTempPath() { return Path.GetTempFileName(); }

		/// <summary>
		/// Returns its input unchanged. Every content load path passes through here.
		/// </summary>
		public static string GetLoadPath(string relativeContentPath)
		{
			return relativeContentPath;
		}


		private static Dictionary<string, Texture2D> m_pixels = null;
		public static Texture2D GetPixel(Color color)
		{
			if (m_pixels == null)
			{
				m_pixels = new Dictionary<string, Texture2D>(10);
			}

			// Any alpha below 255 throws, so callers must pass opaque colors.
			if (color.A != 255)
			{
				throw new NotImplementedException("Constants.GetPixel() can't handle alpha.");
			}

			//Note: Change this if you add alpha
			string key = String.Format("pxl_{0}_{1}_{2}_{3}", color.R, color.G, color.B, color.A);
			if (m_pixels.ContainsKey(key)) { return m_pixels[key]; }

			// Needs GameSFD.Handle's GraphicsDevice, so the first call for each color must come
			// after the device exists.
			var pixel = Utils.NewTexture2D(GameSFD.Handle.GraphicsDevice, 1, 1);
			pixel.SetData<Color>(new Color[] { color });
			m_pixels.Add(key, pixel);
			return pixel;
		}

		public static Color GetPingColor(int pingMs)
		{
			return GetPingColor((float)pingMs);
		}
		/// <summary>
		/// The thresholds are strict: 150 is yellow and 151 red, 75 is green and 76 yellow.
		/// </summary>
		public static Color GetPingColor(float pingMs)
		{
			if (pingMs > 150f) return Constants.COLORS.PING_RED;
			if (pingMs > 75f) return Constants.COLORS.PING_YELLOW;
			return Constants.COLORS.PING_GREEN;
		}

		public static string GetTeamString(Team team)
		{
			return GetTeamString((int)team);
		}
		/// <summary>
		/// Any value outside 1 to 4, negatives included, gets the independent text.
		/// </summary>
		public static string GetTeamString(int team)
		{
			switch (team)
			{
				case 1:
					return LanguageHelper.GetText("team.1");
				case 2:
					return LanguageHelper.GetText("team.2");
				case 3:
					return LanguageHelper.GetText("team.3");
				case 4:
					return LanguageHelper.GetText("team.4");
				default:
					return LanguageHelper.GetText("team.independent");
			}
		}

		public static string GetTeamColorString(Team team)
		{
			return GetTeamColorString((int)team);
		}
		/// <summary>
		/// Teams outside 1 to 4 get an empty string.
		/// </summary>
		public static string GetTeamColorString(int team)
		{
			switch (team)
			{
				case 1:
					return LanguageHelper.GetText("team.1.color");
				case 2:
					return LanguageHelper.GetText("team.2.color");
				case 3:
					return LanguageHelper.GetText("team.3.color");
				case 4:
					return LanguageHelper.GetText("team.4.color");
				default:
					return "";
			}
		}

		public static string GetTeamStringShort(Team team)
		{
			return GetTeamStringShort((int)team);
		}
		/// <summary>
		/// Non-zero teams are shown as their number, so 3 becomes "3".
		/// </summary>
		public static string GetTeamStringShort(int team)
		{
			if (team == 0) return LanguageHelper.GetText("team.independent");
			return team.ToString();
		}

		public static Color GetTeamColor(Team team)
		{
			return GetTeamColor((int)team);
		}
		/// <summary>
		/// Doubles each channel and clamps at 255, so TEAM_1 (64, 64, 128) becomes (128, 128, 255).
		/// COLORS.GetTeamColor returns the undoubled values.
		/// </summary>
		public static Color GetTeamColor(int team)
		{
			switch (team)
			{
				case 1:
					return Constants.COLORS.TEAM_1 * 2f;
				case 2:
					return Constants.COLORS.TEAM_2 * 2f;
				case 3:
					return Constants.COLORS.TEAM_3 * 2f;
				case 4:
					return Constants.COLORS.TEAM_4 * 2f;
				default:
					return Color.White;
			}
		}


		public static object LobbySettingUpObject;

		/// <summary>
		/// The getter rounds and the setter does not clamp. 37 stores 0.37f, and 0.374f reads back
		/// as 37. Load range-checks before setting.
		/// </summary>
		public static int SOUND_VOLUME_I
		{
			get { return (int)Math.Round(SOUND_VOLUME * 100.0f); }
			set { SOUND_VOLUME = ((float)value) / 100.0f; }
		}
		public static int MUSIC_VOLUME_I
		{
			get { return (int)Math.Round(MUSIC_VOLUME * 100.0f); }
			set 
			{
				MUSIC_VOLUME = ((float)value) / 100.0f;
			}
		}
		public static int AMBIENT_VOLUME_I
		{
			get { return (int)Math.Round(AMBIENT_VOLUME * 100.0f); }
			set { AMBIENT_VOLUME = ((float)value) / 100.0f; }
		}

		/// <summary>
		/// Result is non-negative for positive m: Mod(-1, 4) is 3 where -1 % 4 is -1. An m of 0
		/// throws DivideByZeroException.
		/// </summary>
		public static int Mod(int x, int m)
		{
			return (x % m + m) % m;
		}


		public static SpriteFont DebugFont;

		public static SpriteFont Font1;

		public static SpriteFont Font1Outline;

		public static SpriteFont Font1NoShadow;

		public static SpriteFont FontBig;

		public static SpriteFont FontInGameChat;

		public static SpriteFont FontSimple;
		

		/// <summary>
		/// Returns false whenever the first draw throws, even if the retry succeeds. The cleaned
		/// text is a local copy, so the caller's string is unchanged.
		/// </summary>
		public static bool DrawString(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color)
		{
			try
			{
				//If the draw string fails, correct the characters
				spriteBatch.DrawString(font, text, position, color);
				return true;
			}
			catch
			{
				// Logging happens only when a new character was probed. A repeat failure on
				// already-cached characters retries silently.
				if (DrawStringCorrectInvalidCharacters(font, ref text))
				{
					ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Invalid characters in font for text: " + text);
				}
				//Then try to draw again
				try
				{
					spriteBatch.DrawString(font, text, position, color);
				}
				catch
				{
					ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to draw string with invalid characters.");
				}
				return false;
			}
		}

		public static bool DrawString(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin)
		{
			return DrawString(spriteBatch, font, text, position, color, rotation, origin, 1f, SpriteEffects.None, 0);
		}

		public static bool DrawString(SpriteBatch spriteBatch,SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects spriteEffects, float layerDepth)
		{
			try
			{
				//If the draw string fails, correct the characters
				spriteBatch.DrawString(font, text, position, color, rotation, origin, scale, spriteEffects, layerDepth);
				return true;
			}
			catch
			{
				if (DrawStringCorrectInvalidCharacters(font, ref text))
				{
					ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Invalid characters in font for text: " + text);
				}
				//Then try to draw again
				try
				{
					spriteBatch.DrawString(font, text, position, color, rotation, origin, scale, spriteEffects, layerDepth);
				}
				catch
				{
					ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to draw string with invalid characters.");
				}
				return false;
			}
		}
		private static Dictionary<SpriteFont, HashSet<char>> m_fontInvalidCharacters = null;
		private static Dictionary<SpriteFont, HashSet<char>> m_fontValidCharacters = null;
		/// <summary>
		/// Each unknown character is probed once per font and cached as valid or invalid. An
		/// invalid one becomes '?' when the font can draw '?', otherwise a space. Returns true only
		/// when at least one character had to be probed.
		/// </summary>
		private static bool DrawStringCorrectInvalidCharacters(SpriteFont font, ref string text)
		{
			//Check for fonts
			if (m_fontInvalidCharacters == null) { m_fontInvalidCharacters = new Dictionary<SpriteFont, HashSet<char>>(); }
			if (m_fontValidCharacters == null) { m_fontValidCharacters = new Dictionary<SpriteFont, HashSet<char>>(); }

			//Check characters
			HashSet<char> invalidCharacters = null;
			HashSet<char> validCharacters = null;

			//Check invalid
			if (!m_fontInvalidCharacters.ContainsKey(font))
			{
				m_fontInvalidCharacters.Add(font, new HashSet<char>());
			}
			invalidCharacters = m_fontInvalidCharacters[font];

			//Check valid
			if (!m_fontValidCharacters.ContainsKey(font))
			{
				m_fontValidCharacters.Add(font, new HashSet<char>());
			}
			validCharacters = m_fontValidCharacters[font];

			//Return value
			bool overwriteCalled = false;

			//Check each character
			for (int i = 0; i < text.Length; i++)
			{
				bool valid = false;

				//Is valid cached?
				if (validCharacters.Contains(text[i])) { valid = true; }
				//Is invalid cached?
				else if (invalidCharacters.Contains(text[i])) { valid = false; }
				//Not cached
				else if (!validCharacters.Contains(text[i]))
				{
					//Evaluate
					overwriteCalled = true;
					try
					{
						// MeasureString throws on a character the font cannot draw, so the throw
						// is the validity test.
						font.MeasureString(text[i] + "");
						//Add to cache
						valid = true;
						validCharacters.Add(text[i]);
					}
					catch
					{
						//Add to cache
						valid = false;
						invalidCharacters.Add(text[i]);
					}
				}


				//Is it valid?
				if (!valid)
				{
					//If there is a valid character, overwrite this text
					if (validCharacters.Contains('?'))
					{
						// Replace swaps every occurrence char-for-char, so the length and index i
						// stay aligned for the rest of the loop.
						text = text.Replace(text[i], '?');
					}
					//If there is no valid character, test if the warp character ? is valid
					else if (!invalidCharacters.Contains('?'))
					{
						bool questionMarkValid = false;
						try { font.MeasureString("?"); validCharacters.Add('?'); questionMarkValid = true; }
						catch { invalidCharacters.Add('?'); questionMarkValid = false; }

						//Overwrite this text
						if (questionMarkValid)
						{
							text = text.Replace(text[i], '?');
						}
						else
						{
							text = text.Replace(text[i], ' ');
						}
					}
					//Nothing to fall back on, use a basic empty string
					else
					{
						text = text.Replace(text[i], ' ');
					}
				}
			}

			return overwriteCalled;
		}

		/// <summary>
		/// Null or whitespace text is returned unchanged. A literal backslash-n becomes a newline.
		/// Tags with no matching key stay in the text.
		/// </summary>
		public static string ReplaceTextTags(string text)
		{
			if (!string.IsNullOrWhiteSpace(text))
			{
				//Replace line endings
				text = text.Replace("\\n", "\n");

				//Check for key replacements
				if (text.Contains("[KEY="))
				{
					text = text.Replace("[KEY=-1]", "");
					text = text.Replace("[KEY=NONE]", "");
					// Each key matches three spellings. For example, "[KEY=K_A]", "[KEY=A]" and
					// its numeric VirtualKeyValue all give the same visual name.
					foreach (var key in VirtualKeyboard.VirtualKeys)
					{
						string visualKeyName = key.GetKeyVisualName();
						text = text.Replace(string.Format("[KEY={0}]", key.KeyCodeName), visualKeyName);
						if (key.KeyCodeName.StartsWith("K_"))
						{
							text = text.Replace(string.Format("[KEY={0}]", key.KeyCodeName.Remove(0, 2)), visualKeyName);
						}
						text = text.Replace(string.Format("[KEY={0}]", key.VirtualKeyValue), visualKeyName);
					}

					// Script-interface key names are resolved through the first key
					// VirtualKeyboard reports for them.
					foreach (var value in EnumUtil.GetValues<SFDGameScriptInterface.VirtualKey>())
					{
						VirtualKey key = VirtualKeyboard.GetFirstVirtualKeyFor((int)value, 1);
						string visualKeyName = key.GetKeyVisualName();
						text = text.Replace(string.Format("[KEY={0}]", value.ToString()), visualKeyName);
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Characters are measured one at a time through the cache. Each invalid one is replaced by
		/// '?', so the length is preserved.
		/// </summary>
		public static string ReplaceInvalidFontCharacters(SpriteFont font, string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				bool valid = false;
				MeasureString(font, text[i] + "", out valid);

				if (!valid)
				{
					text = text.Remove(i, 1);
					text = text.Insert(i, "?");
				}
			}
			return text;
		}

		/// <summary>
		/// Expects "R;G;B" with each part 0-255, for example "255;128;0". Any other shape, or a
		/// part such as 256, yields white. ToColorString writes the same form without alpha.
		/// </summary>
		public static Color ParseColorString(string color)
		{
			byte r = (byte)255;
			byte g = (byte)255;
			byte b = (byte)255;

			string[] parts = color.Split(new char[] { ';' });

			byte rTemp, gTemp, bTemp;
			if (parts.Length == 3 &&
				byte.TryParse(parts[0], out rTemp) &&
				byte.TryParse(parts[1], out gTemp) &&
				byte.TryParse(parts[2], out bTemp))
			{
				r = rTemp;
				g = gTemp;
				b = bTemp;
			}

			return new Color((int)r, (int)g, (int)b);
		}
		public static string ToColorString(Color color)
		{
			return string.Format("{0};{1};{2}", color.R, color.G, color.B);
		}

		/// <summary>
		/// Uses the same per-character '?' substitution as ReplaceInvalidFontCharacters.
		/// </summary>
		public static string ValidateTextForFont(SpriteFont font, string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				bool valid = false;
				MeasureString(font, text[i] + "", out valid);

				if (!valid)
				{
					text = text.Remove(i, 1);
					text = text.Insert(i, "?");
				}
			}
			return text;
		}


		private static Dictionary<SpriteFont, Dictionary<string, Tuple<Vector2, bool>>> m_measuredStrings = new Dictionary<SpriteFont, Dictionary<string, Tuple<Vector2, bool>>>();
		private static object MeasureStringResourceObject = new object();
		public static Vector2 MeasureString(SpriteFont font, string text)
		{
			bool valid = false;
			return MeasureString(font, text, out valid);
		}
		/// <summary>
		/// Results are cached per font and exact text, failures included, so a string is measured
		/// at most once. The lock keeps a check and its later Add from interleaving.
		/// </summary>
		public static Vector2 MeasureString(SpriteFont font, string text, out bool valid)
		{
			lock (MeasureStringResourceObject)
			{
				if (m_measuredStrings.ContainsKey(font) && m_measuredStrings[font].ContainsKey(text))
				{
					valid = m_measuredStrings[font][text].Item2;
					return m_measuredStrings[font][text].Item1;
				}
				else
				{
					valid = false;
					Vector2 value = Vector2.Zero;

					if (font == null) return value;

					try
					{
						value = font.MeasureString(text);
						valid = true;
					}
					catch
					{
						valid = false;
						try
						{
							// Fallback width is the width of "F" times the character count. If "F"
							// is 6 wide, a 5-character text gives 30. If that also throws, the
							// size is (1, 1).
							value = font.MeasureString("F");
							value.X = value.X * text.Length;
						}
						catch
						{
							value = Vector2.One;
						}
					}

					if (!m_measuredStrings.ContainsKey(font))
					{
						m_measuredStrings.Add(font, new Dictionary<string, Tuple<Vector2, bool>>());
					}
					m_measuredStrings[font].Add(text, new Tuple<Vector2, bool>(value, valid));

					return value;
				}
			}
		}

		/// <summary>
		/// Loads client textures that rely on the spritebatch
		/// </summary>
		/// <param name="game"></param>
		public static void LoadTextures(GameSFD game)
		{
			ChatIcon = Textures.GetTexture("ChatIcon");
			TeamIcon0 = Textures.GetTexture("TeamIcon0");
			TeamIcon1 = Textures.GetTexture("TeamIcon1");
			TeamIcon2 = Textures.GetTexture("TeamIcon2");
			TeamIcon3 = Textures.GetTexture("TeamIcon3");
			TeamIcon4 = Textures.GetTexture("TeamIcon4");

			DistanceArrow = Textures.GetTexture("DistanceArrow");
			DistanceArrowD = Textures.GetTexture("DistanceArrowD");
		}

		/// <summary>
		/// Loads client data
		/// </summary>
		/// <param name="game"></param>
		public static void Load(GameSFD game)
		{
			// Each font loads in its own try so one failure does not skip the rest. A load
			// exception leaves its flag false, and the flags decide failure below.
			bool font1Valid = false;
			bool font1OutlineValid = false;
			bool font1NoShadowValid = false;
			bool fontBigValid = false;
			bool fontSimpleValid = false;

			lock (GameSFD.SpriteBatchResourceObject)
			{
				try
				{
					Font1 = game.Content.Load<SpriteFont>(GetLoadPath(Path.Combine(Paths.DATA_FONTS, "uni 05_53 12px"))); 
					Font1.Spacing = -2;
					Font1.LineSpacing = Font1.LineSpacing - 4;
					// Measuring " " checks that the font has a space glyph and seeds the measure
					// cache.
					MeasureString(Font1, " ", out font1Valid);
					// FontInGameChat and DebugFont share the Font1 object, so its Spacing and
					// LineSpacing changes apply to them too.
					FontInGameChat = Font1;
					DebugFont = Font1;
				}
				catch { }
				try
				{
					Font1Outline = game.Content.Load<SpriteFont>(GetLoadPath(Path.Combine(Paths.DATA_FONTS, "uni 05_53 12px_Outline"))); 
					Font1Outline.Spacing = -2;
					Font1Outline.LineSpacing = Font1Outline.LineSpacing - 4;
					MeasureString(Font1Outline, " ", out font1OutlineValid);
				}
				catch { }
				try
				{
					Font1NoShadow = game.Content.Load<SpriteFont>(GetLoadPath(Path.Combine(Paths.DATA_FONTS, "uni 05_53 12px_NoShadow"))); 
					MeasureString(Font1NoShadow, " ", out font1NoShadowValid);
				}
				catch { }
				try
				{
					FontBig = game.Content.Load<SpriteFont>(GetLoadPath(Path.Combine(Paths.DATA_FONTS, "Atari ST 8x16 System Font 24px"))); 
					FontBig.Spacing = -4;
					MeasureString(FontBig, " ", out fontBigValid);
				}
				catch { }
				try
				{
					FontSimple = game.Content.Load<SpriteFont>(GetLoadPath(Path.Combine(Paths.DATA_FONTS, "FontSimple")));
					MeasureString(FontSimple, " ", out fontSimpleValid);
				}
				catch { }
			}

			//Check if fonts failed to load
			if (!font1Valid || !fontBigValid || !fontSimpleValid || !font1NoShadowValid)
			{
				string name = "";
				if (!font1Valid) name = ("uni 05_53 12px");
				if (!font1NoShadowValid) name = ("uni 05_53 12px_NoShadow");
				if (!fontBigValid) name = ("Atari ST 8x16 System Font 24px");
				if (!fontSimpleValid) name = ("FontSimple");
				throw new Exception(String.Format("Error: Font '{0}' must be loaded and support character whitespace. Make sure you're using the default fonts for Superfighters Deluxe.", name));
			}

			// Created only here, so it is null before Load runs.
			LobbySettingUpObject = new object();


			//Read configurations
			int configValue = 0;

			// Any non-zero value counts as enabled.
			SFD.SFDConfig.GetValueInt("ENABLE_WEATHER", 1, out configValue);
			ENABLE_WEATHER = configValue == 0 ? false : true;

			SFD.SFDConfig.GetValueInt("ENABLE_FARBG", 1, out configValue);
			ENABLE_FARBG = configValue == 0 ? false : true;

			SFD.SFDConfig.GetValueInt("EFFECT_LEVEL", 3, out configValue); 
			// A value outside 1 to 3 keeps the current EFFECT_LEVEL, 3 by default, which matches
			// EffectLevel.HIGH.
			if (configValue >= 1 && configValue <= 3) EFFECT_LEVEL = configValue;


			// The volumes default to 100 percent. A value outside 0 to 100 is ignored and keeps
			// the previous volume.
			configValue = 100;
			SFD.SFDConfig.GetValueInt("SOUND_VOLUME", configValue, out configValue);
			if (configValue >= 0 && configValue <= 100) SOUND_VOLUME_I = configValue;

			configValue = 100;
			SFD.SFDConfig.GetValueInt("MUSIC_VOLUME", configValue, out configValue);
			if (configValue >= 0 && configValue <= 100) MUSIC_VOLUME_I = configValue;

			configValue = 100;
			SFD.SFDConfig.GetValueInt("AMBIENT_VOLUME", configValue, out configValue);
			if (configValue >= 0 && configValue <= 100) AMBIENT_VOLUME_I = configValue;

			// Runs after the music volume is read, so the title music starts at the configured
			// level.
			TitleMusic.ChangeVolume(MUSIC_VOLUME);


			//Colors
			Color configColor;
			SFD.SFDConfig.GetValueColor("EDITOR_WORKSPACE_COLOR", Constants.EDITOR.WORKSPACE_COLOR, out configColor); Constants.EDITOR.WORKSPACE_COLOR = configColor;
			SFD.SFDConfig.GetValueColor("EDITOR_GRID_COLOR", Constants.EDITOR.GRID_COLOR, out configColor); Constants.EDITOR.GRID_COLOR = configColor;
			SFD.SFDConfig.GetValueColor("EDITOR_WORLD_CENTER_H_COLOR", Constants.EDITOR.WORLD_CENTER_H_COLOR, out configColor); Constants.EDITOR.WORLD_CENTER_H_COLOR = configColor;
			SFD.SFDConfig.GetValueColor("EDITOR_WORLD_CENTER_V_COLOR", Constants.EDITOR.WORLD_CENTER_V_COLOR, out configColor); Constants.EDITOR.WORLD_CENTER_V_COLOR = configColor;
			SFD.SFDConfig.GetValueColor("EDITOR_WORLD_CAMERA_COLOR", Constants.EDITOR.WORLD_CAMERA_COLOR, out configColor); Constants.EDITOR.WORLD_CAMERA_COLOR = configColor;
			SFD.SFDConfig.GetValueColor("EDITOR_WORLD_BOUNDS_COLOR", Constants.EDITOR.WORLD_BOUNDS_COLOR, out configColor); Constants.EDITOR.WORLD_BOUNDS_COLOR = configColor;

			// Only exactly 1 means true for these editor flags. A stored 2 is false here but true
			// for the other flags.
			SFD.SFDConfig.GetValueInt("EDITOR_AUTO_SHOW_HELP_WHEN_VISIBLE", Constants.EDITOR.AUTO_SHOW_HELP_WHEN_VISIBLE ? 1 : 0, out configValue); Constants.EDITOR.AUTO_SHOW_HELP_WHEN_VISIBLE = configValue == 1;

			SFD.SFDConfig.GetValueInt("EDITOR_OPEN_LAST_SAVED_FILE", Constants.EDITOR.STARTUP.OPEN_LAST_SAVED_FILE ? 1 : 0, out configValue); Constants.EDITOR.STARTUP.OPEN_LAST_SAVED_FILE = configValue == 1;

			float configFloat = 2.6f;
			SFD.SFDConfig.GetValueFloat("FIXED_ZOOM", 2.6f, out configFloat); FIXED_ZOOM = configFloat;

			//Get language
			SFD.SFDConfig.GetValueString("SELECTED_LANGUAGE", LanguageHelper.SELECTED_LANGUAGE, out LanguageHelper.SELECTED_LANGUAGE);

			string configString = "";

			configString = "";
			SFD.SFDConfig.GetValueString("EDITOR_LAST_SAVED_FILE", "", out configString); Constants.EDITOR.STARTUP.LAST_SAVED_FILE = configString;

			configString = "";
			SFD.SFDConfig.GetValueString("SCREENSHOTTIMESTAMPFORMAT", "yyyyMMddTHHmmss fff", out configString); Constants.Paths.ScreenshotTimestampFormat = configString;
			SFD.SFDConfig.GetValueInt("ENABLESCREENSHOTS", 1, out configValue); EnableScreenshots = configValue == 0 ? false : true;
			 
			configString = "";
			SFD.SFDConfig.GetValueString("LAST_CONNECT_TO_IP", "127.0.0.1", out configString); LAST_CONNECT_TO_IP = configString;

			SFD.SFDConfig.GetValueInt("FILTER_MAX_PING", 0, out configValue); FILTER_MAX_PING = configValue;
			SFD.SFDConfig.GetValueInt("FILTER_COLUMN_SORT_INDEX", 0, out configValue); FILTER_COLUMN_SORT_INDEX = configValue;
			SFD.SFDConfig.GetValueInt("FILTER_COLUMN_SORT_ASCENDING", 0, out configValue); FILTER_COLUMN_SORT_ASCENDING = configValue == 0 ? false : true;
			SFD.SFDConfig.GetValueInt("FILTER_HAS_PLAYERS", 0, out configValue); FILTER_HAS_PLAYERS = configValue == 0 ? false : true;
			SFD.SFDConfig.GetValueInt("FILTER_NOT_FULL", 0, out configValue); FILTER_NOT_FULL = configValue == 0 ? false : true;
			SFD.SFDConfig.GetValueInt("FILTER_NO_PASSWORD", 0, out configValue); FILTER_NO_PASSWORD = configValue == 0 ? false : true;

			configString = "";
			SFD.SFDConfig.GetValueString("HOST_GAME_MAP_GUID", "", out configString); HOST_GAME_MAP_GUID = configString;
			SFD.SFDConfig.GetValueString("HOST_GAME_MAP_NAME", "", out configString); HOST_GAME_MAP_NAME = configString;
			SFD.SFDConfig.GetValueString("HOST_GAME_NAME", "", out configString); HOST_GAME_NAME = configString;

			SFD.SFDConfig.GetValueInt("HOST_GAME_MAP_ROTATION_ACTIVE", HOST_GAME_MAP_ROTATION_ACTIVE ? 1 : 0, out configValue); HOST_GAME_MAP_ROTATION_ACTIVE = configValue == 0 ? false : true;
			SFD.SFDConfig.GetValueInt("HOST_GAME_MAP_ROTATION_INTERVAL", HOST_GAME_MAP_ROTATION_INTERVAL, out configValue); HOST_GAME_MAP_ROTATION_INTERVAL = configValue;
			SFD.SFDConfig.GetValueInt("HOST_GAME_MAP_ROTATION_MAPS_TYPE", HOST_GAME_MAP_ROTATION_MAPS_TYPE, out configValue); HOST_GAME_MAP_ROTATION_MAPS_TYPE = configValue;

			SFD.SFDConfig.GetValueInt("HOST_GAME_SHUFFLE_TEAMS_ACTIVE", HOST_GAME_SHUFFLE_TEAMS_ACTIVE ? 1 : 0, out configValue); HOST_GAME_SHUFFLE_TEAMS_ACTIVE = configValue == 0 ? false : true;
			SFD.SFDConfig.GetValueInt("HOST_GAME_SHUFFLE_TEAMS_INTERVAL", HOST_GAME_SHUFFLE_TEAMS_INTERVAL, out configValue); HOST_GAME_SHUFFLE_TEAMS_INTERVAL = configValue;

			SFD.SFDConfig.GetValueInt("HOST_GAME_TIME_LIMIT_ENABLED", HOST_GAME_TIME_LIMIT_ENABLED ? 1 : 0, out configValue); HOST_GAME_TIME_LIMIT_ENABLED = configValue == 0 ? false : true;
			SFD.SFDConfig.GetValueInt("HOST_GAME_TIME_LIMIT_SECONDS", HOST_GAME_TIME_LIMIT_SECONDS, out configValue); HOST_GAME_TIME_LIMIT_SECONDS = configValue;
			SFD.SFDConfig.GetValueInt("HOST_GAME_TIME_SUDDEN_DEATH", HOST_GAME_TIME_SUDDEN_DEATH ? 1 : 0, out configValue); HOST_GAME_TIME_SUDDEN_DEATH = configValue == 0 ? false : true;

			SFD.SFDConfig.GetValueInt("HOST_GAME_OPEN_SLOTS", HOST_GAME_OPEN_SLOTS, out configValue); HOST_GAME_OPEN_SLOTS = configValue;
			SFD.SFDConfig.GetValueInt("HOST_GAME_PUBLIC_GAME", HOST_GAME_PUBLIC_GAME ? 1 : 0, out configValue); HOST_GAME_PUBLIC_GAME = configValue == 0 ? false : true;
			SFD.SFDConfig.GetValueInt("HOST_GAME_ALLOW_DROPIN", HOST_GAME_ALLOW_DROPIN ? 1 : 0, out configValue); HOST_GAME_ALLOW_DROPIN = configValue == 0 ? false : true;
			SFD.SFDConfig.GetValueInt("HOST_GAME_EVEN_TEAMS", HOST_GAME_EVEN_TEAMS ? 1 : 0, out configValue); HOST_GAME_EVEN_TEAMS = configValue == 0 ? false : true;

			SFD.SFDConfig.GetValueInt("ENABLE_MAP_SCRIPTS", ENABLE_MAP_SCRIPTS ? 1 : 0, out configValue); ENABLE_MAP_SCRIPTS = configValue == 0 ? false : true;

			SFD.SFDConfig.GetValueInt("HOST_GAME_KICK_MAX_PING_ENABLED", HOST_GAME_KICK_MAX_PING_ENABLED ? 1 : 0, out configValue); HOST_GAME_KICK_MAX_PING_ENABLED = configValue == 0 ? false : true;
			// Clamped to 50-500, so 20 becomes 50 and 900 becomes 500. The sample count is clamped
			// to 1-999, the sample rate to 200-10000 and the AFK time to 10-600.
			SFD.SFDConfig.GetValueInt("HOST_GAME_KICK_MAX_PING_VALUE", HOST_GAME_KICK_MAX_PING_VALUE, out configValue); configValue = Math.Max(50, configValue); configValue = Math.Min(500, configValue); HOST_GAME_KICK_MAX_PING_VALUE = configValue;
			SFD.SFDConfig.GetValueInt("HOST_GAME_KICK_MAX_PING_SAMPLE_COUNT", HOST_GAME_KICK_MAX_PING_SAMPLE_COUNT, out configValue); configValue = Math.Max(1, configValue); configValue = Math.Min(999, configValue); HOST_GAME_KICK_MAX_PING_SAMPLE_COUNT = configValue;
			SFD.SFDConfig.GetValueInt("HOST_GAME_KICK_MAX_PING_SAMPLE_RATE_MS", HOST_GAME_KICK_MAX_PING_SAMPLE_RATE_MS, out configValue); configValue = Math.Max(200, configValue); configValue = Math.Min(10000, configValue); HOST_GAME_KICK_MAX_PING_SAMPLE_RATE_MS = configValue;
			SFD.SFDConfig.GetValueInt("HOST_GAME_KICK_MAX_PING_SAMPLE_DURING_LOADING", HOST_GAME_KICK_MAX_PING_SAMPLE_DURING_LOADING ? 1 : 0, out configValue); HOST_GAME_KICK_MAX_PING_SAMPLE_DURING_LOADING = configValue == 0 ? false : true;

			SFD.SFDConfig.GetValueInt("HOST_GAME_KICK_AFK_ENABLED", HOST_GAME_KICK_AFK_ENABLED ? 1 : 0, out configValue); HOST_GAME_KICK_AFK_ENABLED = configValue == 0 ? false : true;
			SFD.SFDConfig.GetValueInt("HOST_GAME_KICK_AFK_TIME_VALUE", HOST_GAME_KICK_AFK_TIME_VALUE, out configValue); configValue = Math.Max(10, configValue); configValue = Math.Min(600, configValue); HOST_GAME_KICK_AFK_TIME_VALUE = configValue;
		}

		/// <summary>
		/// Checks if the game has the rights to save custom maps to the content folder of the game
		/// </summary>
		/// <returns>Returns an empty string if IO is accessable and the error message if otherwise</returns>
		public static string HaveMapIORights()
		{
			// Probes write access by creating and then deleting testp.tmp. Returns "" on success
			// or a localized error text.
			bool createFileSuccess = false;
			bool deleteFileSuccess = false;

			// The probe runs in Paths.CustomMapsPath, the maps folder under the user data path set
			// by SetupPaths.
			string testFilename = Path.Combine(Paths.CustomMapsPath, "testp.tmp");
			string maps_custom_directory = Path.GetDirectoryName(testFilename);

			//Create the directories
			if (!Directory.Exists(maps_custom_directory))
			{
				try
				{
					Directory.CreateDirectory(maps_custom_directory);
				}
				catch (Exception ex) { ConsoleOutput.ShowMessage(ConsoleOutputType.Error, String.Format("MapEditor: Unable to create SFD directory '{0}'", ex)); }
			}

			//Assuming that the directory was created, check if we can create files
			if (Directory.Exists(maps_custom_directory))
			{
				//Test filesystem rights by deleting and creating a file
				try
				{
					//If file exists, delete it
					if (File.Exists(testFilename))
					{
						//If IO fails, treat it as you don't have the IO rights
						File.Delete(testFilename);
						if (!File.Exists(testFilename)) { deleteFileSuccess = true; }
					}

					//Create the filesystem
					using (FileStream fileSteam = new FileStream(testFilename, FileMode.CreateNew, FileAccess.Write))
					{
						fileSteam.WriteByte(0xFF);
						fileSteam.Flush();
						fileSteam.Close();
						createFileSuccess = true;
					}
					Thread.Sleep(10);

					//If file exists, delete it
					if (File.Exists(testFilename))
					{
						//If IO fails, treat it as you don't have the IO rights
						File.Delete(testFilename);
						Thread.Sleep(10);
						if (!File.Exists(testFilename)) { deleteFileSuccess = true; }
					}
				}
				catch (System.Security.SecurityException)
				{
					// createFileSuccess tells a failed create from a failed delete when choosing
					// the message.
					if (!createFileSuccess) return LanguageHelper.GetText("error.IO.Create.SecurityException");
					else return LanguageHelper.GetText("error.IO.Delete.SecurityException");
				}
				catch (UnauthorizedAccessException)
				{
					if (!createFileSuccess) return LanguageHelper.GetText("error.IO.Create.UnauthorizedAccessException");
					else return LanguageHelper.GetText("error.IO.Delete.UnauthorizedAccessException");
				}
				catch (Exception)
				{
					if (!createFileSuccess) return LanguageHelper.GetText("error.IO.Create.Exception");
					else return LanguageHelper.GetText("error.IO.Delete.Exception");
				}
			}
			//If not, return the error already now.
			else
			{
				if (!createFileSuccess)
				{
					return LanguageHelper.GetText("error.IO.Create.Exception");
				}
			}

			//If all checks are clear, return an empty string
			if (!deleteFileSuccess)
			{
				return LanguageHelper.GetText("error.IO.Delete.Exception");
			}

			return "";
		}

		/// <summary>
		/// Called when the game closes
		/// </summary>
		public static void Dispose()
		{
		}

		public static VersionDifference VersionCheckDifference(string versionToCheck)
		{
			return VersionCheckDifference(versionToCheck, Constants.VERSION);
		}
		/// <summary>
		/// Exact string equality is Same. A versionToCheck without " v." is Unknown. Otherwise
		/// VERSION_PREFIXES is read from the top, and the first entry matching either side decides
		/// the result.
		/// </summary>
		public static VersionDifference VersionCheckDifference(string versionToCheck, string versionAgainst)
		{
			//Check if they're the same
			if (versionToCheck == versionAgainst)
			{
				return VersionDifference.Same;
			}

			int versionToCheckIndex = versionToCheck.IndexOf(" v.");
			//If the format is nor correct, return Unknown
			if (versionToCheckIndex == -1)
			{
				return VersionDifference.Unknown;
			}

			//Scan all prefixes and try to evaluate them
			string prefixVersionToCheck = Constants.VersionGetPrefix(versionToCheck);
			string prefixVersionAgainst = Constants.VersionGetPrefix(versionAgainst);
			foreach (string prefix in Constants.VERSION_PREFIXES)
			{
				if (prefix == prefixVersionToCheck && prefix == prefixVersionAgainst)
				{
					//Extract numbers from the version text
					string versionToCheckNumber = versionToCheck.Substring(prefixVersionToCheck.Length, versionToCheck.Length - prefixVersionToCheck.Length);
					string versionAgainstNumber = versionAgainst.Substring(prefixVersionAgainst.Length, versionAgainst.Length - prefixVersionAgainst.Length);

					//Get numeric values of the versions
					long toCheckValue = Constants.GetVersionNumberValue(versionToCheckNumber);
					long againstValue = Constants.GetVersionNumberValue(versionAgainstNumber);

					//Calculate the difference
					long difference = toCheckValue - againstValue;

					//Return result
					if (difference == 0) return VersionDifference.Same;
					else if (difference < 0) return VersionDifference.Older;
					else return VersionDifference.Newer;
				}
				else if (prefix == prefixVersionToCheck && prefix != prefixVersionAgainst)
				{
					return VersionDifference.Older;
				}
				else if (prefix != prefixVersionToCheck && prefix == prefixVersionAgainst)
				{
					return VersionDifference.Newer;
				}
			}

			// Reached when neither prefix appears in VERSION_PREFIXES.
			return VersionDifference.Unknown;
		}

		/// <summary>
		/// Calculates a value for a version number to compare differences.
		/// </summary>
		public static long GetVersionNumberValue(string versionNr)
		{
			// Null or empty input scores 0.
			if (string.IsNullOrEmpty(versionNr)) return 0;
			
			//Format and clean up the string
			versionNr = versionNr.ToLower();
			// "_dev" becomes a ".0" section, so "1.2_dev" scores like "1.2.0".
			versionNr = versionNr.Replace("_dev", ".0");
			versionNr = versionNr.Replace(" ", "");
			versionNr = versionNr.Replace("v.", "");

			if (versionNr.Length < 1) return 0;

			// Only one trailing non-digit is turned into a suffix. Letters a-z map to 1-26 after
			// lowering, and any other character maps to 0.
			int lastCharValue = 0;
			char lastCharacter = versionNr[versionNr.Length - 1];
			if (!char.IsNumber(lastCharacter))
			{
				versionNr = versionNr.Remove(versionNr.Length - 1, 1);
				switch (lastCharacter)
				{
					case 'a': lastCharValue = 1; break;
					case 'b': lastCharValue = 2; break;
					case 'c': lastCharValue = 3; break;
					case 'd': lastCharValue = 4; break;
					case 'e': lastCharValue = 5; break;
					case 'f': lastCharValue = 6; break;
					case 'g': lastCharValue = 7; break;
					case 'h': lastCharValue = 8; break;
					case 'i': lastCharValue = 9; break;
					case 'j': lastCharValue = 10; break;
					case 'k': lastCharValue = 11; break;
					case 'l': lastCharValue = 12; break;
					case 'm': lastCharValue = 13; break;
					case 'n': lastCharValue = 14; break;
					case 'o': lastCharValue = 15; break;
					case 'p': lastCharValue = 16; break;
					case 'q': lastCharValue = 17; break;
					case 'r': lastCharValue = 18; break;
					case 's': lastCharValue = 19; break;
					case 't': lastCharValue = 20; break;
					case 'u': lastCharValue = 21; break;
					case 'v': lastCharValue = 22; break;
					case 'w': lastCharValue = 23; break;
					case 'x': lastCharValue = 24; break;
					case 'y': lastCharValue = 25; break;
					case 'z': lastCharValue = 26; break;
				}
			}
			versionNr += string.Format(".{0}", lastCharValue);


			//Split the string into parts based on the period
			int minSplitLength = 1;
			int maxSections = 8;
			long value = minSplitLength;
			string[] split = versionNr.Split(new char[] { '.' });
			// Each section owns two decimal digits below 10^8, so sections compare correctly only
			// while they stay below 100.
			long multiplier = (long)Math.Pow(10.0, (double)maxSections);
			for (int i = 0; i < split.Length; i++)
			{
				long valueAdd = 0;
				// A section that is not a number adds nothing but still uses up its multiplier
				// step, so the sections after it keep their positions.
				if (long.TryParse(split[i], out valueAdd))
				{
					//Add value based on the index (note: numbers are read backwards so the first number has the largest impact)
					//First number is maximum lengh then decreases by a factor of 100
					value += valueAdd * multiplier;
				}
				// From the fifth section on, the multiplier stays at 1 and every further section
				// is added at weight 1.
				if (multiplier > 1) multiplier /= 100;
			}

			return value;
		}

		/// <summary>
		/// Returns the text before the first " v.", or "" when there is none. For example, "Beta
		/// v.2.0" gives "Beta".
		/// </summary>
		public static string VersionGetPrefix(string version)
		{
			int index = version.IndexOf(" v.");
			if (index == -1)
			{
				return "";
			}
			return version.Substring(0, index);
		}
	}
}
