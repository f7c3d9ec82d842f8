using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace SFD.Objects
{
    /// <summary>
    /// Class used to create special collision behaviors between two or more objects.
    /// </summary>
    public class ObjectAlterCollisionTile : ObjectTransparent
    {
        /// <summary>
        /// To make the object work in multiplayer/server environment we have to save the 
        /// values before the targeted object(s) have been altered, this is changing complex objects
        /// but that's the tradeoff
        /// To do the actual restoration of the objects, we're using the revert method
        /// </summary>
        private Dictionary<string, Tuple<ushort, ushort, ushort, bool, bool, bool, bool>> m_oldValues;

        /// <summary>
        /// IDs parsed from JointBodies at the last apply. Revert walks the same array to undo the
        /// bodyIDToIgnore counts, so it must stay unchanged between an apply and its revert.
        /// </summary>
        private int[] m_targets;
        /// <summary>
        /// Stays false until FinalizeProperties, so property changes made during setup do not alter
        /// any target.
        /// </summary>
        private bool m_enableLiveUpdate;
        /// <summary>
        /// True only from a finished DoCollisionAlterting until the next revert, so each apply is
        /// undone at most once.
        /// </summary>
        private bool m_alteringDone;

        public ObjectAlterCollisionTile(ObjectDataStartParams startParams) :
            base(startParams, 0.5f)
        {
            this.ScriptBridge = new ObjectAlterCollisionTileScriptBridge(this, (ObjectDataScriptBridge)this.ScriptBridge);
            this.Use2XTexture();
        }

        public override void Initialize()
        {
            // The tile's own body is taken out of body syncing.
            this.GameWorld.RemoveBodyToSync(this.BodyData);
            // Drawn only in edit mode.
            this.DoDraw = this.GameWorld.EditMode;
        }

        public override void SetProperties()
        {
            this.Properties.Remove(ObjectPropertyID.Object_BodyType);
            this.Properties.Add(ObjectPropertyID.JointBodies, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.AlterCollisionDisableCollisionEachOther, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.AlterCollisionDisableCategoryBitValue, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.AlterCollisionDisableMaskBitsValue, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.AlterCollisionDisableAboveBitsValue, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.AlterCollisionDisableProjectileHit, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.AlterCollisionDisablePlayerMelee, ObjectPropertyID.NONE);

            // The three hex properties share one validator. It rejects anything that is not
            // exactly four hex digits, so the later UInt16.Parse calls get only "0000" to "FFFF".
            this.Properties.Get(ObjectPropertyID.AlterCollisionDisableCategoryBitValue).ObjectPropertyInstanceValueChangingEvent += ObjectAlterCollisionTile_ObjectPropertyInstanceValueChangingEvent;
            this.Properties.Get(ObjectPropertyID.AlterCollisionDisableMaskBitsValue).ObjectPropertyInstanceValueChangingEvent += ObjectAlterCollisionTile_ObjectPropertyInstanceValueChangingEvent;
            this.Properties.Get(ObjectPropertyID.AlterCollisionDisableAboveBitsValue).ObjectPropertyInstanceValueChangingEvent += ObjectAlterCollisionTile_ObjectPropertyInstanceValueChangingEvent;
        }

        #region Set/Get

        /// <summary>
        /// Wether or not the targeted objects shall not collide with each other
        /// </summary>
        /// <param name="value"></param>
        public void SetAlterCollisionDisableCollisionEachOther(bool value)
        {
            this.Properties.Get(ObjectPropertyID.AlterCollisionDisableCollisionEachOther).Value = value;
        }

        /// <summary>
        /// Wether or not the targeted objects shall not collide with each other
        /// </summary>
        public bool GetAlterCollisionDisableCollisionEachOther()
        {
            return (bool)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableCollisionEachOther).Value;
        }

        /// <summary>
        /// Wether or not the targeted objects shall not take bullet damage
        /// </summary>
        /// <param name="value"></param>
        public void SetAlterCollisionDisableProjectileHit(bool value)
        {
            this.Properties.Get(ObjectPropertyID.AlterCollisionDisableProjectileHit).Value = value;
        }

        /// <summary>
        /// Whether or not the targeted objects shall not take bullet damage
        /// </summary>
        public bool GetAlterCollisionDisableProjectileHit()
        {
            return (bool)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableProjectileHit).Value;
        }

        /// <summary>
        /// Wether or not the targeted objects shall NOT be punched,
        /// kicked, or kick anyone when it's being colliding with a player
        /// </summary>
        /// <param name="value"></param>
        public void SetAlterCollisionDisablePlayerMelee(bool value)
        {
            this.Properties.Get(ObjectPropertyID.AlterCollisionDisablePlayerMelee).Value = value;
        }

        /// <summary>
        /// Whether or not the targeted objects shall NOT be punched,
        /// kicked, or kick anyone when it's being colliding with a player
        /// </summary>
        public bool GetAlterCollisionDisablePlayerMelee()
        {
            return (bool)this.Properties.Get(ObjectPropertyID.AlterCollisionDisablePlayerMelee).Value;
        }

        /// <summary>
        /// The targeted objects' new category bit mask
        /// </summary>
        /// <param name="value"></param>
        public void SetAlterCollisionDisableCategoryBitValue(ushort value)
        {
            // Stored as four uppercase hex digits, the same form the validator accepts: 18 becomes
            // "0012".
            this.Properties.Get(ObjectPropertyID.AlterCollisionDisableCategoryBitValue).Value = value.ToString("X4");
        }

        /// <summary>
        /// The targeted objects' new category bit mask
        /// </summary>
        public ushort GetAlterCollisionDisableCategoryBitValue()
        {
            // Plain hex with no "0x" prefix: "FFFF" parses to 65535, the ushort maximum.
            return UInt16.Parse((string)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableCategoryBitValue).Value, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// The targeted objects' new mask bit mask
        /// </summary>
        /// <param name="value"></param>
        public void SetAlterCollisionDisableMaskBitsValue(ushort value)
        {
            this.Properties.Get(ObjectPropertyID.AlterCollisionDisableMaskBitsValue).Value = value.ToString("X4");
        }

        /// <summary>
        /// The targeted objects' new mask bit mask
        /// </summary>
        public ushort GetAlterCollisionDisableMaskBitsValue()
        {
            return UInt16.Parse((string)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableMaskBitsValue).Value, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// The targeted objects' new above bit mask
        /// </summary>
        /// <param name="value"></param>
        public void SetAlterCollisionDisableAboveBitsValue(ushort value)
        {
            this.Properties.Get(ObjectPropertyID.AlterCollisionDisableAboveBitsValue).Value = value.ToString("X4");
        }

        /// <summary>
        /// The targeted objects' new above bit mask
        /// </summary>
        public ushort GetAlterCollisionDisableAboveBitsValue()
        {
            return UInt16.Parse((string)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableAboveBitsValue).Value, System.Globalization.NumberStyles.AllowHexSpecifier);
        }
        #endregion

        private void ObjectAlterCollisionTile_ObjectPropertyInstanceValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
        {
            //The value is parsed in the collision altering function,
            //we just have to make sure it's valid before we let it by
            string checkVal = (string)args.NewValue;
            // Uppercasing lets lowercase input through, and the uppercase form is what gets
            // stored.
            checkVal = checkVal.ToUpper();
            // Exactly four characters, so "12" or "00012" are cancelled, not padded or trimmed,
            // and the value always fits a ushort.
            if (checkVal.Length != 4)
            {
                args.Cancel = true;
                return;
            }

            bool isHEXChar = false;
            char[] validHEX = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
            foreach (char c in checkVal)
            {
                isHEXChar = false;
                foreach (char c2 in validHEX)
                {
                    if (c == c2)
                    {
                        isHEXChar = true;
                        break;
                    }
                }
                if (!isHEXChar)
                {
                    args.Cancel = true;
                    return;
                }
            }
            // Writes back the uppercased form.
            args.NewValue = checkVal;
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (m_enableLiveUpdate)
            {
                // Reapplies from scratch, because DoCollisionAlterting reverts first.
                this.DoCollisionAlterting();
            }
        }

        public override void OnRemoveObject()
        {
            // Removing the tile restores the targets' saved filter values.
            this.RevertCollisionAltering();
        }

        public override void FinalizeProperties()
        {
            m_enableLiveUpdate = true;
            this.DoCollisionAlterting();
        }

        private void DoCollisionAlterting()
        {
            // Revert must come first. Apply saves the fixtures' current values as the ones to
            // restore, so saving over an earlier alteration would keep the altered bits. It would
            // also add a second set of bodyIDToIgnore counts.
            this.RevertCollisionAltering();

            //Read the values, we're doing this at the start for better readability
            ushort disableCategoryBits = UInt16.Parse((string)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableCategoryBitValue).Value, System.Globalization.NumberStyles.AllowHexSpecifier);
            ushort disableMaskBits = UInt16.Parse((string)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableMaskBitsValue).Value, System.Globalization.NumberStyles.AllowHexSpecifier);
            ushort disableAboveBits = UInt16.Parse((string)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableAboveBitsValue).Value, System.Globalization.NumberStyles.AllowHexSpecifier);
            bool disableCollisionEachOther = (bool)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableCollisionEachOther).Value;
            bool disableProjectileHit = (bool)this.Properties.Get(ObjectPropertyID.AlterCollisionDisableProjectileHit).Value;
            bool disablePlayerMelee = (bool)this.Properties.Get(ObjectPropertyID.AlterCollisionDisablePlayerMelee).Value;

            // A new map for each apply, keyed "objectID_fixtureIndex".
            m_oldValues = new Dictionary<string, Tuple<ushort, ushort, ushort, bool, bool, bool, bool>>();

            // m_targets is kept for ApplyCollisionAltering, which adds every target ID, the
            // fixture's own included, to the ignore list.
            m_targets = Converter.StringToIntArray((string)this.Properties.Get(ObjectPropertyID.JointBodies).Value);
            if (m_targets != null)
            {
                foreach (int target in m_targets)
                {
                    // ID 0 is skipped without a lookup, and IDs that no longer resolve are skipped
                    // too.
                    ObjectData targetData = (target != 0 ? this.GameWorld.GetObjectDataByID(target) : null);
                    if (targetData != null)
                    {
                        for (Fixture f = targetData.Body.GetFixtureList(); f != null; f = f.GetNext())
                        {
                            this.ApplyCollisionAltering(targetData, f, disableCategoryBits, disableMaskBits, disableAboveBits, disableCollisionEachOther, disableProjectileHit, disablePlayerMelee);
                        }

                        //Some objects have multiple bodies, which makes collision handling a bit complicated
                        //For example, the players has 2 bodies, one for waist up, and one for legs
                        //But it gets even weirder with conveyor belts, which have two fixtures each
                        //That can have different masking values...
                        //That's we need to alter the wheels too :(
                        if (targetData is ObjectConveyorBelt)
                        {
                            // The wheels are separate objects with their own bodies, so their
                            // fixtures are altered and saved under their own IDs.
                            List<ObjectData> wheels = ((ObjectConveyorBelt)targetData).GetConveyorBeltWheels();
                            if (wheels != null)
                            {
                                foreach (ObjectData wheel in wheels)
                                {
                                    for (Fixture f = wheel.Body.GetFixtureList(); f != null; f = f.GetNext())
                                    {
                                        this.ApplyCollisionAltering(wheel, f, disableCategoryBits, disableMaskBits, disableAboveBits, disableCollisionEachOther, disableProjectileHit, disablePlayerMelee);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Set even when no target resolved, so the next revert still clears m_oldValues and
            // m_targets.
            m_alteringDone = true;
        }

        private void ApplyCollisionAltering(ObjectData od, Fixture f, ushort disableCategoryBits, ushort disableMaskBits, ushort disableAboveBits, bool disableCollisionEachOther, bool disableProjectileHit, bool disablePlayerMelee)
        {
            //Fixture filtering
            Filter fF;
            // Changes to fF reach the fixture through SetFilterData at the end.
            f.GetFilterData(out fF);

            //Save the old values so we can do the revert later on
            m_oldValues.Add(od.ObjectID + "_" + f.TileFixtureIndex.ToString(), new Tuple<ushort, ushort, ushort, bool, bool, bool, bool>(fF.categoryBits, fF.maskBits, fF.aboveBits, f.ProjectileHit, fF.punchable, fF.kickable, fF.kickableTop));

            //Collision each other is also done by using a filter
            if (disableCollisionEachOther)
            {
                // Counts per target ID let several tiles ignore the same body. With two tiles the
                // count is 2, and one revert drops it to 1, so that body is still ignored.
                if (fF.bodyIDToIgnore == null)
                {
                    fF.bodyIDToIgnore = new Dictionary<int, ushort>();
                }
                for (int i = 0; i < m_targets.Length; i++)
                {
                    if (!fF.bodyIDToIgnore.ContainsKey(m_targets[i]))
                    {
                        fF.bodyIDToIgnore.Add(m_targets[i], 1);
                    }
                    else
                    {
                        fF.bodyIDToIgnore[m_targets[i]]++;
                    }
                }
            }

            // Bits are only cleared, never set: category 0x0003 with disable bits 0x0001 gives
            // 0x0002. A disable value of "0000" leaves the filter as it was.
            fF.categoryBits = (ushort)(fF.categoryBits & ~disableCategoryBits);
            fF.maskBits = (ushort)(fF.maskBits & ~disableMaskBits);
            fF.aboveBits = (ushort)(fF.aboveBits & ~disableAboveBits);

            // These flags are only switched off. When an option is false, the fixture keeps its
            // current setting.
            if (disableProjectileHit)
            {
                f.ProjectileHit = false;
            }

            if (disablePlayerMelee)
            {
                fF.kickable = false;
                fF.kickableTop = false;
                fF.punchable = false;
            }

            f.SetFilterData(ref fF);
        }

        private void RevertCollisionAltering(ObjectData od, Fixture f)
        {
            //Fixture filtering
            Filter fF;
            f.GetFilterData(out fF);

            // Same key format as in apply; this concatenation converts the index implicitly.
            string key = od.ObjectID + "_" + f.TileFixtureIndex;
            if (m_oldValues.ContainsKey(key))
            {
                // Each target's count drops by one. An entry reaching 0 is removed, and an empty
                // map goes back to null so the filter has no ignore list.
                if (fF.bodyIDToIgnore != null)
                {
                    for (int i = 0; i < m_targets.Length; i++)
                    {
                        if (fF.bodyIDToIgnore.ContainsKey(m_targets[i]))
                        {
                            fF.bodyIDToIgnore[m_targets[i]]--;
                            if (fF.bodyIDToIgnore[m_targets[i]] <= 0)
                            {
                                fF.bodyIDToIgnore.Remove(m_targets[i]);
                            }
                        }
                    }
                    if (fF.bodyIDToIgnore.Count == 0)
                    {
                        fF.bodyIDToIgnore = null;
                    }
                }

                // All seven saved values go back in the order they were stored.
                fF.categoryBits = m_oldValues[key].Item1;
                fF.maskBits = m_oldValues[key].Item2;
                fF.aboveBits = m_oldValues[key].Item3;
                f.ProjectileHit = m_oldValues[key].Item4;
                fF.punchable = m_oldValues[key].Item5;
                fF.kickable = m_oldValues[key].Item6;
                fF.kickableTop = m_oldValues[key].Item7;
                f.SetFilterData(ref fF);
            }
            else
            {
                // A fixture with no saved entry only produces a warning and is left as it is.
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "RevertCollisionAltering failed to lookup '" + key + "' for object '" + od.MapObjectID + "'");
            }
        }

        private void RevertCollisionAltering()
        {
            // There is nothing to undo unless an apply has finished with a target list.
            if (m_alteringDone && m_targets != null)
            {
                //First reset the target objects' collision, to reduce object lookups
                foreach (int target in m_targets)
                {
                    ObjectData targetData = (target != 0 ? this.GameWorld.GetObjectDataByID(target) : null);
                    if (targetData != null)
                    {
                        for (Fixture f = targetData.Body.GetFixtureList(); f != null; f = f.GetNext())
                        {
                            this.RevertCollisionAltering(targetData, f);
                        }

                        //Some objects have multiple bodies, which makes collision handling a bit complicated
                        //For example, the players has 2 bodies, one for waist up, and one for legs
                        //But it gets even weirder with conveyor belts, which have two fixtures each
                        //That can have different masking values...
                        //That's we need to alter the wheels too :(
                        if (targetData is ObjectConveyorBelt)
                        {
                            List<ObjectData> wheels = ((ObjectConveyorBelt)targetData).GetConveyorBeltWheels();
                            if (wheels != null)
                            {
                                foreach (ObjectData wheel in wheels)
                                {
                                    for (Fixture f = wheel.Body.GetFixtureList(); f != null; f = f.GetNext())
                                    {
                                        this.RevertCollisionAltering(wheel, f);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Cleared whether or not anything was reverted; the next apply creates a new map.
            if (m_oldValues != null)
            {
                m_oldValues.Clear();
                m_oldValues = null;
            }
            m_targets = null;
            m_alteringDone = false;
        }

        private int[] m_lastJointTargets;
        private string m_lastJointBodiesValue = "";
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            // Targets are reparsed only when the JointBodies string changes, not on every draw.
            if (m_lastJointBodiesValue != (string)this.Properties.Get(ObjectPropertyID.JointBodies).Value)
            {
                m_lastJointBodiesValue = (string)this.Properties.Get(ObjectPropertyID.JointBodies).Value;
                m_lastJointTargets = Converter.StringToIntArray(m_lastJointBodiesValue);
            }

            Vector2 worldPos = this.GetWorldPosition();
            if (m_lastJointTargets != null)
            {
                foreach (int target in m_lastJointTargets)
                {
                    ObjectData targetData = (target != 0 ? this.GameWorld.GetObjectDataByID(target) : null);
                    if (targetData != null)
                    {
                        this.GameWorld.DrawLine(spriteBatch, worldPos, targetData.GetWorldCenterPosition(), Color.Orange, 1.5f);
                        // Each target found gets a line and a highlight for this frame in the
                        // editor.
                        this.GameWorld.EditHighlightObjectsOnce.Add(targetData);
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            base.Draw(spriteBatch, ms);
        }

        public override void Dispose()
        {
            if (!this.IsDisposed)
            {
                // The validators are unhooked only on the first Dispose, matching the IsDisposed
                // guard.
                this.Properties.Get(ObjectPropertyID.AlterCollisionDisableCategoryBitValue).ObjectPropertyInstanceValueChangingEvent -= ObjectAlterCollisionTile_ObjectPropertyInstanceValueChangingEvent;
                this.Properties.Get(ObjectPropertyID.AlterCollisionDisableMaskBitsValue).ObjectPropertyInstanceValueChangingEvent -= ObjectAlterCollisionTile_ObjectPropertyInstanceValueChangingEvent;
                this.Properties.Get(ObjectPropertyID.AlterCollisionDisableAboveBitsValue).ObjectPropertyInstanceValueChangingEvent -= ObjectAlterCollisionTile_ObjectPropertyInstanceValueChangingEvent;
            }
            base.Dispose();
        }
    }
}
