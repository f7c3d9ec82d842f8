/*
 * Decides how a player's aim is drawn and which animation names the upper body, lower body or
 * whole body should play. DrawAim either draws a laser from an upgraded handgun or rifle or places
 * a crosshair where the manual aim line first meets something. Both paths ask the world for a ray
 * cast filtered by LazerRayCastCollision and LazerRayCastPlayerCollision. Most GetAnim...Upper
 * methods ask GetAnimUpperOverride first, then throwing-mode visuals, then the drawn weapon's
 * visuals, then a fixed name. GetAnimUpperOverride writes m_meleeHitAnim and m_meleeAnimUpperLast,
 * so one call can change what the next returns.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using SFD.Materials;
using SFD.Weapons;
using Box2D.XNA;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
using SFD.States;

namespace SFD
{
    /// <summary>
    /// A class that contains a player.
    /// </summary>
    public partial class Player
    {
        /// <summary>
        /// Draws a moving targeter line that represents the aiming.
        /// </summary>
        public void DrawAim(float ms, DrawAimMode aimMode)
        {
            // A removed player draws nothing in either mode.
            if (IsRemoved)
            {
                return;
            }

            // Laser drawing requires throwing mode to be off. A Lazer request made in throwing
            // mode reaches the else-if, which tests only for ManualAimBox, so nothing is drawn.
            if(aimMode == DrawAimMode.Lazer && !InThrowingMode)
            {
                // The laser shows only while the player is aiming or hip firing. Other actions,
                // such as melee or running, draw nothing even with an upgraded weapon.
                if (CurrentAction == PlayerAction.ManualAim || CurrentAction == PlayerAction.HipFire)
                {
                    RWeapon weapon = null;
                    // The weapon is picked from the drawn slot, and only if it has a laser upgrade
                    // above zero. CurrentWeaponDrawn holds one value, so at most one of these two
                    // checks can match.
                    if (CurrentWeaponDrawn == WeaponItemType.Handgun && CurrentHandgunWeapon != null
                        && CurrentHandgunWeapon.LazerUpgrade > 0)
                    {
                        weapon = CurrentHandgunWeapon;
                    }
                    if (CurrentWeaponDrawn == WeaponItemType.Rifle && CurrentRifleWeapon != null
                        && CurrentRifleWeapon.LazerUpgrade > 0)
                    {
                        weapon = CurrentRifleWeapon;
                    }

                    if (weapon != null)
                    {
                        //Get the position of the lazer and map the lines.
                        Vector2 lazerPos;
                        Vector2 lazerDir;
                        // The laser start point and direction come from the weapon's LazerPosition
                        // information. If they cannot be found, the method returns without
                        // drawing.
                        if (!GetWeaponInformation(WeaponInformationType.LazerPosition, out lazerPos, out lazerDir))
                        {
                            weapon = null;
                            return;
                        }

                        bool sweep = false;
                        // Dot with UnitX is the direction's X component. While hip firing, an
                        // absolute X below 0.7 suppresses the laser. For a unit direction, that is
                        // more than about 45.6 degrees from horizontal. Example: (0.6, 0.8) gives
                        // 0.6 < 0.7, so it sweeps and nothing is drawn; (0.9, 0.44) gives 0.9, so
                        // the laser is drawn. Manual aim never sweeps.
                        if (CurrentAction == PlayerAction.HipFire && Math.Abs(Vector2.Dot(lazerDir, Vector2.UnitX)) < 0.7f)
                        {
                            sweep = true;
                        }

                        if (!sweep)
                        {
                            //Randomize the line slightly.
                            SFDMath.RotatePosition(ref lazerDir, Constants.RANDOM.NextFloat(-0.002f, 0.002f), out lazerDir);

                            // The ray's length limit is the distance from the laser start to the
                            // world bounds along the direction. A result of exactly -1 means no
                            // edge was found, and then no laser is drawn.
                            var distanceToEdge = this.GameWorld.BoundsBorders.GetDistanceToEdge(lazerPos, lazerDir);
                            if (distanceToEdge != -1f)
                            {
                                // Adding 16 lets the ray run a little past the bounds edge.
                                // Without it, the cast would stop short of the border.
                                distanceToEdge += 16f;

                                // The third argument is the weapon's LazerPosition.X plus 4,
                                // whereas the crosshair path passes 0 in this place. The fourth is
                                // the extended edge distance. The two filter methods below decide
                                // which fixtures and players stop the ray.
                                var rayCast = this.GameWorld.RayCast(lazerPos, lazerDir, weapon.Properties.LazerPosition.X + 4f, distanceToEdge
                                    , LazerRayCastCollision, LazerRayCastPlayerCollision);
                                // When the cast reports a tunnel collision, the laser is skipped
                                // for this frame. Otherwise the weapon draws it between the cast's
                                // start and end points, with ms passed through.
                                if (!rayCast.TunnelCollision)
                                {
                                    weapon.DrawLazer(m_spriteBatch, this, rayCast.StartPosition, rayCast.EndPosition, rayCast.Direction, ms);
                                }
                            }
                        }
                    }
                }
            }
            else if (aimMode == DrawAimMode.ManualAimBox)
            {
                // The crosshair is drawn only for the local player, and only during ManualAim.
                if (CurrentAction == PlayerAction.ManualAim && IsLocal)
                {
                    // The aim point is built from an offset from the player's Position plus a
                    // point 36 units out along the aim. The weapon's CursorAimOffset is added
                    // first, then rotated with the aim and mirrored by facing. Example: with
                    // AimAngle 0, LastDirectionX -1 and no weapon, start becomes (-36, 0) and pos
                    // becomes (2, 14). End is then Position + (-34, 14).
                    Vector2 pos = new Vector2(-2f, 14f);
                    Vector2 start = new Vector2(36f, 0f);
                    RWeapon weaponUse = GetCurrentRangedWeaponInUse();
                    if (weaponUse != null)
                    {
                        start += weaponUse.Properties.CursorAimOffset;
                    }
                    // The rotation uses the negated AimAngle. Only X is mirrored afterwards, so a
                    // left-facing player aims at the same height as a right-facing one.
                    SFDMath.RotatePosition(ref start, -this.AimAngle, out start);
                    start.X *= this.LastDirectionX;
                    pos.X *= this.LastDirectionX;
                    Vector2 end = this.Position + pos + start;
                    //Bind a ray cast to either the target position or a capped line if
                    //the player is aiming at something.
                    Vector2 vMuzzlePosition;
                    Vector2 vMuzzleDirection;
                    // The crosshair needs a muzzle position. If the weapon cannot give one,
                    // nothing is drawn.
                    if (GetWeaponInformation(WeaponInformationType.MuzzlePosition,out vMuzzlePosition,out vMuzzleDirection))
                    {
                        // The ray runs from the muzzle toward the aim point, and its length is
                        // exactly the muzzle-to-aim distance. The crosshair therefore sits on the
                        // aim point unless a blocking fixture or player lies between them, in
                        // which case it moves to the hit.
                        Vector2 rayCastDirection = end - vMuzzlePosition;
                        rayCastDirection.Normalize();
                        var rayCast = this.GameWorld.RayCast(vMuzzlePosition, rayCastDirection, 0f, (end - vMuzzlePosition).Length(),
                            LazerRayCastCollision, LazerRayCastPlayerCollision);
                        if (!rayCast.TunnelCollision)
                        {
                            end = rayCast.EndPosition;
                            // The hit point is in world coordinates and is converted to screen
                            // coordinates before drawing the crosshair sprite.
                            Camera.ConvertWorldToScreen(end.X, end.Y, out end.X, out end.Y);
                            // The origin is the texture centre, so the crosshair is centred on the
                            // point. Scale is half the camera zoom but never below 1. Zoom 4 gives
                            // scale 2, and zoom 1.5 gives scale 1.
                            this.m_spriteBatch.Draw(m_textureCrosshair, 
                                end, null, Color.Gray
                                , 0f, new Vector2(m_textureCrosshair.Width / 2, m_textureCrosshair.Height / 2)
                                , Math.Max(Camera.Zoom / 2.0f, 1.0f), SpriteEffects.None, 0f);
                        }
                    }                        
                }
            }
        }

        /// <summary>
        /// Player filter for both ray casts, where true makes the player stop the ray. Outside
        /// throwing mode, every player but this one blocks. In throwing mode, this player never
        /// blocks and players on another team always block. A teammate blocks only when
        /// CheckPlayerOverlapAABBWhole reports no overlap with this player.
        /// </summary>
        private bool LazerRayCastPlayerCollision(Player player)
        {
            if (InThrowingMode)
            {
                if (player == this)
                {
                    return false;//Stops collision with self
                }
                else
                {
                    if (!InSameTeam(player))
                    {
                        return true;
                    }
                    else
                    {
                        return !CheckPlayerOverlapAABBWhole(player);
                    }
                }
            }
            else
            {
                return (player != this);
            }
        }

        /// <summary>
        /// Fixture filter for both ray casts. Cloud fixtures never block. Other fixtures block when
        /// their category bits share any of the lowest four bits, or when they belong to a player.
        /// Three exceptions still pass through: this player's own object data, the object it uses
        /// as cover, and fixtures whose tile material is Transparent.
        /// </summary>
        private bool LazerRayCastCollision(Fixture fixture)
        {
            if (!fixture.IsCloud())
            {
                //Read the object data of the fixture.
                ObjectData fixtureObject = ObjectData.Read(fixture);
                Filter filterData;
                fixture.GetFilterData(out filterData);
                // The mask 1|2|4|8 equals 15. Example: categoryBits 0x10 on a non-player fixture
                // gives 0x10 & 15 = 0, so the fixture is ignored; categoryBits 3 gives 3, so it
                // goes on to the checks below.
                if ((filterData.categoryBits & (1 | 2 | 4 | 8)) > 0 || fixtureObject.IsPlayer)
                {
                    //Proceed if the object data is not a player or it's not this player instance.
                    if (fixtureObject.IsPlayer && this.ObjectData == fixtureObject)
                    {
                        return false;
                    }
                    if (fixtureObject == this.CoverObject)
                    {
                        return false;
                    }
                    //Get the tile material.
                    Material material = fixtureObject.Tile.GetTileFixtureMaterial(fixture.TileFixtureIndex);
                    if (material.Transparent)
                    {
                        return false;
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a value indicating how long the firearm is for the player context.
        /// </summary>
        public float GetRangedFireArmLength()
        {
            // Returns the drawn firearm's AnimFireArmLength from its visuals. If the rifle or
            // handgun slot is drawn but holds no weapon object, the fixed values 2 or 7 are
            // returned. Any other drawn type returns 5.
            switch (this.CurrentWeaponDrawn)
            {
                case WeaponItemType.Rifle:
                    if (this.CurrentRifleWeapon != null)
                    {
                        return this.CurrentRifleWeapon.Visuals.AnimFireArmLength;
                    }
                    else
                    {
                        return 2f;
                    }
                case WeaponItemType.Handgun:
                    if (this.CurrentHandgunWeapon != null)
                    {
                        return this.CurrentHandgunWeapon.Visuals.AnimFireArmLength;
                    }
                    else
                    {
                        return 7f;
                    }
            }
            return 5f;
        }

        /// <summary>
        /// Gives upper-body choices that take priority over the caller's own logic. On a match,
        /// useAnimPrefix is true and the returned name is used as is. Otherwise the out flag is
        /// false and defaulPrefix comes back unchanged. Checks run in this order: melee hit,
        /// installed override, block, the three melee attacks, throw charging, throw release, hip
        /// fire, then weapon drawing.
        /// </summary>
        private string GetAnimUpperOverride(string defaulPrefix, out bool useAnimPrefix)
        {
            if (MeleeHit)
            {
                useAnimPrefix = true;
                // Alternates between 1 and 2 on every call, and any value other than 1 becomes 1.
                // Three calls starting from 0 return "UpperMeleeHit1", "UpperMeleeHit2", then
                // "UpperMeleeHit1". Calling this twice in one frame flips the value twice.
                this.m_meleeHitAnim = (this.m_meleeHitAnim == 1 ? 2 : 1);
                return "UpperMeleeHit" + this.m_meleeHitAnim.ToString();
            }
            // An installed override wins over every remaining case. Its name comes from
            // OverrideUpperAnimation on each call.
            if (AnimationUpperOverride != null)
            {
                useAnimPrefix = true;
                return AnimationUpperOverride.OverrideUpperAnimation();
            }

            //Safeguard to check if the melee weapon has broken due to much usage while animating
            if (this.m_currentAnimationPlayerAction == PlayerAction.Block)
            {
                useAnimPrefix = true;
                if (this.MeleeWeaponBroken)
                {
                    return this.m_meleeAnimUpperLast + "End";
                }
                MWeapon meleeWeapon = GetCurrentMeleeWeaponInUse();
                this.m_meleeAnimUpperLast = meleeWeapon.Visuals.AnimBlockUpper;
                return this.m_meleeAnimUpperLast;
            }
            // Same store-or-append pattern as the block case, using the weapon's first attack
            // animation.
            if (this.m_currentAnimationPlayerAction == PlayerAction.MeleeAttack1)
            {
                useAnimPrefix = true;
                if (this.MeleeWeaponBroken)
                {
                    return this.m_meleeAnimUpperLast + "End";
                }
                MWeapon meleeWeapon = GetCurrentMeleeWeaponInUse();
                this.m_meleeAnimUpperLast = meleeWeapon.Visuals.AnimMeleeAttack1;
                return this.m_meleeAnimUpperLast;
            }
            // Same pattern, using the second attack animation.
            if (this.m_currentAnimationPlayerAction == PlayerAction.MeleeAttack2)
            {
                useAnimPrefix = true;
                if (this.MeleeWeaponBroken)
                {
                    return this.m_meleeAnimUpperLast + "End";
                }
                MWeapon meleeWeapon = GetCurrentMeleeWeaponInUse();
                this.m_meleeAnimUpperLast = meleeWeapon.Visuals.AnimMeleeAttack2;
                return this.m_meleeAnimUpperLast;
            }
            // Same pattern, using the third attack animation.
            if (this.m_currentAnimationPlayerAction == PlayerAction.MeleeAttack3)
            {
                useAnimPrefix = true;
                if (this.MeleeWeaponBroken)
                {
                    return this.m_meleeAnimUpperLast + "End";
                }
                MWeapon meleeWeapon = GetCurrentMeleeWeaponInUse();
                this.m_meleeAnimUpperLast = meleeWeapon.Visuals.AnimMeleeAttack3;
                return this.m_meleeAnimUpperLast;
            }

            // Charging a throw is checked only after the melee actions, so an ongoing melee action
            // keeps its animation.
            if (this.ThrowCharging)
            {
                useAnimPrefix = true;
                return "UpperThrowSmall";
            }
            if (m_currentAnimationPlayerAction == PlayerAction.ThrowThrowing)
            {
                useAnimPrefix = true;
                return "UpperThrowSmallRelease";
            }
            // Hip fire uses the drawn firearm's hip-fire animation. If no handgun or rifle object
            // is drawn, none of the later checks match a HipFire action, so the caller's default
            // is used.
            if (m_currentAnimationPlayerAction == PlayerAction.HipFire && InThrowingMode == false)
            {
                if (this.Equipment.WeaponDrawn == WeaponItemType.Handgun && CurrentHandgunWeapon != null)
                {
                    useAnimPrefix = true;
                    return this.CurrentHandgunWeapon.Visuals.AnimUpperHipfire;
                }
                else if (this.Equipment.WeaponDrawn == WeaponItemType.Rifle && CurrentRifleWeapon != null)
                {
                    useAnimPrefix = true;
                    return this.CurrentRifleWeapon.Visuals.AnimUpperHipfire;
                }
            }
            // While drawing a weapon, throwing mode selects the drawn item's toggle-throwing-mode
            // animation and normal mode selects its draw animation. Missing weapon objects fall
            // back to fixed names, and NONE falls through to the default prefix.
            if (this.m_currentAnimationPlayerAction == PlayerAction.DrawWeapon)
            {
                if (InThrowingMode)
                {
                    switch (this.Equipment.WeaponDrawn)
                    {
                        case WeaponItemType.NONE:
                            break;
                        case WeaponItemType.Thrown:
                            useAnimPrefix = true;
                            if (this.CurrentThrownWeapon != null)
                            {
                                return this.CurrentThrownWeapon.Visuals.AnimToggleThrowingMode;
                            }
                            else
                            {
                                return "UpperToggleThrown";
                            }
                        case WeaponItemType.Handgun:
                            useAnimPrefix = true;
                            if (this.CurrentHandgunWeapon != null)
                            {
                                return this.CurrentHandgunWeapon.Visuals.AnimToggleThrowingMode;
                            }
                            else
                            {
                                return "UpperToggleThrown";
                            }
                        case WeaponItemType.Rifle:
                            useAnimPrefix = true;
                            if (this.CurrentRifleWeapon != null)
                            {
                                return this.CurrentRifleWeapon.Visuals.AnimToggleThrowingMode;
                            }
                            else
                            {
                                return "UpperToggleThrown";
                            }
                        case WeaponItemType.Melee:
                            useAnimPrefix = true;
                            if (this.CurrentVisualMeleeWeapon != null)
                            {
                                return this.CurrentVisualMeleeWeapon.Visuals.AnimToggleThrowingMode;
                            }
                            else
                            {
                                return "UpperToggleThrown";
                            }
                        default:
                            // An unexpected weapon type logs an error, then falls through to the
                            // default prefix.
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Player.GetPrefix() (3) found nothing for SFD.Weapons.WeaponItemType." + this.Equipment.WeaponDrawn.ToString());
                            break;
                    }
                }
                else
                {
                    switch (this.Equipment.WeaponDrawn)
                    {
                        case WeaponItemType.NONE:
                            break;
                        case WeaponItemType.Thrown:
                            useAnimPrefix = true;
                            if (this.CurrentThrownWeapon != null)
                            {
                                return this.CurrentThrownWeapon.Visuals.AnimDraw;
                            }
                            else
                            {
                                return "UpperDrawThrown";
                            }
                        case WeaponItemType.Handgun:
                            useAnimPrefix = true;
                            if (this.CurrentHandgunWeapon != null)
                            {
                                return this.CurrentHandgunWeapon.Visuals.AnimDraw;
                            }
                            else
                            {
                                return "UpperDrawHandgun";
                            }
                        case WeaponItemType.Rifle:
                            useAnimPrefix = true;
                            if (this.CurrentRifleWeapon != null)
                            {
                                return this.CurrentRifleWeapon.Visuals.AnimDraw;
                            }
                            else
                            {
                                return "UpperDrawRifle";
                            }
                        case WeaponItemType.Melee:
                            useAnimPrefix = true;
                            if (this.CurrentVisualMeleeWeapon != null)
                            {
                                return this.CurrentVisualMeleeWeapon.Visuals.AnimDraw;
                            }
                            else
                            {
                                return "UpperDrawMelee";
                            }
                        default:
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Player.GetPrefix() (2) found nothing for SFD.Weapons.WeaponItemType." + this.Equipment.WeaponDrawn.ToString());
                            break;
                    }
                }
            }
            // Reached whenever no priority case returned, including NONE during drawing.
            useAnimPrefix = false;
            return defaulPrefix;
        }

        /// <summary>
        /// Lower-body base animation. The three melee attack actions pick a one-handed melee base
        /// when a melee weapon is drawn and a punch base otherwise. Every other action gets
        /// "BaseIdle". This checks CurrentWeaponDrawn, while the upper methods check
        /// Equipment.WeaponDrawn.
        /// </summary>
        private string GetAnimIdleLower()
        {
            if (m_currentAnimationPlayerAction == PlayerAction.MeleeAttack1)
            {
                if (this.CurrentWeaponDrawn == WeaponItemType.Melee)
                {
                    return "BaseMelee1H1";
                }
                else
                {
                    return "BasePunch1";
                }
            }
            if (m_currentAnimationPlayerAction == PlayerAction.MeleeAttack2)
            {
                if (this.CurrentWeaponDrawn == WeaponItemType.Melee)
                {
                    return "BaseMelee1H2";
                }
                else
                {
                    return "BasePunch2";
                }
            }
            if (m_currentAnimationPlayerAction == PlayerAction.MeleeAttack3)
            {
                if (this.CurrentWeaponDrawn == WeaponItemType.Melee)
                {
                    return "BaseMelee1H3";
                }
                else
                {
                    return "BasePunch3";
                }
            }
            return "BaseIdle";
        }

        /// <summary>
        /// Idle upper animation. Priority cases from GetAnimUpperOverride come first, then
        /// throwing-mode visuals. After that, a crouched or covering player gets a crouch animation
        /// and anyone else gets an idle one, each taken from the drawn weapon's visuals or a fixed
        /// name.
        /// </summary>
        private string GetAnimIdleUpper()
        {
            bool useAnimPrefix;
            string prefixOverride = GetAnimUpperOverride("UpperIdle", out useAnimPrefix);
            if (useAnimPrefix)
            {
                return prefixOverride;
            }

            if (this.InThrowingMode)
            {
                // Taking cover uses the same upper animation as crouching, both in throwing mode
                // and in the weapon switch below.
                if (this.Crouching || this.TakingCover)
                {
                    return ThrowingModeVisuals.AnimCrouchUpper;
                }
                else
                {
                    return ThrowingModeVisuals.AnimIdleUpper;
                }
            }

            if (this.Crouching || this.TakingCover)
            {
                // This switch has no default case. A weapon type not listed here drops through to
                // the idle switch below instead of returning a crouch name.
                switch (this.Equipment.WeaponDrawn)
                {
                    case WeaponItemType.Rifle:
                        if (this.CurrentRifleWeapon != null)
                        {
                            return this.CurrentRifleWeapon.Visuals.AnimCrouchUpper;
                        }
                        else
                        {
                            return "UpperCrouchRifle";
                        }
                    case WeaponItemType.Handgun:
                        if (this.CurrentHandgunWeapon != null)
                        {
                            return this.CurrentHandgunWeapon.Visuals.AnimCrouchUpper;
                        }
                        else
                        {
                            return "UpperCrouchHandgun";
                        }
                    case WeaponItemType.Melee:
                        if (this.CurrentVisualMeleeWeapon != null)
                        {
                            return this.CurrentVisualMeleeWeapon.Visuals.AnimCrouchUpper;
                        }
                        else
                        {
                            return "UpperCrouchMelee";
                        }
                    case WeaponItemType.Thrown:
                        if (this.CurrentThrownWeapon != null)
                        {
                            return this.CurrentThrownWeapon.Visuals.AnimCrouchUpper;
                        }
                        else
                        {
                            return "UpperCrouch";
                        }
                    case WeaponItemType.NONE:
                        return "UpperCrouch";
                }
            }
            switch (this.Equipment.WeaponDrawn)
            {
                case WeaponItemType.Rifle:
                    if (this.CurrentRifleWeapon != null)
                    {
                        return this.CurrentRifleWeapon.Visuals.AnimIdleUpper;
                    }
                    else
                    {
                        return "UpperIdleRifle";
                    }
                case WeaponItemType.Handgun:
                    if (this.CurrentHandgunWeapon != null)
                    {
                        return this.CurrentHandgunWeapon.Visuals.AnimIdleUpper;
                    }
                    else
                    {
                        return "UpperIdleHandgun";
                    }
                case WeaponItemType.Melee:
                    if (this.CurrentVisualMeleeWeapon != null)
                    {
                        return this.CurrentVisualMeleeWeapon.Visuals.AnimIdleUpper;
                    }
                    else
                    {
                        return "UpperIdleMelee";
                    }
                case WeaponItemType.Thrown:
                    if (this.CurrentThrownWeapon != null)
                    {
                        return this.CurrentThrownWeapon.Visuals.AnimIdleUpper;
                    }
                    else
                    {
                        return "UpperIdleThrown";
                    }
                case WeaponItemType.NONE:
                    return "UpperIdle";
                default:
                    return "UpperIdle";
            }
        }

        /// <summary>
        /// Jump-kick upper animation, using the same order as the idle case: priority override,
        /// throwing mode, drawn weapon visuals, fixed names. Types not listed return
        /// "UpperJumpKick".
        /// </summary>
        private string GetAnimJumpKickUpper()
        {
            bool useAnimPrefix;
            string prefixOverride = GetAnimUpperOverride("UpperJumpKick", out useAnimPrefix);
            if (useAnimPrefix)
            {
                return prefixOverride;
            }

            if (this.InThrowingMode)
            {
                return ThrowingModeVisuals.AnimJumpKickUpper;
            }

            switch (this.Equipment.WeaponDrawn)
            {
                case WeaponItemType.Rifle:
                    if (this.CurrentRifleWeapon != null)
                    {
                        return this.CurrentRifleWeapon.Visuals.AnimJumpKickUpper;
                    }
                    else
                    {
                        return "UpperJumpKickRifle";
                    }
                case WeaponItemType.Handgun:
                    if (this.CurrentHandgunWeapon != null)
                    {
                        return this.CurrentHandgunWeapon.Visuals.AnimJumpKickUpper;
                    }
                    else
                    {
                        return "UpperJumpKickHandgun";
                    }
                case WeaponItemType.Melee:
                    if (this.CurrentVisualMeleeWeapon != null)
                    {
                        return this.CurrentVisualMeleeWeapon.Visuals.AnimJumpKickUpper;
                    }
                    else
                    {
                        return "UpperJumpKickMelee";
                    }
                case WeaponItemType.Thrown:
                    if (this.CurrentThrownWeapon != null)
                    {
                        return this.CurrentThrownWeapon.Visuals.AnimJumpKickUpper;
                    }
                    else
                    {
                        return "UpperJumpKick";
                    }
                case WeaponItemType.NONE:
                    return "UpperJumpKick";
                default:
                    return "UpperJumpKick";
            }
        }

        /// <summary>
        /// Full-body landing animation. It does not consult GetAnimUpperOverride, so melee or
        /// hip-fire states do not change it. A rifle slot without a rifle object returns the
        /// handgun landing name.
        /// </summary>
        private string GetAnimFullLanding()
        {
            if (this.InThrowingMode)
            {
                return ThrowingModeVisuals.AnimFullLand;
            }

            switch (this.Equipment.WeaponDrawn)
            {
                case WeaponItemType.Rifle:
                    if (this.CurrentRifleWeapon != null)
                    {
                        return this.CurrentRifleWeapon.Visuals.AnimFullLand;
                    }
                    else
                    {
                        return "FullLandHandgun";
                    }
                case WeaponItemType.Handgun:
                    if (this.CurrentHandgunWeapon != null)
                    {
                        return this.CurrentHandgunWeapon.Visuals.AnimFullLand;
                    }
                    else
                    {
                        return "FullLandHandgun";
                    }
                case WeaponItemType.Melee:
                    if (this.CurrentVisualMeleeWeapon != null)
                    {
                        return this.CurrentVisualMeleeWeapon.Visuals.AnimFullLand;
                    }
                    else
                    {
                        return "FullLandMelee";
                    }
                case WeaponItemType.Thrown:
                    if (this.CurrentThrownWeapon != null)
                    {
                        return this.CurrentThrownWeapon.Visuals.AnimFullLand;
                    }
                    else
                    {
                        return "FullLandThrown";
                    }
                case WeaponItemType.NONE:
                    return "FullLand";
                default:
                    return "FullLand";
            }
        }

        /// <summary>
        /// Jump upper animation. isFalling selects the falling variant at every level:
        /// throwing-mode visuals, weapon visuals and fixed names. The default case returns
        /// "UpperJump" whatever isFalling is.
        /// </summary>
        private string GetAnimJumpUpper(bool isFalling = false)
        {
            bool useAnimPrefix;
            string prefixOverride = GetAnimUpperOverride("UpperJump", out useAnimPrefix);
            if (useAnimPrefix)
            {
                return prefixOverride;
            }

            if (this.InThrowingMode)
            {
                if (isFalling)
                {
                    return ThrowingModeVisuals.AnimJumpUpperFalling;
                }
                else
                {
                    return ThrowingModeVisuals.AnimJumpUpper;
                }
            }

            switch (this.Equipment.WeaponDrawn)
            {
                case WeaponItemType.Rifle:
                    if (this.CurrentRifleWeapon != null)
                    {
                        if (isFalling)
                        {
                            return this.CurrentRifleWeapon.Visuals.AnimJumpUpperFalling;
                        }
                        else
                        {
                            return this.CurrentRifleWeapon.Visuals.AnimJumpUpper;
                        }
                    }
                    else
                    {
                        if (isFalling)
                        {
                            return "UpperJumpFallingRifle";
                        }
                        else
                        {
                            return "UpperJumpRifle";
                        }
                    }
                case WeaponItemType.Handgun:
                    if (this.CurrentHandgunWeapon != null)
                    {
                        if (isFalling)
                        {
                            return this.CurrentHandgunWeapon.Visuals.AnimJumpUpperFalling;
                        }
                        else
                        {
                            return this.CurrentHandgunWeapon.Visuals.AnimJumpUpper;
                        }
                    }
                    else
                    {
                        if (isFalling)
                        {
                            return "UpperJumpFallingHandgun";
                        }
                        else
                        {
                            return "UpperJumpHandgun";
                        }
                    }
                case WeaponItemType.Melee:
                    if (this.CurrentVisualMeleeWeapon != null)
                    {
                        if (isFalling)
                        {
                            return this.CurrentVisualMeleeWeapon.Visuals.AnimJumpUpperFalling;
                        }
                        else
                        {
                            return this.CurrentVisualMeleeWeapon.Visuals.AnimJumpUpper;
                        }
                    }
                    else
                    {
                        if (isFalling)
                        {
                            return "UpperJumpFallingMelee";
                        }
                        else
                        {
                            return "UpperJumpMelee";
                        }
                    }
                case WeaponItemType.Thrown:
                    if (this.CurrentThrownWeapon != null)
                    {
                        if (isFalling)
                        {
                            return this.CurrentThrownWeapon.Visuals.AnimJumpUpperFalling;
                        }
                        else
                        {
                            return this.CurrentThrownWeapon.Visuals.AnimJumpUpper;
                        }
                    }
                    else
                    {
                        if (isFalling)
                        {
                            return "UpperJumpFalling";
                        }
                        else
                        {
                            return "UpperJump";
                        }
                    }
                case WeaponItemType.NONE:
                    if (isFalling)
                    {
                        return "UpperJumpFalling";
                    }
                    else
                    {
                        return "UpperJump";
                    }
                default:
                    return "UpperJump";
            }

        }

        /// <summary>
        /// Either firearm type selects the handgun kneeling death animation. All other types,
        /// including NONE, get the plain one.
        /// </summary>
        private string GetAnimDeathKneel()
        {
            if (this.Equipment.WeaponDrawn == WeaponItemType.Handgun || this.Equipment.WeaponDrawn == WeaponItemType.Rifle)
            {
                return "FullDeathKneelHandgun";
            }
            else
            {
                return "FullDeathKneel";
            }
        }

        /// <summary>
        /// A broken melee weapon returns a fixed end animation, because its own visuals are no
        /// longer read. Otherwise the name is the full jump attack from the melee weapon currently
        /// in use.
        /// </summary>
        private string GetAnimJumpAttack(bool isFalling = false)
        {
            if (this.MeleeWeaponBroken)
            {
                return "FullJumpAttackMeleeEnd";
            }

            return GetCurrentMeleeWeaponInUse().Visuals.AnimFullJumpAttack;

        }

        /// <summary>
        /// Kick upper animation, using the same order as the other upper choices. Types not listed
        /// return "UpperKick".
        /// </summary>
        private string GetAnimKickUpper()
        {
            bool useAnimPrefix;
            string prefixOverride = GetAnimUpperOverride("UpperKick", out useAnimPrefix);
            if (useAnimPrefix)
            {
                return prefixOverride;
            }

            if (this.InThrowingMode)
            {
                return ThrowingModeVisuals.AnimKickUpper;
            }

            switch (this.Equipment.WeaponDrawn)
            {
                case WeaponItemType.Rifle:
                    if (this.CurrentRifleWeapon != null)
                    {
                        return this.CurrentRifleWeapon.Visuals.AnimKickUpper;
                    }
                    else
                    {
                        return "UpperKickRifle";
                    }
                case WeaponItemType.Handgun:
                    if (this.CurrentHandgunWeapon != null)
                    {
                        return this.CurrentHandgunWeapon.Visuals.AnimKickUpper;
                    }
                    else
                    {
                        return "UpperKickHandgun";
                    }
                case WeaponItemType.Melee:
                    if (this.CurrentVisualMeleeWeapon != null)
                    {
                        return this.CurrentVisualMeleeWeapon.Visuals.AnimKickUpper;
                    }
                    else
                    {
                        return "UpperKickMelee";
                    }
                case WeaponItemType.Thrown:
                    if (this.CurrentThrownWeapon != null)
                    {
                        return this.CurrentThrownWeapon.Visuals.AnimKickUpper;
                    }
                    else
                    {
                        return "UpperKick";
                    }
                case WeaponItemType.NONE:
                    return "UpperKick";
                default:
                    return "UpperKick";
            }
        }

        /// <summary>
        /// Stagger upper animation. It does not call GetAnimUpperOverride, so melee, hip-fire and
        /// installed overrides do not affect it. The choice goes straight from throwing mode to
        /// weapon visuals to fixed names.
        /// </summary>
        private string GetAnimStaggerUpper()
        {
            if (this.InThrowingMode)
            {
                return ThrowingModeVisuals.AnimStaggerUpper;
            }

            switch (this.Equipment.WeaponDrawn)
            {
                case WeaponItemType.Rifle:
                    if (this.CurrentRifleWeapon != null)
                    {
                        return this.CurrentRifleWeapon.Visuals.AnimStaggerUpper;
                    }
                    else
                    {
                        return "UpperStaggerHandgun";//No rifle stagger animation, uses the handgun version
                    }
                case WeaponItemType.Handgun:
                    if (this.CurrentHandgunWeapon != null)
                    {
                        return this.CurrentHandgunWeapon.Visuals.AnimStaggerUpper;
                    }
                    else
                    {
                        return "UpperStaggerHandgun";
                    }
                case WeaponItemType.Melee:
                    if (this.CurrentVisualMeleeWeapon != null)
                    {
                        return this.CurrentVisualMeleeWeapon.Visuals.AnimStaggerUpper;
                    }
                    else
                    {
                        return "UpperStagger";
                    }
                case WeaponItemType.Thrown:
                    if (this.CurrentThrownWeapon != null)
                    {
                        return this.CurrentThrownWeapon.Visuals.AnimStaggerUpper;
                    }
                    else
                    {
                        return "UpperStagger";
                    }
                case WeaponItemType.NONE:
                    return "UpperStagger";
                default:
                    return "UpperStagger";
            }
        }

        /// <summary>
        /// Run upper animation, using the same override, throwing-mode, weapon and fixed-name order
        /// as the idle case.
        /// </summary>
        private string GetAnimRunUpper()
        {
            bool useAnimPrefix;
            string prefixOverride = GetAnimUpperOverride("UpperRun", out useAnimPrefix);
            if (useAnimPrefix)
            {
                return prefixOverride;
            }

            if (this.InThrowingMode)
            {
                return ThrowingModeVisuals.AnimRunUpper;
            }

            switch (this.Equipment.WeaponDrawn)
            {
                case WeaponItemType.Rifle:
                    if (this.CurrentRifleWeapon != null)
                    {
                        return this.CurrentRifleWeapon.Visuals.AnimRunUpper;
                    }
                    else
                    {
                        return "UpperRunRifle";
                    }
                case WeaponItemType.Handgun:
                    if (this.CurrentHandgunWeapon != null)
                    {
                        return this.CurrentHandgunWeapon.Visuals.AnimRunUpper;
                    }
                    else
                    {
                        return "UpperRunHandgun";
                    }
                case WeaponItemType.Melee:
                    if (this.CurrentVisualMeleeWeapon != null)
                    {
                        return this.CurrentVisualMeleeWeapon.Visuals.AnimRunUpper;
                    }
                    else
                    {
                        return "UpperRunMelee";
                    }
                case WeaponItemType.Thrown:
                    if (this.CurrentThrownWeapon != null)
                    {
                        return this.CurrentThrownWeapon.Visuals.AnimRunUpper;
                    }
                    else
                    {
                        return "UpperRun";
                    }
                case WeaponItemType.NONE:
                    return "UpperRun";
                default:
                    return "UpperRun";
            }
        }

        /// <summary>
        /// Walk upper animation, using the same order as running. Types not listed return
        /// "UpperWalk".
        /// </summary>
        private string GetAnimWalkUpper()
        {
            bool useAnimPrefix;
            string prefixOverride = GetAnimUpperOverride("UpperWalk", out useAnimPrefix);
            if (useAnimPrefix)
            {
                return prefixOverride;
            }

            if (this.InThrowingMode)
            {
                return ThrowingModeVisuals.AnimWalkUpper;
            }

            switch (this.Equipment.WeaponDrawn)
            {
                case WeaponItemType.Rifle:
                    if (this.CurrentRifleWeapon != null)
                    {
                        return this.CurrentRifleWeapon.Visuals.AnimWalkUpper;
                    }
                    else
                    {
                        return "UpperWalkRifle";
                    }
                case WeaponItemType.Handgun:
                    if (this.CurrentHandgunWeapon != null)
                    {
                        return this.CurrentHandgunWeapon.Visuals.AnimWalkUpper;
                    }
                    else
                    {
                        return "UpperWalkHandgun";
                    }
                case WeaponItemType.Melee:
                    if (this.CurrentVisualMeleeWeapon != null)
                    {
                        return this.CurrentVisualMeleeWeapon.Visuals.AnimWalkUpper;
                    }
                    else
                    {
                        return "UpperWalkMelee";
                    }
                case WeaponItemType.Thrown:
                    if (this.CurrentThrownWeapon != null)
                    {
                        return this.CurrentThrownWeapon.Visuals.AnimWalkUpper;
                    }
                    else
                    {
                        return "UpperWalk";
                    }
                case WeaponItemType.NONE:
                    return "UpperWalk";
                default:
                    return "UpperWalk";
            }
        }

        private PlayerAction FreezeAnimationOnAction { get; set; }
        /// <summary>
        /// Clears the freeze action first, then forces a hard reset, then plays. This order means
        /// PlayAnimation runs after m_currentAnimation is already Animation.None.
        /// </summary>
        private void UnfreezeAnimationOnAction()
        {
            this.FreezeAnimationOnAction = PlayerAction.None;
            this.ForceHardAnimationReset();
            this.PlayAnimation();
        }

        public Animation GetAnimation()
        {
            return this.m_currentAnimation;
        }

        public PlayerAction GetAnimationPlayerMode()
        {
            return this.m_currentAnimationPlayerAction;
        }

        /// <summary>
        /// Forces a hard animation reset.
        /// </summary>
        /// <param name="forceHardSubAnimationReset">A boolean indicating whether to force a hard sub-animation reset. This always overrides an existing forceHardSubAnimationReset boolean.</param>
        public void ForceHardAnimationReset(bool forceHardSubAnimationReset = false)
        {
            // Setting the current animation to Animation.None marks that no animation is active,
            // which forces a full choice on the next selection.
            this.m_currentAnimation = Animation.None;
            // The flag is ORed, so passing false leaves an earlier true in place. Only code
            // outside this method can clear it.
            this.m_forceHardAubAnimationReset |= forceHardSubAnimationReset;
        }

        /// <summary>
        /// Forces a soft animation update.
        /// </summary>
        public void ForceSoftAnimationReset()
        {
            // Only sets a flag. Nothing in this method changes or clears the current animation.
            this.m_softUpdate = true;
        }

        /// <summary>
        /// Gets or sets the upper animation override. Setting it forces a soft animation update.
        /// </summary>
        internal IPlayerUpperAnimationOverride AnimationUpperOverride
        {
            get
            {
                return this.m_animationUpperOverride;
            }
            set
            {
                // Every assignment, including null or the same value again, triggers a soft reset.
                // GetAnimUpperOverride checks this property on its next call.
                this.m_animationUpperOverride = value;
                this.ForceSoftAnimationReset();

                // Set to -1 on every assignment, so a wait-frame value kept from an earlier
                // override does not carry over to the new one.
                this.m_animationUpperOverrideLastWaitFrame = -1;
            }
        }

        /// <summary>
        /// Sets the animation for the current action.
        /// </summary>
        /// <param name="animation">The animation to set.</param>
        public void SetAnimation(Animation animation)
        {
            // Uses the player's CurrentAction as the action paired with the animation.
            this.SetAnimation(animation, this.CurrentAction);
        }

        public float DiveRotation { get; set; }
    }
}
