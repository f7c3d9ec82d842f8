/*
 * When fired, sets the animation frame of each target object, and optionally its paused state,
 * then runs the script callback and fires the target nodes. The frame index and the play/pause
 * choice are read from properties and sent to each target as a synced animation method. In edit
 * mode the trigger is drawn with white arrows to its targets.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD.Objects
{
    public class ObjectSetFrameTrigger : ObjectTriggerBase
    {
        /// <summary>
        /// Stored in the play/pause property as its int value.
        /// </summary>
        public enum PausePlayAction
        {
            Unchanged = 0,
            Play = 1,
            Pause = 2
        }

        public ObjectSetFrameTrigger(ObjectDataStartParams startParams)
            : base(startParams)
        {

            this.ScriptBridge = new ObjectSetFrameTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)this.ScriptBridge);

            this.Use2XTexture();
        }

        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.ScriptSetFrameTargets, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptSetFrameIndex, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.ScriptSetFramePlayPause, ObjectPropertyID.NONE);

            SetBaseTriggerProperties();
        }

        public int GetNewFrameIndex() { return (int)Properties.Get(ObjectPropertyID.ScriptSetFrameIndex).Value; }
        public void SetNewFrameIndex(int newFrameIndex) { Properties.Get(ObjectPropertyID.ScriptSetFrameIndex).Value = newFrameIndex; }
        public PausePlayAction GetPausePlayAction() { return (PausePlayAction)(int)Properties.Get(ObjectPropertyID.ScriptSetFramePlayPause).Value; }
        public void SetPausePlayAction(PausePlayAction pausePlayAction) { Properties.Get(ObjectPropertyID.ScriptSetFramePlayPause).Value = (int)pausePlayAction; }

        public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
        {
            if (!this.GameWorld.CheckTriggerExecution(this, sender)) return false;

            int  moveToFrame    = (int)this.Properties.Get(ObjectPropertyID.ScriptSetFrameIndex).Value;
            PausePlayAction pausePlay  = (PausePlayAction)(int)this.Properties.Get(ObjectPropertyID.ScriptSetFramePlayPause).Value;

            List<ObjectData> findNodes = this.GetTargetNodes(ObjectPropertyID.ScriptSetFrameTargets);
            for (int i = 0; i < findNodes.Count; i++)
            {
                // Disposed targets and targets without an animation are skipped.
                if (!findNodes[i].IsDisposed && findNodes[i].CurrentAnimation != null)
                {
                    int next_frame = moveToFrame;
                    bool next_paused = pausePlay == PausePlayAction.Pause;

                    // Frames past the end are clamped to the last frame, so index 7 on a 4-frame
                    // animation becomes 3. Negative indexes are not clamped and are passed on as
                    // given.
                    if (next_frame >= 0 && findNodes[i].CurrentAnimation.TotalFrames <= next_frame) next_frame = findNodes[i].CurrentAnimation.TotalFrames - 1;
                    // Pause pauses, Play or any other stored value plays, and Unchanged keeps the
                    // target's current paused state.
                    if (pausePlay == PausePlayAction.Unchanged) next_paused = findNodes[i].CurrentAnimation.IsPaused;

                    ObjectDataSyncedMethod syncedMethod = new ObjectDataSyncedMethod(ObjectDataSyncedMethod.Methods.AnimationSetFrame, this.GameWorld.ElapsedTotalTime, next_frame, next_paused);
                    findNodes[i].SyncedMethod(syncedMethod);
                }
            }

            //Trigger
            if (this.CheckScriptTriggerMethodToRunOK(ScriptBridge, sender))
            {
                this.TriggerTargetNodes(ScriptBridge);
            }

            return true;
        }

        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            List<ObjectData> existingObjects = GetTargetNodes(ObjectPropertyID.ScriptSetFrameTargets);
            for (int i = 0; i < existingObjects.Count; i++)
            {
                this.GameWorld.DrawEditArrowLine(spriteBatch, this, existingObjects[i], Color.White, 1.5f, 3);
                // Targets are highlighted for this draw only.
                this.GameWorld.EditHighlightObjectsOnce.Add(existingObjects[i]);
            }

            base.EditDrawExtraData(spriteBatch);
        }
    }
}
