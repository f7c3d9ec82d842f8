/*
 * Deserializes an animation set from a content stream: a count of animations, each holding a name
 * and its frames, and each frame holding an event string, a time, collision boxes and positioned
 * parts. Read walks nested counted loops in strict stream order and builds the arrays from the
 * inside out. It passes them into AnimationFrameData, then AnimationData, and finally
 * AnimationsData.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Content
{
	public class AnimationsContentTypeReader : ContentTypeReader<AnimationsData>
	{
		protected override AnimationsData Read(ContentReader input, AnimationsData existingInstance)
		{
			// Every count is an Int32 read just before its items, so a count of zero yields an
			// empty array and reads nothing further at that level.
			int animationCount = input.ReadInt32();
			AnimationData[] animations = new AnimationData[animationCount];
			for (int i = 0; i < animationCount; i++)
			{
				string name = input.ReadString();
				int frameCount = input.ReadInt32();
				AnimationFrameData[] frames = new AnimationFrameData[frameCount];
				for (int j = 0; j < frameCount; j++)
				{
					string frameEvent = input.ReadString();
					int frameTime = input.ReadInt32();
					int collisionCount = input.ReadInt32();
					AnimationCollisionData[] collisions = new AnimationCollisionData[collisionCount];
					for (int k = 0; k < collisionCount; k++)
					{
						int type = input.ReadInt32();
						float left = input.ReadSingle();
						float top = input.ReadSingle();
						float right = input.ReadSingle();
						float bottom = input.ReadSingle();
						collisions[k] = new AnimationCollisionData(type, right, bottom, left, top);
					}
					int partCount = input.ReadInt32();
					AnimationPartData[] parts = new AnimationPartData[partCount];
					for (int l = 0; l < partCount; l++)
					{
						int index = input.ReadInt32();
						float x = input.ReadSingle();
						float y = input.ReadSingle();
						float angle = input.ReadSingle();
						// The flip value is stored as an Int32 and cast to the SpriteEffects enum.
						SpriteEffects flip = (SpriteEffects)input.ReadInt32();
						float alpha = input.ReadSingle();
						float scale = input.ReadSingle();
						string active = input.ReadString();
						parts[l] = new AnimationPartData(index, x, y, angle, flip, alpha, scale, active);
					}
					// A separator character ends each frame and is read and discarded, so the next
					// frame starts at the right position; the same holds for each animation below.
					input.ReadChar();
					frames[j] = new AnimationFrameData(parts, collisions, frameEvent, frameTime);
				}
				input.ReadChar();
				animations[i] = new AnimationData(frames, name);
			}
			return new AnimationsData(animations);
		}
	}
}
