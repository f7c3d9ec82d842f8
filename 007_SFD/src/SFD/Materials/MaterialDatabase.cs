/*
 * Keeps a static registry of tile materials keyed by an upper-cased key, and turns property lists
 * read from material data files into Material objects. Load walks the material folder and hands
 * each file matching *.sfdx to the SFDX reader. ConstructMaterial starts from MaterialStructure
 * defaults, applies each property node in order, builds a Material and registers it through Add,
 * which rejects duplicate keys. ModifyMaterial applies the same settings, written with a MATERIAL.
 * prefix, to an existing Material in place. Get upper-cases the requested key, so lookups ignore
 * case, and throws when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFD.Parser;
using System.IO;


namespace SFD.Materials
{
    /// <summary>
    /// MaterialDatabase manages the 'materials' that a tile can be made out of.
    /// A material holds properties about the material such as durability, friction and other things.
    /// </summary>
    public static class MaterialDatabase
    {
        /// <summary>
        /// Shared by Add and Get for the life of the process; keys are always the upper-cased
        /// material key, so "Wood" and "WOOD" land on the same entry. The 20 is only the starting
        /// capacity, not a limit.
        /// </summary>
        static Dictionary<string, Material> m_materials = new Dictionary<string, Material>(20);

        /// <summary>
        /// Loads material files from Data/Tiles/Materials
        /// </summary>
        /// <param name="game"></param>
        public static void Load(GameSFD game)
        {
            // Directory.GetFiles throws if the content folder is missing, so loading stops at once
            // rather than running with an empty registry.
            string[] files = Directory.GetFiles(Constants.Paths.GetContentFullPath("Data\\Tiles\\Materials\\"), "*.sfdx");
            for (int i = 0; i < files.Length; i++)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading material from file '" + files[i] + "'");
                // Any result of the read is discarded, so this loop only drives the reader one
                // file at a time and relies on what the reader does with the file.
                SFDXReader.ReadDataFromSFDXFile(files[i]);
            }

        }

        /// <summary>
        /// Reads a value that carries a unit suffix and writes it into target. A value ending in KG
        /// is converted from kilograms, one ending in B2 is taken as the raw physics value. Returns
        /// false and leaves target untouched when neither suffix is present, so callers keep
        /// whatever value target already held.
        /// </summary>
        private static bool ParseMassData(string nodeValue, ref float target, string errorMessage)
        {
            // Normalises the text before the suffix check, so "  2.5 kg " becomes "2.5KG" and "3
            // b2" becomes "3B2"; without removing inner spaces "2.5 KG" would still end in KG but
            // keep a trailing space in the number.
            string massValueKg = nodeValue.ToUpperInvariant().Trim().Replace(" ", "");
            if (massValueKg.EndsWith("KG"))
            {
                // Drops the two suffix characters, so "2.5KG" leaves "2.5" for the float parser.
                massValueKg = massValueKg.Substring(0, massValueKg.Length - 2);
                // Kilogram values go through the converter so they match the units the physics
                // side uses; the stripped number is parsed first, so a malformed number throws
                // from ParseFloat rather than returning false.
                target = Converter.ConvertMassKGToBox2D(SFDXParser.ParseFloat(massValueKg));
                return true;
            }
            else if (massValueKg.EndsWith("B2"))
            {
                massValueKg = massValueKg.Substring(0, massValueKg.Length - 2);
                // B2 values are already in physics units and are stored as parsed, with no
                // conversion.
                target = SFDXParser.ParseFloat(massValueKg);
                return true;
            }
            else
            {
                // Logs the caller's message instead of throwing, so a unitless value does not
                // abort the material being built.
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, errorMessage);
                return false;
            }

        }

        /// <summary>
        /// Constructs a material based on properties and its name
        /// </summary>
        /// <param name="tileNodeProperties"></param>
        /// <param name="matName"></param>
        public static void ConstructMaterial(List<DataNode> tileNodeProperties, string matName)
        {
            // The structure's constructor supplies the defaults, for example density 1, friction
            // 0.5, restitution 0.3 and blockExplosions true, so any property missing from the file
            // keeps those values.
            MaterialStructure matStruct = new MaterialStructure();
            matStruct.name = matName;
            // Name and key both start from matName; NAME or KEY nodes below may replace them. The
            // key is upper-cased here and in Get, which is what makes lookups case-insensitive.
            matStruct.key = matName.ToUpper();

            // Nodes are applied in list order, so a property given twice keeps its last value, and
            // shared settings such as HIT.MELEE.* can be overridden by later specific ones.
            foreach (DataNode node in tileNodeProperties)
            {
                try
                {
                    // Property names are matched case-insensitively; values are used as written,
                    // except the key, which is upper-cased.
                    switch (node.Property.ToUpperInvariant())
                    {
                        case "NAME":
                            matStruct.name = node.Value;
                            break;
                        case "KEY":
                            // A KEY node replaces the key taken from matName, so the material is
                            // then registered and found under this value instead.
                            matStruct.key = node.Value.ToUpper();
                            break;

                        case "DENSITY":
                            // ParseMassData's result is not checked here: a unitless density only
                            // logs the error and leaves density at its default of 1. For example
                            // "4 kg" is stored converted, "4 b2" is stored as 4.
                            ParseMassData(node.Value, ref matStruct.density, string.Format("Error: Tile {0} has unitless density. Density must end with b2 or kg (per 'squaremeter').", (matName)));
                            break;

                        case "FRICTION":
                            matStruct.friction = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "RESTITUTION":
                            matStruct.restitution = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "CANBURN":
                        case "FLAMMABLE":
                            // bool.Parse accepts only "true" or "false" (any case, surrounding
                            // spaces allowed); anything else, such as "yes" or "1", throws and is
                            // rewrapped by the catch below.
                            matStruct.flammable = bool.Parse(node.Value);
                            break;

                        case "TRANSPARENT":
                            matStruct.transparent = bool.Parse(node.Value);
                            break;

                        case "BLOCKEXPLOSIONS":
                        case "BLOCKEXPLOSION":
                            matStruct.blockExplosions = bool.Parse(node.Value);
                            break;



                        case "RESISTANCE.FIRE.THRESHOLD":
                            matStruct.resistanceFire.threshold = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "RESISTANCE.FIRE.MODIFIER":
                            matStruct.resistanceFire.modifier = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "RESISTANCE.EXPLOSION.THRESHOLD":
                            matStruct.resistanceExplosion.threshold = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "RESISTANCE.EXPLOSION.MODIFIER":
                            matStruct.resistanceExplosion.modifier = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "RESISTANCE.PROJECTILE.THRESHOLD":
                            matStruct.resistanceProjectile.threshold = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "RESISTANCE.PROJECTILE.MODIFIER":
                            matStruct.resistanceProjectile.modifier = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "RESISTANCE.IMPACT.THRESHOLD":
                            matStruct.resistanceImpact.threshold = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "RESISTANCE.IMPACT.MODIFIER":
                            matStruct.resistanceImpact.modifier = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "RESISTANCE.PLAYERIMPACT.THRESHOLD":
                            matStruct.resistancePlayerImpact.threshold = SFDXParser.ParseFloat(node.Value);
                            break;
                        case "RESISTANCE.PLAYERIMPACT.MODIFIER":
                            matStruct.resistancePlayerImpact.modifier = SFDXParser.ParseFloat(node.Value);
                            break;



                        // MELEE settings write both punch and kick. With HIT.MELEE.POWER = 2
                        // followed by HIT.KICK.POWER = 3, punch ends at 2 and kick at 3; in the
                        // opposite order both end at 2.
                        case "HIT.MELEE.POWER":
                            matStruct.hitPunchCalculation.power = SFDXParser.ParseFloat(node.Value);
                            matStruct.hitKickCalculation.power = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "HIT.MELEE.CALC":
                        case "HIT.MELEE.CALCULATION":
                            // Enum.Parse is called with ignoreCase true, so "weightcap" and
                            // "WeightCap" both work; a name that is not in HitCalculationType
                            // throws and aborts the material.
                            matStruct.hitPunchCalculation.calcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                            matStruct.hitKickCalculation.calcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                            break;

                        case "HIT.MELEE.SOUND":
                            matStruct.hitPunchCalculation.hitSound = node.Value;
                            matStruct.hitKickCalculation.hitSound = node.Value;
                            break;

                        case "HIT.MELEE.EFFECT":
                            matStruct.hitPunchCalculation.hitEffect = node.Value;
                            matStruct.hitKickCalculation.hitEffect = node.Value;
                            break;

                        case "HIT.MELEE.PRIO":
                            matStruct.hitPunchCalculation.hitPrio = SFDXParser.ParseFloat(node.Value);
                            matStruct.hitKickCalculation.hitPrio = SFDXParser.ParseFloat(node.Value);
                            break;

                        // Kick-only settings change just the kick calculation and leave the punch
                        // calculation as it was.
                        case "HIT.KICK.SOUND":
                            matStruct.hitKickCalculation.hitSound = node.Value;
                            break;

                        case "HIT.KICK.EFFECT":
                            matStruct.hitKickCalculation.hitEffect = node.Value;
                            break;

                        case "HIT.KICK.PRIO":
                            matStruct.hitKickCalculation.hitPrio = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "HIT.KICK.POWER":
                            matStruct.hitKickCalculation.power = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "HIT.KICK.CALC":
                        case "HIT.KICK.CALCULATION":
                            matStruct.hitKickCalculation.calcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                            break;

                        case "HIT.PUNCH.SOUND":
                            matStruct.hitPunchCalculation.hitSound = node.Value;
                            break;

                        case "HIT.PUNCH.EFFECT":
                            matStruct.hitPunchCalculation.hitEffect = node.Value;
                            break;

                        case "HIT.PUNCH.PRIO":
                            matStruct.hitPunchCalculation.hitPrio = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "HIT.PUNCH.POWER":
                            matStruct.hitPunchCalculation.power = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "HIT.PUNCH.CALC":
                        case "HIT.PUNCH.CALCULATION":
                            matStruct.hitPunchCalculation.calcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                            break;

                        // The explosion hit has only power and calculation cases; sound, effect or
                        // priority for explosions fall to the default branch and throw.
                        case "HIT.EXPLOSION.POWER":
                            matStruct.hitExplosionCalculation.power = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "HIT.EXPLOSION.CALC":
                        case "HIT.EXPLOSION.CALCULATION":
                            matStruct.hitExplosionCalculation.calcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                            break;

                        case "HIT.PROJECTILE.SOUND":
                            matStruct.hitProjectileCalculation.hitSound = node.Value;
                            break;

                        case "HIT.PROJECTILE.EFFECT":
                            matStruct.hitProjectileCalculation.hitEffect = node.Value;
                            break;

                        case "HIT.PROJECTILE.POWER":
                            matStruct.hitProjectileCalculation.power = SFDXParser.ParseFloat(node.Value);
                            break;

                        case "HIT.PROJECTILE.CALC":
                        case "HIT.PROJECTILE.CALCULATION":
                            matStruct.hitProjectileCalculation.calcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                            break;



                        case "DESTROYEFFECT":
                            matStruct.destroyEffect = node.Value;
                            break;

                        case "DESTROYSOUND":
                            matStruct.destroySound = node.Value;
                            break;

                        case "STEPSOUND":
                            matStruct.stepSound = node.Value;
                            break;

                        // Any unlisted property throws. There are no POWERCAP cases here, so a cap
                        // in a material file fails; caps keep the structure defaults unless
                        // ModifyMaterial changes them later.
                        default:
                            throw new Exception("Error: Property '" + node.Property + "' for material '" + matName + "' is not supported");
                    }
                }
                catch (Exception Ex)
                {
                    // Rewraps every failure with the property name and raw value plus the inner
                    // exception text. Because it throws, the loop stops and the material is never
                    // built or added, even if earlier nodes were fine.
                    throw new Exception("Error: MaterialDatabase.ConstructMaterial failed for property '" + node.Property + "' with value '" + node.Value + "'\r\n" + Ex.ToString());
                }
            }
                // The Material is only created after every node has been applied without error.
                Material mat = new Material(matStruct);
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Material added: " + mat.Key);
                // Add runs outside the try block, so a duplicate key throws its own exception
                // rather than the property-failure wrapper.
                Add(mat);
            
        }


        /// <summary>
        /// Changes one setting on an already built material in place, using the same property names
        /// as ConstructMaterial with a MATERIAL. prefix. Unlike ConstructMaterial there is no try
        /// block, so parse errors and unsupported properties propagate unwrapped to the caller.
        /// </summary>
        public static void ModifyMaterial(Material material, DataNode node)
        {
            switch (node.Property.ToUpperInvariant())
            {
                case "MATERIAL.NAME":
                    material.Name = node.Value;
                    break;

                case "MATERIAL.KEY":
                    // Changing the key here does not touch m_materials, which still holds the
                    // material under the key it had when it was added.
                    material.Key = node.Value.ToUpper();
                    break;

                case "MATERIAL.DENSITY":
                    {
                        // Uses the same normalisation and KG or B2 rules as ParseMassData, but
                        // with an inline error message that names the material; for a unitless
                        // value Density keeps its current value.
                        string densityVal = node.Value.ToUpperInvariant().Trim().Replace(" ", "");
                        
                        if (densityVal.EndsWith("KG"))
                        {
                            densityVal = densityVal.Substring(0, densityVal.Length - 2);
                            material.Density = Converter.ConvertMassKGToBox2D(SFDXParser.ParseFloat(densityVal));
                        }
                        else if (densityVal.EndsWith("B2"))
                        {
                            densityVal = densityVal.Substring(0, densityVal.Length - 2);
                            material.Density = SFDXParser.ParseFloat(densityVal);
                        }
                        else
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Error: material {0} Unitless material.density. Material.Density must end with b2 or kg (per 'squaremeter').", (material.Name)));
                        }
                        break;
                    }

                case "MATERIAL.FRICTION":
                    material.Friction = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.RESTITUTION":
                    material.Restitution = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.CANBURN":
                case "MATERIAL.FLAMMABLE":
                    material.Flammable = bool.Parse(node.Value);
                    break;

                case "MATERIAL.TRANSPARENT":
                    material.Transparent = bool.Parse(node.Value);
                    break;

                case "MATERIAL.BLOCKEXPLOSIONS":
                case "MATERIAL.BLOCKEXPLOSION":
                    material.BlockExplosions = bool.Parse(node.Value);
                    break;



                case "MATERIAL.RESISTANCE.FIRE.THRESHOLD":
                    material.Resistance.Fire.Threshold = SFDXParser.ParseFloat(node.Value);
                    break;
                case "MATERIAL.RESISTANCE.FIRE.MODIFIER":
                    material.Resistance.Fire.Modifier = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.RESISTANCE.EXPLOSION.THRESHOLD":
                    material.Resistance.Explosion.Threshold = SFDXParser.ParseFloat(node.Value);
                    break;
                case "MATERIAL.RESISTANCE.EXPLOSION.MODIFIER":
                    material.Resistance.Explosion.Modifier = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.RESISTANCE.PROJECTILE.THRESHOLD":
                    material.Resistance.Projectile.Threshold = SFDXParser.ParseFloat(node.Value);
                    break;
                case "MATERIAL.RESISTANCE.PROJECTILE.MODIFIER":
                    material.Resistance.Projectile.Modifier = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.RESISTANCE.IMPACT.THRESHOLD":
                    material.Resistance.Impact.Threshold = SFDXParser.ParseFloat(node.Value);
                    break;
                case "MATERIAL.RESISTANCE.IMPACT.MODIFIER":
                    material.Resistance.Impact.Modifier = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.RESISTANCE.PLAYERIMPACT.THRESHOLD":
                    material.Resistance.PlayerImpact.Threshold = SFDXParser.ParseFloat(node.Value);
                    break;
                case "MATERIAL.RESISTANCE.PLAYERIMPACT.MODIFIER":
                    material.Resistance.PlayerImpact.Modifier = SFDXParser.ParseFloat(node.Value);
                    break;



                case "MATERIAL.HIT.MELEE.POWER":
                    // As in ConstructMaterial, melee settings write both punch and kick, so order
                    // against KICK or PUNCH entries decides the final value.
                    material.Hit.Punch.Power = SFDXParser.ParseFloat(node.Value);
                    material.Hit.Kick.Power = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.HIT.MELEE.POWERCAP":
                    // Locals declared in switch sections share the whole switch block's scope,
                    // which is why each cap case needs its own variable name.
                    float powerCapValue = 0;
                    // The cap is assigned only when ParseMassData succeeds, so "80kg" sets both
                    // punch and kick caps while a unitless "80" logs the error and leaves both
                    // caps unchanged.
                    if (ParseMassData(node.Value, ref powerCapValue, string.Format("Error: MATERIAL.HIT.MELEE.POWERCAP must end with KG or B2")))
                    {
                        material.Hit.Punch.PowerCap = powerCapValue;
                        material.Hit.Kick.PowerCap = powerCapValue;
                    }
                    break;

                case "MATERIAL.HIT.MELEE.CALC":
                case "MATERIAL.HIT.MELEE.CALCULATION":                    
                    material.Hit.Punch.CalcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                    material.Hit.Kick.CalcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                    break;

                case "MATERIAL.HIT.MELEE.SOUND":
                    material.Hit.Punch.HitSound = node.Value;
                    material.Hit.Kick.HitSound = node.Value;
                    break;

                case "MATERIAL.HIT.MELEE.EFFECT":
                    material.Hit.Punch.HitEffect = node.Value;
                    material.Hit.Kick.HitEffect = node.Value;
                    break;

                case "MATERIAL.HIT.MELEE.PRIO":
                    material.Hit.Punch.HitPrio = SFDXParser.ParseFloat(node.Value);
                    material.Hit.Kick.HitPrio = SFDXParser.ParseFloat(node.Value);
                    break;


                case "MATERIAL.HIT.KICK.SOUND":
                    material.Hit.Kick.HitSound = node.Value;
                    break;

                case "MATERIAL.HIT.KICK.EFFECT":
                    material.Hit.Kick.HitEffect = node.Value;
                    break;

                case "MATERIAL.HIT.KICK.PRIO":
                    material.Hit.Kick.HitPrio = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.HIT.KICK.POWER":
                    material.Hit.Kick.Power = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.HIT.KICK.POWERCAP":
                    float kickPowerCapValue = 0;
                    // Same rule as the melee cap, but only the kick cap is written.
                    if (ParseMassData(node.Value, ref kickPowerCapValue, string.Format("Error: MATERIAL.HIT.KICK.POWERCAP must end with KG or B2")))
                    {
                        material.Hit.Kick.PowerCap = kickPowerCapValue;
                    }
                    break;

                case "MATERIAL.HIT.KICK.CALC":
                case "MATERIAL.HIT.KICK.CALCULATION":
                    material.Hit.Kick.CalcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                    break;


                case "MATERIAL.HIT.PUNCH.SOUND":
                    material.Hit.Punch.HitSound = node.Value;
                    break;

                case "MATERIAL.HIT.PUNCH.EFFECT":
                    material.Hit.Punch.HitEffect = node.Value;
                    break;

                case "MATERIAL.HIT.PUNCH.PRIO":
                    material.Hit.Punch.HitPrio = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.HIT.PUNCH.POWER":
                    material.Hit.Punch.Power = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.HIT.PUNCH.POWERCAP":
                    float powerPunchCapValue = 0;
                    // Same rule as the melee cap, but only the punch cap is written.
                    if (ParseMassData(node.Value, ref powerPunchCapValue, string.Format("Error: MATERIAL.HIT.PUNCH.POWERCAP must end with KG or B2")))
                    {
                        material.Hit.Punch.PowerCap = powerPunchCapValue;
                    }
                    break;

                case "MATERIAL.HIT.PUNCH.CALC":
                case "MATERIAL.HIT.PUNCH.CALCULATION":
                    material.Hit.Punch.CalcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                    break;


                case "MATERIAL.HIT.EXPLOSION.POWER":
                    material.Hit.Explosion.Power = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.HIT.EXPLOSION.CALC":
                case "MATERIAL.HIT.EXPLOSION.CALCULATION":
                    material.Hit.Explosion.CalcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                    break;


                case "MATERIAL.HIT.PROJECTILE.SOUND":
                    material.Hit.Projectile.HitSound = node.Value;
                    break;

                case "MATERIAL.HIT.PROJECTILE.EFFECT":
                    material.Hit.Projectile.HitEffect = node.Value;
                    break;

                case "MATERIAL.HIT.PROJECTILE.POWER":
                    material.Hit.Projectile.Power = SFDXParser.ParseFloat(node.Value);
                    break;

                case "MATERIAL.HIT.PROJECTILE.CALC":
                case "MATERIAL.HIT.PROJECTILE.CALCULATION":
                    material.Hit.Projectile.CalcType = (HitCalculationType)Enum.Parse(typeof(HitCalculationType), node.Value, true);
                    break;



                case "MATERIAL.DESTROYEFFECT":
                    material.DestroyEffect = node.Value;
                    break;

                case "MATERIAL.DESTROYSOUND":
                    material.DestroySound = node.Value;
                    break;

                case "MATERIAL.STEPSOUND":
                    material.StepSound = node.Value;
                    break;

                default:
                    // Unknown properties throw, so callers passing a node without the MATERIAL.
                    // prefix get this exception.
                    throw new Exception("Error: Property '" + node.Property + "' for material '" + material.Name + "' is not supported");
            }
        }

        /// <summary>
        /// Adds a material to the material database
        /// </summary>
        /// <param name="material"></param>
        private static void Add(Material material)
        {
            // Keys are compared exactly, but every key reaching here was upper-cased, so two
            // materials differing only in case collide.
            if (m_materials.ContainsKey(material.Key))
            {
                // Throws rather than replacing, so the first material registered under a key
                // stays; loading a second one with that key fails.
                throw new Exception("Error: " + material.ToString() + ", a material with the same name alrady exist");
            }
            else
            {
                m_materials.Add(material.Key, material);
            }
        }

        /// <summary>
        /// Returns a material by key
        /// </summary>
        /// <param name="materialKey"></param>
        /// <returns></returns>
        public static Material Get(string materialKey)
        {
            // Upper-cases the key to match how keys are stored, so Get("wood") finds the entry
            // added as "WOOD".
            materialKey = materialKey.ToUpper();
            if (m_materials.ContainsKey(materialKey))
            {
                return m_materials[materialKey];
            }
            // Missing keys throw instead of returning null, so callers never receive a null
            // material from here.
            throw new Exception("Error: Could not find material '" + materialKey + "' in materials");
        }
    }
}
