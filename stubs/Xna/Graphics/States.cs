// Stand-in for XNA 4.0 render states (BlendState, SamplerState, DepthStencilState, RasterizerState): plain replacement written for this project; they only hold their values.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// These render states only hold values and are never applied. BlendState carries no blend
    /// factors, and DepthStencilState and RasterizerState hold nothing, unlike XNA's fully
    /// described states.
    /// </summary>
    public class BlendState : GraphicsResource
    {
        public static readonly BlendState AlphaBlend = new BlendState("BlendState.AlphaBlend");
        public static readonly BlendState NonPremultiplied = new BlendState("BlendState.NonPremultiplied");

        public BlendState()
        {
        }

        private BlendState(string name)
        {
            Name = name;
        }
    }

    public class SamplerState : GraphicsResource
    {
        public static readonly SamplerState PointClamp = new SamplerState(TextureFilter.Point, TextureAddressMode.Clamp, "SamplerState.PointClamp");

        public SamplerState()
        {
            Filter = TextureFilter.Linear;
            AddressU = TextureAddressMode.Wrap;
            AddressV = TextureAddressMode.Wrap;
            AddressW = TextureAddressMode.Wrap;
            MaxAnisotropy = 4;
        }

        private SamplerState(TextureFilter filter, TextureAddressMode address, string name)
            : this()
        {
            Filter = filter;
            AddressU = address;
            AddressV = address;
            AddressW = address;
            Name = name;
        }

        public TextureFilter Filter { get; set; }
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureAddressMode AddressW { get; set; }
        public int MaxAnisotropy { get; set; }
        public int MaxMipLevel { get; set; }
        public float MipMapLevelOfDetailBias { get; set; }
    }

    public class DepthStencilState : GraphicsResource
    {
    }

    public class RasterizerState : GraphicsResource
    {
    }
}
