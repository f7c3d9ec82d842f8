/*
 * Keeps loaded tile textures in a dictionary keyed by upper-cased name, with a second map
 * recording whether each texture is one solid colour. Load resolves a file path, loads it through
 * the game's content manager and registers it under its file name without extension; AddTexture
 * then computes the solid-colour flag. A static set of full paths, shared by all instances, skips
 * files already loaded in the current pass until LoadingDone clears it. GetTexture falls back to
 * an 8x8 error texture for unknown names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Tiles
{
	public class TileTextures
	{
		private GameSFD m_game;

		private Dictionary<string, Texture2D> m_textureTiles;

		/// <summary>
		/// Keyed by the name exactly as passed to CheckColoringInfo, which AddTexture has already
		/// upper-cased.
		/// </summary>
		private Dictionary<string, bool> m_textureTilesSolidColor;

		/// <summary>
		/// Static, so every instance shares it; it holds full file paths, not texture names.
		/// </summary>
		private static HashSet<string> m_alreadyLoadedFiles = new HashSet<string>();

		public Dictionary<string, Texture2D> TextureTiles
		{
			get
			{
				return this.m_textureTiles;
			}
		}

		public TileTextures(GameSFD game)
		{
			this.m_game = game;
			// Initial capacity only; both maps grow past 2000.
			this.m_textureTiles = new Dictionary<string, Texture2D>(2000);
			this.m_textureTilesSolidColor = new Dictionary<string, bool>(2000);
		}
		public bool TextureExists(string key)
		{
			key = key.ToUpper();
			return this.m_textureTiles.ContainsKey(key);
		}
		/// <summary>
		/// A registered texture wins even for NONE or NULL; unregistered, those two return the
		/// error texture silently, while any other key logs a warning, noting an empty key.
		/// </summary>
		public Texture2D GetTexture(string key)
		{
			key = key.ToUpper();
			if (this.m_textureTiles.ContainsKey(key))
			{
				return this.m_textureTiles[key];
			}
			if (key == "NONE" || key == "NULL")
			{
				return Constants.ErrorTexture8x8;
			}
			ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Could not find tile texture '" + key + "'" + ((key == string.Empty) ? " (parameter is empty string)" : ""));
			return Constants.ErrorTexture8x8;
		}
		/// <summary>
		/// Drops the entry without disposing it; Load calls it only for a texture already disposed.
		/// </summary>
		private void RemoveTexture(string name)
		{
			name = name.ToUpper();
			if (this.m_textureTiles.ContainsKey(name))
			{
				ConsoleOutput.ShowMessage(ConsoleOutputType.TextureLookup, string.Format("Removing texture: '{0}'", name));
				this.m_textureTiles.Remove(name);
			}
		}
		/// <summary>
		/// Disposes as well as removes; the solid-colour entry and the loaded-paths set are left
		/// unchanged.
		/// </summary>
		internal void Unload(string name)
		{
			Texture2D texture = null;
			name = name.ToUpper();
			if (this.m_textureTiles.TryGetValue(name, out texture))
			{
				this.m_textureTiles.Remove(name);
				texture.Dispose();
				texture = null;
			}
		}
		/// <summary>
		/// A duplicate name is logged and ignored, keeping the first texture; the passed texture is
		/// then neither stored nor disposed.
		/// </summary>
		public void AddTexture(Texture2D texture, string name)
		{
			name = name.ToUpper();
			if (this.m_textureTiles.ContainsKey(name))
			{
				ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Error: A texture with name '{0}' already exist.", name));
				return;
			}
			this.m_textureTiles.Add(name, texture);
			this.CheckColoringInfo(texture, name);
		}
		/// <summary>
		/// Reads every pixel back and compares each with the first on all four channels: four
		/// identical pixels give true, one differing alpha gives false. A texture with no pixels
		/// stays true, and a null texture removes any recorded flag.
		/// </summary>
		public void CheckColoringInfo(Texture2D texture, string name)
		{
			if (texture == null)
			{
				if (this.m_textureTilesSolidColor.ContainsKey(name))
				{
					this.m_textureTilesSolidColor.Remove(name);
				}
				return;
			}
			bool isSolidColor = true;
			Microsoft.Xna.Framework.Color[] pixels = new Microsoft.Xna.Framework.Color[texture.Width * texture.Height];
			texture.GetData<Microsoft.Xna.Framework.Color>(pixels);
			if (pixels.Length > 0)
			{
				Microsoft.Xna.Framework.Color color = pixels[0];
				for (int i = 1; i < pixels.Length; i++)
				{
					if (color.R != pixels[i].R || color.G != pixels[i].G || color.B != pixels[i].B || color.A != pixels[i].A)
					{
						isSolidColor = false;
						break;
					}
				}
			}
			if (this.m_textureTilesSolidColor.ContainsKey(name))
			{
				this.m_textureTilesSolidColor[name] = isSolidColor;
				return;
			}
			this.m_textureTilesSolidColor.Add(name, isSolidColor);
		}
		/// <summary>
		/// Uses the name as given, without upper-casing, so callers must pass the upper-case key;
		/// unknown names give false.
		/// </summary>
		public bool CheckColoringSolid(string name)
		{
			return this.m_textureTilesSolidColor.ContainsKey(name) && this.m_textureTilesSolidColor[name];
		}
		internal void LoadingDone()
		{
			TileTextures.m_alreadyLoadedFiles.Clear();
		}
		public void Load(string textureFile, bool ignoreErrors = false)
		{
			string fullPath = Constants.Paths.GetPath(Constants.Paths.ExecutablePath, textureFile);
			if (!File.Exists(fullPath))
			{
				if (ignoreErrors)
				{
					ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Error: Could not find '" + textureFile + "', make sure it exist");
					return;
				}
				throw new Exception("Error: Could not find '" + textureFile + "', make sure it exist");
			}
			else
			{
				string contentAssetPathFromFullPath = Constants.Paths.GetContentAssetPathFromFullPath(fullPath);
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(textureFile);
				// A registered but disposed texture is removed so the file loads again; a live one
				// whose path was already loaded this pass ends the call.
				if (this.TextureExists(fileNameWithoutExtension))
				{
					Texture2D texture = this.GetTexture(fileNameWithoutExtension);
					if (texture != null && texture.IsDisposed)
					{
						this.RemoveTexture(fileNameWithoutExtension);
					}
					else
					{
						if (TileTextures.m_alreadyLoadedFiles.Contains(fullPath))
						{
							return;
						}
					}
				}
				// The path is marked before loading, so a file that fails is not retried until
				// LoadingDone.
				TileTextures.m_alreadyLoadedFiles.Add(fullPath);
				Texture2D loadedTexture = null;
				Utils.WaitForGraphicsDevice();
				try
				{
					if (loadedTexture == null)
					{
						// Serialises content loading with other code locking the same object.
						lock (GameSFD.SpriteBatchResourceObject)
						{
							loadedTexture = this.m_game.Content.Load<Texture2D>(contentAssetPathFromFullPath);
						}
					}
				}
				catch
				{
					// Falls back to a Texture2DB asset and takes its Texture; if that also fails,
					// the error is logged and nothing is registered.
					try
					{
						lock (GameSFD.SpriteBatchResourceObject)
						{
							loadedTexture = this.m_game.Content.Load<Texture2DB>(contentAssetPathFromFullPath).Texture;
						}
					}
					catch
					{
						ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Failed to load texture {0}", textureFile));
						return;
					}
				}
				if (loadedTexture != null)
				{
					// Files with the same name in different folders map to one key, so AddTexture
					// rejects every one after the first.
					this.AddTexture(loadedTexture, fileNameWithoutExtension.ToUpper());
				}
				return;
			}
		}
		/// <summary>
		/// Afterwards both maps are null, so any later call on this instance throws.
		/// </summary>
		public void Dispose()
		{
			foreach (KeyValuePair<string, Texture2D> current in this.m_textureTiles)
			{
				current.Value.Dispose();
			}
			this.m_textureTiles.Clear();
			this.m_textureTiles = null;
			this.m_textureTilesSolidColor.Clear();
			this.m_textureTilesSolidColor = null;
		}
	}
}
