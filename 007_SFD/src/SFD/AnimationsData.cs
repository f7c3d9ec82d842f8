/*
 * Holds character animation data loaded from content. The data is a set of named animations; each
 * animation is a sequence of frames, and each frame lists positioned item parts, collision boxes,
 * an event tag and a time. Animations.Load fills the shared static Data through the XNA content
 * manager. AnimationsData indexes the loaded array by name, so a lookup for a missing name can
 * fall back to the animation named "Error". The frame and part constructors derive extra fields
 * once, at load time.
 */
using System;
using System.Collections.Generic;

namespace SFD
{
    public class AnimationData
    {
        public AnimationFrameData[] Frames { get; private set; }
        public string Name { get; private set; }

        public AnimationData(AnimationFrameData[] frames, string name)
        {
            Frames = frames;
            Name = name;
        }
    }

    public class AnimationFrameData
    {
        public AnimationPartData[] Parts { get; private set; }
        public AnimationCollisionData[] Collisions { get; private set; }
        public string Event { get; private set; }
        public bool IsRecoil { get; private set; }
        public int Time { get; private set; }

        public AnimationFrameData(AnimationPartData[] parts, AnimationCollisionData[] collisions, string frameEvent, int time)
        {
            Parts = parts;
            Collisions = collisions;
            // frameEvent must not be null, because ToUpper is called on it; storing it upper-cased
            // makes the RECOIL test below independent of the source casing.
            Event = frameEvent.ToUpper();
            Time = time;
            // Matches "RECOIL" anywhere in the event, so "recoilStart" becomes "RECOILSTART" and
            // sets IsRecoil to true.
            IsRecoil = this.Event.Contains("RECOIL");
        }
    }

    public class AnimationPartData
    {
        public int GlobalId { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Rotation { get; private set; }
        public Microsoft.Xna.Framework.Graphics.SpriteEffects Flip { get; private set; }
        public Microsoft.Xna.Framework.Vector2 Scale { get; private set; }
        public string PostFix { get; private set; }

        public int Type { get; private set; }
        public int LocalId { get; private set; }

        public AnimationPartData(int id, float x, float y, float rotation, Microsoft.Xna.Framework.Graphics.SpriteEffects flip, float sx, float sy, string postFix)
        {
            GlobalId = id;
            X = x;
            Y = y;
            Rotation = rotation;
            Flip = flip;
            // Type and LocalId are split out of the global part id by the ItemPart helpers here,
            // so the split happens once per part rather than on every use.
            this.Type = ItemPart.GlobalIndexToType(GlobalId);
            this.LocalId = ItemPart.GlobalIndexToLocalIndex(GlobalId);
            Scale = new Microsoft.Xna.Framework.Vector2(sx, sy);
            PostFix = postFix;
        }
    }

    public class AnimationCollisionData
    {
        public const int LEGS = 1;
        public const int BODY = 2;
        public const int HEAD = 3;

        public int Id { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }

        public AnimationCollisionData(int id, float x, float y, float width, float height)
        {
            Id = id;
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public class AnimationsData
    {
        public AnimationData[] Animations { get; private set; }
        
        public Dictionary<string, AnimationData> DicAnimations { get; private set; }

        public AnimationsData(AnimationData[] animations)
        {
            // Dictionary.Add throws on a duplicate or null name, so every loaded animation must
            // have a unique, non-null Name.
            DicAnimations = new Dictionary<string, AnimationData>();
            Animations = animations;

            foreach (var anim in animations)
            {
                DicAnimations.Add(anim.Name, anim);
            }
        }

        public AnimationData GetAnimation(string animationName)
        {
            // On a miss, the error is logged and the lookup is retried with "Error", so the loaded
            // data must contain an animation with that name.
            if(this.DicAnimations.ContainsKey(animationName))
            {
                return DicAnimations[animationName];
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Missing animation: '{0}'.", animationName));
                return GetAnimation("Error");
            }
        }

        public AnimationData GetAnimation(int animationIndex)
        {
            // There is no range check; an index outside the array throws IndexOutOfRangeException.
            return Animations[animationIndex];
        }
    }

    public static class Animations
    {
        /// <summary>
        /// Stays null until Load has run, so every caller must run after loading.
        /// </summary>
        public static AnimationsData Data;

        public static void Load(Microsoft.Xna.Framework.Game game)
        {
            // The relative path "Data\Animations\char_anims" is passed through
            // Constants.GetLoadPath before the content manager reads it.
            Data = game.Content.Load<AnimationsData>(Constants.GetLoadPath(System.IO.Path.Combine("Data\\Animations\\", "char_anims")));
        }
    }
}
