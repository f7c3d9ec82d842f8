using System;

namespace SFDGameScriptInterface
{
    /// <summary>
    /// Callbacks a script registers with the game (through IGame.GameInternal)
    /// </summary>
    public static class Events
    {
        /// <summary>
        /// The form in which the game holds and runs a registered callback
        /// </summary>
        /// <param name="arg">The value handed to the callback (elapsed time for UpdateCallback, the dead player for PlayerDeathCallback)</param>
        public delegate void CallbackDelegate(object arg);

        /// <summary>
        /// Runs a method each update, or each interval milliseconds
        /// </summary>
        public class UpdateCallback : MarshalByRefObject
        {
            private Action<float> m_func;
            private ushort m_interval;

            public UpdateCallback(Action<float> func, ushort interval)
            {
                m_func = func;
                m_interval = interval;
            }

            /// <summary>
            /// Milliseconds between two calls (0 = every update)
            /// </summary>
            public ushort Interval
            {
                get
                {
                    return m_interval;
                }
            }

            /// <summary>
            /// Registers a method to be called with the milliseconds elapsed since its last call
            /// </summary>
            public static UpdateCallback Start(Action<float> func, ushort interval = 0)
            {
                UpdateCallback callback = new UpdateCallback(func, interval);
                GameScriptInterface.Game.GameInternal.AddCallback(callback);
                return callback;
            }

            public void Stop()
            {
                GameScriptInterface.Game.GameInternal.RemoveCallback(this);
            }

            public void Invoke(object arg)
            {
                m_func((float)arg);
            }

            public static implicit operator CallbackDelegate(UpdateCallback callback)
            {
                return callback == null ? null : new CallbackDelegate(callback.Invoke);
            }
        }

        /// <summary>
        /// Runs a method each time a player dies
        /// </summary>
        public class PlayerDeathCallback : MarshalByRefObject
        {
            private Action<IPlayer> m_func;

            public PlayerDeathCallback(Action<IPlayer> func)
            {
                m_func = func;
            }

            /// <summary>
            /// Registers a method to be called with each player that dies
            /// </summary>
            public static PlayerDeathCallback Start(Action<IPlayer> func)
            {
                PlayerDeathCallback callback = new PlayerDeathCallback(func);
                GameScriptInterface.Game.GameInternal.AddCallback(callback);
                return callback;
            }

            public void Stop()
            {
                GameScriptInterface.Game.GameInternal.RemoveCallback(this);
            }

            public void Invoke(object arg)
            {
                m_func((IPlayer)arg);
            }

            public static implicit operator CallbackDelegate(PlayerDeathCallback callback)
            {
                return callback == null ? null : new CallbackDelegate(callback.Invoke);
            }
        }
    }
}
