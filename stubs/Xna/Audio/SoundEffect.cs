// Stand-in for XNA 4.0 audio (SoundEffect, SoundEffectInstance, SoundState, NoAudioHardwareException): plain replacement written for this project.
// Nothing is heard; an instance keeps its state (volume, pitch and pan are held within their ranges), and a sound that is not looped stops once its duration has passed.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// Imitates XNA sound playback without producing any sound: an instance tracks its state with a
    /// stopwatch, a sound that is not looped reads as stopped once its duration has passed, and
    /// volume, pitch and pan are clamped into range.
    /// </summary>
    public enum SoundState
    {
        Playing,
        Paused,
        Stopped,
    }

    public sealed class SoundEffect : IDisposable
    {
        private TimeSpan m_duration;
        private bool m_isDisposed;

        internal SoundEffect(string name, TimeSpan duration)
        {
            Name = name;
            m_duration = duration;
        }

        public string Name { get; set; }

        public TimeSpan Duration
        {
            get { return m_duration; }
        }

        public bool IsDisposed
        {
            get { return m_isDisposed; }
        }

        public SoundEffectInstance CreateInstance()
        {
            CheckDisposed();
            return new SoundEffectInstance(this);
        }

        /// <summary>
        /// Always returns true in this stub, unlike XNA, which returns false when too many sounds
        /// are already playing.
        /// </summary>
        public bool Play(float volume, float pitch, float pan)
        {
            CheckDisposed();
            SoundEffectInstance instance = new SoundEffectInstance(this);
            instance.Volume = volume;
            instance.Pitch = pitch;
            instance.Pan = pan;
            instance.Play();
            return true;
        }

        private void CheckDisposed()
        {
            if (m_isDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        public void Dispose()
        {
            m_isDisposed = true;
        }
    }

    public sealed class SoundEffectInstance : IDisposable
    {
        private SoundEffect m_soundEffect;
        private SoundState m_state = SoundState.Stopped;
        private Stopwatch m_played = new Stopwatch();
        private float m_volume = 1f;
        private float m_pitch;
        private float m_pan;
        private bool m_isDisposed;

        internal SoundEffectInstance(SoundEffect soundEffect)
        {
            m_soundEffect = soundEffect;
        }

        public bool IsDisposed
        {
            get { return m_isDisposed; }
        }

        public bool IsLooped { get; set; }

        public float Volume
        {
            get { return m_volume; }
            set { m_volume = MathHelper.Clamp(value, 0f, 1f); }
        }

        public float Pitch
        {
            get { return m_pitch; }
            set { m_pitch = MathHelper.Clamp(value, -1f, 1f); }
        }

        public float Pan
        {
            get { return m_pan; }
            set { m_pan = MathHelper.Clamp(value, -1f, 1f); }
        }

        public SoundState State
        {
            get
            {
                if (m_state == SoundState.Playing && !IsLooped && m_played.Elapsed >= m_soundEffect.Duration)
                {
                    m_state = SoundState.Stopped;
                    m_played.Reset();
                }
                return m_state;
            }
        }

        public void Play()
        {
            CheckDisposed();
            if (State == SoundState.Playing)
            {
                return;
            }
            m_played.Start();
            m_state = SoundState.Playing;
        }

        public void Pause()
        {
            CheckDisposed();
            if (State == SoundState.Playing)
            {
                m_played.Stop();
                m_state = SoundState.Paused;
            }
        }

        public void Resume()
        {
            CheckDisposed();
            if (m_state == SoundState.Paused)
            {
                m_played.Start();
                m_state = SoundState.Playing;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// The immediate argument is ignored, so the sound always stops at once, unlike XNA, where
        /// false lets it stop as authored.
        /// </summary>
        public void Stop(bool immediate)
        {
            CheckDisposed();
            m_played.Reset();
            m_state = SoundState.Stopped;
        }

        private void CheckDisposed()
        {
            if (m_isDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        public void Dispose()
        {
            m_isDisposed = true;
            m_state = SoundState.Stopped;
        }
    }

    [Serializable]
    public sealed class NoAudioHardwareException : Exception
    {
        public NoAudioHardwareException()
        {
        }

        public NoAudioHardwareException(string message)
            : base(message)
        {
        }
    }
}
