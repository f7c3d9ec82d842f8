/*
 * Tests settings panels end to end inside a temporary user folder that exists only for one test
 * instance. The constructor points the user-data, profile and custom-language paths at that folder
 * and reloads the config and default keys. Dispose puts back the saved paths, profile and
 * language, reloads everything from the real locations, then deletes the folder. Each test drives
 * a panel through its private fields by reflection and saves with ok or Escape. It then reads the
 * written file and replays the startup order, SFDConfig.LoadConfig before Constants.Load or the
 * language loaders, to check that the values come back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using SFD.MenuControls;
using Xunit;

namespace SFD.Tests
{
    // Tutorial, key binds, profile customisation and language choice: the panels' own code, the files they write, and the start reading them back.
    [Collection("Game data")]
    public class SettingsTests : IDisposable
    {
        private readonly GameSFD m_game;
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the real static paths
        /// before the constructor overwrites them, and Dispose can restore them.
        /// </summary>
        private readonly string m_userDataPath = Constants.Paths.SFDUserDataPath;
        private readonly string m_profilePath = Constants.Paths.ProfilePath;
        private readonly string m_customLanguagePath = Constants.Paths.ContentCustomLanguagePath;
        /// <summary>
        /// Saved because the profile test replaces the shared Player1Profile.
        /// </summary>
        private readonly Profile m_profile = Profile.Player1Profile;
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) gives each test instance its own
        /// folder.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "sfd_settings_" + Guid.NewGuid().ToString("N"));

        public SettingsTests(GameDataFixture data)
        {
            m_game = data.Game;
            // This test's own user folder: config.ini, profile and custom languages
            Directory.CreateDirectory(m_folder);
            Constants.Paths.SFDUserDataPath = m_folder;
            Constants.Paths.ProfilePath = Path.Combine(m_folder, "Profile");
            Constants.Paths.ContentCustomLanguagePath = Path.Combine(m_folder, "Language");
            // Loaded only after the three paths are redirected, so the config comes from the
            // temporary folder and not the real one.
            SFDConfig.LoadConfig();
            // Resets the bindings so that a key rebound by another test does not carry into this
            // one.
            VirtualKeyboard.LoadDefaultKeys();
        }

        public void Dispose()
        {
            Constants.Paths.SFDUserDataPath = m_userDataPath;
            Constants.Paths.ProfilePath = m_profilePath;
            Constants.Paths.ContentCustomLanguagePath = m_customLanguagePath;
            Profile.Player1Profile = m_profile;
            LanguageHelper.SELECTED_LANGUAGE = LanguageHelper.DEFAULT_LANGUAGE;
            // Same order as a start: config first, then Constants.Load, then languages and keys,
            // so the restored state matches the real files.
            SFDConfig.LoadConfig();
            Constants.Load(m_game);
            LanguageFileTranslator.Load();
            LanguageHelper.Load();
            VirtualKeyboard.LoadDefaultKeys();
            // Recursive delete removes config.ini and the Profile and Language subfolders the
            // tests wrote.
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Concrete parent panel whose only job is to call OpenSubPanel on the panel under test.
        /// </summary>
        private class HostPanel : Panel
        {
            public HostPanel() : base("host", 500, 500) { }
        }

        private static T Field<T>(object owner, string name)
        {
            // If the name is misspelled, GetField returns null and GetValue throws
            // NullReferenceException. A wrong T makes the cast throw InvalidCastException.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        [Fact]
        public void TutorialMapIsOfficialAndItsStartupAndAreaTriggersShowThePopups()
        {
            MapInfo tutorial = MapHandler.GetTutorialMap();
            Assert.NotNull(tutorial);
            GameWorld world = MapHandler.Load(tutorial, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
            // Cleared before PrepareAfterLoading, so a visible popup afterwards can only come from
            // the map's own startup trigger.
            PopupMessage.ClearAndHide();
            world.PrepareAfterLoading(null);
            // One frame at 60 fps, 1000/60 ≈ 16.67 ms, passed as both time arguments.
            world.Update(1000f / 60f, 1000f / 60f, true, true);

            Assert.True(PopupMessage.Visible);
            // m_text is a private static field, so it is read with GetValue(null).
            Assert.StartsWith("Welcome to the training mission", (string)typeof(PopupMessage).GetField("m_text", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));

            // a player entering the first area trigger brings up the next lesson
            ObjectData area = world.StaticObjects.Values.Where(o => o is SFD.Objects.ObjectAreaTrigger).OrderBy(o => o.GetWorldPosition().X).First();
            // The player is spawned at the leftmost area trigger's position so that it starts
            // inside that trigger.
            world.CreatePlayer(new SpawnObjectInformation(world.IDCounter.NextObjectData("PLAYER"), area.GetWorldPosition()), new Profile(), Team.Independent);
            // Five frames give the trigger time to register the player and replace the popup text.
            for (int i = 0; i < 5; i++)
            {
                world.Update(1000f / 60f, 1000f / 60f, true, true);
            }
            Assert.StartsWith("Press UP to jump", (string)typeof(PopupMessage).GetField("m_text", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            world.Dispose();
            // Clears the static popup so its state does not leak into later tests.
            PopupMessage.ClearAndHide();
        }

        [Fact]
        public void KeyReboundInKeyBindPanelIsSavedAndReadBackForTheNextMatch()
        {
            HostPanel host = new HostPanel();
            KeyBindPanel panel = new KeyBindPanel();
            host.OpenSubPanel(panel);
            // The index of the Right binding in BindedKeys[1] is reused to pick the matching item
            // in p1Keys and, later, the binding to check.
            int right = VirtualKeyboard.BindedKeys[1].FindIndex(k => k.PhysicalKeyValue == (int)Keys.Right);
            KeyBindMenuItem item = Field<KeyBindMenuItem[]>(panel, "p1Keys")[right];
            // The item is chosen first, and the following KeyPress then supplies its new key.
            item.ChooseEvent(item);
            item.KeyPress(Keys.L);
            panel.ok(null);

            Assert.Contains("K_AIM_RUN_RIGHT=L", File.ReadAllLines(Path.Combine(m_folder, "config.ini")));
            // The in-memory binding is set back to Right so the next assert can only pass if L is
            // read from config.ini.
            VirtualKeyboard.BindedKeys[1][right].PhysicalKeyValue = (int)Keys.Right;
            SFDConfig.LoadConfig();
            VirtualKeyboard.LoadDefaultKeys();
            Assert.Equal((int)Keys.L, VirtualKeyboard.BindedKeys[1][right].PhysicalKeyValue);

            // a config.ini without bindings for the other keys: each falls back to its own key, no two actions share one
            File.WriteAllLines(Path.Combine(m_folder, "config.ini"), VirtualKeyboard.BindedKeys[0].Select(k => k.KeyCodeName + "="));
            // Every action is written with an empty value. Distinct then counts unique keys: if
            // two actions fell back to the same key, the count would be one less than the number
            // of actions.
            SFDConfig.LoadConfig();
            VirtualKeyboard.LoadDefaultKeys();
            Assert.Equal(VirtualKeyboard.BindedKeys[0].Count, VirtualKeyboard.BindedKeys[0].Select(k => k.PhysicalKeyValue).Distinct().Count());
        }

        [Fact]
        public void ProfileCustomizedInThePanelIsSavedAndLoadedAtTheNextStart()
        {
            // A fresh profile, so the panel does not start from another test's values.
            Profile.Player1Profile = new Profile();
            HostPanel host = new HostPanel();
            ProfileCustomizationPanel panel = new ProfileCustomizationPanel();
            host.OpenSubPanel(panel);
            Field<MenuItemText>(panel, "m_menuItemName").SetValue("Trainee");
            Field<MenuItemDropdown>(panel, "m_menuItemSex").SetValue(1);
            // The preview player takes the new gender as soon as the dropdown changes, before
            // anything is saved.
            Assert.Equal(Player.GenderType.Female, Field<Player>(panel, "m_previewPlayer").Gender);
            // ok is non-public, so it is invoked by reflection with its single argument set to
            // null.
            typeof(ProfileCustomizationPanel).GetMethod("ok", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null });

            // The profile must land under the redirected ProfilePath, not the real one.
            Assert.True(File.Exists(Path.Combine(Constants.Paths.ProfilePath, "profile.sfdp")));
            Profile loaded = Profile.Load();
            Assert.Equal("Trainee", loaded.Name);
            Assert.Equal(Player.GenderType.Female, loaded.Gender);
        }

        [Fact]
        public void LanguageChosenInTheSettingsIsSavedAndUsedAtTheNextStart()
        {
            Directory.CreateDirectory(Constants.Paths.ContentCustomLanguagePath);
            // A minimal custom language that defines only button.hostGame.
            File.WriteAllText(Path.Combine(Constants.Paths.ContentCustomLanguagePath, "language_testish.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Texts name=\"Testish\">\n   <Text id=\"button.hostGame\">Vara vard</Text>\n</Texts>\n");
            LanguageFileTranslator.Load();
            Assert.Equal(new[] { "Default", "Testish" }, LanguageFileTranslator.ListLanguageNames());

            LanguageHelper.SELECTED_LANGUAGE = "Testish";
            SFDConfig.SaveConfig(SFDConfigSaveMode.Settings);
            // Reset in memory, so the later assert only passes if the saved config restores
            // Testish.
            LanguageHelper.SELECTED_LANGUAGE = LanguageHelper.DEFAULT_LANGUAGE;

            // The start: GameSFD's constructor reads the config, then the languages
            SFDConfig.LoadConfig();
            LanguageFileTranslator.Load();
            LanguageHelper.Load();
            Assert.Equal("Testish", LanguageHelper.SELECTED_LANGUAGE);
            Assert.Equal("Vara vard", LanguageHelper.GetText("button.hostGame"));
            // button.back is missing from Testish, so its text falls back to the default language.
            Assert.Equal("Back", LanguageHelper.GetText("button.back"));
        }

        [Fact]
        public void HostGameOptionsAreSavedToConfigAndShownByTheNextHostGamePanel()
        {
            HostPanel host = new HostPanel();
            HostGamePanel panel = new HostGamePanel(true, true);
            host.OpenSubPanel(panel);
            int lastMap = Field<List<MapInfo>>(panel, "m_officialMaps").Count - 1;
            Field<MenuItemDropdown>(panel, "m_menuItemMaps").SetValue(lastMap);
            // Dropdown index 2 is saved as HOST_GAME_OPEN_SLOTS=3, as asserted below.
            Field<MenuItemDropdown>(panel, "m_menuItemOpenSlots").SetValue(2);
            Field<MenuItemDropdown>(panel, "m_menuItemMapRotationInterval").SetValue(4);
            // Index 1 of this dropdown is saved as HOST_GAME_TIME_LIMIT_ENABLED=0.
            Field<MenuItemDropdown>(panel, "m_menuItemTimeLimitActive").SetValue(1);
            Field<MenuItemTime>(panel, "m_menuItemTimeLimit").Value = TimeSpan.FromSeconds(90);
            Field<MenuItemDropdown>(panel, "m_menuItemSuddenDeathEnabled").SetValue(1);
            Field<MenuItemDropdown>(panel, "m_menuItemEvenTeams").SetValue(1);
            Field<MenuItemDropdown>(panel, "m_menuItemKickAFKActive").SetValue(0);
            // Back keeps the options as well as Host does
            panel.KeyPress(Keys.Escape);
            // Escape leaves the panel without starting a server, yet the options are still
            // written.
            Assert.Null(m_game.Server);

            string[] config = File.ReadAllLines(Path.Combine(m_folder, "config.ini"));
            Assert.Contains("HOST_GAME_TIME_LIMIT_ENABLED=0", config);
            Assert.Contains("HOST_GAME_TIME_LIMIT_SECONDS=90", config);
            Assert.Contains("HOST_GAME_OPEN_SLOTS=3", config);

            // The next start reads the config (SFDConfig, then Constants.Load) and the next HostGamePanel starts from it
            Constants.HOST_GAME_MAP_GUID = Constants.HOST_GAME_MAP_NAME = "";
            Constants.HOST_GAME_OPEN_SLOTS = 8;
            Constants.HOST_GAME_MAP_ROTATION_INTERVAL = 3;
            Constants.HOST_GAME_TIME_LIMIT_ENABLED = true;
            Constants.HOST_GAME_TIME_LIMIT_SECONDS = 180;
            Constants.HOST_GAME_TIME_SUDDEN_DEATH = true;
            Constants.HOST_GAME_EVEN_TEAMS = true;
            Constants.HOST_GAME_KICK_AFK_ENABLED = false;
            SFDConfig.LoadConfig();
            Constants.Load(m_game);
            panel = new HostGamePanel(true, true);
            host.OpenSubPanel(panel);
            Assert.Equal(lastMap, Field<MenuItemDropdown>(panel, "m_menuItemMaps").ValueId);
            Assert.Equal(2, Field<MenuItemDropdown>(panel, "m_menuItemOpenSlots").ValueId);
            Assert.Equal(4, Field<MenuItemDropdown>(panel, "m_menuItemMapRotationInterval").ValueId);
            Assert.Equal(1, Field<MenuItemDropdown>(panel, "m_menuItemTimeLimitActive").ValueId);
            Assert.Equal(TimeSpan.FromSeconds(90), Field<MenuItemTime>(panel, "m_menuItemTimeLimit").Value);
            Assert.Equal(1, Field<MenuItemDropdown>(panel, "m_menuItemSuddenDeathEnabled").ValueId);
            Assert.Equal(1, Field<MenuItemDropdown>(panel, "m_menuItemEvenTeams").ValueId);
            Assert.Equal(0, Field<MenuItemDropdown>(panel, "m_menuItemKickAFKActive").ValueId);

            // the options fill more than the panel: a click at the foot of the menu's scroll bar scrolls it to its end
            Menu menu = Field<List<Element>>(panel, "members").OfType<Menu>().Single();
            Microsoft.Xna.Framework.Rectangle bar = Field<ScrollBar>(menu, "scrollBar").Area;
            // The click runs on a background thread, so a click that never returns fails the Join
            // after 5 seconds instead of hanging the run. The point is two pixels above the bar's
            // bottom edge.
            System.Threading.Thread click = new System.Threading.Thread(() => menu.MouseClick(new Microsoft.Xna.Framework.Rectangle(bar.X + 1, bar.Bottom - 2, 1, 1))) { IsBackground = true };
            click.Start();
            Assert.True(click.Join(5000), "the click returns");
            // topItemId above 0 means the menu no longer starts at its first item.
            Assert.True(Field<int>(menu, "topItemId") > 0);
            panel.KeyPress(Keys.Escape);
        }

        [Fact]
        public void UserFoldersAreCreatedUnderAHomeFolderWithADotInItsName()
        {
            // as Constants.Paths.SetupPaths creates them under the user's home, e.g. /home/john.doe
            string profilePath = Path.Combine(m_folder, "john.doe", "Superfighters Deluxe", "Profile");
            // Creates the whole nested path in one call, including a parent folder whose name
            // contains a dot.
            Constants.Paths.CreateDirectory(profilePath);
            Assert.True(Directory.Exists(profilePath));
        }
    }
}
