/*
 * Describes a physical material built from a MaterialStructure: physics values, flags, damage
 * resistances, hit sounds and effects, and destruction and step sounds, with setters limited to
 * the assembly. The static helpers pick which sound and effect to play when a melee hit meets
 * another material or an object fixture, using each side's hit priority. Copy rebuilds a structure
 * from the current values and runs the constructor again, so the copy gets its own resistance and
 * hit objects.
 */
using System;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using SFD.Effects;

namespace SFD.Materials
{
    public class Material
    {
        /// <summary>
        /// Gets the material's key name
        /// </summary>
        public string Key { get; internal set; }

        /// <summary>
        /// Gets the name of the material
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the friction value of the material
        /// </summary>
        public float Friction { get; internal set; }

        /// <summary>
        /// Gets the restitution value of the material
        /// </summary>
        public float Restitution { get; internal set; }

        /// <summary>
        /// Gets the density values of the material
        /// </summary>
        public float Density { get; internal set; }

        /// <summary>
        /// Gets if this material burns
        /// </summary>
        public bool Flammable { get; internal set; }

        /// <summary>
        /// Gets if objects in this material are transparent
        /// </summary>
        public bool Transparent { get; internal set; }

        /// <summary>
        /// Gets if objects of this material block explosions (amount and direction of explosion forces are calculated a bit differently)
        /// </summary>
        public bool BlockExplosions { get; internal set; }

        /// <summary>
        /// Gets the material resistances
        /// </summary>
        public MaterialResistance Resistance { get; internal set; }

        /// <summary>
        /// Gets the material hit options
        /// </summary>
        public MaterialHit Hit { get; internal set; }

        /// <summary>
        /// Gets the effect of the material when destroyed
        /// </summary>
        public string DestroyEffect { get; internal set; }

        /// <summary>
        /// Gets the sound of the material when destroyed
        /// </summary>
        public string DestroySound { get; internal set; }

        /// <summary>
        /// Gets the step sound of the material when walked on
        /// </summary>
        public string StepSound { get; internal set; }

        /// <summary>
        /// Key is stored upper-cased, so keys that differ only in case become equal.
        /// </summary>
        public Material(MaterialStructure matStruct)
        {
            Name = matStruct.name;
            Key = matStruct.key.ToUpper();

            Density = matStruct.density;
            Friction = matStruct.friction;
            Restitution = matStruct.restitution;

            Flammable = matStruct.flammable;
            Transparent = matStruct.transparent;
            BlockExplosions = matStruct.blockExplosions;

            // Arguments are positional: fire, explosion, impact, projectile, player impact;
            // swapping two would swap those resistances without any error.
            this.Resistance = new MaterialResistance
                (
                    new MaterialResistance.Instance(matStruct.resistanceFire),
                    new MaterialResistance.Instance(matStruct.resistanceExplosion),
                    new MaterialResistance.Instance(matStruct.resistanceImpact),
                    new MaterialResistance.Instance(matStruct.resistanceProjectile),
                    new MaterialResistance.Instance(matStruct.resistancePlayerImpact)
                );

            // Also positional: punch, kick, explosion, projectile, matching the
            // MaterialHitInstanceType order.
            this.Hit = new MaterialHit
            (
                new MaterialHit.Instance(matStruct.hitPunchCalculation),
                new MaterialHit.Instance(matStruct.hitKickCalculation),
                new MaterialHit.Instance(matStruct.hitExplosionCalculation),
                new MaterialHit.Instance(matStruct.hitProjectileCalculation)
            );

            DestroyEffect = matStruct.destroyEffect;
            DestroySound = matStruct.destroySound;
            StepSound = matStruct.stepSound;
        }

        /// <summary>
        /// Decides what a melee contact between two materials sounds and looks like. A Kick action
        /// uses each material's Kick entry, and every other action uses Punch. A side whose
        /// material or entry is null is skipped, and nothing plays if both are null. Otherwise only
        /// the side with the higher HitPrio plays; for example, priority 3 against 1 plays only A's
        /// sound and effect. On equal priority A plays first, and B's sound or effect is added only
        /// where it differs, so the same sound is not played twice.
        /// </summary>
        public static void HandleMeleeVsMelee(Material materialA, Material materialB, PlayerHitAction hitAction, Vector2 worldPosition, GameWorld gameWorld)
        {
            MaterialHit.Instance instance1 = null;
            MaterialHit.Instance instance2 = null;

            instance1 = materialA == null ? null : hitAction == PlayerHitAction.Kick ? materialA.Hit.Kick : materialA.Hit.Punch;
            instance2 = materialB == null ? null : hitAction == PlayerHitAction.Kick ? materialB.Hit.Kick : materialB.Hit.Punch;

            if (instance1 == null && instance2 == null)
            {
                return;
            }
            else if (instance1 == null && instance2 != null)
            {
                SoundHandler.PlaySound(instance2.HitSound, worldPosition, gameWorld);
                EffectHandler.PlayEffect(instance2.HitEffect, worldPosition, gameWorld);
            }
            else if (instance2 == null && instance1 != null)
            {
                SoundHandler.PlaySound(instance1.HitSound, worldPosition, gameWorld);
                EffectHandler.PlayEffect(instance1.HitEffect, worldPosition, gameWorld);
            }
            else if(instance1.HitPrio == instance2.HitPrio)
            {
                SoundHandler.PlaySound(instance1.HitSound, worldPosition, gameWorld);
                EffectHandler.PlayEffect(instance1.HitEffect, worldPosition, gameWorld);

                if (instance1.HitSound != instance2.HitSound)
                {
                    SoundHandler.PlaySound(instance2.HitSound, worldPosition, gameWorld);
                }
                if (instance1.HitEffect != instance2.HitEffect)
                {
                    EffectHandler.PlayEffect(instance2.HitEffect, worldPosition, gameWorld);
                }
            }
            else
            {
                if (instance1.HitPrio > instance2.HitPrio)
                {
                    SoundHandler.PlaySound(instance1.HitSound, worldPosition, gameWorld);
                    EffectHandler.PlayEffect(instance1.HitEffect, worldPosition, gameWorld);
                }
                else
                {
                    SoundHandler.PlaySound(instance2.HitSound, worldPosition, gameWorld);
                    EffectHandler.PlayEffect(instance2.HitEffect, worldPosition, gameWorld);
                }
            }
        }

        public static void HandleMeleeVsObject(Material meleeMaterial, ObjectData objectData, Fixture fixture, PlayerHitAction hitAction, Vector2 worldPosition, GameWorld gameWorld)
        {
            // Looks up the material of the single fixture that was hit within the object's tile,
            // using the fixture's tile index.
            Material objectMaterial = objectData.Tile.GetTileFixtureMaterial((int)fixture.TileFixtureIndex);

            HandleMeleeVsMelee(meleeMaterial, objectMaterial, hitAction, worldPosition, gameWorld);
            // The Smack effect plays on every object hit, on top of whatever the materials chose.
            EffectHandler.PlayEffect("Smack", worldPosition, gameWorld);
        }

        public static void HandleObjectVsObject(ObjectData objectDataA, ObjectData objectDataB)
        {
            throw new NotImplementedException("Material.HandleObjectVsObject() not yet implemented");
        }

        public override string ToString()
        {
            return "SFD.Material { Key=" + Key + " }";
        }

        public Material Copy()
        {
            // Key is already upper case, so the constructor's ToUpper leaves it unchanged. Each
            // resistance and hit entry is rebuilt from its values, so the copy holds new instances
            // rather than sharing them with this material.
            Material copyMat = new Material(
                new MaterialStructure() {
                    density = Density,
                    flammable = Flammable,
                    friction = Friction,
                    key = Key,
                    name = Name,
                    resistanceProjectile = new ResistanceStructure(Resistance.Projectile.Modifier, Resistance.Projectile.Threshold),
                    resistanceImpact = new ResistanceStructure(Resistance.Impact.Modifier, Resistance.Impact.Threshold),
                    resistanceFire = new ResistanceStructure(Resistance.Fire.Modifier, Resistance.Fire.Threshold),
                    resistanceExplosion = new ResistanceStructure(Resistance.Explosion.Modifier, Resistance.Explosion.Threshold),
                    resistancePlayerImpact = new ResistanceStructure(Resistance.PlayerImpact.Modifier, Resistance.PlayerImpact.Threshold),
                    hitPunchCalculation = new MaterialHitStructure(Hit.Punch),
                    hitKickCalculation = new MaterialHitStructure(Hit.Kick),
                    hitExplosionCalculation = new MaterialHitStructure(Hit.Explosion),
                    hitProjectileCalculation = new MaterialHitStructure(Hit.Projectile),
                    restitution = Restitution,
                    transparent = Transparent,
                    blockExplosions = BlockExplosions,
                    destroyEffect = this.DestroyEffect,
                    destroySound = this.DestroySound,
                    stepSound = this.StepSound
                });

            return copyMat;
        }

        /// <summary>
        /// Names the four hit kinds in the same order as MaterialHit's constructor arguments.
        /// </summary>
        public enum MaterialHitInstanceType
        {
            Punch,
            Kick,
            Explosion,
            Projectile
        }
    }
}
