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
			int num = input.ReadInt32();
			int num2 = input.ReadInt32();
			Color[] array = new Color[num * num2];
			Color lastColor = new Color();
			for (int i = 0; i < array.Length; i++)
			{
				if (input.ReadBoolean())
				{
					array[i] = new Color((int)lastColor.R, (int)lastColor.G, (int)lastColor.B, (int)lastColor.A);
				}
				else
				{
					byte colorIndex = input.ReadByte();
					array[i] = dynamicColorTable.GetColor((int)colorIndex);
					lastColor = array[i];
				}
			}
			Texture2DB texture2DB = new Texture2DB();
			texture2DB.Texture = Utils.NewTexture2D(graphicsDevice, num, num2);
			texture2DB.Texture.SetData<Color>(array);
			return texture2DB;
		}
		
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
