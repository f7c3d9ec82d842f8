/*
 * Gives scripts an IObject view of a game object by forwarding each call to the wrapped ObjectData
 * and its Box2D body. Most members first check IsRemoved and return a neutral default when the
 * data is gone, bodiless or disposed: zero, false, an empty string, Vector2.Zero, a default Area
 * or a 1×1 size. Position and angle setters change the body directly and then call SyncTransform,
 * while mass and animation frame are routed through ObjectData.ScriptMethod. Overloads with a
 * connected-objects flag walk the bodies linked by joints and give each one that carries object
 * data the same move, turn or velocity. Dispose drops the wrapped reference only once the object
 * is already removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFDGameScriptInterface;
using SFD;
using SFD.Tiles;
using Box2D.XNA;
using BodyType = SFDGameScriptInterface.BodyType;

namespace SFD
{
    public class ObjectDataScriptBridge : IObject
    {
        /// <summary>
        /// The wrapped object; set to null by Dispose after removal, which keeps IsRemoved true
        /// from then on.
        /// </summary>
        protected ObjectData m_objectData
        {
            get;
            set;
        }

        public ObjectDataScriptBridge(ObjectData objectData) {
            m_objectData = objectData;
        }

        ~ObjectDataScriptBridge() {

        }

        /// <summary>
        /// On a live object this does nothing, so the bridge keeps working; only an already removed
        /// object loses its reference.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsRemoved) {
                m_objectData = null;
            }
        }

        public override void SetMaxFire() {
            if (this.IsRemoved) {
                return;
            }
            m_objectData.SetMaxFire();
        }
        public override void ClearFire() {
            if (this.IsRemoved) {
                return;
            }
            m_objectData.ClearFire();
        }
        public override bool CanBurn {
            get {
                if (this.IsRemoved) {
                    return false;
                }
                return m_objectData.CanBurn;
            }
        }
        public override bool IsBurning {
            get {
                if (this.IsRemoved) {
                    return false;
                }
                return m_objectData.Fire.IsBurning;
            }
        }

        public override float GetMass() {
            if (this.IsRemoved) {
                return 0;
            }
            return m_objectData.Body.GetMass();
        }
        public override void SetMass(float mass) {
            if (this.IsRemoved) {
                return;
            }
            // Mass is not set on the body here but passed to ScriptMethod with the SetMass method
            // id, unlike the angle and position setters below.
            m_objectData.ScriptMethod(ObjectDataSyncedMethod.Methods.SetMass, mass);
        }
        public override float GetAngle()
        {
            if (this.IsRemoved)
            {
                return 0.0f;
            }
            return m_objectData.Body.GetAngle();
        }
        public override void SetAngle(float value)
        {
            if (this.IsRemoved)
            {
                return;
            }
            // The body keeps its current position and only the angle changes; SyncTransform is
            // called after the body is moved so it reads the new transform.
            m_objectData.Body.SetTransform(m_objectData.Body.GetPosition(), value);
            m_objectData.SyncTransform();
        }
        public override void SetAngle(float value, bool updateConnectedObjects)
        {
            if (this.IsRemoved)
            {
                return;
            }

            if (!updateConnectedObjects)
            {
                this.SetAngle(value);
            }
            else
            {
                // deltaAngle must be read before this object is rotated: taken after SetAngle it
                // would be 0 and no connected body would turn. Example: current angle 0.5 and
                // target 1.2 give 0.7, which is added to each connected body's angle and used to
                // rotate its offset.
                float deltaAngle = value - m_objectData.Body.GetAngle();
                //Update connected
                List<Body> effectedBodies = m_objectData.Body.GetConnectedJointBodies(99, 99);
                // This body is taken out of the joint-connected set because SetAngle turns it on
                // its own; left in, the loop would add deltaAngle to it a second time.
                if (effectedBodies.Contains(m_objectData.Body))
                {
                    effectedBodies.Remove(m_objectData.Body);
                }

                //Update object
                this.SetAngle(value);
            
                // Bodies without user data, or whose BodyData has no Object, are left untouched.
                for (int i = 0; i < effectedBodies.Count; i++)
                {
                    if (effectedBodies[i].GetUserData() != null)
                    {
                        BodyData bodyData = BodyData.Read(effectedBodies[i]);
                        if (bodyData != null && bodyData.Object != null)
                        {
                            bodyData.IncreaseMoveSequence();
                            // Each connected body keeps its distance from this body, and its
                            // offset is rotated by deltaAngle around this body's position.
                            // Example: an offset of (1, 0) with a deltaAngle of a quarter turn
                            // ends a quarter turn around, still 1 unit away.
                            Microsoft.Xna.Framework.Vector2 delta = effectedBodies[i].GetPosition() - m_objectData.Body.GetPosition();
                            SFDMath.RotatePosition(ref delta, deltaAngle, out delta);
                            delta = m_objectData.Body.GetPosition() + delta;
                            effectedBodies[i].SetTransform(delta, effectedBodies[i].GetAngle() + deltaAngle);
                            // For a disposed object the body is still moved, but SyncTransform is
                            // skipped.
                            if (!bodyData.Object.IsDisposed)
                            {
                                bodyData.Object.SyncTransform();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Converts from Box2D units to world units and copies the result into the script
        /// interface's Vector2 type.
        /// </summary>
        public override Vector2 GetWorldPosition()
        {
            if (this.IsRemoved)
            {
                return Vector2.Zero;
            }
            Microsoft.Xna.Framework.Vector2 worldPos = Converter.ConvertBox2DToWorld(m_objectData.Body.GetPosition());
            return new Vector2(worldPos.X, worldPos.Y);
        }
        public override void SetWorldPosition(Vector2 worldPosition)
        {
            if (this.IsRemoved)
            {
                return;
            }
            // The comparison is exact; an equal position returns without bumping the move sequence
            // or syncing.
            if (worldPosition != this.GetWorldPosition())
            {
                Microsoft.Xna.Framework.Vector2 worldPos = new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y);
                m_objectData.BodyData.IncreaseMoveSequence();
                m_objectData.Body.SetTransform(Converter.ConvertWorldToBox2D(worldPos), m_objectData.Body.GetAngle());
                m_objectData.SyncTransform();
            }
        }
        public override void SetWorldPosition(Vector2 worldPosition, bool moveConnectedObjects)
        {
            if (this.IsRemoved)
            {
                return;
            }

            if (worldPosition != this.GetWorldPosition())
            {
                if (moveConnectedObjects)
                {
                    Microsoft.Xna.Framework.Vector2 worldPos = new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y);
                    // delta is the Box2D-space step from this body to the target, and every body
                    // in the set is shifted by that same step, so their layout is kept. Example:
                    // this body at (2, 3) with a target converting to (5, 3) gives (3, 0), so a
                    // jointed body at (2, 4) ends at (5, 4).
                    Microsoft.Xna.Framework.Vector2 delta = Converter.ConvertWorldToBox2D(worldPos) - m_objectData.Body.GetPosition();
                
                    //Update connected
                    List<Body> effectedBodies = m_objectData.Body.GetConnectedJointBodies(99, 99);
                    // Unlike SetAngle, this body is added to the set because the loop moves it
                    // too. It only moves if its own BodyData has an Object, and every angle is
                    // left unchanged.
                    if (!effectedBodies.Contains(m_objectData.Body))
                    {
                        effectedBodies.Add(m_objectData.Body);
                    }
                    for (int i = 0; i < effectedBodies.Count; i++)
                    {
                        if (effectedBodies[i].GetUserData() != null)
                        {
                            BodyData bodyData = BodyData.Read(effectedBodies[i]);
                            if (bodyData != null && bodyData.Object != null)
                            {
                                bodyData.IncreaseMoveSequence();
                                effectedBodies[i].SetTransform(effectedBodies[i].GetPosition() + delta, effectedBodies[i].GetAngle());
                                if (!bodyData.Object.IsDisposed)
                                {
                                    bodyData.Object.SyncTransform();
                                }
                            }
                        }
                    }
                }
                else
                {
                    this.SetWorldPosition(worldPosition);
                }
            }
        }
        /// <summary>
        /// A removed object reports a default Area; otherwise the world AABB of the ObjectData is
        /// converted with ToScriptArea.
        /// </summary>
        public override SFDGameScriptInterface.Area GetAABB()
        {
            if (this.IsRemoved)
            {
                return new SFDGameScriptInterface.Area();
            }

            AABB aabb = m_objectData.GetWorldAABB();
            SFDGameScriptInterface.Area area = aabb.ToScriptArea();
            return area;
        }
        public override void SetBodyType(BodyType type) {
            if (this.IsRemoved) {
                return;
            }
            // Any script body type other than Static becomes a dynamic Box2D body.
            m_objectData.ChangeBodyType(type == BodyType.Static ? Box2D.XNA.BodyType.Static : Box2D.XNA.BodyType.Dynamic);
        }

        public override BodyType GetBodyType() {
            if (this.IsRemoved) {
                return BodyType.Static;
            }
            // A Box2D body of any type other than Static, kinematic included, is reported as
            // Dynamic; a removed object reports Static.
            if (m_objectData.Body.GetType() == Box2D.XNA.BodyType.Static) {
                return BodyType.Static;
            }
            else {
                return BodyType.Dynamic;
            }
        }

        public override float GetHealth()
        {
            if (this.IsRemoved)
            {
                return 0.0f;
            }
            return   m_objectData.Health.CurrentValue;
        }
        public override void SetHealth(float value)
        {
            if (this.IsRemoved)
            {
                return;
            }
            // The value is written straight to Health.CurrentValue; this method does no clamping.
            m_objectData.Health.CurrentValue = value;
        }


        /// <summary>
        /// True when the data is null, has no body, or is disposed; most members here check it
        /// before touching m_objectData.
        /// </summary>
        public override bool IsRemoved
        {
            get
            {
                return m_objectData == null || m_objectData.Body == null || m_objectData.IsDisposed;
            }
        }
        public override bool DestructionInitiated
        {
            get
            {
                // The left-hand check short-circuits, so a removed object is never dereferenced
                // and reports false.
                return !this.IsRemoved && m_objectData.DestructionInitiated;
            }
        }
        public override bool RemovalInitiated
        {
            get
            {
                return !this.IsRemoved && m_objectData.RemovalInitiated;
            }
        }
        public override void Remove()
        {
            if (this.IsRemoved)
            {
                return;
            }
            m_objectData.Remove();
        }
        public override void Destroy()
        {
            if (this.IsRemoved)
            {
                return;
            }
             m_objectData.Destroy();
        }
        public override string Name
        {
            get
            {
                if (!this.IsRemoved)
                    return m_objectData.Tile.Name;
                return "";
            }
        }
        /// <summary>
        /// Both spellings share the CustomID implementation in both directions.
        /// </summary>
        public override string CustomId
        {
            get
            {
                return this.CustomID;
            }
            set
            {
                this.CustomID = value;
            }
        }
        public override string CustomID
        {
            get
            {
                if (this.IsRemoved)
                {
                    return "";
                }
                // Objects without the CustomID property report an empty string rather than
                // failing.
                if (m_objectData.Properties.Exists(ObjectPropertyID.Object_CustomID))
                {
                    return (string)m_objectData.Properties.Get(ObjectPropertyID.Object_CustomID).Value;
                }
                return "";
            }
            set
            {
                if (this.IsRemoved)
                {
                    return;
                }
                // Objects without the CustomID property ignore the setter. A new string gets the
                // next number, Count + 1, in the world's lookup table, so the first entry gets 1;
                // a known string reuses its number. Example: with "a"→1 and "b"→2, setting "c"
                // adds 3 and stores 3 in ObjectData.CustomID, while the property keeps the string
                // itself. A null value throws from the dictionary lookup.
                if (m_objectData.Properties.Exists(ObjectPropertyID.Object_CustomID))
                {
                    if (!m_objectData.GameWorld.CustomIDTableLookup.ContainsKey(value))
                    {
                        m_objectData.GameWorld.CustomIDTableLookup.Add(value, m_objectData.GameWorld.CustomIDTableLookup.Count + 1);
                    }
                    m_objectData.CustomID = m_objectData.GameWorld.CustomIDTableLookup[value];
                    m_objectData.Properties.Get(ObjectPropertyID.Object_CustomID).Value = value;
                }
            }
        }
        public override int UniqueId
        {
            get
            {
                return this.UniqueID;
            }
        }
        /// <summary>
        /// Only a null reference is checked, so a disposed object whose data is still held keeps
        /// reporting its ObjectID.
        /// </summary>
        public override int UniqueID
        {
            get
            {
                if (m_objectData == null)
                {
                    return 0;
                }
                return m_objectData.ObjectID;
            }
        }


        /// <summary>
        /// Removed objects and objects with no current animation report 1 total frame and frame 1.
        /// </summary>
        public override int GetTotalAnimationFrames() {
            if (this.IsRemoved || m_objectData.CurrentAnimation == null) {
                return 1;
            }
            return m_objectData.CurrentAnimation.TotalFrames;
        }
        public override int GetAnimationFrame() {
            if (this.IsRemoved || m_objectData.CurrentAnimation == null) {
                return 1;
            }
            return m_objectData.CurrentAnimation.CurrentFrame;
        }
        public override void SetAnimationFrame(int frame) {
            if (this.IsRemoved || m_objectData.CurrentAnimation == null) {
                return;
            }
            // The current paused state is kept when the caller does not give one.
            this.SetAnimationFrame(frame, this.IsAnimationPaused());
        }
        public override void SetAnimationFrame(int frame, bool paused)
        {
            if (this.IsRemoved || m_objectData.CurrentAnimation == null) {
                return;
            }
            // Frame and paused flag go through ScriptMethod with the AnimationSetFrame method id,
            // not to the animation directly.
            m_objectData.ScriptMethod(ObjectDataSyncedMethod.Methods.AnimationSetFrame, frame, paused);
        }
        public override bool GetStickyFeet() {
            if (this.IsRemoved) {
                return false;
            }
            return m_objectData.StickyFeet;
        }
        public override void SetStickyFeet(bool value) {
            if (this.IsRemoved) {
                return;
            }
            m_objectData.SetStickyFeet(value);
        }
        public override void PauseAnimation() {
            if (this.IsRemoved || m_objectData.CurrentAnimation == null) {
                return;
            }
            m_objectData.CurrentAnimation.Pause();
        }
        public override void PlayAnimation() {
            if (this.IsRemoved || m_objectData.CurrentAnimation == null) {
                return;
            }
            m_objectData.CurrentAnimation.Play();
        }
        /// <summary>
        /// No current animation counts as paused.
        /// </summary>
        public override bool IsAnimationPaused() {
            if (this.IsRemoved || m_objectData.CurrentAnimation == null) {
                return true;
            }
            return m_objectData.CurrentAnimation.IsPaused;
        }

        /// <summary>
        /// True registers the object with the world as a missile with Debris status and no third
        /// argument; false unregisters it. Without a GameWorld nothing happens.
        /// </summary>
        public override void TrackAsMissile(bool value) {
            if (this.IsRemoved || m_objectData.GameWorld == null) {
                return;
            }

            if (value) {
                m_objectData.GameWorld.AddMissileObject(m_objectData, ObjectMissileStatus.Debris, null);
            }
            else {
                m_objectData.GameWorld.RemoveMissileObject(m_objectData);
            }
        }
        /// <summary>
        /// Only a null reference is checked; true while MissileData is set.
        /// </summary>
        public override bool IsMissile {
            get {
                if (m_objectData == null) {
                    return false;
                }
                return m_objectData.MissileData != null;
            }
        }

        /// <summary>
        /// Velocity getters and setters without the flag check only the data and body references,
        /// not IsDisposed, so they still act on a disposed object that keeps its body.
        /// </summary>
        public override Vector2 GetLinearVelocity()
        {
            if (m_objectData == null || m_objectData.Body == null)
                return new Vector2();

            return new Vector2(m_objectData.Body.GetLinearVelocity().X, m_objectData.Body.GetLinearVelocity().Y);
        }
        public override void SetLinearVelocity(Vector2 value)
        {
            if (m_objectData == null || m_objectData.Body == null) {
                return;
            }
            m_objectData.Body.SetLinearVelocity(value.ToXNAVector2());
        }
        /// <summary>
        /// With the flag, every body in the joint-connected set that has object data, this one
        /// included, gets the same absolute velocity and a bumped move sequence.
        /// </summary>
        public override void SetLinearVelocity(Vector2 value, bool updateConnectedObjects)
        {
            if (this.IsRemoved)
            {
                return;
            }

            if (updateConnectedObjects)
            {
                Microsoft.Xna.Framework.Vector2 velocity = value.ToXNAVector2();
                List<Body> effectedBodies = m_objectData.Body.GetConnectedJointBodies(99, 99);
                if (!effectedBodies.Contains(m_objectData.Body))
                {
                    effectedBodies.Add(m_objectData.Body);
                }
                for (int i = 0; i < effectedBodies.Count; i++)
                {
                    if (effectedBodies[i].GetUserData() != null)
                    {
                        BodyData bodyData = BodyData.Read(effectedBodies[i]);
                        if (bodyData != null && bodyData.Object != null)
                        {
                            bodyData.IncreaseMoveSequence();
                            effectedBodies[i].SetLinearVelocity(velocity);
                        }
                    }
                }
            }
            else
            {
                this.SetLinearVelocity(value);
            }
        }

        public override float GetAngularVelocity()
        {
            if (m_objectData == null || m_objectData.Body == null) {
                return 0.0f;
            }

            return m_objectData.Body.GetAngularVelocity();
        }
        public override void SetAngularVelocity(float value)
        {
            if (m_objectData == null || m_objectData.Body == null) {
                return;
            }
            m_objectData.Body.SetAngularVelocity(value);
        }
        /// <summary>
        /// Each connected body gets the same angular velocity as a value of its own, not a rotation
        /// about this body, and unlike the linear version no move sequence is bumped.
        /// </summary>
        public override void SetAngularVelocity(float value, bool updateConnectedObjects)
        {
            if (this.IsRemoved)
            {
                return;
            }

            if (updateConnectedObjects)
            {
                List<Body> effectedBodies = m_objectData.Body.GetConnectedJointBodies(99, 99);
                if (!effectedBodies.Contains(m_objectData.Body))
                {
                    effectedBodies.Add(m_objectData.Body);
                }
                for (int i = 0; i < effectedBodies.Count; i++)
                {
                    if (effectedBodies[i].GetUserData() != null)
                    {
                        BodyData bodyData = BodyData.Read(effectedBodies[i]);
                        if (bodyData != null && bodyData.Object != null)
                        {
                            effectedBodies[i].SetAngularVelocity(value);
                        }
                    }
                }
            }
            else
            {
                this.SetAngularVelocity(value);
            }

        }


        /// <summary>
        /// Tile sizeable values H, V and D map one to one; any other value, a missing tile or a
        /// removed object gives None.
        /// </summary>
        public override SizeableType Sizeable
        {
            get
            {
                if (this.IsRemoved || m_objectData.Tile==null)
                {
                    return SizeableType.None;
                }
                switch (m_objectData.Tile.Sizeable)
                {
                    case Tile.SIZEABLE.H:
                        return SizeableType.H;

                    case Tile.SIZEABLE.V:
                        return SizeableType.V;

                    case Tile.SIZEABLE.D:
                        return SizeableType.D;

                    default:
                        return SizeableType.None;
                }
            }
        }
        /// <summary>
        /// A removed object reports a 1×1 multiplier.
        /// </summary>
        public override Point GetSizeFactor()
        {
            if (this.IsRemoved)
            {
                return new Point(1, 1);
            }
            Int32 x;
            Int32 y;

            m_objectData.GetObjectSizeMultiplier(out x, out y);
            return new Point(x, y);
        }
        public override void SetSizeFactor(Point size)
        {
            if (this.IsRemoved)
            {
                return;
            }
            // Factors below 1 are raised to 1: (0, 3) becomes (1, 3) and (-2, -2) becomes (1, 1).
            Int32 x = Math.Max(size.X, 1);
            Int32 y = Math.Max(size.Y, 1);

            m_objectData.SetObjectSizeMultiplier(x, y);
        }
    }
}
