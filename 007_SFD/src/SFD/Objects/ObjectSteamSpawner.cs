/*
 * Emits steam on a timer and draws it itself. UpdateObject counts down on non-server owners. When
 * the timer runs out, it collects the effects that a "STM" effect creates, hides them from normal
 * effect drawing and keeps them in its own list. Draw then renders those effects in this object's
 * draw order and drops the finished ones. In edit mode it draws as a normal object.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;

using SFD.Code;
using SFD;
using SFD.Effects;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Projectiles;
using SFD.States;
using SFD.Materials;
using SFD.Objects;

namespace SFD.Objects
{
    public class ObjectSteamSpawner : ObjectTransparent
    {
        /// <summary>
        /// Milliseconds until the next puff. It starts at 100 so the first steam appears soon after
        /// updates begin.
        /// </summary>
        float timer = 100f;
        List<BaseEffect> steamEffects = new List<BaseEffect>();

        public ObjectSteamSpawner(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
        {
        }

        public override void Initialize()
        {
            this.EnableUpdateObject();
        }

        public override void UpdateObject(float ms)
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                this.timer -= ms;
                if (timer <= 0f)
                {
                    // Installs a fresh CreatedBaseEffects list before PlayEffect and nulls it
                    // afterward. The loop then picks up only the effects that this call created.
                    this.GameWorld.GameEffects.CreatedBaseEffects = new List<BaseEffect>();
                    EffectHandler.PlayEffect("STM", this.GetWorldPosition(), this.GameWorld);
                    foreach(BaseEffect be in this.GameWorld.GameEffects.CreatedBaseEffects)
                    {
                        // DoDraw is turned off so these effects are not drawn a second time
                        // elsewhere. This object's Draw renders them instead.
                        be.DoDraw = false;
                        this.steamEffects.Add(be);
                    }
                    this.GameWorld.GameEffects.CreatedBaseEffects.Clear();
                    this.GameWorld.GameEffects.CreatedBaseEffects = null;

                    // The interval shrinks as EFFECT_LEVEL rises: 200 ms at level 3, 300 ms at
                    // level 2 and 400 ms at any other level. Adding to the timer instead of
                    // setting it keeps any overshoot, so a timer at -15 becomes 185 at level 3.
                    switch (Constants.EFFECT_LEVEL)
                    {
                        case 3:
                            this.timer += 200f;
                            break;

                        case 2:
                            this.timer += 300f;
                            break;

                        default:
                            this.timer += 400f;
                            break;
                    }

                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (this.GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
            else
            {
                // Walks backward so RemoveAt does not shift entries that have not been visited
                // yet. Finished effects are dropped without drawing.
                for (int i = this.steamEffects.Count - 1; i >= 0; i--)
                {
                    if (this.steamEffects[i].Finished)
                    {
                        this.steamEffects.RemoveAt(i);
                    }
                    else
                    {
                        this.steamEffects[i].Draw(spriteBatch);
                    }
                }
            }
        }
    }
}
