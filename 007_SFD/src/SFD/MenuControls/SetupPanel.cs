/*
 * Settings panel that builds graphics, sound, network, controls and language items from the
 * current global settings. Field initializers capture the original values when the panel is
 * created. Most change handlers write straight into Constants, LanguageHelper or GameSFD, so
 * changes take effect while the panel is open. Host port and UPnP are held locally and only
 * written on Done, which also saves the config. Back or Escape opens a yes/no confirmation. Yes
 * restores the captured originals and closes the panel. The network and language items are added
 * only when the game is in the MainMenu state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System;
namespace SFD.MenuControls
{
    public class SetupPanel : Panel
    {
        /// <summary>
        /// Originals captured at construction. doCancel uses them to undo the live changes.
        /// </summary>
        private Point m_originalResolution = new Point(GameSFD.WIDTH, GameSFD.HEIGHT);
        private FullscreenMode m_originalFullscreenMode = GameSFD.FULLSCREEN;
        private float m_originalAmbientVolume = Constants.AMBIENT_VOLUME;
        private float m_originalMusicVolume = Constants.MUSIC_VOLUME;
        private float m_originalSoundVolume = Constants.SOUND_VOLUME;
        private int m_originalVSYNC = Constants.VSYNC;

        /// <summary>
        /// Working values for settings that are applied later: fullscreen mode is passed with each
        /// graphics-mode change, and UPnP is written only in ok.
        /// </summary>
        private FullscreenMode m_currentFullscreenMode = GameSFD.FULLSCREEN;
        private bool m_currentUseUPnP = Constants.NET.USE_UPNP;
        /// <summary>
        /// Used only for the port field's initial text. ok parses the field's text instead.
        /// </summary>
        private int m_currentHostPort = Constants.NET.HOST_PORT;

        private bool m_originalEnableWeather = Constants.ENABLE_WEATHER;
        private bool m_originalEnableFarBG = Constants.ENABLE_FARBG;
        private int m_originalEffectLevel = Constants.EFFECT_LEVEL;
        private string m_originalSelectedLanguage = LanguageHelper.SELECTED_LANGUAGE;

        private MenuItemDropdown m_menuItemResolutions;
        private MenuItemDropdown m_menuItemFullscreen;
        private MenuItemDropdown m_menuItemWeather;
        private MenuItemDropdown m_menuItemFarBG;
        private MenuItemDropdown m_menuItemEffectLevel;
        private MenuItemDropdown m_menuItemUseUPnP;
        private MenuItemDropdown m_menuItemVSYNC;
        private MenuItemDropdown m_menuItemSelectedLanguage;
        private MenuItemSlider m_menuItemSound;
        private MenuItemSlider m_menuItemMusic;
        private MenuItemSlider m_menuItemAmbient;
        private MenuItemText m_menuItemPort;

        private List<string> m_selectableLanguages;
        /// <summary>
        /// Set when the chosen language differs from the one active when the panel opened. ok uses
        /// it to show a restart notice.
        /// </summary>
        private bool m_languageChanged;

        public SetupPanel()
            : base(LanguageHelper.GetText("menu.settings"), 500, 500)
        {
            // Builds "WxH" labels from the available display resolutions and picks the entry
            // matching the current size. For example, with current size 1920x1080 and list
            // [1280x720, 1920x1080], startIndex is 1. With no match it stays 0.
            string[] displayResolutions = new string[GameSFD.Handle.m_availableDisplayResolutions.Count];
            int startIndex = 0;
            for (int i = 0; i < GameSFD.Handle.m_availableDisplayResolutions.Count; i++)
            {
                int width = GameSFD.Handle.m_availableDisplayResolutions[i].X;
                int height = GameSFD.Handle.m_availableDisplayResolutions[i].Y;
                displayResolutions[i] = string.Format("{0}x{1}", width, height);
                if (width == m_originalResolution.X && height == m_originalResolution.Y)
                {
                    startIndex = i;
                }
            }
            m_menuItemResolutions = new MenuItemDropdown(LanguageHelper.GetText("menu.settings.resolution"), displayResolutions);
            m_menuItemResolutions.SetStartValue(startIndex);
            m_menuItemResolutions.ValueChangedEvent += new MenuItemValueChangedEvent(ItemResolutions_SelectedIndexChangedEvent);

            m_menuItemPort = new MenuItemText(LanguageHelper.GetText("menu.settings.hostPort"), m_currentHostPort.ToString());
            m_menuItemPort.Tooltip = LanguageHelper.GetText("menu.settings.hostPort.tooltip");
            m_menuItemPort.TextValidationItem.TextValidationEvent += new TextValidationEvent(m_menuItemPort_TextValidation);
            m_menuItemPort.TextSetValidationItem.TextValidationEvent += new TextValidationEvent(m_menuItemPort_TextSetValidation);

            m_menuItemFullscreen = new MenuItemDropdown(LanguageHelper.GetText("menu.settings.fullscreen"), new string[] { LanguageHelper.GetText("menu.settings.fullscreen.exclusive"), LanguageHelper.GetText("menu.settings.fullscreen.borderless"), LanguageHelper.GetText("menu.settings.fullscreen.window") });
            // Dropdown order is exclusive = 0, borderless = 1, window = 2. The change handler
            // reverses this mapping.
            switch (this.m_currentFullscreenMode)
            {
                case FullscreenMode.ExclusiveFullscreen:
                    this.m_menuItemFullscreen.SetStartValue(0);
                    break;
                case FullscreenMode.FullscreenWindowBorderless:
                    this.m_menuItemFullscreen.SetStartValue(1);
                    break;
                case FullscreenMode.Window:
                    this.m_menuItemFullscreen.SetStartValue(2);
                    break;
            }
            this.m_menuItemFullscreen.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemFullscreen_ValueChangedEvent);

            this.m_menuItemWeather = new MenuItemDropdown(LanguageHelper.GetText("menu.settings.enableWeather"), new string[] { LanguageHelper.GetText("general.on"), LanguageHelper.GetText("general.off") });
            m_menuItemWeather.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemWeather_ValueChangedEvent);
            // Start value is set after the handler is attached.
            m_menuItemWeather.SetStartValue(Constants.ENABLE_WEATHER ? 0 : 1);//0 = ON, 1 = OFF

            //Language selection logic

            m_selectableLanguages = LanguageFileTranslator.ListLanguageNames();

            m_menuItemSelectedLanguage = new MenuItemDropdown(LanguageHelper.GetText("menu.settings.selectedlanguage"), m_selectableLanguages.ToArray());
            m_menuItemSelectedLanguage.Tooltip = LanguageHelper.GetText("menu.settings.selectedlanguage.tooltip");
            m_menuItemSelectedLanguage.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemSelectedLanguage_ValueChangedEvent);
            // IndexOf gives -1 for a language not in the list. Math.Max clamps that to the first
            // entry.
            m_menuItemSelectedLanguage.SetStartValue(Math.Max(m_selectableLanguages.IndexOf(m_originalSelectedLanguage), 0));

            m_menuItemFarBG = new MenuItemDropdown(LanguageHelper.GetText("menu.settings.enableFarBG"), new string[] { LanguageHelper.GetText("general.on"), LanguageHelper.GetText("general.off") });
            m_menuItemFarBG.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemFarBG_ValueChangedEvent);
            m_menuItemFarBG.SetStartValue(Constants.ENABLE_FARBG ? 0 : 1);//0 = ON, 1 = OFF

            m_menuItemEffectLevel = new MenuItemDropdown(LanguageHelper.GetText("menu.settings.effectLevel"), new string[] { LanguageHelper.GetText("menu.settings.effectLevel.low"), LanguageHelper.GetText("menu.settings.effectLevel.medium"), LanguageHelper.GetText("menu.settings.effectLevel.high") });
            m_menuItemEffectLevel.Tooltip = LanguageHelper.GetText("menu.settings.effectLevel.tooltip");
            m_menuItemEffectLevel.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemEffectLevel_ValueChangedEvent);
            // The dropdown is zero-based while EFFECT_LEVEL is not: levels 1, 2 and 3 map to
            // indexes 0, 1 and 2 (low, medium, high).
            m_menuItemEffectLevel.SetStartValue(Constants.EFFECT_LEVEL - 1);

            m_menuItemUseUPnP = new MenuItemDropdown(LanguageHelper.GetText("menu.settings.automaticPortForwarding"), new string[] { LanguageHelper.GetText("general.on"), LanguageHelper.GetText("general.off") });
            m_menuItemUseUPnP.Tooltip = LanguageHelper.GetText("menu.settings.automaticPortForwarding.tooltip");
            m_menuItemUseUPnP.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemUseUPnP_ValueChangedEvent);
            m_menuItemUseUPnP.SetStartValue((Constants.NET.USE_UPNP) ? 0 : 1);

            m_menuItemVSYNC = new MenuItemDropdown(LanguageHelper.GetText("menu.settings.enableVSYNC"), new string[] { LanguageHelper.GetText("general.on"), LanguageHelper.GetText("general.off") });
            m_menuItemVSYNC.Tooltip = LanguageHelper.GetText("menu.settings.enableVSYNC.tooltip");
            m_menuItemVSYNC.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemVSYNC_ValueChangedEvent);
            // VSYNC is stored as an int, with 1 meaning on.
            m_menuItemVSYNC.SetStartValue(Constants.VSYNC == 1 ? 0 : 1); //0 = ON, 1 = OFF

            //Sound
            m_menuItemSound = new MenuItemSlider(LanguageHelper.GetText("menu.settings.soundVolume"), Constants.SOUND_VOLUME_I, 0, 100, 1);
            m_menuItemSound.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemSound_ValueChangedEvent);

            m_menuItemMusic = new MenuItemSlider(LanguageHelper.GetText("menu.settings.musicVolume"), Constants.MUSIC_VOLUME_I, 0, 100, 1);
            m_menuItemMusic.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemMusic_ValueChangedEvent);

            m_menuItemAmbient = new MenuItemSlider(LanguageHelper.GetText("menu.settings.ambientVolume"), Constants.AMBIENT_VOLUME_I, 0, 100, 1);
            m_menuItemAmbient.ValueChangedEvent += new MenuItemValueChangedEvent(m_menuItemAmbient_ValueChangedEvent);

            List<MenuItem> menuItems = new List<MenuItem>();
            menuItems.Add(new MenuItemSeparator(LanguageHelper.GetText("menu.settings.group.graphics")));
            menuItems.Add(m_menuItemResolutions);
            menuItems.Add(m_menuItemFullscreen);
            menuItems.Add(m_menuItemVSYNC);
            menuItems.Add(m_menuItemWeather);
            menuItems.Add(m_menuItemFarBG);
            menuItems.Add(m_menuItemEffectLevel);

            menuItems.Add(new MenuItemSeparator(LanguageHelper.GetText("menu.settings.group.sound")));
            menuItems.Add(m_menuItemSound);
            menuItems.Add(m_menuItemMusic);
            menuItems.Add(m_menuItemAmbient);

            if (GameSFD.Handle.CurrentState == SFD.States.State.MainMenu)
            {
                menuItems.Add(new MenuItemSeparator(LanguageHelper.GetText("menu.settings.group.network")));
                menuItems.Add(m_menuItemPort);
                menuItems.Add(m_menuItemUseUPnP);
            }
            menuItems.Add(new MenuItemSeparator(LanguageHelper.GetText("menu.settings.group.controls")));
            menuItems.Add(new MenuItemButton(LanguageHelper.GetText("menu.settings.keyBindings"), new ControlEvents.ChooseEvent(controls)));
            if (GameSFD.Handle.CurrentState == SFD.States.State.MainMenu)
            {
                menuItems.Add(new MenuItemSeparator(LanguageHelper.GetText("menu.settings.group.misc")));
                menuItems.Add(m_menuItemSelectedLanguage);
            }
            menuItems.Add(new MenuItemSeparator(""));
            menuItems.Add(new MenuItemButton(LanguageHelper.GetText("button.done").ToUpper(), new ControlEvents.ChooseEvent(ok), "micon_ok"));
            menuItems.Add(new MenuItemButton(LanguageHelper.GetText("button.back").ToUpper(), new ControlEvents.ChooseEvent(cancel), "micon_cancel"));

            // Menu sits 50 pixels below the panel top, below the title area.
            Menu menu = new Menu(new Vector2(0, 50), this.Width, this.Height - 50, this, menuItems.ToArray());

            this.members.Add(menu);
            // Item 0 is the graphics separator, so index 1 selects the resolution dropdown.
            menu.SelectItem(1);
            this.SelectMember(0);
        }

        /// <summary>
        /// Full check of a port value: the text must parse as an int between 1 and 65535. Empty,
        /// non-numeric or overflowing text throws in int.Parse and is marked invalid. For example,
        /// "70000" parses but is over 65535.
        /// </summary>
        private void m_menuItemPort_TextSetValidation(string textToValidate, TextValidationEventArgs e)
        {
            try
            {
                int value = int.Parse(textToValidate);
                if (value <= 0 || value > 65535)
                {
                    e.Invalid = true;
                }
            }
            catch
            {
                e.Invalid = true;
            }
        }

        /// <summary>
        /// Check run while typing. More than 5 characters is rejected. Non-empty text goes through
        /// the range check. Every character must be an ASCII digit, which also rejects signs and
        /// spaces that int.Parse would accept: "+80" passes the range check but fails here. Empty
        /// text passes this check.
        /// </summary>
        private void m_menuItemPort_TextValidation(string textToValidate, TextValidationEventArgs e)
        {
            if (textToValidate.Length > 5)
            {
                e.Invalid = true;
                return;
            }
            if (textToValidate.Length > 0)
            {
                m_menuItemPort_TextSetValidation(textToValidate, e);
            }
            char[] characters = textToValidate.ToCharArray();
            for (int i = 0; i < characters.Length; i++)
            {
                char c = characters[i];
                if (c != '0' && c != '1' && c != '2' && c != '3' && c != '4' && c != '5' && c != '6' && c != '7' && c != '8' && c != '9')
                {
                    e.Invalid = true;
                    return;
                }
            }
        }

        private void m_menuItemUseUPnP_ValueChangedEvent(MenuItem sender)
        {
            if (this.m_menuItemUseUPnP.ValueId == 0)
            {
                this.m_currentUseUPnP = true;
                return;
            }
            this.m_currentUseUPnP = false;
        }

        /// <summary>
        /// Maps the dropdown index back to a FullscreenMode. It then reapplies the graphics mode
        /// through the resolution handler, so the new mode uses the selected resolution.
        /// </summary>
        private void m_menuItemFullscreen_ValueChangedEvent(MenuItem sender)
        {
            switch (this.m_menuItemFullscreen.ValueId)
            {
                case 0:
                    this.m_currentFullscreenMode = FullscreenMode.ExclusiveFullscreen;
                    break;
                case 1:
                    this.m_currentFullscreenMode = FullscreenMode.FullscreenWindowBorderless;
                    break;
                case 2:
                    this.m_currentFullscreenMode = FullscreenMode.Window;
                    break;
            }
            this.ItemResolutions_SelectedIndexChangedEvent(null);
        }

        private void m_menuItemSelectedLanguage_ValueChangedEvent(MenuItem sender)
        {
            // Index 0 sets the language to the empty string. Any other index uses that list
            // entry's name.
            if (m_menuItemSelectedLanguage.ValueId > 0)
            {
                LanguageHelper.SELECTED_LANGUAGE = m_selectableLanguages[m_menuItemSelectedLanguage.ValueId];
            }
            else
            {
                LanguageHelper.SELECTED_LANGUAGE = "";
            }
            m_languageChanged = LanguageHelper.SELECTED_LANGUAGE != m_originalSelectedLanguage;
        }

        private void m_menuItemWeather_ValueChangedEvent(MenuItem sender)
        {
            if (m_menuItemWeather.ValueId == 0)         Constants.ENABLE_WEATHER = true;
            else                                        Constants.ENABLE_WEATHER = false;

            // A running game world is told about the change. With no running state or world, only
            // the constant is updated.
            SFD.States.IState activeState = GameSFD.Handle.GetRunningState();
            if (activeState != null)
            {
                GameWorld activeGameWorld = activeState.GetActiveGameWorld();
                if (activeGameWorld != null)
                {
                    activeGameWorld.WeatherEnabledUpdated();
                }
            }
        }

        private void m_menuItemVSYNC_ValueChangedEvent(MenuItem sender)
        {
            if (this.m_menuItemVSYNC.ValueId == 0)
            {
                Constants.VSYNC = 1;
            }
            else
            {
                Constants.VSYNC = 0;
            }
            // Applied at once, not on Done.
            GameSFD.Handle.SetVSYNC(Constants.VSYNC == 1);
        }

        private void m_menuItemFarBG_ValueChangedEvent(MenuItem sender)
        {
            if (this.m_menuItemFarBG.ValueId == 0)  Constants.ENABLE_FARBG = true;
            else                                    Constants.ENABLE_FARBG = false;
        }

        private void m_menuItemEffectLevel_ValueChangedEvent(MenuItem sender)
        {
            Constants.EFFECT_LEVEL = m_menuItemEffectLevel.ValueId + 1;
        }

        private void m_menuItemSound_ValueChangedEvent(MenuItem sender)
        {
            Constants.SOUND_VOLUME_I = this.m_menuItemSound.Value;
        }

        private void m_menuItemMusic_ValueChangedEvent(MenuItem sender)
        {
            Constants.MUSIC_VOLUME_I = this.m_menuItemMusic.Value;
            // Also pushes Constants.MUSIC_VOLUME to the title music, which sound and ambient do
            // not do.
            TitleMusic.ChangeVolume(Constants.MUSIC_VOLUME);
        }

        private void m_menuItemAmbient_ValueChangedEvent(MenuItem sender)
        {
            Constants.AMBIENT_VOLUME_I = this.m_menuItemAmbient.Value;
        }

        private void ItemResolutions_SelectedIndexChangedEvent(MenuItem sender)
        {
            // Passes the dropdown index, not a width and height, together with the working
            // fullscreen mode. Both the resolution and fullscreen handlers end up here.
            GameSFD.Handle.SetGraphicsMode(this.m_menuItemResolutions.ValueId, m_currentFullscreenMode);
        }

        private void controls(object sender)
        {
            OpenSubPanel(new KeyBindPanel());
        }

        /// <summary>
        /// Commits the deferred network settings and saves the settings config. Other settings were
        /// already applied live.
        /// </summary>
        private void ok(object sender)
        {
            try
            {
                // A port that fails to parse leaves HOST_PORT unchanged.
                Constants.NET.HOST_PORT = int.Parse(m_menuItemPort.Value);
            }
            catch { }
            Constants.NET.USE_UPNP = this.m_currentUseUPnP;
            SFDConfig.SaveConfig(SFDConfigSaveMode.Settings);

            if (m_languageChanged)
            {
                MessageStack.Show(LanguageHelper.GetText("menu.settings.restartrequiredmessage"), MessageStackType.Information);
            }
            // Closes this panel through its parent.
            ParentPanel.CloseSubPanel();
        }

        /// <summary>
        /// Yes runs doCancel. No closes only the confirmation dialog and leaves the settings panel
        /// open.
        /// </summary>
        private void cancel(object sender)
        {
            OpenSubPanel(new ConfirmYesNoPanel(LanguageHelper.GetText("menu.settings.confirmcancel"), LanguageHelper.GetText("general.yes"), LanguageHelper.GetText("general.no"), new ControlEvents.ChooseEvent(doCancel), new ControlEvents.ChooseEvent(closeDialog)));
        }

        /// <summary>
        /// Restores the captured graphics, volume, weather, far-background, effect, language and
        /// VSYNC values. The graphics mode is queued by width and height for the next update
        /// instead of by dropdown index. Host port and UPnP need no undo because they are written
        /// only in ok.
        /// </summary>
        private void doCancel(object sender)
        {
            GameSFD.Handle.SetGraphicsModeNextUpdate(this.m_originalResolution.X, this.m_originalResolution.Y, this.m_originalFullscreenMode);
            Constants.MUSIC_VOLUME = this.m_originalMusicVolume;
            Constants.AMBIENT_VOLUME = this.m_originalAmbientVolume;
            Constants.SOUND_VOLUME = this.m_originalSoundVolume;
            Constants.ENABLE_WEATHER = m_originalEnableWeather;
            Constants.ENABLE_FARBG = m_originalEnableFarBG;
            Constants.EFFECT_LEVEL = m_originalEffectLevel;
            LanguageHelper.SELECTED_LANGUAGE = m_originalSelectedLanguage;
            TitleMusic.ChangeVolume(Constants.MUSIC_VOLUME);
            Constants.VSYNC = m_originalVSYNC;
            GameSFD.Handle.SetVSYNC(Constants.VSYNC == 1);
            ParentPanel.CloseSubPanel();
        }

        private void closeDialog(object sender)
        {
            CloseSubPanel();
        }

        /// <summary>
        /// Removes every handler attached in the constructor, including both port validators,
        /// before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            this.m_menuItemResolutions.ValueChangedEvent -= new MenuItemValueChangedEvent(this.ItemResolutions_SelectedIndexChangedEvent);
            this.m_menuItemUseUPnP.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemUseUPnP_ValueChangedEvent);
            this.m_menuItemFullscreen.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemFullscreen_ValueChangedEvent);
            this.m_menuItemWeather.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemWeather_ValueChangedEvent);
            this.m_menuItemVSYNC.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemVSYNC_ValueChangedEvent);
            this.m_menuItemFarBG.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemFarBG_ValueChangedEvent);
            this.m_menuItemEffectLevel.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemEffectLevel_ValueChangedEvent);
            this.m_menuItemSelectedLanguage.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemSelectedLanguage_ValueChangedEvent);

            this.m_menuItemSound.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemSound_ValueChangedEvent);
            this.m_menuItemMusic.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemMusic_ValueChangedEvent);
            this.m_menuItemAmbient.ValueChangedEvent -= new MenuItemValueChangedEvent(this.m_menuItemAmbient_ValueChangedEvent);

            this.m_menuItemPort.TextValidationItem.TextValidationEvent -= new TextValidationEvent(this.m_menuItemPort_TextValidation);
            this.m_menuItemPort.TextSetValidationItem.TextValidationEvent -= new TextValidationEvent(this.m_menuItemPort_TextSetValidation);
            base.Dispose();
        }

        public override void KeyPress(Keys key)
        {
            // Escape acts like Back only when no sub-panel such as the confirmation or key
            // bindings is open. Otherwise the key goes to the base Panel.
            if (subPanel == null && key == Keys.Escape)
            {
                cancel(null);
                return;
            }
            base.KeyPress(key);
        }
    } //SetupPanel
}
