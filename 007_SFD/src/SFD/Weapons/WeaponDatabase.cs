/*
 * Builds and queries the table of weapons and items, and parses and writes spawn-chance settings.
 * Load fills a 100-slot array in which each entry sits at its WeaponItem.ID value, so an ID is
 * also an array index; slots with no registered weapon stay null. Each WeaponItem wraps one weapon
 * object and, by its item type, casts it to the matching data class and exposes its base
 * properties. WeaponItemSpawnChances keeps a weight and IsDefault flag per ID, starting from the
 * keys of DefaultWeaponSpawnChance, and round-trips them through a comma- and pipe-separated
 * string.
 */
using System;

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD;

namespace SFD.Weapons
{
    public static class WeaponDatabase
    {
        /// <summary>
        /// Null until Load runs; GetWeaponItemOfType and both GetWeapon overloads read it without a
        /// null check, so they must not be called before Load.
        /// </summary>
        private static WeaponItem[] m_weapons;
        internal static WeaponItem[] Weapons { get { return m_weapons; } }

        /// <summary>
        /// Loaded in Load; null before then.
        /// </summary>
        internal static Texture2D m_lazerAttachment = null;

        /// <summary>
        /// Reports the array length, which is 100 after Load, not the number of registered weapons;
        /// gives 0 before Load.
        /// </summary>
        public static int TotalWeapons()
        {
            if (m_weapons != null)
            {
                return m_weapons.Length;
            }
            return 0;
        }

        public static void Load(GameSFD game)
        {
            // Slots run 0 to 99, above the highest ID of 50; IDs 0, 42, 43 and 45 and every slot
            // above 50 get no entry and stay null.
            m_weapons = new WeaponItem[100];
            m_lazerAttachment = Tiles.Textures.GetTexture("Lazer");

            WpnThrowingMode.Init();

            // Each weapon is stored at the index its ID constant names, not in registration order;
            // registering two weapons under one ID would keep only the later one.
            m_weapons[WeaponItem.ID.PISTOL] = new WeaponItem(WeaponItemType.Handgun, new WpnPistol());
            m_weapons[WeaponItem.ID.MAGNUM] = new WeaponItem(WeaponItemType.Handgun, new WpnMagnum());
            m_weapons[WeaponItem.ID.REVOLVER] = new WeaponItem(WeaponItemType.Handgun, new WpnRevolver());
            m_weapons[WeaponItem.ID.SHOTGUN] = new WeaponItem(WeaponItemType.Rifle, new WpnPumpShotgun());
            m_weapons[WeaponItem.ID.BAZOOKA] = new WeaponItem(WeaponItemType.Rifle, new WpnBazooka());
            m_weapons[WeaponItem.ID.M60] = new WeaponItem(WeaponItemType.Rifle, new WpnM60());
            m_weapons[WeaponItem.ID.TOMMYGUN] = new WeaponItem(WeaponItemType.Rifle, new WpnTommygun());
            m_weapons[WeaponItem.ID.ASSAULT] = new WeaponItem(WeaponItemType.Rifle, new WpnAssaultRifle());
            m_weapons[WeaponItem.ID.FLAMETHROWER] = new WeaponItem(WeaponItemType.Rifle, new WpnFlamethrower());
            m_weapons[WeaponItem.ID.FISTS] = new WeaponItem(WeaponItemType.Melee, new WpnFists());
            m_weapons[WeaponItem.ID.FEET] = new WeaponItem(WeaponItemType.Melee, new WpnFeet());
            m_weapons[WeaponItem.ID.KATANA] = new WeaponItem(WeaponItemType.Melee, new WpnKatana());
            m_weapons[WeaponItem.ID.PIPE] = new WeaponItem(WeaponItemType.Melee, new WpnPipeWrench());
            m_weapons[WeaponItem.ID.HAMMER] = new WeaponItem(WeaponItemType.Melee, new WpnHammer());
            m_weapons[WeaponItem.ID.MACHETE] = new WeaponItem(WeaponItemType.Melee, new WpnMachete());
            m_weapons[WeaponItem.ID.BAT] = new WeaponItem(WeaponItemType.Melee, new WpnBat());
            m_weapons[WeaponItem.ID.BATON] = new WeaponItem(WeaponItemType.Melee, new WpnBaton());
            m_weapons[WeaponItem.ID.SAWED_OFF] = new WeaponItem(WeaponItemType.Rifle, new WpnSawedOffShotgun());
            m_weapons[WeaponItem.ID.UZI] = new WeaponItem(WeaponItemType.Handgun, new WpnUzi());
            m_weapons[WeaponItem.ID.AXE] = new WeaponItem(WeaponItemType.Melee, new WpnAxe());
            m_weapons[WeaponItem.ID.PILLS] = new WeaponItem(WeaponItemType.InstantPickup, new WpnPills());
            m_weapons[WeaponItem.ID.MEDKIT] = new WeaponItem(WeaponItemType.InstantPickup, new WpnMedkit());
            m_weapons[WeaponItem.ID.SLOWMO_5] = new WeaponItem(WeaponItemType.Powerup, new WpnSlowmo5());
            m_weapons[WeaponItem.ID.SLOWMO_10] = new WeaponItem(WeaponItemType.Powerup, new WpnSlowmo10());
            m_weapons[WeaponItem.ID.GRENADES] = new WeaponItem(WeaponItemType.Thrown, new WpnGrenades());
            m_weapons[WeaponItem.ID.MOLOTOVS] = new WeaponItem(WeaponItemType.Thrown, new WpnMolotovs());
            m_weapons[WeaponItem.ID.FLAREGUN] = new WeaponItem(WeaponItemType.Handgun, new WpnFlareGun());
            m_weapons[WeaponItem.ID.GRENADE_LAUNCHER] = new WeaponItem(WeaponItemType.Rifle, new WpnGrenadeLauncher());
            m_weapons[WeaponItem.ID.SNIPER] = new WeaponItem(WeaponItemType.Rifle, new WpnSniperRifle());
            m_weapons[WeaponItem.ID.CARBINE] = new WeaponItem(WeaponItemType.Rifle, new WpnCarbine());
            m_weapons[WeaponItem.ID.MINES] = new WeaponItem(WeaponItemType.Thrown, new WpnMines());
            m_weapons[WeaponItem.ID.LAZER] = new WeaponItem(WeaponItemType.InstantPickup, new WpnLazer());
            m_weapons[WeaponItem.ID.SMG] = new WeaponItem(WeaponItemType.Rifle, new WpnSMG());
            m_weapons[WeaponItem.ID.CHAIR] = new WeaponItem(WeaponItemType.Melee, new WpnChair());
            m_weapons[WeaponItem.ID.CHAIR_LEG] = new WeaponItem(WeaponItemType.Melee, new WpnChairLeg());
            m_weapons[WeaponItem.ID.BOTTLE] = new WeaponItem(WeaponItemType.Melee, new WpnBottle());
            m_weapons[WeaponItem.ID.BROKEN_BOTTLE] = new WeaponItem(WeaponItemType.Melee, new WpnBrokenBottle());
            m_weapons[WeaponItem.ID.CUESTICK] = new WeaponItem(WeaponItemType.Melee, new WpnCueStick());
            m_weapons[WeaponItem.ID.CUESTICK_SHAFT] = new WeaponItem(WeaponItemType.Melee, new WpnCueStickShaft());
            m_weapons[WeaponItem.ID.SUITCASE] = new WeaponItem(WeaponItemType.Melee, new WpnSuitcase());
            m_weapons[WeaponItem.ID.SILENCEDPISTOL] = new WeaponItem(WeaponItemType.Handgun, new WpnSilencedPistol());
            m_weapons[WeaponItem.ID.SILENCEDUZI] = new WeaponItem(WeaponItemType.Handgun, new WpnSilencedUzi());
            m_weapons[WeaponItem.ID.KNIFE] = new WeaponItem(WeaponItemType.Melee, new WpnKnife());
            m_weapons[WeaponItem.ID.PILLOW] = new WeaponItem(WeaponItemType.Melee, new WpnPillow());
            m_weapons[WeaponItem.ID.FLAGPOLE] = new WeaponItem(WeaponItemType.Melee, new WpnFlagpole());
            m_weapons[WeaponItem.ID.CHAIN] = new WeaponItem(WeaponItemType.Melee, new WpnChain());
            m_weapons[WeaponItem.ID.TEAPOT] = new WeaponItem(WeaponItemType.Melee, new WpnTeapot());
        }


        /// <summary>
        /// Scans every slot in ID order, skipping nulls and the FEET and FISTS entries, so those
        /// two never appear; returns an empty list when nothing matches.
        /// </summary>
        public static List<WeaponItem> GetWeaponItemOfType(WeaponItemType wpnType)
        {
            List<WeaponItem> list = new List<WeaponItem>();
            for (int i = 0; i < m_weapons.Length; i++)
            {
                if (m_weapons[i] != null && m_weapons[i].Type == wpnType && m_weapons[i].BaseProperties.WeaponID != WeaponItem.ID.FEET && m_weapons[i].BaseProperties.WeaponID != WeaponItem.ID.FISTS)
                {
                    list.Add(m_weapons[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// Compares case-insensitively by upper-casing both sides, trying each integer from 0 up to
        /// the member count minus one as an enum value; an unmatched name gives NONE, and a null
        /// name throws at ToUpper.
        /// </summary>
        public static WeaponItemType GetWeaponType(string name)
        {
            name = name.ToUpper();
            Int32 enumLength = Enum.GetValues(typeof(WeaponItemType)).Length;
            for (int i = 0; i < enumLength; i++)
            {
                WeaponItemType objType = (WeaponItemType)i;
                if (objType.ToString().ToUpper() == name)
                    return objType;
            }
            return WeaponItemType.NONE;
        }

        /// <summary>
        /// A negative or too-large ID logs a warning and returns null; an in-range ID with no
        /// registered weapon also returns null, but without a warning.
        /// </summary>
        public static WeaponItem GetWeapon(short weaponID)
        {
            if (weaponID >= 0 && weaponID < WeaponDatabase.Weapons.Length)
            {
                return WeaponDatabase.Weapons[weaponID];
            }
            ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "WDatabase.GetWeapon(short weaponID) value out of range - " + weaponID);
            return null;
        }

        /// <summary>
        /// Matches WeaponNameID case-insensitively, skipping null slots and entries with an empty
        /// name; the lowest matching ID wins, and no match gives null. A null argument throws at
        /// ToUpper.
        /// </summary>
        public static WeaponItem GetWeapon(string weaponName)
        {
            weaponName = weaponName.ToUpper();
            for (int i = 0; i < WeaponDatabase.Weapons.Length; i++)
            {
                if (WeaponDatabase.Weapons[i] != null && WeaponDatabase.Weapons[i].BaseProperties.WeaponNameID != string.Empty && WeaponDatabase.Weapons[i].BaseProperties.WeaponNameID.ToUpper() == weaponName)
                {
                    return WeaponDatabase.Weapons[i];
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Pairs one weapon object with its item type; the constructor casts the object to the class
    /// for that type, so a mismatched pair throws InvalidCastException there.
    /// </summary>
    public class WeaponItem
    {
        /// <summary>
        /// These IDs double as indexes into WeaponDatabase.Weapons; they are not in declaration
        /// order, for example PISTOL is 24 and MAGNUM is 1.
        /// </summary>
        public struct ID
        {
            /// <summary>
            /// GetWeapon(short) rejects -1 as out of range and returns null with a warning.
            /// </summary>
            public const short NONE = -1;
            public const short PISTOL = 24;
            public const short MAGNUM = 1;
            public const short SHOTGUN = 2;
            public const short KATANA = 3;
            public const short PIPE = 4;
            public const short TOMMYGUN = 5;
            public const short M60 = 6;
            public const short FISTS = 7;
            public const short MACHETE = 8;
            public const short SNIPER = 9;
            public const short SAWED_OFF = 10;
            public const short BAT = 11;
            public const short UZI = 12;
            public const short PILLS = 13;
            public const short MEDKIT = 14;
            public const short SLOWMO_5 = 15;
            public const short SLOWMO_10 = 16;
            public const short BAZOOKA = 17;
            public const short AXE = 18;
            public const short ASSAULT = 19;
            public const short GRENADES = 20;
            public const short LAZER = 21;
            public const short FEET = 22;
            public const short CARBINE = 23;
            public const short MOLOTOVS = 25;
            public const short FLAMETHROWER = 26;
            public const short FLAREGUN = 27;
            public const short REVOLVER = 28;
            public const short GRENADE_LAUNCHER = 29;
            public const short SMG = 30;
            public const short HAMMER = 31;
            public const short CHAIR = 32;
            public const short CHAIR_LEG = 33;
            public const short BOTTLE = 34;
            public const short BROKEN_BOTTLE = 35;
            public const short CUESTICK = 36;
            public const short CUESTICK_SHAFT = 37;
            public const short SUITCASE = 38;
            public const short SILENCEDPISTOL = 39;
            public const short SILENCEDUZI = 40;
            public const short BATON = 41;
            public const short C4 = 42;
            public const short C4DETONATOR = 43;
            public const short MINES = 44;
            public const short SHURIKEN = 45;
            public const short CHAIN = 46;
            public const short PILLOW = 47;
            public const short FLAGPOLE = 48;
            public const short KNIFE = 49;
            public const short TEAPOT = 50;
            /// <summary>
            /// Builds a new dictionary on each call, so callers may change it freely. Keys are
            /// weapon IDs (24 is PISTOL, 2 is SHOTGUN) and values are weights; FISTS and FEET have
            /// no entry.
            /// </summary>
            public static Dictionary<int, int> DefaultWeaponSpawnChance()
            {
                return new Dictionary<int, int>
                    {
                        {24, 35},   {39, 15},   {2, 14},    {21, 20},   {20, 25},
                        {25, 25},   {15, 25},   {16, 15},   {14, 20},   {13, 35},
                        {12, 25},   {40, 10},   {8, 20},    {11, 25},   {10, 12},
                        {1, 12},    {28, 30},   {4, 25},    {31, 20},   {17, 5},
                        {6, 5},     {18, 10},   {3, 8},     {9, 5},     {19, 15},
                        {23, 15},   {26, 10},   {27, 10},   {29, 5},    {30, 12},
                        {5, 8},     {41, 25},   {44, 22},   {46, 25},   {49, 25}
                    };
            }
        }

        public WeaponItemType Type { get; private set; }

        /// <summary>
        /// The object as passed in; at most one of the typed properties below is set from it, and
        /// Handgun and Rifle both use RWeaponData.
        /// </summary>
        public object Data { get; private set; }

        public RWeapon RWeaponData { get; private set; }

        public MWeapon MWeaponData { get; private set; }

        public TWeapon TWeaponData { get; private set; }

        public HItem HItemData { get; private set; }

        public PItem PItemData { get; private set; }

        public WeaponBaseProperties BaseProperties { get; private set; }

        public WeaponItem(WeaponItemType wpnType, object data)
        {
            this.Type = wpnType;
            this.Data = data;
            this.RWeaponData = null;
            this.MWeaponData = null;
            this.TWeaponData = null;
            this.HItemData = null;
            this.PItemData = null;
            // Placeholder with ID -1 and an empty name, kept only for a type the switch doesn't
            // handle; each handled case replaces it with the data's own Properties.
            this.BaseProperties = new WeaponBaseProperties(string.Empty, -1, "", false, WeaponCategory.Supply, false);
            switch (wpnType)
            {
                case WeaponItemType.Handgun:
                case WeaponItemType.Rifle:
                    this.RWeaponData = (RWeapon)data;
                    this.BaseProperties = this.RWeaponData.Properties;
                    return;
                case WeaponItemType.Melee:
                    this.MWeaponData = (MWeapon)data;
                    this.BaseProperties = this.MWeaponData.Properties;
                    return;
                case WeaponItemType.InstantPickup:
                    this.HItemData = (HItem)data;
                    this.BaseProperties = this.HItemData.Properties;
                    return;
                case WeaponItemType.Powerup:
                    this.PItemData = (PItem)data;
                    this.BaseProperties = this.PItemData.Properties;
                    return;
                case WeaponItemType.Thrown:
                    this.TWeaponData = (TWeapon)data;
                    this.BaseProperties = this.TWeaponData.Properties;
                    return;
                default:
                    return;
            }
        }
    }

    /// <summary>
    /// Per-ID spawn settings: keys are weapon IDs and each value holds a weight and an IsDefault
    /// flag.
    /// </summary>
    public class WeaponItemSpawnChances
    {
        public Dictionary<Int32, SpawnChancesValue> SpawnChances { get; private set; }

        public WeaponItemSpawnChances()
        {
            this.SpawnChances = new Dictionary<Int32, SpawnChancesValue>();
        }

        /// <summary>
        /// Resets to one entry per key in DefaultWeaponSpawnChance, each with weight -1 and
        /// IsDefault true; the default weights themselves are not stored here.
        /// </summary>
        public void FillWithDefaults()
        {
            this.SpawnChances.Clear();
            foreach (KeyValuePair<Int32, Int32> pair in WeaponItem.ID.DefaultWeaponSpawnChance())
                this.SpawnChances.Add(pair.Key, new SpawnChancesValue(-1, true));
        }

        /// <summary>
        /// Each SpawnChancesValue is copied too, so changing the copy's weights leaves this
        /// instance untouched.
        /// </summary>
        public WeaponItemSpawnChances Copy()
        {
            WeaponItemSpawnChances copy = new WeaponItemSpawnChances();
            foreach (KeyValuePair<Int32, SpawnChancesValue> pair in this.SpawnChances)
                copy.SpawnChances.Add(pair.Key, pair.Value.Copy());
            return copy;
        }

        /// <summary>
        /// Starts from defaults so every known ID has an entry even when the string omits it; null,
        /// empty or whitespace input gives just the defaults. Input is comma-separated entries of
        /// the form id|weight|flag, where any flag other than "0" sets IsDefault. IDs missing from
        /// the defaults are ignored, and fields past the third are not read.
        /// </summary>
        public static WeaponItemSpawnChances ReadFromString(String value)
        {
            WeaponItemSpawnChances result = new WeaponItemSpawnChances();
            result.FillWithDefaults();

            // A parse failure, such as a non-number or fewer than three fields, is caught and
            // logged; entries before the bad one stay applied and later ones are lost. For
            // "24|50|0,24|x|0", PISTOL ends at weight 50 with IsDefault false, and an error is
            // logged.
            try
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    String[] weaponEntries = value.Split(',');
                    foreach (String weaponEntry in weaponEntries)
                    {
                        String[] weaponValues = weaponEntry.Split('|');

                        Int32 weaponType = int.Parse(weaponValues[0]);
                        Int32 spawnWeight = int.Parse(weaponValues[1]);
                        Boolean isDefault = weaponValues[2] != "0";

                        if (result.SpawnChances.ContainsKey(weaponType))
                        {
                            result.SpawnChances[weaponType].SpawnWeight = spawnWeight;
                            // A weight of -1 always counts as default whatever the flag says, so
                            // "13|-1|0" gives IsDefault true.
                            result.SpawnChances[weaponType].IsDefault = spawnWeight == -1 || isDefault;
                        }
                    }
                }
            }
            catch
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, String.Format("WeaponItemSpawnChances.ReadFromString failed for {0}", value));
            }

            return result;
        }

        /// <summary>
        /// Writes entries in dictionary enumeration order as id|weight|flag joined by commas, the
        /// format ReadFromString parses; a table with no entries gives an empty string. An entry
        /// for 24 with weight 50 and IsDefault false becomes "24|50|0".
        /// </summary>
        public static String WriteToString(WeaponItemSpawnChances value)
        {
            String result = "";
            String entry = "";
            foreach (KeyValuePair<Int32, SpawnChancesValue> pair in value.SpawnChances)
            {
                entry = String.Format("{0}|{1}|{2}", pair.Key, pair.Value.SpawnWeight, (pair.Value.IsDefault) ? "1" : "0");
                // Detects whether anything has been written yet, so the first entry gets no
                // leading comma.
                if (String.IsNullOrWhiteSpace(result))
                    result = entry;
                else
                    result += ("," + entry);
            }
            return result;
        }

        /// <summary>
        /// Both fields are public and mutable, so holders of the same reference see each other's
        /// changes; Copy gives an independent value.
        /// </summary>
        public class SpawnChancesValue
        {
            public Int32 SpawnWeight;
            public Boolean IsDefault;

            /// <summary>
            /// Leaves weight 0 and IsDefault false.
            /// </summary>
            public SpawnChancesValue() { }

            public SpawnChancesValue(Int32 spawnWeight, Boolean isDefault)
            {
                this.SpawnWeight = spawnWeight;
                this.IsDefault = isDefault;
            }

            public SpawnChancesValue Copy()
            {
                return new SpawnChancesValue(this.SpawnWeight, this.IsDefault);
            }

            public override String ToString()
            {
                return String.Format("SpawnWeight: {0} Default:{1}", this.SpawnWeight, this.IsDefault);
            }
        }
    }
}
