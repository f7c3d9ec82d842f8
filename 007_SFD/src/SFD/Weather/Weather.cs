/*
 * Base for weather effects. Subclasses render weather into two square render targets, foreground
 * and background, and DrawScene tiles those targets across the screen. World x is split into areas
 * of M_WEATHER_RENDER_WORLD_TARGET_SIZE units, each cut into strips of M_STRIP_SIZE. A strip can
 * carry a capped world height, which clips the foreground tiles below a surface, and it can hold a
 * ground tile placed on weather-ground objects. SetGameWorld must run before any height setter,
 * because AdjustGroundTile reads GameWorld. Drawing into a target must be wrapped by the matching
 * SpriteBatchBegin…/SpriteBatchEnd… pair before DrawScene can use the texture.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using SFD.Objects;

namespace SFD.Weather
{
    public abstract class Weather
    {
        #region Members

        /// <summary>
        /// FG draws are clipped by strip heights; BG draws are always full tiles.
        /// </summary>
        protected enum DrawSceneType
        {
            BG, FG
        }

        /// <summary>
        /// One column of the world, M_WEATHER_RENDER_WORLD_TARGET_SIZE units wide, that starts at
        /// KeyX times that size. Its strips are keyed by their absolute world x start.
        /// </summary>
        protected class WeatherPartArea
        {
            public int KeyX { get; private set; }

            public Dictionary<int, WeatherPartStrip> Strips { get; private set; }

            /// <summary>
            /// Returns the highest CurrentWorldHeight among the capped strips, or -999999 if no
            /// strip is capped. DrawScene reads it only after WorldHeightCapped is true.
            /// </summary>
            public float MaxWorldHeight
            {
                get
                {
                    float maxHeight = -999999f;
                    foreach (KeyValuePair<int, WeatherPartStrip> stripKVP in this.Strips)
                    {
                        if (stripKVP.Value.WorldHeightCapped)
                        {
                            if (stripKVP.Value.CurrentWorldHeight > maxHeight)
                            {
                                maxHeight = stripKVP.Value.CurrentWorldHeight;
                            }
                        }
                    }
                    return maxHeight;
                }
            }

            /// <summary>
            /// True if at least one strip is capped. DrawScene uses it to decide whether this
            /// column needs per-strip clipping.
            /// </summary>
            public bool WorldHeightCapped
            {
                get
                {
                    foreach (KeyValuePair<int, WeatherPartStrip> stripKVP in this.Strips)
                    {
                        if (stripKVP.Value.WorldHeightCapped)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }


            public int WeatherRenderWorldTargetSize { get; private set; }
            public int StripSize { get; private set; }

            public WeatherPartArea(int keyX, int weatherRenderWorldTargetSize, int stripSize)
            {
                this.WeatherRenderWorldTargetSize = weatherRenderWorldTargetSize;
                this.StripSize = stripSize;

                this.KeyX = keyX;

                this.Strips = new Dictionary<int, WeatherPartStrip>();

                // Builds size / stripSize strips. For example, 32 / 8 gives four strips.
                for (int x = 0; x < weatherRenderWorldTargetSize; x += stripSize)
                {
                    // Example: with keyX -2, size 32 and strip size 8, the keys are -64, -56, -48
                    // and -40.
                    int stripKeyX = keyX * weatherRenderWorldTargetSize + x;
                    this.Strips.Add(stripKeyX, new WeatherPartStrip(this, stripKeyX));
                }
            }

            /// <summary>
            /// Maps a world x to the key of the strip that contains it, or returns -1 if x lies
            /// outside [KeyX*size, KeyX*size+size).
            /// </summary>
            public int GetStripKeyFromWorldPosX(float worldPosX)
            {
                float worldMinX = this.KeyX * this.WeatherRenderWorldTargetSize;

                if (worldPosX < worldMinX)
                {
                    return -1;
                }

                float worldMaxX = worldMinX + this.WeatherRenderWorldTargetSize;

                if (worldPosX >= worldMaxX)
                {
                    return -1;
                }

                // Example: with keyX -2 and x -50, the minimum is -64, (14/8) gives 1, and the key
                // is -64 + 8 = -56.
                int internalStripKeyX = (int)((worldPosX - worldMinX) / this.StripSize);

                int stripKeyX = this.KeyX * this.WeatherRenderWorldTargetSize + (internalStripKeyX * this.StripSize);

                return stripKeyX;
            }

            public void Update(float elapsedMs)
            {
                foreach (KeyValuePair<int, WeatherPartStrip> stripKVP in this.Strips)
                {
                    stripKVP.Value.Update(elapsedMs);
                }
            }

            /// <summary>
            /// Removes every strip's ground tile from the world before dropping the strips. Strips
            /// is null afterwards, so the area must not be used again.
            /// </summary>
            public void Dispose()
            {
                foreach (KeyValuePair<int, WeatherPartStrip> stripKVP in this.Strips)
                {
                    if (stripKVP.Value.WeatherGroundTile != null)
                    {
                        stripKVP.Value.WeatherGroundTile.Remove();
                        stripKVP.Value.WeatherGroundTile = null;
                    }
                    stripKVP.Value.Dispose();
                }
                this.Strips.Clear();
                this.Strips = null;
            }
        }

        /// <summary>
        /// One vertical lane of an area. While WorldHeightCapped is true, foreground weather is not
        /// drawn below CurrentWorldHeight.
        /// </summary>
        protected class WeatherPartStrip
        {
            public WeatherPartArea ParentArea { get; private set; }
            public bool WorldHeightCapped { get; set; }
            public float CurrentWorldHeight { get; set; }
            public ObjectData WeatherGroundTile { get; set; }
            private float NextWorldHeight { get; set; }

            public int StripKey { get; private set; }

            /// <summary>
            /// The key itself is the strip's absolute world x start.
            /// </summary>
            public int WorldStripStartPositionX
            {
                get
                {
                    return this.StripKey;
                }
            }

            public WeatherPartStrip(WeatherPartArea parentArea, int stripKey)
            {
                this.ParentArea = parentArea;
                this.StripKey = stripKey;
            }

            /// <summary>
            /// While capped and above NextWorldHeight, the height falls by 0.008 per millisecond
            /// and is clamped so it never passes NextWorldHeight. For example, 100 ms lowers it by
            /// 0.8.
            /// </summary>
            public void Update(float elapsedMs)
            {
                if (this.WorldHeightCapped)
                {
                    if (this.CurrentWorldHeight > this.NextWorldHeight)
                    {
                        this.CurrentWorldHeight -= elapsedMs * 0.008f;
                        if (this.CurrentWorldHeight < this.NextWorldHeight)
                        {
                            this.CurrentWorldHeight = this.NextWorldHeight;
                        }
                    }
                }
            }

            public void Dispose()
            {
                this.ParentArea = null;
                this.WeatherGroundTile = null;
            }
        }

        private Texture2D m_WeatherBGTexture;
        private Texture2D m_weatherTexture;

        /// <summary>
        /// Strip width in world units. The constructor requires the area size to be a multiple of
        /// it.
        /// </summary>
        protected int M_STRIP_SIZE = 8;
        protected int M_WEATHER_RENDER_WORLD_TARGET_SIZE = 32;

        /// <summary>
        /// Static and shared by all Weather instances. Each constructor overwrites it, so the most
        /// recently built weather decides the value.
        /// </summary>
        public static int M_GROW_SCALE = 2;

        #endregion

        #region Properties

        protected GraphicsDevice GraphicsDevice
        {
            get
            {
                return Game.GraphicsDevice;
            }
        }

        protected SpriteBatch SpriteBatch
        {
            get
            {
                return Game.SpriteBatch;
            }
        }

        protected GameSFD Game
        {
            get
            {
                return GameSFD.Handle;
            }
        }

        protected GameWorld GameWorld { get; set; }

       
        protected RenderTarget2D WeatherRenderTarget { get; set; }
        protected RenderTarget2D WeatherBGRenderTarget { get; set; }

        protected int ScreenWidth { get; set; }
        protected int ScreenHeight { get; set; }

        /// <summary>
        /// Name of the tile created on weather-ground surfaces. It starts empty, and
        /// AdjustGroundTile creates no tile while it is empty.
        /// </summary>
        protected string WeatherGroundTile { get; set; }

        public Texture2D WeatherBGTexture
        {
            get
            {
                return this.m_WeatherBGTexture;
            }
        }

        public Texture2D WeatherTexture
        {
            get
            {
                return this.m_weatherTexture;
            }
        }

        #endregion
        /// <summary>
        /// Areas are created lazily by the height setters and keyed by area index, the same index
        /// DrawScene uses as its tile column.
        /// </summary>
        protected Dictionary<int, WeatherPartArea> WeatherAreas { get; set; }


        #region Abstract Members

        /// <summary>
        /// Updates the rain
        /// </summary>
        public abstract void Update(float elapsedMs, float drawScale);

        /// <summary>
        /// Draws all raindrops
        /// </summary>
        public abstract void DrawWeatherSource(float elapsedMs, float drawScale);

        /// <summary>
        /// Draws the array/sprite with raindrops to the screen
        /// </summary>
        public abstract void Draw(float elapsedMs, Vector2 screenPosForWorldCenter, float drawScale);

        public abstract void DrawBG(float elapsedMs, Vector2 screenPosForWorldCenter, float drawScale);

        #endregion

        public int GetStripWorldSize
        {
            get { return this.M_STRIP_SIZE; }
        }
        public int GetGrowScale
        {
            get { return Weather.M_GROW_SCALE; }
        }

        
        public int GetWeatherRenderWorldTargetSize
        {
            get { return this.M_WEATHER_RENDER_WORLD_TARGET_SIZE; }
        }


        public Weather(int weatherRenderWorldTargetSize, int growScale, int stripLaneSize)
        {
            this.WeatherGroundTile = "";

            this.M_WEATHER_RENDER_WORLD_TARGET_SIZE = weatherRenderWorldTargetSize;
            Weather.M_GROW_SCALE = growScale;
            this.M_STRIP_SIZE = stripLaneSize;

            // The area size must divide evenly into strips and must be even. Otherwise
            // construction fails before any render target is made.
            if (this.M_WEATHER_RENDER_WORLD_TARGET_SIZE % this.M_STRIP_SIZE != 0 || this.M_WEATHER_RENDER_WORLD_TARGET_SIZE % 2 != 0)
            {
                throw new System.Exception("Invalid M_STRIP_SIZE or M_WEATHER_RENDER_WORLD_TARGET_SIZE value");
            }

            // The targets have more pixels than the world units they cover. Size 32 with grow
            // scale 2 gives 64×64 targets.
            weatherRenderWorldTargetSize = weatherRenderWorldTargetSize * Weather.M_GROW_SCALE;

            this.WeatherRenderTarget = new RenderTarget2D(this.GraphicsDevice, weatherRenderWorldTargetSize, weatherRenderWorldTargetSize);
            this.WeatherBGRenderTarget = new RenderTarget2D(this.GraphicsDevice, weatherRenderWorldTargetSize, weatherRenderWorldTargetSize);

            this.WeatherAreas = new Dictionary<int, WeatherPartArea>();
        }

        public virtual void Dispose()
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Disposing weather");
            // Takes the sprite-batch resource lock so that releasing areas and render targets does
            // not interleave with other code holding the same lock.
            lock (GameSFD.SpriteBatchResourceObject)
            {
                foreach (KeyValuePair<int, WeatherPartArea> areaKVP in this.WeatherAreas)
                {
                    areaKVP.Value.Dispose();
                }
                this.WeatherAreas.Clear();
                this.WeatherAreas = null;

                this.m_weatherTexture = null;
                this.m_WeatherBGTexture = null;

                this.WeatherRenderTarget.Dispose();
                this.WeatherRenderTarget = null;

                this.WeatherBGRenderTarget.Dispose();
                this.WeatherBGRenderTarget = null;
            }
            this.GameWorld = null;
        }

        ~Weather()
        {

        }

        public void SetGameWorld(GameWorld gameWorld)
        {
            this.GameWorld = gameWorld;
        }

        /// <summary>
        /// Uncaps the strip under worldPosX and zeroes its height. Unlike
        /// RemoveWorldHeightIfFromSource, it leaves any ground tile in place. Positions with no
        /// area or no valid strip are ignored.
        /// </summary>
        public void RemoveWorldHeight(float worldPosX)
        {
            int areaKey = 0;
            // The cast truncates toward zero, so negative positions are shifted one area left. For
            // example, x = -10 with size 32 gives 0, then -1.
            areaKey = (int)(worldPosX / this.M_WEATHER_RENDER_WORLD_TARGET_SIZE);
            if (worldPosX < 0)
            {
                areaKey = areaKey - 1;
            }

            if (this.WeatherAreas.ContainsKey(areaKey))
            {
                WeatherPartArea partArea = this.WeatherAreas[areaKey];

                int stripKeyX = partArea.GetStripKeyFromWorldPosX(worldPosX);

                if (stripKeyX != -1)
                {
                    partArea.Strips[stripKeyX].WorldHeightCapped = false;
                    partArea.Strips[stripKeyX].CurrentWorldHeight = 0;
                }
            }
        }

        /// <summary>
        /// Uncaps a strip only if its current height came from the given source, meaning it is
        /// within sourceWorldDifToMatch of sourceWorldHeight. It then removes the strip's ground
        /// tile.
        /// </summary>
        public void RemoveWorldHeightIfFromSource(float worldPosX, float sourceWorldHeight, float sourceWorldDifToMatch)
        {
            int areaKey = 0;
            areaKey = (int)(worldPosX / this.M_WEATHER_RENDER_WORLD_TARGET_SIZE);
            if (worldPosX < 0)
            {
                areaKey = areaKey - 1;
            }

            if (this.WeatherAreas.ContainsKey(areaKey))
            {
                WeatherPartArea partArea = this.WeatherAreas[areaKey];

                int stripKeyX = partArea.GetStripKeyFromWorldPosX(worldPosX);

                if (stripKeyX != -1)
                {
                    if (partArea.Strips[stripKeyX].WorldHeightCapped)
                    {
                        float heightDiff = sourceWorldHeight - partArea.Strips[stripKeyX].CurrentWorldHeight;
                        // Example: current height 40, source 42 and tolerance 3 give |2| <= 3, so
                        // the strip is cleared.
                        if (Math.Abs(heightDiff) <= sourceWorldDifToMatch)
                        {
                            partArea.Strips[stripKeyX].WorldHeightCapped = false;
                            partArea.Strips[stripKeyX].CurrentWorldHeight = 0;

                            if (partArea.Strips[stripKeyX].WeatherGroundTile != null)
                            {
                                partArea.Strips[stripKeyX].WeatherGroundTile.Remove();
                                partArea.Strips[stripKeyX].WeatherGroundTile = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a strip's height to newWorldHeight only if it still matches the source height
        /// within the tolerance, or if it was not capped. In every valid case the strip ends up
        /// capped and its ground tile is re-evaluated.
        /// </summary>
        public void SetWorldHeightIfFromSource(
            float worldPosX, 
            float sourceWorldHeight, 
            float newWorldHeight, 
            float sourceWorldDifToMatch,
            Vector2 hitNormal, 
            ObjectData odHit)
        {
            int areaKey = 0;
            areaKey = (int)(worldPosX / this.M_WEATHER_RENDER_WORLD_TARGET_SIZE);
            if (worldPosX < 0)
            {
                areaKey = areaKey - 1;
            }

            WeatherPartArea partArea;
            int stripKeyX;

            // A new area is added to WeatherAreas only if the strip key is valid. In a fresh area
            // the source check is skipped.
            if (!this.WeatherAreas.ContainsKey(areaKey))
            {
                partArea = new WeatherPartArea(areaKey, this.M_WEATHER_RENDER_WORLD_TARGET_SIZE, this.M_STRIP_SIZE);
                stripKeyX = partArea.GetStripKeyFromWorldPosX(worldPosX);

                if (stripKeyX != -1)
                {
                    partArea.Strips[stripKeyX].WorldHeightCapped = true;
                    partArea.Strips[stripKeyX].CurrentWorldHeight = newWorldHeight;

                    this.WeatherAreas.Add(areaKey, partArea);

                    this.AdjustGroundTile(partArea, stripKeyX, hitNormal, odHit);
                }
                else
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Weather.SetWorldHeightIfFromSource() for worldPosX '{0}' failed to get a valid stripKeyX", worldPosX));
                }
            }
            else
            {
                partArea = this.WeatherAreas[areaKey];
                stripKeyX = partArea.GetStripKeyFromWorldPosX(worldPosX);

                if (stripKeyX != -1)
                {
                    // A capped strip whose height came from somewhere else keeps that height, but
                    // it is still marked capped and its ground tile is adjusted.
                    if (partArea.Strips[stripKeyX].WorldHeightCapped)
                    {
                        float heightDiff = sourceWorldHeight - partArea.Strips[stripKeyX].CurrentWorldHeight;
                        if (Math.Abs(heightDiff) <= sourceWorldDifToMatch)
                        {
                            partArea.Strips[stripKeyX].CurrentWorldHeight = newWorldHeight;
                        }
                    }
                    else
                    {
                        partArea.Strips[stripKeyX].CurrentWorldHeight = newWorldHeight;
                    }
                    partArea.Strips[stripKeyX].WorldHeightCapped = true;

                    this.AdjustGroundTile(partArea, stripKeyX, hitNormal, odHit);
                }
            }
        }

        /// <summary>
        /// Caps the strip under worldPosX at worldHeight, creating the area if needed. With
        /// setOnlyIfHeigher, a capped strip keeps the larger value: a strip at 50 stays at 50 when
        /// given 40.
        /// </summary>
        public void SetWorldHeight(float worldPosX, float worldHeight, bool setOnlyIfHeigher, Vector2 hitNormal, ObjectData odHit)
        {
            int areaKey = 0;
            areaKey = (int)(worldPosX / this.M_WEATHER_RENDER_WORLD_TARGET_SIZE);
            if (worldPosX < 0)
            {
                areaKey = areaKey - 1;
            }

            WeatherPartArea partArea;
            int stripKeyX;

            if (!this.WeatherAreas.ContainsKey(areaKey))
            {
                partArea = new WeatherPartArea(areaKey, this.M_WEATHER_RENDER_WORLD_TARGET_SIZE, this.M_STRIP_SIZE);
                stripKeyX = partArea.GetStripKeyFromWorldPosX(worldPosX);

                if (stripKeyX != -1)
                {
                    partArea.Strips[stripKeyX].WorldHeightCapped = true;
                    partArea.Strips[stripKeyX].CurrentWorldHeight = worldHeight;

                    this.WeatherAreas.Add(areaKey, partArea);

                    this.AdjustGroundTile(partArea, stripKeyX, hitNormal, odHit);
                }
                else
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Weather.SetWorldHeight() for worldPosX '{0}' failed to get a valid stripKeyX", worldPosX));
                }
            }
            else
            {
                partArea = this.WeatherAreas[areaKey];
                stripKeyX = partArea.GetStripKeyFromWorldPosX(worldPosX);

                if (stripKeyX != -1)
                {
                    // An uncapped strip always takes the new height, even with setOnlyIfHeigher,
                    // because its old value no longer counts.
                    if (partArea.Strips[stripKeyX].WorldHeightCapped == true && setOnlyIfHeigher == true)
                    {
                        if (worldHeight > partArea.Strips[stripKeyX].CurrentWorldHeight)
                        {
                            partArea.Strips[stripKeyX].CurrentWorldHeight = worldHeight;
                        }
                    }
                    else
                    {
                        partArea.Strips[stripKeyX].CurrentWorldHeight = worldHeight;
                    }
                    partArea.Strips[stripKeyX].WorldHeightCapped = true;

                    this.AdjustGroundTile(partArea, stripKeyX, hitNormal, odHit);
                }
            }
        }

        /// <summary>
        /// Used to create a ground tile near some hit objects
        /// </summary>
        /// <param name="partArea"></param>
        /// <param name="stripKeyX"></param>
        /// <param name="hitNormal"></param>
        /// <param name="odHit"></param>
        private void AdjustGroundTile(WeatherPartArea partArea, int stripKeyX, Vector2 hitNormal, ObjectData odHit)
        {
            // In edit mode no ground tiles are created, moved or removed.
            if (this.GameWorld.EditMode)
            {
                return;
            }

            ObjectData weatherGroundTile = null;

            // A ground tile is kept only on objects whose tile is flagged WeatherGround, and only
            // when the hit normal is within about 14 degrees of +Y (dot product > 0.97).
            if (odHit != null &&
                odHit.Tile != null &&
                odHit.Tile.WeatherGround &&
                Vector2.Dot(hitNormal, Vector2.UnitY) > 0.97f)
            {
                Body body = null;
                // The tile is created once per strip and then reused on later hits.
                if (partArea.Strips[stripKeyX].WeatherGroundTile == null && string.IsNullOrEmpty(this.WeatherGroundTile) == false)
                {
                    // GameWorld.Weather is set to null while the tile is created and restored
                    // right after, so the creation runs with no weather attached to the world.
                    Weather weatherRefHolder = this.GameWorld.Weather;
                    this.GameWorld.Weather = null;
                    body = this.GameWorld.CreateLocalTile(this.WeatherGroundTile, Vector2.Zero, 0.0f);
                    this.GameWorld.Weather = weatherRefHolder;


                    if (body != null)
                    {
                        partArea.Strips[stripKeyX].WeatherGroundTile = ObjectData.Read(body);
                    }
                }

                weatherGroundTile = partArea.Strips[stripKeyX].WeatherGroundTile;


                if (weatherGroundTile != null)
                {
                    body = weatherGroundTile.Body;
                    if (body != null)
                    {
                        // Subtracting π/2 makes a normal of (0, 1) give angle 0. The tile is
                        // placed 4 units right of the strip start and 4 units below the capped
                        // height.
                        float angle = (float)(Math.Atan2(hitNormal.Y, hitNormal.X) - (MathHelper.PiOver2));
                        body.SetTransform(Converter.ConvertWorldToBox2D(new Vector2(stripKeyX + 4, partArea.Strips[stripKeyX].CurrentWorldHeight - 4)), angle);
                    }

                    weatherGroundTile.BringToFront();
                }
            }
            else
            {
                // A hit that does not qualify removes the strip's existing ground tile.
                if (partArea.Strips[stripKeyX].WeatherGroundTile != null)
                {
                    partArea.Strips[stripKeyX].WeatherGroundTile.Remove();
                    partArea.Strips[stripKeyX].WeatherGroundTile = null;
                }
            }
        }

        public void SetScreenSize(int width, int height)
        {
            this.ScreenWidth = width;
            this.ScreenHeight = height;
        }


        /// <summary>
        /// Redirects drawing to the foreground target, cleared to transparent. It must be paired
        /// with SpriteBatchEndWeatherTarget.
        /// </summary>
        protected void SpriteBatchBeginWeatherTarget()
        {
            this.GraphicsDevice.SetRenderTarget(WeatherRenderTarget);
            this.GraphicsDevice.Clear(Color.Transparent);
            Game.StartSpriteBatch(this.SpriteBatch);
        }

        protected void SpriteBatchBeginBGWeatherTarget()
        {
            this.GraphicsDevice.SetRenderTarget(WeatherBGRenderTarget);
            this.GraphicsDevice.Clear(Color.Transparent);
            Game.StartSpriteBatch(this.SpriteBatch);
        }

        /// <summary>
        /// Ends the batch and returns drawing to the back buffer. Only then is the target published
        /// as WeatherTexture, which stays null until the first call.
        /// </summary>
        protected void SpriteBatchEndWeatherTarget()
        {
            this.SpriteBatch.End();
            this.GraphicsDevice.SetRenderTarget(null);

            this.m_weatherTexture = WeatherRenderTarget;
        }

        protected void SpriteBatchEndBGWeatherTarget()
        {
            this.SpriteBatch.End();
            this.GraphicsDevice.SetRenderTarget(null);

            this.m_WeatherBGTexture = WeatherBGRenderTarget;
        }


        /// <summary>
        /// Tiles the chosen weather texture over the visible screen, one tile per area column and
        /// row. For FG, any column with capped strips is drawn strip by strip so weather stops at
        /// each strip's height.
        /// </summary>
        protected void DrawScene(Vector2 screenPosForWorldCenter, float drawScale, DrawSceneType drawSceneType)
        {
            // Below a scale of 0.2, nothing is drawn.
            if (drawScale < 0.2f)
            {
                return;
            }

            Texture2D texture = null;
            if (drawSceneType == DrawSceneType.FG)
            {
                texture = this.WeatherTexture;
            }
            else if (drawSceneType == DrawSceneType.BG)
            {
                texture = this.WeatherBGTexture;
            }
            else
            {
                throw new NotImplementedException("DrawSceneType " + drawSceneType.ToString() + " not yet implemented for Weather.DrawScene()");
            }

            if (texture == null)
            {
                return;
            }

            Color tintColor = Color.Gray;

            // Undoes the grow scale so one texture tile spans the area size times drawScale on
            // screen. Size 32, grow 2 and drawScale 2 give a 64-pixel texture drawn at scale 1,
            // which is 64 pixels.
            drawScale /= Weather.M_GROW_SCALE;

            float textBlockPartWidth = texture.Width * drawScale;
            float textBlockPartHeight = texture.Height * drawScale;

            // Index of the first column at the screen's left edge. With a world-center screen x of
            // 100 and a tile width of 64, it is -1.
            int beginPartX = -(int)(screenPosForWorldCenter.X / textBlockPartWidth);
            int beginPartY = -(int)(screenPosForWorldCenter.Y / textBlockPartHeight);

            int endPartX = beginPartX + (int)Math.Ceiling(this.ScreenWidth / textBlockPartWidth);
            int endPartY = beginPartY + (int)Math.Ceiling(this.ScreenHeight / textBlockPartHeight);

            // One extra tile on each side of the visible range covers partial tiles at the edges.
            // partX doubles as the area key.
            for (int partX = beginPartX - 1; partX <= endPartX; ++partX)
            {
                WeatherPartArea partArea = null;
                if (this.WeatherAreas.ContainsKey(partX))
                {
                    partArea = this.WeatherAreas[partX];
                }

                for (int partY = beginPartY - 1; partY <= endPartY; ++partY)
                {
                    Vector2 position = new Vector2(partX * textBlockPartWidth, partY * textBlockPartHeight);

                    position += screenPosForWorldCenter;

                    if (drawSceneType == DrawSceneType.FG && partArea != null && partArea.WorldHeightCapped)
                    {
                        // World height of the bottom edge of this tile row, since row partY spans
                        // world heights from -(partY+1)*size up to -partY*size.
                        float worldDrawHeight = -((partY + 1) * this.M_WEATHER_RENDER_WORLD_TARGET_SIZE);
                        // If the row's bottom is above every capped strip, the whole tile is drawn
                        // in one call.
                        if (worldDrawHeight > partArea.MaxWorldHeight)
                        {
                            this.SpriteBatch.Draw(texture, position, null, tintColor, 0, Vector2.Zero, drawScale, SpriteEffects.None, 0);
                            continue;
                        }

                        Vector2 pos;
                        Rectangle sourceRec;

                        foreach (KeyValuePair<int, WeatherPartStrip> stripKVP in partArea.Strips)
                        {
                            // Uncapped strips, and strips whose surface lies below this row, are
                            // drawn at full height.
                            if (!stripKVP.Value.WorldHeightCapped || (worldDrawHeight > stripKVP.Value.CurrentWorldHeight))
                            {
                                pos = position;
                                // Source x is the strip's offset inside its area in texels. For
                                // example, strip -56 in area -2 gives (-56+64)*2 = 16, with a
                                // width of 8*2 = 16.
                                sourceRec = new Rectangle(
                                    (stripKVP.Value.WorldStripStartPositionX - (partX * this.M_WEATHER_RENDER_WORLD_TARGET_SIZE)) * Weather.M_GROW_SCALE,
                                    0,
                                    this.M_STRIP_SIZE * Weather.M_GROW_SCALE,
                                    this.M_WEATHER_RENDER_WORLD_TARGET_SIZE * Weather.M_GROW_SCALE);
                                pos.X += sourceRec.X * drawScale;

                                this.SpriteBatch.Draw(texture, pos, sourceRec, tintColor, 0, Vector2.Zero, drawScale, SpriteEffects.None, 0);
                            }
                            else
                            {
                                // How far the surface rises above the row's bottom. Example: size
                                // 32, row bottom 64 and surface 80 give 16, so only the upper
                                // (32-16)*2 = 32 texel rows are drawn. A value of 32 or more hides
                                // the strip in this row.
                                int drawHeight = (int)(stripKVP.Value.CurrentWorldHeight - worldDrawHeight);
                                if (drawHeight < this.M_WEATHER_RENDER_WORLD_TARGET_SIZE)
                                {
                                    pos = position;

                                    sourceRec = new Rectangle(
                                         (stripKVP.Value.WorldStripStartPositionX - (partX * this.M_WEATHER_RENDER_WORLD_TARGET_SIZE)) * Weather.M_GROW_SCALE,
                                         0,
                                         this.M_STRIP_SIZE * Weather.M_GROW_SCALE,
                                         (this.M_WEATHER_RENDER_WORLD_TARGET_SIZE - drawHeight) * Weather.M_GROW_SCALE);
                                    pos.X += sourceRec.X * drawScale;

                                    this.SpriteBatch.Draw(texture, pos, sourceRec, tintColor, 0, Vector2.Zero, drawScale, SpriteEffects.None, 0);
                                }
                            }
                        }
                    }
                    else
                    {
                        // BG tiles, and columns with no capped strip, are drawn whole.
                        this.SpriteBatch.Draw(texture, position, null, tintColor, 0, Vector2.Zero, drawScale, SpriteEffects.None, 0);
                    }
                }
            }
        }
    }
}
