/*
 * Models one fire point: where it is and how it moves, the physics body and object it sticks to,
 * how long it lasts and how many clouds it may fall through. The public Type field picks the
 * constants returned by IgniteValue, Damage and SlowFactor. Flamethrower gets its own values for
 * all three, Molotov has its own slow factor, and every other type gets the defaults. DamageValues
 * gathers the highest ignite and damage values over several nodes. GetBodyNormal and GetAABB work
 * out geometry from the stored fields, and RandomizeCloudFallthrough sets the cloud counter. The
 * base class NetMessageCount adds message counting.
 */
using Box2D.XNA;
using Microsoft.Xna.Framework;
using System;

namespace SFD.Fire
{
    public class FireNode : NetMessageCount
    {
        public const float DAMAGE_PER_MS_DEFAULT = 0.01f; //Per second: 0.01f*1000 = 10
        public const float DAMAGE_PER_MS_FLAMETHROWER = 0.02f; //Per second: 0.02f*1000 = 20
        public const float DAMAGE_PER_MS_OBJECTS = 0.01f; //Per second: 0.01f*1000 = 10

        public const float IGNITE_VALUE_PER_MS_DEFAULT = 0.02f; //Per second: 0.02f*1000 = 20
        public const float IGNITE_VALUE_PER_MS_FLAMETHROWER = 0.15f; //Per second: 0.15f*1000 = 150
        public const float IGNITE_VALUE_PER_MS_PLAYERS = 0.05f; //Per second: 0.05f*1000 = 50
        public const float IGNITE_VALUE_PER_MS_OBJECTS = 0.02f; //Per second: 0.02f*1000 = 20

        /// <summary>
        /// Half the side of the square box built by GetAABB, so a node at (1, 1) covers (0.8, 0.8)
        /// to (1.2, 1.2).
        /// </summary>
        public const float RADIUS = 0.2f;
        /// <summary>
        /// Chance that each roll in RandomizeCloudFallthrough succeeds.
        /// </summary>
        public const float CLOUD_FALLTHROUGH_CHANCE = 0.7f;
        /// <summary>
        /// Most rolls made in RandomizeCloudFallthrough, so CloudsToIgnore ends between 0 and 5.
        /// </summary>
        public const short CLOUD_FALLTHROUGH_MAX = 5;
        public const float CLOUD_FALLTHROUGH_TIME = 30f; //0.03sec

        /// <summary>
        /// Collects values over several nodes. It is a struct, so SetMaxValues changes only the
        /// variable it is called on; a copy read from a list or a property does not keep the
        /// change.
        /// </summary>
        public struct DamageValues
        {
            public float IgniteValue;
            public float Damage;

            public DamageValues(float igniteValue, float damage)
            {
                this.IgniteValue = igniteValue;
                this.Damage = damage;
            }
            /// <summary>
            /// Copies the values that the node's Type selects.
            /// </summary>
            public DamageValues(FireNode fireNode)
            {
                this.IgniteValue = fireNode.IgniteValue;
                this.Damage = fireNode.Damage;
            }
            /// <summary>
            /// Chooses the highest valued damage per variable
            /// </summary>
            /// <param name="fireNode"></param>
            public void SetMaxValues(FireNode fireNode)
            {
                // Each field is taken on its own, so the result can join values from different
                // sources: (0.02, 0.02) with (0.15, 0.01) gives (0.15, 0.02).
                this.IgniteValue = Math.Max(this.IgniteValue, fireNode.IgniteValue);
                this.Damage = Math.Max(this.Damage, fireNode.Damage);
            }
            /// <summary>
            /// Chooses the highest valued damage per variable
            /// </summary>
            public void SetMaxValues(float igniteValue, float damage)
            {
                this.IgniteValue = Math.Max(this.IgniteValue, igniteValue);
                this.Damage = Math.Max(this.Damage, damage);
            }
            /// <summary>
            /// Checks if either values are below the others
            /// </summary>
            /// <param name="fireNode"></param>
            public bool HasLowerValues(FireNode fireNode)
            {
                // True exactly when SetMaxValues with the same node would raise at least one
                // field. Equal values give false.
                return this.IgniteValue < fireNode.IgniteValue || this.Damage < fireNode.Damage;
            }
            /// <summary>
            /// Checks if either values are below the others
            /// </summary>
            public bool HasLowerValues(float igniteValue, float damage)
            {
                return this.IgniteValue < igniteValue || this.Damage < damage;
            }
        }

        /// <summary>
        /// Multipliers for X and Y. Molotov and default hold the same pair; Flamethrower is lower
        /// on both axes.
        /// </summary>
        private static Vector2 SLOW_FACTOR_DEFAULT = new Vector2(0.93f, 0.95f);
        private static Vector2 SLOW_FACTOR_MOLOTOV = new Vector2(0.93f, 0.95f);
        private static Vector2 SLOW_FACTOR_FLAMETHROWER = new Vector2(0.9f, 0.9f);

        /// <summary>
        /// Only Flamethrower changes the result here; every other Type returns the default
        /// per-millisecond value.
        /// </summary>
        public float IgniteValue
        {
            get 
            { 
                switch(this.Type) {
                    case FireNodeTypeEnum.Flamethrower:
                        return FireNode.IGNITE_VALUE_PER_MS_FLAMETHROWER;
                    default:
                        return FireNode.IGNITE_VALUE_PER_MS_DEFAULT;
                }
            }
        }
        public float Damage
        {
            get
            {
                switch (this.Type)
                {
                    case FireNodeTypeEnum.Flamethrower:
                        return FireNode.DAMAGE_PER_MS_FLAMETHROWER;
                    default:
                        return FireNode.DAMAGE_PER_MS_DEFAULT;
                }
            }
        }
        /// <summary>
        /// Vector2 is a struct, so callers get a copy and cannot change the static values through
        /// it.
        /// </summary>
        public Vector2 SlowFactor
        {
            get
            {
                switch (this.Type)
                {
                    case FireNodeTypeEnum.Molotov:
                        return FireNode.SLOW_FACTOR_MOLOTOV;
                    case FireNodeTypeEnum.Flamethrower:
                        return FireNode.SLOW_FACTOR_FLAMETHROWER;
                    default:
                        return FireNode.SLOW_FACTOR_DEFAULT;
                }
            }
        }

        public int FireID;
        public FireNodeTypeEnum Type;
        public Vector2 Position = Vector2.Zero;
        public Vector2 LastPosition = Vector2.Zero;
        public Vector2 StartPosition = Vector2.Zero;
        public Vector2 Velocity = Vector2.Zero;
        public ObjectData OwnerObject; //Ref
        public Body OwnerBody; //Ref
        public Vector2 OwnerBodyPosition = Vector2.Zero;
        /// <summary>
        /// The normal in the owner body's own frame. GetBodyNormal turns it into world space using
        /// the body's current angle.
        /// </summary>
        public Vector2 OwnerBodyLocalNormal = Vector2.Zero;
        public bool SlowingDown = true;
        public float Lifetime;
        public int IgnoreBodyId;
        public int PlayerOwnerId;
        public bool CheckTunneling = true;
        public Vector2 TunnelingPosition = Vector2.Zero;
        /// <summary>
        /// Set by RandomizeCloudFallthrough; CloudsToIgnoreTime is reset to zero in the same call.
        /// </summary>
        public short CloudsToIgnore;
        public float CloudsToIgnoreTime;
        public bool Removed = false;
        public int LastUpdateServerIndex = 0;

        public FireNode()
        {}

        /// <summary>
        /// Drops only the body and object references; position, lifetime and the other fields are
        /// left as they are.
        /// </summary>
        public void Dispose()
        {
            this.OwnerBody = null;
            this.OwnerObject = null;
        }

        ~FireNode()
        { 

        }

        /// <summary>
        /// Returns Vector2.Zero when the node has no body, so callers must be ready for a
        /// zero-length normal.
        /// </summary>
        public Vector2 GetBodyNormal()
        {
            if (this.OwnerBody == null)
            {
                return Vector2.Zero;
            }
            else
            {
                Vector2 normal = this.OwnerBodyLocalNormal;
                // The same variable is the input and the output, so the stored local normal is not
                // changed.
                SFDMath.RotatePosition(ref normal, this.OwnerBody.GetAngle(), out normal);
                return normal;
            }
        }

        /// <summary>
        /// AABB is filled through an out parameter, so both bounds must be set before the method
        /// returns.
        /// </summary>
        public void GetAABB(out AABB aabb)
        {
            aabb.lowerBound = this.Position - new Vector2(RADIUS);
            aabb.upperBound = this.Position + new Vector2(RADIUS);
        }

        /// <summary>
        /// Each roll succeeds with chance 0.7 and the count stops at the first failure. Ignoring
        /// none has a chance of 0.3, exactly one 0.21, and all five about 0.168.
        /// </summary>
        public void RandomizeCloudFallthrough()
        {
            this.CloudsToIgnoreTime = 0f;
            short ignoreClouds = 0;
            for (short i = 0; i < FireNode.CLOUD_FALLTHROUGH_MAX; i++)
            {
                // Counts only successes in a row; after the first failed roll, later rolls are not
                // made.
                if (!(SFD.Constants.RANDOM.NextFloat() <= FireNode.CLOUD_FALLTHROUGH_CHANCE)) break;
                ignoreClouds++;
            }
            this.CloudsToIgnore = ignoreClouds;
        }
    }
}
