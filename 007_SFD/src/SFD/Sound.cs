/*
 * Loads named sound groups from .sfds description files, plays one-shot effects, and drives four
 * looping background layers, each of which can be chained to start when another layer ends. Load
 * fills the group collection and the layer slots. It turns all playback off when the folder, the
 * files, any usable group or the audio hardware is missing. Immediate plays go straight to XNA
 * behind a 50 ms per-key repeat guard; synced plays queue an instance that Run starts when the
 * target layer ends. Run also loops layers and swaps in queued clips, and Update disposes retired
 * instances. PlaySound sends the request over the network for a server-owned world and plays
 * locally otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.IO;
using SFD.Parser;

namespace SFD
{
    public static class SoundHandler
    {
        /// <summary>
        /// Layer arguments index an array of this size without a range check.
        /// </summary>
        public const uint TOTAL_BG_LAYERS = 4;

        /// <summary>
        /// Guards syncedSoundEffects, which the synced PlaySoundEffect overloads fill and Run
        /// drains.
        /// </summary>
        private static object syncedSoundEffectsLock = new object();
        private static Thread soundThread = null;

        /// <summary>
        /// Once set, every PlaySoundEffect overload returns at once.
        /// </summary>
        private static bool m_soundsDisabled = false;
        private static bool m_disposed = false;

        private static int m_threadSleepTime = 1;


        private static SoundEffectGroups soundEffects;
        private static SoundLayerInstance[] soundBGInstances;
        private static List<SyncedSoundEffect> syncedSoundEffects;
        /// <summary>
        /// Holds instances swapped out of layers or fired from the sync queue. Update disposes each
        /// only after it reports Stopped, so a sound that is still playing is not cut off.
        /// </summary>
        private static List<SoundEffectInstance> soundEffectInstancesToBeDisposed;
        private static GameSFD game;


        /// <summary>
        /// SFDSimpleReader.Interpret splits each command into a key, a volume modifier and one or
        /// more sound paths; commands with fewer than three parts are skipped. A bad volume and a
        /// duplicate or empty key throw and end the whole load.
        /// </summary>
        public static void Load(GameSFD game)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading sounds...");
            SoundHandler.game = game;
            soundEffectInstancesToBeDisposed = new List<SoundEffectInstance>(4);
            syncedSoundEffects = new List<SyncedSoundEffect>(4);
            soundEffects = new SoundEffectGroups();

            string soundContentDirectory = Constants.Paths.GetContentFullPath("Data\\Sounds\\");
            // Without the folder, playback is disabled and soundBGInstances is never created.
            if (!Directory.Exists(soundContentDirectory))
            {
                m_soundsDisabled = true;
                return;
            }

            // Only *.sfds files directly in the folder are read; each command yields at most one
            // group.
            string[] soundFiles = Directory.GetFiles(soundContentDirectory, "*.sfds");

            foreach (string file in soundFiles)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading sounds: " + file);
                List<string> sfdsCommands = SFDSimpleReader.Read(file);

                foreach (string s in sfdsCommands)
                {
                    string[] keyValues = SFDSimpleReader.Interpret(s).ToArray();

                    if (keyValues.Length >= 3)
                    {
                        // This local array shadows the static field of the same name, so the
                        // collection below is always reached as SoundHandler.soundEffects.
                        SoundEffect[] soundEffects = new SoundEffect[keyValues.Length - 2];
                        float volumeModifier = 1.0f;

                        try
                        {
                            volumeModifier = SFDXParser.ParseFloat(keyValues[1]);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Error: Could not parse volume modifier in line \n'" + s + "'\n in file '" + file + "'\r\n" + ex.ToString());
                        }

                        for (int i = 0; i < soundEffects.Length; i++)
                        {
                            string soundContentPath = Constants.GetLoadPath(Path.Combine("Data\\Sounds\\", keyValues[i + 2]));

                            try
                            {
                                soundEffects[i] = game.Content.Load<SoundEffect>(soundContentPath);
                            }
                            catch (NoAudioHardwareException)
                            {
                                // Missing hardware ends the whole Load, not just this command, so
                                // later groups and the background layers are never set up. The
                                // message box shows only if sounds were not already disabled.
                                if (!m_soundsDisabled)
                                {
                                    m_soundsDisabled = true;
                                    ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading sounds aborted - no hardware or drivers");
                                    System.Windows.Forms.MessageBox.Show("No audio hardware or drivers detected. Sounds will be disabled.", "No audio hardware or drivers!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                                }
                                return;
                            }
                            catch (Exception)
                            {
                                // Any other failure leaves a null slot and moves on to the next
                                // sound path.
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Error: Could not load sound '" + soundContentPath + "' in line '" + s + "' in file '" + file);
                            }
                        }

                        int soundEffectsErrorCount = 0;
                        for (int i = 0; i < soundEffects.Length; i++)
                        {
                            if (soundEffects[i] == null)
                            {
                                soundEffectsErrorCount++;
                            }
                        }

                        if (soundEffectsErrorCount == soundEffects.Length)
                        {
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "GroupSoundEffects contains only null elements - skipping sound group " + keyValues[0]);
                        }
                        else
                        {
                            if (soundEffectsErrorCount > 0)
                            {
                                // Keeps the loaded clips in order, so [a, null, c] becomes [a, c].
                                SoundEffect[] newSoundEffects = new SoundEffect[soundEffects.Length - soundEffectsErrorCount];
                                int idx = 0;
                                for (int i = 0; i < soundEffects.Length; i++)
                                {
                                    if (soundEffects[i] != null)
                                    {
                                        newSoundEffects[idx] = soundEffects[i];
                                        idx++;
                                    }
                                }
                                soundEffects = newSoundEffects;
                            }

                            // The constructor uppercases the key and raises a negative modifier to
                            // 0.
                            SoundEffectGroup group = new SoundEffectGroup(keyValues[0], volumeModifier, soundEffects);

                            if (group.IsValid)
                            {
                                SoundHandler.soundEffects.Add(group);
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Sound added: " + keyValues[0]);
                            }
                        }
                    }
                }
            }
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading sounds finilizing");

            // No files also means no groups; in both cases no layers are created.
            if (soundFiles.Length == 0 || SoundHandler.soundEffects.Count == 0)
            {
                m_soundsDisabled = true;
            }
            else
            {
                // The layer methods index this array, so they depend on Load having reached this
                // branch.
                soundBGInstances = new SoundLayerInstance[TOTAL_BG_LAYERS];
                for (int i = 0; i < soundBGInstances.Length; i++)
                {
                    soundBGInstances[i] = new SoundLayerInstance();
                    soundBGInstances[i].Active = false;
                    soundBGInstances[i].StopNextSync = false;
                    soundBGInstances[i].SyncWithLayer = -1;
                    // Each layer starts with an idle instance of the first group, so that State,
                    // Stop and the settings calls have an object until PlayBG replaces it.
                    soundBGInstances[i].SoundEffectInstance = SoundHandler.soundEffects[0].Sound.CreateInstance();
                }
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading sounds completed");
            }
        }

        public static void Dispose()
        {
            // Set first so PlaySoundEffectGroup ignores any call arriving during or after
            // teardown.
            m_disposed = true;
            if (soundThread != null)
            {
                Stop();
            }

            if (soundBGInstances != null)
            {
                for (int i = 0; i < soundBGInstances.Length; i++)
                {
                    if (soundBGInstances[i].SoundEffectInstance != null && !soundBGInstances[i].SoundEffectInstance.IsDisposed)
                    {
                        soundBGInstances[i].SoundEffectInstance.Dispose();
                    }
                }
            }

            if (SoundHandler.soundEffects != null)
            {
                SoundHandler.soundEffects.Dispose();
            }
        }

        public static string GetKeyFromIndex(int index)
        {
            // The index follows load order, and the returned key is uppercase.
            return soundEffects[index].Key;
        }

        public static void Update()
        {
            // Walks backwards so RemoveAt keeps the remaining indices valid; instances still
            // playing wait for a later call.
            for (int i = soundEffectInstancesToBeDisposed.Count - 1; i >= 0; i--)
            {
                if (soundEffectInstancesToBeDisposed[i].State == SoundState.Stopped)
                {
                    soundEffectInstancesToBeDisposed[i].Dispose();
                    soundEffectInstancesToBeDisposed.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Each poll looks for active layers whose instance has stopped, meaning its clip reached
        /// the end. For such a layer i, it first swaps in NextSoundEffectInstance on every active
        /// layer waiting on i, including i itself. It then fires one-shots queued for i. Finally it
        /// restarts i, unless i was just swapped or is waiting on a different layer. StopNextSync
        /// turns that restart into deactivation.
        /// </summary>
        private static void Run()
        {
            while (true)
            {
                Thread.Sleep(m_threadSleepTime);

                // GameSFD.Closing is the only way out of the loop.
                if (GameSFD.Closing)
                {
                    return;
                }
                for (int i = 0; i < TOTAL_BG_LAYERS; i++)
                {
                    // Locks on the other layers are taken while this one is held; Monitor locks
                    // are reentrant, so relocking layer i when j equals i does not block.
                    lock (soundBGInstances[i].Lock)
                    {
                        if (soundBGInstances[i].Active && soundBGInstances[i].SoundEffectInstance.State == SoundState.Stopped)
                        {
                            bool playSound = true;
                            for (int j = 0; j < TOTAL_BG_LAYERS; j++)
                            {
                                lock (soundBGInstances[j].Lock)
                                {
                                    if (soundBGInstances[j].Active && soundBGInstances[j].SyncWithLayer == i)
                                    {
                                        soundBGInstances[j].SyncWithLayer = -1;

                                        if (soundBGInstances[j].SoundEffectInstance.State == SoundState.Playing)
                                        {
                                            soundBGInstances[j].SoundEffectInstance.Stop();
                                        }

                                        // The outgoing instance is only stopped here; Update
                                        // disposes it once it reports Stopped.
                                        soundEffectInstancesToBeDisposed.Add(soundBGInstances[j].SoundEffectInstance);
                                        // PlayBG always sets NextSoundEffectInstance before it
                                        // gives a layer a SyncWithLayer, and both are cleared
                                        // together here.
                                        soundBGInstances[j].SoundEffectInstance = soundBGInstances[j].NextSoundEffectInstance;
                                        soundBGInstances[j].NextSoundEffectInstance = null;
                                        soundBGInstances[j].SoundEffectInstance.Play();

                                        // A layer synced to itself has just been given its new
                                        // clip, so the plain restart below is skipped.
                                        if (i == j)
                                        {
                                            playSound = false;
                                        }
                                    }
                                }
                            }

                            lock (syncedSoundEffectsLock)
                            {
                                // Walks backwards for RemoveAt. Each queued effect for this layer
                                // plays once and goes to the disposal list.
                                for (int j = syncedSoundEffects.Count - 1; j >= 0; j--)
                                {
                                    if (syncedSoundEffects[j].SyncWithLayer == i)
                                    {
                                        syncedSoundEffects[j].SoundEffectInstance.Play();
                                        soundEffectInstancesToBeDisposed.Add(syncedSoundEffects[j].SoundEffectInstance);
                                        syncedSoundEffects.RemoveAt(j);
                                    }
                                }
                            }

                            // A layer still waiting on another layer stays silent until that layer
                            // ends.
                            if (playSound && soundBGInstances[i].SyncWithLayer < 0)
                            {
                                // A deferred StopBG takes effect here, at the clip's natural end.
                                if (soundBGInstances[i].StopNextSync)
                                {
                                    soundBGInstances[i].Active = false;
                                }
                                else
                                {
                                    soundBGInstances[i].SoundEffectInstance.Play();
                                }
                            }
                        }
                    }
                }
            }
        }

        public static bool Running()
        {
            return soundThread != null;
        }

        public static void SetSoundMode(SoundHandlerMode mode)
        {
            // The enum's numeric value becomes Run's sleep between polls in milliseconds.
            m_threadSleepTime = (int)mode;
        }

        public static void Start()
        {
        }

        public static void Stop()
        {
        }

        #region Background Sounds

        /// <summary>
        /// Changes only the current instance. A NextSoundEffectInstance already queued by PlayBG
        /// keeps the values it copied when it was created.
        /// </summary>
        public static void SetBGSettings(SoundEffectSettings soundSettings, uint layer)
        {
            soundBGInstances[layer].SoundEffectInstance.Pan = soundSettings.Pan;
            soundBGInstances[layer].SoundEffectInstance.Volume = soundSettings.Volume;
            soundBGInstances[layer].SoundEffectInstance.Pitch = soundSettings.Pitch;
        }

        /// <summary>
        /// Returns the lowest inactive layer index, or -1 when every layer is active.
        /// </summary>
        public static int GetFreeBGLayer()
        {
            for (int i = 0; i < soundBGInstances.Length; i++)
            {
                if (!soundBGInstances[i].Active)
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool IsBGLayerActive(uint layer)
        {
            return soundBGInstances[layer].Active;
        }

        /// <summary>
        /// With syncWithLayer below 0, the new clip becomes current at once, and the old instance
        /// is stopped and handed to the disposal list. Play is not called; a fresh instance reports
        /// Stopped, so Run starts it on its next poll. Otherwise the clip waits in
        /// NextSoundEffectInstance until the target layer ends.
        /// </summary>
        public static void PlayBG(string soundId, int syncWithLayer, uint layer)
        {
            lock (soundBGInstances[layer].Lock)
            {
                SoundEffectGroup soundEffectGroup = soundEffects.Find(soundId);
                if (soundEffectGroup == null)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Sound '" + soundId + "' could not be found");
                    return;
                }

                soundBGInstances[layer].NextSoundEffectInstance = soundEffectGroup.Sound.CreateInstance();
                // Only an active layer passes its pan, pitch and volume on; an inactive layer's
                // new clip keeps the instance defaults.
                if (soundBGInstances[layer].Active)
                {
                    soundBGInstances[layer].NextSoundEffectInstance.Pan = soundBGInstances[layer].SoundEffectInstance.Pan;
                    soundBGInstances[layer].NextSoundEffectInstance.Pitch = soundBGInstances[layer].SoundEffectInstance.Pitch;
                    soundBGInstances[layer].NextSoundEffectInstance.Volume = soundBGInstances[layer].SoundEffectInstance.Volume;
                }

                if (syncWithLayer < 0)
                {
                    if (soundBGInstances[layer].SoundEffectInstance.State == SoundState.Playing)
                    {
                        soundBGInstances[layer].SoundEffectInstance.Stop();
                    }

                    soundEffectInstancesToBeDisposed.Add(soundBGInstances[layer].SoundEffectInstance);

                    soundBGInstances[layer].SoundEffectInstance = soundBGInstances[layer].NextSoundEffectInstance;
                    soundBGInstances[layer].NextSoundEffectInstance = null;
                    soundBGInstances[layer].StopNextSync = false;
                    soundBGInstances[layer].SyncWithLayer = -1;
                    soundBGInstances[layer].Active = true;
                }
                else
                {
                    soundBGInstances[layer].StopNextSync = false;
                    lock (soundBGInstances[syncWithLayer])
                    {
                        // Chains are followed one step. If the target itself waits on a layer,
                        // this layer waits on that one instead: layer 2 synced to 1 while 1 waits
                        // on 0 ends up waiting on 0.
                        if (soundBGInstances[syncWithLayer].SyncWithLayer < 0)
                        {
                            soundBGInstances[layer].SyncWithLayer = syncWithLayer;
                        }
                        else
                        {
                            soundBGInstances[layer].SyncWithLayer = soundBGInstances[syncWithLayer].SyncWithLayer;
                        }
                    }
                    soundBGInstances[layer].Active = true;
                }
            }
        }
        #endregion // Background music

        #region Sounds
        /// <summary>
        /// Skips the call when the same key played less than 50 ms ago. Otherwise it plays a random
        /// clip of the group, with volume scaled by Constants.SOUND_VOLUME and volume, pitch and
        /// pan clamped to XNA's ranges. A disposed clip still counts as played for the repeat
        /// guard.
        /// </summary>
        private static void PlaySoundEffectGroup(SoundEffectGroup seg, float volume, float pitch, float pan)
        {
            if (m_disposed)
            {
                return;
            }
            try
            {
                if (!SoundRecentlyPlayed(seg.Key))
                {
                    SoundEffect sd = seg.Sound;
                    if (!sd.IsDisposed)
                    {
                        sd.Play(MathHelper.Clamp(volume * Constants.SOUND_VOLUME, 0.0f, 1.0f), MathHelper.Clamp(pitch, -1.0f, 1.0f), MathHelper.Clamp(pan, -1.0f, 1.0f));
                    }
                    else
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Sound '{0}' is disposed - can't be played.", seg.Key));
                    }
                    AddSoundToRecentlyPlayed(seg.Key);
                }
            }
            catch (Exception ex)
            {
                // The range note checks the volume as passed in, before SOUND_VOLUME scaling and
                // clamping.
                bool validValue = volume >= 0 && volume <= 1f;
                throw new Exception(string.Format("Error: Could not play sound {0} {1}\n{2}", seg.Key, validValue ? "" : "\n[volume outside of range 0.0 - 1.0]", ex.ToString()));
            }
        }

        /// <summary>
        /// Pairs of key and NetTime timestamp in seconds; entries older than 50 ms are purged on
        /// each check.
        /// </summary>
        private static List<Pair<string, double>> m_soundsRecentlyPlayed = new List<Pair<string, double>>();
        private static bool SoundRecentlyPlayed(string soundKey)
        {
            if (m_soundsRecentlyPlayed.Count > 0)
            {
                double timeCutOFF = Lidgren.Network.NetTime.Now - 0.05;//50ms
                for (int i = m_soundsRecentlyPlayed.Count - 1; i >= 0; i--)
                {
                    if (m_soundsRecentlyPlayed[i].ItemB < timeCutOFF)
                    {
                        m_soundsRecentlyPlayed.RemoveAt(i);
                    }
                }

                for (int i = 0; i < m_soundsRecentlyPlayed.Count; i++)
                {
                    if (m_soundsRecentlyPlayed[i].ItemA == soundKey)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static void AddSoundToRecentlyPlayed(string soundKey)
        {
            m_soundsRecentlyPlayed.Add(new Pair<string, double>(soundKey, Lidgren.Network.NetTime.Now));
        }

        /// <summary>
        /// With immediate, an active layer is stopped and deactivated now, and its instance stays
        /// in place. Otherwise StopNextSync makes Run deactivate the layer when its clip next ends
        /// instead of looping it.
        /// </summary>
        public static void StopBG(bool immediate, uint layer)
        {
            lock (soundBGInstances[layer].Lock)
            {
                if (immediate)
                {
                    if (soundBGInstances[layer].Active)
                    {
                        soundBGInstances[layer].SoundEffectInstance.Stop();
                        soundBGInstances[layer].Active = false;
                    }
                }
                else
                {
                    soundBGInstances[layer].StopNextSync = true;
                }
            }
        }

        /// <summary>
        /// The id NONE is skipped without a warning, and unknown ids only log one. Find uppercases
        /// the id, so lookups ignore case.
        /// </summary>
        public static void PlaySoundEffect(string soundID)
        {
            if (m_soundsDisabled)
            {
                return;
            }

            if (soundID == "NONE")
            {
                return;
            }

            SoundEffectGroup soundEffectGroup = soundEffects.Find(soundID);
            if (soundEffectGroup == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Sound '" + soundID + "' could not be found");
                return;
            }

            PlaySoundEffectGroup(soundEffectGroup, soundEffectGroup.VolumeModifier, 0f, 0f);
        }

        public static void PlaySoundEffect(string soundID, SoundEffectSettings soundSettings)
        {
            if (m_soundsDisabled)
            {
                return;
            }

            if (soundID == "NONE")
            {
                return;
            }

            SoundEffectGroup soundEffectGroup = soundEffects.Find(soundID);
            if (soundEffectGroup == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Sound '" + soundID + "' could not be found");
                return;
            }

            // Changes the caller's settings object. Reusing one object with a 0.8 modifier
            // therefore plays at 0.8, then 0.64, then 0.512.
            soundSettings.Volume *= soundEffectGroup.VolumeModifier;

            PlaySoundEffectGroup(soundEffectGroup, soundSettings.Volume, soundSettings.Pitch, soundSettings.Pan);
        }

        public static void PlaySoundEffect(string soundID, int syncWithLayer)
        {
            if (m_soundsDisabled)
            {
                return;
            }

            if (soundID == "NONE")
            {
                return;
            }

            SoundEffectGroup soundEffectGroup = soundEffects.Find(soundID);
            if (soundEffectGroup == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Sound '" + soundID + "' could not be found");
                return;
            }

            // A negative sync value or an inactive target layer falls back to immediate playback.
            if (syncWithLayer < 0)
            {
                PlaySoundEffectGroup(soundEffectGroup, soundEffectGroup.VolumeModifier, 0f, 0f);
                return;
            }

            // soundBGInstances must exist, and syncWithLayer is used as an index without a range
            // check.
            lock (soundBGInstances[syncWithLayer].Lock)
            {
                if (!soundBGInstances[syncWithLayer].Active)
                {
                    PlaySoundEffectGroup(soundEffectGroup, soundEffectGroup.VolumeModifier, 0f, 0f);
                    return;
                }
            }

            lock (syncedSoundEffectsLock)
            {
                // The queued instance bypasses the 50 ms repeat guard and the SOUND_VOLUME scaling
                // applied by PlaySoundEffectGroup.
                SoundEffectInstance inst = soundEffectGroup.Sound.CreateInstance();
                inst.Volume = soundEffectGroup.VolumeModifier;
                syncedSoundEffects.Add(new SyncedSoundEffect(syncWithLayer, inst));
            }
        }

        /// <summary>
        /// Follows the overload above, but scales the caller's settings by the group modifier and
        /// copies volume, pan and pitch onto the queued instance unclamped.
        /// </summary>
        public static void PlaySoundEffect(string soundID, int syncWithLayer, SoundEffectSettings soundSettings)
        {
            if (m_soundsDisabled)
            {
                return;
            }

            if (soundID == "NONE")
            {
                return;
            }

            SoundEffectGroup soundEffectGroup = soundEffects.Find(soundID);
            if (soundEffectGroup == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Sound '" + soundID + "' could not be found");
                return;
            }

            soundSettings.Volume *= soundEffectGroup.VolumeModifier;

            if (syncWithLayer < 0)
            {
                PlaySoundEffectGroup(soundEffectGroup, soundSettings.Volume, soundSettings.Pitch, soundSettings.Pan);
                return;
            }

            lock (soundBGInstances[syncWithLayer].Lock)
            {
                if (!soundBGInstances[syncWithLayer].Active)
                {
                    PlaySoundEffectGroup(soundEffectGroup, soundSettings.Volume, soundSettings.Pitch, soundSettings.Pan);
                    return;
                }
            }


            lock (syncedSoundEffectsLock)
            {
                SoundEffectInstance inst = soundEffectGroup.Sound.CreateInstance();
                inst.Volume = soundSettings.Volume;
                inst.Pan = soundSettings.Pan;
                inst.Pitch = soundSettings.Pitch;
                syncedSoundEffects.Add(new SyncedSoundEffect(syncWithLayer, inst));
            }
        }
        #endregion // Sound Effects

        /// <summary>
        /// Does nothing for a null, loading or muted world. This overload sends true with
        /// Vector2.Zero and volume 1, where the positioned overload sends false with a position.
        /// </summary>
        public static void PlaySound(string soundID, GameWorld gameWorld)
        {
            if (gameWorld == null || gameWorld.InLoading || gameWorld.MuteSounds)
            {
                return;
            }

            // A server-owned world without game.Server throws rather than dropping the sound.
            if (gameWorld.GameOwner == GameOwnerEnum.Server)
            {
                if (game.Server == null)
                {
                    throw new Exception("Error: SoundHandler.PlaySound() parameter isServer is true even though the server doesn't exist");
                }
                game.Server.SendMessage(MessageType.Sound, new NetMessage.Sound.Data(soundID, true, Vector2.Zero, 1.0f));
            }
            else
            {
                PlaySoundEffect(soundID);
            }
        }

        public static void PlaySound(string soundID, float volumeModifier, GameWorld gameWorld)
        {
            if (gameWorld == null || gameWorld.InLoading || gameWorld.MuteSounds)
            {
                return;
            }

            if (gameWorld.GameOwner == GameOwnerEnum.Server)
            {
                if (game.Server == null)
                {
                    throw new Exception("Error: SoundHandler.PlaySound() parameter isServer is true even though the server doesn't exist");
                }
                game.Server.SendMessage(MessageType.Sound, new NetMessage.Sound.Data(soundID, true, Vector2.Zero, volumeModifier));
            }
            else
            {
                SoundEffectSettings soundSettings = new SoundEffectSettings(volumeModifier);
                PlaySoundEffect(soundID, soundSettings);
            }
        }

        public static void PlaySound(string soundID, Vector2 worldPosition, GameWorld gameWorld)
        {
            PlaySound(soundID, worldPosition, 1f, gameWorld);
        }

        /// <summary>
        /// The position is converted with Converter.WorldToBox2D only for the network message;
        /// local playback uses the volume alone, with centre pan.
        /// </summary>
        public static void PlaySound(string soundID, Vector2 worldPosition, float volumeModifier, GameWorld gameWorld)
        {
            if (gameWorld == null || gameWorld.InLoading || gameWorld.MuteSounds)
            {
                return;
            }

            if (gameWorld.GameOwner == GameOwnerEnum.Server)
            {
                if (game.Server == null)
                {
                    throw new Exception("Error: SoundHandler.PlaySound() parameter isServer is true even though the server doesn't exist");
                }
                game.Server.SendMessage(MessageType.Sound, new NetMessage.Sound.Data(soundID, false, Converter.WorldToBox2D(worldPosition), volumeModifier));
            }
            else
            {
                PlaySoundEffect(soundID, new SoundEffectSettings(volumeModifier));
            }
        }

        /// <summary>
        /// State of one background slot. SyncWithLayer is -1 when the slot plays on its own,
        /// otherwise the index of the layer whose end swaps NextSoundEffectInstance in. PlayBG,
        /// StopBG and Run take Lock before they touch the slot.
        /// </summary>
        private class SoundLayerInstance
        {
            public bool Active;
            public SoundEffectInstance SoundEffectInstance;
            public SoundEffectInstance NextSoundEffectInstance;
            public bool StopNextSync;
            public int SyncWithLayer;
            public object Lock = new object();
        }

        /// <summary>
        /// A one-shot instance waiting for layer SyncWithLayer to end; Run plays it once and drops
        /// it.
        /// </summary>
        private class SyncedSoundEffect
        {
            public int SyncWithLayer;
            public SoundEffectInstance SoundEffectInstance;

            public SyncedSoundEffect(int syncWithLayer, SoundEffectInstance soundEffectInstance)
            {
                SyncWithLayer = syncWithLayer;
                SoundEffectInstance = soundEffectInstance;
            }
        }


        /// <summary>
        /// Keys are unique and stored uppercase; Find scans the list linearly.
        /// </summary>
        private class SoundEffectGroups
        {
            private List<SoundEffectGroup> groups;

            public SoundEffectGroups()
            {
                groups = new List<SoundEffectGroup>(10);
            }

            public void Add(SoundEffectGroup group)
            {
                foreach (SoundEffectGroup g in groups)
                {
                    if (g.Key == group.Key)
                    {
                        // Duplicate keys throw, which aborts Load for all later commands.
                        throw new Exception("Error: Invalid sound key '" + group.Key + "' - it's already taken");
                    }
                }
                groups.Add(group);
            }

            public SoundEffectGroup this[int i]
            {
                get
                {
                    return groups[i];
                }
            }

            public SoundEffectGroup Find(string key)
            {
                // Stored keys are already uppercase, so lookups ignore case.
                key = key.ToUpper();

                foreach (SoundEffectGroup g in groups)
                {
                    if (g.Key == key)
                    {
                        return g;
                    }
                }
                return null;
            }

            public int Count
            {
                get
                {
                    return groups.Count;
                }
            }

            public void Dispose()
            {
                for (int i = 0; i < this.groups.Count; i++)
                {
                    this.groups[i].Dispose();
                }
            }
        }

        /// <summary>
        /// One key with one or more clips, picked at random on each play.
        /// </summary>
        private class SoundEffectGroup
        {
            private SoundEffect[] SoundEffects;

            public string Key
            {
                get;
                private set;
            }

            public float VolumeModifier
            {
                get;
                private set;
            }

            public SoundEffectGroup(string key, float volumeModifier, SoundEffect[] soundEffects)
            {
                Key = key.ToUpper();
                // A negative modifier becomes 0, so such a group plays silent.
                VolumeModifier = volumeModifier < 0 ? 0 : volumeModifier;
                SoundEffects = soundEffects;

                if (Key == "")
                {
                    throw new Exception("Error: Value Key musn't be empty string");
                }
                if (SoundEffects.Length <= 0)
                {
                    throw new Exception("Error: SoundEffects musn't be empty");
                }
            }

            public bool IsValid
            {
                get
                {
                    // The constructor throws on an empty array, so a built group always reports
                    // true.
                    return (SoundEffects != null && SoundEffects.Length > 0);
                }
            }

            public SoundEffect Sound
            {
                get
                {
                    // Each read picks a random clip with the shared Constants.RANDOM, so two reads
                    // can return different clips.
                    return SoundEffects[Constants.RANDOM.Next(0, SoundEffects.Length)];
                }
            }

            public void Dispose()
            {
                for (int i = 0; i < SoundEffects.Length; i++)
                {
                    if (!SoundEffects[i].IsDisposed)
                    {
                        SoundEffects[i].Dispose();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Settings passed by reference and changed in place by the PlaySoundEffect overloads. Defaults
    /// are full volume, centre pan and no pitch shift. Only PlaySoundEffectGroup clamps them;
    /// queued and layer instances take the values as they are.
    /// </summary>
    public class SoundEffectSettings
    {
        public float Volume;
        public float Pan;
        public float Pitch;

        public SoundEffectSettings()
        {
            Volume = 1.0f;
            Pan = 0.0f;
            Pitch = 0.0f;
        }

        public SoundEffectSettings(float volume)
        {
            Volume = volume;
            Pan = 0.0f;
            Pitch = 0.0f;
        }

        public SoundEffectSettings(float volume, float pan)
        {
            Volume = volume;
            Pan = pan;
            Pitch = 0.0f;
        }

        public SoundEffectSettings(float volume, float pan, float pitch)
        {
            Volume = volume;
            Pan = pan;
            Pitch = pitch;
        }
    }
}
