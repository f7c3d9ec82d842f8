using Microsoft.Xna.Framework.Content;

namespace SFD.Materials
{
    #region Material Structure

    /// <summary>
    /// Holds one hit description per attack kind. The setters are internal, so code outside this
    /// assembly can only read them.
    /// </summary>
    public class MaterialHit
    {
        public Instance Punch { get; internal set; }
        public Instance Kick { get; internal set; }
        public Instance Explosion { get; internal set; }
        public Instance Projectile { get; internal set; }

        public MaterialHit(Instance punch, Instance kick, Instance explosion, Instance projectile)
        {
            Punch = punch;
            Kick = kick;
            Explosion = explosion;
            Projectile = projectile;
        }

        /// <summary>
        /// This is a deep copy: each Instance is rebuilt, so edits to the copy never reach the
        /// original. It throws a NullReferenceException if any of the four instances is null.
        /// </summary>
        public MaterialHit Copy()
        { 
            return new MaterialHit(Punch.Copy(), Kick.Copy(), Explosion.Copy(), Projectile.Copy());
        }

        public class Instance
        {
            /// <summary>
            /// The effect that is created when hit
            /// </summary>
            public string HitEffect { get; internal set; }

            /// <summary>
            /// The sound that is played when hit
            /// </summary>
            public string HitSound { get; internal set; }

            /// <summary>
            /// The priority amount that defaults to 0
            /// </summary>
            public float HitPrio { get; internal set; }

            /// <summary>
            /// The hit power that is based on the hit type
            /// </summary>
            public float Power { get; internal set; }

            /// <summary>
            /// The hit powercap that gets calculated
            /// </summary>
            public float PowerCap { get; internal set; }

            /// <summary>
            /// The hit calculation type
            /// </summary>
            public HitCalculationType CalcType { get; internal set; }

            /// <summary>
            /// The values are read from a struct passed by value, so later edits to that struct do
            /// not change this instance.
            /// </summary>
            public Instance(MaterialHitStructure resStruct)
            {
                Power = resStruct.power;
                CalcType = resStruct.calcType;
                HitEffect = resStruct.hitEffect;
                HitSound = resStruct.hitSound;
                HitPrio = resStruct.hitPrio;
                PowerCap = resStruct.powerCap;
            }

            public override string ToString()
            {
                return "MaterialHit.Instance {" + Power.ToString() + ", " + CalcType.ToString() + "}";
            }

            /// <summary>
            /// This round-trips through MaterialHitStructure to build an independent Instance. The
            /// strings are shared, which is harmless because strings are immutable.
            /// </summary>
            public MaterialHit.Instance Copy()
            {
                MaterialHitStructure resStruct = new MaterialHitStructure(Power, CalcType, HitEffect, HitSound, HitPrio, PowerCap);
                return new MaterialHit.Instance(resStruct);
            }
        }
    }

    public class MaterialResistance
    {
        public Instance Fire { get; internal set; }
        public Instance Explosion { get; internal set; }
        public Instance Impact { get; internal set; }
        public Instance PlayerImpact { get; internal set; }
        public Instance Projectile { get; internal set; }

        /// <summary>
        /// The parameter order (fire, explosion, impact, projectile, playerImpact) differs from the
        /// property order, because projectile comes before playerImpact. Copy depends on this
        /// order.
        /// </summary>
        public MaterialResistance(Instance fire, Instance explosion, Instance impact, Instance projectile, Instance playerImpact)
        {
            Fire = fire;
            Explosion = explosion;
            Impact = impact;
            Projectile = projectile;
            PlayerImpact = playerImpact;
        }

        public MaterialResistance Copy()
        { 
            // The arguments follow the constructor's order, not the property declaration order.
            return new MaterialResistance(Fire.Copy(), Explosion.Copy(), Impact.Copy(), Projectile.Copy(), PlayerImpact.Copy());
        }

        /// <summary>
        /// Represents the class that manages the resistance to a damage type
        /// </summary>
        public class Instance
        {
            /// <summary>
            /// The amount the damage is affected by 
            /// </summary>
            public float Modifier { get; internal set; }

            /// <summary>
            /// The amount of damage that must be dealt before the 
            /// material damage is applied
            /// </summary>
            public float Threshold { get; internal set; }

            public Instance(ResistanceStructure resStruct)
            {
                Modifier = resStruct.modifier;
                Threshold = resStruct.threshold;
            }

            public override string ToString()
            {
                return "MaterialResistance.Instance {" + Modifier.ToString() + ", " + Threshold.ToString() + "}";
            }

            /// <summary>
            /// This uses the same deep-copy pattern as MaterialHit.Instance.Copy. Both fields are
            /// value types, so nothing is shared.
            /// </summary>
            public MaterialResistance.Instance Copy()
            {
                ResistanceStructure resStruct = new ResistanceStructure(Modifier, Threshold);
                return new MaterialResistance.Instance(resStruct);
            }
        }
    }

    /// <summary>
    /// This is a mutable value type, and assigning it copies all six fields. Changing a copy leaves
    /// the source struct and any Instance built from it untouched.
    /// </summary>
    public struct MaterialHitStructure
    {
        /// <summary>
        /// Effect that is created when hit
        /// </summary>
        public string hitEffect;

        /// <summary>
        /// The hit sound that is played when hit
        /// </summary>
        public string hitSound;

        /// <summary>
        /// The priority amount that defaults to 0
        /// </summary>
        public float hitPrio;

        /// <summary>
        /// The strength of the hit that is calcualted using the calculation
        /// </summary>
        public float power;

        /// <summary>
        /// The powercap that gets calculated
        /// </summary>
        public float powerCap;

        /// <summary>
        /// The calculation type for the hit
        /// </summary>
        public HitCalculationType calcType;

        /// <summary>
        /// Constructs the hit structure that is used to calculate how the player
        /// reacts from getting surface hit with a type of attack
        /// </summary>
        /// <param name="power">Strength of the hit</param>
        /// <param name="calculation">Type of hit calculation</param>
        /// <param name="hitEffect">Effect when hit</param>
        /// <param name="hitSound">Sound when hit</param>
        public MaterialHitStructure(float power, HitCalculationType calculation, string hitEffect, string hitSound, float hitPrio, float powerCap)
        {
            this.power = power;
            this.calcType = calculation;
            this.hitEffect = hitEffect;
            this.hitSound = hitSound;
            this.hitPrio = hitPrio;
            this.powerCap = powerCap;
        }

        /// <summary>
        /// This is the inverse of the MaterialHit.Instance constructor, so converting an instance
        /// to this struct and back gives equal field values. It throws a NullReferenceException on
        /// a null instance.
        /// </summary>
        public MaterialHitStructure(MaterialHit.Instance matHitInstance)
        {
            this.power = matHitInstance.Power;
            this.calcType = matHitInstance.CalcType;
            this.hitEffect = matHitInstance.HitEffect;
            this.hitSound = matHitInstance.HitSound;
            this.hitPrio = matHitInstance.HitPrio;
            this.powerCap = matHitInstance.PowerCap;
        }
    }

    /// <summary>
    /// This is a value type, so assignment copies both fields.
    /// </summary>
    public struct ResistanceStructure
    {
        /// <summary>
        /// The amount the damage is affected by
        /// </summary>
        public float modifier;

        /// <summary>
        /// The amount of damage that must be dealt before the 
        /// material damage is applied
        /// </summary>
        public float threshold;

        /// <summary>
        /// Consrtucts the resistance structure which is used to apply
        /// damage to the material
        /// </summary>
        /// <param name="modifier">The amount that the damage is affected by</param>
        /// <param name="threshold">The amount of damage must be dealt before the material is affected</param>
        public ResistanceStructure(float modifier, float threshold)
        {
            this.modifier = modifier;
            this.threshold = threshold;
        }
    }


    #endregion

    #region Material

    /// <summary>
    /// Constructs material properties
    /// </summary>
    public class MaterialStructure
    {
        /// <summary>
        /// The name of the material
        /// </summary>
        public string name;

        /// <summary>
        /// The key of the material
        /// </summary>
        public string key;

        public float density;
        public float friction;
        public float restitution;

        /// <summary>
        /// Determines if the material is flamable/burnable
        /// </summary>
        public bool flammable;

        /// <summary>
        /// Determines if the material is transparent
        /// </summary>
        public bool transparent;

        /// <summary>
        /// Determines if the material blocks explosions
        /// </summary>
        public bool blockExplosions;

        /// <summary>
        /// The kick calculation structure
        /// </summary>
        public MaterialHitStructure hitKickCalculation;

        /// <summary>
        /// The punch calculation structure
        /// </summary>
        public MaterialHitStructure hitPunchCalculation;

        /// <summary>
        /// The explosion calculation structure
        /// </summary>
        public MaterialHitStructure hitExplosionCalculation;

        /// <summary>
        /// The projectile calculation structure
        /// </summary>
        public MaterialHitStructure hitProjectileCalculation;

        /// <summary>
        /// Property structure for fire resistance
        /// </summary>
        public ResistanceStructure resistanceFire;

        /// <summary>
        /// Property structure for explosion resistance
        /// </summary>
        public ResistanceStructure resistanceExplosion;

        /// <summary>
        /// Property structure for impact resistance
        /// </summary>
        public ResistanceStructure resistanceImpact;

        /// <summary>
        /// Property structure for projectile resistance
        /// </summary>
        public ResistanceStructure resistanceProjectile;

        /// <summary>
        /// Property structure for player impact resistance
        /// </summary>
        public ResistanceStructure resistancePlayerImpact;

        /// <summary>
        /// The effect to play when destroyed
        /// </summary>
        public string destroyEffect;

        /// <summary>
        /// The sound to play when destroyed
        /// </summary>
        public string destroySound;

        /// <summary>
        /// The sound to play when stepping on the material
        /// </summary>
        public string stepSound;

        /// <summary>
        /// Constructs a material structure based on the default values
        /// </summary>
        public MaterialStructure()
        {
            // These are the default material values. The strings start empty rather than null.
            name = "";
            key = "";
            density = 1f;
            friction = 0.5f;
            restitution = 0.3f;
            flammable = false;
            transparent = false;
            blockExplosions = true;
            // Kick and punch use WeightCap, with caps given in kilograms and converted to Box2D
            // mass units: 80 kg for a kick and 60 kg for a punch. A punch also has half the kick's
            // power (0.5 versus 1).
            hitKickCalculation = new MaterialHitStructure(1f, HitCalculationType.WeightCap, "", "", 0, Converter.ConvertMassKGToBox2D(80));
            hitPunchCalculation = new MaterialHitStructure(0.5f, HitCalculationType.WeightCap, "", "", 0, Converter.ConvertMassKGToBox2D(60));
            // Explosions and projectiles use other calculation types and leave powerCap at 0.
            hitExplosionCalculation = new MaterialHitStructure(1f, HitCalculationType.Weight, "", "", 0, 0);
            hitProjectileCalculation = new MaterialHitStructure(1f, HitCalculationType.Fixed, "", "", 0, 0);
            // Every resistance starts with modifier 1. Only fire has a nonzero threshold, so 20
            // fire damage must be dealt before it affects the material, while the other damage
            // kinds have no minimum.
            resistanceFire = new ResistanceStructure(1f, 20f);
            resistanceExplosion = new ResistanceStructure(1f, 0f);
            resistanceImpact = new ResistanceStructure(1f, 0f);
            resistanceProjectile = new ResistanceStructure(1f, 0f);
            resistancePlayerImpact = new ResistanceStructure(1f, 0f);
            destroyEffect = "";
            destroySound = "";
            stepSound = "";

        }


    }
    #endregion
}
