using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SFD.ContentPipelineExtension;

namespace SFD.Content
{
	public class ItemsContentTypeReader : ContentTypeReader<Item>
	{
		protected override Item Read(ContentReader input, Item existingInstance)
		{
			GraphicsDevice graphicsDevice = this.GetGraphicsDevice(input.ContentManager);
			string text = input.ReadString();
			string text2 = input.ReadString();
			int num = input.ReadInt32();
			string text3 = input.ReadString();
			bool feedHand = input.ReadBoolean();
			bool feetSlowdown = input.ReadBoolean();
			Texture2D overlay = null;

			string model = input.ReadString();

			int tileWidth = input.ReadInt32();
			int tileHeight = input.ReadInt32();

			DynamicColorTable dynamicColorTable = new DynamicColorTable();
			int colorCount = input.ReadByte();
			for (int c = 0; c < colorCount; c++)
			{
				dynamicColorTable.AddColor(input.ReadColor());
			}
			int num2 = input.ReadInt32();
			input.ReadChar();

			ItemPart[] array = new ItemPart[num2];
			for (int j = 0; j < num2; j++)
			{
				int partType = input.ReadInt32();
				int num3 = input.ReadInt32();
				int num4 = tileWidth * tileHeight;
				Texture2D[] array2 = new Texture2D[num3];
				for (int k = 0; k < num3; k++)
				{
					bool hasTexture = input.ReadBoolean();
					
					if (hasTexture)
					{
						Color lastColor = new Color();
						Color[] colors = new Color[num4];
						for (int l = 0; l < num4; l++)
						{
							if (input.ReadBoolean())
							{
								colors[l] = new Color((int)lastColor.R, (int)lastColor.G, (int)lastColor.B, (int)lastColor.A);
							}
							else
							{
								byte colorIndex = input.ReadByte();
								colors[l] = dynamicColorTable.GetColor((int)colorIndex);
								lastColor = colors[l];
							}
						}
						input.ReadChar();
						array2[k] = Utils.NewTexture2D(graphicsDevice, tileWidth, tileHeight);
						array2[k].SetData<Color>(colors);
					}
					else
					{
						array2[k] = null;
					}
				}
				array[j] = new ItemPart(array2, partType);
			}
			return new Item(array, overlay, text2, text, num, text3, feedHand, feetSlowdown, model);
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
