using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// A basic animation class used by sprites to create animations
    /// </summary>
    public class BasicAnimation
    {
        /// <summary>
        /// The texture sheet containing the frames
        /// </summary>
        public Texture2D Sheet { get; set; }
        public Vector2 Origin { get; set; }
        public bool Outlines { get; set; }
        public bool Finished { get; set; }

        /// <summary>
        /// Handles the frames per second of this animation
        /// </summary>
        public float FPS
        {
            get { return m_fps; }
            // Total time is recomputed from the current frame count; e.g. 12 frames at 24 fps
            // gives 0.5 s. An fps of 0 gives an infinite or NaN total.
            set { m_fps = value; m_totalTime = m_totalFrames / (float)m_fps; }
        }

        /// <summary>
        /// The width of each frame
        /// </summary>
        public int FrameWidth { get; set; }
        /// <summary>
        /// The height of each frame
        /// </summary>
        public int FrameHeight { get; set; }

        /// <summary>
        /// The private variables of the animation
        /// </summary>
        private bool m_loops;
        private int m_totalFrames;
        private int m_framesX;
        private int m_framesY;
        private float m_fps;
        private float m_totalTime;
        private float m_currentTime;

        /// <summary>
        /// Handles the total amount of frames in this animation
        /// </summary>
        public int TotalFrames
        {
            get { return m_totalFrames; }
            // In construct FPS is set while the count is still 0, so the total stays 0 s until
            // this setter runs.
            set { m_totalFrames = value; m_totalTime = m_totalFrames / (float)m_fps; }
        }

        //Color and saturation caching for ColorCorrection
        private byte m_prevColorR;
        private byte m_prevColorG;
        private byte m_prevColorB;
        private byte m_prevColorA;
        /// <summary>
        /// The cache key for m_prevCorrectedColor: correction reruns only when the color or the
        /// saturation changes.
        /// </summary>
        private float m_prevSaturation;
        private Color m_prevCorrectedColor = Color.Gray;

        //Color caching for ColorCorrection.CreateCustom
        private Color m_lastCustomColorIn = Color.Gray;
        private Color m_lastCustomColor = Color.Gray;

        private Rectangle m_frameAreaSource = new Rectangle();

        /// <summary>
        /// Creates a new basic animation
        /// </summary>
        /// <param name="sheet">The texture sheet containing the animation</param>
        /// <param name="outlines">Whether there are outlines or not in the sheets</param>
        /// <param name="frameWidth">The width of each frame</param>
        /// <param name="frameHeight">The height of each frame</param>
        /// <param name="fps">The frames per second</param>
        /// <param name="loops">Whether the animation is looping</param>
        public BasicAnimation(Texture2D sheet, bool outlines, int frameWidth, int frameHeight, float fps, bool loops)
        {
            construct(sheet, outlines, frameWidth, frameHeight, fps, loops);
        }

        /// <summary>
        /// Creates a new basic animation
        /// </summary>
        /// <param name="sheet">The texture sheet containing the animation</param>
        /// <param name="outlines">Whether there are outlines or not in the sheets</param>
        /// <param name="frameWidth">The width of each frame</param>
        /// <param name="frameHeight">The height of each frame</param>
        /// <param name="fps">The frames per second</param>
        /// <param name="origin">The origin of the animation</param>
        /// <param name="loops">Whether the animation is looping</param>
        public BasicAnimation(Texture2D sheet, bool outlines, int frameWidth, int frameHeight, float fps, Vector2 origin, bool loops)
        {
            construct(sheet, outlines, frameWidth, frameHeight, fps, loops);
            Origin = origin;
        }

        /// <summary>
        /// Creates a new basic animation
        /// </summary>
        /// <param name="sheet">The texture sheet containing the animation</param>
        /// <param name="outlines">Whether there are outlines or not in the sheets</param>
        /// <param name="frameWidth">The width of each frame</param>
        /// <param name="frameHeight">The height of each frame</param>
        /// <param name="fps">The frames per second</param>
        /// <param name="origin">The origin of the animation</param>
        /// <param name="totalFrames">The total amount of frames stored in the sheet</param>
        /// <param name="loops">Whether the animation is looping</param>
        public BasicAnimation(Texture2D sheet, bool outlines, int frameWidth, int frameHeight, float fps, Vector2 origin, int totalFrames, bool loops)
        {
            construct(sheet, outlines, frameWidth, frameHeight, fps, loops);
            Origin = origin;
            // An explicit count overrides the grid count, which allows a sheet whose last row is
            // only partly filled; total time follows it.
            TotalFrames = totalFrames;
        }

        /// <summary>
        /// Handles construction of the animation
        /// </summary>
        /// <param name="sheet">The texture sheet containing the animation</param>
        /// <param name="outlines">Whether there are outlines or not in the sheets</param>
        /// <param name="frameWidth">The width of each frame</param>
        /// <param name="frameHeight">The height of each frame</param>
        /// <param name="fps">The frames per second</param>
        /// <param name="loops">Whether the animation is looping</param>
        private void construct(Texture2D sheet, bool outlines, int frameWidth, int frameHeight, float fps, bool loops)
        {
            Sheet = sheet;
            Outlines = outlines;
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
            FPS = fps;
            m_loops = loops;
            // The default origin is the frame centre; e.g. a 32x48 frame gives (16, 24). The
            // longer constructors overwrite it afterwards.
            Origin = new Vector2(frameWidth / 2f, frameHeight / 2f);
            if (outlines)
            {
                // With outlines every frame is framed by a 1-pixel border shared with its
                // neighbours; e.g. a 67-pixel sheet with 32-pixel frames holds (67-1)/33 = 2
                // columns.
                m_framesX = (sheet.Width - 1) / (frameWidth + 1);
                m_framesY = (sheet.Height - 1) / (frameHeight + 1);
                TotalFrames = m_framesX * m_framesY;
            }
            else
            {
                // Integer division drops partial frames; e.g. 100/32 gives 3 columns.
                m_framesX = sheet.Width / frameWidth;
                m_framesY = sheet.Height / frameHeight;
                TotalFrames = m_framesX * m_framesY;
            }

            UpdateFrameArea();
        }

        /// <summary>
        /// Updates this animation
        /// </summary>
        /// <param name="elaspedSeconds">The seconds passed since the last frame</param>
        public void Update(float elaspedSeconds)
        {
            // An fps of 0 holds the current frame, because time never advances.
            if (m_fps == 0)
                return;

            m_currentTime += elaspedSeconds;
            // A looping animation resets to 0 instead of wrapping, so time past the end is
            // dropped; Finished is never reset here.
            if (m_currentTime >= m_totalTime)
            {
                if (m_loops)
                {
                    m_currentTime = 0.0f;
                }
                else
                {
                    Finished = true;
                }
            }

            UpdateFrameArea();
        }

        /// <summary>
        /// Draws this basic animation
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use to draw with</param>
        /// <param name="worldPosition">The body position of this sprite</param>
        /// <param name="color">The color of this sprite</param>
        /// <param name="rotation">The rotation of this sprite</param>
        /// <param name="scale">The scale of this sprite</param>
        public void Draw(SpriteBatch spriteBatch, Vector2 worldPosition, Color color, float rotation, float scale)
        {
            //Apply color correction if needed
            if (GameSFD.Saturation > 0.99f)
            {
                //Color directly adjusted without any saturation support
                m_prevCorrectedColor = new Color(color.R >> 1, color.G >> 1, color.B >> 1, color.A);
            }
            else if (color.R != m_prevColorR || color.G != m_prevColorG || color.B != m_prevColorB || color.A != m_prevColorA || m_prevSaturation != GameSFD.Saturation)
            {
                //Colors needs to be corrected
                m_prevCorrectedColor = ColorCorrection.CreateCustom(color);
                // These inputs are stored so that the next Draw with the same color and saturation
                // reuses the cached result.
                m_prevColorR = color.R;
                m_prevColorG = color.G;
                m_prevColorB = color.B;
                m_prevColorA = color.A;
                m_prevSaturation = GameSFD.Saturation;
            }

            // The source rectangle comes from the last Update or from construction, not from
            // anything computed at draw time.
            spriteBatch.Draw(
                Sheet,
                SFD.Camera.ConvertWorldToScreen(worldPosition),
                m_frameAreaSource,
                m_prevCorrectedColor,
                rotation,
                Origin,
                scale,
                SpriteEffects.None,
                0.0f);
        }

        /// <summary>
        /// Gets the current anim frame position
        /// </summary>
        /// <returns>The index of the current frame</returns>
        public int GetCurrentFrameIndex()
        {
            // Truncates; e.g. 0.25 s at 24 fps gives frame 6.
            return (int)(m_currentTime * m_fps);
        }

        /// <summary>
        /// Updates the frame area of the animation
        /// </summary>
        private void UpdateFrameArea()
        {
            m_frameAreaSource.Width = FrameWidth;
            m_frameAreaSource.Height = FrameHeight;

            //The current progress in the animation as the frame
            int currentFrame = (int)(m_currentTime * m_fps);

            //Find the column and row of the current frame in the sheet
            m_frameAreaSource.X = currentFrame % m_framesX;
            // Frames are read row by row and m_framesX must be non-zero; e.g. frame 5 with 3
            // columns is column 2, row 1.
            m_frameAreaSource.Y = currentFrame / m_framesX;
            // With outlines each step is the frame size plus one border pixel.
            m_frameAreaSource.X *= (FrameWidth + (Outlines ? 1 : 0));
            m_frameAreaSource.Y *= (FrameHeight + (Outlines ? 1 : 0));

            // Skips the leading border; e.g. column 2 of 32-pixel outlined frames starts at 2*33+1
            // = 67.
            m_frameAreaSource.X += (Outlines ? 1 : 0);
            m_frameAreaSource.Y += (Outlines ? 1 : 0);
        }

        /// <summary>
        /// Copies this basic animation
        /// </summary>
        /// <returns>A new copy of this animation</returns>
        public BasicAnimation Copy()
        {
            // The copy starts at time 0 and is not Finished; only the layout, fps, origin and
            // frame count are carried over.
            return new BasicAnimation(this.Sheet, this.Outlines, this.FrameWidth, this.FrameHeight, this.FPS, this.Origin, this.TotalFrames, m_loops);
        }

        /// <summary>
        /// Picks a random frame and jumps to it
        /// </summary>
        public void GoToRandomFrame()
        {
            // Advances through Update by a random amount up to one full cycle, so it lands on a
            // random frame only when starting from 0; a looping animation may reset and a
            // non-looping one may be marked Finished.
            Update(Constants.RANDOM.NextFloat(0, m_totalTime));
        }
    }
}
