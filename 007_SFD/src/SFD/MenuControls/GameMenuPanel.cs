/*
 * Builds and draws the in-game pause menu: a borderless panel holding one Menu of main-menu items,
 * centred vertically near the left edge over a tiled, black-tinted background and a pulsing logo.
 * Each item's choose event either hides the menu, opens a sub panel (game info, settings, or a
 * yes/no exit confirmation), or leaves for the main menu. The yes/no dialog routes back into this
 * panel, either to leave the game or to close itself. Textures are fetched in Initialize, so
 * Initialize must run before Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.States;

namespace SFD.MenuControls
{
    public class GameMenuPanel : Panel
    {
        public const int WIDTH = 240;

        public Menu Menu;

        private GameSFD m_game = GameSFD.Handle;

        /// <summary>
        /// An image that shows when in menu. If null, then nothing will be shown
        /// </summary>
        private Texture2D mainMenuBG;
        private Texture2D logoSmall;
        private Texture2D logoTiny;

        /// <summary>
        /// Phase angle of the logo pulse in radians, kept inside 0 to 2π by Draw; with a speed of
        /// 0.005 per elapsed unit, one full pulse takes about 2π / 0.005 ≈ 1257 units of elapsed
        /// time.
        /// </summary>
        private float m_logoPulseRadius = 0;
        private float m_logoPulseSpeed = 0.005f;


        public GameMenuPanel()
            : base(GameMenuPanel.WIDTH, 224)
        {
            // Clears the lobby's ClientGotoLobby flag whenever this menu is constructed.
            LobbyPanel.ClientGotoLobby = false;

            List<MainMenuItem> mItems = new List<MainMenuItem>();

            mItems.Add(new MainMenuItem(LanguageHelper.GetText("button.resume").ToUpper(), new ControlEvents.ChooseEvent(menuResume)));
            // The game-info entry exists only in the Game and DSHome states, so item positions
            // shift by one between states and callers should not rely on fixed indexes.
            if (GameSFD.Handle.CurrentState == State.Game || GameSFD.Handle.CurrentState == State.DSHome)
            {
                mItems.Add(new MainMenuItem(LanguageHelper.GetText("button.gameInfo").ToUpper(), new ControlEvents.ChooseEvent(menuGameInfo)));
            }
            mItems.Add(new MainMenuItem(LanguageHelper.GetText("button.settings").ToUpper(), new ControlEvents.ChooseEvent(menuSetup)));
            mItems.Add(new MainMenuItem(LanguageHelper.GetText("button.exit").ToUpper(), new ControlEvents.ChooseEvent(menuExit)));
            
            //Create
            base.ShowBorder = false;
            // The menu sits at the panel's origin and takes the panel's full 240×224 size, so the
            // panel's own border is hidden and the menu's border stands in for nothing.
            this.Menu = new Menu(Vector2.Zero, Width, Height, this, mItems.ToArray());
        
            this.Menu.ShowBorder = false;
            this.members.Add(this.Menu);

            System.GC.Collect();
        }

        public override void Initialize(Panel parentPanel, GameSFD game)
        {
            base.Initialize(parentPanel, game);
            mainMenuBG = SFD.Tiles.Textures.GetTexture("MainMenuBG");
            logoSmall = SFD.Tiles.Textures.GetTexture("LogoSmall");
            logoTiny = SFD.Tiles.Textures.GetTexture("LogoTiny");
        }

        public override void UpdatePosition()
        {
            // Fixed 34-pixel left margin, with the panel centred vertically on the screen; any
            // open sub panel is repositioned afterwards so it follows this panel.
            Position = new Vector2(34, GameSFD.HEIGHT / 2 - Height / 2);
            if (subPanel != null)
            {
                subPanel.UpdatePosition();
            }
        }

        #region Menu actions

        private void menuResume(object sender)
        {
            GameMenu.SetMenuActive(false);
        }

        private void menuGameInfo(object sender)
        {
            // The player counts as host when this process is running a server instance.
            bool isHoster = GameSFD.Handle.Server != null;
            OpenSubPanel(new HostGamePanel(isHoster, false));
        }

        private void menuSetup(object sender)
        {
            OpenSubPanel(new SetupPanel());
        }

        private void menuExit(object sender)
        {
            // Yes leads to doExit and No to closeDialog, which only closes the sub panel and keeps
            // the pause menu open.
            OpenSubPanel(new ConfirmYesNoPanel(SFD.LanguageHelper.GetText("menu.escMenu.exitToMenu.confirm"),
                LanguageHelper.GetText("general.yes"), LanguageHelper.GetText("general.no"), new ControlEvents.ChooseEvent(doExit), new ControlEvents.ChooseEvent(closeDialog)));
        }

        /// <summary>
        /// Exit to menu
        /// </summary>
        private void doExit(object sender)
        {
            // Any loading in progress on the client is aborted before the state change, so no load
            // continues against the main menu state.
            if (m_game.Client != null)
            {
                m_game.Client.AbortCurrentLoading();
            }
            m_game.ChangeState(State.MainMenu);
        }

        /// <summary>
        /// Close dialog
        /// </summary>
        private void closeDialog(object sender)
        {
            CloseSubPanel();
        }
        #endregion

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            // Tiles the background down the screen at twice its texture size; the bound adds one
            // extra tile height so the last tile covers the bottom edge, e.g. a 100-pixel texture
            // on a 500-high screen draws at y = 0, 200, 400 and 600.
            for (int y = 0; y < GameSFD.HEIGHT + mainMenuBG.Height * 2; y += mainMenuBG.Height * 2)
            {
                batch.Draw(mainMenuBG, new Rectangle(0, y, mainMenuBG.Width * 2, mainMenuBG.Height * 2), Color.Black);
            }

            // Advances the phase by elapsed time and wraps it with the modulo, so the sine input
            // never grows large.
            m_logoPulseRadius = (m_logoPulseRadius + elapsed * m_logoPulseSpeed) % MathHelper.TwoPi;

            // Scale swings between 1.95 and 2.05 around a base of 2.
            float logoScale = 2f + (float)Math.Sin(m_logoPulseRadius) * 0.05f;
            // The origin is the texture's horizontal centre and three quarters of its height, so
            // the pulse grows and shrinks around that point; the vertical position places it above
            // the top of the menu, offset by half the small logo's height.
            batch.Draw(logoTiny, new Vector2(Width / 2, GameSFD.HEIGHT / 2 - Height / 2 - logoSmall.Height / 2), null, Color.White, 0, new Vector2(logoTiny.Width * 0.5f, logoTiny.Height * 0.75f), logoScale, SpriteEffects.None, 0);
            // Background and logo are drawn first so the menu items render on top of them.
            base.Draw(batch, elapsed);
        }
    }
}
