/*
 * Drives the shared MediaPlayer to play, pause, stop, mute and release one title Song. When
 * Unavailabe is set, every operation except ChangeVolume returns early, and the bool-returning
 * ones report true. The mute flag is kept separate from the player state, so Play does nothing
 * while muted. Player exceptions become a false return, or are ignored in the void methods.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace SFD
{
    public static class TitleMusic
    {
        public static Song Song { get; set; }

        private static bool m_muted = false;
        public static bool Muted
        {
            get
            {
                return m_muted;
            }
        }
        public static bool Unavailabe { get; set; }

        public static bool Play()
        {
            if (m_muted || Unavailabe)
            {
                return true;
            }
            try
            {
                // When stopped, playback starts from the beginning. When paused, it resumes. When
                // already playing, it is left alone. Repeat is switched off after starting.
                if (MediaPlayer.State == MediaState.Stopped)
                {
                    MediaPlayer.Play(Song);
                    MediaPlayer.IsRepeating = false;
                }
                else if (MediaPlayer.State == MediaState.Paused)
                {
                    MediaPlayer.Resume();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool ChangeVolume(float volume)
        {
            try
            {
                MediaPlayer.Volume = volume;
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool Stop()
        {
            if (Unavailabe) { return true; }
            try
            {
                MediaPlayer.Stop();
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool Pause()
        {
            if (Unavailabe) { return true; }
            try
            {
                if (MediaPlayer.State == MediaState.Playing)
                {
                    MediaPlayer.Pause();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void ToggleMute()
        {
            if (Unavailabe)
            {
                return;
            }

            try
            {
                // Unmuting clears the flag before calling Play, because Play returns early while
                // muted. Muting pauses rather than stops, so a later unmute resumes from the same
                // point.
                if (m_muted)
                {
                    m_muted = false;
                    Play();
                }
                else
                {
                    m_muted = true;
                    Pause();
                }
            }
            catch
            {
            }
        }

        public static void Dispose()
        {
            if (Unavailabe)
            {
                return;
            }

            try
            {
                // Playback is stopped first, and then Song is disposed and cleared. None of this
                // happens when Unavailabe is set.
                Stop();
                if (Song != null)
                {

                    Song.Dispose();
                    Song = null;
                }
            }
            catch
            {
            }
        }
    }
}
