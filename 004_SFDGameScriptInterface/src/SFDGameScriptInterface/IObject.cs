/*
 * Abstract script-side view of a game object that is reached by reference through BaseObject. It
 * declares members for fire, mass, angle, position, body type, health, removal, ids, animation,
 * sticky feet, missile tracking, velocity and sizing, and leaves their behaviour to the game's
 * implementations.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObject : BaseObject
    {
        public abstract void Dispose();

        public abstract void SetMaxFire();

        public abstract void ClearFire();

        public abstract bool CanBurn { get; }

        public abstract bool IsBurning { get; }

        public abstract float GetMass();

        public abstract void SetMass(float mass);

        public abstract float GetAngle();

        public abstract void SetAngle(float value);

        /// <summary>
        /// The overloads with updateConnectedObjects take an extra flag for objects linked to this
        /// one; angle, position and both velocities each have such a form.
        /// </summary>
        public abstract void SetAngle(float value, bool updateConnectedObjects);

        public abstract Vector2 GetWorldPosition();

        public abstract void SetWorldPosition(Vector2 worldPosition);

        public abstract void SetWorldPosition(Vector2 worldPosition, bool updateConnectedObjects);

        /// <summary>
        /// The bounding box comes back as an Area in world coordinates with Y pointing up.
        /// </summary>
        public abstract Area GetAABB();

        public abstract BodyType GetBodyType();

        public abstract void SetBodyType(BodyType type);

        public abstract float GetHealth();

        public abstract void SetHealth(float value);

        public abstract bool IsRemoved { get; }

        public abstract bool DestructionInitiated { get; }

        public abstract bool RemovalInitiated { get; }

        public abstract void Remove();

        public abstract void Destroy();

        public abstract string Name { get; }

        /// <summary>
        /// Custom id is declared under both spellings, CustomId and CustomID, each with get and
        /// set; unique id likewise appears as UniqueId and UniqueID.
        /// </summary>
        public abstract string CustomId { get; set; }

        public abstract string CustomID { get; set; }

        public abstract int UniqueId { get; }

        public abstract int UniqueID { get; }

        public abstract int GetTotalAnimationFrames();

        public abstract int GetAnimationFrame();

        public abstract void SetAnimationFrame(int frame);

        public abstract void SetAnimationFrame(int frame, bool paused);

        public abstract void PauseAnimation();

        public abstract void PlayAnimation();

        public abstract bool IsAnimationPaused();

        public abstract bool GetStickyFeet();

        public abstract void SetStickyFeet(bool value);

        public abstract void TrackAsMissile(bool value);

        public abstract bool IsMissile { get; }

        public abstract Vector2 GetLinearVelocity();

        public abstract void SetLinearVelocity(Vector2 value);

        public abstract void SetLinearVelocity(Vector2 value, bool updateConnectedObjects);

        public abstract float GetAngularVelocity();

        public abstract void SetAngularVelocity(float value);

        public abstract void SetAngularVelocity(float value, bool updateConnectedObjects);

        /// <summary>
        /// Reports a SizeableType (None, H, V or D), next to the size factor, which is read and
        /// written as a Point.
        /// </summary>
        public abstract SizeableType Sizeable { get; }

        public abstract Point GetSizeFactor();

        public abstract void SetSizeFactor(Point size);
    }
}
