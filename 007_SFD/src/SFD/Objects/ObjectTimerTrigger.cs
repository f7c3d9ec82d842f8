/*
 * A trigger that, once activated outside edit mode, counts down a configured interval each update
 * and fires its target nodes whenever the countdown reaches zero. TriggerNode reads the interval
 * and repeat count from the properties and enables per-frame updates. UpdateObject then spends
 * frame time and reloads the interval after each firing, and it stops updating once the repeats
 * run out. In edit mode the interval value is drawn next to the object.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using System;

namespace SFD.Objects
{
    public class ObjectTimerTrigger : ObjectTriggerBase
    {
        private float m_timeInterval;
        private int m_repeatCount;

        /// <summary>
        /// While true, further activations are ignored, so a running timer cannot be restarted or
        /// reset.
        /// </summary>
        private bool m_running;

        public ObjectTimerTrigger(ObjectDataStartParams startParams):base(startParams)
        {
            this.ScriptBridge = new ObjectTimerTriggerScriptBridge(this, this.ScriptBridge);
            this.Use2XTexture();
        }

        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
        }

        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.ScriptTimerInterval, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptTimerRepeatCount, ObjectPropertyID.NONE);
            this.SetBaseTriggerProperties();
        }

        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            if (!m_running)
            {
                if (this.GameWorld.CheckTriggerExecution(this, sender))
                {
                    if (!this.GameWorld.EditMode)
                    {
                        this.m_running = true;
                        this.m_repeatCount = (int)this.Properties.Get(ObjectPropertyID.ScriptTimerRepeatCount).Value;
                        // The interval property is cast to int before being stored in the float
                        // countdown.
                        this.m_timeInterval = (int)this.Properties.Get(ObjectPropertyID.ScriptTimerInterval).Value;

                        this.EnableUpdateObject();
                    }

                    // In edit mode this still returns true without starting the timer.
                    return true;
                }
            }

            return false;
        }

        public override void UpdateObject(float ms)
        {
            if (this.IsEnabled)
            {
                if (this.m_running)
                {
                    this.m_timeInterval -= ms;
                    if (this.m_timeInterval <= 0)
                    {
                        // Reloading the full interval discards any overshoot, so timing drifts
                        // slightly later than exact multiples of the interval.
                        this.m_timeInterval = (int)this.Properties.Get(ObjectPropertyID.ScriptTimerInterval).Value;

                        // A repeat count of zero or less is never decremented, so the timer keeps
                        // firing with no end; for example, a count of 3 fires three times and
                        // stops at the third firing.
                        if (this.m_repeatCount > 0)
                        {
                            this.m_repeatCount--;
                            if (this.m_repeatCount <= 0)
                            {
                                this.DisableUpdateObject();
                                this.m_running = false;
                            }
                        }

                        //Don't check trigger count and such
                        if (this.CheckScriptTriggerMethodToRunOK(this.ScriptBridge, null))
                        {
                            // The final firing still happens after updates have been disabled in
                            // the step above. Passing null as the sender skips the sender-based
                            // checks.
                            this.TriggerTargetNodes(this.ScriptBridge);
                        }
                    }
                }
            }
        }
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            if (Constants.FontSimple != null)
            {
                int time = (int)Properties.Get(ObjectPropertyID.ScriptTimerInterval).Value;
                // Capping the zoom at 1 keeps the label from growing past its native size when the
                // camera zooms in.
                float zoom = Math.Min(SFD.Camera.Zoom,1f);
                Vector2 pos = SFD.Camera.ConvertWorldToScreen(GetWorldCenterPosition() + new Vector2(3,-3));
                Constants.DrawString(spriteBatch, Constants.FontSimple, time.ToString(), pos, Color.White, 0.0f, Vector2.Zero, zoom, SpriteEffects.None, 0);
            }
            base.EditDrawExtraData(spriteBatch);
        }
    }
}
