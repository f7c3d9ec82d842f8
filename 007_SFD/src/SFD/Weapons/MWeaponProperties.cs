/*
 * Describes a melee weapon's tuning on top of the shared base properties: reach, damage, sound and
 * effect IDs, material, grip type, durability losses per kind of hit, and two deflection settings.
 * Either constructor fills every member, with durability losses of 10 and a 180-degree block cone.
 * Callers then override values through object initializers and by changing the two
 * DeflectionProperties objects in place, since those references can't be reassigned from outside.
 * GetDeflectionAngle reads whichever cone matches the action and maps a weight onto it.
 */
using System;
using SFD.Materials;

namespace SFD.Weapons
{
    public class MWeaponProperties : WeaponBaseProperties
    {
        public float Range { get; set; }

        public float Damage { get; set; }

        public String PlayerHitSoundID { get; set; }

        public String ObjectHitSoundID { get; set; }

        public String PlayerHitEffectID { get; set; }

        public String ObjectHitEffectID { get; set; }

        public String SwingSoundID { get; set; }

        public String DrawSoundID { get; set; }

        public Material WeaponMaterial { get; set; }

        public MeleeWeaponTypeEnum MeleeWeaponType { get; set; }

        public Single DurabilityLossOnHitPlayers { get; set; }

        public Single DurabilityLossOnHitBlockingPlayers { get; set; }

        public Single ThrownDurabilityLossOnHitPlayers { get; set; }

        public Single ThrownDurabilityLossOnHitBlockingPlayers { get; set; }

        public Single DurabilityLossOnHitObjects { get; set; }

        /// <summary>
        /// The setter is private, but the object it returns stays mutable, so weapon constructors
        /// change its DeflectType and DurabilityLoss in place.
        /// </summary>
        public DeflectionProperties DeflectionDuringBlock { get; private set; }

        public DeflectionProperties DeflectionOnAttack { get; private set; }

        public Int16 ReplacementWeaponID { get; set; }

        /// <summary>
        /// Leaves Range and Damage at 0 and every sound and effect ID empty; its attack cone is 10
        /// degrees, against 30 in the longer constructor.
        /// </summary>
        public MWeaponProperties(Int16 weaponId, String name, String modelId, Boolean spawnsInSheath, WeaponCategory category, Boolean isMakeshift)
            : base(name, weaponId, modelId, spawnsInSheath, category, isMakeshift)
        {
            this.DrawSoundID = "";
            this.SwingSoundID = "";
            this.ObjectHitEffectID = "";
            this.PlayerHitEffectID = "";
            this.ObjectHitSoundID = "";
            this.PlayerHitSoundID = "";
            this.WeaponMaterial = null;
            this.MeleeWeaponType = MeleeWeaponTypeEnum.Fists;
            this.DurabilityLossOnHitPlayers = 10f;
            this.DurabilityLossOnHitBlockingPlayers = 10f;
            this.ThrownDurabilityLossOnHitPlayers = 10f;
            this.ThrownDurabilityLossOnHitBlockingPlayers = 10f;
            this.DurabilityLossOnHitObjects = 10f;
            this.DeflectionDuringBlock = new DeflectionProperties(SFDMath.DegToRad(180f));
            this.DeflectionOnAttack = new DeflectionProperties(SFDMath.DegToRad(10f));
            this.ReplacementWeaponID = -1;
        }

        public MWeaponProperties(Int16 weaponId, String name, Single range, Single damage, String swingSoundId, String playerHitSoundId, String playerHitEffectId, String objectHitSoundId, String objectHitEffectId, String drawSoundId, String modelId, Boolean spawnsInSheath, WeaponCategory category, Boolean isMakeshift)
            : base(name, weaponId, modelId, spawnsInSheath, category, isMakeshift)
        {
            this.Range = range;
            this.Damage = damage;
            this.PlayerHitSoundID = playerHitSoundId;
            this.ObjectHitSoundID = objectHitSoundId;
            this.PlayerHitEffectID = playerHitEffectId;
            this.ObjectHitEffectID = objectHitEffectId;
            this.SwingSoundID = swingSoundId;
            this.DrawSoundID = drawSoundId;
            this.WeaponMaterial = null;
            this.MeleeWeaponType = MeleeWeaponTypeEnum.Fists;
            this.DurabilityLossOnHitPlayers = 10f;
            this.DurabilityLossOnHitBlockingPlayers = 10f;
            this.ThrownDurabilityLossOnHitPlayers = 10f;
            this.ThrownDurabilityLossOnHitBlockingPlayers = 10f;
            this.DurabilityLossOnHitObjects = 10f;
            this.DeflectionDuringBlock = new DeflectionProperties(SFDMath.DegToRad(180f));
            this.DeflectionOnAttack = new DeflectionProperties(SFDMath.DegToRad(30f));
            this.ReplacementWeaponID = -1;
        }

        /// <summary>
        /// Centers the cone on zero: weight 0 gives -cone/2 and weight 1 gives +cone/2. For a block
        /// (cone π) and weight 0.75 the result is 0.75π − 0.5π = 0.25π, which is 45 degrees. Any
        /// action other than DuringBlock uses the attack cone.
        /// </summary>
        public Single GetDeflectionAngle(MWeapon.PlayerBulletDeflectionAction deflectAction, Single weight)
        {
            Single deflectCone = deflectAction == MWeapon.PlayerBulletDeflectionAction.DuringBlock ? this.DeflectionDuringBlock.DeflectCone : this.DeflectionOnAttack.DeflectCone;
            return deflectCone * weight - deflectCone * 0.5f;
        }
    }
}
