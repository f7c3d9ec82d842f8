/*
 * Decodes a single palette-indexed image from a content stream and returns it wrapped in a
 * Texture2DB. The stream holds a palette count byte and its colors, then width and height, then
 * one entry per pixel. Each entry uses a repeat-or-index encoding: a true flag copies the previous
 * decoded color, and a false flag reads a palette index. The decoded array is uploaded with one
 * SetData call to a texture made on the device from GetGraphicsDevice.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SFD.ContentPipelineExtension;

namespace SFD.Content
{
	public class Texture2DBContentTypeReader : ContentTypeReader<Texture2DB>
	{
		protected override Texture2DB Read(ContentReader input, Texture2DB existingInstance)
		{
			GraphicsDevice graphicsDevice = this.GetGraphicsDevice(input.ContentManager);
			DynamicColorTable dynamicColorTable = new DynamicColorTable();
			int colorCount = input.ReadByte();
			for (int c = 0; c < colorCount; c++)
			{
				dynamicColorTable.AddColor(input.ReadColor());
			}
			int width = input.ReadInt32();
			int height = input.ReadInt32();
			Color[] pixels = new Color[width * height];
			// Pixels flagged as repeats before any index has been read get this default Color
			// value.
			Color lastColor = new Color();
			for (int i = 0; i < pixels.Length; i++)
			{
				if (input.ReadBoolean())
				{
					pixels[i] = new Color((int)lastColor.R, (int)lastColor.G, (int)lastColor.B, (int)lastColor.A);
				}
				else
				{
					byte colorIndex = input.ReadByte();
					pixels[i] = dynamicColorTable.GetColor((int)colorIndex);
					lastColor = pixels[i];
				}
			}
			Texture2DB texture2DB = new Texture2DB();
			texture2DB.Texture = Utils.NewTexture2D(graphicsDevice, width, height);
			texture2DB.Texture.SetData<Color>(pixels);
			return texture2DB;
		}
		
		/// <summary>
		/// Throws ContentLoadException when either the graphics service or its device is absent.
		/// </summary>
		private GraphicsDevice GetGraphicsDevice(ContentManager contentManager)
		{
			IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)contentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
			if (graphicsDeviceService == null)
			{
				throw new ContentLoadException("No GraphicsDevice");
			}
			GraphicsDevice graphicsDevice = graphicsDeviceService.GraphicsDevice;
			if (graphicsDevice == null)
			{
				throw new ContentLoadException("No GraphicsDevice");
			}
			return graphicsDevice;
		}
	}
}
