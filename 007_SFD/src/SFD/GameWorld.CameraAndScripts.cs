/*
 * Drives the world camera and hosts the game's C# scripts. For the camera, the caller picks one of
 * three per-frame routines by mode. The dynamic routine builds a box around the focus objects and
 * timed focus points, then moves the shown area toward that box over a time that depends on speed.
 * SetCameraMode resets the state each mode needs, and on the server the mode changes are queued
 * for clients. For scripts, source text is wrapped in a header and footer, compiled to a temp
 * assembly, and loaded into a sandbox. The game then calls named methods and registered callbacks
 * on it, pushing the calling script instance for the length of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using Microsoft.VisualBasic;
using System.Runtime.InteropServices;
using System.Threading;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using ScriptEngine;


namespace SFD
{
    /// <summary>
    /// Represents the currently loaded game world.
    /// </summary>
    public partial class GameWorld
    {
        /// <summary>
        /// Calculates the camera bounds for a dynamic view
        /// </summary>
        private void CalculateCameraAreaDynamic(float ms)
        {
            // When this ends up true, the target box is grown by 85 world units before easing. It
            // becomes true if any player is in focus, if any body moves faster than 0.2, or if
            // nothing contributed to the box.
            bool enableCameraMoveOnSlowMotion = false;
            // The first item that contributes seeds m_cameraAABB, and later items are combined
            // into it. If nothing contributes this frame, m_cameraAABB keeps the previous frame's
            // value.
            bool init = true;
            // Largest scaled body speed this frame. It shortens the easing time: 800 - min(v*100,
            // 500) ms, so v=2 gives 600 ms and any v of 5 or more gives 300 ms.
            float currMaxVelocity = 0f;
            int currentObjectCount = 0;
            // Only the Y component is used here, to halve vertical velocity in the speed measure.
            // The whole vector is also passed to Diff.
            Vector2 VelScale = new Vector2(0.8f, 0.5f);
            float SlowMoScale = 0.5f;

            // Iterates backwards so that RemoveAt on disposed entries does not skip the next
            // element.
            for (int i = CameraFocusObjects.Count - 1; i >= 0; i--)
            {
                ObjectData objectData = CameraFocusObjects[i];
                if (objectData.IsDisposed)
                {
                    CameraFocusObjects.RemoveAt(i);
                    continue;
                }

                AABB tempAABB = new AABB();

                // Players use a fixed box of ±4 world units around their position rather than a
                // body box. They count only until they have been dead for 2000 ms.
                if (objectData.IsPlayer)
                {
                    enableCameraMoveOnSlowMotion = true;
                    Player player = (Player)objectData.InternalData;
                    if (player.DeadTime < 2000f)
                    {
                        Vector2 playerPosition = player.Position;
                        tempAABB.lowerBound = Converter.WorldToBox2D(playerPosition - new Vector2(4f));
                        tempAABB.upperBound = Converter.WorldToBox2D(playerPosition + new Vector2(4f));
                    }
                    else
                    {
                        // Dropped from this frame only by nulling the local; the entry stays in
                        // CameraFocusObjects and is tested again next frame.
                        objectData = null;
                    }
                }
                else if (objectData.Body != null)
                {
                    objectData.Body.GetAABB(ref tempAABB);
                }
                else
                {
                    // Objects that are neither players nor have a body contribute nothing.
                    objectData = null;
                }

                if (objectData != null)
                {
                    currentObjectCount++;

                    if (objectData.Body != null)
                    {
                        // Vertical speed is scaled by VelScale.Y before taking the length, e.g.
                        // velocity (3,4) becomes (3,2) with length about 3.61.
                        float velocity = new Vector2(objectData.Body.GetLinearVelocity().X, objectData.Body.GetLinearVelocity().Y * VelScale.Y).Length();
                        if (velocity > currMaxVelocity)
                        {
                            currMaxVelocity = velocity;
                        }

                        if (velocity > 0.2f)
                        {
                            enableCameraMoveOnSlowMotion = true;
                        }
                    }

                    CalculateCameraAreaDynamicAdjustAABBInsideCameraBounds(ref tempAABB);

                    //Combine points into one AABB
                    if (init)
                    {
                        m_cameraAABB.lowerBound = tempAABB.lowerBound;
                        m_cameraAABB.upperBound = tempAABB.upperBound;
                        // The seeding item is adjusted after it is copied into m_cameraAABB. Later
                        // items are adjusted before being combined.
                        CalculateCameraAreaDynamicAdjustObjectAABB(ref m_cameraAABB, objectData.Body);
                        init = false;
                    }
                    else
                    {
                        CalculateCameraAreaDynamicAdjustObjectAABB(ref tempAABB, objectData.Body);
                        m_cameraAABB.Combine(ref m_cameraAABB, ref tempAABB);
                    }
                }
            }
            // Each focus point pairs a world position with its remaining lifetime in ms. The
            // lifetime is counted down by this frame's ms.
            for (int i = CameraFocusPoints.Count - 1; i >= 0; i--)
            {
                Tuple<Vector2, float> tuple = CameraFocusPoints[i];
                // Tuple is immutable, so a new tuple with the reduced time replaces the stored
                // one.
                tuple = new Tuple<Vector2, float>(tuple.Item1, tuple.Item2 - ms);
                CameraFocusPoints[i] = tuple;
                
                // A point expires once its time reaches zero or below. A point with 10 ms left on
                // a 16 ms frame is removed before it contributes.
                if (tuple.Item2 <= 0)
                {
                    CameraFocusPoints.RemoveAt(i);
                    continue;
                }

                if (init)
                {
                    AABB tempAABB = new AABB();
                    // Focus points are made into a box of size parameter 0.7 around the
                    // Box2D-converted position and skip the per-object adjustment.
                    AABB.Create(ref tempAABB, Converter.ConvertWorldToBox2D(tuple.Item1), 0.7f);
                    CalculateCameraAreaDynamicAdjustAABBInsideCameraBounds(ref tempAABB);

                    m_cameraAABB.lowerBound = tempAABB.lowerBound;
                    m_cameraAABB.upperBound = tempAABB.upperBound;
                    init = false;
                }
                else
                {
                    AABB tempAABB = new AABB();
                    AABB.Create(ref tempAABB, Converter.ConvertWorldToBox2D(tuple.Item1), 0.7f);
                    CalculateCameraAreaDynamicAdjustAABBInsideCameraBounds(ref tempAABB);
                    m_cameraAABB.Combine(ref m_cameraAABB, ref tempAABB);
                }
            }

            enableCameraMoveOnSlowMotion = enableCameraMoveOnSlowMotion || currentObjectCount == 0;
            
            // AABB is copied by value here, so growing and shifting the target does not alter
            // m_cameraAABB.
            AABB target_m_cameraAABB = m_cameraAABB;

            if (enableCameraMoveOnSlowMotion)
            {
                target_m_cameraAABB.Grow(Converter.WorldToBox2D(85f));
            }

            // Both bounds move by the same 0.8 Box2D units, so the box is shifted along Y without
            // changing its height.
            target_m_cameraAABB.lowerBound.Y += 0.8f; //Center it a little?
            target_m_cameraAABB.upperBound.Y += 0.8f; 

            float cameraBoundTransferMillis = (800 - Math.Min(Math.Max(currMaxVelocity, 0f) * 100, 500));

            // A new easing run starts only when Diff reports that the target changed by its rule.
            // Otherwise the current run keeps going toward the old target.
            if(m_currDynamicTargetArea.Diff(ref target_m_cameraAABB, VelScale, SlowMoScale))
            {
                m_currDynamicTargetArea = target_m_cameraAABB;

                // Change deltas are fixed at the start of the run and applied in fractions each
                // frame. Over the full run the fractions add up to exactly one delta.
                m_currDynamicLowerBoundChange.X = m_currDynamicTargetArea.lowerBound.X - m_currDynamicArea.lowerBound.X;
                m_currDynamicLowerBoundChange.Y = m_currDynamicTargetArea.lowerBound.Y - m_currDynamicArea.lowerBound.Y;
                m_currDynamicUpperBoundChange.X = m_currDynamicTargetArea.upperBound.X - m_currDynamicArea.upperBound.X;
                m_currDynamicUpperBoundChange.Y = m_currDynamicTargetArea.upperBound.Y - m_currDynamicArea.upperBound.Y;

                // A jump larger than 80 world units on either corner overrides the speed-based
                // time with a fast 200 ms transfer.
                if (m_currDynamicLowerBoundChange.Length() > Converter.ConvertWorldToBox2D(80) || m_currDynamicUpperBoundChange.Length() > Converter.ConvertWorldToBox2D(80))
                {
                    cameraBoundTransferMillis = 200;
                }

                m_currDynamicTimeLeft = cameraBoundTransferMillis;
                // Speed is the fraction of the delta per millisecond, e.g. 1/600 for a 600 ms
                // transfer.
                m_currDynamicTargetSpeed = 1.0f / cameraBoundTransferMillis;
            }

            if (m_currDynamicTimeLeft > 0)
            {
                // An area whose X bounds are both zero is the empty box left by
                // SetCameraMode(Dynamic). Consuming all remaining time makes lerp equal 1, so the
                // camera snaps to the target instead of sliding in from the origin.
                if(m_currDynamicArea.lowerBound.X == 0 && m_currDynamicArea.upperBound.X == 0)
                {
                    ms = m_currDynamicTimeLeft;
                }
                m_currDynamicTimeLeft -= ms;

                // The last step is clipped to the time actually left, so the area lands on the
                // target without overshooting. For example, 10 ms left on a 16 ms frame applies
                // only 10 ms.
                if (m_currDynamicTimeLeft < 0)
                {
                    ms += m_currDynamicTimeLeft;
                    m_currDynamicTimeLeft = 0;
                }

                // With speed 1/600 and a 16 ms frame, lerp is about 0.027 of each corner delta.
                float lerp = m_currDynamicTargetSpeed * ms;

                m_currDynamicArea.lowerBound.X += m_currDynamicLowerBoundChange.X * (lerp);
                m_currDynamicArea.lowerBound.Y += m_currDynamicLowerBoundChange.Y * (lerp);
                m_currDynamicArea.upperBound.X += m_currDynamicUpperBoundChange.X * (lerp);
                m_currDynamicArea.upperBound.Y += m_currDynamicUpperBoundChange.Y * (lerp); 
            }

            Camera.SetCameraArea(ref m_currDynamicArea);

            Camera.CalculateCameraArea(MyLocalPlayerOne == null);
        }

        /// <summary>
        /// Clamps each edge of the box to the world camera bounds separately. An edge inside the
        /// bounds is untouched; an edge outside is moved onto the boundary.
        /// </summary>
        private void AdjustAABBToCameraArea(ref AABB aabb)
        {
            AABB cameraArea = new AABB();
            cameraArea.lowerBound = Converter.ConvertWorldToBox2D(this.BoundsCamera.BottomLeft);
            cameraArea.upperBound = Converter.ConvertWorldToBox2D(this.BoundsCamera.TopRight);

            float diffSum = 0;
            if (aabb.lowerBound.Y < cameraArea.lowerBound.Y)
            {
                // For lower edges the difference is positive, e.g. lower Y -3 against bound -2
                // adds 1. For the upper edges below it is negative and pulls the edge back.
                diffSum = cameraArea.lowerBound.Y - aabb.lowerBound.Y;
                aabb.lowerBound.Y += diffSum;
            }

            if (aabb.lowerBound.X < cameraArea.lowerBound.X)
            {
                diffSum = cameraArea.lowerBound.X - aabb.lowerBound.X;
                aabb.lowerBound.X += diffSum;
            }

            if (aabb.upperBound.Y > cameraArea.upperBound.Y)
            {
                diffSum = cameraArea.upperBound.Y - aabb.upperBound.Y;
                aabb.upperBound.Y += diffSum;
            }

            if (aabb.upperBound.X > cameraArea.upperBound.X)
            {
                diffSum = cameraArea.upperBound.X - aabb.upperBound.X;
                aabb.upperBound.X += diffSum;
            }
        }

        /// <summary>
        /// Calculates the camera bounds for a static view
        /// </summary>
        private void CalculateCameraAreaStatic()
        {
            // The position is reset to the camera bounds' center each frame. The zoom is left as
            // set by SetCameraMode(Static).
            Camera.SetCameraPosition(BoundsCamera.Center);

            Camera.CalculateCameraArea(MyLocalPlayerOne == null);
        }

        private void CalculateCameraAreaLockedOnPlayer()
        {
            Player player = MyLocalPlayerOne;
            if (player != null)
            {
                Vector2 position = Vector2.Zero;

                // Uses the physics body's position when it exists, otherwise Player.Position. The
                // result is raised by 20 world units on Y.
                position = Converter.ConvertBox2DToWorld(player.WorldBody != null ? player.WorldBody.GetPosition() : player.Position) + new Vector2(0f, 20f);
                Camera.SetCameraPosition(position);

                // player is non-null in this branch, so this always passes false.
                Camera.CalculateCameraArea(player == null);
            }
            else
            {
                // With no local player to follow, the camera falls back to static mode permanently
                // rather than for this frame only.
                SetCameraMode(CameraMode.Static);
                CalculateCameraAreaStatic();
            }
        }

        public void SetCameraMode(CameraMode newCameraMode)
        {
            // The mode is stored before the switch. Modes without a case still get stored, with no
            // extra setup.
            m_cameraMode = newCameraMode;
            switch (m_cameraMode)
            {
                case CameraMode.Dynamic:
                    // Zeroed boxes are the signal CalculateCameraAreaDynamic uses to snap straight
                    // to the first target.
                    m_currDynamicArea = new AABB();
                    m_currDynamicTargetArea = new AABB();
                    // A positive time left makes sure the easing branch runs on the next dynamic
                    // update.
                    m_currDynamicTimeLeft = 1;
                    break;

                case CameraMode.LockedOnPlayer:
                    Camera.Zoom = Constants.FIXED_ZOOM;
                    Camera.ZoomUpscaled = Camera.Zoom * 1.002f;
                    break;

                case CameraMode.Static:
                    Vector2 position = Vector2.Zero;

                    position = BoundsCamera.Center;
                    Camera.SetCameraPosition(position);

                    // Fits the whole camera bounds on screen. When the bounds are wider than the
                    // screen ratio, zoom is set by width, otherwise by height. For example,
                    // 1000x400 bounds have ratio 2.5; if that exceeds RATIO, zoom is WIDTHf/1000.
                    float currArea_ratio = (this.BoundsCamera.Width / this.BoundsCamera.Height);
                    if (currArea_ratio > GameSFD.RATIO)
                    {
                        Camera.Zoom = GameSFD.WIDTHf / this.BoundsCamera.Width;
                        // ZoomUpscaled is kept 0.2% above Zoom in every branch.
                        Camera.ZoomUpscaled = Camera.Zoom * 1.002f;
                    }
                    else
                    {
                        Camera.Zoom = GameSFD.HEIGHTf / this.BoundsCamera.Height;
                        Camera.ZoomUpscaled = Camera.Zoom * 1.002f;
                    }
                    break;
            }
        }

        /// <summary>
        /// CameraMode is treated as bit flags, so several modes can be allowed at once.
        /// ToggleCameraMode tests these bits.
        /// </summary>
        public void SetAllowedCameraModes(CameraMode cameraModes)
        {
            m_allowedCameraModes = cameraModes;
            // Only the server queues a SetAllowedCameraModes message, with the flags written as an
            // int; on other owners the change stays local.
            if (GameOwner == GameOwnerEnum.Server)
            {
                NewObjectData data = new NewObjectData(NewObjectType.SetAllowedCameraModes);
                data.Write((int)cameraModes);
                NewObjectsCollection.AddNewObject(data);
            }
        }

        public CameraMode GetAllowedCameraModes()
        {
            return m_allowedCameraModes;
        }

        public void SetCameraModeForPlayers(CameraMode mode)
        {
            // The local mode is applied first on every owner. Only the server then queues a
            // SetCurrentCameraMode message.
            SetCameraMode(mode);

            if (GameOwner == GameOwnerEnum.Server)
            {
                NewObjectData data = new NewObjectData(NewObjectType.SetCurrentCameraMode);
                data.Write((int)mode);
                NewObjectsCollection.AddNewObject(data);
            }
        }

        public void ToggleCameraMode()
        {
            switch (m_cameraMode)
            {
                case CameraMode.Static:
                    // Static and Dynamic toggle into each other only when the target mode's flag
                    // is allowed; otherwise the mode stays as it is.
                    if ((m_allowedCameraModes & CameraMode.Dynamic) == CameraMode.Dynamic)
                    {
                        SetCameraMode(CameraMode.Dynamic);
                    }
                    break;
                case CameraMode.Dynamic:
                    if ((m_allowedCameraModes & CameraMode.Static) == CameraMode.Static)
                    {
                        SetCameraMode(CameraMode.Static);
                    }
                    break;
                default:
                    // Any other current mode, such as LockedOnPlayer, goes to Dynamic without
                    // checking the allowed flags.
                    SetCameraMode(CameraMode.Dynamic);
                    break;
            }
        }

        public void SetCameraArea(int top, int left, int bottom, int right)
        {
            // Stored as the text "top,left,bottom,right", e.g. (100,-200,-100,200) becomes
            // "100,-200,-100,200".
            this.PropertiesWorld.Get(ObjectPropertyID.World_CameraArea).Value = String.Format("{0},{1},{2},{3}", top, left, bottom, right);
        }

        public void SetBorderArea(int top, int left, int bottom, int right)
        {
            this.PropertiesWorld.Get(ObjectPropertyID.World_BordersArea).Value = String.Format("{0},{1},{2},{3}", top, left, bottom, right);
        }

        internal void SetInnerScript(string script)
        {
            m_script = script;
        }

        internal string GetInnerScript()
        {
            return m_script;
        }

        internal int GetHeaderScriptRowCount()
        {
            // Counts lines as newline count plus one, so a header "a\nb\n" gives 3.
            return m_scriptHeader.Split('\n').Length;
        }

        /// <summary>
        /// Types we'd like to share between the game and the script-assembly.
        /// </summary>
        private Type[] GetScriptTypes()
        {
            // CompileScript passes these types to ScriptCompiler.GetAssemblies to choose the
            // assemblies the script is compiled against.
            return new Type[] { typeof(SFDGameScriptInterface.GameScriptInterface), typeof(GameWorld), typeof(System.BitConverter), typeof(System.Linq.EnumerableQuery), typeof(System.Collections.ArrayList), typeof(System.Collections.Generic.List<int>), typeof(System.Text.StringBuilder) };
        }

        internal string GetFullScript(string innerScript)
        {
            // Order matters: the script text sits between the header and the footer, so the header
            // must come first.
            innerScript = m_scriptHeader + innerScript + m_scriptFooter;
            return innerScript;
        }

        /// <summary>
        /// Returns true as soon as one line has content other than whitespace and is not a //
        /// comment. An empty or comment-only script returns false, and StartScript then skips
        /// compilation.
        /// </summary>
        internal bool ScriptExist(string script)
        {
            foreach (string s in script.Split('\n'))
            {
                string rs = s.Replace(" ", "");
                if (!string.IsNullOrWhiteSpace(rs) && !rs.StartsWith("//"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compiles some code into a .NET assembly
        /// </summary>
        /// <param name="outputAssembly">Path to assembly file</param>
        /// <param name="fullScript">The C# code to compile</param>
        /// <returns>Compiler results (Warnings, errors etc)</returns>
        internal ScriptCompilerResult CompileScript(string outputAssembly, string fullScript)
        {
            // The compiled assembly is written to outputAssembly. StartScript reads its location
            // back from the result.
            return ScriptCompiler.CompileCode(fullScript, outputAssembly, ScriptCompiler.GetAssemblies(GetScriptTypes()));
        }

        public void AddScriptCallback(SFDGameScriptInterface.Events.CallbackDelegate func)
        {
            // Null delegates are ignored, and the list is created only when the first callback is
            // registered.
            if (func == null)
            {
                return;
            }

            if (m_scriptRegisteredUpdateCallbacks == null)
            {
                m_scriptRegisteredUpdateCallbacks = new List<ScriptCallbackEvent>();
            }

            // The same delegate is registered once; a second call with an equal Func changes
            // nothing.
            ScriptCallbackEvent existEvent = m_scriptRegisteredUpdateCallbacks.Find(e => e.Func == func);
            if (existEvent == null)
            {
                existEvent = CreateScriptCallbackWrapper(func);
                m_scriptRegisteredUpdateCallbacks.Add(existEvent);
            }
        }

        public bool RemoveScriptCallback(SFDGameScriptInterface.Events.CallbackDelegate func)
        {
            if (func == null || m_scriptRegisteredUpdateCallbacks == null)
            {
                return false;
            }
            // Only a callback registered by the currently active script instance with an equal
            // delegate is removed. The same delegate from another instance stays.
            ScriptCallbackEvent existEvent = m_scriptRegisteredUpdateCallbacks.Find(e => e.ScriptInstanceUniqueID == CurrentActiveScriptInstanceUniqueID && e.Func == func);
            if (existEvent != null)
            {
                // Clearing Func and Active as well as removing makes any snapshot already taken in
                // RunScriptCallbacks skip this wrapper.
                existEvent.Func = null;
                existEvent.Active = false;
                m_scriptRegisteredUpdateCallbacks.Remove(existEvent);
                return true;
            }
            return false;
        }

        private bool ScriptCallbackExists { get { return m_scriptRegisteredUpdateCallbacks != null && m_scriptRegisteredUpdateCallbacks.Count > 0; } }

        /// <summary>
        /// Invokes each registered wrapper of type T, with the owning script pushed as the calling
        /// script during the call. The handler returns whether it ran, and only then is
        /// LastElapsedTotalTime stamped.
        /// </summary>
        private void RunScriptCallbacks<T>(Func<T, bool> handleCallback) where T : ScriptCallbackEvent
        {
            if (m_scriptRegisteredUpdateCallbacks != null && m_scriptRegisteredUpdateCallbacks.Count > 0)
            {
                // Iterates over a copy so callbacks can add or remove callbacks while the loop
                // runs.
                ScriptCallbackEvent[] arr = new ScriptCallbackEvent[m_scriptRegisteredUpdateCallbacks.Count];
                m_scriptRegisteredUpdateCallbacks.CopyTo(arr);
                for (int i = 0; i < arr.Length; i++)
                {
                    ScriptCallbackEvent wrapper = arr[i];
                    // The push is the last test, so the calling script is pushed only when every
                    // other check passed. The matching pop at the end runs only in that case. If
                    // the owning script is no longer loaded, the wrapper is skipped.
                    if (wrapper.Active && wrapper.Func != null && wrapper is T && RunScriptPushCallingScript(wrapper.ScriptInstanceUniqueID))
                    {
                        try
                        {
                            if (handleCallback((T)wrapper))
                            {
                                wrapper.LastElapsedTotalTime = this.ElapsedTotalTime;
                            }
                        }
                        catch (System.Security.SecurityException ex)
                        {
                            // A throwing callback is unregistered. Its error is shown only the
                            // first time that method name fails, using the same failure set as
                            // direct method calls.
                            RemoveScriptCallback(wrapper.Func);
                            if (m_failedScriptMethods == null)
                            {
                                m_failedScriptMethods = new HashSet<string>();
                            }
                            ScriptEventException sEx = new ScriptEventException(ex);
                            if (!m_failedScriptMethods.Contains(sEx.method))
                            {
                                m_failedScriptMethods.Add(sEx.method);
                                this.ShowScriptEventException(sEx);

                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Script: Method '{0}' security exception", sEx.method));
                                MessageStack.Show(LanguageHelper.GetText("error.mapScript.methodSecurityError", sEx.method), MessageStackType.Error);
                                MessageStack.Show(sEx.method, MessageStackType.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            RemoveScriptCallback(wrapper.Func);
                            if (m_failedScriptMethods == null)
                            {
                                m_failedScriptMethods = new HashSet<string>();
                            }
                            ScriptEventException sEx = new ScriptEventException(ex);
                            if (!m_failedScriptMethods.Contains(sEx.method))
                            {
                                m_failedScriptMethods.Add(sEx.method);
                                this.ShowScriptEventException(sEx);

                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Script: Method '{0}' error", sEx.method));
                                MessageStack.Show(LanguageHelper.GetText("error.mapScript.methodError", sEx.method), MessageStackType.Error);
                                MessageStack.Show(sEx.method, MessageStackType.Error);
                            }
                        }
                        // Both catch blocks handle every exception, so the pop is always reached
                        // after a push.
                        RunScriptPopCallingScript();
                    }
                }
            }
        }

        private bool RunScriptPushCallingScript(string scriptInstanceUniqueID)
        {
            // Empty IDs resolve to DefaultScript and others to an extension script. Nothing is
            // pushed when lookup returns null.
            SandboxInstance script = GetCallingScriptFromUniqueInstanceID(scriptInstanceUniqueID);
            if (script != null)
            {
                CallingScriptInstance.Push(script);
                return true;
            }
            return false;
        }

        private void RunScriptPopCallingScript()
        {
            CallingScriptInstance.Pop();
        }


        public void RunScriptOnPlayerDeathCallbacks(Player player)
        {
            if (!this.ScriptCallbackExists)
                return;
            if (player == null)
                return;
            // Returns true even when the player has no ScriptBridge, so the callback's time stamp
            // still advances.
            RunScriptCallbacks<ScriptCallbackEvent_PlayerDeath>((callback) =>
            {
                if (player.ScriptBridge != null)
                {
                    callback.Func(player.ScriptBridge);
                }
                return true;
            });
        }

        public void RunScriptUpdateCallbacks()
        {
            if (!this.ScriptCallbackExists)
                return;
            RunScriptCallbacks<ScriptCallbackEvent_Update>((callback) =>
            {
                // Time is measured from the last run that actually fired.
                float timeSinceLastCallback = this.ElapsedTotalTime - callback.LastElapsedTotalTime;
                // Interval 0 fires every update. For example, with interval 1000 and last run at
                // 5000, a call at 5600 is skipped and a call at 6016 passes 1016.
                if (callback.Interval == 0 || timeSinceLastCallback >= callback.Interval)
                {
                    callback.Func(timeSinceLastCallback);
                    return true;
                }
                return false;
            });
        }

        internal bool StartExtensionScript(string scriptInstanceID, string script)
        {
            // An instance ID that is already running is refused instead of being replaced.
            if (this.ExtensionScripts.ContainsKey(scriptInstanceID))
            {
                return false;
            }

            //We need to assign the script a unique name as it must be unique to the ExtensionService that owns the script.
            //Example: The player with SteamID XYZ refreshes the mod twice in 1 second. This causes 2 ScriptExtensionService objects to run, each owning their individual GameWorld. Both extensions call the method ExtendScript, which in turn calls StartExtensionScript.
            //The 'ExecuteRemoteFunctionOnHost' calls the same method (ExtendScript), whereas 1 call ends up on one world and the other call ends up on another world.
            int scriptInstanceNamePostfix = Interlocked.Increment(ref m_uniqueExtensionScriptInstanceNamePostfix);
            // The unique ID is the instance ID plus a counter shared through Interlocked, e.g.
            // "id_3". Two starts with the same ID therefore never share a unique name.
            SandboxInstance sandboxInstance = new SandboxInstance(scriptInstanceID, string.Format("{0}_{1}", scriptInstanceID, scriptInstanceNamePostfix));
            // Both maps are filled before StartScript, so the OnStartup call below can resolve the
            // instance through its unique ID.
            this.ExtensionScripts.Add(sandboxInstance.ScriptInstanceID, sandboxInstance);
            this.ExtensionScriptsUniqueID.Add(sandboxInstance.UniqueScriptInstanceID, sandboxInstance.ScriptInstanceID);

            if (StartScript(sandboxInstance, script))
            {
                //Let the script know the extension is starting
                this.CallScriptInstance(sandboxInstance.UniqueScriptInstanceID, "OnStartup", null);
                return true;
            }
            // On any start failure the instance is handed to StopScript, so a failed extension is
            // not left running.
            this.StopScript(sandboxInstance);
            return false;
        }

        private void StartDefaultScript()
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                throw new Exception("Error: GameWorld.StartDefaultScript() is SERVER/LOCAL ONLY");
            }
            // Empty IDs make this the instance that blank unique IDs resolve to in
            // GetCallingScriptFromUniqueInstanceID.
            DefaultScript = new SandboxInstance("", "");
            StartScript(DefaultScript, GetInnerScript());
        }

        private bool StartScript(SandboxInstance sandboxInstance, string script)
        {
            // Scripts are compiled and run only on the server or in local games; clients throw
            // here.
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                throw new Exception("Error: GameWorld.StartScript() is SERVER/LOCAL ONLY");
            }

            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, string.Format("GameWorld.StartScript (Constants.ENABLE_MAP_SCRIPTS={0})", Constants.ENABLE_MAP_SCRIPTS));
            // With map scripts disabled, every start returns false before any compilation.
            if (!Constants.ENABLE_MAP_SCRIPTS)
            {
                return false;
            }

            if (ScriptExist(script))
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Starting compilation of script...");
                ScriptCompilerResult compilerResult = null;
                string path = "";

                // Cleared first so a failure before compilation leaves no assembly location from
                // an earlier run.
                sandboxInstance.SandboxAssemblyLocation = "";

                #region Retrieve path to temp file
                try
                {
                    path = Constants.GetScriptTempPath();
                }
                catch (Exception)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Unable to create temp-file");
                    MessageStack.Show(LanguageHelper.GetText("error.mapScript.createTempFileError"), MessageStackType.Error);
                    return false;
                }
                #endregion

                #region Compile
                try
                {
                    compilerResult = CompileScript(path, GetFullScript(script));
                }
                catch (Exception)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Compile exception");
                    MessageStack.Show(LanguageHelper.GetText("error.mapScript.compileException"), MessageStackType.Error);
                    return false;
                }

                // The location is recorded even if the compiler then reports errors.
                sandboxInstance.SandboxAssemblyLocation = compilerResult.AssemblyLocation;

                if (compilerResult.CompilerResults.Errors.Count > 0)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Script contains errors. Ignoring script...");
                    MessageStack.Show(LanguageHelper.GetText("error.mapScript.scriptError"), MessageStackType.Error);
                    // Compiler error text is shown to the player only during an editor test run.
                    // Every other state gets just the generic message.
                    if (m_game.CurrentState == SFD.States.State.EditorTestRun)
                    {
                        //These errors are sent from the compiler (executable), it is safe to send them to player as they don't have sensitive information. 
                        string errorMessage = "";
                        // Errors are joined with CRLF, e.g. two errors give "first\r\nsecond".
                        for (int i = 0; i < compilerResult.CompilerResults.Errors.Count; i++)
                        {
                            if (string.IsNullOrEmpty(errorMessage))
                            {
                                errorMessage = compilerResult.CompilerResults.Errors[i].ErrorText;
                            }
                            else
                            {
                                errorMessage = string.Format("{0}\r\n{1}", errorMessage, compilerResult.CompilerResults.Errors[i].ErrorText);
                            }
                        }
                        ShowScriptCompileError(errorMessage);
                    }
                    return false;
                }
                #endregion

                #region Create and put unsafe .NET assembly into the sandbox
                try
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Creating sandbox...");
                    // A fresh sandbox is made for each start, and the compiled assembly is loaded
                    // into it in the next step.
                    sandboxInstance.Sandbox = ScriptEngine.Sandbox.Create();
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Sandbox created");
                }
                catch (System.Security.SecurityException)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to create sandbox - SecurityException. Ignoring script...");
                    MessageStack.Show(LanguageHelper.GetText("error.mapScript.createSandboxFailed"), MessageStackType.Error);
                    MessageStack.Show(LanguageHelper.GetText("error.mapScript.createSandboxFailed.securityException"), MessageStackType.Error);
                    return false;
                }
                catch
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to create sandbox. Ignoring script...");
                    MessageStack.Show(LanguageHelper.GetText("error.mapScript.createSandboxFailed"), MessageStackType.Error);
                    return false;
                }

                try
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Loading script assembly into sandbox...");
                    sandboxInstance.Sandbox.Load(compilerResult.AssemblyLocation);
                }
                catch (Exception)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Loading script assembly failed");
                    MessageStack.Show(LanguageHelper.GetText("error.mapScript.loadSandboxAssemblyFailed"), MessageStackType.Error);
                    return false;
                }
                #endregion

                #region Create Script instance
                SFDGameScriptInterface.IGame game = this.ScriptBridge;
                try
                {
                    // The script object is keyed by WorldID, and the later ContainsInstance and
                    // ExecuteInstance calls use the same key. It must be a class named
                    // SFDScript.GameScript that takes the game's ScriptBridge.
                    sandboxInstance.Sandbox.CreateInstance(this.WorldID, "SFDScript.GameScript", game);
                }
                catch (Exception ex)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Creating script instance failed");
                    // A failure inside the script's own constructor is recognised by its stack
                    // trace text. A null reference there gets an extra notice.
                    if (ex.InnerException != null && ex.InnerException.StackTrace.Contains("SFDScript.GameScript..ctor(IGame game)"))     //If an exception is thrown from the constructor of the GameScript
                    {
                        if (ex.InnerException is System.NullReferenceException)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Constructor failed with null reference exception");
                            MessageStack.Show(LanguageHelper.GetText("error.mapScript.createWorldInstanceFailed.ctorNullRef"), MessageStackType.Error);
                            MessageStack.Show(LanguageHelper.GetText("error.mapScript.propertyGameNotice"), MessageStackType.Error);
                        }
                        else
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Constructor failed with unhandled error");
                            MessageStack.Show(LanguageHelper.GetText("error.mapScript.createWorldInstanceFailed.other"), MessageStackType.Error);
                        }
                    }
                    else
                    {
                        MessageStack.Show(LanguageHelper.GetText("error.mapScript.createWorldInstanceFailed"), MessageStackType.Error);
                    }
                    return false;
                }
                #endregion

                return true;
            }

            // Reached when the script has no code lines; nothing is compiled.
            return false;
        }

        internal void CallScriptInstance(string uniqueScriptInstanceID, string method, params object[] args)
        {
            var sandboxInstance = GetCallingScriptFromUniqueInstanceID(uniqueScriptInstanceID);
            if (sandboxInstance != null)
            {
                // showError is passed as true, so a missing method is reported.
                CallScriptInner(sandboxInstance, method, true, args);
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, string.Format("Script: Script {0} is no longer loaded. Can't run method {1}.", uniqueScriptInstanceID, CreateMethodSignatureString(method, args)));
            }
        }

        private SandboxInstance GetCallingScriptFromUniqueInstanceID(string uniqueScriptInstanceID)
        {
            SandboxInstance sandboxInstance = null;
            if (string.IsNullOrWhiteSpace(uniqueScriptInstanceID))
            {
                sandboxInstance = DefaultScript;
            }
            else if (this.ExtensionScriptsUniqueID.ContainsKey(uniqueScriptInstanceID) && this.ExtensionScripts.ContainsKey(this.ExtensionScriptsUniqueID[uniqueScriptInstanceID]))
            {
                sandboxInstance = this.ExtensionScripts[this.ExtensionScriptsUniqueID[uniqueScriptInstanceID]];
            }
            return sandboxInstance;
        }

        private void CallScriptInner(SandboxInstance script, string method, bool showError, params object[] args)
        {
            // A blank method name is ignored without any message.
            if (string.IsNullOrWhiteSpace(method))
                return;

            if (m_game.CurrentState == SFD.States.State.EditorTestRun)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, string.Format("Running method '{0}' in script", CreateMethodSignatureString(method, args)));
            }

            if (script.Sandbox != null && script.Sandbox.ContainsInstance(this.WorldID))
            {
                // Both the method name and the argument list must match before the call. Otherwise
                // it counts as not found.
                if (script.Sandbox.InstanceContainsMethod(this.WorldID, method, args))
                {
                    // The calling script is pushed for the length of the call, and both catch
                    // blocks return control so the pop below always runs.
                    CallingScriptInstance.Push(script);
                    try
                    {
                        script.Sandbox.ExecuteInstance(this.WorldID, method, args);
                    }
                    catch (System.Security.SecurityException ex)
                    {
                        if (m_failedScriptMethods == null)
                        {
                            m_failedScriptMethods = new HashSet<string>();
                        }
                        // Failures are remembered by method name. A method that fails on every
                        // frame reports once, but later calls are still attempted.
                        if (!m_failedScriptMethods.Contains(method))
                        {
                            m_failedScriptMethods.Add(method);
                            ShowScriptMethodCallError(method, ex, ScriptEngine.Sandbox.GetArgsTypes(args));
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Script: Method '{0}' security exception", CreateMethodSignatureString(method, args)));
                            MessageStack.Show(LanguageHelper.GetText("error.mapScript.methodSecurityError", CreateMethodSignatureString(method, args)), MessageStackType.Error);
                            if (ex.InnerException != null)
                            {
                                MessageStack.Show(ex.InnerException.Message, MessageStackType.Error);
                            }
                            else
                            {
                                MessageStack.Show(ex.Message, MessageStackType.Error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (m_failedScriptMethods == null)
                        {
                            m_failedScriptMethods = new HashSet<string>();
                        }
                        if (!m_failedScriptMethods.Contains(method))
                        {
                            m_failedScriptMethods.Add(method);
                            ShowScriptMethodCallError(method, ex, ScriptEngine.Sandbox.GetArgsTypes(args));
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Script: Method '{0}' error", CreateMethodSignatureString(method, args)));
                            MessageStack.Show(LanguageHelper.GetText("error.mapScript.methodError", CreateMethodSignatureString(method, args)), MessageStackType.Error);
                            if (ex.InnerException != null)
                            {
                                MessageStack.Show(ex.InnerException.Message, MessageStackType.Error);
                            }
                            else
                            {
                                MessageStack.Show(ex.Message, MessageStackType.Error);
                            }
                        }
                    }
                    CallingScriptInstance.Pop();
                    return;
                }
                CallScriptInnerMethodNotFound(script, method, showError, args);
            }
            else
            {
                CallScriptInnerMethodNotFound(script, method, showError, args);
            }
        }

        private void CallScriptInnerMethodNotFound(SandboxInstance script, string method, bool showError, params object[] args)
        {
            // Only the editor test run and game states report anything; in other states a missing
            // method is silent.
            if (m_game.CurrentState == SFD.States.State.EditorTestRun || m_game.CurrentState == SFD.States.State.Game)
            {
                // After a failed compile, the per-method player messages are suppressed. The
                // console line below is still written when showError is set.
                if (!m_failedScriptCompilation)
                {
                    if (m_failedScriptMethods == null)
                    {
                        m_failedScriptMethods = new HashSet<string>();
                    }
                    if (!m_failedScriptMethods.Contains(method))
                    {
                        if (showError)
                        {
                            // The method is recorded only when showError is true, so a silent miss
                            // does not block a later reported one.
                            m_failedScriptMethods.Add(method);
                            if (m_game.CurrentState == SFD.States.State.EditorTestRun)
                            {
                                ShowScriptMethodCallError(method, ScriptEngine.Sandbox.GetArgsTypes(args));
                            }
                            MessageStack.Show(LanguageHelper.GetText("error.mapScript.methodNotFound", CreateMethodSignatureString(method, args), script.ScriptInstanceID), MessageStackType.Warning);
                            if (!Constants.ENABLE_MAP_SCRIPTS)
                            {
                                MessageStack.Show(LanguageHelper.GetText("error.mapScript.mapScriptsDisabled"), MessageStackType.Warning);
                            }
                        }
                    }
                }
                if (showError)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Script: Method '{0}' not found in script {1}", CreateMethodSignatureString(method, args), script.ScriptInstanceID));
                }
            }
        }

        private void ShowScriptCompileError(string error)
        {
            // Setting this flag stops later method-not-found messages, which would otherwise
            // follow from the failed compilation.
            m_failedScriptCompilation = true;

            string sMessage = System.String.Format("Script Error\r\n{0}", error);
            SFD.States.StateEditorTest.AddScriptError(sMessage);
        }

        private string ShowScriptMethodCallErrorBuildArgsStringFromType(System.Type paramType)
        {
            string typeString = paramType.ToString();
            // Strips only this namespace prefix, so "SFDGameScriptInterface.X" becomes "X" while
            // "System.Int32" stays as it is.
            if (typeString.StartsWith("SFDGameScriptInterface."))
            {
                //Do not include GameScriptInterface. namespace
                return typeString.Remove(0, "SFDGameScriptInterface.".Length);
            }
            return typeString;
        }

        private string ShowScriptMethodCallErrorBuildArgsString(System.Type[] paramTypes)
        {
            string argsString = "";
            // A null array gives an empty string. Otherwise names are joined with ", ", e.g. two
            // types give "X, System.Int32".
            if (paramTypes != null)
            {
                for (int i = 0; i < paramTypes.Length; i++)
                {
                    if (string.IsNullOrEmpty(argsString))
                    {
                        argsString = ShowScriptMethodCallErrorBuildArgsStringFromType(paramTypes[i]);
                    }
                    else
                    {
                        argsString = argsString + ", " + ShowScriptMethodCallErrorBuildArgsStringFromType(paramTypes[i]);
                    }
                }
            }
            return argsString;
        }
    }
}
