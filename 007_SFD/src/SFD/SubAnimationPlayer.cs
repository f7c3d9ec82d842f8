/*
 * Plays an animation as a chain of linked players. Each player holds a current frame, moves it
 * forward by elapsed time in Update, and raises frame events through SubAnimationFrameEvent,
 * tagged with its own index. SetAnimation keeps the old frame index, so a frame setter or
 * SetUpdatedFrame should follow it. A player links to a next player and a tail player. Marker
 * lookups walk only the next-player chain. Drawing recurses into either link at frame parts of the
 * sub-animation type, passing on the transformed position and rotation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// Plays one animation of a player (lower body, upper body...). A frame part of type
    /// ItemPart.TYPE_SUBANIMATION marks where the next sub animation player is drawn.
    /// </summary>
    public class SubAnimationPlayer
    {
        private GameSFD m_game;
        /// <summary>
        /// Passed as the second argument of every fired event so that handlers can tell the chained
        /// players apart.
        /// </summary>
        private int m_index;
        private AnimationData m_animation;
        private int m_currentFrame;
        /// <summary>
        /// Time counted toward the current frame's duration. It is reset when a frame is entered,
        /// and Update carries any leftover into the next frame.
        /// </summary>
        private float m_frameTime;
        /// <summary>
        /// Unlike m_frameTime, this keeps growing while the player is stopped.
        /// </summary>
        private float m_frameActiveTime;
        /// <summary>
        /// Set by Stop or by entering a frame whose event contains "STOP". SetAnimation and both
        /// Play overloads clear it.
        /// </summary>
        private bool m_stopped;
        /// <summary>
        /// Drawn at sub-animation markers with LocalId 0, and searched by both
        /// FindSubItemMarkerInfo overloads.
        /// </summary>
        private SubAnimationPlayer m_subAnimationPlayer;
        /// <summary>
        /// Drawn at sub-animation markers with any other LocalId. Marker searches never visit it.
        /// </summary>
        private SubAnimationPlayer m_tailSubAnimationPlayer;

        public event SubAnimationFrameEvent SubAnimationFrameEvent;

        public float Rotation { get; set; }
        public float RecoilDistance { get; set; }

        public bool IsStopped
        {
            get { return m_stopped; }
        }

        /// <summary>
        /// No animation is set yet, so FrameCount is 0 and Update and DrawAt do nothing until
        /// SetAnimation is called.
        /// </summary>
        public SubAnimationPlayer(GameSFD game, int index)
        {
            m_game = game;
            m_index = index;
            m_currentFrame = 0;
            m_frameTime = 0f;
            m_frameActiveTime = 0f;
            m_stopped = false;
            this.Rotation = 0f;
            this.RecoilDistance = 0.5f;
        }

        public void SetSubAnimationPlayer(SubAnimationPlayer subAnimationPlayer)
        {
            m_subAnimationPlayer = subAnimationPlayer;
        }

        public void SetTailSubAnimationPlayer(SubAnimationPlayer tailSubAnimationPlayer)
        {
            m_tailSubAnimationPlayer = tailSubAnimationPlayer;
        }

        /// <summary>
        /// Changes the animation, keeping the frame index (use SetFrame or SetUpdatedFrame after).
        /// </summary>
        public void SetAnimation(AnimationData animation)
        {
            m_animation = animation;
            m_stopped = false;
        }

        public AnimationData GetAnimation()
        {
            return m_animation;
        }

        public IEnumerable<AnimationFrameData> GetAllFrames()
        {
            if (m_animation == null)
            {
                // Gives callers an empty sequence instead of null when no animation is set.
                // Otherwise the animation's Frames array is returned as it is.
                return new AnimationFrameData[0];
            }
            return m_animation.Frames;
        }

        private int FrameCount
        {
            // A missing animation or frame array counts as zero frames. Every other member uses
            // this as its guard.
            get { return (m_animation == null || m_animation.Frames == null) ? 0 : m_animation.Frames.Length; }
        }

        private AnimationFrameData CurrentFrame
        {
            // Indexes without a bounds check. After SetAnimation switches to a shorter animation,
            // SetUpdatedFrame or a frame setter must run before this is read.
            get { return this.FrameCount == 0 ? null : m_animation.Frames[m_currentFrame]; }
        }

        public int GetCurrentFrameIndex()
        {
            return m_currentFrame;
        }

        public bool IsLastFrame()
        {
            // With no frames, count - 1 is -1, so the index 0 counts as the last frame.
            return m_currentFrame >= this.FrameCount - 1;
        }

        /// <summary>
        /// Gets the time in ms the current frame has been shown.
        /// </summary>
        public float GetFrameActiveTime()
        {
            return m_frameActiveTime;
        }

        public void Play()
        {
            m_stopped = false;
        }

        public void Play(int startFrame)
        {
            // SetFrame fires the start frame's events first. Clearing m_stopped afterwards means
            // that a start frame marked STOP still plays.
            this.SetFrame(startFrame);
            m_stopped = false;
        }

        public void Stop()
        {
            m_stopped = true;
        }

        public void SetFrame(int frame)
        {
            // Fires the entered frame's events. SetFrameSilent is the variant without events.
            this.SetFrame(frame, true);
        }

        public void SetFrame(int frame, bool withEvents)
        {
            this.EnterFrame(frame, withEvents);
        }

        public void SetFrameSilent(int frame)
        {
            this.EnterFrame(frame, false);
        }

        /// <summary>
        /// Keeps the current frame index after an animation change, clamped to the new animation.
        /// </summary>
        public void SetUpdatedFrame()
        {
            // Example: index 7 with a new 5-frame animation becomes 4. Timers are not reset and no
            // events fire. With zero frames the index is left unchanged.
            int count = this.FrameCount;
            if (count > 0 && m_currentFrame >= count)
            {
                m_currentFrame = count - 1;
            }
        }

        /// <summary>
        /// Goes to the first frame whose event holds the given text.
        /// </summary>
        public void SetFrameWithEvent(string frameEvent, bool withEvents)
        {
            int count = this.FrameCount;
            // Uses a substring match and takes the first frame that matches. If no frame matches,
            // the frame and timers stay unchanged.
            for (int i = 0; i < count; i++)
            {
                if (m_animation.Frames[i].Event.Contains(frameEvent))
                {
                    this.EnterFrame(i, withEvents);
                    return;
                }
            }
        }

        private void EnterFrame(int frame, bool withEvents)
        {
            int count = this.FrameCount;
            // Clamps into range. With 4 frames, 9 becomes 3 and -2 becomes 0. With no frames the
            // index is 0.
            m_currentFrame = count == 0 ? 0 : Math.Max(0, Math.Min(frame, count - 1));
            m_frameTime = 0f;
            m_frameActiveTime = 0f;
            AnimationFrameData frameData = this.CurrentFrame;
            // Checked even when withEvents is false, so a silent entry into a STOP frame still
            // stops playback.
            if (frameData != null && frameData.Event.Contains("STOP"))
            {
                m_stopped = true;
            }
            if (withEvents && frameData != null)
            {
                // EnterFrame always fires first. The checks after it are independent, so an event
                // text such as "STEP SWING" fires both Step and Swing. "HIT" must match exactly,
                // while "MELEEHIT" matches as a substring.
                this.FireEvent(AnimationEvent.EnterFrame);
                string ev = frameData.Event;
                if (ev.Contains("MELEEHIT") || ev == "HIT") this.FireEvent(AnimationEvent.MeleeHit);
                if (ev.Contains("KICK")) this.FireEvent(AnimationEvent.KickHit);
                if (ev.Contains("THROW")) this.FireEvent(AnimationEvent.Throw);
                if (ev.Contains("STEP")) this.FireEvent(AnimationEvent.Step);
                if (ev.Contains("SWING")) this.FireEvent(AnimationEvent.Swing);
            }
        }

        private void FireEvent(AnimationEvent animationEvent)
        {
            // With no subscribers nothing happens.
            if (this.SubAnimationFrameEvent != null)
            {
                this.SubAnimationFrameEvent(animationEvent, m_index);
            }
        }

        /// <summary>
        /// Advances the animation by the given time in ms.
        /// </summary>
        public void Update(double ms)
        {
            int count = this.FrameCount;
            if (count == 0)
            {
                return;
            }
            // Active time counts even while stopped, so GetFrameActiveTime still measures how long
            // a stopped frame has been shown.
            m_frameActiveTime += (float)ms;
            if (m_stopped)
            {
                return;
            }
            m_frameTime += (float)ms;
            // Limits one call to at most count frame changes, so the loop always ends. Example: 3
            // frames of 100 ms with ms = 450 moves to frame 1, frame 2, then wraps to 0. The loop
            // then stops with 150 ms kept in m_frameTime.
            int guard = count;
            while (!m_stopped && guard-- > 0)
            {
                int time = this.CurrentFrame.Time;
                // A frame with zero or negative time holds until it is changed from outside.
                if (time <= 0 || m_frameTime < time)
                {
                    break;
                }
                float left = m_frameTime - time;
                if (m_currentFrame + 1 >= count)
                {
                    // Wrapping enters frame 0 with its events, and only then fires
                    // AnimationRestart.
                    this.EnterFrame(0, true);
                    this.FireEvent(AnimationEvent.AnimationRestart);
                }
                else
                {
                    this.EnterFrame(m_currentFrame + 1, true);
                }
                // Has to come after EnterFrame, which zeroes m_frameTime, so the overshoot carries
                // into the new frame.
                m_frameTime = left;
            }
        }

        /// <summary>
        /// Finds the marker part for the given item part in this or the following sub animations.
        /// </summary>
        public AnimationPartData FindSubItemMarkerInfo(int itemPartID, int subAnimIndex, out int foundInSubAnim)
        {
            // Looks for a part with the matching GlobalId in this player's current frame, and the
            // first match wins. If there is none, it recurses into the next player with
            // subAnimIndex + 1. Example: starting at 0 and matching in the second player reports
            // 1. It reports -1 with null when the chain has no match.
            AnimationFrameData frameData = this.CurrentFrame;
            if (frameData != null && frameData.Parts != null)
            {
                foreach (AnimationPartData part in frameData.Parts)
                {
                    if (part.GlobalId == itemPartID)
                    {
                        foundInSubAnim = subAnimIndex;
                        return part;
                    }
                }
            }
            if (m_subAnimationPlayer != null)
            {
                return m_subAnimationPlayer.FindSubItemMarkerInfo(itemPartID, subAnimIndex + 1, out foundInSubAnim);
            }
            foundInSubAnim = -1;
            return null;
        }

        /// <summary>
        /// Adds the marker parts for the given item part of this and the following sub animations to the list.
        /// </summary>
        public void FindSubItemMarkerInfo(int itemPartID, List<AnimationPartData> partData)
        {
            // Collects every matching part, starting with this player and then each following
            // player, without removing duplicates.
            AnimationFrameData frameData = this.CurrentFrame;
            if (frameData != null && frameData.Parts != null)
            {
                foreach (AnimationPartData part in frameData.Parts)
                {
                    if (part.GlobalId == itemPartID)
                    {
                        partData.Add(part);
                    }
                }
            }
            if (m_subAnimationPlayer != null)
            {
                m_subAnimationPlayer.FindSubItemMarkerInfo(itemPartID, partData);
            }
        }

        /// <summary>
        /// Draws the animation at a world position.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 worldPosition, int direction, float rotation, Equipment equipment, Color color)
        {
            // Converts to screen space and uses the camera zoom as the scale.
            this.DrawAt(spriteBatch, Camera.ConvertWorldToScreen(worldPosition), rotation, Camera.Zoom, direction, equipment, color);
        }

        /// <summary>
        /// Draws the animation at a screen position.
        /// </summary>
        public void DrawOnScreen(SpriteBatch spriteBatch, Vector2 screenPosition, float rotation, float scale, int direction, Equipment equipment, Color color)
        {
            this.DrawAt(spriteBatch, screenPosition, rotation, scale, direction, equipment, color);
        }

        private void DrawAt(SpriteBatch spriteBatch, Vector2 screenPosition, float rotation, float scale, int direction, Equipment equipment, Color color)
        {
            AnimationFrameData frameData = this.CurrentFrame;
            if (frameData == null || frameData.Parts == null || equipment == null)
            {
                return;
            }
            // Computed once per frame to rotate every part offset around the draw position.
            float cos = (float)Math.Cos(rotation);
            float sin = (float)Math.Sin(rotation);
            foreach (AnimationPartData part in frameData.Parts)
            {
                // Mirrors the x offset by direction and scales it, then rotates the offset.
                // Example: part (10, 0), direction -1, scale 2 and rotation 0 give an offset of
                // (-20, 0).
                float x = part.X * direction * scale;
                float y = part.Y * scale;
                Vector2 partPosition = screenPosition + new Vector2(x * cos - y * sin, x * sin + y * cos);
                float partRotation = rotation + part.Rotation * direction;
                if (part.Type == ItemPart.TYPE_SUBANIMATION)
                {
                    // The marker itself is not drawn. The linked player is drawn at the marker's
                    // position, and that player's own Rotation is added to the marker's rotation.
                    SubAnimationPlayer sub = part.LocalId == 0 ? m_subAnimationPlayer : m_tailSubAnimationPlayer;
                    if (sub != null)
                    {
                        sub.DrawAt(spriteBatch, partPosition, partRotation + sub.Rotation, scale, direction, equipment, color);
                    }
                    continue;
                }
                SpriteEffects flip = part.Flip;
                if (direction < 0)
                {
                    // Toggles the horizontal flip for negative directions, on top of the part's
                    // own flip.
                    flip ^= SpriteEffects.FlipHorizontally;
                }
                // Draws the matching item part of each equipment layer in increasing layer order.
                // Layers with no item, no textures, a LocalId out of range or a null texture are
                // skipped.
                for (int layer = 0; layer < Equipment.TOTAL_LAYERS; layer++)
                {
                    ItemPart itemPart = equipment.GetItemPart(layer, part.Type);
                    if (itemPart == null || itemPart.Textures == null || part.LocalId >= itemPart.Textures.Length)
                    {
                        continue;
                    }
                    Texture2D texture = itemPart.Textures[part.LocalId];
                    if (texture == null)
                    {
                        continue;
                    }
                    // Rotates and scales each texture around its centre, which is computed with
                    // integer halves.
                    spriteBatch.Draw(texture, partPosition, null, color, partRotation, new Vector2(texture.Width / 2, texture.Height / 2), part.Scale * scale, flip, 0f);
                }
            }
        }

        public void Dispose()
        {
            // Clears handlers and links but does not dispose the linked players.
            this.SubAnimationFrameEvent = null;
            m_subAnimationPlayer = null;
            m_tailSubAnimationPlayer = null;
            m_animation = null;
            m_game = null;
        }
    }
}
