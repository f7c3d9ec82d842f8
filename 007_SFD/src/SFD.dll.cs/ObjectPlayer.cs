namespace SFD.Objects
{
    using Box2D.XNA;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SFD;
    using SFD.Effects;
    using SFD.Projectiles;
    using SFDGameScriptInterface;
    using BodyType = Box2D.XNA.BodyType;
    using CameraMode = SFD.CameraMode;
    using Explosion = SFD.Explosion;
    using Vector2 = Microsoft.Xna.Framework.Vector2;
    using System;
    using System.Runtime.CompilerServices;

    public class ObjectPlayer : ObjectData
    {
        public ObjectPlayer(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            Player internalData = (Player) this.InternalData;
            if (!internalData.IsRemoved)
            {
                internalData.Draw(spriteBatch, internalData.DrawColor, ms);
            }
        }

        public override void ExplosionHit(Explosion explosionData, ExplosionHitEventArgs e)
        {
            if (base.GameOwner != GameOwnerEnum.Client)
            {
                Player internalData = (Player) this.InternalData;
                Vector2 vector = new Vector2(explosionData.ExplosionForceDirection.X * 7f, 3f + (explosionData.ExplosionForceDirection.Y * 5f));
                internalData.Fall(vector * explosionData.ExplosionImpactPercentage);
                internalData.TakeExplosionDamage(explosionData);
            }
        }

        public override void PlayerMeleeHit(Player player, PlayerHitEventArgs e)
        {
            Player internalData = (Player) this.InternalData;
            if (!internalData.InSameTeam(player))
            {
                if (e.PlayerHitAction == PlayerHitAction.Punch)
                {
                    if (player.CurrentAction == PlayerAction.JumpAttack)
                    {
                        float heightDifference = player.WorldBody.GetPosition().Y - internalData.WorldBody.GetPosition().Y;
                        if (heightDifference < -0.5f)
                        {
                            e.ShowDefaultEffects = false;
                            return;
                        }
                    }
                    if (base.GameOwner != GameOwnerEnum.Client)
                    {
                        internalData.HitByMelee(player);
                    }
                    e.HitSomething = true;
                    e.ShowDefaultEffects = false;
                }
                else if (e.PlayerHitAction == PlayerHitAction.Kick)
                {
                    if (base.GameOwner != GameOwnerEnum.Client)
                    {
                        internalData.HitByKick(player);
                    }
                    e.HitSomething = true;
                    e.ShowDefaultEffects = false;
                }
            }
            else
            {
                e.ShowDefaultEffects = false;
                e.HitSomething = false;
            }
        }

        internal override BaseObject GetScriptBridge()
        {
            if (this.InternalData == null)
            {
                return null;
            }
            return ((Player) this.InternalData).ScriptBridge;
        }

        public override void Initialize()
        {
            this.GameWorld.TriggerMineObjectsToKeepTrackOf.Add(this);
        }

        public override void OnDestroyObject()
        {
            if (this.InternalData != null)
            {
                Player internalData = (Player) this.InternalData;
                if (base.GameOwner != GameOwnerEnum.Client)
                {
                    internalData.Gib();
                }
                internalData.IsDead = true;
                internalData.IsRemoved = true;
            }
        }

        public override void OnRemoveObject()
        {
            base.GameWorld.TriggerMineObjectsToKeepTrackOf.Remove(this);
            Player internalData = (Player) this.InternalData;
            internalData.IsRemoved = true;
            internalData.IsDead = true;
            if (internalData.GameWorld != null)
            {
                if (((internalData.GameOwner != GameOwnerEnum.Server) && (internalData.DeadTime < 2000f)) && ((internalData.GameWorld.GetCameraMode == CameraMode.Dynamic) && internalData.GameWorld.CameraFocusObjects.Contains(this)))
                {
                    internalData.GameWorld.AddCameraFocusPoint(this.GetWorldCenterPosition(), 2000f);
                }
                for (int i = 0; i < internalData.GameWorld.Players.Count; i++)
                {
                    if (internalData.GameWorld.Players[i].CurrentlyOverlappingPlayers.ContainsKey(internalData))
                    {
                        internalData.GameWorld.Players[i].CurrentlyOverlappingPlayers.Remove(internalData);
                    }
                }
                internalData.GameWorld.Players.Remove(internalData);
            }
            base.OnRemoveObject();
        }

        private ObjectImpactDamageResult CheckObjectImpactDamage(Player plr, Fixture otherFixture, ObjectData otherObject, Vector2 worldPoint, SolveImpactContactHitAction action, float objectDamage, bool willKnockDownPlayer, float objBreakDamageModifier, Vector2 plrTotalLinearVelocity, ref float relativeDamage, out float objectHealthAfterImpact)
        {
            ObjectImpactDamageResult none = ObjectImpactDamageResult.None;
            plr.WorldBody.GetMass();
            otherFixture.GetBody().GetMass();
            otherFixture.GetBody().GetLinearVelocityFromWorldPoint(worldPoint);
            objectHealthAfterImpact = otherObject.Health.CurrentValue;
            if ((action == SolveImpactContactHitAction.Fall) || (action == SolveImpactContactHitAction.FullLandKnockdown))
            {
                if ((relativeDamage > 0f) || willKnockDownPlayer)
                {
                    none = ObjectImpactDamageResult.PlayerDamage;
                }
                float currentValue = otherObject.Health.CurrentValue;
                if (otherObject.Destructable && (otherObject.Tile.Material.Resistance.PlayerImpact.Modifier > 0f))
                {
                    if (objectDamage > 0f)
                    {
                        none = ObjectImpactDamageResult.Damaged;
                    }
                    otherObject.TakePlayerImpactDamage(objectDamage);
                }
                objectHealthAfterImpact = otherObject.Health.CurrentValue;
                if (otherObject.Health.CurrentValue <= 0f)
                {
                    none = ObjectImpactDamageResult.Destroyed;
                    relativeDamage *= objBreakDamageModifier;
                    Vector2 vector = plrTotalLinearVelocity * 0.65f;
                    plr.WorldBody.SetLinearVelocity(vector);
                }
                if (base.GameOwner == GameOwnerEnum.Client)
                {
                    otherObject.Health.CurrentValue = currentValue;
                }
            }
            return none;
        }

        public override void SolveImpactContactHit(Contact contact, ObjectData otherObject, Fixture myFixture, Fixture otherFixture, ref WorldManifold worldManifold, ref FixedArray2<PointState> pointStates, ref Manifold manifold)
        {
            bool flag7;
            bool flag = !(((PointState) pointStates[0]) == PointState.Add) && !(((PointState) pointStates[1]) == PointState.Add);
            if (!flag && (otherObject.Health.IsEmpty || !otherObject.DoImpactHit))
            {
                contact.SetEnabled(false);
            }
            else
            {
                Player internalData = (Player) this.InternalData;
                if (!flag && internalData.InAir)
                {
                    Vector2 vector = PointState.Null != pointStates[0] ? worldManifold._points[0] : (PointState.Null != pointStates[1] ? worldManifold._points[1] : internalData.WorldBody.GetPosition());
                    if ((internalData.AirControlBaseVelocity.X < 0f) && (internalData.Contacts.LeftCollisionContactsCount > 0))
                    {
                        float x = internalData.AirControlBaseVelocity.X;
                        float num = 0f;
                        for (int i = 0; i < internalData.Contacts.LeftCollisionContactsCount; i++)
                        {
                            Fixture fixture = internalData.Contacts.LeftCollisionContacts[i].Fixture;
                            if (fixture != null)
                            {
                                num = fixture.GetBody().GetLinearVelocityFromWorldPoint(vector).X;
                                if (num > x)
                                {
                                    x = num;
                                }
                            }
                        }
                        internalData.AirControlBaseVelocity.X = x;
                    }
                    if ((internalData.AirControlBaseVelocity.X > 0f) && (internalData.Contacts.RightCollisionContactsCount > 0))
                    {
                        float num3 = internalData.AirControlBaseVelocity.X;
                        float num4 = 0f;
                        for (int j = 0; j < internalData.Contacts.RightCollisionContactsCount; j++)
                        {
                            Fixture fixture2 = internalData.Contacts.RightCollisionContacts[j].Fixture;
                            if (fixture2 != null)
                            {
                                num4 = fixture2.GetBody().GetLinearVelocityFromWorldPoint(vector).X;
                                if (num4 < num3)
                                {
                                    num3 = num4;
                                }
                            }
                        }
                        internalData.AirControlBaseVelocity.X = num3;
                    }
                }
                if (internalData.CaughtByPlayerID == 0)
                {
                    for (int k = 0; k <= 1; k++)
                    {
                        if ((((PointState) pointStates[k]) == PointState.Add) || ((((PointState) pointStates[k]) == PointState.Persist) && internalData.RefilterContacts))
                        {
                            Vector2 vector3 = worldManifold._normal;
                            if ((ManifoldType.Circles == manifold._type) && (contact.GetFixtureA() == internalData.GetFixtureCircle()))
                            {
                                vector3 = -vector3;
                            }
                            Vector2 zero = Vector2.Zero;
                            float num6 = Vector2.Dot(-internalData.GetGravityLineNormal(), vector3);
                            bool flag2 = internalData.Contacts.IsValidFeetContact(otherFixture, out zero);
                            bool flag3 = flag2 || (num6 >= 0.97f);
                            Vector2 vector5 = ((Vector2) (internalData.LastCaughtInDiveVelocity.HasValue ? internalData.LastCaughtInDiveVelocity.Value : internalData.PreBox2DLinearVelocity)) * internalData.VelocityNetworkFactor;
                            Vector2 point = worldManifold._points[k];
                            Vector2 linearVelocityFromWorldPoint = otherFixture.GetBody().GetLinearVelocityFromWorldPoint(point);
                            Vector2 relativeLinearVelocity = vector5;
                            bool flag4 = internalData.LastCaughtInDiveVelocity.HasValue;
                            if (((GameOwner == GameOwnerEnum.Server) && !internalData.CanDoPlayerAction()) && (relativeLinearVelocity.Y < -9f))
                            {
                                relativeLinearVelocity.Y++;
                            }
                            if (otherObject.InstaGibPlayer && (internalData.StandingOnGround && (otherFixture.GetBody().GetType() == BodyType.Dynamic)))
                            {
                                if ((internalData.GetFixturePolygon() == contact.GetFixtureB()) || (internalData.GetFixturePolygon() == contact.GetFixtureA()))
                                {
                                    contact.SetEnabled(false);
                                }
                                if (num6 < -0.6f)
                                {
                                    if ((null == internalData.StandingOnBody) || (internalData.StandingOnBody.GetType() == BodyType.Static))
                                    {
                                        if ((otherFixture.GetBody() != internalData.StandingOnBody) && ((internalData.GetFixtureCircle() == contact.GetFixtureB()) || (internalData.GetFixtureCircle() == contact.GetFixtureA())))
                                        {
                                            contact.SetEnabled(false);
                                            if (GameOwner != GameOwnerEnum.Client)
                                            {
                                                internalData.GibNextUpdate();
                                            }
                                            return;
                                        }
                                    }
                                }
                            }
                            SFDMath.ProjectUonV(ref linearVelocityFromWorldPoint, ref vector3, out linearVelocityFromWorldPoint);
                            Vector2 vector11 = relativeLinearVelocity - linearVelocityFromWorldPoint;
                            if (!MathUtils.IsValid(vector11))
                            {
                                vector11 = Vector2.Zero;
                            }
                            float num7 = linearVelocityFromWorldPoint.Length();
                            float num8 = relativeLinearVelocity.Length();
                            float num9 = vector11.Length();
                            Vector2 v = vector11;
                            v.Normalize();
                            Vector2 vector13 = relativeLinearVelocity;
                            vector13.Normalize();
                            bool flag5 = false;
                            if (!MathUtils.IsValid(vector13))
                            {
                                vector13 = Vector2.UnitY;
                            }
                            float num10 = Vector2.Dot(vector3, vector13);
                            flag5 = num10 >= 0.38f;
                            if (!flag5)
                            {
                                float num11 = 1f;
                                if (Vector2.Dot(v, vector13) > 0f)
                                {
                                    num11 = 1f - ((1f - (num7 / (num8 + num7))) * 0.5f);
                                }
                                bool flag6 = false;
                                if (num9 >= 2f)
                                {
                                    flag6 = Math.Abs(Vector2.Dot(vector13, vector3)) <= 0.38f;
                                }
                                bool canIgnoreImpact = internalData.CanIgnoreObjectImpact(otherObject);
                                flag7 = ((num7 > 5.5f) && (num9 > 5.5f)) && !canIgnoreImpact;
                                if (flag7 && flag3)
                                {
                                    flag7 = false;
                                }
                                if (canIgnoreImpact)
                                {
                                    num9 *= 0.5f;
                                }
                                bool forceActionAsFall = false;
                                bool flag9 = !(GameOwner == GameOwnerEnum.Client) || internalData.IsLocal;
                                bool willKnockDownPlayer = false;
                                SolveImpactContactHitAction action = SolveImpactContactHitAction.None;
                                float relativeDamage = Player.CalculateFallDamage(num9);
                                float objectDamage = relativeDamage;
                                if (!flag7)
                                {
                                    relativeDamage = Math.Max(relativeDamage - 5.4f, 0f);
                                }
                                if (flag7)
                                {
                                    action = SolveImpactContactHitAction.Fall;
                                }
                                else if (!internalData.Rolling && !internalData.Diving)
                                {
                                    if (internalData.Falling || flag4 || (internalData.IsDead && internalData.PreventFallThroughCloudsActive))
                                    {
                                        action = SolveImpactContactHitAction.FullLandKnockdown;
                                    }
                                    else if (((vector11.Y <= -13.3f) && !flag6) || internalData.LayingOnGround)
                                    {
                                        action = SolveImpactContactHitAction.FullLandKnockdown;
                                    }
                                    else if ((vector11.Y <= -11f) && !flag6)
                                    {
                                        action = SolveImpactContactHitAction.FullLand;
                                    }
                                }
                                if (!internalData.Diving)
                                {
                                    if (action == SolveImpactContactHitAction.None)
                                    {
                                        forceActionAsFall = flag3;
                                        if (!forceActionAsFall && !flag6)
                                        {
                                            if ((relativeLinearVelocity.Y <= -13.3f) || (internalData.Disabled && (num8 > Math.Abs((float) -13.3f))))
                                            {
                                                action = SolveImpactContactHitAction.Fall;
                                            }
                                        }
                                    }
                                    else if (!flag3 && !internalData.LayingOnGround)
                                    {
                                        action = SolveImpactContactHitAction.Fall;
                                    }
                                }
                                if ((action != SolveImpactContactHitAction.None) & flag3)
                                {
                                    internalData.Movement = PlayerMovement.Idle;
                                    internalData.CurrentTargetSpeed = Vector2.Zero;
                                    internalData.StandingOnBody = otherFixture.GetBody();
                                    internalData.StandingOnGround = true;
                                    internalData.InAir = false;
                                    internalData.Falling = false;
                                }
                                if (flag9)
                                {
                                    if ((action == SolveImpactContactHitAction.Fall) || (action == SolveImpactContactHitAction.FullLandKnockdown))
                                    {
                                        if (!flag7)
                                        {
                                            Vector2 vector16 = otherFixture.GetShape().GetSupportVertex(manifold._localNormal);
                                            Vector2 vector18 = otherFixture.GetBody().GetWorldPoint(vector16);
                                            Vector2 vector19 = vector18 - point;
                                            if ((Math.Abs(vector19.X) < 0.04f) && (Math.Abs(vector19.Y) < 0.04f))
                                            {
                                                internalData.AddLedgeGrabFixtureCheck(otherFixture, otherFixture.GetShape().GetSupport(manifold._localNormal), vector18);
                                            }
                                        }
                                    }
                                }
                                ObjectImpactDamageResult damageResult = ObjectImpactDamageResult.None;
                                if (!forceActionAsFall)
                                {
                                    float currentValue = otherObject.Health.CurrentValue;
                                    float objectHealthAfterImpact;
                                    damageResult = this.CheckObjectImpactDamage(internalData, otherFixture, otherObject, point, action, objectDamage, flag7, num11, vector5, ref relativeDamage, out objectHealthAfterImpact);
                                    if (damageResult == ObjectImpactDamageResult.Destroyed)
                                    {
                                        if (otherObject.ClientSyncEnableContactsOnDestroyedByPlayerImpact)
                                        {
                                            willKnockDownPlayer = false;
                                        }
                                        else
                                        {
                                            willKnockDownPlayer = false;
                                            flag3 = false;
                                            contact.SetEnabled(false);
                                            contact.FlagForFiltering();
                                            action = SolveImpactContactHitAction.Fall;
                                            if (GameOwner == GameOwnerEnum.Client)
                                            {
                                                internalData.StartIgnoreBodyID(otherFixture.GetBody().BodyID, internalData.GetAverageLatencyTime() + 25f);
                                            }
                                        }
                                    }
                                    if (damageResult != ObjectImpactDamageResult.None)
                                    {
                                        Vector2 hitDirection = internalData.WorldBody.GetLinearVelocity() * internalData.VelocityNetworkFactor;
                                        internalData.RegisterObjectImpact(otherObject, objectDamage, currentValue, objectHealthAfterImpact, relativeDamage, hitDirection, internalData.WorldBody.GetPosition());
                                    }
                                }
                                switch (action)
                                {
                                    case SolveImpactContactHitAction.Fall:
                                    {
                                        willKnockDownPlayer = !flag7;
                                        Vector2 direction = Vector2.Zero;
                                        if (flag7)
                                        {
                                            if (internalData.Falling || flag4)
                                            {
                                                direction = (Vector2) (-vector11 * 0.2f);
                                            }
                                            else
                                            {
                                                direction = (Vector2) ((-vector11 * 0.2f) + (Vector2.UnitY * 2.5f));
                                            }
                                        }
                                        if (flag9)
                                        {
                                            internalData.Fall(direction);
                                            internalData.ForceServerPositionState();
                                        }
                                        else
                                        {
                                            internalData.SimulateFall(direction);
                                        }
                                        break;
                                    }
                                    case SolveImpactContactHitAction.FullLand:
                                        internalData.PerformFullLand();
                                        break;

                                    case SolveImpactContactHitAction.FullLandKnockdown:
                                        willKnockDownPlayer = true;
                                        internalData.PerformFullLandKnockdown();
                                        if (internalData.IsDead && (otherFixture.IsCloud() && internalData.PreventFallThroughCloudsActive))
                                        {
                                            flag2 = false;
                                        }
                                        break;

                                    default:
                                        break;
                                }
                                if ((willKnockDownPlayer && (damageResult != ObjectImpactDamageResult.Destroyed)) && !otherObject.IgnoreBounceChecks)
                                {
                                    relativeLinearVelocity = internalData.PreBox2DLinearVelocity * internalData.VelocityNetworkFactor;
                                    num8 = relativeLinearVelocity.Length();
                                    internalData.Contacts.AddBounceContact(otherFixture, point, vector3, internalData.WorldBody.GetPosition(), relativeLinearVelocity, vector13, num8);
                                }
                                if (flag2 && (((internalData.StandingOnBody != otherFixture.GetBody()) || !internalData.CheckIgnoreStandingOnBodyVelocity(otherObject)) && internalData.CheckRelativeVelocitySpeedOnFixturePositive(otherFixture, vector3, 2f)))
                                {
                                    Vector2 vector20 = otherFixture.GetBody().GetLinearVelocityFromWorldPoint(zero);
                                    internalData.WorldBody.SetLinearVelocity(vector20);
                                    internalData.AirControlBaseVelocity = vector20;
                                }
                                if ((GameOwner != GameOwnerEnum.Server) && (flag3 & (num9 > 4f)) && (damageResult != ObjectImpactDamageResult.Destroyed))
                                {
                                    SoundHandler.PlaySound("PlayerLand", internalData.Position, this.GameWorld);
                                }
                            }
                        }
                    }
                    internalData.LastCaughtInDiveVelocity = null;
                    internalData.RefilterContacts = false;
                }
            }
        }

        public override void SetMaxFire()
        {
            this.Fire.IgnitionValue = 46f;
            this.TakeFireDamage(0f, 99999f);
            this.StartTrackingFireValues();
        }

        public override void ClearFire()
        {
            Player internalData = (Player) this.InternalData;
            internalData.BurningInferno = false;
            this.Fire.SmokeTime = 0f;
            this.Fire.BurnTime = 0f;
            this.Fire.IgnitionValue = 0f;
        }

        public override void TakeFireDamage(float damage, float igniteValue)
        {
            if (base.GameOwner != GameOwnerEnum.Client)
            {
                Player internalData = (Player) this.InternalData;
                if (!internalData.IsDead || !internalData.Burned)
                {
                    float num = 1f;
                    if (this.Fire.IgnitionValue < 22f)
                    {
                        num = 2f;
                    }
                    this.Fire.IgnitionValue += igniteValue * num;
                    if (this.Fire.IgnitionValue >= 46f)
                    {
                        this.Fire.IgnitionValue = 46f;
                        if (!internalData.BurningInferno)
                        {
                            internalData.BurningInferno = true;
                            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Player set fire rank 2");
                        }
                    }
                    if (this.Fire.IgnitionValue >= 22f)
                    {
                        this.Fire.BurnTime = 5000f;
                    }
                }
                else
                {
                    internalData.BurningInferno = false;
                    if (this.Fire.IgnitionValue > 22f)
                    {
                        this.Fire.IgnitionValue = 22f;
                        this.Fire.BurnTime = 5000f;
                    }
                }
                if (this.Fire.IgnitionValue >= 5f)
                {
                    this.Fire.SmokeTime = 3000f;
                }
                if (this.Fire.IsBurning)
                {
                    internalData.TakeFireDamage(damage * base.Tile.Material.Resistance.Fire.Modifier);
                }
            }
        }

        public override bool CanTakeFireDamage
        {
            get
            {
                Player internalData = (Player) this.InternalData;
                return !internalData.Burned;
            }
        }

        public override bool CanBurn
        {
            get
            {
                Player internalData = (Player) this.InternalData;
                return !internalData.Burned;
            }
        }

        private enum ObjectImpactDamageResult
        {
            None,
            PlayerDamage,
            Damaged,
            Destroyed
        }

        private enum SolveImpactContactHitAction
        {
            None,
            FullLandKnockdown,
            FullLand,
            Fall
        }
    }
}
