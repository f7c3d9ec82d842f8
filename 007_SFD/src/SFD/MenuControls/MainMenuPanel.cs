/*
 * Shows the title screen: a borderless eight-item menu whose buttons open sub panels, change the
 * game state or exit, drawn over a tiled background with a pulsing logo. Constructing the panel
 * stops any lobby networking by shutting down and clearing both Server and Client under
 * Constants.LobbySettingUpObject. It then plays or stops the title music depending on whether the
 * game is closing. Textures are fetched in Initialize, so Draw relies on Initialize having run
 * first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.States;

namespace SFD.MenuControls
{
    public class MainMenuPanel : Panel
    {
        private GameSFD m_game = GameSFD.Handle;
        private Menu menu;
        private Texture2D mainMenuBG;
        private Texture2D logoSmall;
        private Texture2D logoTiny;
        /// <summary>
        /// Phase step per unit of elapsed time; one pulse cycle takes 2π / 0.005, about 1257 units.
        /// </summary>
        private float m_logoPulseSpeed = 0.005f;
        /// <summary>
        /// Current pulse phase in radians, wrapped at 2π by Draw.
        /// </summary>
        private float m_logoPulseRadius;

        public MainMenuPanel() : base(240, 224)
        {
            LobbyPanel.ClientGotoLobby = false;
            ShowBorder = false;
            menu = new Menu(Vector2.Zero, Width, Height, this, new MenuItem[]
            {
                new MainMenuItem(LanguageHelper.GetText("button.hostGame").ToUpper(), hostGame),
                new MainMenuItem(LanguageHelper.GetText("button.browseGames").ToUpper(), browser),
                new MainMenuItem(LanguageHelper.GetText("button.connectToIP").ToUpper(), connectToIp),
                new MainMenuItem(LanguageHelper.GetText("button.customizeFighter").ToUpper(), profile),
                new MainMenuItem(LanguageHelper.GetText("button.tutorial").ToUpper(), tutorialGame),
                new MainMenuItem(LanguageHelper.GetText("button.mapEditor").ToUpper(), mapeditor),
                new MainMenuItem(LanguageHelper.GetText("button.settings").ToUpper(), setup),
                new MainMenuItem(LanguageHelper.GetText("button.exit").ToUpper(), exit)
            });
            menu.ShowBorder = false;
            members.Add(menu);
            // Uses the same lock that LobbyPanel takes for setup and teardown, so returning here
            // cannot interleave with a lobby still starting its server on the timer thread.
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
            if (!GameSFD.Closing)
            {
                TitleMusic.Play();
            }
            else
            {
                TitleMusic.Stop();
            }
            System.GC.Collect();
        }

        public override void Initialize(Panel parentPanel, GameSFD game)
        {
            base.Initialize(parentPanel, game);
            mainMenuBG = SFD.Tiles.Textures.GetTexture("MainMenuBG");
            logoSmall = SFD.Tiles.Textures.GetTexture("LogoSmall");
            logoTiny = SFD.Tiles.Textures.GetTexture("LogoTiny");
        }

        /// <summary>
        /// Places the menu 34 pixels from the left and centres it vertically, then lets any open
        /// sub panel reposition itself.
        /// </summary>
        public override void UpdatePosition()
        {
            Position = new Vector2(34f, GameSFD.HEIGHT / 2 - Height / 2);
            if (subPanel != null)
            {
                subPanel.UpdatePosition();
            }
        }

        private void tutorialGame(object sender)
        {
            Game.ChangeState(State.Tutorial);
        }

        /// <summary>
        /// Leaves exclusive or borderless fullscreen before switching to the editor state.
        /// </summary>
        private void mapeditor(object sender)
        {
            if (GameSFD.FULLSCREEN == FullscreenMode.ExclusiveFullscreen || GameSFD.FULLSCREEN == FullscreenMode.FullscreenWindowBorderless)
            {
                GameSFD.Handle.ToggleFullscreen();
            }
            Game.ChangeState(State.Editor);
        }

        internal void hostGame(object sender)
        {
            OpenSubPanel(new HostGamePanel(true, true));
        }

        private void connectToIp(object sender)
        {
            OpenSubPanel(new ConnectToIpPanel());
        }

        private void browser(object sender)
        {
            OpenSubPanel(new GameBrowserPanel());
        }

        private void lobby(object sender)
        {
            OpenSubPanel(new LobbyPanel(false));
        }

        private void profile(object sender)
        {
            OpenSubPanel(new ProfileCustomizationPanel());
        }

        private void setup(object sender)
        {
            OpenSubPanel(new SetupPanel());
        }

        private void exit(object sender)
        {
            Game.Exit();
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            // Tiles the background at double size down the screen, with the loop bound set to the
            // screen height plus one tile. For example, a texture 100 high drawn at 200 on a
            // 720-high screen gives rows at 0, 200, 400, 600 and 800.
            for (int i = 0; i < GameSFD.HEIGHT + mainMenuBG.Height * 2; i += mainMenuBG.Height * 2)
            {
                batch.Draw(mainMenuBG, new Rectangle(0, i, mainMenuBG.Width * 2, mainMenuBG.Height * 2), Color.Black);
            }
            // Advances the pulse phase and wraps it at 2π, so the sine keeps the scale between
            // 1.95 and 2.05.
            m_logoPulseRadius = (m_logoPulseRadius + elapsed * m_logoPulseSpeed) % 6.2831855f;
            float scale = 2f + (float)System.Math.Sin(m_logoPulseRadius) * 0.05f;
            // The logo's origin is its horizontal centre at three quarters of its height, placed
            // above the menu's top edge. It is drawn before base.Draw, so the menu is drawn after
            // it.
            batch.Draw(logoTiny, new Vector2(Width / 2, GameSFD.HEIGHT / 2 - Height / 2 - logoSmall.Height / 2), null, Color.White, 0f, new Vector2(logoTiny.Width * 0.5f, logoTiny.Height * 0.75f), scale, SpriteEffects.None, 0f);
            base.Draw(batch, elapsed);
        }
    }
}
