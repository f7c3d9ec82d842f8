using SFDGameScriptInterface;


namespace SFD
{
    /// <summary>
    /// A bridge class that gives access to the inner mechanics of the internal GameWorld class. Should only be available for
    /// hand picked classes.
    /// </summary>
    public class GameWorldInternalScriptBridge : IGameInternal
    {
        private GameWorld m_gameWorld;

        /// <summary>
        /// Initializes a new instance of GameWorldInternalScriptBridge
        /// </summary>
        /// <param name="gameWorld">Reference to the GameWorld that controls this</param>
        public GameWorldInternalScriptBridge(GameWorld gameWorld)
        {
            m_gameWorld = gameWorld;
        }
        ~GameWorldInternalScriptBridge()
        {

        }

        /// <summary>
        /// After this, m_gameWorld is null, so a later AddCallback or RemoveCallback throws
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            m_gameWorld = null;
        }

        public override void AddCallback(Events.CallbackDelegate func)
        {
            m_gameWorld.AddScriptCallback(func);
        }

        public override bool RemoveCallback(Events.CallbackDelegate func)
        {
            // Passes on the game world's own result for whether the callback was removed.
            return m_gameWorld.RemoveScriptCallback(func);
        }
    }
}
