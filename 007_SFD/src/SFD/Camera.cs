/*
 * Holds the single static camera, made of a world position, a zoom and a screen-shake state, and
 * converts points between world, screen and Box2D coordinates. World Y grows upward while screen Y
 * grows downward, so every world-to-screen conversion flips Y around the screen centre (WIDTH2f,
 * HEIGHT2f). TestOverlap, GetAABB and GetScreenWorldBounds read bounds cached by
 * CalculateCameraArea, and ConvertBox2DToScreen reads factors cached by
 * PrepareConvertBox2DToScreenValues, so those must be recomputed after the camera moves or zooms.
 * ScreenShake records an intensity and a duration, and Update counts the duration down. While
 * intensity is non-zero, SetCameraPosition and SetCameraArea add a random offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Input = Microsoft.Xna.Framework.Input;
using Box2D.XNA;

namespace SFD
{
    /// <summary>
    /// Static gamescreen controller
    /// </summary>
    public static class Camera
    {
        /// <summary>
        /// Amount to increase zoom-level to take into account rounding errors for edge tiles.
        /// 1.002 = Normal setting
        /// </summary>
        public const float ZoomUpscaledValue = 1.002f; //1.002

        /// <summary>
        /// Camera zoom.
        /// 1 = Normal setting.
        /// </summary>
        public static float Zoom;
        /// <summary>
        /// ZoomUpscaled value for zoom-level at camera position.
        /// </summary>
        public static float ZoomUpscaled;

        /// <summary>
        /// World position for the camera
        /// </summary>
        public static Vector2 Position;

        /// <summary>
        /// Relative moves add to Position without any shake offset and without recomputing the
        /// cached bounds.
        /// </summary>
        public static void ChangePositionX(float amount)
        {
            Position += new Vector2(amount, 0);
        }

        public static void ChangePositionY(float amount)
        {
            Position += new Vector2(0, amount);
        }

        public static void ChangePosition(float amountX, float amountY)
        {
            Position += new Vector2(amountX, amountY);
        }

        public static void ChangePosition(Vector2 amount)
        {
            Position += amount;
        }

        /// <summary>
        /// Resets zoom to 1, puts the position at the origin and clears any running shake; the
        /// cached bounds and Box2D factors are not recomputed here.
        /// </summary>
        public static void Initialize()
        {
            Zoom = 1f;
            ZoomUpscaled = Zoom * Camera.ZoomUpscaledValue;
            Position = new Vector2(0);
            m_shakeTime = 0f;
            m_shakeIntensity = 0f;
        }

        private static Keys m_toggleCameraKey = Keys.Tab;
        public static Keys ToggleCameraKey { get { return Camera.m_toggleCameraKey; } }

        /// <summary>
        /// Replaces the Tab default with the first physical key bound to DebugCameraToggle, cast to
        /// an XNA Keys value.
        /// </summary>
        public static void InitializeKeys()
        {
            m_toggleCameraKey = (Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VirtualKey.DebugCameraToggle, 0).PhysicalKeyValue;
        }

        private static float m_shakeTime;
        private static float m_shakeIntensity;

        /// <summary>
        /// Counts the shake duration down by ms. Once it reaches zero, both time and intensity are
        /// cleared, which stops the offsets added by the position setters.
        /// </summary>
        public static void Update(float ms)
        {
            if (m_shakeTime > 0)
            {
                m_shakeTime -= ms;

                if (m_shakeTime <= 0f)
                {
                    m_shakeTime = 0f;
                    m_shakeIntensity = 0f;
                }

            }
        }

        /// <summary>
        /// Shakes never add up: intensity and time each keep the larger of the current and the new
        /// value. For a non-global shake the intensity fades linearly with distance from the
        /// camera. For example, 200 units away gives attenuation 1 - 200/400 = 0.5, so intensity 10
        /// becomes 5. From 380 units on, the factor stays at the 0.05 floor.
        /// </summary>
        public static void ScreenShake(Vector2 worldPosition, float intensity, float time, bool global)
        {
            float distance = (worldPosition - Position).Length();
            float attenuation = 1f;
            if (!global)
            {
                attenuation -= distance / 400f;
            }
            if (attenuation < 0.05f)
            {
                attenuation = 0.05f;
            }

            intensity *= attenuation;
            if (intensity > m_shakeIntensity)
            {
                m_shakeIntensity = intensity;
            }

            attenuation *= 1.2f;
            if (attenuation > 1f)
            {
                attenuation = 1f;
            }

            if (time > m_shakeTime)
            {
                m_shakeTime = time;
            }
        }

        /// <summary>
        /// The visible half-extents are half the screen size divided by Zoom, so at Zoom 2 the area
        /// spans half as many world units. Top lies above Position because world Y points up.
        /// </summary>
        public static void CalculateCameraArea(bool ignoreGUI)
        {
            m_worldTop = (GameSFD.HEIGHT2f / Camera.Zoom) + Camera.Position.Y;
            m_worldBottom = (-GameSFD.HEIGHT2f / Camera.Zoom) + Camera.Position.Y;
            m_worldLeft = (-GameSFD.WIDTH2f / Camera.Zoom) + Camera.Position.X;
            m_worldRight = (GameSFD.WIDTH2f / Camera.Zoom) + Camera.Position.X;
        }

        public static void CalculateCameraArea()
        {
            CalculateCameraArea(false);
        }

        private static float m_worldTop = 0f;
        public static float WorldTop { get { return Camera.m_worldTop; } }
        private static float m_worldBottom = 0f;
        public static float WorldBottom { get { return Camera.m_worldBottom; } }
        private static float m_worldLeft = 0f;
        public static float WorldLeft { get { return Camera.m_worldLeft; } }
        private static float m_worldRight = 0f;
        public static float WorldRight { get { return Camera.m_worldRight; } }

        public static Area GetScreenWorldBounds()
        {
            return new Area(Camera.WorldTop, Camera.WorldLeft, Camera.WorldBottom, Camera.WorldRight);
        }

        /// <summary>
        /// Treats the rectangle's Y as its top edge and Y - Height as its bottom in world space. It
        /// returns false only when the rectangle lies wholly left of, right of, below or above the
        /// cached view bounds, so touching edges count as overlap.
        /// </summary>
        public static bool TestOverlap(Rectangle worldArea)
        {
            if (worldArea.Right < m_worldLeft)
            {
                return false;
            }

            if (worldArea.Left > m_worldRight)
            {
                return false;
            }

            if (worldArea.Y < m_worldBottom)
            {
                return false;
            }

            if ((worldArea.Y - worldArea.Height) > m_worldTop)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills an existing AABB with the cached view bounds converted to Box2D units, so
        /// CalculateCameraArea must have run first.
        /// </summary>
        public static void GetAABB(ref AABB aabb)
        {
            aabb.lowerBound.X = Converter.WorldToBox2D(Camera.WorldLeft);
            aabb.lowerBound.Y = Converter.WorldToBox2D(Camera.WorldBottom);
            aabb.upperBound.X = Converter.WorldToBox2D(Camera.WorldRight);
            aabb.upperBound.Y = Converter.WorldToBox2D(Camera.WorldTop);
        }

        internal static float m_xp = 0f;
        internal static float m_yp = 0f;
        internal static float m_xt = 0f;
        internal static float m_yt = 0f;

        /// <summary>
        /// Folds position and zoom into an offset and a scale, so each ConvertBox2DToScreen call
        /// needs only one multiply-add per axis. The result matches ConvertWorldToScreen for a
        /// world coordinate 25 times the Box2D one, and the negative Y scale flips the axis for the
        /// screen.
        /// </summary>
        public static void PrepareConvertBox2DToScreenValues()
        {
            m_xp = GameSFD.WIDTH2f - (Camera.Position.X * Camera.Zoom);
            m_yp = GameSFD.HEIGHT2f + (Camera.Position.Y * Camera.Zoom);
            m_xt = 25f * Camera.Zoom;
            m_yt = -25f * Camera.Zoom;
        }

        /// <summary>
        /// Uses the cached factors, so results lag behind camera changes until
        /// PrepareConvertBox2DToScreenValues is called again.
        /// </summary>
        public static void ConvertBox2DToScreen(ref Vector2 box2DCoordinate, out Vector2 screenCoordinate)
        {
            screenCoordinate.X = (box2DCoordinate.X * m_xt) + m_xp;
            screenCoordinate.Y = (box2DCoordinate.Y * m_yt) + m_yp;
        }

        public static Vector2 ConvertBox2DToScreen(Vector2 box2DCoordinate)
        {
            return new Vector2((box2DCoordinate.X * m_xt) + m_xp, (box2DCoordinate.Y * m_yt) + m_yp);
        }

        /// <summary>
        /// Example: with Position (100, 50) and Zoom 2, world point (110, 40) maps to (WIDTH2f +
        /// 20, HEIGHT2f + 20), right of and below the screen centre.
        /// </summary>
        public static void ConvertWorldToScreen(float worldX, float worldY, out float screenX, out float screenY)
        {
            screenX = ((worldX - Camera.Position.X) * Camera.Zoom) + GameSFD.WIDTH2f;
            screenY = ((Camera.Position.Y - worldY) * Camera.Zoom) + GameSFD.HEIGHT2f;
        }

        public static void ConvertWorldToScreen(ref float worldToScreenX, ref float worldToScreenY)
        {
            worldToScreenX = ((worldToScreenX - Camera.Position.X) * Camera.Zoom) + GameSFD.WIDTH2f;
            worldToScreenY = ((Camera.Position.Y - worldToScreenY) * Camera.Zoom) + GameSFD.HEIGHT2f;
        }

        public static Vector2 ConvertWorldToScreen(Vector2 worldCoordinate)
        {
            return new Vector2(
                ((worldCoordinate.X - Camera.Position.X) * Camera.Zoom) + GameSFD.WIDTH2f,
                ((Camera.Position.Y - worldCoordinate.Y) * Camera.Zoom) + GameSFD.HEIGHT2f);
        }

        public static void ConvertWorldToScreen(ref Vector2 worldCoordinate, out Vector2 screenCoordinate)
        {
            screenCoordinate.X = ((worldCoordinate.X - Camera.Position.X) * Camera.Zoom) + GameSFD.WIDTH2f;
            screenCoordinate.Y = ((Camera.Position.Y - worldCoordinate.Y) * Camera.Zoom) + GameSFD.HEIGHT2f;
        }

        public static float ConvertWorldToScreenX(float worldXValue)
        {
            return ((worldXValue - Camera.Position.X) * Camera.Zoom) + GameSFD.WIDTH2f;
        }

        public static float ConvertWorldToScreenY(float worldYValue)
        {
            return ((Camera.Position.Y - worldYValue) * Camera.Zoom) + GameSFD.HEIGHT2f;
        }

        /// <summary>
        /// This is the inverse of ConvertWorldToScreen: it subtracts the screen centre, divides by
        /// Zoom, negates Y and adds Position, so Zoom must be non-zero.
        /// </summary>
        public static Vector2 ConvertScreenToWorld(Vector2 screenCoordinate)
        {
            return new Vector2(
                ConvertScreenToWorldX(screenCoordinate.X),
                ConvertScreenToWorldY(screenCoordinate.Y));
        }

        public static float ConvertScreenToWorldX(float screenX)
        {
            return ((screenX - GameSFD.WIDTH2f) / Camera.Zoom) + Camera.Position.X;
        }

        public static float ConvertScreenToWorldY(float screenY)
        {
            return -((screenY - GameSFD.HEIGHT2f) / Camera.Zoom) + Camera.Position.Y;
        }

        public static Vector2 ConvertScreenToBox2D(Vector2 screenCoordinate)
        {
            return Converter.ConvertWorldToBox2D(ConvertScreenToWorld(screenCoordinate));
        }

        /// <summary>
        /// Sets the position and, while a shake is active, adds NextFloat() * intensity - intensity
        /// / 2 on each axis, drawn fresh on every call.
        /// </summary>
        public static void SetCameraPosition(Vector2 worldPosition)
        {
            Camera.Position = worldPosition;

            if (m_shakeIntensity > 0)
            {
                Camera.Position += new Vector2((Constants.RANDOM.NextFloat() * m_shakeIntensity) - (m_shakeIntensity / 2f), (Constants.RANDOM.NextFloat() * m_shakeIntensity) - (m_shakeIntensity / 2f));
            }
        }

        /// <summary>
        /// Centres on the AABB and picks a zoom that fits its width to the screen width. When the
        /// area is relatively taller than the screen (camRatio below RATIO), the width is widened
        /// so that the height fits instead. For example, with a RATIO of 1.5, a 400 by 400 area
        /// gives camRatio 1, camWidth 600 and Zoom = WIDTHf / 600.
        /// </summary>
        public static void SetCameraArea(ref AABB aabb)
        {
            Camera.Position = Converter.ConvertBox2DToWorld(aabb.GetCenter());

            if (m_shakeIntensity > 0)
            {
                Camera.Position += new Vector2((Constants.RANDOM.NextFloat() * m_shakeIntensity) - (m_shakeIntensity / 2f), (Constants.RANDOM.NextFloat() * m_shakeIntensity) - (m_shakeIntensity / 2f));
            }

            // Bounds are truncated to whole world units before width and height are taken.
            int camAreaLeft = (int)Converter.Box2DToWorld(aabb.lowerBound.X);
            int camAreaRight = (int)Converter.Box2DToWorld(aabb.upperBound.X);
            int camWidth = camAreaRight - camAreaLeft;

            int camAreaBottom = (int)Converter.Box2DToWorld(aabb.lowerBound.Y);
            int camAreaTop = (int)Converter.Box2DToWorld(aabb.upperBound.Y);
            int camHeight = camAreaTop - camAreaBottom;

            float camRatio = (float)camWidth / camHeight;
            if (camRatio < GameSFD.RATIO)
            {
                camWidth = (int)(camWidth * (GameSFD.RATIO / camRatio));
            }

            Camera.Zoom = GameSFD.WIDTHf / camWidth;
            Camera.ZoomUpscaled = Camera.Zoom * Camera.ZoomUpscaledValue;
        }
    }
}
