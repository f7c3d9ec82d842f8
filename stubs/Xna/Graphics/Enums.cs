// Stand-in for XNA 4.0 graphics enumerations: plain replacement written for this project.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Sprite, surface, sampling and device-status enumerations, where SurfaceFormat has only
    /// Color, unlike XNA's many formats.
    /// </summary>
    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
        FlipVertically = 2,
    }

    public enum SpriteSortMode
    {
        Deferred,
        Immediate,
        Texture,
        BackToFront,
        FrontToBack,
    }

    public enum SurfaceFormat
    {
        Color = 0,
    }

    public enum TextureFilter
    {
        Linear,
        Point,
        Anisotropic,
        LinearMipPoint,
        PointMipLinear,
        MinLinearMagPointMipLinear,
        MinLinearMagPointMipPoint,
        MinPointMagLinearMipLinear,
        MinPointMagLinearMipPoint,
    }

    public enum TextureAddressMode
    {
        Wrap,
        Clamp,
        Mirror,
    }

    public enum GraphicsDeviceStatus
    {
        Normal,
        Lost,
        NotReset,
    }
}
