using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Content
{
	public class AnimationsContentTypeReader : ContentTypeReader<AnimationsData>
	{
		protected override AnimationsData Read(ContentReader input, AnimationsData existingInstance)
		{
			int num = input.ReadInt32();
			AnimationData[] array = new AnimationData[num];
			for (int i = 0; i < num; i++)
			{
				string name = input.ReadString();
				int num2 = input.ReadInt32();
				AnimationFrameData[] array2 = new AnimationFrameData[num2];
				for (int j = 0; j < num2; j++)
				{
					string text = input.ReadString();
					int num3 = input.ReadInt32();
					int num4 = input.ReadInt32();
					AnimationCollisionData[] array3 = new AnimationCollisionData[num4];
					for (int k = 0; k < num4; k++)
					{
						int type = input.ReadInt32();
						float left = input.ReadSingle();
						float top = input.ReadSingle();
						float right = input.ReadSingle();
						float bottom = input.ReadSingle();
						array3[k] = new AnimationCollisionData(type, right, bottom, left, top);
					}
					int num5 = input.ReadInt32();
					AnimationPartData[] array4 = new AnimationPartData[num5];
					for (int l = 0; l < num5; l++)
					{
						int index = input.ReadInt32();
						float x = input.ReadSingle();
						float y = input.ReadSingle();
						float angle = input.ReadSingle();
						SpriteEffects flip = (SpriteEffects)input.ReadInt32();
						float alpha = input.ReadSingle();
						float scale = input.ReadSingle();
						string active = input.ReadString();
						array4[l] = new AnimationPartData(index, x, y, angle, flip, alpha, scale, active);
					}
					input.ReadChar();
					array2[j] = new AnimationFrameData(array4, array3, text, num3);
				}
				input.ReadChar();
				array[i] = new AnimationData(array2, name);
			}
			return new AnimationsData(array);
		}
	}
}
