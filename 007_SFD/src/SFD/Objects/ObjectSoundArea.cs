/*
 * Plays looping ambient sounds for rectangular areas placed in a map, and adapts the script
 * interface of trigger objects. LoadAmbientSounds fills a static table from the ambient sound
 * content folder. Each entry holds a loaded sound and one shared playing instance, so every area
 * that selects the same sound drives the same instance. On clients outside edit mode, a property
 * change picks up or creates that instance, and FinalizeProperties gathers peer areas with the
 * same map object ID and sound. UpdateObject then sets the volume each frame from where the local
 * player or camera sits relative to an inner rectangle and a fade band, while
 * ObjectTriggerBaseScriptBridge forwards script calls to a trigger object or to a wrapped base
 * bridge.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using SFD.Weapons;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using SFD.Effects;

namespace SFD.Objects
{
    /// <summary>
    /// Each area scales the shared sound's volume by its own intensity and by how deep the listener
    /// is inside it. Peers with the same map object ID and sound are combined, and the highest
    /// resulting intensity is used.
    /// </summary>
    public class ObjectSoundArea : ObjectTransparent
    {
        /// <summary>
        /// Sound names in the table's enumeration order, rebuilt by LoadAmbientSounds; null until
        /// that runs, so GetAmbientSoundEffectIDs must not be called earlier.
        /// </summary>
        private static string[] m_ambientSoundEffectIDs = null;
        /// <summary>
        /// Maps a sound name to its loaded effect and the one instance shared by all areas using
        /// it. The instance stays null until an area first selects the sound, and is written back
        /// into the entry when created.
        /// </summary>
        private static Dictionary<string, Tuple<SoundEffect, SoundEffectInstance>> m_ambientSoundEffects = null;
        /// <summary>
        /// Lock taken around disposing shared instances, in UnloadAmbientSounds, in
        /// PropertyValueChanged and in Dispose.
        /// </summary>
        private static object m_disposeAmbientEffectObject = new object();

        /// <summary>
        /// Returns a copy, so callers can change the returned array without altering the static
        /// list.
        /// </summary>
        public static string[] GetAmbientSoundEffectIDs()
        {
            string[] ambientSoundEffectIDs = new string[m_ambientSoundEffectIDs.Length];
            for (int i = 0; i < m_ambientSoundEffectIDs.Length; i++)
            {
                ambientSoundEffectIDs[i] = m_ambientSoundEffectIDs[i];
            }
            return ambientSoundEffectIDs;
        }

        /// <summary>
        /// Builds a new table on each call from the files found now, appends one value per loaded
        /// sound to the given list, and rebuilds the ID array from the table.
        /// </summary>
        public static void LoadAmbientSounds(List<ObjectPropertyValue> lstSelectableAmbientSounds)
        {
            m_ambientSoundEffects = new Dictionary<string, Tuple<SoundEffect, SoundEffectInstance>>();
            string ambientSoundEffectsPath = Constants.Paths.GetContentFullPath(@"Data\Sounds\Ambient\");
            // When the folder is missing, the table stays empty and the ID array below gets length
            // zero.
            if (Directory.Exists(ambientSoundEffectsPath))
            {
                string[] ambientSoundEffectFilePaths = Directory.GetFiles(ambientSoundEffectsPath, "*.xnb");
                foreach (string ambientSoundEffectFilePath in ambientSoundEffectFilePaths)
                {
                    try
                    {
                        // The file name without extension becomes the sound's ID, its content load
                        // path, and the text of the selectable value.
                        string ambientSoundEffectName = Path.GetFileNameWithoutExtension(ambientSoundEffectFilePath);
                        SoundEffect ambientSoundEffect = GameSFD.Handle.Content.Load<SoundEffect>(Constants.GetLoadPath(Path.Combine("Data\\Sounds\\Ambient\\", ambientSoundEffectName)));
                        m_ambientSoundEffects.Add(ambientSoundEffectName, new Tuple<SoundEffect, SoundEffectInstance>(ambientSoundEffect, null));
                        // Added only after the load and the table insert succeed, so the list
                        // never names a sound that failed.
                        lstSelectableAmbientSounds.Add(new ObjectPropertyValue(ambientSoundEffectName, ambientSoundEffectName));
                    }
                    catch
                    {
                        // Any failure is reported and that file skipped; the remaining files still
                        // load.
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Could not load ambient sound {0}", Path.GetFileName(ambientSoundEffectFilePath)));
                    }
                } 
            }
            // Taken from the table after loading, so the array holds exactly the sounds that
            // loaded.
            m_ambientSoundEffectIDs = new string[m_ambientSoundEffects.Count];
            int countID = 0;
            foreach (KeyValuePair<string, Tuple<SoundEffect, SoundEffectInstance>> ambientSoundEntry in m_ambientSoundEffects)
            {
                m_ambientSoundEffectIDs[countID] = ambientSoundEntry.Key;
                countID++;
            }
        }

        /// <summary>
        /// Disposes every shared instance and effect and drops the table. SetSoundAreaAmbientSound
        /// and PropertyValueChanged look names up in the table, so LoadAmbientSounds has to run
        /// again before areas pick sounds.
        /// </summary>
        public static void UnloadAmbientSounds()
        {
            if(m_ambientSoundEffects != null)
            {
                // Held so this disposal does not interleave with an area stopping and disposing
                // the same instance under the same lock.
                lock (m_disposeAmbientEffectObject)
                {
                    foreach (KeyValuePair<string, Tuple<SoundEffect, SoundEffectInstance>> ambientSoundEntry in m_ambientSoundEffects)
                    {
                        // The instance is null for sounds no area ever selected, and may already
                        // be disposed by the last area that used it.
                        if (ambientSoundEntry.Value.Item2 != null && !ambientSoundEntry.Value.Item2.IsDisposed)
                        {
                            ambientSoundEntry.Value.Item2.Dispose();
                        }
                        if (!ambientSoundEntry.Value.Item1.IsDisposed)
                        {
                            ambientSoundEntry.Value.Item1.Dispose();
                        }
                    }
                    m_ambientSoundEffects.Clear();
                    m_ambientSoundEffects = null;
                } 
            }
        }

        /// <summary>
        /// Name of the sound this area uses; empty means none. GetSoundAreas and
        /// IsLastSoundEffectArea compare this value across areas.
        /// </summary>
        private string m_ambientSoundEffectID = "";
        /// <summary>
        /// Reference to the shared instance stored in the table, not an area-owned copy; disposing
        /// it silences every area with the same sound.
        /// </summary>
        private SoundEffectInstance m_ambientSoundEffect;

        /// <summary>
        /// Fade time in milliseconds, taken from the fade-in time property; zero turns fading off,
        /// so UpdateObject sets the volume directly.
        /// </summary>
        private float m_fadeInTime = 1000f;
        /// <summary>
        /// Width of the fade band in Box2D units, converted from the world-unit property.
        /// </summary>
        private float m_fadeInDistance;

        /// <summary>
        /// Volume fraction gained or lost per second, relative to AMBIENT_VOLUME and scaled by
        /// intensity; UpdateObject multiplies it by ms * 0.001 each frame. FinalizeProperties
        /// computes it.
        /// </summary>
        private float m_fadeInTimePercentagePerMS;

        /// <summary>
        /// Intensity as a 0 to 1 factor; the property holds 0 to 100 percent.
        /// </summary>
        private float m_soundIntensity = 0.5f;

        /// <summary>
        /// Joint welding this area to the follow object; null when not attached.
        /// </summary>
        private Joint m_weldJoint;

        /// <summary>
        /// Other areas from the same map object that use the same sound, gathered in
        /// FinalizeProperties; null before that and after Dispose.
        /// </summary>
        private List<ObjectData> m_soundAreas;
        /// <summary>
        /// Last nonzero fade rate. It is kept because the rate drops to zero once the listener
        /// leaves every area, and fading out still needs a rate.
        /// </summary>
        private float m_lastMaxPercentagePerMS;
        /// <summary>
        /// Set by the area that drives the shared instance on each of its peers, so a peer skips
        /// its next update instead of also setting the volume; the peer clears it when skipping.
        /// </summary>
        private bool m_updated;

        /// <summary>
        /// Four edges of the inner full-volume rectangle in world units. Indices 0 and 1 are the
        /// edges along the local X axis, and 2 and 3 those along the local Y axis; they are cached
        /// until the body moves or turns.
        /// </summary>
        private Tuple<Vector2, Vector2>[] m_maxSoundAreaLines;
        /// <summary>
        /// Body angle and position when the edges were last built; any change to either rebuilds
        /// them.
        /// </summary>
        private float m_maxSoundAreaLinesLastAngle;
        private Vector2 m_maxSoundAreaLinesLastPos = Vector2.Zero;

        public ObjectSoundArea(ObjectDataStartParams startParams)
            : base(startParams, 0.4f)
        {
            // Replaces the bridge made by the base constructor with a sound area bridge that is
            // given the base one.
            this.ScriptBridge = new ObjectSoundAreaScriptBridge(this, (ObjectDataScriptBridge)base.ScriptBridge);
        }

        public override void Initialize()
        {
            //We need to set these HERE because if we do it in the constructor, when the server communicates with this object
            //the values will be overwritten with the default before this object is instanced and thus never being updated!
            Properties.Get(ObjectPropertyID.Size_X).SetValue(8, true);
            Properties.Get(ObjectPropertyID.Size_Y).SetValue(8, true);

            // Only clients outside edit mode run UpdateObject, since only they play the sound.
            if (!GameWorld.EditMode && GameOwner != GameOwnerEnum.Server)
            {
                EnableUpdateObject();
            }
            // The area is drawn only while editing; during play it is invisible.
            DoDraw = GameWorld.EditMode;
        }

        public override void SetProperties()
        {
            Properties.Add(ObjectPropertyID.SoundAreaAmbientSound);
            // The changing handlers clamp values before they are stored.
            Properties.Add(ObjectPropertyID.SoundAreaVolumeIntensity).ObjectPropertyInstanceValueChangingEvent += new ObjectPropertyInstanceValueChangingEvent(PropertyVolumeIntensityValueChangingEvent);
            Properties.Add(ObjectPropertyID.SoundAreaFadeInDistance).ObjectPropertyInstanceValueChangingEvent += new ObjectPropertyInstanceValueChangingEvent(PropertyFadeInDistanceValueChangingEvent);
            // Fade-in time shares the distance handler, so it too is clamped to a non-negative
            // integer.
            Properties.Add(ObjectPropertyID.SoundAreaFadeInTime).ObjectPropertyInstanceValueChangingEvent += new ObjectPropertyInstanceValueChangingEvent(PropertyFadeInDistanceValueChangingEvent);
            Properties.Add(ObjectPropertyID.SoundAreaFollowObject);
        }

        /// <summary>
        /// Clamps negative values to zero, e.g. -5 becomes 0; positive values pass through
        /// unchanged.
        /// </summary>
        private void PropertyFadeInDistanceValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
        {
            int newFadeInDistance = (int)args.NewValue;
            if (newFadeInDistance < 0)
            {
                newFadeInDistance = 0;
            }
            args.NewValue = newFadeInDistance;
        }

        /// <summary>
        /// Clamps the percent to 0..100, e.g. 150 becomes 100 and -3 becomes 0.
        /// </summary>
        private void PropertyVolumeIntensityValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
        {
            float newVolumeIntensity = (float)args.NewValue;
            if (newVolumeIntensity < 0)
            {
                newVolumeIntensity = 0;
            }
            if (newVolumeIntensity > 100)
            {
                newVolumeIntensity = 100;
            }
            args.NewValue = newVolumeIntensity;
        }

        #region Get/Set
        /// <summary>
        /// Returns the stored name, which is "" when the area has no sound.
        /// </summary>
        public string GetSoundAreaAmbientSound()
        {
            return (string)Properties.Get(ObjectPropertyID.SoundAreaAmbientSound).Value;
        }

        public void SetSoundAreaAmbientSound(string value)
        {
            // Unknown names fall back to "" (no sound); the lookup runs on the static table, so it
            // must be loaded.
            if (!m_ambientSoundEffects.ContainsKey(value))
            {
                value = "";
            }
            Properties.Get(ObjectPropertyID.SoundAreaAmbientSound).Value = value;
        }

        public float GetSoundAreaVolumeIntensity()
        {
            return (float)Properties.Get(ObjectPropertyID.SoundAreaVolumeIntensity).Value;
        }

        public void SetSoundAreaVolumeIntensity(float value)
        {
            Properties.Get(ObjectPropertyID.SoundAreaVolumeIntensity).Value = value;
        }

        public int GetSoundAreaFadeInDistance()
        {
            return (int)Properties.Get(ObjectPropertyID.SoundAreaFadeInDistance).Value;
        }

        public void SetSoundAreaFadeInDistance(int value)
        {
            Properties.Get(ObjectPropertyID.SoundAreaFadeInDistance).Value = value;
        }

        public int GetSoundAreaFadeInTime()
        {
            return (int)Properties.Get(ObjectPropertyID.SoundAreaFadeInTime).Value;
        }

        public void SetSoundAreaFadeInTime(int value)
        {
            Properties.Get(ObjectPropertyID.SoundAreaFadeInTime).Value = value;
        }
        #endregion

        /// <summary>
        /// Called for each changed property. Cached values update in every mode, but audio work and
        /// FinalizeProperties run only on clients outside edit mode.
        /// </summary>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.SoundAreaFadeInTime)
            {
                m_fadeInTime = (int)propertyChanged.Value;
            }
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.SoundAreaFadeInDistance)
            {
                // Stored in Box2D units so it can be compared with body sizes and positions
                // directly.
                m_fadeInDistance = Converter.WorldToBox2D((int)propertyChanged.Value);
            }
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.SoundAreaVolumeIntensity)
            {
                //Percent to float
                m_soundIntensity = (float)propertyChanged.Value * 0.01f;
            }
            // Editors and the server keep the values but never touch sound or reach
            // FinalizeProperties from here.
            if (this.GameWorld.EditMode || GameOwner == GameOwnerEnum.Server)
            {
                return;
            }
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.SoundAreaAmbientSound)
            {
                // Before switching, the old shared instance is stopped only if no peer still uses
                // it; otherwise it keeps playing for them.
                if (IsLastSoundEffectArea() && m_ambientSoundEffect != null)
                {
                    lock (m_disposeAmbientEffectObject)
                    {
                        if (!m_ambientSoundEffect.IsDisposed)
                        {
                            m_ambientSoundEffect.Stop(true);
                            m_ambientSoundEffect.Dispose();
                        } 
                    }
                    m_ambientSoundEffectID = "";
                }
                string ambientSound = (string)propertyChanged.Value;
                if (!string.IsNullOrEmpty(ambientSound))
                {
                    // Names missing from the table are ignored, leaving the area without a new
                    // instance for that value.
                    if (m_ambientSoundEffects.ContainsKey(ambientSound))
                    {
                        m_ambientSoundEffectID = ambientSound;
                        m_ambientSoundEffect = m_ambientSoundEffects[ambientSound].Item2;
                        // An existing live instance is reused so two areas with the same sound do
                        // not play it twice.
                        if (m_ambientSoundEffect == null || m_ambientSoundEffect.IsDisposed)
                        {
                            m_ambientSoundEffect = m_ambientSoundEffects[ambientSound].Item1.CreateInstance();
                            m_ambientSoundEffect.IsLooped = true;
                            m_ambientSoundEffect.Volume = 0;
                            // Started at volume 0 so UpdateObject fades it in rather than starting
                            // at full level.
                            m_ambientSoundEffect.Play();
                            // Writes the new instance back into the table so later areas find and
                            // share it.
                            m_ambientSoundEffects[ambientSound] = new Tuple<SoundEffect, SoundEffectInstance>(m_ambientSoundEffects[ambientSound].Item1, m_ambientSoundEffect);
                        }
                        // Also reset when an instance is reused, so UpdateObject drives the volume
                        // up from zero again.
                        m_ambientSoundEffect.Volume = 0;
                    }
                }
            }
            // Recomputes the fade rate, peer list and weld joint with the new values.
            FinalizeProperties();
        }

        /// <summary>
        /// Returns the object whose ID is stored in the follow object property, or null when no
        /// such object exists.
        /// </summary>
        private ObjectData GetFollowObject()
        {
            int followObjectID = (int)Properties.Get(ObjectPropertyID.SoundAreaFollowObject).Value;
            ObjectData followObject = this.GameWorld.GetObjectDataByID(followObjectID);
            if (followObject != null)
            {
                return followObject;
            }
            return null;
        }

        /// <summary>
        /// Always drops the current joint first, so at most one weld exists. With a follow object,
        /// the body turns dynamic and is welded at the target's position so it moves with it;
        /// without one, the body is static.
        /// </summary>
        private void AttachToObject()
        {
            DettachFromObject();

            ObjectData followObject = GetFollowObject();
            if (followObject != null)
            {
                this.Body.SetType(BodyType.Dynamic);
                WeldJointDef weldJointDef = new WeldJointDef();
                weldJointDef.Initialize(this.Body, followObject.Body, followObject.Body.GetPosition());
                m_weldJoint = this.Body.GetWorld().CreateJoint(weldJointDef);
            }
            else
            {
                this.Body.SetType(BodyType.Static);
            }
        }

        /// <summary>
        /// The joint is destroyed only when it is not already removed, and the field is cleared in
        /// either case so AttachToObject starts fresh.
        /// </summary>
        private void DettachFromObject()
        {
            if(m_weldJoint != null)
            {
                if (!m_weldJoint.IsRemoved)
                {
                    this.Body.GetWorld().DestroyJoint(m_weldJoint);
                } 
                m_weldJoint = null;
            }
        }

        /// <summary>
        /// Called after a map-object has been fully loaded
        /// </summary>
        override public void FinalizeProperties()
        {
            // Peers are gathered again here, since the sound ID may have just changed.
            m_soundAreas = GetSoundAreas();
            if (m_fadeInTime > 0)
            {
                // Example: fade time 2000 ms and intensity 0.5 give 1 / 2 * 0.5 = 0.25 per second.
                // Rising from silence to its target of 0.5 * AMBIENT_VOLUME then takes 2 seconds.
                m_fadeInTimePercentagePerMS = 1 / (m_fadeInTime / 1000.0f) * m_soundIntensity;
            }
            else
            {
                // Zero or negative time gives rate zero, and UpdateObject then skips fading.
                m_fadeInTimePercentagePerMS = 0;
            }
            // Runs on every call, so a changed follow object takes effect here.
            AttachToObject();
        }

        public override void OnRemoveObject()
        {
            // Drops the weld so no joint stays tied to this body.
            DettachFromObject();
        }

        /// <summary>
        /// Lists the areas with this area's map object ID, minus itself, that share its non-empty
        /// sound ID. Each entry is cast to ObjectSoundArea, so every object with that map object ID
        /// must be one.
        /// </summary>
        private List<ObjectData> GetSoundAreas()
        {
            List<ObjectData> soundAreas = this.GameWorld.GetObjectDataByMapObjectID(this.MapObjectID);
            soundAreas.Remove(this);
            // Iterates backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = soundAreas.Count - 1; i >= 0; i--)
            {
                ObjectSoundArea soundArea = (ObjectSoundArea)soundAreas[i];
                if (string.IsNullOrEmpty(soundArea.m_ambientSoundEffectID) || soundArea.m_ambientSoundEffectID != this.m_ambientSoundEffectID)
                {
                    soundAreas.RemoveAt(i);
                }
            }
            return soundAreas;
        }

        /// <summary>
        /// True when stopping this area's sound would leave no other area using it: the area has no
        /// sound, or no peer shares it. Always false in edit mode or on the server, so nothing is
        /// stopped there.
        /// </summary>
        private bool IsLastSoundEffectArea()
        {
            if(!GameWorld.EditMode && GameOwner != GameOwnerEnum.Server)
            {
                if(string.IsNullOrEmpty(m_ambientSoundEffectID))
                {
                    return true;
                }
                List<ObjectData> soundAreas = GetSoundAreas();
                foreach (ObjectData soundObject in soundAreas)
                {
                    ObjectSoundArea soundArea = (ObjectSoundArea)soundObject;
                    if (soundArea.m_ambientSoundEffectID.Equals(m_ambientSoundEffectID))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each frame one area of a group drives the shared instance: it marks its peers as
        /// updated, and they skip once and clear the flag. The driver takes the highest intensity
        /// over itself and its live peers, and the highest fade rate among areas that contain the
        /// listener. It then moves the volume toward AMBIENT_VOLUME times that intensity.
        /// </summary>
        public override void UpdateObject(float ms)
        {
            if (!m_updated)
            {
                // A disposed instance, such as one stopped by another area switching sounds, is
                // dropped so it is never written to.
                if (this.m_ambientSoundEffect != null && this.m_ambientSoundEffect.IsDisposed)
                {
                    this.m_ambientSoundEffect = null;
                }
                // Nothing happens until PropertyValueChanged has picked an instance and
                // FinalizeProperties has gathered peers.
                if (m_ambientSoundEffect != null && m_soundAreas != null)
                {
                    bool fade = false;
                    float maxFadeInTimePercentagePerMS = 0;
                    if (PlayerIsInside())
                    {
                        maxFadeInTimePercentagePerMS = m_fadeInTimePercentagePerMS;
                    }
                    // Whether to fade depends only on this area's fade time, here and inside the
                    // loop.
                    if (m_fadeInTime > 0)
                    {
                        fade = true;
                    }

                    float soundIntensityPercentage = PlayerSoundIntensity();
                    ObjectData objectSoundArea = null;
                    for (int i = 0; i < m_soundAreas.Count; i++)
                    {
                        objectSoundArea = m_soundAreas[i];
                        // Disposed peers stay in the list but are ignored.
                        if (!objectSoundArea.IsDisposed)
                        {
                            ObjectSoundArea soundArea = (ObjectSoundArea)objectSoundArea;
                            float tempPercentage = soundArea.PlayerSoundIntensity();
                            // Marks the peer so its own next update is skipped and this area alone
                            // sets the volume.
                            soundArea.m_updated = true;
                            if (tempPercentage > soundIntensityPercentage)
                            {
                                soundIntensityPercentage = tempPercentage;
                            }

                            if (soundArea.PlayerIsInside())
                            {
                                if (soundArea.m_fadeInTimePercentagePerMS > maxFadeInTimePercentagePerMS)
                                {
                                    maxFadeInTimePercentagePerMS = soundArea.m_fadeInTimePercentagePerMS;
                                }
                                if (m_fadeInTime > 0)
                                {
                                    fade = true;
                                }
                            }
                        }
                    }

                    if (maxFadeInTimePercentagePerMS > 0) //If no object is inside fade then it is percentage is 0, and we need to keep the last percentage rate
                    {
                        m_lastMaxPercentagePerMS = maxFadeInTimePercentagePerMS;
                    }

                    if (fade)
                    {
                        float maxVolume = Constants.AMBIENT_VOLUME * soundIntensityPercentage;
                        float targetVolume = this.m_ambientSoundEffect.Volume;
                        if (targetVolume < maxVolume)
                        {
                            // Example: with rate 0.25 and a 16 ms frame, the step is 0.25 * 16 *
                            // 0.001 = 0.004 times AMBIENT_VOLUME. The volume climbs by that much
                            // each frame and is clamped so it never passes maxVolume.
                            targetVolume += m_lastMaxPercentagePerMS * ms * 0.001f * Constants.AMBIENT_VOLUME;
                            if (targetVolume > maxVolume)
                            {
                                targetVolume = maxVolume;
                            }
                        }
                        else if (targetVolume > maxVolume)
                        {
                            // Fading down uses the same step and stops at maxVolume, which is zero
                            // once the listener is outside every area.
                            targetVolume -= m_lastMaxPercentagePerMS * ms * 0.001f * Constants.AMBIENT_VOLUME;
                            if (targetVolume < maxVolume)
                            {
                                targetVolume = maxVolume;
                            }
                        }
                        this.m_ambientSoundEffect.Volume = targetVolume;
                    }
                    else
                    {
                        // With no fade time the volume jumps straight to its target.
                        this.m_ambientSoundEffect.Volume = Constants.AMBIENT_VOLUME * soundIntensityPercentage;
                    }
                }
            }
            else
            {
                m_updated = false;
            }
        }

        /// <summary>
        /// Tests the local player's physics body position against the first fixture returned by
        /// GetFixtureList. It returns false when there is no player or the player has been removed.
        /// </summary>
        private bool PlayerIsInside()
        {
            if (this.GameWorld.MyLocalPlayerOne != null && !this.GameWorld.MyLocalPlayerOne.IsRemoved)
            {
                Vector2 playerPos = this.GameWorld.MyLocalPlayerOne.WorldBody.GetPosition();
                if (this.Body.GetFixtureList().TestPoint(playerPos))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns m_soundIntensity times a 0..1 factor. The factor is 1 inside the inner
        /// rectangle, falls linearly to 0 across the fade band, and is 0 outside the area or in the
        /// main menu. The camera position stands in when there is no local player.
        /// </summary>
        private float PlayerSoundIntensity()
        {
            float percentageIntensity = 0;

            if (GameSFD.Handle.CurrentState == SFD.States.State.MainMenu)
            {
                return 0;
            }

            Vector2 playerPos = Vector2.Zero;
            Player player = GameWorld.MyLocalPlayerOne;
            if (player != null && !player.IsRemoved)
            {
                playerPos = player.Position;
            }
            else
            {                
                playerPos = Camera.Position;
            }

            // The fixture test works in Box2D units, while the edge distances below use world
            // units.
            Vector2 playerPosBox2D = Converter.WorldToBox2D(playerPos);

            if(this.Body.GetFixtureList().TestPoint(playerPosBox2D))
            {
                // Called for its side effect of refreshing m_maxSoundAreaLines when the body has
                // moved.
                GetMaxSoundAreaLines();

                //Check if the player is close to one of the area edges and give a sound intensity based on distance to them
                float distance1 = SFDMath.GetClosestDistanceToLineFromPoint(m_maxSoundAreaLines[0].Item1, m_maxSoundAreaLines[0].Item2, playerPos, false);
                float distance2 = SFDMath.GetClosestDistanceToLineFromPoint(m_maxSoundAreaLines[1].Item1, m_maxSoundAreaLines[1].Item2, playerPos, false);
                float distance3 = SFDMath.GetClosestDistanceToLineFromPoint(m_maxSoundAreaLines[2].Item1, m_maxSoundAreaLines[2].Item2, playerPos, false);
                float distance4 = SFDMath.GetClosestDistanceToLineFromPoint(m_maxSoundAreaLines[3].Item1, m_maxSoundAreaLines[3].Item2, playerPos, false);
                int worldWidth, worldHeight;
                GetObjectSize(out worldWidth, out worldHeight);
                int fadeInDistanceInt = (int)Converter.Box2DToWorld(m_fadeInDistance);
                // Inner size in world units: the area shrunk by the fade distance on each side.
                worldWidth = worldWidth - fadeInDistanceInt * 2;
                worldHeight = worldHeight - fadeInDistanceInt * 2;

                bool isInside = true;
                float tempPercentage = 0;
                float percentageIntensityTemp = 0;
                //Horizontal
                if (distance1 > worldHeight || distance2 > worldHeight)
                {
                    // Inside the inner rectangle, both distances to the edges along X are at most
                    // its height. A larger one means the listener is beyond the opposite edge, in
                    // the fade band.
                    isInside = false;
                    if (distance1 < fadeInDistanceInt)
                    {
                        // Example: with a fade of 20 and the listener 5 units past an edge, 1 - 5
                        // / 20 = 0.75; at the outer border the value reaches 0.
                        tempPercentage = 1 - (float)distance1 / (float)fadeInDistanceInt;
                        if (tempPercentage > percentageIntensityTemp)
                        {
                            percentageIntensityTemp = tempPercentage;
                        }
                    }
                    if (distance2 < fadeInDistanceInt)
                    {
                        tempPercentage = 1 - (float)distance2 / (float)fadeInDistanceInt;
                        if (tempPercentage > percentageIntensityTemp)
                        {
                            percentageIntensityTemp = tempPercentage;
                        }
                    }
                }

                //Vertical
                if (distance3 > worldWidth || distance4 > worldWidth)
                {
                    // Same test along the other axis, against the inner width.
                    isInside = false;
                    if (distance3 < fadeInDistanceInt)
                    {
                        tempPercentage = 1 - (float)distance3 / (float)fadeInDistanceInt;
                        if (tempPercentage > percentageIntensityTemp)
                        {
                            percentageIntensityTemp = tempPercentage;
                        }
                    }
                    if (distance4 < fadeInDistanceInt)
                    {
                        tempPercentage = 1 - (float)distance4 / (float)fadeInDistanceInt;
                        if (tempPercentage > percentageIntensityTemp)
                        {
                            percentageIntensityTemp = tempPercentage;
                        }
                    }
                }

                // Only when neither axis is in the band is the full factor used; in a corner both
                // apply and the larger factor is kept.
                if (isInside)
                {
                    percentageIntensityTemp = 1;
                }

                return m_soundIntensity * percentageIntensityTemp;
            }
            return percentageIntensity;
        }

        /// <summary>
        /// Builds the inner rectangle's corners in Box2D space around the body center, rotates them
        /// by the body angle, and converts them to world units.
        /// </summary>
        private Tuple<Vector2, Vector2>[] GetMaxSoundAreaLines()
        {
            if(m_maxSoundAreaLines == null || m_maxSoundAreaLinesLastAngle != this.Body.GetAngle() || m_maxSoundAreaLinesLastPos != this.Body.GetPosition())
            {
                m_maxSoundAreaLines = new Tuple<Vector2, Vector2>[4];
                int worldWidth, worldHeight;
                GetObjectSize(out worldWidth, out worldHeight);

                Vector2 centerPos = GetBox2DCenterPosition();

                Vector2 maxDrawSize = new Vector2(Converter.WorldToBox2D(worldWidth), Converter.WorldToBox2D(worldHeight));

                // When the fade band is wider than half the area, that side shrinks to one world
                // unit instead of going negative. Example in world units: width 100 with fade 40
                // leaves 20, while height 60 with fade 40 would be -20, so it becomes 1.
                if (maxDrawSize.X - m_fadeInDistance * 2f < 0)
                {
                    maxDrawSize.X = Converter.WorldToBox2D(1);
                }
                else
                {
                    maxDrawSize.X -= m_fadeInDistance * 2;
                }
                if (maxDrawSize.Y - m_fadeInDistance * 2f < 0)
                {
                    maxDrawSize.Y = Converter.WorldToBox2D(1);
                }
                else
                {
                    maxDrawSize.Y -= m_fadeInDistance * 2;
                }
                // Corners before rotation: pos1 (-w/2, -h/2), pos2 (w/2, -h/2), pos3 (w/2, h/2),
                // pos4 (-w/2, h/2).
                Vector2 pos1 = -maxDrawSize * 0.5f;
                Vector2 pos2 = -new Vector2(-maxDrawSize.X, maxDrawSize.Y) * 0.5f;
                Vector2 pos3 = maxDrawSize * 0.5f;
                Vector2 pos4 = new Vector2(-maxDrawSize.X, maxDrawSize.Y) * 0.5f;

                float bodyAngle = Body.GetAngle();
                SFDMath.RotatePosition(ref pos1, bodyAngle, out pos1);
                SFDMath.RotatePosition(ref pos2, bodyAngle, out pos2);
                SFDMath.RotatePosition(ref pos4, bodyAngle, out pos4);
                SFDMath.RotatePosition(ref pos3, bodyAngle, out pos3);
                pos1 = pos1 + centerPos;
                pos2 = pos2 + centerPos;
                pos3 = pos3 + centerPos;
                pos4 = pos4 + centerPos;

                pos1 = Converter.Box2DToWorld(pos1);
                pos2 = Converter.Box2DToWorld(pos2);
                pos4 = Converter.Box2DToWorld(pos4);
                pos3 = Converter.Box2DToWorld(pos3);

                m_maxSoundAreaLines[0] = new Tuple<Vector2,Vector2>(pos1, pos2);
                m_maxSoundAreaLines[1] = new Tuple<Vector2, Vector2>(pos4, pos3);
                m_maxSoundAreaLines[2] = new Tuple<Vector2, Vector2>(pos1, pos4);
                m_maxSoundAreaLines[3] = new Tuple<Vector2, Vector2>(pos2, pos3);

                m_maxSoundAreaLinesLastAngle = Body.GetAngle();
                m_maxSoundAreaLinesLastPos = Body.GetPosition();
            }
            return m_maxSoundAreaLines;
        }

        /// <summary>
        /// In the editor, draws the inner full-volume rectangle in blue, shrunk the same way as in
        /// GetMaxSoundAreaLines. It also draws an orange line to the follow object and highlights
        /// that object.
        /// </summary>
        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            int worldWidth, worldHeight;
            GetObjectSize(out worldWidth, out worldHeight);

            Vector2 centerPos = GetBox2DCenterPosition();

            Vector2 maxDrawSize = new Vector2(Converter.WorldToBox2D(worldWidth), Converter.WorldToBox2D(worldHeight));
            
            if (maxDrawSize.X - m_fadeInDistance*2f < 0)
            {
                maxDrawSize.X = Converter.WorldToBox2D(1);
            }
            else
            {
                maxDrawSize.X -= m_fadeInDistance * 2;
            }
            if (maxDrawSize.Y - m_fadeInDistance * 2f < 0)
            {
                maxDrawSize.Y = Converter.WorldToBox2D(1);
            }
            else
            {
                maxDrawSize.Y -= m_fadeInDistance * 2;
            }
            GameWorld.DrawBox(centerPos, maxDrawSize, GetAngle(), Color.Blue, 1);

            ObjectData followObject = GetFollowObject();
            if (followObject != null)
            {
                GameWorld.DrawLine(spriteBatch, GetWorldCenterPosition(), followObject.GetWorldCenterPosition(), Color.Orange, 1.5f);
                GameWorld.EditHighlightObjectsOnce.Add(followObject);
            }
        }

        override public void Dispose()
        {
            if (!IsDisposed)
            {
                // Checked before the sound ID is cleared below. In reverse order the check would
                // see no ID, return true, and stop an instance that peers still play.
                if (IsLastSoundEffectArea())
                {
                    lock (m_disposeAmbientEffectObject)
                    {
                        if (m_ambientSoundEffect != null && !m_ambientSoundEffect.IsDisposed)
                        {
                            m_ambientSoundEffect.Stop(true);
                            m_ambientSoundEffect.Dispose();
                        } 
                    }
                }
                // Cleared so later peer lookups no longer count this area as using the sound.
                m_ambientSoundEffectID = "";
                if (GameOwner != GameOwnerEnum.Server && m_soundAreas != null)
                {
                    m_soundAreas.Clear(); //The Dispose for any ObjectData clears all references
                    m_soundAreas = null;
                }
                // Removes the handlers added in SetProperties; fade-in time used the distance
                // handler, so that is the one removed for it.
                Properties.Get(ObjectPropertyID.SoundAreaVolumeIntensity).ObjectPropertyInstanceValueChangingEvent -= PropertyVolumeIntensityValueChangingEvent;
                Properties.Get(ObjectPropertyID.SoundAreaFadeInDistance).ObjectPropertyInstanceValueChangingEvent -= PropertyFadeInDistanceValueChangingEvent;
                Properties.Get(ObjectPropertyID.SoundAreaFadeInTime).ObjectPropertyInstanceValueChangingEvent -= PropertyFadeInDistanceValueChangingEvent;

            }
            // base.Dispose runs even when this object is already disposed.
            base.Dispose();
        }
    }

    /// <summary>
    /// Script-facing view of a trigger object. Trigger-specific calls go to the trigger object and
    /// return a neutral value once it is removed; all other calls go to the wrapped base bridge.
    /// </summary>
    public class ObjectTriggerBaseScriptBridge : SFDGameScriptInterface.IObjectTrigger
    {
        private ObjectTriggerBase m_object;
        private ObjectDataScriptBridge m_base;

        public ObjectTriggerBaseScriptBridge(ObjectTriggerBase baseObject, ObjectDataScriptBridge baseScriptBridge)
        {
            m_object = baseObject;
            m_base = baseScriptBridge;
        }

        ~ObjectTriggerBaseScriptBridge()
        {
        }

        /// <summary>
        /// Releases references only once the object counts as removed, and before that does
        /// nothing; the base bridge is disposed too.
        /// </summary>
        public override void Dispose()
        {
            if (IsRemoved)
            {
                m_object = null;
                if (m_base != null)
                {
                    m_base.Dispose();
                }
                m_base = null;
            }
        }

        public override void SetEnabled(bool enabled)
        {
            if (IsRemoved) return;
            m_object.SetEnabled(enabled);
        }

        public override bool IsEnabled
        {
            get
            {
                // A removed object reports false rather than reading the trigger object.
                if (IsRemoved) return false;
                return m_object.IsEnabled;
            }
        }

        public override bool ActivateOnStartup
        {
            get
            {
                if (IsRemoved) return false;
                return m_object.ActivateOnStartup;
            }
        }

        public override void SetActivateOnStartup(bool value)
        {
            if (IsRemoved) return;
            m_object.SetActivateOnStartup(value);
        }

        public override bool Trigger()
        {
            if (IsRemoved) return false;
            // Passes null as the node argument and returns TriggerNode's result.
            return m_object.TriggerNode(null);
        }

        public override string GetScriptMethod()
        {
            if (IsRemoved) return "";
            return m_object.GetScriptMethodName(ObjectPropertyID.ScriptMethodToRun);
        }

        public override void SetScriptMethod(string method)
        {
            if (IsRemoved) return;
            m_object.SetScriptMethodName(method, ObjectPropertyID.ScriptMethodToRun);
        }

        public override SFDGameScriptInterface.IObjectTrigger[] GetTriggerObjects()
        {
            if (IsRemoved)
            {
                // Returns an empty array rather than null when removed.
                return new SFDGameScriptInterface.IObjectTrigger[0];
            }
            List<ObjectTriggerBase> validTriggers = m_object.GetTriggerTargetNodes(ObjectPropertyID.ScriptTriggersToActivate);
            return ScriptSanitazierUtil.ObjectTriggerBaseToIObjectTriggers(validTriggers);
        }

        public override void SetTriggerObjects(IEnumerable<SFDGameScriptInterface.IObjectTrigger> triggers)
        {
            if (IsRemoved) return;
            // Keeps only script objects that resolve to trigger objects in this world, and the
            // result replaces the current targets.
            List<ObjectData> validTriggers = ScriptSanitazierUtil.GetValidObjectsOfTypeFromScript<ObjectTriggerBase>(triggers, m_object.GameWorld);
            m_object.SetTriggerTargetNodes(ScriptSanitazierUtil.ConvertToObjectTriggerBase(validTriggers), ObjectPropertyID.ScriptTriggersToActivate);
        }

        public override void AddTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            if (IsRemoved) return;
            ObjectData validTrigger;
            // Objects that do not resolve to a trigger object in this world are ignored.
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, m_object.GameWorld, out validTrigger))
            {
                m_object.AddTriggerTargetNode((ObjectTriggerBase)validTrigger, ObjectPropertyID.ScriptTriggersToActivate);
            }
        }

        public override void RemoveTriggerObject(SFDGameScriptInterface.IObjectTrigger trigger)
        {
            if (IsRemoved) return;
            ObjectData validTrigger;
            if (ScriptSanitazierUtil.CheckValidObjectOfTypeFromScript<ObjectTriggerBase>(trigger, m_object.GameWorld, out validTrigger))
            {
                m_object.RemoveTriggerTargetNode((ObjectTriggerBase)validTrigger, ObjectPropertyID.ScriptTriggersToActivate);
            }
        }

        /// <summary>
        /// From here on, calls go straight to the base bridge without the IsRemoved check.
        /// </summary>
        public override void SetMaxFire()
        {
            m_base.SetMaxFire();
        }

        public override void ClearFire()
        {
            m_base.ClearFire();
        }

        public override bool CanBurn
        {
            get { return m_base.CanBurn; }
        }

        public override bool IsBurning
        {
            get { return m_base.IsBurning; }
        }

        public override int GetTotalAnimationFrames()
        {
            return m_base.GetTotalAnimationFrames();
        }

        public override int GetAnimationFrame()
        {
            return m_base.GetAnimationFrame();
        }

        public override void SetAnimationFrame(int frame)
        {
            m_base.SetAnimationFrame(frame);
        }

        public override void SetAnimationFrame(int frame, bool paused)
        {
            m_base.SetAnimationFrame(frame, paused);
        }

        public override void PauseAnimation()
        {
            m_base.PauseAnimation();
        }

        public override void PlayAnimation()
        {
            m_base.PlayAnimation();
        }

        public override bool IsAnimationPaused()
        {
            return m_base.IsAnimationPaused();
        }

        public override void TrackAsMissile(bool value)
        {
            m_base.TrackAsMissile(value);
        }

        public override bool IsMissile
        {
            get { return m_base.IsMissile; }
        }

        public override bool GetStickyFeet()
        {
            return m_base.GetStickyFeet();
        }

        public override void SetStickyFeet(bool value)
        {
            m_base.SetStickyFeet(value);
        }

        public override SFDGameScriptInterface.Vector2 GetWorldPosition()
        {
            return m_base.GetWorldPosition();
        }

        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition)
        {
            m_base.SetWorldPosition(worldPosition);
        }

        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition, bool updateConnectedObjects)
        {
            m_base.SetWorldPosition(worldPosition, updateConnectedObjects);
        }

        public override float GetAngle()
        {
            return m_base.GetAngle();
        }

        public override void SetAngle(float value)
        {
            m_base.SetAngle(value);
        }

        public override void SetAngle(float value, bool updateConnectedObjects)
        {
            m_base.SetAngle(value, updateConnectedObjects);
        }

        public override SFDGameScriptInterface.Area GetAABB()
        {
            return m_base.GetAABB();
        }

        public override float GetHealth()
        {
            return m_base.GetHealth();
        }

        public override void SetHealth(float value)
        {
            m_base.SetHealth(value);
        }

        public override bool IsRemoved
        {
            // Removed once Dispose has cleared the base bridge, or when the base bridge reports
            // removal.
            get { return m_base == null || m_base.IsRemoved; }
        }

        public override bool RemovalInitiated
        {
            get { return m_base.RemovalInitiated; }
        }

        public override bool DestructionInitiated
        {
            get { return m_base.DestructionInitiated; }
        }

        public override void Remove()
        {
            m_base.Remove();
        }

        public override void Destroy()
        {
            m_base.Destroy();
        }

        public override string Name
        {
            get { return m_base.Name; }
        }

        /// <summary>
        /// CustomId and CustomID read and write the same base value, and UniqueId and UniqueID
        /// below return the same one.
        /// </summary>
        public override string CustomId
        {
            get
            {
                return m_base.CustomID;
            }
            set
            {
                m_base.CustomID = value;
            }
        }

        public override string CustomID
        {
            get
            {
                return m_base.CustomID;
            }
            set
            {
                m_base.CustomID = value;
            }
        }

        public override int UniqueId
        {
            get { return m_base.UniqueID; }
        }

        public override int UniqueID
        {
            get { return m_base.UniqueID; }
        }

        public override SFDGameScriptInterface.Vector2 GetLinearVelocity()
        {
            return m_base.GetLinearVelocity();
        }

        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value)
        {
            m_base.SetLinearVelocity(value);
        }

        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value, bool updateConnectedObjects)
        {
            m_base.SetLinearVelocity(value, updateConnectedObjects);
        }

        public override float GetAngularVelocity()
        {
            return m_base.GetAngularVelocity();
        }

        public override void SetAngularVelocity(float value)
        {
            m_base.SetAngularVelocity(value);
        }

        public override void SetAngularVelocity(float value, bool updateConnectedObjects)
        {
            m_base.SetAngularVelocity(value, updateConnectedObjects);
        }

        public override float GetMass()
        {
            return m_base.GetMass();
        }

        public override void SetMass(float mass)
        {
            m_base.SetMass(mass);
        }

        public override SFDGameScriptInterface.BodyType GetBodyType()
        {
            return m_base.GetBodyType();
        }

        public override void SetBodyType(SFDGameScriptInterface.BodyType type)
        {
            m_base.SetBodyType(type);
        }

        public override SFDGameScriptInterface.SizeableType Sizeable
        {
            get { return m_base.Sizeable; }
        }

        public override SFDGameScriptInterface.Point GetSizeFactor()
        {
            return m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(SFDGameScriptInterface.Point size)
        {
            m_base.SetSizeFactor(size);
        }
    }
}
