/*
 * Performs the game's one-time startup loading as an IState. Load fills the global settings,
 * textures, databases, sounds, config values and player profile in a fixed order, showing a
 * localized loading message before each group and returning early whenever GameSFD.Closing is set.
 * m_isLoaded is set only as the last step of Load, and Update moves the game to the main menu on
 * the first update after that. Activate shuts down any server and client under the lobby lock and
 * starts the title music. Every draw hook is switched off, so this state draws nothing itself.
 */
using System;
using System.Runtime.CompilerServices;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SFD;
using SFD.CollisionGroups;
using SFD.Effects;
using SFD.GUI;
using SFD.Materials;
using SFD.Projectiles;
using SFD.Tiles;
using SFD.Weapons;

namespace SFD.States
{
    public class StateLoading : IState
    {
        /// <summary>
        /// Each of these three helpers reads the static GameSFD.Handle on every access rather than
        /// going through m_game.
        /// </summary>
        private ContentManager m_content
        {
            get { return GameSFD.Handle.Content; }
        }

        private SpriteBatch m_spriteBatch
        {
            get { return GameSFD.Handle.m_spriteBatch; }
        }

        private GraphicsDevice m_graphicsDevice
        {
            get { return GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice; }
        }

        private GameSFD m_game;
        /// <summary>
        /// Only the final statement of Load sets this flag. Any early return taken because the game
        /// is closing leaves it false, so Update never switches state in that case.
        /// </summary>
        private bool m_isLoaded;

        public GameWorld GetActiveGameWorld()
        {
            // No world exists while loading, so callers always get null from this state.
            return null;
        }

        public StateLoading(GameSFD game)
        { 
            m_isLoaded = false;
            m_game = game;
        }

        public void KeyPress(Keys key)
        {	
        }
        
        public void MouseClick(Rectangle mouseSelection)
        {	
        }

		public void MouseMove(Point currentLocation, Point previouslyLocation)
        {	
        }

        public void Update(double elapsedGameTime, bool isRunningSlowly)
        {		
            // Update polls the flag each frame, so the switch to the main menu happens on the
            // first update after Load has finished.
            if (m_isLoaded == true)
            {
                m_game.ChangeState(State.MainMenu);
            }
        }

        public void DrawBefore(double elapsedGameTime, bool isRunningSlowly)
        {
        }

        /// <summary>
        /// Each DoDraw* method returns false, which disables the matching Draw* pass for this
        /// state.
        /// </summary>
        public bool DoDrawBefore()
        {
            return false;
        }

        public void DrawNE(double elapsedGameTime, bool isRunningSlowly)
        { 
        }

        public bool DoDrawNE()
        {
            return false;
        }

        public void DrawWE(double elapsedGameTime, bool isRunningSlowly)
        {		
        }

        public bool DoDrawWE()
        {
            return false;
        }

        public void DrawAfter(double elapsedGameTime, bool isRunningSlowly)
        { 
        }

        public bool DoDrawAfter()
        {
            return false;
        }

        public void Deactivate()
        {	
        }

        public void Activate()
        { 
            // Both Server and Client are shut down and cleared while holding
            // Constants.LobbySettingUpObject. StateMainMenu.Activate takes the same lock for the
            // same teardown.
            lock (Constants.LobbySettingUpObject)
            {
                if (m_game.Server != null)
                {
                    m_game.Server.Shutdown();
                }
                m_game.Server = null;
                if (m_game.Client != null)
                {
                    m_game.Client.Shutdown();
                }
                m_game.Client = null;
            }

            // The title music is not started once the game is closing.
            if (!GameSFD.Closing)
            {
                TitleMusic.Play();
            }

            // The title song is set to play only once.
            MediaPlayer.IsRepeating = false;

            // A full collection is forced right after the network objects are released.
            GC.Collect();
        }

        public void PositionElements()
        {
        }
			
		public bool IsLoaded()
		{
			return m_isLoaded;
		}
		
        /// <summary>
        /// Returning false reports that no loading screen should be shown for this state.
        /// </summary>
        public bool ShowLoading
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Steps run strictly in sequence on the caller's thread. GameplayTips.Initialize runs
        /// after Constants.Load, which comes before it. The menu setup runs only after both texture
        /// steps. TextIcons looks up textures by name near the end, after Textures.LoadingDone.
        /// </summary>
        public void Load(ref LoadState loadingState)
        {	
            ConsoleOutput.Load(m_game);

            PopupMessage.ClearAndHide();

            GameSFD.Handle.LoadLogoSmall();

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.settings"));
            Constants.Load(m_game);

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.controls"));
            VirtualKeyboard.LoadDefaultKeys();

            GameplayTips.Initialize(Constants.Font1);
            GameplayTips.SetTip(GameplayTips.Tip.Random);

            Camera.Initialize();

            GameChat.InitializeKeys();
            GameplayTips.InitializeKeys();
            Camera.InitializeKeys();
            GameSFD.InitializeKeys();
            GameMenu.InitializeKeys();

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.animations"));
            Animations.Load(m_game);

            // Each Closing check returns without setting m_isLoaded, so a partly finished load is
            // never reported as done.
            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.textures"));
            Textures.Load();

            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.textures"));
            Constants.LoadTextures(m_game);

            if (GameSFD.Closing)
            {
                return;
            }

            GameSFD.Handle.GameMenu.SetupMenu();

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.chat"));
            GameChat.Initialize();

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.colors"));
            ColorDatabase.Load(m_game);

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.colors"));
            ColorPaletteDatabase.Load(m_game);

            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.effects"));
            EffectAnimations.Load();

            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.effects"));
            EffectHandler.Load(m_game);

            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.effects"));
            FilmGrain.Load(m_game);

            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.collisiongroups"));
            CollisionGroupDatabase.Load(m_game);

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.projectiles"));
            ProjectileDatabase.Load(m_game);

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.materials"));
            MaterialDatabase.Load(m_game);

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.weapons"));
            WeaponDatabase.Load(m_game);
             
            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.tiles"));
            TileDatabase.Load(m_game);

            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.tiles"));
            ObjectProperties.Load();

            // This English text is shown and then at once replaced by the localized text on the
            // next line.
            m_game.ShowLoadingText("Loading Equipment...");

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.equipment"));
            Items.Load(m_game);

            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.sounds"));
            // If the title song fails to load for any reason, TitleMusic.Unavailabe is set and
            // loading continues without music.
            try
            {
                TitleMusic.Song = m_game.Content.Load<Song>(Constants.Paths.BuildContentRelativeAssetPath(@"Data\Sounds\Music\", "Title"));
            }
            catch
            {
                TitleMusic.Unavailabe = true;
            }
 
            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.sounds"));
            SoundHandler.Load(m_game);

            if (GameSFD.Closing)
            {
                return;
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.sounds"));
            SoundHandler.Start();

            m_game.ShowLoadingText(LanguageHelper.GetText("loading"));

            SFDLogo.Load(m_game);

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.settings"));
            // The current field value is passed as the default, and the result is written back
            // into the same field through out.
            SFDConfig.GetValueInt("PORT", Constants.NET.HOST_PORT, out Constants.NET.HOST_PORT);
            SFDConfig.GetValueString("ONLINE_SERVICES_URL", SFDOnlineServices.SFDServices.ServiceUrl, out SFDOnlineServices.SFDServices.ServiceUrl);

            // Any nonzero config value turns UPnP on; for example, 2 gives true and 0 gives false.
            // The default passed in is the current setting as 1 or 0.
            int AP = 0;
            SFDConfig.GetValueInt("AUTOMATIC_PORT_FORWARDING", Constants.NET.USE_UPNP ? 1 : 0, out AP);
            if (AP != 0)
            {
                Constants.NET.USE_UPNP = true;
            }
            else
            {
                Constants.NET.USE_UPNP = false;
            }

            Cheat.User.Reset();
            Cheat.World.Reset();

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.profile"));
            // A missing profile is replaced by a new one that is saved at once. A profile that
            // fails to load is reported, then replaced by a new one that is also saved. A failed
            // save is only reported, so both failure paths still leave a fresh Profile assigned.
            if (Profile.Exist() == false)
            {
                Profile.Player1Profile = new Profile();
                try
                {
                    Profile.Save(Profile.Player1Profile);
                }
                catch (Exception)
                {
                    MessageStack.Show(LanguageHelper.GetText("error.createprofilefile"), MessageStackType.Error);
                }
            }
            else
            {
                try
                {
                    Profile.Player1Profile = Profile.Load();
                }
                catch
                {
                    MessageStack.Show(LanguageHelper.GetText("error.loadprofilefile"), MessageStackType.Error);
                    Profile.Player1Profile = new Profile();
                    try
                    {
                        Profile.Save(Profile.Player1Profile);
                    }
                    catch (Exception)
                    {
                        MessageStack.Show(LanguageHelper.GetText("error.createprofilefile"), MessageStackType.Error);
                    }
                }
            }

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.finalizing"));
            Pinging.Initialize();

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.finalizing"));
            MapHandler.LoadMapInformation(m_game);

            Textures.LoadingDone();

            TextIcons.Init();
            // These register the keys TEAM_0 to TEAM_5, where TEAM_5 maps to the TeamIconS
            // texture. VOTE_0 and VOTE_1 map to the unchecked and checked vote boxes.
            TextIcons.Add("TEAM_" + 0.ToString(), Textures.GetTexture("TeamIcon0"));
            TextIcons.Add("TEAM_" + 1.ToString(), Textures.GetTexture("TeamIcon1"));
            TextIcons.Add("TEAM_" + 2.ToString(), Textures.GetTexture("TeamIcon2"));
            TextIcons.Add("TEAM_" + 3.ToString(), Textures.GetTexture("TeamIcon3"));
            TextIcons.Add("TEAM_" + 4.ToString(), Textures.GetTexture("TeamIcon4"));
            TextIcons.Add("TEAM_" + 5.ToString(), Textures.GetTexture("TeamIconS"));

            TextIcons.Add("VOTE_" + 0.ToString(), Textures.GetTexture("VoteBox"));
            TextIcons.Add("VOTE_" + 1.ToString(), Textures.GetTexture("VoteBoxChecked"));

            m_game.ShowLoadingText(LanguageHelper.GetText("loading.finalizing"));

            // This is reached only when no Closing check returned early; Update then changes the
            // state.
            m_isLoaded = true;
        }

        /// <summary>
        /// Deactivate is empty here, so Dispose in effect releases the global Constants and Items
        /// resources.
        /// </summary>
        public void Dispose()
        {
            Deactivate();
            Constants.Dispose();
            Items.Dispose();
        }

        /// <summary>
        /// Closing needs no handling while this state is active.
        /// </summary>
        public void GameClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        { 
        }
    }
}
