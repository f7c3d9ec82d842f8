/*
 * Base object for everything placed in the game world: it takes its identity and tile defaults
 * from start parameters, then binds to a Box2D body through the fixtures handed to AddOwner. Its
 * position, bounds and size helpers read those fixtures and convert between Box2D and world units.
 * Sizeable tiles are resized by rebuilding their polygon fixtures from the tile's own vertices.
 * Destroy and Remove only mark the object and queue it with the world; Dispose later detaches it
 * from the world's tables, its body and its properties. Update registration, animation and
 * cooldown ticking, and server-synced method calls also run through this class.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD
{
    /// <summary>
    /// Base of every object in the world: a tile placed in a map, a pick-up, a thrown item, a trigger, a joint or a player's body.
    /// It owns the object's Box2D fixtures, its properties, health and fire values, and its place in the render layers.
    /// </summary>
    public partial class ObjectData : NetMessageCount
    {
        /// <summary>
        /// Type of DrawOutsideCameraArea; DefaultValues starts every object at Never.
        /// </summary>
        public enum DrawOutsideEnum
        {
            Never,
            Always
        }

        #region Variables
        /// <summary>
        /// Numeric custom id, taken from the start parameters or from InitializeCustomID; 0 means
        /// the object has no custom id name.
        /// </summary>
        private int m_customID;
        /// <summary>
        /// Group number from the start parameters, changed only by SetGroupID; CreateNewCompleted
        /// treats 0 as ungrouped.
        /// </summary>
        private ushort m_groupID;
        /// <summary>
        /// True while the object is in the world's update list; only EnableUpdateObject and
        /// DisableUpdateObject change it, so the world gets one add and one matching remove.
        /// </summary>
        private bool m_doUpdateObject;
        /// <summary>
        /// Always 1 or -1 once set through FaceDirection, which also keeps the sprite effect below
        /// in step.
        /// </summary>
        private short m_faceDirection = 1;
        /// <summary>
        /// Starts at None to match the initial face direction of 1, because field initializers
        /// bypass the FaceDirection setter.
        /// </summary>
        internal SpriteEffects m_faceDirectionSpriteEffect = SpriteEffects.None;
        /// <summary>
        /// Decals on the object; Dispose empties them through ClearDecals.
        /// </summary>
        internal List<ObjectDecal> m_objectDecals = new List<ObjectDecal>();
        #endregion

        #region Constructors
        public ObjectData()
        {
            // The owner list and properties are created before DefaultValues, so every later step
            // can rely on them being non-null.
            this.Owners = new List<Fixture>();
            this.Properties = new ObjectProperties(this);
            this.MapObjectID = "";
            this.GameOwner = GameOwnerEnum.Local;
            this.Type = Tile.TYPE.Unknown;
            // Defaults are applied last here so that, in the start-params constructor,
            // constructBase and SetTile can overwrite them with the tile's values.
            this.DefaultValues();
        }

        public ObjectData(ObjectDataStartParams startParams)
            : this()
        {
            // The chained this() has already run DefaultValues, so the tile values set here win
            // over the defaults.
            this.constructBase(startParams);
            // InitializeBase only creates a bridge when none exists, so objects built through this
            // constructor keep this one.
            this.ScriptBridge = new ObjectDataScriptBridge(this);
        }

        protected void constructBase(ObjectDataStartParams startParams)
        {
            this.ObjectID = startParams.ObjectID;
            m_customID = startParams.CustomID;
            m_groupID = startParams.GroupID;
            this.MapObjectID = startParams.MapObjectID;
            this.GameOwner = startParams.GameOwner;
            this.Type = startParams.Type;
            this.StartParams = startParams;
            // When the map object id is not in the tile database, Tile stays null, Type keeps the
            // start-params value and health stays at the default 100/100.
            if (TileDatabase.Exist(startParams.MapObjectID))
            {
                // SetTile replaces the Type just copied from the start parameters with the tile's
                // own type.
                this.SetTile(TileDatabase.Get(startParams.MapObjectID));
            }
        }

        private void DefaultValues()
        {
            this.Health = new BarMeter(100f, 100f);
            this.Fire = new ObjectFire();
            this.Destructable = true;
            this.DoDestroyObject = true;
            this.DoDraw = true;
            this.DoImpactHit = true;
            this.DoFireHit = true;
            this.DoExplosionHit = true;
            this.DoTakeImpactDamage = true;
            this.DoTakePlayerImpactDamage = true;
            this.DoTakeProjectileDamage = true;
            this.DoTakeExplosionDamage = true;
            this.DoTakeFireDamage = true;
            this.DrawOutsideCameraArea = DrawOutsideEnum.Never;
            this.FixtureSizeXMultiplier = 1;
            this.FixtureSizeYMultiplier = 1;
            this.LocalRenderLayer = -1;
            this.LocalDrawCategory = -1;
            this.ActivateRange = 10f;
        }
        #endregion

        #region Identity
        public ObjectDataStartParams StartParams { get; private set; }
        public int ObjectID { get; private set; }
        public string MapObjectID { get; private set; }
        public GameOwnerEnum GameOwner { get; private set; }
        public Tile.TYPE Type { get; private set; }
        public ushort GroupID { get { return m_groupID; } }
        /// <summary>
        /// Holds extra per-object data; IsPlayer tests whether it is a Player, and Dispose sets it
        /// to null.
        /// </summary>
        public object InternalData { get; set; }
        public float CustomData { get; set; }
        public int PreservedJointsFromObjectID { get; set; }

        public int CustomID
        {
            get { return m_customID; }
            set { m_customID = value; }
        }

        public string CustomIDName
        {
            get
            {
                // An empty string is returned when the object has no custom id property, and
                // InitializeCustomID reads that as "no id".
                if (this.Properties.Exists(ObjectPropertyID.Object_CustomID))
                {
                    return (string)this.Properties.Get(ObjectPropertyID.Object_CustomID).Value;
                }
                return "";
            }
        }

        public bool IsPlayer
        {
            get { return this.InternalData is Player; }
        }

        public void SetGroupID(ushort groupID)
        {
            m_groupID = groupID;
        }

        /// <summary>
        /// Gives the object the number of its custom id name in the world's lookup table.
        /// </summary>
        public void InitializeCustomID()
        {
            // Needs GameWorld to be set first; without a world the id is reset to 0 even when a
            // name exists.
            string name = this.CustomIDName;
            if (string.IsNullOrEmpty(name) || this.GameWorld == null)
            {
                m_customID = 0;
                return;
            }
            if (!this.GameWorld.CustomIDTableLookup.ContainsKey(name))
            {
                // New names are numbered Count + 1, so ids start at 1 and 0 stays free for "none".
                // For example, with two names already in the table a new name gets 3. The numbers
                // stay distinct only as long as no entries are taken out of the table.
                this.GameWorld.CustomIDTableLookup.Add(name, this.GameWorld.CustomIDTableLookup.Count + 1);
            }
            // A name that is already in the table reuses its number, so all objects sharing a
            // custom id name share one id.
            m_customID = this.GameWorld.CustomIDTableLookup[name];
        }

        public override string ToString()
        {
            return string.Format("ObjectData {0} id={1}", this.MapObjectID, this.ObjectID);
        }
        #endregion

        #region World and body
        public GameWorld GameWorld { get; private set; }
        public Tile Tile { get; private set; }
        public Body Body { get; private set; }
        public List<Fixture> Owners { get; private set; }
        public ObjectProperties Properties { get; private set; }
        public BarMeter Health { get; private set; }
        public ObjectFire Fire { get; private set; }
        internal ObjectMissileData MissileData { get; set; }
        public SFDGameScriptInterface.IObject ScriptBridge { get; set; }
        public TileAnimation CurrentAnimation { get; set; }

        public Body WorldBody { get { return this.Body; } }

        public BodyData BodyData
        {
            // Read again on every access from the body's user data rather than cached.
            get { return this.Body == null ? null : BodyData.Read(this.Body); }
        }

        public int BodyID
        {
            get { return this.Body == null ? 0 : this.Body.BodyID; }
        }

        public Texture2D Texture
        {
            get { return this.Tile == null ? null : this.Tile.Texture; }
        }

        public bool IsDynamic
        {
            // Body.GetType() here is Box2D's method returning the BodyType, not object.GetType().
            get { return this.Body != null && this.Body.GetType() == BodyType.Dynamic; }
        }

        public void SetGameWorld(GameWorld gameWorld)
        {
            this.GameWorld = gameWorld;
        }

        public void SetTile(Tile tile)
        {
            // A null tile is stored but leaves the type, health and damage flags as they were.
            this.Tile = tile;
            if (tile == null)
            {
                return;
            }
            this.Type = tile.Type;
            // A tile with Life 0 or less makes the object indestructible, and the health meter is
            // then left as it was (the default 100/100 for new objects).
            this.Destructable = tile.Life > 0f;
            if (this.Destructable)
            {
                // Health is rebuilt full, so calling SetTile again refills it.
                this.Health = new BarMeter(tile.Life, tile.Life);
            }
            this.DoTakeProjectileDamage = tile.DefaultDoTakeProjectileDamage;
            this.DoTakeFireDamage = tile.DefaultDoTakeFireDamage;
            this.DoTakeExplosionDamage = tile.DefaultDoTakeExplosionDamage;
            this.DoTakeImpactDamage = tile.DefaultDoTakeImpactDamage;
            this.DoTakePlayerImpactDamage = tile.DefaultDoTakePlayerImpactDamage;
            this.Kickable = tile.Kickable;
            this.BreakOnDive = tile.BreakOnDive;
            this.BreakOnStagger = tile.BreakOnStagger;
            this.InstaGibPlayer = tile.InstaGibPlayer;
            this.ActivateRange = tile.ActivateRange;
            this.ClientSyncDisableAnglePositionClippingCheck = tile.ClientSyncDisableAnglePositionClippingCheck;
            this.ClientSyncEnableContactsOnDestroyedByPlayerImpact = tile.ClientSyncEnableContactsOnDestroyedByPlayerImpact;
            // A new TileAnimation is made from the DEFAULT animation's key and frame width, so
            // each object keeps its own frame and progress instead of sharing the tile's instance.
            TileAnimation animation = tile.GetTileAnimation("DEFAULT");
            if (animation != null)
            {
                this.CurrentAnimation = new TileAnimation(animation.Key);
                this.CurrentAnimation.SetWidth(animation.FrameWidth);
            }
        }

        /// <summary>
        /// Adds a fixture the object owns; the first one gives the object its body.
        /// </summary>
        public void AddOwner(Fixture fixture)
        {
            // Only the first fixture decides the body and registers this object with that body's
            // BodyData; later fixtures are appended without comparing their body.
            if (this.Body == null)
            {
                this.Body = fixture.GetBody();
                BodyData bodyData = BodyData.Read(this.Body);
                if (bodyData != null)
                {
                    bodyData.AddObjectData(this);
                }
            }
            // The order of Owners is the fixture index used by GetFixtureByIndex and
            // GetFixtureIndex, and the list accepts the same fixture twice.
            this.Owners.Add(fixture);
        }

        public Fixture GetFixtureByIndex(int index)
        {
            // An index out of range gives null instead of throwing.
            if (index >= 0 && index < this.Owners.Count)
            {
                return this.Owners[index];
            }
            return null;
        }

        public int GetFixtureIndex(Fixture fixture)
        {
            // Returns -1 for a fixture this object does not own.
            return this.Owners.IndexOf(fixture);
        }

        /// <summary>
        /// The object that owns a fixture (the fixture's user data).
        /// </summary>
        public static ObjectData Read(Fixture fixture)
        {
            // Gives null both for a null fixture and for a fixture whose user data is not an
            // ObjectData.
            if (fixture == null)
            {
                return null;
            }
            return fixture.GetUserData() as ObjectData;
        }

        public static ObjectData Read(Body body)
        {
            if (body == null)
            {
                return null;
            }
            // The object recorded in the body's BodyData comes first; only without one does the
            // lookup fall back to the first fixture's user data, which yields null for a body with
            // no fixtures.
            BodyData bodyData = body.GetUserData() as BodyData;
            if (bodyData != null && bodyData.Object != null)
            {
                return bodyData.Object;
            }
            return Read(body.GetFixtureList());
        }
        #endregion

        #region Position
        public short FaceDirection
        {
            get { return m_faceDirection; }
            set
            {
                // Any negative value becomes -1, and zero or any positive value becomes 1; for
                // example, setting 0 gives 1.
                m_faceDirection = (short)(value < 0 ? -1 : 1);
                m_faceDirectionSpriteEffect = m_faceDirection == 1 ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
            }
        }

        public Vector2 GetWorldPosition()
        {
            if (this.Body == null)
            {
                // Without a body this returns Vector2.Zero, which looks the same as an object
                // placed at the origin.
                return Vector2.Zero;
            }
            return Converter.Box2DToWorld(this.Body.GetPosition());
        }

        /// <summary>
        /// World position of a point given in world units relative to the object (turned with the object).
        /// </summary>
        public Vector2 GetWorldPosition(Vector2 localWorldOffset)
        {
            // Without a body the offset itself comes back. Otherwise it is turned into Box2D
            // units, rotated and moved by the body's transform, then turned back into world units.
            if (this.Body == null)
            {
                return localWorldOffset;
            }
            return Converter.Box2DToWorld(this.Body.GetWorldPoint(Converter.WorldToBox2D(localWorldOffset)));
        }

        public Vector2 GetBox2DCenterPosition()
        {
            // The center of the fixtures' combined bounds, in Box2D units; it can differ from the
            // body origin that GetWorldPosition returns.
            if (this.Body == null)
            {
                return Vector2.Zero;
            }
            AABB aabb = this.GetBox2DAABB();
            return aabb.GetCenter();
        }

        public Vector2 GetWorldCenterPosition()
        {
            return Converter.Box2DToWorld(this.GetBox2DCenterPosition());
        }

        public Vector2 LocalBox2DBodyCenterPoint
        {
            get
            {
                if (this.Body == null)
                {
                    return Vector2.Zero;
                }
                // The same center expressed in the body's own local frame.
                return this.Body.GetLocalPoint(this.GetBox2DCenterPosition());
            }
        }

        public float GetAngle()
        {
            return this.Body == null ? 0f : this.Body.GetAngle();
        }

        /// <summary>
        /// The first fixture's box seeds the result and each later box is merged in, because
        /// merging with the default empty AABB would pull the bounds toward the origin.
        /// </summary>
        private AABB GetBox2DAABB()
        {
            AABB result = new AABB();
            bool first = true;
            foreach (Fixture fixture in this.Owners)
            {
                AABB aabb;
                fixture.GetAABB(out aabb);
                if (first)
                {
                    result = aabb;
                    first = false;
                }
                else
                {
                    // Combine sets result to the union of both boxes.
                    result.Combine(ref result, ref aabb);
                }
            }
            // A body with no fixtures gives a zero-size box at the body position; with neither
            // fixtures nor a body the default AABB is returned.
            if (first && this.Body != null)
            {
                result.lowerBound = this.Body.GetPosition();
                result.upperBound = this.Body.GetPosition();
            }
            return result;
        }

        /// <summary>
        /// Bounds of all the object's fixtures, in world units.
        /// </summary>
        public AABB GetWorldAABB()
        {
            // Both corners are converted separately from Box2D to world units.
            AABB aabb = this.GetBox2DAABB();
            aabb.lowerBound = Converter.Box2DToWorld(aabb.lowerBound);
            aabb.upperBound = Converter.Box2DToWorld(aabb.upperBound);
            return aabb;
        }

        public Rectangle GetOccupyingWorldArea()
        {
            AABB aabb = this.GetWorldAABB();
            // The lower bound is floored and each extent is rounded up. For example, bounds from
            // (10.4, 3.2) to (25.1, 8.0) give a rectangle at (10, 3) of size 15 by 5.
            return new Rectangle((int)Math.Floor(aabb.lowerBound.X), (int)Math.Floor(aabb.lowerBound.Y), (int)Math.Ceiling(aabb.upperBound.X - aabb.lowerBound.X), (int)Math.Ceiling(aabb.upperBound.Y - aabb.lowerBound.Y));
        }

        /// <summary>
        /// Marks the body's transform as changed so it is sent to clients.
        /// </summary>
        public void SyncTransform()
        {
            // Raising the move sequence marks the transform as changed, and waking the body keeps
            // Box2D from leaving a sleeping body unprocessed after the change.
            BodyData bodyData = this.BodyData;
            if (bodyData != null)
            {
                bodyData.IncreaseMoveSequence();
            }
            if (this.Body != null)
            {
                this.Body.SetAwake(true);
            }
        }

        public void ChangeBodyType(BodyType bodyType)
        {
            // Returns without any change when there is no body or the type is already the
            // requested one.
            if (this.Body == null || this.Body.GetType() == bodyType)
            {
                return;
            }
            this.Body.SetType(bodyType);
            this.Body.SetAwake(true);
            if (this.Properties.Exists(ObjectPropertyID.Object_BodyType))
            {
                // The property records 1 for Static and 0 for any other type.
                this.Properties.Get(ObjectPropertyID.Object_BodyType).SetValue(bodyType == BodyType.Static ? 1 : 0, true);
            }
        }

        /// <summary>
        /// Applies the body type chosen in the object's properties (0 = as the tile says, 1 = static, 2 = dynamic).
        /// </summary>
        public void SetInitialBodyType(SpawnObjectInformation.SpawnTypeValue spawnType)
        {
            // Returns without any change when there is no body or no body-type property.
            if (this.Body == null || !this.Properties.Exists(ObjectPropertyID.Object_BodyType))
            {
                return;
            }
            // Unboxed straight to int, so the property value must be stored as an int; values
            // other than 1 and 2 keep the body's current type.
            int bodyType = (int)this.Properties.Get(ObjectPropertyID.Object_BodyType).Value;
            if (bodyType == 1)
            {
                this.Body.SetType(BodyType.Static);
            }
            else if (bodyType == 2)
            {
                this.Body.SetType(BodyType.Dynamic);
            }
        }

        public SpawnObjectInformation.SpawnTypeValue GetCurrentSpawnType()
        {
            return SpawnObjectInformation.SpawnTypeValue.Default;
        }

        public void EditFlipObject(short faceDirection)
        {
            // Only a change of direction flips the object; FaceDirection then normalizes the new
            // value.
            if (faceDirection == this.FaceDirection)
            {
                return;
            }
            this.FaceDirection = faceDirection;
            if (this.Body != null)
            {
                Vector2 center = this.GetBox2DCenterPosition();
                Vector2 position = this.Body.GetPosition();
                // The body is mirrored about the vertical line through its bounds' center: new x =
                // 2 * center x - old x, and the angle is negated. For example, a center x of 5 and
                // a body x of 3 give a new x of 7.
                this.Body.SetTransform(new Vector2(2f * center.X - position.X, position.Y), -this.Body.GetAngle());
                this.SyncTransform();
            }
        }

        public bool StickyFeet { get; private set; }

        public void SetStickyFeet(bool value)
        {
            this.StickyFeet = value;
        }
        #endregion

        #region Size
        /// <summary>
        /// Both multipliers start at 1 in DefaultValues and change only through
        /// SetObjectSizeMultiplier, which keeps them at 1 or more.
        /// </summary>
        public int FixtureSizeXMultiplier { get; private set; }
        public int FixtureSizeYMultiplier { get; private set; }

        public void GetObjectSizeMultiplier(out int x, out int y)
        {
            x = this.FixtureSizeXMultiplier;
            y = this.FixtureSizeYMultiplier;
        }

        /// <summary>
        /// Resizes a sizeable object: the size is kept in its Size_X/Size_Y properties and its fixtures are rebuilt by the world.
        /// </summary>
        public void SetObjectSizeMultiplier(int x, int y)
        {
            // Each axis the tile cannot stretch is forced to 1, so on a tile sizeable only
            // horizontally a request of (3, 4) becomes (3, 1).
            if (this.Tile != null)
            {
                if ((this.Tile.Sizeable & Tile.SIZEABLE.H) == 0)
                {
                    x = 1;
                }
                if ((this.Tile.Sizeable & Tile.SIZEABLE.V) == 0)
                {
                    y = 1;
                }
            }
            // Zero or negative sizes are clamped to 1.
            x = Math.Max(1, x);
            y = Math.Max(1, y);
            // An unchanged size returns early, so the properties are not rewritten and the
            // fixtures are not rebuilt.
            if (x == this.FixtureSizeXMultiplier && y == this.FixtureSizeYMultiplier)
            {
                return;
            }
            this.FixtureSizeXMultiplier = x;
            this.FixtureSizeYMultiplier = y;
            if (this.Properties.Exists(ObjectPropertyID.Size_X))
            {
                this.Properties.Get(ObjectPropertyID.Size_X).SetValue(x, true);
            }
            if (this.Properties.Exists(ObjectPropertyID.Size_Y))
            {
                this.Properties.Get(ObjectPropertyID.Size_Y).SetValue(y, true);
            }
            // Fixtures are rebuilt before AfterResizeFixture runs, so overrides of that hook see
            // the new shapes.
            this.ResizeFixtures();
            this.AfterResizeFixture();
        }

        /// <summary>
        /// Stretches the tile's polygon fixtures over the object's size: points right of the tile's center move right, points below it move down.
        /// </summary>
        private void ResizeFixtures()
        {
            // Needs both a body and a tile, because the vertices come from the tile's fixtures and
            // are applied to the body's fixtures.
            if (this.Body == null || this.Tile == null)
            {
                return;
            }
            FixedArray2<int> textureSize = this.GetTextureSize();
            // The extra length is the texture size times (multiplier - 1), with Y negated. For
            // example, a 16 by 16 texture at multiplier 3 by 1 gives 32 world units on X and 0 on
            // Y.
            Vector2 stretch = Converter.WorldToBox2D(new Vector2(textureSize[0] * (this.FixtureSizeXMultiplier - 1), -textureSize[1] * (this.FixtureSizeYMultiplier - 1)));
            foreach (Fixture fixture in this.Owners)
            {
                PolygonShape shape = fixture.GetShape() as PolygonShape;
                // Non-polygon fixtures, and fixtures whose TileFixtureIndex lies beyond the tile's
                // fixture list, are left unchanged.
                if (shape == null || fixture.TileFixtureIndex >= this.Tile.TileFixtures.Count)
                {
                    continue;
                }
                // The vertices are cloned from the tile's original data for the current face
                // direction, so the tile's shared array is never altered and repeated resizes do
                // not stack.
                Vector2[] vertices = (Vector2[])this.Tile.TileFixtures[fixture.TileFixtureIndex].GetIndices(this.FaceDirection).Clone();
                for (int i = 0; i < vertices.Length; i++)
                {
                    // Only vertices with X > 0 get the X stretch and only vertices with Y < 0 get
                    // the Y stretch; vertices on the axes stay put.
                    vertices[i] += new Vector2(vertices[i].X > 0f ? stretch.X : 0f, vertices[i].Y < 0f ? stretch.Y : 0f);
                }
                shape.Set(vertices, vertices.Length);
            }
            // Setting the same transform again makes Box2D synchronize the fixtures, so their
            // broad-phase bounds follow the new shapes.
            this.Body.SetTransform(this.Body.GetPosition(), this.Body.GetAngle());
        }

        public virtual void AfterResizeFixture()
        {
        }

        public FixedArray2<int> GetTextureSize()
        {
            // Without a texture the size stays 0 by 0, which makes ResizeFixtures add no stretch
            // and GetObjectSize report 0.
            FixedArray2<int> size = new FixedArray2<int>();
            if (this.Texture != null)
            {
                size[0] = this.Texture.Width;
                size[1] = this.Texture.Height;
            }
            return size;
        }

        public void GetObjectSize(out int width, out int height)
        {
            FixedArray2<int> size = this.GetTextureSize();
            // For example, a 16 by 32 texture at multipliers 3 by 2 gives 48 by 64.
            width = size[0] * this.FixtureSizeXMultiplier;
            height = size[1] * this.FixtureSizeYMultiplier;
        }

        /// <summary>
        /// The world position of the end of a sizeable object in the given direction (the edge of its last tile, the object's position being its first tile's center).
        /// </summary>
        public bool GetSizeablePosition(Tile.SIZEABLE direction, out Vector2 position)
        {
            // On a false result the position stays the plain world position; a missing tile, an
            // axis the tile cannot stretch, or D all give false.
            position = this.GetWorldPosition();
            if (this.Tile == null || (this.Tile.Sizeable & direction) == 0 || direction == Tile.SIZEABLE.D)
            {
                return false;
            }
            int width;
            int height;
            this.GetObjectSize(out width, out height);
            FixedArray2<int> textureSize = this.GetTextureSize();
            if (direction == Tile.SIZEABLE.H)
            {
                // The position is the center of the first tile, so the far edge lies the full
                // width minus half a texture away. For example, a 16-wide texture at multiplier 4
                // gives 64 - 8 = 56 units along the object's rotated X.
                position = this.GetWorldPosition(new Vector2(width - textureSize[0] * 0.5f, 0f));
            }
            else
            {
                // The vertical end uses a negative offset of the height minus half a texture
                // height, applied through the body's rotation like the horizontal case.
                position = this.GetWorldPosition(new Vector2(0f, -(height - textureSize[1] * 0.5f)));
            }
            return true;
        }
        #endregion

        #region Lifecycle
        public bool IsDisposed { get; private set; }
        public bool TerminationInitiated { get; private set; }
        public bool RemovalInitiated { get; private set; }
        public bool DestructionInitiated { get; private set; }
        /// <summary>
        /// Becomes true as soon as Destroy or Remove is called, before Dispose runs.
        /// </summary>
        public bool Dead { get { return this.TerminationInitiated || this.IsDisposed; } }

        /// <summary>
        /// Called once after the body, tile and world are set, before Initialize.
        /// </summary>
        public void InitializeBase()
        {
            // A bridge is created only when none exists yet, so one made in the constructor is
            // kept.
            if (this.ScriptBridge == null)
            {
                this.ScriptBridge = new ObjectDataScriptBridge(this);
            }
            // The base properties are added before SetProperties, so a subclass's properties
            // follow them, and FinishProperties closes the list afterward.
            this.Properties.Add(ObjectPropertyID.Object_CustomID, ObjectPropertyID.NONE);
            if (this.Tile != null && this.Tile.Sizeable != Tile.SIZEABLE.N)
            {
                this.Properties.Add(ObjectPropertyID.Size_X, ObjectPropertyID.NONE);
                this.Properties.Add(ObjectPropertyID.Size_Y, ObjectPropertyID.NONE);
            }
            this.SetProperties();
            this.Properties.FinishProperties();
            // Sizeable objects with a body only get the AfterResizeFixture hook here;
            // ResizeFixtures runs only when the size later changes.
            if (this.Body != null && this.Tile != null && this.Tile.Sizeable != Tile.SIZEABLE.N)
            {
                this.AfterResizeFixture();
            }
        }

        public virtual void Initialize()
        {
        }

        public virtual void SetProperties()
        {
        }

        public virtual void FinalizeProperties()
        {
        }

        internal virtual SFDGameScriptInterface.BaseObject GetScriptBridge()
        {
            return this.ScriptBridge;
        }

        /// <summary>
        /// Destroys the object: it breaks (OnDestroyObject) and leaves the world in the next clean cycle.
        /// </summary>
        public void Destroy()
        {
            // Destroy and Remove check the same flag, so whichever is called first decides; for
            // example, Remove followed by Destroy leaves DestructionInitiated false.
            if (this.TerminationInitiated || this.IsDisposed)
            {
                return;
            }
            this.DestructionInitiated = true;
            this.Terminate();
        }

        /// <summary>
        /// Removes the object from the world without breaking it.
        /// </summary>
        public void Remove()
        {
            // Sets RemovalInitiated instead of DestructionInitiated; both paths share Terminate.
            if (this.TerminationInitiated || this.IsDisposed)
            {
                return;
            }
            this.RemovalInitiated = true;
            this.Terminate();
        }

        private void Terminate()
        {
            // Without a GameWorld the object is only marked as terminated and is queued nowhere.
            this.TerminationInitiated = true;
            if (this.GameWorld != null)
            {
                this.GameWorld.AddCleanObject(this);
            }
        }

        public bool DoDestroyObject { get; set; }

        public virtual void OnDestroyObject()
        {
            // Subclasses can override this; the default hands the object to
            // ObjectDataMethods.DefaultDestroyObject.
            ObjectDataMethods.DefaultDestroyObject(this);
        }

        /// <summary>
        /// What every destroyed object does: drop its fire into the world.
        /// </summary>
        public void OnDestroyGenericCheck()
        {
            // Fire nodes are added only when the object is burning, a fire grid exists and this
            // side is not a client. They are placed at the bounds' center, converted to Box2D
            // units.
            if (this.Fire.IsBurning && this.GameWorld != null && this.GameWorld.FireGrid != null && this.GameOwner != GameOwnerEnum.Client)
            {
                this.GameWorld.FireGrid.AddFireNodes(Converter.WorldToBox2D(this.GetWorldCenterPosition()), 1f, 1f, 3, SFD.Fire.FireNodeTypeEnum.Default);
            }
        }

        public virtual void OnRemoveObject()
        {
        }

        /// <summary>
        /// Takes the object out of the world: its body, its place in the world's tables and render layer, and its properties.
        /// </summary>
        public virtual void Dispose()
        {
            // A second call returns at once, so the world tables and the body are cleaned only
            // once.
            if (this.IsDisposed)
            {
                return;
            }
            this.IsDisposed = true;
            if (this.GameWorld != null)
            {
                // IsDisposed is already set, so EnableUpdateObject cannot add the object back to
                // the update list after this.
                this.DisableUpdateObject();
                this.GameWorld.DynamicObjects.Remove(this.ObjectID);
                this.GameWorld.StaticObjects.Remove(this.ObjectID);
                this.RemoveFromRenderLayer();
            }
            if (this.Body != null)
            {
                BodyData bodyData = BodyData.Read(this.Body);
                // Only the body's main object destroys the whole body and drops it from the
                // world's body tables. An object sharing another object's body, or a body without
                // BodyData, removes only its own fixtures.
                if (bodyData != null && bodyData.Object == this)
                {
                    if (this.GameWorld != null)
                    {
                        this.GameWorld.DynamicBodies.Remove(bodyData.BodyID);
                        this.GameWorld.StaticBodies.Remove(bodyData.BodyID);
                        this.GameWorld.RemoveBodyToSync(bodyData);
                    }
                    // The object is unlinked from the BodyData before the body is destroyed.
                    bodyData.RemoveObjectData(this);
                    World world = this.Body.GetWorld();
                    if (world != null)
                    {
                        world.DestroyBody(this.Body);
                    }
                }
                else
                {
                    foreach (Fixture fixture in this.Owners)
                    {
                        this.Body.DestroyFixture(fixture);
                    }
                }
            }
            // The owner list is emptied after the fixtures are destroyed, because the branches
            // above iterate over it.
            this.ClearDecals();
            this.Owners.Clear();
            if (this.Properties != null)
            {
                this.Properties.Dispose();
            }
            this.MissileData = null;
            this.ScriptBridge = null;
            this.InternalData = null;
        }

        /// <summary>
        /// Creates the object class a map object id names (see ObjectDataTypes), or a plain ObjectData.
        /// </summary>
        public static ObjectData CreateNew(ObjectDataStartParams startParams)
        {
            // ObjectDataTypes decides the subclass; a null result falls back to the base class
            // with the same start parameters.
            ObjectData objectData = ObjectDataTypes.Create(startParams);
            if (objectData == null)
            {
                objectData = new ObjectData(startParams);
            }
            return objectData;
        }

        /// <summary>
        /// Called by the world when an object is fully created and placed.
        /// </summary>
        public static void CreateNewCompleted(ObjectData objectData)
        {
            // Null or already disposed objects are ignored.
            if (objectData == null || objectData.IsDisposed)
            {
                return;
            }
            // FinalizeProperties runs here only without a world, on a client, or for group 0;
            // grouped objects on the server skip it at this point.
            if (objectData.GameWorld == null || objectData.GameWorld.GameOwner == GameOwnerEnum.Client || objectData.GroupID == 0)
            {
                objectData.FinalizeProperties();
            }
        }
        #endregion

        #region Update
        public bool DoUpdateObject
        {
            get { return m_doUpdateObject; }
            // Setting the property goes through Enable and Disable, so the world's update list
            // stays in step with the flag.
            set
            {
                if (value)
                {
                    this.EnableUpdateObject();
                }
                else
                {
                    this.DisableUpdateObject();
                }
            }
        }

        public bool DoDrawUpdate { get; set; }

        public void EnableUpdateObject()
        {
            // Repeated calls are ignored, and so are calls after disposal.
            if (m_doUpdateObject || this.IsDisposed)
            {
                return;
            }
            m_doUpdateObject = true;
            // Without a world only the flag is set, and SetGameWorld does not add the object
            // afterward.
            if (this.GameWorld != null)
            {
                this.GameWorld.AddUpdateObject(this);
            }
        }

        public void DisableUpdateObject()
        {
            // Repeated calls are ignored, so the world is asked to remove the object at most once
            // per enable.
            if (!m_doUpdateObject)
            {
                return;
            }
            m_doUpdateObject = false;
            if (this.GameWorld != null)
            {
                this.GameWorld.RemoveUpdateObject(this);
            }
        }

        public virtual void UpdateObject(float ms)
        {
        }

        public virtual void UpdateObjectBeforeBox2DStep(float timestep)
        {
        }

        public void DrawUpdate(float ms)
        {
            // ms is in milliseconds, and paused animations do not advance.
            if (this.CurrentAnimation != null && !this.CurrentAnimation.IsPaused)
            {
                this.CurrentAnimation.Progress(ms);
            }
            if (this.MissileData != null && this.MissileData.HitCooldown > 0f)
            {
                // The cooldown is in seconds and is clamped at zero; for example, a 0.1 cooldown
                // after a 250 ms update becomes 0.
                this.MissileData.HitCooldown = Math.Max(0f, this.MissileData.HitCooldown - ms / 1000f);
            }
            this.Health.Update(ms);
        }

        /// <summary>
        /// Runs a method synced from the server (or stored until the object existed).
        /// </summary>
        public void SyncedMethod(ObjectDataSyncedMethod syncedMethod)
        {
            // The arguments are positional and unboxed by exact type, so each must be stored with
            // the type cast here.
            object[] args = syncedMethod.Args;
            switch (syncedMethod.Method)
            {
                case ObjectDataSyncedMethod.Methods.AnimationSetFrame:
                    if (this.CurrentAnimation != null)
                    {
                        this.CurrentAnimation.SetFrame((int)args[0]);
                        // A second argument of true pauses on the frame; a missing or false second
                        // argument plays from it.
                        if (args.Length > 1 && (bool)args[1])
                        {
                            this.CurrentAnimation.Pause();
                        }
                        else
                        {
                            this.CurrentAnimation.Play();
                        }
                    }
                    break;
                case ObjectDataSyncedMethod.Methods.SetMass:
                    if (this.Body != null)
                    {
                        // The mass is split evenly over the fixtures; for example, a mass of 10 on
                        // 4 fixtures gives 2.5 each. ResetMassData then recomputes the body's mass
                        // from them.
                        float mass = (float)args[0];
                        foreach (Fixture fixture in this.Owners)
                        {
                            fixture.SetMass(mass / Math.Max(1, this.Owners.Count));
                        }
                        this.Body.ResetMassData();
                    }
                    break;
                case ObjectDataSyncedMethod.Methods.SetStickyFeet:
                    this.SetStickyFeet((bool)args[0]);
                    // Methods without a case here are ignored.
                    break;
            }
        }

        /// <summary>
        /// Runs a method for a map script.
        /// </summary>
        public void ScriptMethod(ObjectDataSyncedMethod.Methods method, params object[] args)
        {
            // The call is stamped with the world's elapsed time, or 0 without a world, and run
            // here at once through SyncedMethod.
            ObjectDataSyncedMethod syncedMethod = new ObjectDataSyncedMethod(method, this.GameWorld != null ? this.GameWorld.ElapsedTotalTime : 0f, args);
            this.SyncedMethod(syncedMethod);
        }
        #endregion
    }
}
