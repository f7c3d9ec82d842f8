/*
 * Makes a popup-message trigger usable from game scripts by pairing two references. The trigger
 * object supplies the message text and colour. A shared trigger base bridge receives every other
 * scripting member unchanged, covering enabling, firing, linked triggers, fire, animation,
 * physics, health, identity and removal. Removal state comes from the base bridge. Once the base
 * is gone or reports removal, the message and colour members stop touching the trigger and return
 * fixed defaults instead. Dispose only clears the references after removal.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.States;
using SFD.Tiles;

namespace SFD.Objects
{
    public class ObjectPopupMessageTriggerScriptBridge : SFDGameScriptInterface.IObjectPopupMessageTrigger
    {
        /// <summary>
        /// The wrapped trigger. Only the message and colour members read it, and Dispose sets it to
        /// null.
        /// </summary>
        private ObjectPopupMessageTrigger m_trigger;
        /// <summary>
        /// The shared bridge that carries all general object and trigger behaviour. Whether it is
        /// null or removed decides IsRemoved for this wrapper.
        /// </summary>
        private ObjectTriggerBaseScriptBridge m_base;

        /// <summary>
        /// Both arguments are stored as given and nothing checks them for null, so a null base
        /// bridge makes this wrapper count as removed from the start.
        /// </summary>
        public ObjectPopupMessageTriggerScriptBridge(ObjectPopupMessageTrigger objectData, ObjectTriggerBaseScriptBridge baseScriptBridge) 
        {
            this.m_trigger = objectData;
            this.m_base = baseScriptBridge;
        }

        /// <summary>
        /// The finalizer has an empty body, so references are released only through an explicit
        /// Dispose call.
        /// </summary>
        ~ObjectPopupMessageTriggerScriptBridge() { }

        /// <summary>
        /// Does nothing while the object is still live. Once removed, it drops the trigger
        /// reference, then disposes and drops the base bridge. A second call finds m_base already
        /// null, so the base is disposed at most once through this wrapper. IsRemoved stays true
        /// afterwards because it treats a null base as removed.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsRemoved)
            {
                this.m_trigger = null;
                if (this.m_base != null)
                {
                    this.m_base.Dispose();
                }
                this.m_base = null;
            }
        }

        /// <summary>
        /// A removed object yields the empty string, so the cleared trigger reference is never
        /// reached.
        /// </summary>
        public override string GetPopupMessage()
        {
            if (this.IsRemoved)
            {
                return "";
            }

            return this.m_trigger.GetPopupMessage();
        }

        public override void SetPopupMessage(string message)
        {
            if (this.IsRemoved)
            {
                return;
            }

            this.m_trigger.SetPopupMessage(message);
        }

        /// <summary>
        /// A removed object reports white. Otherwise the XNA colour from the trigger is copied
        /// channel by channel into the scripting colour. Only red, green and blue are passed, so an
        /// XNA colour (255, 128, 0, 100) comes back as (255, 128, 0).
        /// </summary>
        public override SFDGameScriptInterface.Color GetColor()
        {
            if (this.IsRemoved)
            {
                return SFDGameScriptInterface.Color.White;
            }

            Microsoft.Xna.Framework.Color color = this.m_trigger.GetPopupMessageColor();
            return new SFDGameScriptInterface.Color(color.R, color.G, color.B);
        }

        public override void SetColor(SFDGameScriptInterface.Color color)
        {
            if (this.IsRemoved)
            {
                return;
            }

            // The casts select XNA's integer RGB constructor, which clamps each channel to 0..255
            // and makes the colour fully opaque. For example, a script colour (10, 20, 30) becomes
            // XNA (10, 20, 30, 255).
            var xnaColor = new Microsoft.Xna.Framework.Color((int)color.R, (int)color.G, (int)color.B);
            m_trigger.SetPopupMessageColor(xnaColor);
        }

        /// <summary>
        /// From here on, each member forwards straight to the base bridge with the same arguments
        /// and result. Unlike the message and colour members, these do no removed check of their
        /// own.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            this.m_base.SetEnabled(enabled);
        }

        public override bool IsEnabled
        {
            get
            {
                return this.m_base.IsEnabled;
            }
        }

        public override bool Trigger()
        {
            return this.m_base.Trigger();
        }

        public override bool ActivateOnStartup
        {
            get
            {
                return this.m_base.ActivateOnStartup;
            }
        }

        public override void SetActivateOnStartup(bool value)
        {
            this.m_base.SetActivateOnStartup(value);
        }

        public override string GetScriptMethod()
        {
            return this.m_base.GetScriptMethod();
        }

        public override void SetScriptMethod(string method)
        {
            this.m_base.SetScriptMethod(method);
        }

        /// <summary>
        /// Linked trigger objects are kept entirely by the base bridge, so all four trigger-list
        /// members act on one shared list.
        /// </summary>
        public override SFDGameScriptInterface.IObjectTrigger[] GetTriggerObjects()
        {
            return this.m_base.GetTriggerObjects();
        }

        public override void SetTriggerObjects(IEnumerable<SFDGameScriptInterface.IObjectTrigger> triggers)
        {
            this.m_base.SetTriggerObjects(triggers);
        }

        public override void AddTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            this.m_base.AddTriggerObject(trigger);
        }

        public override void RemoveTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            this.m_base.RemoveTriggerObject(trigger);
        }

        public override void SetMaxFire()
        {
            this.m_base.SetMaxFire();
        }

        public override void ClearFire()
        {
            this.m_base.ClearFire();
        }

        public override bool CanBurn
        {
            get
            {
                return this.m_base.CanBurn;
            }
        }

        public override bool IsBurning
        {
            get
            {
                return this.m_base.IsBurning;
            }
        }

        public override int GetTotalAnimationFrames()
        {
            return this.m_base.GetTotalAnimationFrames();
        }

        public override int GetAnimationFrame()
        {
            return this.m_base.GetAnimationFrame();
        }

        public override void SetAnimationFrame(int frame)
        {
            this.m_base.SetAnimationFrame(frame);
        }

        public override void SetAnimationFrame(int frame, bool paused)
        {
            this.m_base.SetAnimationFrame(frame, paused);
        }

        public override void PauseAnimation()
        {
            this.m_base.PauseAnimation();
        }

        public override void PlayAnimation()
        {
            this.m_base.PlayAnimation();
        }

        public override bool IsAnimationPaused()
        {
            return this.m_base.IsAnimationPaused();
        }

        public override void TrackAsMissile(bool value)
        {
            this.m_base.TrackAsMissile(value);
        }

        public override bool IsMissile
        {
            get
            {
                return this.m_base.IsMissile;
            }
        }

        public override bool GetStickyFeet()
        {
            return this.m_base.GetStickyFeet();
        }

        public override void SetStickyFeet(bool value)
        {
            this.m_base.SetStickyFeet(value);
        }

        public override SFDGameScriptInterface.Vector2 GetWorldPosition()
        {
            return this.m_base.GetWorldPosition();
        }

        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition)
        {
            this.m_base.SetWorldPosition(worldPosition);
        }

        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition, bool updateConnectedObjects)
        {
            this.m_base.SetWorldPosition(worldPosition, updateConnectedObjects);
        }

        public override float GetAngle()
        {
            return this.m_base.GetAngle();
        }

        public override void SetAngle(float value)
        {
            this.m_base.SetAngle(value);
        }

        public override void SetAngle(float value, bool updateConnectedObjects)
        {
            this.m_base.SetAngle(value, updateConnectedObjects);
        }

        public override SFDGameScriptInterface.Area GetAABB()
        {
            return this.m_base.GetAABB();
        }

        public override float GetHealth()
        {
            return this.m_base.GetHealth();
        }

        public override void SetHealth(float value)
        {
            this.m_base.SetHealth(value);
        }

        /// <summary>
        /// True when the base reference is null, which is the state Dispose leaves behind, or when
        /// the base reports removal. The guarded message and colour members rely on this to stay
        /// clear of the trigger reference.
        /// </summary>
        public override bool IsRemoved
        {
            get { return this.m_base == null || this.m_base.IsRemoved; }
        }

        public override bool RemovalInitiated
        {
            get { return this.m_base.RemovalInitiated; }
        }

        public override bool DestructionInitiated
        {
            get { return this.m_base.DestructionInitiated; }
        }

        public override void Remove()
        {
            this.m_base.Remove();
        }

        public override void Destroy()
        {
            this.m_base.Destroy();
        }

        public override string Name
        {
            get { return this.m_base.Name; }
        }

        /// <summary>
        /// This alternate spelling routes through CustomID, so both names read and write the same
        /// value on the base bridge.
        /// </summary>
        public override string CustomId
        {
            get
            {
                return CustomID;
            }
            set
            {
                CustomID = value;
            }
        }

        public override string CustomID
        {
            get { return this.m_base.CustomID; }
            set { this.m_base.CustomID = value; }
        }

        /// <summary>
        /// Both spellings read the base bridge's UniqueID, so they always agree.
        /// </summary>
        public override int UniqueId
        {
            get { return this.m_base.UniqueID; }
        }

        public override int UniqueID
        {
            get { return this.m_base.UniqueID; }
        }

        public override SFDGameScriptInterface.Vector2 GetLinearVelocity()
        {
            return this.m_base.GetLinearVelocity();
        }

        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value)
        {
            this.m_base.SetLinearVelocity(value);
        }

        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value, bool updateConnectedObjects)
        {
            this.m_base.SetLinearVelocity(value, updateConnectedObjects);
        }

        public override float GetAngularVelocity()
        {
            return this.m_base.GetAngularVelocity();
        }

        public override void SetAngularVelocity(float value)
        {
            this.m_base.SetAngularVelocity(value);
        }

        public override void SetAngularVelocity(float value, bool updateConnectedObjects)
        {
            this.m_base.SetAngularVelocity(value, updateConnectedObjects);
        }

        public override float GetMass()
        {
            return this.m_base.GetMass();
        }

        public override void SetMass(float mass)
        {
            this.m_base.SetMass(mass);
        }

        public override SFDGameScriptInterface.BodyType GetBodyType()
        {
            return this.m_base.GetBodyType();
        }

        public override void SetBodyType(SFDGameScriptInterface.BodyType type)
        {
            this.m_base.SetBodyType(type);
        }

        public override SFDGameScriptInterface.SizeableType Sizeable
        {
            get { return this.m_base.Sizeable; }
        }

        public override SFDGameScriptInterface.Point GetSizeFactor()
        {
            return this.m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(SFDGameScriptInterface.Point size)
        {
            this.m_base.SetSizeFactor(size);
        }
    }
}
