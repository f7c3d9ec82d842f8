using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using SFD.MenuControls;
using Xunit;

namespace SFD.Tests
{
    // Tutorial, key binds, profile customisation and language choice (issue 19): the panels' own code, the files they write, and the start reading them back.
    [Collection("Game data")]
    public class SettingsTests : IDisposable
    {
        private readonly GameSFD m_game;
        private readonly string m_userDataPath = Constants.Paths.SFDUserDataPath;
        private readonly string m_profilePath = Constants.Paths.ProfilePath;
        private readonly string m_customLanguagePath = Constants.Paths.ContentCustomLanguagePath;
        private readonly Profile m_profile = Profile.Player1Profile;
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "sfd_settings_" + Guid.NewGuid().ToString("N"));

        public SettingsTests(GameDataFixture data)
        {
            m_game = data.Game;
            // This test's own user folder: config.ini, profile and custom languages
            Directory.CreateDirectory(m_folder);
            Constants.Paths.SFDUserDataPath = m_folder;
            Constants.Paths.ProfilePath = Path.Combine(m_folder, "Profile");
            Constants.Paths.ContentCustomLanguagePath = Path.Combine(m_folder, "Language");
            SFDConfig.LoadConfig();
            VirtualKeyboard.LoadDefaultKeys();
        }

        public void Dispose()
        {
            Constants.Paths.SFDUserDataPath = m_userDataPath;
            Constants.Paths.ProfilePath = m_profilePath;
            Constants.Paths.ContentCustomLanguagePath = m_customLanguagePath;
            Profile.Player1Profile = m_profile;
            LanguageHelper.SELECTED_LANGUAGE = LanguageHelper.DEFAULT_LANGUAGE;
            SFDConfig.LoadConfig();
            LanguageFileTranslator.Load();
            LanguageHelper.Load();
            VirtualKeyboard.LoadDefaultKeys();
            Directory.Delete(m_folder, true);
        }

        private class HostPanel : Panel
        {
            public HostPanel() : base("host", 500, 500) { }
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        [Fact]
        public void TutorialMapIsOfficialAndItsStartupAndAreaTriggersShowThePopups()
        {
            MapInfo tutorial = MapHandler.GetTutorialMap();
            Assert.NotNull(tutorial);
            GameWorld world = MapHandler.Load(tutorial, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
            PopupMessage.ClearAndHide();
            world.PrepareAfterLoading(null);
            world.Update(1000f / 60f, 1000f / 60f, true, true);

            Assert.True(PopupMessage.Visible);
            Assert.StartsWith("Welcome to the training mission", (string)typeof(PopupMessage).GetField("m_text", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));

            // a player entering the first area trigger brings up the next lesson
            ObjectData area = world.StaticObjects.Values.Where(o => o is SFD.Objects.ObjectAreaTrigger).OrderBy(o => o.GetWorldPosition().X).First();
            world.CreatePlayer(new SpawnObjectInformation(world.IDCounter.NextObjectData("PLAYER"), area.GetWorldPosition()), new Profile(), Team.Independent);
            for (int i = 0; i < 5; i++)
            {
                world.Update(1000f / 60f, 1000f / 60f, true, true);
            }
            Assert.StartsWith("Press UP to jump", (string)typeof(PopupMessage).GetField("m_text", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            world.Dispose();
            PopupMessage.ClearAndHide();
        }

        [Fact]
        public void KeyReboundInKeyBindPanelIsSavedAndReadBackForTheNextMatch()
        {
            HostPanel host = new HostPanel();
            KeyBindPanel panel = new KeyBindPanel();
            host.OpenSubPanel(panel);
            int right = VirtualKeyboard.BindedKeys[1].FindIndex(k => k.PhysicalKeyValue == (int)Keys.Right);
            KeyBindMenuItem item = Field<KeyBindMenuItem[]>(panel, "p1Keys")[right];
            item.ChooseEvent(item);
            item.KeyPress(Keys.L);
            panel.ok(null);

            Assert.Contains("K_AIM_RUN_RIGHT=L", File.ReadAllLines(Path.Combine(m_folder, "config.ini")));
            VirtualKeyboard.BindedKeys[1][right].PhysicalKeyValue = (int)Keys.Right;
            SFDConfig.LoadConfig();
            VirtualKeyboard.LoadDefaultKeys();
            Assert.Equal((int)Keys.L, VirtualKeyboard.BindedKeys[1][right].PhysicalKeyValue);
        }

        [Fact]
        public void ProfileCustomizedInThePanelIsSavedAndLoadedAtTheNextStart()
        {
            Profile.Player1Profile = new Profile();
            HostPanel host = new HostPanel();
            ProfileCustomizationPanel panel = new ProfileCustomizationPanel();
            host.OpenSubPanel(panel);
            Field<MenuItemText>(panel, "m_menuItemName").SetValue("Trainee");
            Field<MenuItemDropdown>(panel, "m_menuItemSex").SetValue(1);
            Assert.Equal(Player.GenderType.Female, Field<Player>(panel, "m_previewPlayer").Gender);
            typeof(ProfileCustomizationPanel).GetMethod("ok", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null });

            Assert.True(File.Exists(Path.Combine(Constants.Paths.ProfilePath, "profile.sfdp")));
            Profile loaded = Profile.Load();
            Assert.Equal("Trainee", loaded.Name);
            Assert.Equal(Player.GenderType.Female, loaded.Gender);
        }

        [Fact]
        public void LanguageChosenInTheSettingsIsSavedAndUsedAtTheNextStart()
        {
            Directory.CreateDirectory(Constants.Paths.ContentCustomLanguagePath);
            File.WriteAllText(Path.Combine(Constants.Paths.ContentCustomLanguagePath, "language_testish.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Texts name=\"Testish\">\n   <Text id=\"button.hostGame\">Vara vard</Text>\n</Texts>\n");
            LanguageFileTranslator.Load();
            Assert.Equal(new[] { "Default", "Testish" }, LanguageFileTranslator.ListLanguageNames());

            LanguageHelper.SELECTED_LANGUAGE = "Testish";
            SFDConfig.SaveConfig(SFDConfigSaveMode.Settings);
            LanguageHelper.SELECTED_LANGUAGE = LanguageHelper.DEFAULT_LANGUAGE;

            // The start: GameSFD's constructor reads the config, then the languages
            SFDConfig.LoadConfig();
            LanguageFileTranslator.Load();
            LanguageHelper.Load();
            Assert.Equal("Testish", LanguageHelper.SELECTED_LANGUAGE);
            Assert.Equal("Vara vard", LanguageHelper.GetText("button.hostGame"));
            Assert.Equal("Back", LanguageHelper.GetText("button.back"));
        }
    }
}
