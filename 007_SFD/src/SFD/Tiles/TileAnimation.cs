using System.ComponentModel;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;

namespace SFD.Tiles
{
    /// <summary>
    /// Container for handling tile animations
    /// </summary>
    public class TileAnimation
    {
        /// <summary>
        /// Is the animation synced with global time system
        /// </summary>
        public bool IsSynced
        {
            // When set, playback is meant to follow the global time system instead of this
            // instance's own Progress calls; the flag is only stored here and carried over by
            // Copy.
            get { return m_isSynced; }
            set { m_isSynced = value; }
        }

        /// <summary>
        /// The width of a frame
        /// </summary>
        public int FrameWidth
        {
            get { return m_frameWidth; }
        }
        /// <summary>
        /// The height of a frame
        /// </summary>
        public int FrameHeight
        {
            get { return m_frameHeight; }
        }
        /// <summary>
        /// The amount of frames
        /// </summary>
        public int TotalFrames
        {
            get { return m_totalFrames; }
        }
        /// <summary>
        /// The current frame
        /// </summary>
        public int CurrentFrame
        {
            get { return m_currentFrameIndex; }
        }
        /// <summary>
        /// Play the animation in reverse order
        /// </summary>
        public bool PlayBackwards
        {
            get { return m_playBackwards; }
            set { m_playBackwards = value; }
        }
        /// <summary>
        /// Is the animation currently paused
        /// </summary>
        public bool IsPaused { get; private set; }
        /// <summary>
        /// Play the animation (IsPaused = false)
        /// </summary>
        public void Play()
        {
            this.IsPaused = false;
        }
        /// <summary>
        /// Pause the animation (IsPaused = true);
        /// </summary>
        public void Pause()
        {
            this.IsPaused = true;
        }
        /// <summary>
        /// Id of the animated texture
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Is the animation synced with global time system
        /// </summary>
        private bool m_isSynced;
        /// <summary>
        /// The full width of the texture
        /// </summary>
        private int m_textureTotalWidth;
        /// <summary>
        /// The full height of the texture
        /// </summary>
        private int m_textureTotalHeight;
        /// <summary>
        /// The height of a frame
        /// </summary>
        private int m_frameHeight;
        /// <summary>
        /// The width of a frame
        /// </summary>
        private int m_frameWidth;
        /// <summary>
        /// The amount of frames
        /// </summary>
        private int m_totalFrames;
        /// <summary>
        /// Array containing each frames time
        /// </summary>
        private int[] m_frameTimes;
        /// <summary>
        /// Cached origin
        /// </summary>
        private Vector2 m_textureOrigin = Vector2.Zero;
        /// <summary>
        /// Cached rectangle for frame
        /// </summary>
        private Rectangle m_textureRect = new Rectangle();
        /// <summary>
        /// Index of the current frame
        /// </summary>
        private int m_currentFrameIndex;
        /// <summary>
        /// Current (progressed time of current frame)
        /// </summary>
        private float m_currentFrameTime;
        /// <summary>
        /// Play the animation in reverse order
        /// </summary>
        private bool m_playBackwards;

        /// <summary>
        /// Create a new animation
        /// </summary>
        public TileAnimation(string key)
        {
            // Keys are upper-cased so lookups by texture id ignore case. Frame times stay null
            // until SetFrameTimes or Copy fills them.
            this.Key = key.ToUpper();
        }

        /// <summary>
        /// Create a new animation from tileanimationstructure information
        /// </summary>
        public TileAnimation(TileAnimationStructure tas)
        {
            this.Key = tas.id.ToUpper();
            // A width of 0 means the whole texture is one frame; CalculateTexture turns it into
            // the texture width.
            this.m_frameWidth = tas.width;
            this.m_frameTimes = tas.frameTimes;
            this.m_isSynced = tas.isSynced;
        }

        /// <summary>
        /// Set the constant frame times. (The time the animation takes to play the current frame)
        /// Use 0 to completely stop the animation.
        /// </summary>
        public void SetFrameTimes(int frameTimes)
        {
            // TotalFrames is 0 until CalculateTexture has run, so calling this earlier yields an
            // empty array.
            m_frameTimes = new int[TotalFrames];
            for (int frameIndex = 0; frameIndex < TotalFrames; frameIndex++)
            {
                m_frameTimes[frameIndex] = frameTimes;
            }
        }

        /// <summary>
        /// Sets the frames time respectively to the array of frame times. One entry per frame
        /// </summary>
        public void SetFrameTimes(int[] frameTimes)
        {
            if (frameTimes == null || frameTimes.Length != TotalFrames)
            {
                throw new Exception("parameter frameTimes don't match total frames in animation " + Key);
            }
            // Keeps the caller's array, not a copy, so later edits to it change playback.
            m_frameTimes = frameTimes;
        }

        /// <summary>
        /// Parse texture information and recalculate how the frames should be divided along the texture
        /// Should not be called by the client
        /// </summary>
        public void CalculateTexture(Texture2D spreadsheet)
        {
            // Frames are laid out in one horizontal row, so the frame height is always the full
            // texture height.
            if (spreadsheet == null)
            {
                throw new Exception("parameter spreadsheet musn't be null for animation " + Key + " - the texture couldn't be found?");
            }
            m_textureTotalWidth = spreadsheet.Width;
            m_textureTotalHeight = spreadsheet.Height;
            this.m_frameHeight = spreadsheet.Height;
            if (m_frameWidth == 0)
            {
                this.m_frameWidth = spreadsheet.Width;
            }

            RecalculateFrames();
        }

        /// <summary>
        /// Changes the width of each frame
        /// </summary>
        public void SetWidth(int width)
        {
            this.m_frameWidth = width;
            RecalculateFrames();
        }

        /// <summary>
        /// Recalculates the available frames together with the total width of the animation
        /// and the framecounter and potential frametimes settings
        /// </summary>
        private void RecalculateFrames()
        {
            // Example: a 128 px wide texture with 32 px frames gives 4 frames; a frame wider than
            // the texture gives 0, raised to 1 below.
            this.m_totalFrames = m_textureTotalWidth / m_frameWidth;

            if (m_totalFrames == 0)
            {
                this.m_totalFrames = 1;
            }

            m_textureRect = new Rectangle(0, 0, m_frameWidth, m_frameHeight); ;
            // Origin is the frame centre, so rotation in Draw turns the tile around its middle,
            // e.g. (16, 16) for a 32x32 frame.
            m_textureOrigin.X = 0.5f * m_frameWidth;
            m_textureOrigin.Y = 0.5f * m_frameHeight; ;

            //Check if the new texture has enough frames
            if (this.m_currentFrameIndex >= m_totalFrames)
            {
                this.SetFrame(0);
            }


            // A single frame time from data applies to every frame, e.g. [100] on 4 frames becomes
            // [100, 100, 100, 100].
            if (this.m_frameTimes.Length == 1 && m_totalFrames != 1)
            {
                int tempTime = this.m_frameTimes[0];
                this.m_frameTimes = new int[m_totalFrames];
                for (int frameIndex = 0; frameIndex < this.m_totalFrames; frameIndex++)
                {
                    this.m_frameTimes[frameIndex] = tempTime;
                }
            }
        }
        /// <summary>
        /// Sets the current frame ot the animation to the desired frame and resets the current time of the frame
        /// </summary>
        public void SetFrame(int frameIndex)
        {
            // Out-of-range indices are ignored, leaving the current frame and its elapsed time
            // unchanged.
            if (frameIndex >= 0 && frameIndex < m_totalFrames)
            {
                m_currentFrameIndex = frameIndex;
                m_currentFrameTime = 0;
                UpdateFrameSourceArea();
            }
        }

        /// <summary>
        /// Progress the animation by a certain length of time
        /// </summary>
        public void Progress(float ms)
        {
            // A frame time of 0 or less freezes the animation on that frame; elapsed time is not
            // accumulated while frozen or paused.
            if (m_frameTimes[m_currentFrameIndex] > 0 && !this.IsPaused)
            {
                m_currentFrameTime += ms;
                // Large steps can skip several frames. Example: times [100, 100, 50] at frame 0
                // with Progress(230) end on frame 2 with 30 ms left.
                while (m_currentFrameTime >= m_frameTimes[m_currentFrameIndex])
                {
                    m_currentFrameTime -= m_frameTimes[m_currentFrameIndex];
                    if (m_playBackwards)
                    {
                        --m_currentFrameIndex;
                        if (m_currentFrameIndex < 0)
                        {
                            m_currentFrameIndex = m_totalFrames - 1;
                        }
                    }
                    else
                    {
                        ++m_currentFrameIndex;
                        if (m_currentFrameIndex >= m_totalFrames)
                        {
                            m_currentFrameIndex = 0;
                        }
                    }
                    UpdateFrameSourceArea();
                    // Stops on a zero-time frame so the loop cannot spin forever subtracting 0;
                    // leftover time is kept.
                    if (m_frameTimes[m_currentFrameIndex] <= 0)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Causes the cached values relaying on current frame to be recalculated
        /// </summary>
        private void UpdateFrameSourceArea()
        {
            // Source rectangle slides along the row, e.g. width 32 at frame 2 gives X = 64.
            m_textureRect.X = m_frameWidth * m_currentFrameIndex;
            m_textureOrigin.X = 0.5f * m_frameWidth;
            m_textureOrigin.Y = 0.5f * m_frameHeight;
        }

        /// <summary>
        /// Draws the current frame
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Texture2D texture, Vector2 screenPosition, float angle, SpriteEffects spriteEffect, float brightness = 0.5f)
        {
            // Brightness is a grey tint per channel in the 0..1 range, 0.5 by default. The angle
            // is negated before drawing, and scale follows the camera zoom.
            spriteBatch.Draw(texture, screenPosition, m_textureRect, new Color(brightness, brightness, brightness), -angle, m_textureOrigin, Camera.ZoomUpscaled, spriteEffect, 0);
        }

        /// <summary>
        /// Creates a copy of the animation
        /// </summary>
        public TileAnimation Copy()
        {
            // The copy shares the same frame-times array, so SetFrameTimes(int[]) arrays and later
            // edits to it are seen by both.
            return new TileAnimation(this.Key){m_currentFrameIndex = this.m_currentFrameIndex, m_currentFrameTime = this.m_currentFrameTime, m_frameHeight = this.m_frameHeight, m_frameTimes = this.m_frameTimes,
            m_frameWidth = this.m_frameWidth, m_textureTotalHeight = this.m_textureTotalHeight, m_textureTotalWidth = this.m_textureTotalWidth, m_textureOrigin = this.m_textureOrigin, m_textureRect = this.m_textureRect,
            m_totalFrames = this.m_totalFrames, m_isSynced = this.m_isSynced};
        }
    }
}
