/*
 * Builds and draws the in-game heads-up display for the local player. Update runs each frame and
 * turns the weapon the player holds, or has queued, into a highlighted slot index and upper-cased
 * name and ammo labels, which DrawNE later reads. DrawNE draws five inventory slots at the top
 * right, life and energy bars at the top left, a durability bar for melee weapons, the weapon and
 * ammo text, and a throwing-mode icon. Load fetches that icon's texture, so it has to run before
 * DrawNE draws the icon.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;
using SFD.Tiles;
using SFD.GUI;
using Microsoft.Xna.Framework.Input;
namespace SFD
{
    public class GUIElements
    {
        public const int PANEL_HEIGHT = 128;
        /// <summary>
        /// These bar size constants give the same 12 by 192 pixel size that DrawNE writes out as
        /// literals, so changing them alone does not resize the bars.
        /// </summary>
        public const int BAR_HEIGHT = 12;
        public const int BAR_WIDTH = 192;
        private const int SLOT_WIDTH = 64;
        private const int SLOT_HEIGHT = 48;

        private GameSFD m_game;
        /// <summary>
        /// The labels are filled by Update and read by DrawNE; lblAmmo is empty for melee weapons
        /// and for no weapon, which makes DrawNE leave the ammo line blank.
        /// </summary>
        string lblWeaponName = "";
        string lblAmmo = "";
        string lblAmmoMags = "";
        Texture2D m_throwingModeIcon;
        /// <summary>
        /// Slot to highlight in DrawNE: 0 melee, 1 handgun, 2 rifle, 3 thrown, and -1 for a
        /// makeshift melee weapon or nothing; Update never sets 4, so the powerup slot is never
        /// highlighted.
        /// </summary>
        int m_currentWeaponDrawn;
        Rectangle panel;

        public GUIElements(GameSFD game)
        {
            m_game = game;
        }

        internal void Dispose()
        {
        }

        public void Load(GameSFD game)
        {
            m_throwingModeIcon = Textures.GetTexture("ThrowingMode");
        }

        public void PositionElements()
        {
            panel = new Rectangle(0, 0, GameSFD.WIDTH, PANEL_HEIGHT);
        }

        /// <summary>
        /// Returns without touching the labels when there is no player. A queued weapon type wins
        /// over the drawn one, so the labels already follow a queued switch.
        /// </summary>
        public void Update(float elapsedGameTime, Player localPlayer)
        {
            if (localPlayer == null)
            {
                return;
            }
            WeaponItemType weaponTypeInUse = localPlayer.CurrentWeaponDrawn;
            if (localPlayer.CurrentWeaponQueued != WeaponItemType.NONE)
            {
                weaponTypeInUse = localPlayer.CurrentWeaponQueued;
            }
            switch (weaponTypeInUse)
            {
                case WeaponItemType.Melee:
                    // A makeshift melee weapon keeps slot -1, so no slot is highlighted even
                    // though its name is shown.
                    int weaponSlot = -1;
                    MWeapon mWeapon = null;
                    if (localPlayer.GetCurrentMeleeWeaponInUse().Properties.IsMakeshift)
                    {
                        mWeapon = localPlayer.CurrentMeleeMakeshiftWeapon;
                        weaponSlot = -1;
                    }
                    else
                    {
                        mWeapon = localPlayer.CurrentMeleeWeapon;
                        weaponSlot = 0;
                    }
                    // If the weapon for the chosen type is null, the case breaks out and the
                    // labels keep their values from the previous call; only the default case
                    // clears them.
                    if (mWeapon != null)
                    {
                        m_currentWeaponDrawn = weaponSlot;
                        lblWeaponName = mWeapon.Properties.VisualText.ToUpper();
                        lblAmmo = "";
                        lblAmmoMags = "";
                        return;
                    }
                    break;

                case WeaponItemType.Handgun:
                    RWeapon handgunWeapon = localPlayer.CurrentHandgunWeapon;
                    if (handgunWeapon != null)
                    {
                        m_currentWeaponDrawn = 1;
                        lblWeaponName = handgunWeapon.Properties.VisualText.ToUpper();
                        lblAmmo = handgunWeapon.CurrentRoundsInWeapon.ToString();
                        // A weapon whose properties allow no spare magazines shows "-" instead of
                        // a spare count.
                        lblAmmoMags = ((handgunWeapon.Properties.MaxCarriedSpareMags == 0) ? "-" : handgunWeapon.CurrentSpareMags.ToString());
                        return;
                    }
                    break;

                case WeaponItemType.Rifle:
                    RWeapon rifleWeapon = localPlayer.CurrentRifleWeapon;
                    if (rifleWeapon != null)
                    {
                        m_currentWeaponDrawn = 2;
                        lblWeaponName = rifleWeapon.Properties.VisualText.ToUpper();
                        lblAmmo = rifleWeapon.CurrentRoundsInWeapon.ToString();
                        lblAmmoMags = ((rifleWeapon.Properties.MaxCarriedSpareMags == 0) ? "-" : rifleWeapon.CurrentSpareMags.ToString());
                        return;
                    }
                    break;

                case WeaponItemType.Thrown:
                    TWeapon tWeapon = localPlayer.CurrentThrownWeapon;
                    if (tWeapon != null)
                    {
                        m_currentWeaponDrawn = 3;
                        lblWeaponName = tWeapon.Properties.VisualText.ToUpper();
                        // A thrown weapon always shows one in hand and the rest as spares: with 3
                        // throwables left the line reads "1 | 2".
                        lblAmmo = "1";
                        lblAmmoMags = (tWeapon.NumberOfThrowablesLeft-1).ToString();
                        return;
                    }
                    break;

                default:
                    m_currentWeaponDrawn = -1;
                    lblWeaponName = "";
                    lblAmmo = "";
                    lblAmmoMags = "";
                    break;
            }
           
            
        }

        /// <summary>
        /// Expects spriteBatch to be begun already, because it ends and restarts the batch twice.
        /// On a full draw it leaves the batch begun through m_game.StartSpriteBatch, and on an
        /// early return the batch is left as it was passed in, so the caller ends it either way.
        /// </summary>
        public void DrawNE(SpriteBatch spriteBatch, Player me)
        {
            if (me == null)
            {
                return;
            }
            if (GameSFD.GUIMode == ShowGUIMode.HideAll)
            {
                return;
            }
            if (GameMenu.GameMenuPanelActive)
            {
                return;
            }
            if (me.IsDead || me.IsRemoved)
            {
                return;
            }
            Color backgroundColor = Constants.COLORS.MENU_BLACK_ALPHA;
            Color foregroundColor = new Color(128, 128, 128, 128);
            // Life bar color at half brightness with alpha 128, for a translucent bar.
            Color barColor = new Color(Constants.COLORS.LIFE_BAR.R / 2, Constants.COLORS.LIFE_BAR.G / 2, Constants.COLORS.LIFE_BAR.B / 2, 128);
            SpriteFont font = Constants.Font1;
            // Five 64 pixel slots with a 66 pixel stride (2 pixel gaps) end 10 pixels from the
            // right edge: for a width of 800 they start at x 462, and the last slot ends at 790.
            float slotsStartX = (float)(GameSFD.WIDTH - 66 * 5 - 8);
            for (int i = 0; i < 5; i++)
            {
                Vector2 slotPosition = new Vector2(slotsStartX + (float)(i * 66), 10f);
                Color slotColor = backgroundColor;
                if (this.m_currentWeaponDrawn == i)
                {
                    slotColor = foregroundColor;
                }
                spriteBatch.Draw(Constants.WhitePixel, new Rectangle((int)slotPosition.X, (int)slotPosition.Y, 64, 48), slotColor);
                // The slot number is drawn 8 pixels above its box.
                DrawWithOutline((i + 1).ToString(), new Vector2(slotPosition.X, slotPosition.Y - 8f), spriteBatch, foregroundColor);
            }
            // The slot backgrounds are drawn in the current batch. The item models need the
            // custom-effect batch, so the batch is ended and restarted before the second loop.
            spriteBatch.End();
            GameSFD.Handle.StartSpriteBatchCustomEffect(spriteBatch, 1f);
            for (int j = 0; j < 5; j++)
            {
                Texture2D itemTexture = null;
                int slotIndex = j;
                switch (slotIndex)
                {
                    case 0:
                        {
                            MWeapon cMeleeWeapon = me.CurrentMeleeWeapon;
                            if (cMeleeWeapon != null)
                            {
                                itemTexture = cMeleeWeapon.Visuals.Model;
                            }
                            break;
                        }
                    case 1:
                        {
                            RWeapon cHandgunWeapon = me.CurrentHandgunWeapon;
                            if (cHandgunWeapon != null)
                            {
                                itemTexture = cHandgunWeapon.Visuals.Model;
                            }
                            break;
                        }
                    case 2:
                        {
                            RWeapon cRifleWeapon = me.CurrentRifleWeapon;
                            if (cRifleWeapon != null)
                            {
                                itemTexture = cRifleWeapon.Visuals.Model;
                            }
                            break;
                        }
                    case 3:
                        {
                            TWeapon cThrownWeapon = me.CurrentThrownWeapon;
                            if (cThrownWeapon != null)
                            {
                                itemTexture = cThrownWeapon.Visuals.Model;
                            }
                            break;
                        }
                    case 4:
                        {
                            PItem cPowerupItem = me.CurrentPowerupItem;
                            if (cPowerupItem != null)
                            {
                                itemTexture = cPowerupItem.Visuals.Model;
                            }
                            break;
                        }
                }
                Vector2 slotPosition = new Vector2(slotsStartX + (float)(j * 66), 10f);
                if (itemTexture != null)
                {
                    // (32, 24) is the slot's center, and an origin at the texture's middle with
                    // scale 2 centers the doubled model on that point.
                    Vector2 position = new Vector2(slotPosition.X + 32f, slotPosition.Y + 24f);
                    Vector2 origin = new Vector2((float)(itemTexture.Width / 2), (float)(itemTexture.Height / 2));
                    spriteBatch.Draw(itemTexture, position, null, Color.Gray, 0f, origin, 2f, SpriteEffects.None, 0f);
                }
            }
            // Switch back to the normal batch for the bars and the text.
            spriteBatch.End();
            m_game.StartSpriteBatch(spriteBatch);
            Color fillColor = Color.Magenta;
            int fillWidth = 0;
            DrawWithOutline("LIFE", new Vector2(10f, 4f), spriteBatch, barColor);
            // The life fill turns white while the health's TimeSinceLastModified is 50 or less.
            fillColor = ((me.Health.TimeSinceLastModified <= 50f) ? Color.White : barColor);
            // Fill width is Fullness of the 192 pixel bar, truncated. At 0.5 the first 96 pixels
            // are filled and the other 96 are drawn in the background color; the two ifs skip
            // zero-width rectangles when the bar is empty or full.
            fillWidth = (int)(192f * me.Health.Fullness);
            if (fillWidth > 0)
            {
                Rectangle destinationRectangle = new Rectangle(10, 24, fillWidth, 12);
                spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, fillColor);
            }
            if (fillWidth < 192)
            {
                Rectangle destinationRectangle = new Rectangle(10 + fillWidth, 24, 192 - fillWidth, 12);
                spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, backgroundColor);
            }
            // Two dark 2 pixel strips along the top and left edges lie over both the fill and the
            // background, giving the bar an inset edge.
            spriteBatch.Draw(Constants.WhitePixel, new Rectangle(10, 24, 192, 2), new Color(32, 32, 32, 32));
            spriteBatch.Draw(Constants.WhitePixel, new Rectangle(10, 24, 2, 12), new Color(32, 32, 32, 32));
            fillColor = foregroundColor;
            // The energy bar uses the same layout 28 pixels lower, always in the gray foreground
            // color and with no flash.
            fillWidth = (int)(192f * me.Energy.Fullness);
            DrawWithOutline("ENERGY", new Vector2(10f, 32f), spriteBatch, foregroundColor);
            if (fillWidth > 0)
            {
                Rectangle destinationRectangle = new Rectangle(10, 52, fillWidth, 12);
                spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, fillColor);
            }
            if (fillWidth < 192)
            {
                Rectangle destinationRectangle = new Rectangle(10 + fillWidth, 52, 192 - fillWidth, 12);
                spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, backgroundColor);
            }
            spriteBatch.Draw(Constants.WhitePixel, new Rectangle(10, 52, 192, 2), new Color(32, 32, 32, 32));
            spriteBatch.Draw(Constants.WhitePixel, new Rectangle(10, 52, 2, 12), new Color(32, 32, 32, 32));
            // Underscores in the name are shown as spaces, and the text is right-aligned to end 12
            // pixels from the right edge.
            string text = this.lblWeaponName.Replace("_", " ");
            DrawWithOutline(text, new Vector2((float)(GameSFD.WIDTH - 12) - Constants.MeasureString(font, this.lblWeaponName).X, 60f), spriteBatch, foregroundColor);
            // Reads CurrentWeaponDrawn rather than the queued type. The bar sits at y 80 with the
            // same 12 pixel right margin as the text and shares that row with the ammo text, which
            // is empty for melee.
            if (me.CurrentWeaponDrawn == WeaponItemType.Melee)
            {
                int durabilityBarX = GameSFD.WIDTH - 192 - 12;
                int durabilityBarY = 80;
                MWeapon currentMeleeWeaponInUse = me.GetCurrentMeleeWeaponInUse();
                // No durability bar is drawn for the weapon whose WeaponID is 7; other weapons use
                // the same fill, flash and edge rules as the life bar.
                if (currentMeleeWeaponInUse.Properties.WeaponID != 7)
                {
                    fillColor = ((currentMeleeWeaponInUse.Durability.TimeSinceLastModified <= 50f) ? Color.White : barColor);
                    fillWidth = (int)(192f * currentMeleeWeaponInUse.Durability.Fullness);
                    if (fillWidth > 0)
                    {
                        Rectangle destinationRectangle = new Rectangle(durabilityBarX, durabilityBarY, fillWidth, 12);
                        spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, fillColor);
                    }
                    if (fillWidth < 192)
                    {
                        Rectangle destinationRectangle = new Rectangle(durabilityBarX + fillWidth, durabilityBarY, 192 - fillWidth, 12);
                        spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, backgroundColor);
                    }
                    spriteBatch.Draw(Constants.WhitePixel, new Rectangle(durabilityBarX, durabilityBarY, 192, 2), new Color(32, 32, 32, 32));
                    spriteBatch.Draw(Constants.WhitePixel, new Rectangle(durabilityBarX, durabilityBarY, 2, 12), new Color(32, 32, 32, 32));
                }
            }
            // An empty ammo label gives an empty line; otherwise the line reads rounds then
            // spares, such as "12 | 3".
            if (this.lblAmmo == "")
            {
                text = "";
            }
            else
            {
                text = this.lblAmmo + " | " + this.lblAmmoMags;
            }
            DrawWithOutline(text, new Vector2((float)(GameSFD.WIDTH - 12) - Constants.MeasureString(font, text).X, 80f), spriteBatch, foregroundColor);
            // The throwing-mode icon is drawn 64 by 32, flush with the right edge, using the
            // texture fetched in Load.
            if (me.InThrowingMode)
            {
                int left = GameSFD.WIDTH - 64;
                int top = 100;
                Rectangle destinationRectangle = new Rectangle(left, top, 64, 32);
                spriteBatch.Draw(this.m_throwingModeIcon, destinationRectangle, foregroundColor);
            }
        }

        /// <summary>
        /// Draws the text with Font1 at scale 1, with no rotation, at the given top-left position.
        /// </summary>
        private void DrawWithOutline(string text, Vector2 pos, SpriteBatch spriteBatch, Color color)
        {
            Constants.DrawString(spriteBatch, Constants.Font1, text, pos, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0);
        }
    }
}
