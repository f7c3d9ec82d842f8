/*
 * Implements a button or lever that players can activate within range or that other triggers can
 * fire. Each press sets the animation frame through a synced method, plays a sound, runs the
 * script callback and fires the target nodes. Two timers block further presses: a state timer of
 * at least 200 ms, then a 1 ms delay timer. Both are counted down in UpdateObject, which is
 * enabled on each press and disabled once both timers expire. While either timer runs,
 * TriggerNodeInner refuses the press and GetActivateableHighlightObject returns null.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SFD.Effects;

namespace SFD.Objects
{
    public class ObjectButtonTrigger : ObjectTriggerBase
    {
        /// <summary>
        /// Short cooldown that counts down only after the state timer has run out. Each press sets
        /// it to 1 ms, so the button stays locked for at least one more update after the pressed
        /// state ends.
        /// </summary>
        private float m_buttonPressedDelayTimer;
        /// <summary>
        /// Milliseconds left in the pressed state. When it runs out, objects other than the lever
        /// return to frame 0.
        /// </summary>
        private float m_buttonPressedStateTimer;
        public ObjectButtonTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {
            this.ScriptBridge = new ObjectButtonTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);
        }

        public override void Initialize()
        {
            this.Activateable = true;
            this.ActivateableHighlightning = true;
            this.ActivateRange = 16f;
        }

        public override void SetProperties()
        {
            Properties.Add(ObjectPropertyID.Delay, ObjectPropertyID.NONE);
            Properties.Get(ObjectPropertyID.Delay).SetInitialValue(200);

            SetBaseTriggerProperties();
        }

        public int GetDelay()
        {
            return (int)Properties.Get(ObjectPropertyID.Delay).Value;
        }
        public void SetDelay(int value)
        {
            // Negative delays are stored as 0, but TriggerNodeInner still applies its 200 ms
            // floor.
            if (value < 0) value = 0;
            Properties.Get(ObjectPropertyID.Delay).Value = value;
        }

        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            return TriggerNodeInner(sender);
        }

        private bool TriggerNodeInner(SFDGameScriptInterface.BaseObject sender)
        {
            // A running timer means a press is still in progress, so the call is rejected and
            // reports false.
            if (m_buttonPressedDelayTimer > 0.0f || m_buttonPressedStateTimer > 0.0f) return false;
            if (!this.GameWorld.CheckTriggerExecution(this, sender)) return false;

            int frame = 1;
            if (this.MapObjectID == "LEVER00")
            {
                // The lever toggles between frames 0 and 1: frame 0 gives 1 and frame 1 gives 0.
                // Other objects always show frame 1 until UpdateObject sets them back to 0.
                frame = (this.CurrentAnimation.CurrentFrame + 1) % 2;
            }
            else
            {
                frame = 1;
            }

            ObjectDataSyncedMethod syncedMethod = new ObjectDataSyncedMethod(ObjectDataSyncedMethod.Methods.AnimationSetFrame, this.GameWorld.ElapsedTotalTime, frame, true);
            this.SyncedMethod(syncedMethod);

            // The pressed state lasts the Delay property with a 200 ms floor. A delay of 50 gives
            // 200 ms, and a delay of 500 gives 500 ms.
            m_buttonPressedStateTimer = Math.Max(200, (int)Properties.Get(ObjectPropertyID.Delay).Value);
            m_buttonPressedDelayTimer = 1.0f;

            SoundHandler.PlaySound("ButtonPush1", this.GetWorldCenterPosition(), 1.0f, this.GameWorld);
            // Updates are needed only while the timers run; UpdateObject turns them off again.
            this.EnableUpdateObject();

            //Trigger
            if (this.CheckScriptTriggerMethodToRunOK(ScriptBridge, sender))
            {
                this.TriggerTargetNodes(ScriptBridge);
            }

            return true;
        }

        public override void UpdateObject(float ms)
        {
            if (m_buttonPressedStateTimer > 0f)
            {
                m_buttonPressedStateTimer -= ms;
                // The lever keeps its toggled frame, while other objects are set back to frame 0.
                // Because of the else branch, the delay timer is not decremented in this same
                // update.
                if (m_buttonPressedStateTimer <= 0f && !(this.MapObjectID == "LEVER00"))
                {
                    ObjectDataSyncedMethod syncedMethod = new ObjectDataSyncedMethod(ObjectDataSyncedMethod.Methods.AnimationSetFrame, this.GameWorld.ElapsedTotalTime, 0, true);
                    this.SyncedMethod(syncedMethod);
                }
            } else if (m_buttonPressedDelayTimer > 0f)
            {
                m_buttonPressedDelayTimer -= ms;
                if (m_buttonPressedDelayTimer <= 0f)
                {
                    this.DisableUpdateObject();
                }
            }
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ScriptTriggerEnabled)
            {
                Activateable = (bool)propertyChanged.Base.Value;
                ActivateableHighlightning = (bool)propertyChanged.Base.Value;
            }
        }

        public override ObjectData GetActivateableHighlightObject()
        {
            if (!(bool)Properties.Get(ObjectPropertyID.ScriptTriggerEnabled).Value ||
                   !this.Activateable) return null;

            if (m_buttonPressedDelayTimer > 0f || m_buttonPressedStateTimer > 0f) return null;

            return this;
        }

        public override void Activate(ObjectData sender)
        {
            // Player activation passes the sender's script bridge, or null when there is no
            // sender, and ignores the result.
            TriggerNodeInner(sender != null ? sender.GetScriptBridge() : null);
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // Draws with a white tint at 0.5 alpha.
            this.DrawBase(spriteBatch, ms, new Color(1, 1, 1, 0.5f));
        }
    }
}
