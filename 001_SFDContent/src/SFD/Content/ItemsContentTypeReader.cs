/*
 * Loads an item from a content stream: header strings and flags, a tile size, a color palette,
 * then parts whose textures store each pixel as a palette index or a repeat flag. The graphics
 * device is resolved first through the ContentManager's services, so a missing device fails the
 * load before any item data is read. Each decoded pixel array goes into a new tileWidth by
 * tileHeight texture. The textures are grouped into ItemPart objects for the returned Item.
 */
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
			string itemID = input.ReadString();
			string gameName = input.ReadString();
			int equipmentLayer = input.ReadInt32();
			string colorPalette = input.ReadString();
			bool feedHand = input.ReadBoolean();
			bool feetSlowdown = input.ReadBoolean();
			Texture2D overlay = null;

			string model = input.ReadString();

			int tileWidth = input.ReadInt32();
			int tileHeight = input.ReadInt32();

			DynamicColorTable dynamicColorTable = new DynamicColorTable();
			// The palette size is a single byte, so it holds at most 255 colors; later indices
			// refer to this order.
			int colorCount = input.ReadByte();
			for (int c = 0; c < colorCount; c++)
			{
				dynamicColorTable.AddColor(input.ReadColor());
			}
			int partCount = input.ReadInt32();
			input.ReadChar();

			ItemPart[] itemParts = new ItemPart[partCount];
			for (int j = 0; j < partCount; j++)
			{
				int partType = input.ReadInt32();
				int textureCount = input.ReadInt32();
				// Every texture of every part shares one tile size; for example, a 16 by 16 tile
				// decodes 256 pixels.
				int pixelCount = tileWidth * tileHeight;
				Texture2D[] partTextures = new Texture2D[textureCount];
				for (int k = 0; k < textureCount; k++)
				{
					bool hasTexture = input.ReadBoolean();
					
					if (hasTexture)
					{
						Color lastColor = new Color();
						Color[] colors = new Color[pixelCount];
						for (int l = 0; l < pixelCount; l++)
						{
							// A true flag repeats the last indexed color, while a false flag is
							// followed by a palette index; for example, false 3, true, true yields
							// three pixels of color 3.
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
						partTextures[k] = Utils.NewTexture2D(graphicsDevice, tileWidth, tileHeight);
						partTextures[k].SetData<Color>(colors);
					}
					else
					{
						// Textures without data stay null, so the array keeps each slot at its
						// stored position.
						partTextures[k] = null;
					}
				}
				itemParts[j] = new ItemPart(partTextures, partType);
			}
			return new Item(itemParts, overlay, gameName, itemID, equipmentLayer, colorPalette, feedHand, feetSlowdown, model);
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
