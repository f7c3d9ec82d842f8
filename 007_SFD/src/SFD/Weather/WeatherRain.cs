/*
 * Renders rain as two staggered grids of drops, one for the background and one for the foreground,
 * that fall and wrap within the weather render target. Update moves both lists in step each frame.
 * DrawWeatherSource paints background drops into the background target and foreground drops into
 * the foreground target, repeating any drop that crosses an edge on the opposite side. Draw and
 * DrawBG then pass the matching layer to the base DrawScene. After Dispose, the drop lists are
 * null, so the object must not be updated or drawn.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Weather
{
    public class WeatherRain : Weather
    {
        private Texture2D m_texture;
        /// <summary>
        /// Foreground and background drops are added in pairs, so both lists have the same length;
        /// Update indexes both with one counter.
        /// </summary>
        private List<Raindrop> m_raindropPositions;
        private List<Raindrop> m_bgRaindropPositions;

        public WeatherRain() : base(256, 2, 8)
        {
            m_texture = Tiles.Textures.GetTexture("Raindrop");
            m_raindropPositions = new List<Raindrop>();
            m_bgRaindropPositions = new List<Raindrop>();

            int z = 0;
            int sep = 40;
            // Grid spacing is 40, with odd rows shifted 8 right and odd columns shifted 8 down.
            // For example, i = 40 and j = 0 place a drop at X 8 plus jitter and Y 48 after the
            // extra 8. Background drops multiply their jitter by 21 (1 + sep/2) instead of 1, and
            // fall at 0.175 against 0.2.
            for (int i = 0; i < M_WEATHER_RENDER_WORLD_TARGET_SIZE * 2; i += sep)
            {
                for (int j = 0; j < M_WEATHER_RENDER_WORLD_TARGET_SIZE * 2; j += sep)
                {
                    m_raindropPositions.Add(new Raindrop(m_texture, new Vector2(j + 8 * ((i / sep) % 2), i + 8 * ((j / sep) % 2)) + new Vector2(Constants.RANDOM.Next(-1, 1) * (i / sep % 2), 8 + Constants.RANDOM.Next(-1, 1) * (j / sep % 2)), Constants.RANDOM.NextFloat(1.5f, 2.0f), Constants.RANDOM.NextFloat(1.0f, 2.0f), 0.2f, Constants.RANDOM.NextFloat(0.001f, 0.002f)));
                    m_bgRaindropPositions.Add(new Raindrop(m_texture, new Vector2(j + 8 * ((i / sep) % 2), i + 8 * ((j / sep) % 2)) + new Vector2(Constants.RANDOM.Next(-1, 1) * (i / sep % 2 + sep / 2), 8 + Constants.RANDOM.Next(-1, 1) * (j / sep % 2 + sep / 2)), Constants.RANDOM.NextFloat(1.5f, 2.0f), Constants.RANDOM.NextFloat(1.0f, 2.0f), 0.175f, Constants.RANDOM.NextFloat(0.001f, 0.002f)));
                    z++;
                }
            }
        }

        /// <summary>
        /// Clears the texture reference on every drop before releasing both lists, then calls the
        /// base Dispose.
        /// </summary>
        public override void Dispose()
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Disposing weather rain");
            foreach (Raindrop raindrop in m_raindropPositions)
            {
                raindrop.Dispose();
            }
            m_raindropPositions.Clear();
            m_raindropPositions = null;
            foreach (Raindrop raindrop in m_bgRaindropPositions)
            {
                raindrop.Dispose();
            }
            m_bgRaindropPositions.Clear();
            m_bgRaindropPositions = null;
            base.Dispose();
        }

        /// <summary>
        /// Each foreground drop and the background drop at the same index advance together.
        /// </summary>
        public override void Update(float elapsedMs, float drawScale)
        {
            {
                for (int i = 0; i < m_raindropPositions.Count; i++)
                {
                    m_raindropPositions[i].Update(elapsedMs, WeatherRenderTarget.Width, WeatherRenderTarget.Height);
                    m_bgRaindropPositions[i].Update(elapsedMs, WeatherRenderTarget.Width, WeatherRenderTarget.Height);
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
                // At zoom 1 or above the fade is 1. Below that it falls off linearly with a floor
                // of 0.36, e.g. zoom 0.75 gives 0.5 and zoom 0.6 gives 0.36.
                if (Camera.Zoom < 1)
                {
                    fadeScale = Math.Max((Camera.Zoom - 0.5f) * 2, 0.36f);
                }

                float adjDrawScale = Camera.Zoom;
                // Drop size follows zoom divided by drawScale, e.g. zoom 2 at drawScale 2 gives 1.
                // When drawScale is below 1, the inverse zoom is used instead, e.g. zoom 2 gives
                // 0.5.
                float scale = adjDrawScale * (1 / drawScale);
                if (drawScale < 1)
                {
                    scale = 1 / adjDrawScale;
                }

                SpriteBatchBeginBGWeatherTarget();
                // Alpha is 128 scaled by the fade, so 64 at fade 0.5 and 46 at the 0.36 floor.
                Color targetColor = new Color(96, 96, 160, (int)((128f) * fadeScale));
                for (int i = 0; i < m_bgRaindropPositions.Count; i++)
                {
                    Rectangle rect = m_bgRaindropPositions[i].GetLocalRect(scale);
                    Texture2D texture = m_bgRaindropPositions[i].Texture;
                    SpriteBatch.Draw(texture, rect, targetColor);
                    // A drop that overlaps an edge is drawn again, shifted by one target width or
                    // height, so it reappears on the opposite side.
                    DrawHorizontal(rect, texture, targetColor);
                    DrawVertical(rect, texture, targetColor);
                }
                SpriteBatchEndBGWeatherTarget();

                SpriteBatchBeginWeatherTarget();
                Color newTargetColor = new Color(96, 96, 160, (int)((128f) * fadeScale));
                for (int i = 0; i < m_raindropPositions.Count; i++)
                {
                    Rectangle rect = m_raindropPositions[i].GetLocalRect(scale);
                    Texture2D texture = m_raindropPositions[i].Texture;
                    SpriteBatch.Draw(texture, rect, newTargetColor);
                    DrawHorizontal(rect, texture, newTargetColor);
                    DrawVertical(rect, texture, newTargetColor);
                }
                SpriteBatchEndWeatherTarget();
            }
        }

        /// <summary>
        /// destRect is a copy, so the shifts never reach the caller. Restoring X after the first
        /// draw keeps the second test on the original position. On a target 512 wide, a rect at X =
        /// -3 is drawn again at X = 509.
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
        /// Also passes each vertically shifted copy to DrawHorizontal, so a drop straddling a
        /// corner gets its diagonal copy too.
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

        private class Raindrop
        {
            public Texture2D Texture;
            public Vector2 LocalPosition;
            public float Center;
            public float Angle;
            public float Radius;
            public float FallSpeed;
            public float OscSpeed;
            public float Scale;

            public Raindrop(Texture2D texture, Vector2 localPosition, float scale, float radius, float fallSpeed, float oscSpeed)
            {
                Texture = texture;
                this.LocalPosition = localPosition;
                Center = LocalPosition.X;
                this.Radius = radius;
                this.FallSpeed = fallSpeed;
                if (localPosition.X != 0)
                {
                    // Starting phase derived from X, guarded so a drop at X = 0 gets 0 rather than
                    // an infinite angle.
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
            /// Centers the rectangle on LocalPosition. For example, a 4 by 16 texture at Scale 2
            /// and multiplier 1 gives an 8 by 32 rect, with its top-left corner 4 left of and 16
            /// above the position.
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
                // Moves down by M_GROW_SCALE * FallSpeed * elapsedMs, and the remainder wraps Y so
                // a drop passing the bottom re-enters near the top.
                LocalPosition.Y = (LocalPosition.Y + M_GROW_SCALE * FallSpeed * elapsedMs) % renderTargetHeight;
            }
        }
    }
}
