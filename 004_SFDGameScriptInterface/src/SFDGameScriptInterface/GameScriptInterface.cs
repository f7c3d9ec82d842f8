/*
 * Holds the game that callbacks and other script helpers reach through the static Game property;
 * each construction replaces the stored game for all callers.
 */
namespace SFDGameScriptInterface
{
    public abstract class GameScriptInterface
    {
        private static IGame m_game;

        public GameScriptInterface(IGame game)
        {
            m_game = game;
        }

        public static IGame Game
        {
            get
            {
                return m_game;
            }
        }
    }
}
