using System.Collections.Generic;


using Box2D.XNA;

using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SFD.Materials;

namespace SFD.Tiles
{
	/// <summary>
	/// Contains static information about a tile.
	/// </summary>
	public class Tile
	{
        #region Flags and fields
        /// <summary>
        /// Flags that describes if the tiles has a mirrored or rotated version of itself.
        /// </summary>
        [System.Flags]
        public enum SIZEABLE
        {
            /// <summary>
            /// Flags: D (3) equals V | H. A is resolved by the Tile constructor to N, V, H or D, so
            /// a constructed tile keeps A only when its structure did not ask for it.
            /// </summary>
            N = 0,
            /// <summary>
            /// Vertical.
            /// </summary>
            V = 1,
            /// <summary>
            /// Horizontal.
            /// </summary>
            H = 2,
            /// <summary>
            /// Double.
            /// </summary>
            D = 3,
            /// <summary>
            /// Automatic. The game will detect off the object can be mirrorred
            /// </summary>
            A = 4,
        }

        /// <summary>
        /// The type of tile.
        /// </summary>
        public enum TYPE
        {
            /// <summary>
            /// Error type (We do NOT want a tile of this type).
            /// </summary>
            Unknown,
            /// <summary>
            /// Static objects.
            /// </summary>
            Static,
            /// <summary>
            /// Movable objects (SFD tiles).
            /// </summary>
            Dynamic,
            /// <summary>
            /// Movable objects (SFD players).
            /// </summary>
            Player,
        }
        #endregion

        #region Variables
        /// <summary>
        /// Name of the tile.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Translatable key of the tile.
        /// </summary>
        public string Key { get; private set; }
        /// <summary>
        /// Basic material of this tile
        /// May be different for TileFixtures
        /// </summary>
        public Material Material { get; private set; }
        /// <summary>
        /// How much the tile can take before being destroyed
        /// </summary>
        public float Life { get; private set; }
        /// <summary>
        /// The proximity radius of the activate trigger
        /// </summary>
        public float ActivateRange { get; private set; }
        /// <summary>
        /// If true, this tile will be available in mapeditor
        /// </summary>
        public bool EditorEnabled { get; private set; }
        /// <summary>
        /// If true, players can climb on this tile
        /// </summary>
        public bool IsLadder { get; private set; }
        /// <summary>
        /// If true, the tile can become a missile
        /// </summary>
        public bool CanBeMissile { get; private set; }
        /// <summary>
        /// If true, the player will kick this tile if kicked
        /// </summary>
        public bool Kickable { get; private set; }
        /// <summary>
        /// If true, the player will kick this tile if the player falls on it
        /// </summary>
        public bool KickableTop { get; private set; }
        /// <summary>
        /// Can be punched and destroyed with fists
        /// </summary>
        public bool Punchable { get; private set; }
        /// <summary>
        /// If true, the tile will be destroyed if a dive lands on it
        /// </summary>
        public bool BreakOnDive { get; private set; }
        /// <summary>
        /// If true, the tile will be destroyed if staggered into it
        /// </summary>
        public bool BreakOnStagger { get; private set; }
        /// <summary>
        /// If true, the clippingcheck of the angle/position of the tile will be disabled when synced over clients
        /// </summary>
        public bool ClientSyncDisableAnglePositionClippingCheck { get; private set; }
        /// <summary>
        /// When contactlistener is enabled and this is true, the tile will enable its contacts when destroyed by player impact
        /// </summary>
        public bool ClientSyncEnableContactsOnDestroyedByPlayerImpact { get; private set; }
        /// <summary>
        /// If true, touching this tile will instakill the player (respawn) [rarely used]
        /// </summary>
        public bool InstaGibPlayer { get; private set; }
        /// <summary>
        /// If true, the tile can rotate 
        /// </summary>
        public bool FreeRotation { get; private set; }

        /// <summary>
        /// Type of the tile (must be TYPE.Static or TYPE.Dynamic)
        /// </summary>
        public TYPE Type { get; private set; }
        /// <summary>
        /// Which sizing mode it supports
        /// </summary>
        public SIZEABLE Sizeable { get; private set; }
        /// <summary>
        /// Determines the layer the tile is drawn at
        /// </summary>
        public int DrawCategory { get; private set; }
        /// <summary>
        /// Determines the main layer (set = 0, decoration = 1) the tile is drawn at
        /// </summary>
        public int MainLayer { get; private set; }
        /// <summary>
        /// Texture in use by the tile
        /// </summary>
        public Texture2D Texture { get; private set; }
        /// <summary>
        /// The name of the texture used by the tile
        /// </summary>
        public string TextureName { get; private set; }
        /// <summary>
        /// Texture in use by the tile (in listings). If null, Texture will be used instead
        /// </summary>
        public Texture2D ListTexture { get; private set; }
        /// <summary>
        /// The name of the texture used by the tile (in listings). If empty, TextureName will be used instead
        /// </summary>
        public string ListTextureName { get; private set; }

        /// <summary>
        /// The force needed to break the tile
        /// </summary>
        public float GibPreassureTotal { get; private set; }
        /// <summary>
        /// The max force the single vertextes can take
        /// </summary>
        public float GibPreassureSpike { get; private set; }
        /// <summary>
        /// Linearly Combine Applied Force of all shapes that are not contacts. This is useful for one way collision, since they only count "full" intersections
        /// </summary>
        public bool GibPreassureEnableOneWay { get; private set; }

        /// <summary>
        /// True = this tile will normally take damage from bullets
        /// </summary>
        public bool DefaultDoTakeProjectileDamage { get; private set; }
        /// <summary>
        /// True = this tile will normally take damage from fire
        /// </summary>
        public bool DefaultDoTakeFireDamage { get; private set; }
        /// <summary>
        /// True = this tile will normally take damage from explosion
        /// </summary>
        public bool DefaultDoTakeExplosionDamage { get; private set; }
        /// <summary>
        /// True = this tile will normally take damage from impact
        /// </summary>
        public bool DefaultDoTakeImpactDamage { get; private set; }
        /// <summary>
        /// True = this tile will normally take damage from player impact
        /// </summary>
        public bool DefaultDoTakePlayerImpactDamage { get; private set; }

        /// <summary>
        /// Offset of the texture
        /// </summary>
        public Vector2 TextureOffset { get; private set; }

        /// <summary>
        /// Can recolor texture
        /// </summary>
        public ColorPalette ColorPalette { get { return m_colorPalette; } }
        /// <summary>
        /// Replaced in CalculateUsableColors by an adjusted Copy(). The instance held by
        /// ColorPaletteDatabase is therefore not modified through this tile.
        /// </summary>
        private ColorPalette m_colorPalette;
        /// <summary>
        /// Lookup table for the color fields
        /// </summary>
        private bool[,] m_usableColors;
        /// <summary>
        /// Available TileFixtures of this tile
        /// </summary>
        public List<TileFixture> TileFixtures { get; private set; }

        /// <summary>
        /// This tile can stop wind
        /// </summary>
        public bool WeatherGround { get; private set; }

        /// <summary>
        /// The entry in helptips content to be shown when selected in map editor
        /// </summary>
        public string HelpEntry { get; private set; }

        /// <summary>
        /// Impact sound
        /// </summary>
        public string ImpactSound { get; private set; }
        /// <summary>
        /// Impact effect
        /// </summary>
        public string ImpactEffect { get; private set; }

        /// <summary>
        /// Does the tile stop the weather
        /// </summary>
        public bool WeatherStop { get; private set; }
        /// <summary>
        /// Missile damage infos
        /// </summary>
        public MissileDamageInfo MissileInfo;
        /// <summary>
        /// Animations for this tile
        /// </summary>
        private TileAnimation[] m_tileAnimations;
        #endregion

        #region Functions
        /// <summary>
        /// Gets the colored list texture of this tile
        /// </summary>
        public Texture2D GetListTextureDefaultColored(out int tileTextureWidth, out int tileTextureHeight)
        {
            // The size outputs are always those of Texture, even when a ListTexture is shown.
            Texture2D output = (ListTexture != null ? ListTexture : Texture);
            tileTextureWidth = Texture.Width;
            tileTextureHeight = Texture.Height;

            if (ColorPalette != null)
            {
                // With a palette, this builds or reuses a colored texture from the palette's first
                // colors. ListTextureName is used when set, otherwise TextureName.
                return Textures.GetTexture((string.IsNullOrEmpty(ListTextureName) ? TextureName : ListTextureName), ColorPalette.GetFirstColorFromLevels());
            }
            else
            {
                return output;
            }
        }

        /// <summary>
        /// Gets the tile fixture by index
        /// </summary>
        public TileFixture GetTileFixture(int fixtureIndex)
        {
            // An out-of-range index returns null instead of throwing; the material lookups rely on
            // this to fall back.
            if (fixtureIndex >= 0 && fixtureIndex < TileFixtures.Count)
            {
                return TileFixtures[fixtureIndex];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the tile fixture by id
        /// </summary>
        public TileFixture GetTileFixture(string tileID)
        {
            // Returns the first fixture whose ID matches; the comparison is case-sensitive.
            foreach(TileFixture f in TileFixtures)
            {
                if (f.ID == tileID)
                {
                    return f;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the material of the tile fixture by index
        /// Returns the tile material if the fixture has none
        /// </summary>
        public SFD.Materials.Material GetTileFixtureMaterial(int fixtureIndex)
        {
            TileFixture fixture = GetTileFixture(fixtureIndex);
            if (fixture != null && fixture.Material != null)
            {
                return fixture.Material;
            }
            else
            {
                return Material;
            }
        }

        /// <summary>
        /// Gets the material of the tile fixture from a fixture
        /// Returns the tile material if the fixture has none
        /// </summary>
        public SFD.Materials.Material GetTileFixtureMaterial(Fixture fixture)
        {
            // An index outside TileFixtures yields the tile material.
            return GetTileFixtureMaterial((int)fixture.TileFixtureIndex);
        }


        /// <summary>
        /// Gets the material of the tile fixture by id
        /// Returns the tile material if the fixture has none
        /// </summary>
        public SFD.Materials.Material GetTileFixtureMaterial(string tileID)
        {
            TileFixture fixture = GetTileFixture(tileID);
            if (fixture != null && fixture.Material != null)
            {
                return fixture.Material;
            }
            else
            {
                return Material;
            }
        }

        /// <summary>
        /// Calculates the color lookup table
        /// </summary>
        private void CalculateUsableColors()
        {
            // Needs Texture and m_colorPalette assigned first; the constructor calls it after
            // both. Without a palette the table is all false.
            m_usableColors = Textures.GetTextureColorableFields(Texture, ColorPalette);
            if (m_colorPalette != null)
            {
                // Copied before AdjustColorFields, so palettes shared with other tiles keep their
                // fields.
                m_colorPalette = m_colorPalette.Copy();
                m_colorPalette.AdjustColorFields(m_usableColors);
            }
        }

        /// <summary>
        /// Gets the lookup table for the color fields
        /// </summary>
        public bool[,] UsableColorFields { get { return m_usableColors; } }

        /// <summary>
        /// Gets the desired animation
        /// Key = texturename
        /// </summary>
        public TileAnimation GetTileAnimation(string key)
        {
            // The lookup is upper-cased, so only animations whose Key is already upper case can
            // ever match.
            key = key.ToUpper();
            if (m_tileAnimations != null)
            {
                foreach (TileAnimation a in m_tileAnimations)
                {
                    if (a.Key == key)
                    {
                        return a;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new tile from structure
        /// </summary>
        public Tile(TileStructure newTile)
        {
            // Key is stored upper-cased below, so code comparing against Key must use upper case.
            if (newTile.key == "")
            {
                throw new System.Exception("Error: Tile Name musn't be empty string");
            }
            this.Name = newTile.name;
            this.Key = newTile.key.ToUpper();

            this.MissileInfo = new MissileDamageInfo();

            // Checked after upper-casing, so "player" in any case is rejected too.
            if (Key == "PLAYER")
            {
                throw new System.Exception("Error: Tile Name musn't be PLAYER");
            }

            this.TextureName = newTile.tileTexture;
            this.ListTextureName = newTile.listTexture;

            if (string.IsNullOrEmpty(TextureName))
            {
                throw new System.Exception("Error: tileTexture musn't be empty for tile '" + Key + "'");
            }

            // Textures must be loaded before any tile is built; a missing texture aborts
            // construction.
            this.Texture = Textures.GetTexture(TextureName);
            if (Texture == null)
            {
                throw new System.Exception("Error: Texture musn't be null for tile '" + Key + "'");
            }

            if (!string.IsNullOrEmpty(ListTextureName))
            {
                this.ListTexture = Textures.GetTexture(ListTextureName);
                if (ListTexture == null)
                {
                    throw new System.Exception("Error: Texture musn't be null for tile '" + Key + "'");
                }
            }

            // Each animation's texture is looked up by the animation's own Key. These must exist
            // before the fixture loop, which asks GetTileAnimation for frame sizes.
            if (newTile.animations.Count > 0)
            {
                m_tileAnimations = new TileAnimation[newTile.animations.Count];
                for (int a = 0; a < newTile.animations.Count; a++)
                {
                    m_tileAnimations[a] = new TileAnimation(newTile.animations[a]);
                    m_tileAnimations[a].CalculateTexture(Textures.GetTexture(m_tileAnimations[a].Key));
                }
            }

            this.TextureOffset = newTile.tileTextureOffset;
            // Each tile gets its own material through Copy().
            Material tileMaterial = newTile.tileMaterial.Copy();
            if (tileMaterial == null)
            {
                throw new System.Exception("Error: Material musn't be null for tile '" + Key + "'");
            }
            this.Material = tileMaterial;
            this.Type = newTile.type;
            this.Sizeable = newTile.sizeable;
            this.Life = newTile.life;
            this.GibPreassureTotal = newTile.gibpreassuretotal;
            this.GibPreassureSpike = newTile.gibpreassurespike;
            this.GibPreassureEnableOneWay = newTile.gibpreassureenableoneway;

            // Valid range is 0 to 29; 30 or a negative value throws.
            if (newTile.drawCategory < 0 || newTile.drawCategory >= 30)
            {
                throw new System.Exception("Error: DrawCategory with value '" + newTile.drawCategory.ToString() + "' outside of range [0 - " + (30 - 1).ToString() + "] for tile '" + Key + "'");
            }
            this.DrawCategory = newTile.drawCategory;
            // Building the tile with key S_PLR sets the global Category.PLAYERS as a side effect.
            if (Key == "S_PLR")
            {
                Category.PLAYERS = DrawCategory;
            }

            if (newTile.mainLayer < 0 || newTile.mainLayer > 1)
            {
                throw new System.Exception("Error: MainLayer with value '" + newTile.mainLayer.ToString() + "' outside of range [0 - 1] for tile '" + Key + "'");
            }
            this.MainLayer = newTile.mainLayer;
            this.EditorEnabled = newTile.editorEnabled;

            this.WeatherGround = newTile.weatherGround;
            this.WeatherStop = newTile.weatherStop;

            // Falls back to the tile name when no help entry is given.
            if (!string.IsNullOrEmpty(newTile.helpEntry))
            {
                this.HelpEntry = newTile.helpEntry;
            }
            else
            {
                this.HelpEntry = newTile.name;
            }

            this.ImpactSound = newTile.impactSound;
            this.ImpactEffect = newTile.impactEffect;

            this.DefaultDoTakeProjectileDamage = newTile.doTakeDamageProjectile;
            this.DefaultDoTakeFireDamage = newTile.doTakeDamageFire;
            this.DefaultDoTakeExplosionDamage = newTile.doTakeDamageExplosion;
            this.DefaultDoTakeImpactDamage = newTile.doTakeDamageImpact;
            this.DefaultDoTakePlayerImpactDamage = newTile.doTakeDamagePlayerImpact;

            this.IsLadder = newTile.isLadder;
            this.CanBeMissile = newTile.canBeMissile;
            this.MissileInfo.DamageFactorThrown = newTile.missileDamageFactorThrown;
            this.MissileInfo.DamageFactorDropped = newTile.missileDamageFactorDropped;
            this.MissileInfo.DamageFactorDebris = newTile.missileDamageFactorDebris;
            this.MissileInfo.DamageBaseThrown = newTile.missileDamageBaseThrown;
            this.MissileInfo.DamageBaseDropped = newTile.missileDamageBaseDropped;
            this.MissileInfo.DamageBaseDebris = newTile.missileDamageBaseDebris;
            this.MissileInfo.DamageMaxThrown = newTile.missileDamageMaxThrown;
            this.MissileInfo.DamageMaxDropped = newTile.missileDamageMaxDropped;
            this.MissileInfo.DamageMaxDebris = newTile.missileDamageMaxDebri;
            this.MissileInfo.NormalHitSoundID = newTile.missileNormalHitSoundID;
            this.MissileInfo.NormalHitEffectID = newTile.missileNormalHitEffectID;
            this.MissileInfo.ThrownHitSoundID = newTile.missileThrownHitSoundID;
            this.MissileInfo.ThrownHitEffectID = newTile.missileThrownHitEffectID;
            this.Kickable = newTile.kickable;
            this.KickableTop = newTile.kickableTop;
            this.Punchable = newTile.punchable;
            this.BreakOnDive = newTile.breakOnDive;
            this.BreakOnStagger = newTile.breakOnStagger;
            this.ClientSyncDisableAnglePositionClippingCheck = newTile.clientSyncDisableAnglePositionClippingCheck;
            this.ClientSyncEnableContactsOnDestroyedByPlayerImpact = newTile.clientSyncEnableContactsOnDestroyedByPlayerImpact;
            this.InstaGibPlayer = newTile.instaGibPlayer;
            this.FreeRotation = newTile.freeRotation;
            this.ActivateRange = newTile.activateRange;

            this.TileFixtures = new List<TileFixture>();
            for (int a = 0; a < newTile.fixtures.Count; a++)
            {
                // A new filter per fixture, so fixtures never share one.
                TileFixtureFilter filter = new TileFixtureFilter();

                filter.box2DFilter.categoryBits = newTile.fixtures[a].categoryBits;
                filter.box2DFilter.groupIndex = newTile.fixtures[a].groupIndex;
                // The cloud, kick and punch flags hold only when both the tile and the fixture set
                // them.
                filter.box2DFilter.isCloud = newTile.isCloud & newTile.fixtures[a].isCloud;
                filter.box2DFilter.cloudRotation = newTile.fixtures[a].cloudRotation;
                filter.box2DFilter.maskBits = newTile.fixtures[a].maskBits;
                filter.box2DFilter.aboveBits = newTile.fixtures[a].aboveBits;
                filter.box2DFilter.kickable = newTile.kickable & newTile.fixtures[a].kickable;
                filter.box2DFilter.kickableTop = newTile.kickableTop & newTile.fixtures[a].kickableTop;
                filter.box2DFilter.punchable = newTile.punchable & newTile.fixtures[a].punchable;
                filter.box2DFilter.blockMelee = newTile.punchable & newTile.fixtures[a].blockMelee;
                filter.box2DFilter.blockFire = newTile.fixtures[a].blockFire;
                filter.mass = newTile.fixtures[a].mass;

                filter.box2DFilter.disableCloudCollision = false;

                // Vertex rules: null throws, more than 8 throws, 0 builds a box from the image
                // size, 1 or 2 throws, and 3 to 8 are used as given.
                if (newTile.fixtures[a].collisionPoints == null)
                {
                    throw new System.Exception("Error: Vertices musn't be null for tile '" + Key + "'");
                }
                else if (newTile.fixtures[a].collisionPoints.Length > 8)
                {
                    throw new System.Exception("Error: Vertices count musn't be greater than 8 for tile '" + Key + "'");
                }
                else if (newTile.fixtures[a].collisionPoints.Length == 0)
                {
                    // Example: a 32x16 texture gives corners (-16,-8), (16,-8), (16,8), (-16,8)
                    // before Box2D conversion. An animation's frame size replaces the full texture
                    // size.
                    float width = Texture.Width;
                    float height = Texture.Height;

                    TileAnimation texture = GetTileAnimation(TextureName);
                    if (texture != null)
                    {
                        width = texture.FrameWidth;
                        height = texture.FrameHeight;
                    }

                    Vector2[] indices = new Vector2[4];
                    indices[0].X = -width / 2.0f;
                    indices[0].Y = -height / 2.0f;
                    indices[1].X = width / 2.0f;
                    indices[1].Y = -height / 2.0f;
                    indices[2].X = width / 2.0f;
                    indices[2].Y = height / 2.0f;
                    indices[3].X = -width / 2.0f;
                    indices[3].Y = height / 2.0f;

                    for (int b = 0; b < 4; b++)
                    {
                        indices[b] = Converter.WorldToBox2D(indices[b]);
                    }
                    TileFixtures.Add(new TileFixture(newTile.fixtures[a].id, indices, filter, newTile.fixtures[a], newTile.fixtures[a].circlePoint));
                }
                else if (newTile.fixtures[a].collisionPoints.Length <= 2)
                {
                    throw new System.Exception("Error: Vertices count musn't be equal or less than 2 for tile '" + Key + "'");
                }
                else
                {
                    Vector2[] indices = new Vector2[newTile.fixtures[a].collisionPoints.Length];

                    for (int b = 0; b < indices.Length; b++)
                    {
                        // Points are given in world units and converted in their listed order.
                        indices[b] = Converter.WorldToBox2D(new Vector2(newTile.fixtures[a].collisionPoints[b].x, newTile.fixtures[a].collisionPoints[b].y));
                    }
                    TileFixtures.Add(new TileFixture(newTile.fixtures[a].id, indices, filter, newTile.fixtures[a], newTile.fixtures[a].circlePoint));
                }
            }

            // The literal "none" means no palette; any other name must exist in
            // ColorPaletteDatabase or construction throws.
            if (newTile.colorPalette != "none")
            {
                this.m_colorPalette = ColorPaletteDatabase.GetColorPalette(newTile.colorPalette);
                if (ColorPalette == null)
                {
                    throw new System.Exception(string.Format("Error: Could not find color palette '{0}'", newTile.colorPalette));
                }

                // The default-colored texture is built and cached now, so it is ready when first
                // drawn.
                Textures.GetTexture(TextureName, ColorPalette.GetFirstColorFromLevels());
            }
            else
            {
                this.m_colorPalette = null;
            }
            // Runs whether or not a palette was set, so UsableColorFields is never null after
            // construction.
            CalculateUsableColors();

            // Auto mode: animated tiles, more than one fixture, or a fixture without exactly 4
            // vertices become N. A single 4-vertex fixture is tested for mirror symmetry, and no
            // fixtures at all also gives N.
            if (Sizeable == Tile.SIZEABLE.A)
            {
                TileAnimation texture = GetTileAnimation(TextureName);
                if (texture != null)
                {
                    Sizeable = Tile.SIZEABLE.N;
                    return;
                }

                if (TileFixtures.Count > 1 || (TileFixtures.Count > 0 && TileFixtures[0].Indices.Length != 4))
                {
                    Sizeable = Tile.SIZEABLE.N;
                    return;
                }

                if (TileFixtures.Count == 1)
                {
                    Microsoft.Xna.Framework.Vector2[] tileFixtureIndices = TileFixtures[0].Indices;
                    int[] indexH = TileFixtures[0].GetExtremeIndicesIndex(tileFixtureIndices, TileFixture.IndicesIndexMode.Horizontal);
                    int[] indexV = TileFixtures[0].GetExtremeIndicesIndex(tileFixtureIndices, TileFixture.IndicesIndexMode.Vertical);

                    // Compares absolute coordinates of extreme vertices pairwise. Example: the
                    // default 32x16 box has |x| = 16 and |y| = 8 at every corner, so both tests
                    // pass and the result is D.
                    bool isMirroredX = System.Math.Abs(TileFixtures[0].Indices[indexH[0]].X) == System.Math.Abs(TileFixtures[0].Indices[indexH[2]].X) && System.Math.Abs(TileFixtures[0].Indices[indexH[1]].X) == System.Math.Abs(TileFixtures[0].Indices[indexH[3]].X);
                    bool isMirroredY = System.Math.Abs(TileFixtures[0].Indices[indexH[0]].Y) == System.Math.Abs(TileFixtures[0].Indices[indexH[2]].Y) && System.Math.Abs(TileFixtures[0].Indices[indexH[1]].Y) == System.Math.Abs(TileFixtures[0].Indices[indexH[3]].Y);

                    // Both mirrored gives D, X only gives H, Y only gives V, and neither gives N.
                    if (isMirroredX)
                    {
                        if (isMirroredY)
                        {
                            Sizeable = Tile.SIZEABLE.D;
                            return;
                        }
                    }

                    if (isMirroredX)
                    {
                        Sizeable = Tile.SIZEABLE.H;
                        return;
                    }

                    if (isMirroredY)
                    {
                        Sizeable = Tile.SIZEABLE.V;
                        return;
                    }

                    Sizeable = Tile.SIZEABLE.N;
                    return;
                }
                else
                {
                    Sizeable = Tile.SIZEABLE.N;
                    return;
                }
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns a string representation of this tile.
        /// </summary>
        public override string ToString()
        {
            // The Name label shows Key, the upper-cased identifier, not Name.
            return string.Format("Name:{0} Type:{1} MainLayer:{2} DrawLayer:{3}", this.Key, this.Type.ToString(), this.MainLayer, this.DrawCategory);
        }
        #endregion
    }
}
