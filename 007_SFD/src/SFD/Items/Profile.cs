/*
 * Holds a player's looks: a name, a gender, one item per equipment layer and three colour strings
 * per layer. Profiles are serialised with a BinaryWriter as a header string, the name, a female
 * flag, and then for each layer the item ID and its three colours. The same format is written to
 * the profile file or to a Base64 string. Load runs ValidateProfileIntegrity after reading, which
 * repairs layers, gender variants, the skin, colours and the name. FromBase64 returns the profile
 * exactly as read, without that repair. The script bridge is created on first use and released in
 * Dispose, which also nulls both item arrays.
 */
using System;
using System.IO;

namespace SFD
{
    /// <summary>
    /// A player's looks: name, gender, the equipped item on each layer and its three colours.
    /// Player 1's profile is kept in profile.sfdp in the user's Profile folder.
    /// </summary>
    public partial class Profile
    {
        /// <summary>
        /// Combined with Constants.Paths.ProfilePath in FilePath, so Save, Load and Exist all use
        /// the same file.
        /// </summary>
        public const string FILE_NAME = "profile.sfdp";
        /// <summary>
        /// The instance ValidateName cuts a trimmed name to this many characters; the static check
        /// rejects anything longer.
        /// </summary>
        public const int NAME_MAX_LENGTH = 24;
        /// <summary>
        /// This is the first string written; Read throws InvalidDataException when a stream does
        /// not start with it.
        /// </summary>
        private const string FILE_HEADER = "SFDP1";

        public static Profile Player1Profile;

        public string Name;
        public Player.GenderType Gender;
        /// <summary>
        /// Indexed by equipment layer. ValidateProfileIntegrity nulls any item whose own
        /// EquipmentLayer differs from its index.
        /// </summary>
        public Item[] EquippedItems;
        /// <summary>
        /// Each layer holds three colour strings. The inner index is the colour level that
        /// ValidateProfileIntegrity checks against the item's palette.
        /// </summary>
        public string[][] EquippedItemsColors;

        private ProfileScriptBridge m_scriptBridge;

        /// <summary>
        /// Starts with every layer empty and every colour "". Only the skin layer is filled, with
        /// "Normal", which stays null if Items has not loaded that ID.
        /// </summary>
        public Profile()
        {
            this.Name = "Player";
            this.Gender = Player.GenderType.Male;
            this.EquippedItems = new Item[Equipment.TOTAL_LAYERS];
            this.EquippedItemsColors = new string[Equipment.TOTAL_LAYERS][];
            for (int i = 0; i < this.EquippedItemsColors.Length; i++)
            {
                this.EquippedItemsColors[i] = new string[] { "", "", "" };
            }
            this.EquippedItems[Equipment.LAYER.L0_SKIN] = Items.GetItem("Normal");
        }

        /// <summary>
        /// The gender the selectable items must fit
        /// </summary>
        public Player.GenderType GenderItems
        {
            get { return this.Gender; }
        }

        /// <summary>
        /// Created on the first read and cached until Dispose releases it.
        /// </summary>
        public SFDGameScriptInterface.IProfile ScriptBridge
        {
            get
            {
                if (m_scriptBridge == null)
                {
                    m_scriptBridge = new ProfileScriptBridge(this);
                }
                return m_scriptBridge;
            }
        }

        #region Items

        /// <summary>
        /// Equips the item with the given ID on its layer, with the given first colour
        /// </summary>
        public void EquipItem(string itemID, string color)
        {
            // An unknown or empty ID returns null, so the profile is left unchanged.
            Item item = Items.GetItem(itemID);
            if (item == null)
            {
                return;
            }
            // The item goes to its own layer and replaces whatever was there. Colour levels 2 and
            // 3 are reset to "" for ValidateProfileIntegrity to fill from the palette later.
            this.EquippedItems[item.EquipmentLayer] = item;
            this.EquippedItemsColors[item.EquipmentLayer] = new string[] { color, "", "" };
        }

        /// <summary>
        /// Swaps each equipped item for the variant of the profile's gender
        /// </summary>
        public void UpdateItemsBasedOnGender()
        {
            for (int i = 0; i < this.EquippedItems.Length; i++)
            {
                // GetItemForGender returns null for null, so empty layers stay empty. An item with
                // no variant for the gender is kept as it is.
                this.EquippedItems[i] = Items.GetItemForGender(this.EquippedItems[i], this.Gender);
            }
        }

        /// <summary>
        /// Makes the profile usable: items on their own layers and of the right gender, colours from the items' palettes, a skin, and optionally a valid name
        /// </summary>
        public void ValidateProfileIntegrity(bool validateName)
        {
            // Brings the array to exactly TOTAL_LAYERS entries, keeping the leading items. A
            // shorter array is padded with nulls and a longer one is cut.
            if (this.EquippedItems == null || this.EquippedItems.Length != Equipment.TOTAL_LAYERS)
            {
                Item[] items = new Item[Equipment.TOTAL_LAYERS];
                if (this.EquippedItems != null)
                {
                    Array.Copy(this.EquippedItems, items, Math.Min(items.Length, this.EquippedItems.Length));
                }
                this.EquippedItems = items;
            }
            // Removes items stored on a layer other than their own, so that every later step can
            // index by layer.
            for (int i = 0; i < this.EquippedItems.Length; i++)
            {
                if (this.EquippedItems[i] != null && this.EquippedItems[i].EquipmentLayer != i)
                {
                    this.EquippedItems[i] = null;
                }
            }
            // The gender swap runs after the layer check, so a swapped variant never lands on a
            // foreign layer.
            UpdateItemsBasedOnGender();
            // The skin layer must not be empty. If "Normal" is not loaded, GetItem gives null and
            // the skin stays empty.
            if (this.EquippedItems[Equipment.LAYER.L0_SKIN] == null)
            {
                this.EquippedItems[Equipment.LAYER.L0_SKIN] = Items.GetItemForGender(Items.GetItem("Normal"), this.Gender);
            }

            // A stored colour is kept when the palette has no colours at that level, or when the
            // palette lists it. Otherwise it becomes the level's first colour. Null becomes "".
            // For example, with level 0 colours {A, B} and "C" stored, the colour becomes
            // GetFirstColorFromLevel(0). Empty layers keep their colours unchecked.
            for (int i = 0; i < this.EquippedItemsColors.Length; i++)
            {
                Item item = this.EquippedItems[i];
                ColorPalette palette = item != null ? item.GetColorPalette() : null;
                for (int j = 0; j < 3; j++)
                {
                    string color = this.EquippedItemsColors[i][j] ?? "";
                    if (palette != null && palette.Colors[j].Count > 0 && !palette.Colors[j].Contains(color))
                    {
                        color = palette.GetFirstColorFromLevel(j);
                    }
                    this.EquippedItemsColors[i][j] = color;
                }
            }

            if (validateName)
            {
                ValidateName();
            }
        }

        #endregion

        #region Name

        /// <summary>
        /// Replaces an invalid name with a valid one
        /// </summary>
        public void ValidateName()
        {
            // Trims, cuts to NAME_MAX_LENGTH, then runs the static check and resets to "Player" on
            // any error. For example, "  Bob  " becomes "Bob", and a 30-character name keeps its
            // first 24 characters. Warnings are ignored.
            string warning, error;
            if (this.Name != null)
            {
                this.Name = this.Name.Trim();
                if (this.Name.Length > NAME_MAX_LENGTH)
                {
                    this.Name = this.Name.Substring(0, NAME_MAX_LENGTH);
                }
            }
            if (!ValidateName(this.Name, out warning, out error))
            {
                this.Name = "Player";
            }
        }

        /// <summary>
        /// Checks a name: not empty, at most NAME_MAX_LENGTH characters, no control characters
        /// </summary>
        public static bool ValidateName(string name, out string warning, out string error)
        {
            // Checks run in order: null, empty or whitespace-only, then length over
            // NAME_MAX_LENGTH on the untrimmed name, then control characters. The first failure
            // sets a localised error and returns false.
            warning = "";
            error = "";
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
            {
                error = LanguageHelper.GetText("menu.profile.error.nameEmpty");
                return false;
            }
            if (name.Length > NAME_MAX_LENGTH)
            {
                error = LanguageHelper.GetText("menu.profile.error.nameTooLong", NAME_MAX_LENGTH);
                return false;
            }
            foreach (char c in name)
            {
                if (char.IsControl(c))
                {
                    error = LanguageHelper.GetText("menu.profile.error.nameInvalid");
                    return false;
                }
            }
            // Leading or trailing spaces only produce a warning; the name still counts as valid.
            if (name != name.Trim())
            {
                warning = LanguageHelper.GetText("menu.profile.warning.nameSpaces");
            }
            return true;
        }

        #endregion

        #region Copy and storage

        /// <summary>
        /// Items are shared by reference, while each layer's colour array is cloned, so editing the
        /// copy's colours leaves this profile untouched. The copy gets its own script bridge on
        /// first use.
        /// </summary>
        public Profile Copy()
        {
            Profile copy = new Profile();
            copy.Name = this.Name;
            copy.Gender = this.Gender;
            for (int i = 0; i < Equipment.TOTAL_LAYERS; i++)
            {
                copy.EquippedItems[i] = this.EquippedItems[i];
                copy.EquippedItemsColors[i] = (string[])this.EquippedItemsColors[i].Clone();
            }
            return copy;
        }

        /// <summary>
        /// Calls the instance Copy, so the profile must not be null.
        /// </summary>
        public static Profile Copy(Profile profile)
        {
            return profile.Copy();
        }

        /// <summary>
        /// Writes exactly TOTAL_LAYERS layers of one ID and three colours, so both arrays must hold
        /// at least that many entries. Empty layers and null strings are written as "".
        /// </summary>
        private void Write(BinaryWriter writer)
        {
            writer.Write(FILE_HEADER);
            writer.Write(this.Name ?? "");
            writer.Write(this.Gender == Player.GenderType.Female);
            for (int i = 0; i < Equipment.TOTAL_LAYERS; i++)
            {
                writer.Write(this.EquippedItems[i] != null ? this.EquippedItems[i].ID : "");
                for (int j = 0; j < 3; j++)
                {
                    writer.Write(this.EquippedItemsColors[i][j] ?? "");
                }
            }
        }

        /// <summary>
        /// Mirrors Write field by field. IDs that are unknown or "" become null items. Colours are
        /// taken as read and are not checked against palettes here.
        /// </summary>
        private static Profile Read(BinaryReader reader)
        {
            if (reader.ReadString() != FILE_HEADER)
            {
                throw new InvalidDataException("Error: Not a profile");
            }
            Profile profile = new Profile();
            profile.Name = reader.ReadString();
            profile.Gender = reader.ReadBoolean() ? Player.GenderType.Female : Player.GenderType.Male;
            for (int i = 0; i < Equipment.TOTAL_LAYERS; i++)
            {
                profile.EquippedItems[i] = Items.GetItem(reader.ReadString());
                for (int j = 0; j < 3; j++)
                {
                    profile.EquippedItemsColors[i][j] = reader.ReadString();
                }
            }
            return profile;
        }

        private static string FilePath
        {
            get { return Path.Combine(Constants.Paths.ProfilePath, FILE_NAME); }
        }

        public static bool Exist()
        {
            return File.Exists(FilePath);
        }

        public static void Save(Profile profile)
        {
            // The folder is created first because FileMode.Create needs it. FileMode.Create also
            // overwrites an existing profile.
            Directory.CreateDirectory(Constants.Paths.ProfilePath);
            using (FileStream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    profile.Write(writer);
                }
            }
        }

        /// <summary>
        /// FileMode.Open throws when the file is missing, so callers use Exist first. A wrong
        /// header throws InvalidDataException from Read.
        /// </summary>
        public static Profile Load()
        {
            using (FileStream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    Profile profile = Read(reader);
                    profile.ValidateProfileIntegrity(true);
                    return profile;
                }
            }
        }

        /// <summary>
        /// The writer is disposed before ToArray so its buffered bytes are in the stream.
        /// MemoryStream.ToArray still works after the stream is closed.
        /// </summary>
        public static string ToBase64(Profile profile)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    profile.Write(writer);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Invalid Base64 throws FormatException. The result is not validated, unlike in Load.
        /// </summary>
        public static Profile FromBase64(string data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(data))))
            {
                return Read(reader);
            }
        }

        #endregion

        /// <summary>
        /// After this, EquippedItems and EquippedItemsColors are null, so Write, Copy and
        /// ValidateProfileIntegrity's colour loop cannot be used on this profile.
        /// </summary>
        public void Dispose()
        {
            if (m_scriptBridge != null)
            {
                m_scriptBridge.Dispose();
                m_scriptBridge = null;
            }
            this.EquippedItems = null;
            this.EquippedItemsColors = null;
        }
    }
}
