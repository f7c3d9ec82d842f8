/*
 * Holds every property that defines one tile type: identity, texture names, material, damage and
 * missile tuning, draw and weather settings, plus lists of fixture and animation definitions. The
 * constructor fills each field with a default. Copy builds a separate definition; its material,
 * fixtures and animations come from their own Copy methods, so adding or removing entries on the
 * copy leaves the source's lists unchanged. GetPlayerTileStructure builds one fixed definition in
 * code, keyed S_PLR, with a single small rectangular flesh fixture, and TileTextures later
 * resolves the texture names stored here.
 */
using Microsoft.Xna.Framework;
using SFD.Materials;
using System;
using System.Collections.Generic;
using SFD.Tiles;
namespace SFD
{
	/// <summary>
	/// All fields are public and unchecked, so an instance changed in place affects every holder of
	/// that reference; Copy gives a separate instance to change.
	/// </summary>
	public class TileStructure
	{
		public string key;
		/// <summary>
		/// Not set by the constructor, so it stays null until assigned, and Copy carries the null
		/// over.
		/// </summary>
		public string name;
		/// <summary>
		/// type and sizeable get their defaults here and not in the constructor, so a new instance
		/// starts as Static and N.
		/// </summary>
		public Tile.TYPE type = Tile.TYPE.Static;
		public Tile.SIZEABLE sizeable = Tile.SIZEABLE.N;
		/// <summary>
		/// Resolved by name through TileTextures, which upper-cases keys, so the default "none" and
		/// "NONE" are the same key there.
		/// </summary>
		public string tileTexture;
		public string listTexture;
		public Vector2 tileTextureOffset;
		/// <summary>
		/// Null by default; Copy duplicates it only when it is set.
		/// </summary>
		public Material tileMaterial;
		public bool absorbProjectile;
		public bool projectileHit;
		public float gibpreassurespike;
		public float gibpreassuretotal;
		public bool gibpreassureenableoneway;
		public float objectStrength;
		public float activateRange;
		public bool editorEnabled;
		public bool isCloud;
		public float cloudRotation;
		public float life;
		public bool kickable;
		public bool kickableTop;
		public bool punchable;
		public bool blockMelee;
		public bool isLadder;
		public bool canBeMissile;
		/// <summary>
		/// Constructor defaults are factors of 4, 2 and 1 for thrown, dropped and debris, bases of
		/// 0 and caps of 1; this class only stores them.
		/// </summary>
		public float missileDamageFactorThrown;
		public float missileDamageFactorDropped;
		public float missileDamageFactorDebris;
		public float missileDamageBaseThrown;
		public float missileDamageBaseDropped;
		public float missileDamageBaseDebris;
		public float missileDamageMaxThrown;
		public float missileDamageMaxDropped;
		public float missileDamageMaxDebri;
		public string missileNormalHitSoundID;
		public string missileNormalHitEffectID;
		public string missileThrownHitSoundID;
		public string missileThrownHitEffectID;
		public bool freeRotation;
		public bool breakOnDive;
		public bool breakOnStagger;
		public bool clientSyncDisableAnglePositionClippingCheck;
		public bool clientSyncEnableContactsOnDestroyedByPlayerImpact;
		public bool instaGibPlayer;
		public string colorPalette;
		public string helpEntry;
		public string impactSound;
		public string impactEffect;
		public int drawCategory;
		public int mainLayer;
		public bool weatherStop;
		public bool weatherGround;
		public bool doTakeDamageProjectile;
		public bool doTakeDamageFire;
		public bool doTakeDamageExplosion;
		public bool doTakeDamageImpact;
		public bool doTakeDamagePlayerImpact;
		/// <summary>
		/// Non-null after construction; GetFixtureById and Copy both iterate it directly, so
		/// assigning null makes them throw.
		/// </summary>
		public List<TileFixtureStructure> fixtures;
		public List<TileAnimationStructure> animations;
		/// <summary>
		/// Linear scan that returns the first fixture whose id is equal by ordinal string
		/// comparison, or null when none matches; with duplicate ids, later entries are never
		/// returned here.
		/// </summary>
		public TileFixtureStructure GetFixtureById(string id)
		{
			foreach (TileFixtureStructure current in this.fixtures)
			{
				if (current.id == id)
				{
					return current;
				}
			}
			return null;
		}
		/// <summary>
		/// Same first-match scan as GetFixtureById, run over the animations list.
		/// </summary>
		public TileAnimationStructure GetAnimationById(string id)
		{
			foreach (TileAnimationStructure current in this.animations)
			{
				if (current.id == id)
				{
					return current;
				}
			}
			return null;
		}
		/// <summary>
		/// Defaults make a tile damageable by all five damage sources, kickable, punchable,
		/// melee-blocking, projectile-absorbing and weather-stopping, with objectStrength 999 and
		/// life 0.
		/// </summary>
		public TileStructure()
		{
			this.key = "default_name";
			this.tileTexture = "none";
			this.tileTextureOffset = Vector2.Zero;
			this.listTexture = "";
			this.tileMaterial = null;
			this.colorPalette = "";
			this.gibpreassurespike = 0f;
			this.gibpreassuretotal = 0f;
			this.gibpreassureenableoneway = false;
			this.doTakeDamagePlayerImpact = true;
			this.doTakeDamageImpact = true;
			this.doTakeDamageExplosion = true;
			this.doTakeDamageFire = true;
			this.doTakeDamageProjectile = true;
			this.activateRange = 0f;
			this.isCloud = false;
			this.editorEnabled = false;
			this.cloudRotation = 0f;
			this.isLadder = false;
			this.canBeMissile = false;
			this.missileDamageFactorThrown = 4f;
			this.missileDamageFactorDropped = 2f;
			this.missileDamageFactorDebris = 1f;
			this.missileDamageBaseThrown = 0f;
			this.missileDamageBaseDropped = 0f;
			this.missileDamageBaseDebris = 0f;
			this.missileDamageMaxThrown = 1f;
			this.missileDamageMaxDropped = 1f;
			this.missileDamageMaxDebri = 1f;
			this.missileNormalHitSoundID = null;
			this.missileNormalHitEffectID = null;
			this.missileThrownHitSoundID = null;
			this.missileThrownHitEffectID = null;
			this.kickable = true;
			this.kickableTop = true;
			this.punchable = true;
			this.blockMelee = true;
			this.freeRotation = true;
			this.breakOnDive = false;
			this.breakOnStagger = false;
			this.clientSyncDisableAnglePositionClippingCheck = false;
			this.clientSyncEnableContactsOnDestroyedByPlayerImpact = false;
			this.instaGibPlayer = false;
			this.life = 0f;
			this.drawCategory = 0;
			// Layer 1 and draw category 0; GetPlayerTileStructure overrides the category to 11.
			this.mainLayer = 1;
			this.weatherStop = true;
			this.weatherGround = true;
			this.helpEntry = "";
			this.impactSound = "";
			this.impactEffect = "";
			this.absorbProjectile = true;
			this.projectileHit = true;
			this.objectStrength = 999f;
			this.fixtures = new List<TileFixtureStructure>();
			this.animations = new List<TileAnimationStructure>();
		}
		/// <summary>
		/// Starts from a default instance and then assigns every field from this one, so no
		/// constructor default survives; a field added to the class must be added here too, or the
		/// copy silently keeps the default.
		/// </summary>
		public TileStructure Copy()
		{
			TileStructure tileStructure = new TileStructure();
			tileStructure.projectileHit = this.projectileHit;
			tileStructure.absorbProjectile = this.absorbProjectile;
			tileStructure.objectStrength = this.objectStrength;
			tileStructure.cloudRotation = this.cloudRotation;
			tileStructure.isCloud = this.isCloud;
			tileStructure.drawCategory = this.drawCategory;
			tileStructure.mainLayer = this.mainLayer;
			tileStructure.life = this.life;
			// The null check avoids calling Copy on a missing material; otherwise the copy
			// receives what Material.Copy returns in place of this reference.
			if (this.tileMaterial != null)
			{
				tileStructure.tileMaterial = this.tileMaterial.Copy();
			}
			else
			{
				tileStructure.tileMaterial = null;
			}
			tileStructure.name = this.name;
			tileStructure.key = this.key;
			tileStructure.activateRange = this.activateRange;
			tileStructure.gibpreassurespike = this.gibpreassurespike;
			tileStructure.gibpreassuretotal = this.gibpreassuretotal;
			tileStructure.gibpreassureenableoneway = this.gibpreassureenableoneway;
			tileStructure.doTakeDamagePlayerImpact = this.doTakeDamagePlayerImpact;
			tileStructure.doTakeDamageImpact = this.doTakeDamageImpact;
			tileStructure.doTakeDamageExplosion = this.doTakeDamageExplosion;
			tileStructure.doTakeDamageFire = this.doTakeDamageFire;
			tileStructure.doTakeDamageProjectile = this.doTakeDamageProjectile;
			tileStructure.editorEnabled = this.editorEnabled;
			tileStructure.tileTexture = this.tileTexture;
			tileStructure.listTexture = this.listTexture;
			tileStructure.tileTextureOffset = this.tileTextureOffset;
			tileStructure.isLadder = this.isLadder;
			tileStructure.canBeMissile = this.canBeMissile;
			tileStructure.missileDamageFactorThrown = this.missileDamageFactorThrown;
			tileStructure.missileDamageFactorDropped = this.missileDamageFactorDropped;
			tileStructure.missileDamageFactorDebris = this.missileDamageFactorDebris;
			tileStructure.missileDamageBaseThrown = this.missileDamageBaseThrown;
			tileStructure.missileDamageBaseDropped = this.missileDamageBaseDropped;
			tileStructure.missileDamageBaseDebris = this.missileDamageBaseDebris;
			tileStructure.missileNormalHitSoundID = this.missileNormalHitSoundID;
			tileStructure.missileNormalHitEffectID = this.missileNormalHitEffectID;
			tileStructure.missileThrownHitSoundID = this.missileThrownHitSoundID;
			tileStructure.missileThrownHitEffectID = this.missileThrownHitEffectID;
			tileStructure.missileDamageMaxThrown = this.missileDamageMaxThrown;
			tileStructure.missileDamageMaxDropped = this.missileDamageMaxDropped;
			tileStructure.missileDamageMaxDebri = this.missileDamageMaxDebri;
			tileStructure.kickable = this.kickable;
			tileStructure.kickableTop = this.kickableTop;
			tileStructure.punchable = this.punchable;
			tileStructure.blockMelee = this.blockMelee;
			tileStructure.freeRotation = this.freeRotation;
			tileStructure.colorPalette = this.colorPalette;
			tileStructure.helpEntry = this.helpEntry;
			tileStructure.impactSound = this.impactSound;
			tileStructure.impactEffect = this.impactEffect;
			tileStructure.breakOnDive = this.breakOnDive;
			tileStructure.breakOnStagger = this.breakOnStagger;
			tileStructure.clientSyncDisableAnglePositionClippingCheck = this.clientSyncDisableAnglePositionClippingCheck;
			tileStructure.clientSyncEnableContactsOnDestroyedByPlayerImpact = this.clientSyncEnableContactsOnDestroyedByPlayerImpact;
			tileStructure.instaGibPlayer = this.instaGibPlayer;
			tileStructure.type = this.type;
			tileStructure.sizeable = this.sizeable;
			tileStructure.weatherGround = this.weatherGround;
			tileStructure.weatherStop = this.weatherStop;
			// New lists are sized to match and filled in order with each element's Copy result.
			tileStructure.fixtures = new List<TileFixtureStructure>(this.fixtures.Count);
			foreach (TileFixtureStructure current in this.fixtures)
			{
				tileStructure.fixtures.Add(current.Copy());
			}
			tileStructure.animations = new List<TileAnimationStructure>(this.animations.Count);
			foreach (TileAnimationStructure current2 in this.animations)
			{
				tileStructure.animations.Add(current2.Copy());
			}
			return tileStructure;
		}
		/// <summary>
		/// Builds a new definition on every call with nothing cached, so each caller gets its own
		/// instance and fixture; animations stay empty.
		/// </summary>
		public static TileStructure GetPlayerTileStructure()
		{
			TileStructure tileStructure = new TileStructure();
			// Edits below are made on the result of Copy, not on the entry MaterialDatabase.Get
			// returns.
			Material material = MaterialDatabase.Get("FLESH").Copy();
			material.BlockExplosions = false;
			material.Flammable = true;
			material.Resistance.Fire.Modifier = 1f;
			TileFixtureStructure tileFixtureStructure = new TileFixtureStructure();
			tileFixtureStructure.aboveBits = 0;
			tileFixtureStructure.absorbProjectile = true;
			tileFixtureStructure.blockFire = false;
			tileFixtureStructure.blockMelee = false;
			tileFixtureStructure.categoryBits = 4;
			tileFixtureStructure.circlePoint = null;
			tileFixtureStructure.cloudRotation = 0f;
			// Corners in order (-4,-1), (4,-1), (4,1), (-4,1), a rectangle 8 wide and 2 tall
			// centred on the origin.
			tileFixtureStructure.collisionPoints = new CollisionPoint[4];
			tileFixtureStructure.collisionPoints[0].Set(-4f, -1f);
			tileFixtureStructure.collisionPoints[1].Set(4f, -1f);
			tileFixtureStructure.collisionPoints[2].Set(4f, 1f);
			tileFixtureStructure.collisionPoints[3].Set(-4f, 1f);
			tileFixtureStructure.groupIndex = 0;
			tileFixtureStructure.id = "";
			tileFixtureStructure.isCloud = false;
			tileFixtureStructure.kickable = true;
			tileFixtureStructure.kickableTop = true;
			tileFixtureStructure.maskBits = 11;
			tileFixtureStructure.mass = 0f;
			// The same material object also becomes tileStructure.tileMaterial below, so a change
			// through one reference is seen through the other.
			tileFixtureStructure.material = material;
			tileFixtureStructure.objectStrength = 0f;
			tileFixtureStructure.projectileHit = true;
			tileFixtureStructure.punchable = true;
			tileStructure.fixtures.Add(tileFixtureStructure);
			tileStructure.absorbProjectile = true;
			tileStructure.activateRange = 0f;
			tileStructure.blockMelee = true;
			tileStructure.breakOnDive = false;
			tileStructure.breakOnStagger = false;
			tileStructure.clientSyncDisableAnglePositionClippingCheck = false;
			tileStructure.clientSyncEnableContactsOnDestroyedByPlayerImpact = false;
			tileStructure.cloudRotation = 0f;
			tileStructure.colorPalette = "PALNONE";
			tileStructure.doTakeDamageExplosion = true;
			tileStructure.doTakeDamageFire = true;
			tileStructure.doTakeDamageImpact = true;
			tileStructure.doTakeDamagePlayerImpact = true;
			tileStructure.doTakeDamageProjectile = true;
			tileStructure.drawCategory = 11;
			tileStructure.editorEnabled = false;
			tileStructure.freeRotation = true;
			tileStructure.gibpreassureenableoneway = false;
			// Replaces the constructor's zero gib thresholds with 0.98 spike and 0.084 total.
			tileStructure.gibpreassurespike = 0.98f;
			tileStructure.gibpreassuretotal = 0.084f;
			tileStructure.helpEntry = "";
			tileStructure.impactEffect = "";
			tileStructure.impactSound = "";
			tileStructure.instaGibPlayer = false;
			tileStructure.isCloud = false;
			tileStructure.isLadder = false;
			tileStructure.canBeMissile = false;
			// All missile factors, bases and caps are zeroed, overriding the constructor's factors
			// of 4, 2, 1 and caps of 1.
			tileStructure.missileDamageFactorThrown = 0f;
			tileStructure.missileDamageFactorDropped = 0f;
			tileStructure.missileDamageFactorDebris = 0f;
			tileStructure.missileDamageBaseThrown = 0f;
			tileStructure.missileDamageBaseDropped = 0f;
			tileStructure.missileDamageBaseDebris = 0f;
			tileStructure.missileDamageMaxThrown = 0f;
			tileStructure.missileDamageMaxDropped = 0f;
			tileStructure.missileDamageMaxDebri = 0f;
			tileStructure.missileNormalHitSoundID = null;
			tileStructure.missileNormalHitEffectID = null;
			tileStructure.missileThrownHitSoundID = null;
			tileStructure.missileThrownHitEffectID = null;
			tileStructure.key = "S_PLR";
			tileStructure.kickable = true;
			tileStructure.kickableTop = true;
			tileStructure.life = 0f;
			tileStructure.listTexture = "";
			tileStructure.mainLayer = 1;
			tileStructure.name = "s_plr";
			tileStructure.objectStrength = 0f;
			tileStructure.projectileHit = true;
			tileStructure.punchable = true;
			tileStructure.sizeable = Tile.SIZEABLE.N;
			tileStructure.tileMaterial = material;
			// TileTextures.GetTexture returns its error texture for "NONE" without logging a
			// warning, unless a texture is registered under that name.
			tileStructure.tileTexture = "NONE";
			tileStructure.tileTextureOffset = Vector2.Zero;
			tileStructure.type = Tile.TYPE.Player;
			// Both weather flags are false here, unlike the constructor's true defaults.
			tileStructure.weatherGround = false;
			tileStructure.weatherStop = false;
			return tileStructure;
		}
	}
}
