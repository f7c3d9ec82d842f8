/*
 * Holds the fixed identity of a weapon type and the names of the animations used while it is held.
 * WeaponBaseProperties is set only through its constructor, which also looks up a localized
 * display text. WeaponBaseVisuals is a plain settable set of animation names.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WeaponBaseProperties
    {
        public WeaponCategory Category { get; private set; }
        public bool IsMakeshift { get; private set; }
        public string VisualText { get; private set; }
        public string WeaponNameID { get; private set; }
        public short WeaponID { get; private set; }
        public string ModelID { get; private set; }
        public bool SpawnsInSheath { get; private set; }
        
        public WeaponBaseProperties(string name, short weaponID, string modelID, bool spawnsInSheath, WeaponCategory category, bool isMakeshift)
        {
            WeaponNameID = name;
            WeaponID = weaponID;
            ModelID = modelID;
            SpawnsInSheath = spawnsInSheath;
            this.Category = category;
            this.IsMakeshift = isMakeshift;

            // The display text comes from the language key items.<name>, so a name X gives
            // items.X. For weapon IDs -1, 22 and 7 no lookup is made and VisualText stays null.
            if (weaponID != -1 && weaponID != 22 && weaponID != 7)
            {
                VisualText = LanguageHelper.GetText(string.Format("items.{0}", name));
            }
        }
    }

    public class WeaponBaseVisuals
    {
        public string AnimToggleThrowingMode { get; set; }
        public string AnimDraw { get; set; }
        public string AnimRunUpper { get; set; }
        public string AnimWalkUpper { get; set; }
        public string AnimStaggerUpper { get; set; }
        public string AnimKickUpper { get; set; }
        public string AnimJumpUpper { get; set; }
        public string AnimJumpUpperFalling { get; set; }
        public string AnimJumpKickUpper { get; set; }
        public string AnimFullLand { get; set; }
        public string AnimCrouchUpper { get; set; }
        public string AnimIdleUpper { get; set; }
        public string AnimReloadUpper { get; set; }
        public string AnimFullJumpAttack { get; set; }
    }
}
