/*
 * Renders snow as two staggered grids of white-pixel flakes, one for the background and one for
 * the foreground, that fall, sway sideways and wrap within the weather render target. Update
 * advances both lists in step. DrawWeatherSource draws background flakes into the background
 * target and foreground flakes into the foreground target, repeating any flake that crosses an
 * edge on the opposite side. Draw and DrawBG pass the matching layer to the base DrawScene. After
 * Dispose, the lists and texture are null, so nothing may be updated or drawn.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Weather
{
    public class WeatherSnow : Weather
    {
        private Texture2D m_snowFlakeTexture;
        /// <summary>
        /// Flakes are added in pairs, so both lists have the same length; Update walks both with
        /// one index.
        /// </summary>
        private List<Snowflake> m_snowflakePositions;
        private List<Snowflake> m_bgSnowflakePositions;

        public WeatherSnow() : base(256, 2, 8)
        {
            m_snowFlakeTexture = Constants.WhitePixel;
            m_snowflakePositions = new List<Snowflake>();
            m_bgSnowflakePositions = new List<Snowflake>();

            int z = 0;
            int sep = 40;
            // Grid spacing is 40, with odd rows shifted 8 right and odd columns shifted 8 down; i
            // = 40 and j = 0 give about (8, 48) once the extra 8 on Y is added. Background flakes
            // get a jitter multiplier of 21 (1 + sep/2) instead of 1 and fall at 0.033 against
            // 0.05. Both layers sway with a radius of 3 to 6.
            for (int i = 0; i < M_WEATHER_RENDER_WORLD_TARGET_SIZE * 2; i+=sep)
            {
                for (int j = 0; j < M_WEATHER_RENDER_WORLD_TARGET_SIZE * 2; j+=sep)
                {
                    m_snowflakePositions.Add(new Snowflake(m_snowFlakeTexture, new Vector2(j + 8 * ((i / sep) % 2), i + 8 * ((j / sep) % 2)) + new Vector2(Constants.RANDOM.Next(-1, 1) * (i / sep % 2), 8 + Constants.RANDOM.Next(-1, 1) * (j / sep % 2)), Constants.RANDOM.NextFloat(1.5f, 2.0f), Constants.RANDOM.NextFloat(3.0f, 6.0f), 0.05f, Constants.RANDOM.NextFloat(0.0025f, 0.005f)));
                    m_bgSnowflakePositions.Add(new Snowflake(m_snowFlakeTexture, new Vector2(j + 8 * ((i / sep) % 2), i + 8 * ((j / sep) % 2)) + new Vector2(Constants.RANDOM.Next(-1, 1) * (i / sep % 2 + sep/2), 8 + Constants.RANDOM.Next(-1, 1) * (j / sep % 2 + sep / 2)), Constants.RANDOM.NextFloat(1.5f, 2.0f), Constants.RANDOM.NextFloat(3.0f, 6.0f), 0.033f, Constants.RANDOM.NextFloat(0.0025f, 0.005f)));
                    z++;
                }
            }
        }

        /// <summary>
        /// Drops the texture reference on every flake and on this object, then releases both lists
        /// and calls the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Disposing weather snow");
            m_snowFlakeTexture = null;
            foreach (Snowflake snowflake in m_snowflakePositions)
            {
                snowflake.Dispose();
            }
            m_snowflakePositions.Clear();
            m_snowflakePositions = null;
            foreach (Snowflake snowflake in m_bgSnowflakePositions)
            {
                snowflake.Dispose();
            }
            m_bgSnowflakePositions.Clear();
            m_bgSnowflakePositions = null;
            base.Dispose();
        }

        /// <summary>
        /// Each foreground flake and the background flake at the same index advance together.
        /// </summary>
        public override void Update(float elapsedMs, float drawScale)
        {
            {
                for (int i = 0; i < m_snowflakePositions.Count; i++)
                {
                    m_snowflakePositions[i].Update(elapsedMs, WeatherRenderTarget.Width, WeatherRenderTarget.Height);
                    m_bgSnowflakePositions[i].Update(elapsedMs, WeatherRenderTarget.Width, WeatherRenderTarget.Height);
                }
            }
        }

        public override void Draw(float elapsedMs, Vector2 screenPosForWorldCenter, float drawScale)
        {
            DrawScene(screenPosForWorldCenter, drawScale, DrawSceneType.FG);
        }

        public override void DrawBG(float elapsedMs, Vector2 screenPosForWorldCenter, float drawScale)
        {
            DrawScene(screenPosForWorldCenter, drawScale, DrawSceneType.BG);
        }

        public override void DrawWeatherSource(float elapsedMs, float drawScale)
        {
            {
                float fadeScale = 1;
                // The fade is 1 at zoom 1 or above. Below that it falls off linearly to a floor of
                // 0.36, e.g. zoom 0.75 gives 0.5 and zoom 0.55 gives 0.36.
                if (Camera.Zoom < 1)
                {
                    fadeScale = Math.Max((Camera.Zoom - 0.5f) * 2, 0.36f);
                }

                float adjDrawScale = Camera.Zoom;
                // Flake size is zoom divided by drawScale, e.g. zoom 2 at drawScale 2 gives 1. For
                // drawScale below 1 it is the inverse zoom, e.g. zoom 2 gives 0.5.
                float scale = adjDrawScale * (1 / drawScale);
                if (drawScale < 1)
                {
                    scale = 1 / adjDrawScale;
                }

                SpriteBatchBeginBGWeatherTarget();
                // The int arguments widen to floats, so this is full white with alpha 0.25 times
                // the fade, e.g. 0.125 at fade 0.5.
                Color targetColor = new Color(1, 1, 1, fadeScale * 0.25f);
                for (int i = 0; i < m_bgSnowflakePositions.Count; i++)
                {
                    Rectangle rect = m_bgSnowflakePositions[i].GetLocalRect(scale);
                    Texture2D texture = m_bgSnowflakePositions[i].Texture;
                    SpriteBatch.Draw(texture, rect, targetColor);
                    DrawHorizontal(rect, texture, targetColor);
                    DrawVertical(rect, texture, targetColor);
                }
                SpriteBatchEndBGWeatherTarget();

                SpriteBatchBeginWeatherTarget();
                // Scales the colour channels and the alpha together by the fade, so fade 0.5 gives
                // channels of 0.5 and alpha 0.25.
                Color newTargetColor = new Color(1f * fadeScale, 1f * fadeScale, 1f * fadeScale, 0.50f * fadeScale);
                for (int i = 0; i < m_snowflakePositions.Count; i++)
                {
                    Rectangle rect = m_snowflakePositions[i].GetLocalRect(scale);
                    Texture2D texture = m_snowflakePositions[i].Texture;
                    SpriteBatch.Draw(texture, rect, newTargetColor);
                    DrawHorizontal(rect, texture, newTargetColor);
                    DrawVertical(rect, texture, newTargetColor);
                }
                SpriteBatchEndWeatherTarget();
            }
        }

        /// <summary>
        /// destRect is a copy, so the shifts stay local. Restoring X between the two tests keeps
        /// the second test on the original position. On a target 512 wide, a rect at X = -3 is
        /// drawn again at X = 509.
        /// </summary>
        private void DrawHorizontal(Rectangle destRect, Texture2D texture, Color targetColor)
        {
            if (destRect.Right > WeatherRenderTarget.Width)
            {
                destRect.X -= WeatherRenderTarget.Width;
                SpriteBatch.Draw(texture, destRect, targetColor);
                destRect.X += WeatherRenderTarget.Width;
            }

            if (destRect.Left < 0)
            {
                destRect.X += WeatherRenderTarget.Width;
                SpriteBatch.Draw(texture, destRect, targetColor);
                destRect.X -= WeatherRenderTarget.Width;
            }
        }

        /// <summary>
        /// Each vertically shifted copy also goes through DrawHorizontal, so a flake over a corner
        /// gets its diagonal copy.
        /// </summary>
        private void DrawVertical(Rectangle destRect, Texture2D texture, Color targetColor)
        {
            if (destRect.Bottom > WeatherRenderTarget.Height)
            {
                destRect.Y -= WeatherRenderTarget.Height;
                SpriteBatch.Draw(texture, destRect, targetColor);
                DrawHorizontal(destRect, texture, targetColor);
                destRect.Y += WeatherRenderTarget.Height;
            }
            if (destRect.Top < 0)
            {
                destRect.Y += WeatherRenderTarget.Height;
                SpriteBatch.Draw(texture, destRect, targetColor);
                DrawHorizontal(destRect, texture, targetColor);
                destRect.Y -= WeatherRenderTarget.Height;
            }
        }

        private class Snowflake
        {
            public Texture2D Texture;
            public Vector2 LocalPosition;
            public float Center;
            public float Angle;
            public float Radius;
            public float FallSpeed;
            public float OscSpeed;
            public float Scale;

            public Snowflake(Texture2D texture, Vector2 localPosition, float scale, float radius, float fallSpeed, float oscSpeed)
            {
                Texture = texture;
                this.LocalPosition = localPosition;
                Center = LocalPosition.X;
                this.Radius = radius;
                this.FallSpeed = fallSpeed;
                if (localPosition.X != 0)
                {
                    // Starting phase derived from X, guarded so a flake at X = 0 gets 0 rather
                    // than an infinite angle.
                    Angle = (float)Math.PI / localPosition.X;
                }
                else
                {
                    Angle = 0;
                }
                this.OscSpeed = oscSpeed;
                Scale = scale;
            }

            /// <summary>
            /// Centers the rectangle on LocalPosition. For example, a 4 by 4 texture at Scale 2 and
            /// multiplier 1 gives an 8 by 8 rect whose top-left corner is 4 left of and 4 above the
            /// position.
            /// </summary>
            public Rectangle GetLocalRect(float multiplier)
            {
                float width = Texture.Width * Scale * multiplier;
                float height = Texture.Height * Scale * multiplier;
                return new Rectangle((int)Math.Round(LocalPosition.X - width / 2), (int)Math.Round(LocalPosition.Y - height / 2), (int)Math.Round(width), (int)Math.Round(height));
            }

            public void Dispose()
            {
                Texture = null;
            }

            public void Update(float elapsedMs, int renderTargetWidth, int renderTargetHeight)
            {
                // Moves down by M_GROW_SCALE * FallSpeed * elapsedMs, and the remainder wraps Y to
                // the target height.
                LocalPosition.Y = (LocalPosition.Y + M_GROW_SCALE * FallSpeed * elapsedMs) % renderTargetHeight;
                // The angle advances by OscSpeed per millisecond and wraps by 2π. X then swings up
                // to Radius either side of the spawn column, e.g. Radius 4 at angle 0 puts it at
                // Center + 4.
                this.Angle = (this.Angle + elapsedMs * this.OscSpeed) % MathHelper.TwoPi;
                this.LocalPosition.X = Center + (float)Math.Cos((double)this.Angle) * this.Radius;
                // Wraps X into the target width, e.g. 515 becomes 3 on a target 512 wide.
                this.LocalPosition.X = this.LocalPosition.X % renderTargetWidth;
            }
        }
    }
}
