/*
 * Base for ranged weapons whose ammunition is tracked in three counts: spare magazines, loaded
 * magazines not yet opened, and rounds left in the open magazine. Behaviour and appearance come
 * from an RWeaponProperties and RWeaponVisuals pair supplied through SetPropertiesAndVisuals. On
 * non-client owners, Reload moves one spare magazine into the weapon and ConsumeAmmoFromFire takes
 * one round, opening a loaded magazine when the open one is empty; clients skip both. On
 * non-server owners, OnRecoilEvent plays the shell, blast sound and muzzle effect. DrawLazer
 * renders the beam and dot, and empty virtual hooks let subclasses react to shots and animations.
 */
using System;
using System.Linq;
using SFD.Effects;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    //A RegularWeapon can be setup with the visuals and otherproperties as needed by settings the internal Properties and Visuals
    public abstract class RWeapon : WeaponThrowableMissile
    {
        /// <summary>
        /// Mutable argument object passed to BeforeCreateProjectile, so an override can change the
        /// shot's position or direction, mark it Handled or set FireResult. The constructor starts
        /// it with zero vectors, no player, Handled false and FireResult true.
        /// </summary>
        public class BeforeCreateProjectileArgs
        {
            public GameWorld GameWorld { get; private set; }
            public Vector2 WorldPosition { get; set; }
            public Vector2 Direction { get; set; }
            public Vector2 TunnelingWorldPosition { get; set; }
            public bool Handled { get; set; }
            public bool FireResult { get; set; }
            public Player Player { get; set; }

            public BeforeCreateProjectileArgs(GameWorld gameWorld)
            {
                GameWorld = gameWorld;
                WorldPosition = Vector2.Zero;
                Direction = Vector2.Zero;
                TunnelingWorldPosition = Vector2.Zero;
                Handled = false;
                FireResult = true;
                Player = null;
            }
        }

        public RWeaponProperties Properties { get; private set; }
        public RWeaponVisuals Visuals { get; private set; }

        public ushort MaxRoundsInWeapon { get { return Properties.MaxRoundsInWeapon; } }
        /// <summary>
        /// Counts each loaded magazine as full and adds what is left in the open one. For example,
        /// 2 loaded mags with MaxRoundsInMag 6 and 3 open rounds give 2*6+3 = 15.
        /// </summary>
        public ushort CurrentRoundsInWeapon { get { return (ushort)(CurrentMagsInWeapon * Properties.MaxRoundsInMag + CurrentRoundsInActiveMag); } }
        /// <summary>
        /// Ratio of loaded rounds to MaxRoundsInWeapon; CanReload and IsFull compare it against 1.
        /// </summary>
        public float LoadFullness { get { return (float)CurrentRoundsInWeapon / (float)MaxRoundsInWeapon; } }
        /// <summary>
        /// Empty only when nothing is loaded and no spare magazines remain.
        /// </summary>
        public bool IsEmpty { get { return (CurrentRoundsInWeapon <= 0 && CurrentSpareMags <= 0); } }
        /// <summary>
        /// Needs an exact 1.0 load ratio and the spare count sitting at MaxCarriedSpareMags.
        /// </summary>
        public bool IsFull { get { return LoadFullness == 1 && CurrentSpareMags == Properties.MaxCarriedSpareMags; } }

        /// <summary>
        /// Ammunition state is split into spare mags carried, full mags loaded but unopened, and
        /// rounds left in the opened mag.
        /// </summary>
        public ushort CurrentSpareMags { get; set; }
        public ushort CurrentMagsInWeapon { get; set; }
        public ushort CurrentRoundsInActiveMag { get; set; }

        /// <summary>
        /// A round is ready if the open mag has rounds or a loaded mag can be opened;
        /// ConsumeAmmoFromFire throws without one.
        /// </summary>
        public bool RoundReady { get { return ((CurrentRoundsInActiveMag > 0) || (CurrentMagsInWeapon > 0)); } }

        public ushort LazerUpgrade { get; set; }

        /// <summary>
        /// Leaves Properties and Visuals unset, so a subclass using this constructor must call
        /// SetPropertiesAndVisuals before anything reads Properties.
        /// </summary>
        public RWeapon()
        {
            LazerUpgrade = 0;
        }

        public RWeapon(RWeaponProperties properties, RWeaponVisuals visuals)
        {
            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Resets spare mags to StartMags and empties the open mag, then loads spares one at a time
        /// until none remain or CanReload reports a full load. The CurrentSpareMags &gt; 0 test
        /// keeps PerformReload(true) from throwing when the InfiniteAmmo cheat lets CanReload pass
        /// with no spares.
        /// </summary>
        protected void SetPropertiesAndVisuals(RWeaponProperties properties, RWeaponVisuals visuals)
        {
            Properties = properties;
            Visuals = visuals;
            CurrentSpareMags = properties.StartMags;
            CurrentRoundsInActiveMag = 0;
            while (CurrentSpareMags > 0 && CanReload()) { PerformReload(true); }
        }

        public abstract RWeapon Copy();

        /// <summary>
        /// Merges a weapon with the same WeaponID into this one. Spare mags are summed and capped
        /// at MaxCarriedSpareMags, so 2 + 3 with a cap of 4 gives 4. The loaded state is copied
        /// only when the other weapon holds more rounds, and its LazerUpgrade is adopted only if
        /// this one has none. A different WeaponID throws.
        /// </summary>
        public void TakeSpareAmmo(Player player, RWeapon wpn)
        {
            if (wpn.Properties.WeaponID != Properties.WeaponID) { throw new System.Exception("Logic Error: RWeapon.TakeSpareAmmo(RWeapon), can't take spare ammo from '" + wpn.Properties.WeaponNameID + "' to '" + Properties.WeaponNameID + "'"); }

            int newTotalMags = CurrentSpareMags + wpn.CurrentSpareMags;
            CurrentSpareMags = (ushort)newTotalMags;

            if (CurrentSpareMags > Properties.MaxCarriedSpareMags) { CurrentSpareMags = (ushort)Properties.MaxCarriedSpareMags; }

            if (CurrentRoundsInWeapon < wpn.CurrentRoundsInWeapon)
            {
                CurrentMagsInWeapon = wpn.CurrentMagsInWeapon;
                CurrentRoundsInActiveMag = wpn.CurrentRoundsInActiveMag;
            }
            
            if (LazerUpgrade == 0) { LazerUpgrade = wpn.LazerUpgrade; }
        }

        /// <summary>
        /// Reload is allowed while the load is below full and either the InfiniteAmmo cheat is on
        /// or a spare mag remains.
        /// </summary>
        public bool CanReload()
        {
            return (LoadFullness < 1 && (Cheat.InfiniteAmmo || (!Cheat.InfiniteAmmo && CurrentSpareMags > 0)));
        }

        /// <summary>
        /// Only non-client owners change ammo; with InfiniteAmmo on, the reload does not use up a
        /// spare mag.
        /// </summary>
        public virtual void Reload(Player player)
        {
            if (player.GameOwner != GameOwnerEnum.Client) { PerformReload(!Cheat.InfiniteAmmo); }
        }

        /// <summary>
        /// Adds one loaded mag and zeroes the open mag, so rounds left in it leave the count. For
        /// example, 3 open rounds and no loaded mags become 1 loaded mag and 0 open. Throws when
        /// draining with no spares, or when MaxMagsInWeapon mags are already loaded.
        /// </summary>
        private void PerformReload(bool drainSpareMags)
        {
            if(CurrentSpareMags <= 0 && drainSpareMags){ throw new System.Exception("Error: Can't reload weapon when there's no spare mags"); }
            if(CurrentMagsInWeapon >= Properties.MaxMagsInWeapon){ throw new System.Exception("Error: Can't reload weapon when it's full"); }
            CurrentRoundsInActiveMag = 0;
            CurrentMagsInWeapon++;
            if(drainSpareMags){ CurrentSpareMags--; }
        }

        /// <summary>
        /// On non-client owners, takes one round and throws if none is ready. An empty open mag is
        /// replaced by opening a loaded one at MaxRoundsInMag and taking a round from it. With
        /// MaxRoundsInMag 6, 2 loaded and 0 open, the state becomes 1 loaded and 5 open, going from
        /// 12 rounds to 11.
        /// </summary>
        public virtual void ConsumeAmmoFromFire(Player player)
        {
            if (player.GameOwner != GameOwnerEnum.Client)
            {
                if (!RoundReady) { throw new System.Exception("Error: Can't fire round when there's no round ready!"); }
                {
                    if (CurrentRoundsInActiveMag > 0)
                    {
                        CurrentRoundsInActiveMag--;
                    }
                    else
                    {
                        CurrentRoundsInActiveMag = Properties.MaxRoundsInMag;
                        CurrentMagsInWeapon--;
                        CurrentRoundsInActiveMag--;
                    }
                }
            }
        }

        public virtual void GrabAmmo(Player player)
        {
           
        }

        /// <summary>
        /// Does nothing by default, so the args keep their constructor defaults unless an override
        /// changes them.
        /// </summary>
        public virtual void BeforeCreateProjectile(BeforeCreateProjectileArgs args)
        {

        }

        /// <summary>
        /// Default recoil handling delegates to OnRecoilEventDefault, which overrides can also call
        /// alongside their own effects.
        /// </summary>
        public virtual void OnRecoilEvent(Player player)
        {
            OnRecoilEventDefault(player);
        }

        /// <summary>
        /// Skipped on the server because it only plays presentation. It spawns a shell when ShellID
        /// is non-empty and EFFECT_LEVEL is at least 3, plays the blast sound at the player's
        /// position, and starts the muzzle effect with the player and MuzzleEffectTextureID.
        /// </summary>
        protected void OnRecoilEventDefault(Player player)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (Properties.ShellID != "" && Constants.EFFECT_LEVEL >= 3)
                {
                    SpawnUnsyncedShell(player, Properties.ShellID);
                }
                SoundHandler.PlaySound(Properties.BlastSoundID, player.Position, player.GameWorld);
                EffectHandler.PlayEffect("MZLED", Vector2.Zero, player.GameWorld, new object[] { player, Properties.MuzzleEffectTextureID });
            }
        }

        /// <summary>
        /// Spawns a casing through CreateLocalTile, 6 units back along the aim direction from the
        /// muzzle and shifted -1 on Y. It is rotated by atan(dy/dx), with X velocity against
        /// LastDirectionX plus random amounts on both axes and random spin.
        /// </summary>
        protected void SpawnUnsyncedShell(Player player, string shellID)
        {
            Vector2 direction;
            Vector2 position;
            player.GetWeaponInformation(Player.WeaponInformationType.MuzzlePosition, out position, out direction);

            position = position - (direction * 6f) + new Vector2(0f, -1);

            // While taking cover, the shell's X is clamped to within 3 units of the player on the
            // facing side: facing right with player X 100, a shell X of 105 becomes 103.
            if (player.TakingCover)
            {
                if (player.LastDirectionX > 0)
                {
                    position.X = Math.Min(position.X, player.Position.X + 3);
                }
                else
                {
                    position.X = Math.Max(position.X, player.Position.X - 3);
                }
            }

            player.GameWorld.CreateLocalTile(shellID, position, (float)Math.Atan(direction.Y / direction.X),
                                                 (short)player.LastDirectionXVisual, new Vector2(-(float)player.LastDirectionX * (2 + Constants.RANDOM.NextFloat(1.0f)), 3 + Constants.RANDOM.NextFloat(1.5f)), Constants.RANDOM.NextFloat(-1, 1));
        }

        /// <summary>
        /// Drops a magazine tile with no rotation or velocity, 6 units behind the muzzle and offset
        /// by (-1.5, -8).
        /// </summary>
        protected void SpawnMagazine(Player player, string magID)
        {
            Vector2 direction;
            Vector2 position;
            player.GetWeaponInformation(Player.WeaponInformationType.MuzzlePosition, out position, out direction);

            player.GameWorld.CreateLocalTile(magID, position - (direction * 6f) + new Vector2(-1.5f, -8), 0,
                                                 (short)player.LastDirectionXVisual, Vector2.Zero, 0f);
        }

        /// <summary>
        /// These reload and animation hooks do nothing by default; subclasses override the ones
        /// they need.
        /// </summary>
        public virtual void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {

        }

        public virtual void OnReloadAnimationFinished(Player player)
        {

        }

        public virtual void OnPostFireAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {

        }

        public virtual void OnPostFireAnimationFinished(Player player)
        {

        }

        public virtual void OnReloadStart(Player player)
        {

        }

        public virtual void OnSetPostFireAction(Player player)
        {

        }

        public virtual void OnSubAnimationEvent(Player player, AnimationEvent animationEvent,  AnimationData animationData, int currentFrameIndex)
        {
        }

        /// <summary>
        /// Draws the beam as one white pixel stretched between the two screen-space endpoints and
        /// rotated to the laser direction, then a brighter square dot at the far end.
        /// </summary>
        public void DrawLazer(SpriteBatch spriteBatch, 
                              Player player,
                              Vector2 worldPos1, 
                              Vector2 worldPos2, 
                              Vector2 lazerDir, 
                              float elapsedMs)
        {
            Vector2 screenPos2 = Camera.ConvertWorldToScreen(worldPos2);
            // Beam thickness is the zoom truncated to an int, with a minimum of 1: zoom 2.6 gives
            // 2 and zoom 0.5 gives 1.
            int lazerHeightScreen = Math.Max((int)Camera.Zoom, 1);

            float lazerAlpha = 0f;
            // The local player's beam is far more opaque (0.3 to 0.5) than other players' (0.05 to
            // 0.15), and the alpha is re-randomised on every call.
            if (player.IsLocal)
            {
                lazerAlpha = Constants.RANDOM.NextFloat(0.3f, 0.5f);
            }
            else
            {
                lazerAlpha = Constants.RANDOM.NextFloat(0.05f, 0.15f);
            }

            Vector2 screenPos1 = Camera.ConvertWorldToScreen(worldPos1);
            var lazerLengthScreen = (screenPos1 - screenPos2).Length();
            float lazerAngle = (float)Math.Atan2(-lazerDir.Y, lazerDir.X);
            // Origin (0.5, 0.5) pivots the pixel about its middle, so drawing it at the midpoint
            // with scale (length, thickness) spans both endpoints.
            spriteBatch.Draw(
                Constants.WhitePixel,
                screenPos1 + ((screenPos2 - screenPos1) * 0.5f),
                null,
                ColorCorrection.CreateCustom(Constants.COLORS.Create(Constants.COLORS.LAZER, lazerAlpha)),
                lazerAngle,
                new Vector2(0.5f, 0.5f),
                new Vector2(lazerLengthScreen, lazerHeightScreen),
                SpriteEffects.None,
                0f);

            // The end dot jitters by up to 0.7 pixels on each axis, is 1.5 times the beam
            // thickness and is nearly opaque.
            screenPos2.X += Constants.RANDOM.NextFloat(-0.7f, 0.7f);
            screenPos2.Y += Constants.RANDOM.NextFloat(-0.7f, 0.7f);
            spriteBatch.Draw(
                Constants.WhitePixel,
                screenPos2,
                null,
                ColorCorrection.CreateCustom(Constants.COLORS.Create(Constants.COLORS.LAZER, Constants.RANDOM.NextFloat(0.85f, 0.95f))),
                lazerAngle,
                new Vector2(0.5f, 0.5f),
                new Vector2(lazerHeightScreen * 1.5f, lazerHeightScreen * 1.5f),
                SpriteEffects.None,
                0f);
        }

        /// <summary>
        /// Drawn texture lookup and caching delegate to Visuals; overrides can adjust args before
        /// calling this base version.
        /// </summary>
        public virtual Texture2D GetDrawnTexture(ref GetDrawnTextureArgs args)
        {
            return Visuals.GetDrawnTexture(ref args);
        }

        public virtual void CacheDrawnTextures(string[] postfixes)
        {
            Visuals.CacheDrawnTextures(postfixes);
        }

        /// <summary>
        /// Allows the laser attachment on every sub-animation frame unless a subclass overrides it.
        /// </summary>
        public virtual bool CheckDrawLazerAttachment(string subAnimation, int subFrame)
        {
            return true;
        }
    }
}
