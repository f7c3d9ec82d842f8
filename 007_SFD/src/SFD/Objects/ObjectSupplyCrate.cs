/*
 * Drives a supply crate from spawn to break-open. The crate starts as a static body that flashes
 * white, and after 600 ms the server or single-player side makes it dynamic. It opens a parachute
 * if it keeps falling fast and closes it after touching something. The parachute state and the
 * crate's category live in two hidden properties whose changes PropertyValueChanged applies to the
 * body and the texture. The weapon to drop is picked in Initialize, and OnDestroyObject spawns it
 * when melee, certain projectiles or impact damage break the crate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using SFD.Effects;
using SFD.Weapons;
using SFD.Projectiles;
using Box2D.XNA;

namespace SFD.Objects
{
    public class ObjectSupplyCrate : ObjectDestructible
    {
        private Vector2 m_drawTextureOrigin = Vector2.Zero;

        /// <summary>
        /// Shared by all crates and loaded on the first Initialize; indexed by category from 0 to
        /// 5.
        /// </summary>
        private static Texture2D[] m_textureCategories = null;
        private static Texture2D m_textureParachute = null;
        private static Vector2 m_textureParachuteOrigin = Vector2.Zero;

        private Texture2D m_drawTexture;
        /// <summary>
        /// Left at its default of 0, so the random category is index 0, the value the hidden
        /// category property starts with.
        /// </summary>
        private int CATEGORY_RANDOM;
        private int CATEGORY_MEDIC = 1;
        private int CATEGORY_MELEE = 2;
        private int CATEGORY_SUPPLIES = 3;
        private int CATEGORY_PRIMARY = 4;
        private int CATEGORY_SECONDARY = 5;

        /// <summary>
        /// Stays null when no weapon was picked and on clients, and then breaking the crate drops
        /// nothing.
        /// </summary>
        private WeaponItem m_weaponItemToSpawn; // Can be null
        /// <summary>
        /// Mass is cached before the body is made static, since a static Box2D body reports zero
        /// mass; the parachute brake uses this value.
        /// </summary>
        private float m_mass;
        private bool m_parachuteEnabled;
        /// <summary>
        /// Once set, the parachute is never opened automatically again and SetParachute no longer
        /// clamps the fall speed.
        /// </summary>
        private bool m_parachuteDisabled;
        /// <summary>
        /// Blink clock for the white flash while the body is static; negative values mean the crate
        /// is drawn white.
        /// </summary>
        private float m_drawAsWhiteBlinkInterval;
        private float m_touchGroundTime = 0f;
        private bool m_wobbleSet = false;
        private float m_fallTime = 0f;
        /// <summary>
        /// Milliseconds left as a static body before the server or single-player side switches the
        /// crate to dynamic.
        /// </summary>
        private float m_stayAsStatic = 600f;

        private const float STATIC_TIME = 600f; // In ms
        private const float PARACHUTE_SPEED = 1.6f; // In m/s, fall faster
        private float CATEGORY_RANDOM_BOX_CHANCE = 0.2f; // Chance of spawning a random box
        private float CATEGORY_MEDIC_BOX_CHANCE = 0.4f; // Chance of spawning a interesting box that spawns a briefcase or revival gun

        public ObjectSupplyCrate(ObjectDataStartParams startParams) : base(startParams, null)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            // The static textures are loaded only by whichever crate initializes first, and later
            // crates reuse them.
            if (m_textureParachute == null)
            {
                m_textureParachute = SFD.Tiles.Textures.GetTexture("SupplyCrateParachute");
                // The parachute origin is its bottom centre, so the canopy sits above the point it
                // is drawn at.
                m_textureParachuteOrigin = new Vector2(m_textureParachute.Width/2f, m_textureParachute.Height);
            }
            if (m_textureCategories == null)
            {
                m_textureCategories = new Texture2D[6];
                m_textureCategories[CATEGORY_RANDOM] = SFD.Tiles.Textures.GetTexture("SupplyCrate00Random");
                m_textureCategories[CATEGORY_MEDIC] = SFD.Tiles.Textures.GetTexture("SupplyCrate00Medic");
                m_textureCategories[CATEGORY_MELEE] = SFD.Tiles.Textures.GetTexture("SupplyCrate00Melee");
                m_textureCategories[CATEGORY_SUPPLIES] = SFD.Tiles.Textures.GetTexture("SupplyCrate00Supplies");
                m_textureCategories[CATEGORY_PRIMARY] = SFD.Tiles.Textures.GetTexture("SupplyCrate00Primary");
                m_textureCategories[CATEGORY_SECONDARY] = SFD.Tiles.Textures.GetTexture("SupplyCrate00Secondary");
            }
            // Until the category property changes, crates show the random texture at index 0.
            m_drawTexture = m_textureCategories[0];
            m_drawTextureOrigin = new Vector2(m_drawTexture.Width / 2f, m_drawTexture.Height / 2f);

            if (GameOwner != GameOwnerEnum.Client)
            {
                GameWorld.WeaponSpawnManager.AddSupplyItemTracking(this);
            }
            m_mass = Body.GetMass();
            Body.SetAngularDamping(0.3f);
            // Starting static holds the crate in place while it flashes;
            // UpdateObjectBeforeBox2DStep makes it dynamic later.
            Body.SetType(BodyType.Static);

            // In edit mode the crate never updates, makes no spawn sound and gets no weapon.
            if (!GameWorld.EditMode)
            {
                EnableUpdateObject();
                InitSpawnThingy();
            }

            if (GameOwner != GameOwnerEnum.Client && !GameWorld.EditMode)
            {
                short weaponID = GameWorld.WeaponSpawnManager.GetRandomWeaponID();
                // A result of -1 leaves the weapon null and the category property at its initial
                // 0.
                if (weaponID != -1)
                {
                    m_weaponItemToSpawn = WeaponDatabase.GetWeapon(weaponID);

                    //Set category:
                    int category = CATEGORY_RANDOM; // Random
                    // A roll at or below 0.2 keeps the random look. Otherwise the weapon's own
                    // category picks the texture, and a category not listed stays random; for
                    // example, a roll of 0.7 on a primary weapon gives 4.
                    if (Constants.RANDOM.NextFloat() > CATEGORY_RANDOM_BOX_CHANCE)
                    {
                        switch (m_weaponItemToSpawn.BaseProperties.Category)
                        {
                            case WeaponCategory.Melee:
                                category = CATEGORY_MELEE;
                                break;
                            case WeaponCategory.Primary:
                                category = CATEGORY_PRIMARY;
                                break;
                            case WeaponCategory.Secondary:
                                category = CATEGORY_SECONDARY;
                                break;
                            case WeaponCategory.Supply:
                                category = CATEGORY_SUPPLIES;
                                break;
                        }
                        if (m_weaponItemToSpawn.BaseProperties.WeaponID == 13 || m_weaponItemToSpawn.BaseProperties.WeaponID == 14) // Briefcase and revival gun
                        {
                            // Weapons 13 and 14 take the medic look on a further roll below 0.4,
                            // overriding the category set by the switch.
                            if (Constants.RANDOM.NextFloat() < CATEGORY_MEDIC_BOX_CHANCE)
                            {
                                category = CATEGORY_MEDIC;
                            }
                        }
                    }
                    // The choice is written to the property rather than to the texture, so
                    // PropertyValueChanged picks the texture from it.
                    Properties.Get(ObjectPropertyID.Common_hidden_int_01).Value = category;
                }
            }
        }

        private void InitSpawnThingy()
        {
            if (GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("ItemSpawn", GetWorldPosition(), GameWorld);
            }
        }

        public override void SetProperties()
        {
            // The inherited body type property is dropped, since the crate sets its own body type:
            // static at start and dynamic later.
            this.Properties.Remove(SFD.ObjectPropertyID.Object_BodyType);
            // Category 0 and parachute false are the starting values, matching the random texture
            // and a closed parachute.
            Properties.Add(SFD.ObjectPropertyID.Common_hidden_int_01, SFD.ObjectPropertyID.NONE).SetInitialValue(0);
            Properties.Add(SFD.ObjectPropertyID.Common_hidden_bool_01, SFD.ObjectPropertyID.NONE);
            Properties.Get(ObjectPropertyID.Common_hidden_bool_01).SetInitialValue(false);
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.Common_hidden_bool_01)
            {
                bool val = (bool)propertyChanged.Value;

                // Parachute changes go through SetParachute, so m_parachuteEnabled and the speed
                // clamp follow the property.
                this.SetParachute(val);
            }

            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.Common_hidden_int_01)
            {
                int val = (int)propertyChanged.Value;

                // Out-of-range category values are ignored and leave the current texture in place.
                if (val >= 0 && val < m_textureCategories.Length)
                {
                    m_drawTexture = m_textureCategories[val];
                    m_drawTextureOrigin = new Vector2(m_drawTexture.Width / 2f, m_drawTexture.Height / 2f);
                }
            }
        }

        public void SetParachute(bool value)
        {
            m_parachuteEnabled = value;
            Properties.Get(ObjectPropertyID.Common_hidden_bool_01).Value = value;

            //Set some downwards velocity so that the parachute doesn't go into weird 'floaty' mode.
            if (!m_parachuteDisabled && m_parachuteEnabled)
            {
                // Math.Max caps the downward speed at 3: falling at -8 becomes -3, while a slower
                // or rising body keeps its vertical speed. Horizontal velocity is set to zero
                // either way.
                Body.SetLinearVelocity(new Vector2(0f, Math.Max(Body.GetLinearVelocity().Y, -3f)));
            }
        }

        private void SetSomeWobble()
        {
            if (m_parachuteEnabled)
            {
                // A single spin of 1.2 starts the sway, and it is applied only while the parachute
                // is open.
                Body.SetAngularVelocity(1.2f);
            }
        }

        public override void OnRemoveObject()
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                // Pairs with the tracking added in Initialize, so the spawn manager no longer
                // tracks a removed crate.
                GameWorld.WeaponSpawnManager.RemoveSupplyItemTracking(this);
            }
        }

        public override void ImpactHit(ObjectData otherObject, ImpactHitEventArgs e)
        {
            base.ImpactHit(otherObject, e);

            // Plain collision events deal no damage here. Only other causes, such as the player
            // event sent from PlayerMeleeHit, lower health.
            if (e.ImpactHitCause == ImpactHitCause.CollisionEvent)
            {
                return;
            }

            Health.CurrentValue -= e.ImpactDamage;

            if (GameOwner != GameOwnerEnum.Client)
            {
                // Health is lowered on every side, but only the server or single-player side
                // destroys the crate, once fullness reaches zero or below.
                if (Health.Fullness <= 0f)
                {
                    Destroy();
                }
            }
        }

        public override void PlayerMeleeHit(Player player, PlayerHitEventArgs e)
        {
            // The hit goes through ImpactHit with the ServerPlayerEvent cause, so its damage is
            // not skipped as a collision event.
            ImpactHit(player.ObjectData, new ImpactHitEventArgs(null, null, 
                    e.WorldPoint, Vector2.Zero, e.ImpactDamage, ImpactHitCause.ServerPlayerEvent));

            if (GameOwner != GameOwnerEnum.Client)
            {
                // The crate is then destroyed outright, so one melee hit breaks it whatever health
                // remains.
                Destroy();
            }

            e.HitSomething = true;
        }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            // Projectiles 17 and 29 break the crate on the server or single-player side, are
            // marked handled and have HitFlag cleared. All other projectiles fall through to the
            // base handling.
            if (projectile.Properties.ProjectileID == 17 || projectile.Properties.ProjectileID == 29)
            {
                if (GameOwner != GameOwnerEnum.Client)
                {
                    Destroy();
                }
                e.CustomHandled = true;
                projectile.HitFlag = false;
                return;
            }
            base.ProjectileHit(projectile, e);
        }

        #region Update Cycle

        public override void UpdateObjectBeforeBox2DStep(float timestep)
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                // The static countdown runs only on the server or single-player side. Timestep is
                // in seconds, so at 1/60 s each step removes about 16.7 ms and the 600 ms hold
                // lasts 36 steps.
                if (Body.GetType() == BodyType.Static)
                {
                    m_stayAsStatic -= timestep * 1000f;
                    if (m_stayAsStatic < 0f)
                    {
                        ChangeBodyType(BodyType.Dynamic);
                    }
                }
            }

            if (Body.GetType() == BodyType.Dynamic)
            {
                // Automatic opening needs 550 ms as a dynamic body and a fall faster than
                // PARACHUTE_SPEED at that moment; y is negative downward here.
                if (!m_parachuteEnabled && !m_parachuteDisabled)
                {
                    m_fallTime += timestep * 1000f;
                    if (m_fallTime >= 550f && Body.GetLinearVelocity().Y < -PARACHUTE_SPEED)
                    {
                        if (GameOwner != GameOwnerEnum.Client) // Server or single player
                        {
                            // SetParachute runs before m_parachuteDisabled is set, so its speed
                            // clamp still applies to this opening.
                            SetParachute(true);
                            m_parachuteDisabled = true;
                        }
                    }
                }

                if (GameOwner != GameOwnerEnum.Client)
                {
                    // The wobble is applied once per crate, on the first server step that finds
                    // the parachute open.
                    if (!m_wobbleSet && m_parachuteEnabled)
                    {
                        SetSomeWobble();
                        m_wobbleSet = true;
                    }
                }

                if (Body.GetLinearVelocity().Y < -PARACHUTE_SPEED && m_parachuteEnabled)
                {
                    // Each step adds an upward impulse of mass × 45 × timestep. That is a velocity
                    // change of 45 × timestep whatever the mass, or 0.75 at 1/60 s. It is applied
                    // 2 world units above the centre in body space, so a tilted crate also gets
                    // torque.
                    Body.ApplyLinearImpulse(new Vector2(0f, m_mass * 45f * timestep), Body.GetWorldPoint(new Vector2(0f, Converter.WorldToBox2D(2f))));
                }
                else
                {
                    // Slow or rising crates check for landing, which also runs when no parachute
                    // has opened. A crate that settles early therefore sets m_parachuteDisabled
                    // and never opens one.
                    if (Body.GetLinearVelocity().Y > -0.5f && GameOwner != GameOwnerEnum.Client)
                    {
                        bool touchingGround = false;
                        for (ContactEdge edge = Body.GetContactList(); edge != null; edge = edge.Next)
                        {
                            // Any touching contact counts, not only the floor.
                            if (edge.Contact.IsTouching())
                            {
                                touchingGround = true;
                                break;
                            }
                        }

                        if (touchingGround)
                        {
                            m_touchGroundTime += timestep * 1000f;
                            // Contact must hold for more than 50 ms, and any break in contact
                            // resets the count to zero.
                            if (m_touchGroundTime > 50f)
                            {
                                SetParachute(false);
                                m_parachuteDisabled = true;
                            }
                        }
                        else
                        {
                            m_touchGroundTime = 0f;
                        }
                    }
                }
            }
        }

        #endregion Update Cycle

        #region Destruction

        public override void OnDestroyObject()
        {
            if (GameOwner != GameOwnerEnum.Server)
            {
                // The break sound and effects are skipped when running as the server.
                SoundHandler.PlaySound("Break", GetWorldPosition(), GameWorld);

                EffectHandler.PlayEffect("W_P", GetWorldPosition(), GameWorld);
                EffectHandler.PlayEffect("CL_H", GetWorldPosition(), GameWorld, new Color(248, 216, 120));
            }

            if (GameOwner != GameOwnerEnum.Client && m_weaponItemToSpawn != null)
            {
                // The weapon appears at the crate's position and angle with the crate's velocity
                // plus 2 upward, and a random extra spin of up to 3 either way.
                SpawnObjectInformation soi = new SpawnObjectInformation(
                    this.GameWorld.CreateObjectData(m_weaponItemToSpawn.BaseProperties.ModelID),
                    GetWorldPosition(),
                    Body.GetAngle(),
                    1,
                    Body.GetLinearVelocity() + new Vector2(0f, 2f),
                    Body.GetAngularVelocity() + Constants.RANDOM.NextFloat(-3f, 3f));
                Body weaponItem = this.GameWorld.CreateWeaponItem(soi, true, true, true);
                ObjectWeaponItem objectRead = ((ObjectWeaponItem)ObjectData.Read(weaponItem));
                // The dropped weapon gets a despawn time of 20000 ms, or 20 s.
                objectRead.SetDespawnTime(20000f);
            }
        }

        #endregion Destruction

        #region Draw

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            Color drawColor = Color.Gray;

            // The tint flashes only while the body is static. The clock falls by ms each frame,
            // wraps by 100 after passing -50 and draws white while negative, giving roughly 50 ms
            // white and 50 ms gray. From 0 with 16 ms frames it reads -16 (white), then -64 wraps
            // to 36 (gray).
            if (Body.GetType() == BodyType.Static)
            {
                m_drawAsWhiteBlinkInterval -= ms;
                if (m_drawAsWhiteBlinkInterval < -50f)
                {
                    m_drawAsWhiteBlinkInterval += 100f;
                }
                if (m_drawAsWhiteBlinkInterval < 0f)
                {
                    drawColor = new Color(1f, 1f, 1f, 1f);
                }
            }

            if (m_drawTexture != null)
            {
                // The angle is the negated body angle, advanced along the angular velocity by the
                // same leftover step factor used for the position.
                float angle = -Body.GetAngle() - GameWorld.DrawingBox2DSimulationTimestepOver * (Body.GetAngularVelocity()); ;

                Vector2 drawPos = Body.Position;
                drawPos += GameWorld.DrawingBox2DSimulationTimestepOver * Body.GetLinearVelocity();
                SFD.Camera.ConvertBox2DToScreen(ref drawPos, out drawPos);

                spriteBatch.Draw(m_drawTexture, drawPos, null, drawColor, angle, m_drawTextureOrigin, Camera.ZoomUpscaled, m_faceDirectionSpriteEffect, 0.0f);
            }
            else
            {
                // Without a category texture, the base drawing is used with the same tint.
                DrawBase(spriteBatch, ms, drawColor);
            }

            if (m_parachuteEnabled && m_textureParachute != null)
            {
                // The canopy is anchored 5 world units above the crate centre in body space, so
                // its position follows the crate's tilt. It is drawn at angle 0, though, so it
                // stays upright.
                Vector2 draw = Converter.ConvertBox2DToWorld(Body.GetWorldPoint(new Vector2(0f, Converter.ConvertWorldToBox2D(5f))));
                Vector2 drawPoint = Camera.ConvertWorldToScreen(draw);

                spriteBatch.Draw(m_textureParachute, drawPoint, null, drawColor, 0f, m_textureParachuteOrigin, Camera.Zoom, SpriteEffects.None, 0f);
            }
        }

        #endregion Draw
    }
}
