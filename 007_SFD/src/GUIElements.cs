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
        public const int BAR_HEIGHT = 12;
        public const int BAR_WIDTH = 192;
        private const int SLOT_WIDTH = 64;
        private const int SLOT_HEIGHT = 48;

        private GameSFD m_game;
        string lblWeaponName = "";
        string lblAmmo = "";
        string lblAmmoMags = "";
        Texture2D m_throwingModeIcon;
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
                    int num = -1;
                    MWeapon mWeapon = null;
                    if (localPlayer.GetCurrentMeleeWeaponInUse().Properties.IsMakeshift)
                    {
                        mWeapon = localPlayer.CurrentMeleeMakeshiftWeapon;
                        num = -1;
                    }
                    else
                    {
                        mWeapon = localPlayer.CurrentMeleeWeapon;
                        num = 0;
                    }
                    if (mWeapon != null)
                    {
                        m_currentWeaponDrawn = num;
                        lblWeaponName = mWeapon.Properties.VisualText.ToUpper();
                        lblAmmo = "";
                        lblAmmoMags = "";
                        return;
                    }
                    break;

                case WeaponItemType.Handgun:
                    RWeapon rWeapon = localPlayer.CurrentHandgunWeapon;
                    if (rWeapon != null)
                    {
                        m_currentWeaponDrawn = 1;
                        lblWeaponName = rWeapon.Properties.VisualText.ToUpper();
                        lblAmmo = rWeapon.CurrentRoundsInWeapon.ToString();
                        lblAmmoMags = ((rWeapon.Properties.MaxCarriedSpareMags == 0) ? "-" : rWeapon.CurrentSpareMags.ToString());
                        return;
                    }
                    break;

                case WeaponItemType.Rifle:
                    RWeapon rWeapon2 = localPlayer.CurrentRifleWeapon;
                    if (rWeapon2 != null)
                    {
                        m_currentWeaponDrawn = 2;
                        lblWeaponName = rWeapon2.Properties.VisualText.ToUpper();
                        lblAmmo = rWeapon2.CurrentRoundsInWeapon.ToString();
                        lblAmmoMags = ((rWeapon2.Properties.MaxCarriedSpareMags == 0) ? "-" : rWeapon2.CurrentSpareMags.ToString());
                        return;
                    }
                    break;

                case WeaponItemType.Thrown:
                    TWeapon tWeapon = localPlayer.CurrentThrownWeapon;
                    if (tWeapon != null)
                    {
                        m_currentWeaponDrawn = 3;
                        lblWeaponName = tWeapon.Properties.VisualText.ToUpper();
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
            Color xB = Constants.COLORS.MENU_BLACK_ALPHA;
            Color c = new Color(128, 128, 128, 128);
            Color color = new Color(Constants.COLORS.LIFE_BAR.R / 2, Constants.COLORS.LIFE_BAR.G / 2, Constants.COLORS.LIFE_BAR.B / 2, 128);
            SpriteFont font = Constants.Font1;
            float num = (float)(GameSFD.WIDTH - 66 * 5 - 8);
            for (int i = 0; i < 5; i++)
            {
                Vector2 v = new Vector2(num + (float)(i * 66), 10f);
                Color color2 = xB;
                if (this.m_currentWeaponDrawn == i)
                {
                    color2 = c;
                }
                spriteBatch.Draw(Constants.WhitePixel, new Rectangle((int)v.X, (int)v.Y, 64, 48), color2);
                DrawWithOutline((i + 1).ToString(), new Vector2(v.X, v.Y - 8f), spriteBatch, c);
            }
            spriteBatch.End();
            GameSFD.Handle.StartSpriteBatchCustomEffect(spriteBatch, 1f);
            for (int j = 0; j < 5; j++)
            {
                Texture2D texture2D = null;
                int num2 = j;
                switch (num2)
                {
                    case 0:
                        {
                            MWeapon cMeleeWeapon = me.CurrentMeleeWeapon;
                            if (cMeleeWeapon != null)
                            {
                                texture2D = cMeleeWeapon.Visuals.Model;
                            }
                            break;
                        }
                    case 1:
                        {
                            RWeapon cHandgunWeapon = me.CurrentHandgunWeapon;
                            if (cHandgunWeapon != null)
                            {
                                texture2D = cHandgunWeapon.Visuals.Model;
                            }
                            break;
                        }
                    case 2:
                        {
                            RWeapon cRifleWeapon = me.CurrentRifleWeapon;
                            if (cRifleWeapon != null)
                            {
                                texture2D = cRifleWeapon.Visuals.Model;
                            }
                            break;
                        }
                    case 3:
                        {
                            TWeapon cThrownWeapon = me.CurrentThrownWeapon;
                            if (cThrownWeapon != null)
                            {
                                texture2D = cThrownWeapon.Visuals.Model;
                            }
                            break;
                        }
                    case 4:
                        {
                            PItem cPowerupItem = me.CurrentPowerupItem;
                            if (cPowerupItem != null)
                            {
                                texture2D = cPowerupItem.Visuals.Model;
                            }
                            break;
                        }
                }
                Vector2 vector = new Vector2(num + (float)(j * 66), 10f);
                if (texture2D != null)
                {
                    Vector2 position = new Vector2(vector.X + 32f, vector.Y + 24f);
                    Vector2 origin = new Vector2((float)(texture2D.Width / 2), (float)(texture2D.Height / 2));
                    spriteBatch.Draw(texture2D, position, null, Color.Gray, 0f, origin, 2f, SpriteEffects.None, 0f);
                }
            }
            spriteBatch.End();
            m_game.StartSpriteBatch(spriteBatch);
            Color color3 = Color.Magenta;
            int num3 = 0;
            DrawWithOutline("LIFE", new Vector2(10f, 4f), spriteBatch, color);
            color3 = ((me.Health.TimeSinceLastModified <= 50f) ? Color.White : color);
            num3 = (int)(192f * me.Health.Fullness);
            if (num3 > 0)
            {
                Rectangle destinationRectangle = new Rectangle(10, 24, num3, 12);
                spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, color3);
            }
            if (num3 < 192)
            {
                Rectangle destinationRectangle = new Rectangle(10 + num3, 24, 192 - num3, 12);
                spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, xB);
            }
            spriteBatch.Draw(Constants.WhitePixel, new Rectangle(10, 24, 192, 2), new Color(32, 32, 32, 32));
            spriteBatch.Draw(Constants.WhitePixel, new Rectangle(10, 24, 2, 12), new Color(32, 32, 32, 32));
            color3 = c;
            num3 = (int)(192f * me.Energy.Fullness);
            DrawWithOutline("ENERGY", new Vector2(10f, 32f), spriteBatch, c);
            if (num3 > 0)
            {
                Rectangle destinationRectangle = new Rectangle(10, 52, num3, 12);
                spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, color3);
            }
            if (num3 < 192)
            {
                Rectangle destinationRectangle = new Rectangle(10 + num3, 52, 192 - num3, 12);
                spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, xB);
            }
            spriteBatch.Draw(Constants.WhitePixel, new Rectangle(10, 52, 192, 2), new Color(32, 32, 32, 32));
            spriteBatch.Draw(Constants.WhitePixel, new Rectangle(10, 52, 2, 12), new Color(32, 32, 32, 32));
            string text = this.lblWeaponName.Replace("_", " ");
            DrawWithOutline(text, new Vector2((float)(GameSFD.WIDTH - 12) - Constants.MeasureString(font, this.lblWeaponName).X, 60f), spriteBatch, c);
            if (me.CurrentWeaponDrawn == WeaponItemType.Melee)
            {
                int num4 = GameSFD.WIDTH - 192 - 12;
                int num5 = 80;
                MWeapon currentMeleeWeaponInUse = me.GetCurrentMeleeWeaponInUse();
                if (currentMeleeWeaponInUse.Properties.WeaponID != 7)
                {
                    color3 = ((currentMeleeWeaponInUse.Durability.TimeSinceLastModified <= 50f) ? Color.White : color);
                    num3 = (int)(192f * currentMeleeWeaponInUse.Durability.Fullness);
                    if (num3 > 0)
                    {
                        Rectangle destinationRectangle = new Rectangle(num4, num5, num3, 12);
                        spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, color3);
                    }
                    if (num3 < 192)
                    {
                        Rectangle destinationRectangle = new Rectangle(num4 + num3, num5, 192 - num3, 12);
                        spriteBatch.Draw(Constants.WhitePixel, destinationRectangle, xB);
                    }
                    spriteBatch.Draw(Constants.WhitePixel, new Rectangle(num4, num5, 192, 2), new Color(32, 32, 32, 32));
                    spriteBatch.Draw(Constants.WhitePixel, new Rectangle(num4, num5, 2, 12), new Color(32, 32, 32, 32));
                }
            }
            if (this.lblAmmo == "")
            {
                text = "";
            }
            else
            {
                text = this.lblAmmo + " | " + this.lblAmmoMags;
            }
            DrawWithOutline(text, new Vector2((float)(GameSFD.WIDTH - 12) - Constants.MeasureString(font, text).X, 80f), spriteBatch, c);
            if (me.InThrowingMode)
            {
                int left = GameSFD.WIDTH - 64;
                int top = 100;
                Rectangle destinationRectangle = new Rectangle(left, top, 64, 32);
                spriteBatch.Draw(this.m_throwingModeIcon, destinationRectangle, c);
            }
        }

        private void DrawWithOutline(string text, Vector2 pos, SpriteBatch spriteBatch, Color color)
        {
            Constants.DrawString(spriteBatch, Constants.Font1, text, pos, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0);
        }
    }
}
