// Stand-in for XNA 4.0 media (Song, MediaPlayer, MediaState): plain replacement written for this project.
// Nothing is heard; the player keeps its state, and a song that does not repeat stops once its duration has passed.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing,
        Paused,
    }

    public sealed class Song : IDisposable
    {
        internal Song(string name, TimeSpan duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Releases nothing in this stub, unlike XNA, where disposing a song frees the resources
        /// that back it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class MediaPlayer
    {
        private static object s_lock = new object();
        private static Song s_song;
        private static MediaState s_state = MediaState.Stopped;
        private static Stopwatch s_played = new Stopwatch();
        private static float s_volume = 1f;

        public static bool IsRepeating { get; set; }

        public static float Volume
        {
            get { return s_volume; }
            set { s_volume = MathHelper.Clamp(value, 0f, 1f); }
        }

        public static MediaState State
        {
            get
            {
                lock (s_lock)
                {
                    if (s_state == MediaState.Playing && s_song != null && s_played.Elapsed >= s_song.Duration)
                    {
                        s_played.Reset();
                        if (IsRepeating)
                        {
                            s_played.Start();
                        }
                        else
                        {
                            s_state = MediaState.Stopped;
                        }
                    }
                    return s_state;
                }
            }
        }

        public static void Play(Song song)
        {
            if (song == null)
            {
                throw new ArgumentNullException("song");
            }
            lock (s_lock)
            {
                s_song = song;
                s_played.Reset();
                s_played.Start();
                s_state = MediaState.Playing;
            }
        }

        public static void Pause()
        {
            lock (s_lock)
            {
                if (State == MediaState.Playing)
                {
                    s_played.Stop();
                    s_state = MediaState.Paused;
                }
            }
        }

        public static void Resume()
        {
            lock (s_lock)
            {
                if (s_state == MediaState.Paused)
                {
                    s_played.Start();
                    s_state = MediaState.Playing;
                }
            }
        }

        public static void Stop()
        {
            lock (s_lock)
            {
                s_played.Reset();
                s_state = MediaState.Stopped;
            }
        }
    }
}
