/*
 * Contract a screen state implements: boolean queries named for each of four draw passes beside
 * the matching draw methods, a per-frame Update, mouse and key callbacks, activation, deactivation
 * and layout hooks, a loading step with a completion check, and disposal plus a window-closing
 * handler.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SFD.States
{
    public interface IState
    {
        //Drawing things
        bool DoDrawBefore();
        bool DoDrawWE();
        bool DoDrawNE();
        bool DoDrawAfter();

        //Update
        void Update(double elapsedGameTime, bool isRunningSlowly);
        void DrawBefore(double elapsedGameTime, bool isRunningSlowly);
        void DrawWE(double elapsedGameTime, bool isRunningSlowly);
        void DrawNE(double elapsedGameTime, bool isRunningSlowly);
        void DrawAfter(double elapsedGameTime, bool isRunningSlowly);
        GameWorld GetActiveGameWorld();

        void MouseClick(Rectangle mouseSelection);
        void MouseMove(Point currentLocation, Point previouslyLocation);
        void KeyPress(Keys key);
        void Deactivate();
        void Activate();
        void PositionElements();

        bool ShowLoading { get; }

        /// <summary>
        /// LoadState is passed by ref, so an implementation can change the caller's variable
        /// directly.
        /// </summary>
        void Load(ref LoadState loadingState);
        bool IsLoaded();
        void Dispose();

        void GameClosing(object sender, System.Windows.Forms.FormClosingEventArgs e);
    }
}
