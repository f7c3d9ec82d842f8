/*
 * Default reactions of a map object to being hit by an impact, a projectile, an explosion or a
 * player's attack, and to striking a player as a missile. The material of the hit fixture supplies
 * a power multiplier, a calculation type (Fixed, Weight or WeightCap) and a power cap, and these
 * size the Box2D impulse. Damage goes through the object's Take…Damage methods. The player and
 * missile paths also route through objectData.ImpactHit. A calculation type a handler does not
 * handle only logs an error.
 */
namespace SFD
{
    using Box2D.XNA;
    using Microsoft.Xna.Framework;
    using SFD.Materials;
    using SFD.Projectiles;
    using System;
    using SFD.Tiles;
    using SFD.Effects;

    public class ObjectDataMethods
    {
        /// <summary>
        /// Damage applies only when the object is destructible and the impact reaches the
        /// material's threshold, and then the full amount applies, not just the excess. With
        /// threshold 5, a 4.9 hit is ignored and a 5.0 hit deals 5.
        /// </summary>
        internal static void DefaultImpactHit(ObjectData objectData, ObjectData otherObject, ImpactHitEventArgs e)
        {
            if (!objectData.Destructable)
            {
                return;
            }
            if (e.ImpactDamage >= objectData.Tile.Material.Resistance.Impact.Threshold)
            {
                objectData.TakeImpactDamage(e.ImpactDamage);
            }
        }

        internal static void DefaultProjectileHit(ObjectData objectData, Projectile projectile,
                                                  ProjectileHitEventArgs e)
        {
            // Damage is taken on every projectile hit, before any push. Only dynamic bodies are
            // pushed afterwards.
            objectData.TakeProjectileDamage(projectile);
            if (objectData.Body.GetType() == BodyType.Dynamic)
            {
                bool shootObject = true;
                // An object some player is using as cover is not pushed, so the shot damages it
                // but leaves it in place.
                for (int i = 0; i < objectData.GameWorld.Players.Count; i++)
                {
                    if (objectData.GameWorld.Players[i].CoverObject == objectData)
                    {
                        shootObject = false;
                        break;
                    }
                }
                if (shootObject)
                {
                    // Defaults when the fixture has no material: power 1, Fixed calculation and no
                    // cap.
                    float weaponEffect = 1f;
                    float powerCap = 0f;
                    Materials.HitCalculationType hitCalc = Materials.HitCalculationType.Fixed;
                    Material hitMaterial = objectData.Tile.GetTileFixtureMaterial(projectile.HitFixtureIndex);
                    if (hitMaterial != null)
                    {
                        weaponEffect = hitMaterial.Hit.Projectile.Power;
                        hitCalc = hitMaterial.Hit.Projectile.CalcType;
                        powerCap = hitMaterial.Hit.Projectile.PowerCap;
                    }
                    if (hitCalc == Materials.HitCalculationType.Fixed)
                    {
                        // Fixed: the impulse is ObjectForce × power. The hit body's mass, or 1
                        // when there is no fixture, can only lower it, to force × mass × 100, and
                        // only when the mass is below 0.01. With force 10 and mass 0.005, 5 is
                        // applied. The impulse acts at the projectile's position, converted to
                        // Box2D units.
                        float mass = (e.HitFixture != null) ? e.HitFixture.GetBody().GetMass() : 1f;
                        float new_force = projectile.Properties.ObjectForce * weaponEffect;
                        float newForceAtMaxMass = new_force * mass;
                        if (new_force > newForceAtMaxMass * 100f)
                        {
                            new_force = newForceAtMaxMass * 100f;
                        }
                        objectData.Body.ApplyLinearImpulse(projectile.Direction * new_force, Converter.WorldToBox2D(projectile.Position));
                    }
                    else if ((hitCalc == Materials.HitCalculationType.Weight) || (hitCalc == Materials.HitCalculationType.WeightCap))
                    {
                        // Weight types multiply by the hit body's mass, or 1 when there is no
                        // fixture. WeightCap clamps that mass to powerCap, but only when powerCap
                        // is positive. With mass 8, a cap of 5 uses 5 and a cap of 0 keeps 8.
                        float massWeight = (e.HitFixture != null) ? e.HitFixture.GetBody().GetMass() : 1f;
                        if ((hitCalc == Materials.HitCalculationType.WeightCap) && (massWeight > powerCap) && powerCap > 0f)
                        {
                            massWeight = powerCap;
                        }
                        objectData.Body.ApplyLinearImpulse(projectile.Direction * projectile.Properties.ObjectForce * weaponEffect * massWeight, Converter.WorldToBox2D(projectile.Position));
                    }
                    else
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "ObjectDataMethods.DefaultProjectileHit() unhandled hit type of " + hitCalc.ToString());
                    }
                }
            }
        }

        internal static void DefaultDestroyObject(ObjectData objectData)
        {
        }

        /// <summary>
        /// Builds, without applying it, the default outcome of this object striking a player.
        /// Impact damage is 0.4 × relative speed. Above speed 6, a mostly horizontal hit becomes a
        /// knockdown when its sign matches the player's LastDirectionX. A mostly vertical hit
        /// becomes a knockdown when its Y is positive. Anything else stays a stun. For example,
        /// relative velocity (8, 1) with LastDirectionX 1 gives a knockdown and impact damage of
        /// about 3.22.
        /// </summary>
        internal static PlayerHitByMissileEventArgs CreateDefaultMissileHitPlayerEventArgs(ObjectData objectData, Player player, MissileHitEventArgs e)
        {
            PlayerHitByMissileEventArgs eo = new PlayerHitByMissileEventArgs();

            eo.NewLinearVelocity = objectData.Body.GetLinearVelocity();
            eo.RelativeVelocity = objectData.Body.GetLinearVelocity() - player.WorldBody.GetLinearVelocity();
            eo.HitType = Player.MissileHitType.Stun;
            eo.HitNormal = e.HitNormal;
            eo.MissileImpactDamage = SFDMath.CalcSafeLength(eo.RelativeVelocity) * 0.4f;
            if (SFDMath.CalcSafeLength(eo.RelativeVelocity) > 6f)
            {
                if (Math.Abs(eo.RelativeVelocity.X) > Math.Abs(eo.RelativeVelocity.Y))
                {
                    bool sameDirection = (Math.Sign(eo.RelativeVelocity.X) == player.LastDirectionX);
                    if (sameDirection)
                    {
                        eo.HitType = Player.MissileHitType.Knockdown;
                    }
                }
                else if (eo.RelativeVelocity.Y > 0f)
                {
                    eo.HitType = Player.MissileHitType.Knockdown;
                }
            }
            // Normalizing a zero velocity yields NaN, so the direction falls back to zero.
            Vector2 newDirection = Vector2.Normalize(eo.NewLinearVelocity);
            if (!MathUtils.IsValid(newDirection))
            {
                newDirection = Vector2.Zero;
            }
            // The object takes the player's velocity minus 2 units along its own old direction, so
            // it rebounds relative to the player.
            eo.NewLinearVelocity = player.WorldBody.GetLinearVelocity() - (newDirection * 2f);
            if (objectData.Body.IsFixedRotation())
            {
                eo.NewAngle = objectData.Body.GetAngle();
            }
            else
            {
                // A rotating body is tilted by π/2 × a random 0.5 to 1, that is 45 to 90 degrees,
                // in a random direction. A fixed-rotation body keeps its angle.
                eo.NewAngle = objectData.Body.GetAngle() - ((Constants.RANDOM.NextSign() * (MathHelper.PiOver2 * ((float) Constants.RANDOM.NextFloat(0.5f, 1f)))));
            }
            eo.NewBox2DPosition = e.HitBox2DPosition;
            // Spin is reversed and cut to 40 %.
            eo.NewAngularVelocity = objectData.Body.GetAngularVelocity() * -0.4f;
            eo.PlayerDamage = objectData.GetMissileHitPlayerDamage(player);
            return eo;
        }

        /// <summary>
        /// Applies the default outcome in a set order. The player reacts first. Then the object
        /// gets an impact hit against the player's circle fixture, unless its removal has already
        /// started. Last, the object's position, angle and velocities are overwritten.
        /// </summary>
        internal static void DefaultMissileHitPlayer(ObjectData objectData, Player player, MissileHitEventArgs e)
        {
            PlayerHitByMissileEventArgs eo = CreateDefaultMissileHitPlayerEventArgs(objectData, player, e);

            player.HitByMissile(objectData, eo);

            if (!objectData.RemovalInitiated)
            {
                var e2 = new ImpactHitEventArgs(objectData.Body.GetFixtureList(), player.GetFixtureCircle(), e.HitBox2DPosition, e.HitNormal, eo.MissileImpactDamage, ImpactHitCause.Box2DSimulation);
                objectData.ImpactHit(player.ObjectData, e2);
            }

            objectData.Body.SetTransform(eo.NewBox2DPosition, eo.NewAngle);
            objectData.Body.SetLinearVelocity(eo.NewLinearVelocity);
            objectData.Body.SetAngularVelocity(eo.NewAngularVelocity);
        }
        
        /// <summary>
        /// Damage is min(max, base + 0.5 × relative speed × factor), and at least 1. Base, factor
        /// and max come from the tile's missile info for the missile status, which is Inactive when
        /// there is no missile data. For example, base 2, factor 1, max 20 and speed 10 give 7.
        /// </summary>
        internal static float DefaultGetMissileHitPlayerDamage(ObjectData objectData, Player player)
        {
            Vector2 relativeLinearVelocity = objectData.Body.GetLinearVelocity() - player.WorldBody.GetLinearVelocity();
            ObjectMissileStatus missileStatus = (objectData.MissileData != null) ? objectData.MissileData.Status : ObjectMissileStatus.Inactive;
            float damageFactor = objectData.Tile.MissileInfo.GetDamageFactor(missileStatus);
            float damageBase = objectData.Tile.MissileInfo.GetDamageBase(missileStatus);
            float damageMax = objectData.Tile.MissileInfo.GetDamageMax(missileStatus);
            float damageCalc = Math.Min(damageMax, damageBase + (SFDMath.CalcSafeLength(relativeLinearVelocity) * 0.5f * damageFactor));
            return Math.Max(1f, damageCalc);
        }

        internal static void DefaultExplosionHit(ObjectData objectData, Explosion explosionData, ExplosionHitEventArgs e)
        {
            // Damage applies to every body type, but a static body stops here and gets no push.
            objectData.TakeExplosionDamage(explosionData.SourceExplosionDamage * explosionData.ExplosionImpactPercentage);
            if (objectData.Body.GetType() == BodyType.Static)
            {
                return;
            }
            // Defaults without a material are power 1 and the Weight calculation. The 0.1 mass is
            // replaced below.
            float weaponEffect = 1f;
            float mass = 0.1f;
            Materials.HitCalculationType hitCalc = Materials.HitCalculationType.Weight;
            Material hitMaterial = objectData.Tile.GetTileFixtureMaterial((int) explosionData.HitFixture.TileFixtureIndex);
            if (hitMaterial != null)
            {
                weaponEffect = hitMaterial.Hit.Explosion.Power;
                hitCalc = hitMaterial.Hit.Explosion.CalcType;
            }
            // Adding UnitY tilts the push toward +Y. If the sum is zero, normalizing fails and the
            // direction falls back to -UnitY.
            Vector2 worldRadialDirection = explosionData.ExplosionForceDirection + Vector2.UnitY;
            worldRadialDirection.Normalize();
            if (!MathUtils.IsValid(worldRadialDirection))
            {
                worldRadialDirection = -Vector2.UnitY;
            }
            float explosionForceFactor = 3.5f;
            Vector2 forceApplied = Vector2.Zero;
            Vector2 forceApplyPoint = Vector2.Zero;
            // Mass comes from the hit fixture's body, using GetStaticMass when that body is
            // static.
            mass = (explosionData.HitFixture.GetBody().GetType() != BodyType.Static) ? explosionData.HitFixture.GetBody().GetMass() : explosionData.HitFixture.GetBody().GetStaticMass();
            // Fixed gives direction × impact percentage × 3.5 × power, and Weight also multiplies
            // by mass; both act at the world centre. For example, percentage 0.5, power 1 and mass
            // 2 give a magnitude of 1.75 for Fixed or 3.5 for Weight.
            if (hitCalc == Materials.HitCalculationType.Fixed)
            {
                forceApplied = (Vector2) ((worldRadialDirection * (explosionData.ExplosionImpactPercentage * explosionForceFactor)) * weaponEffect);
                forceApplyPoint = objectData.Body.GetWorldCenter();
            }
            else if (hitCalc == Materials.HitCalculationType.Weight)
            {
                forceApplied = (Vector2) (((worldRadialDirection * (explosionData.ExplosionImpactPercentage * explosionForceFactor)) * weaponEffect) * mass);
                forceApplyPoint = objectData.Body.GetWorldCenter();
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "ObjectDataMethods.DefaultExplosionHit() unhandled hit type of " + hitCalc.ToString());
            }
            // A valid force gives the body three pushes: a +Y impulse of mass × percentage × power
            // at its origin, the main impulse, and a spin of ±0.4 × mass that follows the sign of
            // forceApplied.X.
            if ((objectData.Body.GetType() != BodyType.Static) && (MathUtils.IsValid(forceApplied)))
            {
                objectData.Body.ApplyLinearImpulse(((Vector2.UnitY * mass) * explosionData.ExplosionImpactPercentage) * weaponEffect, objectData.Body.GetPosition());
                objectData.Body.ApplyLinearImpulse(forceApplied, forceApplyPoint);
                objectData.Body.ApplyAngularImpulse(((forceApplied.X > 0f) ? ((float) 0.4f) : ((float) -0.4f)) * mass);
            }
        }

        /// <summary>
        /// Punch and kick use the same two impulses, with power, type and cap taken from the
        /// material's Punch or Kick entry, and only on a dynamic fixture. The impulses are
        /// (1.6·dir, 1.5) at the body's world centre and (1.5·dir, 1.4) at the hit point, where dir
        /// is the player's LastDirectionX. HitSomething is set for any punch or kick, whether the
        /// fixture is dynamic or not.
        /// </summary>
        internal static void DefaultPlayerHit(ObjectData objectData, Player player, PlayerHitEventArgs e)
        {
            float weaponEffect = 1f;
            float powerCap = 0f;
            Materials.HitCalculationType hitCalc = Materials.HitCalculationType.Weight;
            if (e.PlayerHitAction == PlayerHitAction.Punch)
            {
                if (e.HitFixture.GetBody().GetType() == BodyType.Dynamic)
                {
                    Material hitMaterial = objectData.Tile.GetTileFixtureMaterial((int) e.HitFixture.TileFixtureIndex);
                    if (hitMaterial != null)
                    {
                        weaponEffect = hitMaterial.Hit.Punch.Power;
                        hitCalc = hitMaterial.Hit.Punch.CalcType;
                        powerCap = hitMaterial.Hit.Punch.PowerCap;
                    }
                    // Weight types scale both impulses by the mass, capped as for projectiles;
                    // Fixed does not. For example, WeightCap with cap 3 and mass 10 uses 3, so the
                    // first impulse is (4.8·dir, 4.5) × power.
                    if ((hitCalc == Materials.HitCalculationType.Weight) || (hitCalc == Materials.HitCalculationType.WeightCap))
                    {
                        float wightMass = e.HitFixture.GetBody().GetMass();
                        if ((hitCalc == Materials.HitCalculationType.WeightCap) && (wightMass > powerCap) && powerCap > 0f)
                        {
                            wightMass = powerCap;
                        }
                        e.HitFixture.GetBody().ApplyLinearImpulse(new Vector2((float) (player.LastDirectionX * 1.6f), 1.5f) * weaponEffect * wightMass, e.HitFixture.GetBody().GetWorldCenter());
                        e.HitFixture.GetBody().ApplyLinearImpulse(new Vector2((float) (player.LastDirectionX * 1.5f), (float) 1.4f) * weaponEffect * wightMass, Converter.ConvertWorldToBox2D(e.WorldPoint));
                    }
                    else if (hitCalc == Materials.HitCalculationType.Fixed)
                    {
                        e.HitFixture.GetBody().ApplyLinearImpulse(new Vector2((float) (player.LastDirectionX * 1.6f), 1.5f) * weaponEffect, e.HitFixture.GetBody().GetWorldCenter());
                        e.HitFixture.GetBody().ApplyLinearImpulse(new Vector2((float) (player.LastDirectionX * 1.5f), (float) 1.4f) * weaponEffect, Converter.ConvertWorldToBox2D(e.WorldPoint));
                    }
                    else
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "ObjectDataMethods.DefaultPlayerHit() unhandled hit type of " + hitCalc.ToString());
                    }
                }
                e.HitSomething = true;
            }
            else if (e.PlayerHitAction == PlayerHitAction.Kick)
            {
                if (e.HitFixture.GetBody().GetType() == BodyType.Dynamic)
                {
                    Material hitMaterial = objectData.Tile.GetTileFixtureMaterial((int) e.HitFixture.TileFixtureIndex);
                    if (hitMaterial != null)
                    {
                        weaponEffect = hitMaterial.Hit.Kick.Power;
                        hitCalc = hitMaterial.Hit.Kick.CalcType;
                        powerCap = hitMaterial.Hit.Kick.PowerCap;
                    }
                    if ((hitCalc == Materials.HitCalculationType.Weight) || (hitCalc == Materials.HitCalculationType.WeightCap))
                    {
                        float wightMass = e.HitFixture.GetBody().GetMass();
                        if ((hitCalc == Materials.HitCalculationType.WeightCap) && (wightMass > powerCap) && powerCap > 0f)
                        {
                            wightMass = powerCap;
                        }
                        e.HitFixture.GetBody().ApplyLinearImpulse(new Vector2((float) (player.LastDirectionX * 1.6f), 1.5f) * weaponEffect * wightMass, e.HitFixture.GetBody().GetWorldCenter());
                        e.HitFixture.GetBody().ApplyLinearImpulse(new Vector2((float) (player.LastDirectionX * 1.5f), (float) 1.4f) * weaponEffect * wightMass, Converter.ConvertWorldToBox2D(e.WorldPoint));
                    }
                    else if (hitCalc == Materials.HitCalculationType.Fixed)
                    {
                        e.HitFixture.GetBody().ApplyLinearImpulse(new Vector2((float) (player.LastDirectionX * 1.6f), 1.5f) * weaponEffect, e.HitFixture.GetBody().GetWorldCenter());
                        e.HitFixture.GetBody().ApplyLinearImpulse(new Vector2((float) (player.LastDirectionX * 1.5f), (float) 1.4f) * weaponEffect, Converter.ConvertWorldToBox2D(e.WorldPoint));
                    }
                    else
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "ObjectDataMethods.DefaultPlayerHit() unhandled hit type of " + hitCalc.ToString());
                    }
                }
                e.HitSomething = true;
            }
            // Every player hit, whatever the action, ends in an impact hit with no fixtures and a
            // zero normal. The effect plays only when not running as the server, but ImpactHit
            // runs for every owner.
            var impactArgs = new ImpactHitEventArgs(null, null, e.WorldPoint, Vector2.Zero, e.ImpactDamage, ImpactHitCause.ServerPlayerEvent);
            if (objectData.GameOwner != GameOwnerEnum.Server)
            {
                objectData.PlayImpactEffect(impactArgs);
            }
            objectData.ImpactHit(player.ObjectData, impactArgs);
        }
    }
}
