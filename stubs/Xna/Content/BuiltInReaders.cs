// Stand-in for XNA 4.0's own content readers: plain replacement written for this project.
// Each reads the plainest form that holds what the game uses (all numbers little-endian, strings and chars as BinaryWriter writes them):
//   Microsoft.Xna.Framework.Content.Texture2DReader:   int width, int height, then width*height pixels of 4 bytes R, G, B, A (rows from the top).
//   Microsoft.Xna.Framework.Content.SpriteFontReader:  int lineSpacing, float spacing, int glyphCount, glyphCount x (char character, float width),
//                                                      bool hasDefaultCharacter, [char defaultCharacter].
//   Microsoft.Xna.Framework.Content.SoundEffectReader: int duration in milliseconds (the sound itself is not kept: nothing is played).
//   Microsoft.Xna.Framework.Content.SongReader:        int duration in milliseconds.
//   Microsoft.Xna.Framework.Content.EffectReader:      int parameterCount, parameterCount x string name, int techniqueCount, techniqueCount x string name.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    internal sealed class Texture2DReader : ContentTypeReader<Texture2D>
    {
        protected internal override Texture2D Read(ContentReader input, Texture2D existingInstance)
        {
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            byte[] pixels = input.ReadBytes(width * height * 4);
            if (pixels.Length != width * height * 4)
            {
                throw new ContentLoadException(string.Format("Error loading \"{0}\". The texture data ends too soon.", input.AssetName));
            }
            Texture2D texture = new Texture2D(input.ContentManager.GetGraphicsDevice(), width, height);
            texture.SetData(pixels);
            texture.Name = input.AssetName;
            return texture;
        }
    }

    internal sealed class SpriteFontReader : ContentTypeReader<SpriteFont>
    {
        protected internal override SpriteFont Read(ContentReader input, SpriteFont existingInstance)
        {
            int lineSpacing = input.ReadInt32();
            float spacing = input.ReadSingle();
            int glyphCount = input.ReadInt32();
            Dictionary<char, float> glyphWidths = new Dictionary<char, float>(glyphCount);
            for (int i = 0; i < glyphCount; i++)
            {
                char character = input.ReadChar();
                glyphWidths[character] = input.ReadSingle();
            }
            char? defaultCharacter = null;
            if (input.ReadBoolean())
            {
                defaultCharacter = input.ReadChar();
            }
            return new SpriteFont(glyphWidths, lineSpacing, spacing, defaultCharacter);
        }
    }

    internal sealed class SoundEffectReader : ContentTypeReader<SoundEffect>
    {
        protected internal override SoundEffect Read(ContentReader input, SoundEffect existingInstance)
        {
            return new SoundEffect(input.AssetName, TimeSpan.FromMilliseconds(input.ReadInt32()));
        }
    }

    internal sealed class SongReader : ContentTypeReader<Song>
    {
        protected internal override Song Read(ContentReader input, Song existingInstance)
        {
            return new Song(input.AssetName, TimeSpan.FromMilliseconds(input.ReadInt32()));
        }
    }

    internal sealed class EffectReader : ContentTypeReader<Effect>
    {
        protected internal override Effect Read(ContentReader input, Effect existingInstance)
        {
            List<string> parameterNames = ReadNames(input);
            List<string> techniqueNames = ReadNames(input);
            return new Effect(input.ContentManager.GetGraphicsDevice(), parameterNames, techniqueNames);
        }

        private static List<string> ReadNames(ContentReader input)
        {
            int count = input.ReadInt32();
            List<string> names = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                names.Add(input.ReadString());
            }
            return names;
        }
    }
}
