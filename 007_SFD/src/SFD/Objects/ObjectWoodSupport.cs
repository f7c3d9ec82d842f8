/*
 * A wooden support that breaks along with its neighbours. When destroyed on non-client owners, it
 * spawns "WoodDebris00A" debris across half its first decal's width and may play a break sound. It
 * then destroys every "WOODSUPPORT00B" object whose fixtures overlap a 9-unit square around it. It
 * mutes each of those before destroying it, so a chain of supports plays the sound at most once
 * from this call.
 */
using System;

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
    public class ObjectWoodSupport : ObjectDestructible
    {
        /// <summary>
        /// Cleared on neighbours destroyed by the chain below, so only the support that started the
        /// break plays the sound.
        /// </summary>
        public bool DoPlayBreakSound = true;

        public ObjectWoodSupport(ObjectDataStartParams startParams)
            : base(startParams, "", new string[] { "WoodDebris00A" })
        {
        }

        public override void OnDestroyObject()
        {
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // The width is halved with integer division before the cast, so a 9-pixel-wide
                // decal gives 4.
                float halfWidth = (float)(this.GetDecals()[0].Texture.Width / 2);
                this.GameWorld.SpawnDebris(this, this.GetWorldPosition(), halfWidth, this.m_debrisIDs);

                if (this.DoPlayBreakSound)
                {
                    SoundHandler.PlaySound("Break", this.GameWorld);
                }

                #region Destroy Nearby WoodSupport
                AABB aabb;
                Vector2 position = this.Body.GetPosition();

                // The box reaches 4.5 world units from the body's position in each direction,
                // converted to Box2D units.
                float pd = Converter.WorldToBox2D(4.5f);
                Vector2 p = new Vector2(pd, pd);

                aabb.lowerBound = position - p;
                aabb.upperBound = position + p;

                this.Body.GetWorld().QueryAABB(delegate(Fixture fixture)
                {
                    if (!fixture.IsSensor())
                    {
                        if (fixture.GetUserData() != null)
                        {
                            ObjectData data = ObjectData.Read(fixture);

                            if (!data.IsPlayer)
                            {
                                if (data.Tile.Key == "WOODSUPPORT00B")
                                {
                                    ((ObjectWoodSupport)data).DoPlayBreakSound = false;
                                    // Objects with this key must be ObjectWoodSupport, because of
                                    // the cast just above. The flag is set before Destroy so that
                                    // this neighbour's own destroy handling stays silent.
                                    data.Destroy();
                                }
                            }
                        }
                    }

                    return true;
                }, ref aabb);
                #endregion
            }
        }
    }
}
