/*
 * A weapon lying in the world that players can pick up. Initialize looks up the weapon by ID,
 * stores it as InternalData, registers the item for supply and portal tracking, and enables
 * updates outside the editor; OnRemoveObject undoes the tracking. UpdateObject adds up lifetime,
 * which blocks activation for the first 500 ms, and runs an optional despawn countdown set by
 * SetDespawnTime or RemoveWeapon. Draw pulses the first decal's brightness and emits a periodic
 * gleam for regular weapons, while makeshift weapons are shaded by health.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Materials;
using SFD.Projectiles;
using SFD.Effects;
using Microsoft.Xna.Framework;
using System.CodeDom;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFDGameScriptInterface;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using WeaponItemType = SFD.Weapons.WeaponItemType;
using Color = Microsoft.Xna.Framework.Color;


namespace SFD.Objects
{
    public class ObjectWeaponItem : ObjectDestructible
    {
        /// <summary>
        /// Amplitude of the brightness pulse; PlayerMeleeHit also uses it as its 0.09 velocity
        /// factor.
        /// </summary>
        private const float m_glowAmount = 0.09f;
        private short m_weaponID = -1;

        /// <summary>
        /// Zero means no despawn is pending; UpdateObject only counts it down while it is positive.
        /// </summary>
        private float m_despawnTimer;
        /// <summary>
        /// Milliseconds until the next gleam effect.
        /// </summary>
        private float m_gleamTimer = 1000;
        /// <summary>
        /// Phase of the glow pulse, kept within [0, 2π).
        /// </summary>
        private float m_glowAngle;
        /// <summary>
        /// Milliseconds of updates since spawning; it stays at 0 while updates are off, as in edit
        /// mode.
        /// </summary>
        private float m_lifetime;
        private bool m_isMakeshift;

        public override bool Activateable
        {
            get
            {
                // Pickup stays blocked until more than 500 ms of updates have passed, whatever the
                // base flag says.
                return base.Activateable && m_lifetime > 500;
            }
            set
            {
                base.Activateable = value;
            }
        }

        public override bool ActivateableHighlightning
        {
            get
            {
                // Highlighting follows the same 500 ms gate as Activateable.
                return base.ActivateableHighlightning && m_lifetime > 500;
            }
            set
            {
                base.ActivateableHighlightning = value;
            }
        }

        public ObjectWeaponItem(ObjectDataStartParams startParams, short weaponID, string replacementID, params string[] debrisIDs) : base(startParams, replacementID, debrisIDs)
        {
            this.m_glowAngle = Constants.RANDOM.NextFloat(0, (float)Math.PI * 2);
            this.m_weaponID = weaponID;

            //Overrides script bridge by overriding settings and events
            this.ScriptBridge = new ObjectWeaponItemScriptBridge(this, (ObjectDataScriptBridge)this.ScriptBridge);
        }

        public override void Initialize()
        {
            base.Initialize();

            Activateable = true;
            ActivateableHighlightning = true;
            DoFireHit = false;

            // Slomo items are set upright and their rotation is locked.
            if (MapObjectID.StartsWith("ItemSlomo"))
            {
                Body.SetAngularVelocity(0);
                Body.SetFixedRotation(true);
                Body.SetTransform(Body.GetPosition(), 0);
            }

            SFD.Weapons.WeaponItem item = null;
            item = SFD.Weapons.WeaponDatabase.GetWeapon(m_weaponID);

            // An unknown ID only logs an error. InternalData is left unchanged, and m_isMakeshift
            // stays false, so the item still gleams.
            if (item != null)
            {
                this.InternalData = item;
                this.m_isMakeshift = item.BaseProperties.IsMakeshift;
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, String.Format("ObjectWeaponItem invalid weaponID: {0}", this.m_weaponID));
            }


            //Enable update if this object doesn't spawn in the editor
            if (!this.GameWorld.EditMode)
            {
                EnableUpdateObject();
            }

            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // Unknown weapons and regular weapons are tracked as supply items; makeshift
                // weapons are not.
                if (item == null || (!item.BaseProperties.IsMakeshift))
                {
                    this.GameWorld.WeaponSpawnManager.AddSupplyItemTracking(this);
                }
            }

            // This Add must stay paired with the Remove in OnRemoveObject.
            this.GameWorld.PortalsObjectsToKeepTrackOf.Add(this);
        }

        public override void OnRemoveObject()
        {
            this.GameWorld.PortalsObjectsToKeepTrackOf.Remove(this);
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                this.GameWorld.WeaponSpawnManager.RemoveSupplyItemTracking(this);
            }
        }

        public override void AfterResizeFixture()
        {
            // Weapon IDs 15 and 16 are reset upright, with rotation locked, after every fixture
            // resize.
            if (this.m_weaponID == 15 || this.m_weaponID == 16)
            {
                Body.SetAngularVelocity(0);
                Body.SetFixedRotation(true);
                Body.SetTransform(Body.GetPosition(), 0);
            }
        }

        public override void Activate(ObjectData sender)
        {
            // Only players can pick up the item; null and non-player senders are ignored.
            if (sender != null && sender.IsPlayer)
            {
                if (this.InternalData != null)
                {
                    Player player = (Player)sender.InternalData;
                    SFD.Weapons.WeaponItem weaponItem = (SFD.Weapons.WeaponItem)this.InternalData;

                    float originalHealth = 1f;
                    // This default only matters for melee weapons, since only those have their
                    // durability restored below.
                    if (weaponItem != null && weaponItem.Type == WeaponItemType.Melee && weaponItem.MWeaponData != null)
                    {
                        originalHealth = weaponItem.MWeaponData.Durability.Fullness;
                        // The picked-up melee weapon takes on the world item's health, so an item
                        // at 0.4 health gives durability 0.4.
                        weaponItem.MWeaponData.Durability.Fullness = this.Health.Fullness;
                    }

                    if (player.GrabWeaponItem(weaponItem))
                    {
                        // A successful grab removes the item from the world.
                        Remove();
                    }
                    else
                    {
                        //Restore originalHealth if player didn't grab weapon
                        if (weaponItem != null && weaponItem.Type == WeaponItemType.Melee && weaponItem.MWeaponData != null)
                        {
                            // A failed grab puts durability back to its earlier value, such as
                            // 1.0, so the weapon data does not keep the world item's health.
                            weaponItem.MWeaponData.Durability.Fullness = originalHealth;
                        }
                    }
                }
            }
        }

        public SFD.Weapons.WeaponItem GetWeaponItem()
        {
            SFD.Weapons.WeaponItem weaponItem = (SFD.Weapons.WeaponItem)this.InternalData;
            return weaponItem;
        }

        public short GetWeaponItemId()
        {
            SFD.Weapons.WeaponItem weaponItem = (SFD.Weapons.WeaponItem)this.InternalData;
            // Returns -1 when no weapon has been resolved, matching the unset m_weaponID default.
            if (weaponItem == null) { return -1; }
            else { return weaponItem.BaseProperties.WeaponID; }
        }

        public override void UpdateObject(float ms)
        {
            base.UpdateObject(ms);

            this.m_lifetime += ms;

            // Despawning is decided only on non-client owners and pauses while the item is flying
            // as a missile.
            if (this.GameOwner != GameOwnerEnum.Client && this.MissileData == null && m_despawnTimer > 0)
            {
                m_despawnTimer -= ms;
                if (m_despawnTimer <= 0)
                {
                    this.Remove();
                    // Resetting to 0 stops the removal from repeating on later updates.
                    this.m_despawnTimer = 0;
                }
            }
        }

        public void SetDespawnTime(float ms)
        {
            this.m_despawnTimer = ms;
            // Clamping to 1 ms means zero or negative input still despawns on the next update,
            // since a timer of 0 would switch the countdown off.
            if (this.m_despawnTimer < 1.0f)
            {
                this.m_despawnTimer = 1.0f;
            }
            // The countdown needs updates, so they are enabled here even in edit mode.
            EnableUpdateObject();
        }

        public void RemoveWeapon()
        {
            // Schedules removal after 1250 ms of non-missile updates.
            this.m_despawnTimer = 1250.0f;
            EnableUpdateObject();
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // The pulse advances 0.01 radians per millisecond, so one full cycle takes about 628
            // ms.
            this.m_glowAngle = (this.m_glowAngle + ms * 0.01f) % ((float)Math.PI * 2);

            // Only non-makeshift weapons gleam. Using += keeps any overshoot, so gleams stay about
            // 1000 ms apart. Both operands are bool, so & acts as a plain logical and.
            if (this.m_gleamTimer <= 0.0f & !this.m_isMakeshift)
            {
                if (this.GameOwner != GameOwnerEnum.Server)
                {
                    EffectHandler.PlayEffect("GLM", GetWorldPosition(), this.GameWorld); 
                }
                this.m_gleamTimer += 1000.0f;
            }
            this.m_gleamTimer -= ms;

            this.DrawOutlines(spriteBatch, Color.White);

            //Draw decals
            {
                // Only the first decal is drawn, so the item needs at least one decal.
                ObjectDecal decal = this.m_objectDecals[0];
                // The sine scaled to ±0.09 and shifted up gives a brightness in [0, 0.18], so the
                // grey runs from 0.5 to 0.68.
                float glowbrightness = (float)Math.Sin(this.m_glowAngle) * ObjectWeaponItem.m_glowAmount + ObjectWeaponItem.m_glowAmount;
                
                Vector2 pos = (decal.HaveOffset) ? Body.GetWorldPoint(decal.LocalOffset) : Body.Position;
                Camera.ConvertBox2DToScreen(ref pos, out pos);

                float rotation;
                rotation = -Body.GetAngle();

                Color color;
                if (!this.m_isMakeshift)
                {
                    color = new Color(0.5f + glowbrightness, 0.5f + glowbrightness, 0.5f + glowbrightness);
                }
                else
                {
                    // Makeshift weapons skip the pulse and take their grey level from their
                    // health.
                    color = new Color(new Vector3((this.Health.GetDrawColorIntensity())));
                }

                spriteBatch.Draw(decal.Texture, pos, null, color, rotation, decal.TextureOrigin, Camera.Zoom, this.m_faceDirectionSpriteEffect, 0);
            }
        }

        protected void DrawOutlines(SpriteBatch spriteBatch, Color color)
        {
        }

        public override void PlayerMeleeHit(Player player, PlayerHitEventArgs e)
        {
            // Only the grenade pickup reacts to melee; other items ignore the hit and leave
            // HitSomething unset.
            if (Tile.Key == "WPNGRENADES")
            {
                // Uses the same 0.09 factor as the thrown grenade, so the knock velocities match,
                // but no missile is registered here.
                float mult = m_glowAmount;
                float modifierX = Constants.RANDOM.NextFloat(-0.5f, 0.5f);
                float modifierRotation = Constants.RANDOM.NextFloat(-1f, 1f);

                if (player.GetCurrentMeleeWeaponInUse().Properties.WeaponID == 11 && e.PlayerHitAction == PlayerHitAction.Punch)
                {
                    Body.SetLinearVelocity(new Vector2(player.LastDirectionX * (16.0f + modifierX), (10.0f + modifierX)) * mult * 10.0f);
                    Body.SetAngularVelocity(-(float)player.LastDirectionX * 6.0f + modifierRotation);
                }
                else
                {
                    Body.SetLinearVelocity(new Vector2(player.LastDirectionX * (7 + modifierX), (8 + modifierX)) * mult * 10);
                    Body.SetAngularVelocity(-(float)player.LastDirectionX * 3 + modifierRotation);
                }

                e.HitSomething = true;
            }
        }
    }
}
