/*
 * Destructible object that, when destroyed on the server, spawns a replacement object in its place
 * and debris pieces, and is drawn darker as its health drops. The constructor takes the
 * replacement id and the debris ids; OnDestroyObject reads position, angle and velocity from the
 * body to place them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Objects
{
    /// <summary>
    /// An object that breaks: when destroyed it leaves a replacement object (its wreck) in its place and throws out debris.
    /// It is drawn darker the more damaged it is.
    /// </summary>
    public class ObjectDestructible : ObjectData
    {
        protected string m_replacementID;
        protected string[] m_debrisIDs;

        public ObjectDestructible(ObjectDataStartParams startParams, string replacementID, params string[] debrisIDs)
            : base(startParams)
        {
            m_replacementID = replacementID;
            // A null debris list becomes empty, so OnDestroyObject can loop without checks.
            m_debrisIDs = debrisIDs ?? new string[0];
        }

        public override void Initialize()
        {
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // Health supplies one intensity used for red, green and blue alike, so damage darkens
            // the sprite without tinting it.
            float intensity = this.Health.GetDrawColorIntensity();
            this.DrawBase(spriteBatch, ms, new Color(new Vector3(intensity)));
        }

        public override void OnDestroyObject()
        {
            // Only the server spawns anything here. It also returns without a world or body, since
            // position and motion come from the body.
            if (this.GameOwner == GameOwnerEnum.Client || this.GameWorld == null || this.Body == null)
            {
                return;
            }
            Vector2 linearVelocity = this.Body.GetLinearVelocity();
            float angularVelocity = this.Body.GetAngularVelocity();
            if (!string.IsNullOrEmpty(m_replacementID))
            {
                SpawnObjectInformation replacement = new SpawnObjectInformation(this.GameWorld.CreateObjectData(m_replacementID), this.GetWorldPosition(), this.GetAngle(), this.FaceDirection, linearVelocity, angularVelocity);
                // A negative layer is clamped to 0.
                replacement.Layer = Math.Max(0, this.LocalRenderLayer);
                replacement.Colors = this.ColorsCopy;
                replacement.FireBurning = this.Fire.IsBurning;
                replacement.FireSmoking = this.Fire.IsSmoking;
                this.GameWorld.CreateTile(replacement);
            }
            for (int i = 0; i < m_debrisIDs.Length; i++)
            {
                // Each piece keeps the object's velocity plus a random push of -2..2 on X and 1..3
                // on Y, gets a random spin of -3..3, and alternates face direction 1, -1, 1 by
                // index.
                Vector2 velocity = linearVelocity + new Vector2(Constants.RANDOM.NextFloat(-2f, 2f), Constants.RANDOM.NextFloat(1f, 3f));
                SpawnObjectInformation debris = new SpawnObjectInformation(this.GameWorld.CreateObjectData(m_debrisIDs[i]), this.GetWorldPosition(), this.GetAngle() + Constants.RANDOM.NextFloat(-1f, 1f), (short)(i % 2 == 0 ? 1 : -1), velocity, Constants.RANDOM.NextFloat(-3f, 3f));
                debris.Layer = Math.Max(0, this.LocalRenderLayer);
                this.GameWorld.CreateTile(debris);
            }
        }
    }
}
