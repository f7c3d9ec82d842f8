/*
 * Builds and holds the registry of tile definitions. Load scans the Tiles and then the Weapons
 * content folders for .sfdx files and hands each file to SFDXReader, then registers the player
 * tile with replacement. ConstructTile and ConstructDefaultTile turn a list of parsed property
 * nodes into a TileStructure. The default variant edits a shared template in place, while
 * ConstructTile starts from a copy of that template, so template properties reach only tiles
 * constructed after them. Registered tiles live in a key dictionary and a draw-category layer set
 * that Add and Remove keep in step, and lookups upper-case keys and can resolve aliases declared
 * in 'alias:name' headers.
 */
using System;
using System.Collections.Generic;

using System.IO;

using SFD;
using SFD.Parser;
using SFD.Materials;
using SFD.CollisionGroups;

namespace SFD.Tiles
{
    public static class TileDatabase
    {
        /// <summary>
        /// Tiles grouped by draw category; Add and Remove update it together with m_tiles so both
        /// collections hold the same tiles.
        /// </summary>
        static Layers<Tile> m_categorizedTiles = new Layers<Tile>(30);
        /// <summary>
        /// Registered tiles keyed by their upper-case key; Add rejects a key already present unless
        /// it is called with replace set.
        /// </summary>
        static Dictionary<string, Tile> m_tiles = new Dictionary<string, Tile>(250);
        /// <summary>
        /// Maps an upper-case alias to the upper-case tile name it was declared for.
        /// ConstructTileFrom fills it from 'alias:name' headers, and the first declaration of an
        /// alias wins.
        /// </summary>
        static Dictionary<string, string> m_tileKeyTranslations = new Dictionary<string, string>();

        /// <summary>
        /// Template structure: ConstructDefaultTile edits it in place, and ConstructTile copies it
        /// as the starting point for each new tile.
        /// </summary>
        static TileStructure m_defaultTileStructure = new TileStructure();
        /// <summary>
        /// Fallback that Get returns for unknown keys. It is looked up from the 'ERROR' tile on the
        /// first miss and cached after that.
        /// </summary>
        static Tile m_emptyTile = null;

        /// <summary>
        /// Gets all the tiles grouped by layers
        /// </summary>
        public static Layers<Tile> TilesCategorized
        {
            get { return m_categorizedTiles; }
        }
        /// <summary>
        /// Gets all the tiles
        /// </summary>
        public static Dictionary<string, Tile> Tiles
        {
            // Returns the live dictionary itself, so entries added or removed through it bypass
            // Add and Remove and leave TilesCategorized out of step.
            get { return m_tiles; }
        }

        /// <summary>
        /// Tile files are read before weapon files. The player tile is registered last with replace
        /// set, so a file definition that uses the same key is removed in its favor.
        /// </summary>
        public static void Load(GameSFD game)
        {
            LoadTiles(game, "Data\\Tiles\\");
			LoadTiles(game, "Data\\Weapons\\");

            TileStructure playerTileStructure = TileStructure.GetPlayerTileStructure();
            Tile playerTile = new Tile(playerTileStructure);
            Add(playerTile, true);
        }

        private static void LoadTiles(GameSFD game, string subMap)
        {
            // Directory.GetFiles with a pattern and no search option reads only .sfdx files
            // directly inside the folder, not files in its subfolders.
            string[] files = Directory.GetFiles(Constants.Paths.GetContentFullPath(subMap), "*.sfdx");
            foreach (string file in files)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading tiles from file '" + file + "'");
                SFDXReader.ReadDataFromSFDXFile(file);
            }
        }
        /// <summary>
        /// Builds a tile from a copy of the template, so the template itself is left unchanged. Add
        /// is called without replace, so a key that is already registered throws after the "Tile
        /// added" message has been logged.
        /// </summary>
        public static void ConstructTile(List<DataNode> tileNodeProperties, string tileName)
        {
            // Starting from the template makes properties set by earlier ConstructDefaultTile
            // calls act as defaults that this node list can override.
            TileStructure ts = m_defaultTileStructure.Copy();
            ConstructTileFrom(tileNodeProperties, tileName, ts);
            Tile tile = new Tile(ts);
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Tile added: " + tile.Key);
            Add(tile, false);
        }
        /// <summary>
        /// Applies the nodes straight to the shared template and registers no tile. Every later
        /// ConstructTile inherits the result, and the template's name and key are overwritten from
        /// tileName as well.
        /// </summary>
        public static void ConstructDefaultTile(List<DataNode> tileNodeProperties, string tileName)
        {
            TileStructure ts = m_defaultTileStructure;
            ConstructTileFrom(tileNodeProperties, tileName, ts);
        }
        /// <summary>
        /// Fills ts from the header name and then from the property nodes in list order. Later
        /// nodes override earlier ones, and several properties depend on what came before: MATERIAL
        /// must precede MATERIAL.*, and tile-level flags interact with the fixtures defined so far.
        /// The first failing node throws, so nothing after it is applied.
        /// </summary>
        private static void ConstructTileFrom(List<DataNode> tileNodeProperties, string tileName, TileStructure ts)
        {
            // The header may list aliases before the real name, separated by colons. For example,
            // "OldCrate:Crate" gives the name "Crate" and maps the alias OLDCRATE to CRATE.
            string[] tileNames = tileName.Split(new char[] { ':' });
            if (tileNames.Length > 0)
            {
                tileName = tileNames[tileNames.Length - 1];
                for (int i = 0; i < tileNames.Length - 1; i++)
                {
                    string alias = tileNames[i].ToUpper();
                    // An alias that is already mapped keeps its first target, and later headers
                    // that reuse it are ignored without a warning.
                    if (!m_tileKeyTranslations.ContainsKey(alias))
                    {
                        m_tileKeyTranslations.Add(alias, tileName.ToUpper());
                    }
                }
            }

            // Defaults are set before the node loop: the key is the upper-case name and the
            // texture is the key. KEY and TILETEXTURE nodes can override them, but a KEY node does
            // not update tileTexture, which keeps the name-derived value.
            ts.name = tileName;
            ts.key = tileName.ToUpper();
            ts.tileTexture = ts.key;

            foreach (DataNode node in tileNodeProperties)
            {
                try
                {
                    // Material sub-properties change the tile's material and the material of each
                    // fixture defined so far. Fixtures defined later copy the already-modified
                    // tile material.
                    string property = node.Property.ToUpperInvariant();
                    if (property.StartsWith("MATERIAL."))
                    {
                        // Requires a material from an earlier MATERIAL node in this list, or one
                        // already present in the template.
                        if (ts.tileMaterial == null)
                        {
                            throw new Exception("Error: Tiles.ConstructTile failed for property '" + node.Property + "' with value '" + node.Value + "' because the material is not set and can not be changed.");
                        }
                        MaterialDatabase.ModifyMaterial(ts.tileMaterial, node);
                        foreach (TileFixtureStructure fs in ts.fixtures)
                        {
                            MaterialDatabase.ModifyMaterial(fs.material, node);
                        }
                        continue;
                    }

                    // Property names match without regard to case. Values are parsed with
                    // bool.Parse, int.Parse, Enum.Parse or SFDXParser, and any parse exception is
                    // wrapped by the catch below.
                    switch (node.Property.ToUpperInvariant())
                    {
                        case "KEY":
                            ts.key = node.Value.ToUpper();
                            break;
                        case "NAME":
                            ts.name = node.Value;
                            break;
                        case "ISCLOUD":
                            // Tile-level flags like this one are pushed into every fixture defined
                            // so far, overwriting per-fixture values set earlier. Fixtures created
                            // afterward copy the current value when they are created.
                            ts.isCloud = bool.Parse(node.Value);
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.isCloud = ts.isCloud; 
                            }
                            break;
                        case "KICKABLE":
                            ts.kickable = bool.Parse(node.Value);
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.kickable = ts.kickable;
                            }
                            break;
                        case "KICKABLETOP":
                            ts.kickableTop = bool.Parse(node.Value);
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.kickableTop = ts.kickableTop;
                            }
                            break;
                        case "PUNCHABLE":
                            ts.punchable = bool.Parse(node.Value);
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.punchable = ts.punchable;
                            }
                            break;
                        case "BLOCKMELEE":
                            ts.blockMelee = bool.Parse(node.Value);
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.blockMelee = ts.blockMelee;
                            }
                            break;
                        case "CLOUDROTATION":
                            ts.cloudRotation = SFDXParser.ParseFloat(node.Value);
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.cloudRotation = ts.cloudRotation;
                            }
                            break;
                        // The damage flags below set only the tile structure and are not copied
                        // into fixtures.
                        case "DOTAKEDAMAGE.FIRE":
                            ts.doTakeDamageFire = bool.Parse(node.Value);
                            break;
                        case "DOTAKEDAMAGE.PROJECTILE":
                            ts.doTakeDamageProjectile = bool.Parse(node.Value);
                            break;
                        case "DOTAKEDAMAGE.IMPACT":
                            ts.doTakeDamageImpact = bool.Parse(node.Value);
                            break;
                        case "DOTAKEDAMAGE.EXPLOSION":
                            ts.doTakeDamageExplosion = bool.Parse(node.Value);
                            break;
                        case "DOTAKEDAMAGE.PLAYERIMPACT":
                            ts.doTakeDamagePlayerImpact = bool.Parse(node.Value);
                            break;
                        case "TYPE":
                            // Enum names match without regard to case. An unknown name makes
                            // Enum.Parse throw, and the catch wraps that exception.
                            ts.type = (Tile.TYPE)Enum.Parse(typeof(Tile.TYPE), node.Value, true);
                            break;
                        case "LIFE":
                            ts.life = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "MAINLAYER":
                            ts.mainLayer = int.Parse(node.Value);
                            break;
                        case "DRAWCATEGORY":
                            // Parsed as a Category.TYPE name and stored as its integer value.
                            ts.drawCategory = (int)(Category.TYPE)Enum.Parse(typeof(Category.TYPE), node.Value, true);
                            break;
                        case "MATERIAL":
                            // Gives the tile and every fixture defined so far separate fresh
                            // copies of the named material. This discards earlier per-fixture
                            // materials and any earlier MATERIAL.* edits.
                            ts.tileMaterial = MaterialDatabase.Get(node.Value).Copy();
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.material = ts.tileMaterial.Copy();
                            }
                            break;
                        case "LISTTEXTURE":
                            ts.listTexture = node.Value.ToUpper();
                            break;
                        case "TILETEXTURE":
                            ts.tileTexture = node.Value.ToUpper();
                            break;
                        case "TILETEXTUREOFFSET":
                            ts.tileTextureOffset = SFDXParser.ParseVector2(node.Value);
                            break;
                        // Both property names set the same field.
                        case "PICKUPRANGE":
                        case "ACTIVATERANGE":
                            ts.activateRange = SFDXParser.ParseFloat(node.Value);
                            break;
                        // Obsolete properties are accepted with only a warning, so files that
                        // still contain them keep loading.
                        case "PICKUPTYPE":
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Tile.PickupType is obsolete and can be removed");
                            break;
                        case "UNIQUEID":
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Tile.UniqueID is obsolete and can be removed");
                            break;
                        case "ABSORBPROJECTILE":
                            ts.absorbProjectile = bool.Parse(node.Value);
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.absorbProjectile = ts.absorbProjectile;
                            }
                            break;
                        case "PROJECTILEHIT":
                            ts.projectileHit = bool.Parse(node.Value);
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.projectileHit = ts.projectileHit;
                            }
                            break;
                        case "OBJECTSTRENGTH":
                            ts.objectStrength = SFDXParser.ParseFloat(node.Value);
                            foreach (TileFixtureStructure fs in ts.fixtures)
                            {
                                fs.objectStrength = ts.objectStrength;
                            }
                            break;
                        // Both spellings are accepted.
                        case "GIBPRESSURE.SPIKE":
                        case "GIBPREASSURE.SPIKE":
                            // A unit suffix is required. " 2.5 kg" becomes "2.5KG", the suffix is
                            // cut off and 2.5 is converted with Converter.ConvertMassKGToBox2D.
                            // "2.5b2" stores 2.5 unchanged.
                            string spikeValue = node.Value.ToUpperInvariant().Trim().Replace(" ", "");

                            // A value with neither suffix only logs an error; the field keeps its
                            // previous value and loading continues.
                            if ( spikeValue.EndsWith("KG") )
                            {
                                spikeValue = spikeValue.Substring(0, spikeValue.Length - 2);
                                ts.gibpreassurespike = Converter.ConvertMassKGToBox2D(SFDXParser.ParseFloat(spikeValue));
                            }
                            else if ( spikeValue.EndsWith("B2") )
                            {
                                spikeValue = spikeValue.Substring(0, spikeValue.Length - 2);
                                ts.gibpreassurespike = SFDXParser.ParseFloat(spikeValue);
                            }
                            else
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Error: Tile {0} has unitless GIBPREASSURE.SPIKE. Mass must end with b2 or kg.", tileName));
                            break;
                        // Same unit rules as the spike value: a KG suffix is converted, a B2
                        // suffix is stored as-is, and a missing suffix only logs an error.
                        case "GIBPRESSURE.TOTAL":
                        case "GIBPREASSURE.TOTAL":
                            string totalValue = node.Value.ToUpperInvariant().Trim().Replace(" ", "");

                            if ( totalValue.EndsWith("KG") )
                            {
                                totalValue = totalValue.Substring(0, totalValue.Length - 2);
                                ts.gibpreassuretotal = Converter.ConvertMassKGToBox2D(SFDXParser.ParseFloat(totalValue));
                            }
                            else if ( totalValue.EndsWith("B2") )
                            {
                                totalValue = totalValue.Substring(0, totalValue.Length - 2);
                                ts.gibpreassuretotal = SFDXParser.ParseFloat(totalValue);
                            }
                            else
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Error: Tile {0} has unitless GIBPREASSURE.TOTAL. Mass must end with b2 or kg.", tileName));
                            break;
                        case "GIBPRESSURE.ENABLEONEWAY":
                        case "GIBPREASSURE.ENABLEONEWAY":
                            ts.gibpreassureenableoneway = bool.Parse(node.Value);
                            break;
                        case "EDITORENABLED":
                            ts.editorEnabled = bool.Parse(node.Value);
                            break;
                        case "ISLADDER":
                            ts.isLadder = bool.Parse(node.Value);
                            break;
                        case "CANBEMISSILE":
                            ts.canBeMissile = bool.Parse(node.Value);
                            break;
                        case "MISSILEMARKASHEAVYDEBRIS":
                            // A true value sets the dropped base to -5 and the dropped max to 10.
                            // A false value changes nothing, so it does not undo an earlier true.
                            if (bool.Parse(node.Value))
                            {
                                ts.missileDamageBaseDropped = -5;
                                ts.missileDamageMaxDropped = 10;
                            }
                            break;
                        case "MISSILEDAMAGEFACTOR":
                            // Sets all three factors at once. A later THROWN, DROPPED or DEBRIS
                            // node overrides just one of them, while a later MISSILEDAMAGEFACTOR
                            // overwrites all three again.
                            ts.missileDamageFactorThrown = SFDXParser.ParseFloat(node.Value);
                            ts.missileDamageFactorDropped = ts.missileDamageFactorThrown;
                            ts.missileDamageFactorDebris = ts.missileDamageFactorThrown;
                            break;
                        case "MISSILEDAMAGEFACTORTHROWN":
                            ts.missileDamageFactorThrown = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "MISSILEDAMAGEFACTORDROPPED":
                            ts.missileDamageFactorDropped = SFDXParser.ParseFloat(node.Value); 
                            break;
                        case "MISSILEDAMAGEFACTORDEBRIS":
                            ts.missileDamageFactorDebris = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "MISSILEDAMAGEBASE":
                            // Same pattern as the factor: this sets all three base values, and the
                            // specific nodes after it override them one at a time.
                            ts.missileDamageBaseThrown = SFDXParser.ParseFloat(node.Value);
                            ts.missileDamageBaseDropped = ts.missileDamageBaseThrown;
                            ts.missileDamageBaseDebris = ts.missileDamageBaseThrown;
                            break;
                        case "MISSILEDAMAGEBASETHROWN":
                            ts.missileDamageBaseThrown = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "MISSILEDAMAGEBASEDROPPED":
                            ts.missileDamageBaseDropped = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "MISSILEDAMAGEBASEDEBRIS":
                            ts.missileDamageBaseDebris = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "MISSILEDAMAGEMAX":
                            // The value has one to three '|'-separated parts: thrown, then
                            // dropped, then debris. Debris is left unchanged when fewer than three
                            // parts are given.
                            string[] maxDamageValues = node.Value.Split(new char[] { '|' });
                            if (maxDamageValues.Length == 1)
                            {
                                ts.missileDamageMaxThrown = SFDXParser.ParseFloat(maxDamageValues[0]);
                                // With a single value, dropped is derived as half of thrown: "40"
                                // gives thrown 40 and dropped 20.
                                ts.missileDamageMaxDropped = ts.missileDamageMaxThrown * 0.5f;
                            }
                            else if (maxDamageValues.Length == 2)
                            {
                                ts.missileDamageMaxThrown = SFDXParser.ParseFloat(maxDamageValues[0]);
                                // "40|30" gives thrown 40 and dropped 30.
                                ts.missileDamageMaxDropped = SFDXParser.ParseFloat(maxDamageValues[1]);
                            }
                            else if (maxDamageValues.Length == 3)
                            {
                                ts.missileDamageMaxThrown = SFDXParser.ParseFloat(maxDamageValues[0]);
                                ts.missileDamageMaxDropped = SFDXParser.ParseFloat(maxDamageValues[1]);
                                ts.missileDamageMaxDebri = SFDXParser.ParseFloat(maxDamageValues[2]);
                            }
                            else
                            {
                                // Any other number of parts only logs an error and changes no
                                // field.
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Error: Tile {0} has unknown MISSILEDAMAGEMAX format. Can't read '{1}'", tileName, node.Value));
                            }
                            break;
                        case "MISSILEDAMAGEMAXTHROWN":
                            ts.missileDamageMaxThrown = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "MISSILEDAMAGEMAXDROPPED":
                            ts.missileDamageMaxDropped = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "MISSILEDAMAGEMAXDEBRI":
                            ts.missileDamageMaxDebri = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "MISSILENORMALHITSOUNDID":
                            ts.missileNormalHitSoundID = node.Value;
                            break;
                        case "MISSILENORMALHITEFFECTID":
                            ts.missileNormalHitEffectID = node.Value;
                            break;
                        case "MISSILETHROWNHITSOUNDID":
                            ts.missileThrownHitSoundID = node.Value;
                            break;
                        case "MISSILETHROWNHITEFFECTID":
                            ts.missileThrownHitEffectID = node.Value;
                            break;
                        case  "FREEROTATION":
                            ts.freeRotation = bool.Parse(node.Value);
                            break;
                        case "BREAKONDIVE":
                            ts.breakOnDive = bool.Parse(node.Value);
                            break;
                        case "BREAKONSTAGGER":
                            ts.breakOnStagger = bool.Parse(node.Value);
                            break;
                        case "CLIENTSYNC.DAPCC":
                        case "CLIENTSYNC.DISABLEANGLEPOSITIONCLIPPINGCHECK":
                            ts.clientSyncDisableAnglePositionClippingCheck = bool.Parse(node.Value);
                            break;
                        case "CLIENTSYNC.ECDPI":
                        case "CLIENTSYNC.ECODBPI":
                        case "CLIENTSYNC.ENABLECONTACTSONDESTROYEDBYPLAYERIMPACT":
                            ts.clientSyncEnableContactsOnDestroyedByPlayerImpact = bool.Parse(node.Value);
                            break;
                        case "INSTAGIBPLAYER":
                            ts.instaGibPlayer = bool.Parse(node.Value);
                            break;
						case "COLORPALETTE":
							ts.colorPalette = node.Value.ToUpper();
                            break;
                        case "WEATHERSTOP":
                            ts.weatherStop = bool.Parse(node.Value);
                            break;
                        case "WEATHERGROUND":
                            ts.weatherGround = bool.Parse(node.Value);
                            break;
                        case "SIZEABLE":
                            ts.sizeable = (Tile.SIZEABLE)Enum.Parse(typeof(Tile.SIZEABLE), node.Value, true);
                            break;
                        case "HELPENTRY":
                            ts.helpEntry = node.Value;
                            break;
						case "IMPACTEFFECT":
							ts.impactEffect = node.Value;
                            break;
						case "IMPACTSOUND":
							ts.impactSound = node.Value;
                            break;
                        case "ANIMATION":
                            // Looks up an animation by id so that repeated ANIMATION nodes with
                            // the same id merge into one entry instead of adding a second.
                            TileAnimationStructure a = ts.GetAnimationById(node.Value);
                            if (a == null)
                            { 
                                a = new TileAnimationStructure();
                                a.id = node.Value;
                                ts.animations.Add(a);
                            }

                            //Now parse the rest of the animation data
                            foreach (DataNode animNode in node.ChildNodes)
                            {
                                string animProp = animNode.Property.ToUpperInvariant();
                                switch (animProp)
                                {
                                    case "FRAMETIME":
                                    case "FRAMETIMES":
                                        // "100,100,200" becomes [100, 100, 200]. An entry that is
                                        // not an integer throws, and so does an empty value,
                                        // because it splits into one empty entry.
                                        string[] frames = animNode.Value.Split(new char[] { ',' });
                                        int[] ft = new int[frames.Length];
                                        for (int i = 0; i < frames.Length; i++)
                                        {
                                            if (!int.TryParse(frames[i], out ft[i]))
                                            {
                                                throw new Exception("Error: Property '" + animNode.Property + "' can't parse frametime values " + node.Value);
                                            }
                                        }
                                        // Replaces the whole frame-time array rather than
                                        // appending to it.
                                        a.frameTimes = ft;
                                        break;
                                    case "WIDTH":
                                        a.width = int.Parse(animNode.Value);
                                        break;
                                    case "SYNCED":
                                    case "ISSYNCED":
                                        a.isSynced = bool.Parse(animNode.Value);
                                        break;
                                    default:
                                        // Any unknown animation child property aborts the tile.
                                        throw new Exception("Error: Property '" + animNode.Property + "' for tile.animation '" + tileName + "' is not supported");
                                }
                            }
                            break;
                        case "FIXTURE":

                            //Check for existing by id, if not we are defining multiple fixtures
                            TileFixtureStructure f = ts.GetFixtureById(node.Value);
                            if (f == null)
                            {
                                // A new fixture takes a snapshot of the tile-level material and
                                // flags as they are now. Tile-level nodes that come later still
                                // reach it through the propagation loops above.
                                f = new TileFixtureStructure();
                                f.id = node.Value;
                                if (ts.tileMaterial != null)
                                {
                                    f.material = ts.tileMaterial.Copy();
                                }
                                f.objectStrength = ts.objectStrength;
                                f.projectileHit = ts.projectileHit;
                                f.absorbProjectile = ts.absorbProjectile;
                                f.isCloud = ts.isCloud;
                                f.cloudRotation = ts.cloudRotation;
                                f.punchable = ts.punchable;
                                f.kickable = ts.kickable;
                                f.kickableTop = ts.kickableTop;
                                f.blockMelee = ts.blockMelee;
                                ts.fixtures.Add(f);
                            }
                            // An existing fixture that still has no material takes a copy of the
                            // tile material before its child nodes are applied.
                            if (ts.tileMaterial != null && f.material == null)
                            {
                                f.material = ts.tileMaterial.Copy();
                            }

                            //Now parse the rest of the fixture data
                            foreach (DataNode fixNode in node.ChildNodes)
                            {
                                string fixProp = fixNode.Property.ToUpperInvariant();
                                // Fixture-level material edits change only this fixture's copy of
                                // the material.
                                if (fixProp.StartsWith("MATERIAL."))
                                {
                                    if (f.material == null)
                                    {
                                        throw new Exception("Error: Tiles.ConstructTile failed for property '" + node.Property + "' with value '" + node.Value + "' because the material is not set and can not be changed.");
                                    }
                                    MaterialDatabase.ModifyMaterial(f.material, fixNode);
                                    continue;
                                }
                                switch (fixProp)
                                {
                                    case "COLLISIONGROUP.CATEGORYBITS":
                                    case "CATEGORYBITS":
                                        // The value is read as binary, so "0000000000000101" gives
                                        // 5. Non-binary characters, or a value above 16 bits,
                                        // throw.
                                        f.categoryBits = Convert.ToUInt16(fixNode.Value, 2);
                                        break;
                                    case "COLLISIONGROUP.ABOVEBITS":
                                    case "ABOVEBITS":
                                        f.aboveBits = Convert.ToUInt16(fixNode.Value, 2);
                                        break;
                                    case "COLLISIONGROUP.MASKBITS":
                                    case "MASKBITS":
                                        f.maskBits = Convert.ToUInt16(fixNode.Value, 2);
                                        break;
                                    case "MATERIAL":
                                        // Replaces only this fixture's material with a fresh copy,
                                        // dropping any earlier MATERIAL.* edits made to it.
                                        f.material = MaterialDatabase.Get(fixNode.Value).Copy();
                                        break;
                                    case "COLLISIONGROUP.GROUPINDEX":
                                    case "GROUPINDEX":
                                        f.groupIndex = short.Parse(fixNode.Value);
                                        break;
                                    case "COLLISIONGROUP":
                                        // Sets all four collision filter fields from the named
                                        // group. Explicit bit or group-index nodes must come after
                                        // it to override those values.
                                        CollisionGroup cg = CollisionGroupDatabase.Get(fixNode.Value);
                                        f.categoryBits = cg.CategoryBits;
                                        f.aboveBits = cg.AboveBits;
                                        f.maskBits = cg.MaskBits;
                                        f.groupIndex = cg.GroupIndex;
                                        break;
                                    case "CIRCLE":
                                        f.circlePoint = SFDXParser.ParseCirclePoint(fixNode.Value);
                                        break;
                                    case "COLLISIONPOINTS":
                                        f.collisionPoints = SFDXParser.ParseCollisionPoints(fixNode.Value);
                                        break;
                                    case "MASS":
                                        // Same unit rules as the gib values: KG is converted, B2
                                        // is stored as-is, and a missing suffix only logs an
                                        // error.
                                        string massValue = fixNode.Value.ToUpperInvariant().Trim().Replace(" ", "");

                                        if ( massValue.EndsWith("KG") )
                                        {
                                            massValue = massValue.Substring(0, massValue.Length - 2);
                                            f.mass = Converter.ConvertMassKGToBox2D(SFDXParser.ParseFloat(massValue));
                                        }
                                        else if ( massValue.EndsWith("B2") )
                                        {
                                            massValue = massValue.Substring(0, massValue.Length - 2);
                                            f.mass = SFDXParser.ParseFloat(massValue);
                                        }
                                        else
                                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Error: Tile {0} has unitless mass. Mass must end with b2 or kg.", tileName));
                                        break;
                                    case "ISCLOUD":
                                        f.isCloud = bool.Parse(fixNode.Value);
                                        break;
                                    case "KICKABLE":
                                        f.kickable = bool.Parse(fixNode.Value);
                                        break;
                                    case "KICKABLETOP":
                                        f.kickableTop = bool.Parse(fixNode.Value);
                                        break;
                                    case "PUNCHABLE":
                                        f.punchable = bool.Parse(fixNode.Value);
                                        break;
                                    case "BLOCKMELEE":
                                        f.blockMelee = bool.Parse(fixNode.Value);
                                        break;
                                    case "BLOCKFIRE":
                                        f.blockFire = bool.Parse(fixNode.Value);
                                        break;
                                    case "ABSORBPROJECTILE":
                                        f.absorbProjectile = bool.Parse(fixNode.Value);
                                        break;
                                    case "PROJECTILEHIT":
                                        f.projectileHit = bool.Parse(fixNode.Value);
                                        break;
                                    case "OBJECTSTRENGTH":
                                        f.objectStrength = SFDXParser.ParseFloat(fixNode.Value);
                                        break;
                                    default:
                                        // Any unknown fixture child property aborts the tile.
                                        throw new Exception("Error: Property '" + fixNode.Property + "' for tile.fixture '" + tileName + "' is not supported");
                                }
                            }
                            break;
                        default:
                            // A property starting with lowercase "resistance" gets a hint toward
                            // material.resistance.*; this check is case-sensitive.
                            if (node.Property.StartsWith("resistance"))
                            {
                                throw new Exception("Error: Property '" + node.Property + "' for tile '" + tileName + "' is not supported. Did you mean 'material.resistance.*'?");
                            }
                            throw new Exception("Error: Property '" + node.Property + "' for tile '" + tileName + "' is not supported");
                    }
                }
                catch (Exception e)
                {
                    // Wraps every failure, including the exceptions thrown above, and adds the
                    // property name, its value and the inner exception text.
                    throw new Exception("Error: Tiles.ConstructTile failed for property '" + node.Property + "' with value '" + node.Value + "'\r\n" + e.ToString());
                }
            }

            //A tile without any fixture gets a default one
            if (ts.fixtures.Count == 0)
            {
                // The default fixture has an empty id and no collision shape. It takes constructor
                // defaults for its flags rather than the tile-level values, and shares only the
                // tile's material as a copy.
                TileFixtureStructure f = new TileFixtureStructure();
                if (ts.tileMaterial != null)
                {
                    f.material = ts.tileMaterial.Copy();
                }
                else
                {
                    f.material = null;
                }
                ts.fixtures.Add(f);
            }
        }
        /// <summary>
        /// Registers a tile in both collections. Without replace, a key that is already present
        /// throws; with replace, the old entry is removed first.
        /// </summary>
        private static void Add(Tile tile, bool replace=false)
        {
            if (!replace)
            {
                if (m_tiles.ContainsKey(tile.Key))
                {
                    throw new Exception("Error: " + tile.ToString() + ", a tile with the same name already exist");
                }
            }
            else
            {
                // Removing first keeps the layer set from holding the stale tile next to the new
                // one.
                Remove(tile.Key);
            }
            m_tiles.Add(tile.Key, tile);
            m_categorizedTiles.Add(tile, tile.DrawCategory);
        }
        /// <summary>
        /// A missing key is ignored: the layer set is touched only for a registered tile, and
        /// Dictionary.Remove simply returns false otherwise.
        /// </summary>
        private static void Remove(string tileKey)
        {
            if (m_tiles.ContainsKey(tileKey))
            {
                m_categorizedTiles.Remove(m_tiles[tileKey]);
            }
            m_tiles.Remove(tileKey);
        }
        /// <summary>
        /// Upper-cases the key, then prefers a registered tile over an alias. For example,
        /// "oldcrate" becomes "CRATE" only if OLDCRATE is not itself registered. An unknown key
        /// comes back upper-cased but otherwise unchanged.
        /// </summary>
        public static string UpdateTileKey(string tileKey)
        {
            tileKey = tileKey.ToUpper();
            if (m_tiles.ContainsKey(tileKey))
            {
                return tileKey;
            }
            else if(m_tileKeyTranslations.ContainsKey(tileKey))
            {
                return m_tileKeyTranslations[tileKey];
            }
            return tileKey;
        }
        /// <summary>
        /// Matches without regard to case by upper-casing the key. Aliases are not resolved here,
        /// so an alias on its own returns false.
        /// </summary>
        public static bool Exist(string tileKey)
        {
            tileKey = tileKey.ToUpper();
            return m_tiles.ContainsKey(tileKey);
        }
        /// <summary>
        /// Matches without regard to case and does not resolve aliases. A miss logs a warning and
        /// returns the fallback tile instead of null.
        /// </summary>
        public static Tile Get(string tileKey)
        {
            tileKey = tileKey.ToUpper();
            if (m_tiles.ContainsKey(tileKey))
            {
                return m_tiles[tileKey];
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Could not find tile with name '" + tileKey+"'");
                if (m_emptyTile == null)
                {
                    // Requires a tile registered under 'ERROR'; otherwise the indexer throws
                    // KeyNotFoundException. The first result is cached, so later misses keep
                    // returning that same instance.
                    m_emptyTile = m_tiles["ERROR"];
                }
                return m_emptyTile;
            }
        }
    }
}
