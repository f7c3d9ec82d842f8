/*
 * Keeps a player profile for the map editor as a base64 string in its ProfileCustomization
 * property. It decodes that string into a preview profile and shows it on a preview player.
 * Initialize builds a default profile and, only in edit mode, the preview player. UpdateProfile
 * refits the preview whenever the property changes or properties are finalized, then tells the
 * spawn triggers to refresh. SetProfile writes a new profile through the property with undo and
 * redo snapshots, and RenderProfile draws any profile onto a cached render target. Outside edit
 * mode the object is not drawn and the preview player is never created.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using SFD.Tiles;

namespace SFD.Objects
{
    /// <summary>
    /// MAP_EDIT ONLY OBJECT, NOT INGAME OBJECT.
    /// </summary>
    public class ObjectPlayerProfileInfo : ObjectTransparent
    {
        /// <summary>
        /// Wraps the bridge that the base constructor put in ScriptBridge; the explicit cast throws
        /// if that bridge is not an ObjectDataScriptBridge.
        /// </summary>
        public ObjectPlayerProfileInfo(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
        {
            ScriptBridge = new ObjectPlayerProfileInfoScriptBridge(this, (ObjectDataScriptBridge)ScriptBridge);
        }

        public override void SetProperties()
        {
            // The object exposes no body type, and the profile string is its one added property;
            // changes to that string reach UpdateProfile through PropertyValueChanged.
            Properties.Remove(ObjectPropertyID.Object_BodyType);
            Properties.Add(ObjectPropertyID.ProfileCustomization, ObjectPropertyID.NONE);
        }

        public override void Initialize()
        {
            // Takes the body out of syncing and turns drawing on only while editing, so in game
            // the object is never drawn.
            GameWorld.RemoveBodyToSync(BodyData);

            DoDraw = GameWorld.EditMode;

            //
            // Create profile
            //

            m_previewProfile = new Profile();
            // This default profile stays in use until the property holds data; it is validated
            // with true here, while decoded data is validated with false in UpdateProfile.
            m_previewProfile.Name = "New Profile";
            m_previewProfile.ValidateProfileIntegrity(true);

            if (GameWorld.EditMode)
            {
                // The preview player exists only in edit mode, so every later use of
                // m_previewPlayer sits behind an EditMode check or an EditMode exception.
                m_previewPlayer = new Player(GameSFD.Handle, null, null, GameOwnerEnum.Client);
                m_previewPlayer.ApplyProfile(m_previewProfile, true);
                m_previewPlayer.SetAnimation(Animation.Idle, PlayerAction.Idle);
            }

            // Background for RenderProfile; when this is null, RenderProfile draws a solid blue
            // square in its place.
            m_profileBG = Textures.GetTexture("profile_bg");
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            // Only changes to the profile string trigger a refresh; all other property changes are
            // ignored.
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ProfileCustomization)
            {
                UpdateProfile();
            }
        }

        public override string HandleCustomProperty(ObjectPropertyInstance opi)
        {
            // Every custom property of this object opens the same dialog, whatever instance is
            // passed in.
            return "PlayerProfileInfoCustomizationDialog";
        }

        public override void FinalizeProperties()
        {
            // Decodes a profile string loaded with the map once all properties are in place.
            UpdateProfile();
        }

        // Internal ObjectProfileInfo update method called when changes are made
        internal void UpdateProfile()
        {
            // An empty or whitespace string leaves the current preview profile untouched, for
            // example the default from Initialize.
            var profileData = ((string)Properties.Get(ObjectPropertyID.ProfileCustomization).Value);
            if (string.IsNullOrWhiteSpace(profileData) == false)
            {
                m_previewProfile = Profile.FromBase64(profileData);
                m_previewProfile.ValidateProfileIntegrity(false);

                if (GameWorld.EditMode)
                {
                    m_previewPlayer.ApplyProfile(m_previewProfile, true);
                }
            }

            // Notify all ObjectPlayerSpawnTriggers to update their profiles
            if (GameWorld.EditMode)
            {
                // Spawn triggers are found by map object ID and type-checked before the call, so
                // any other object under that ID is skipped.
                var objectData = GameWorld.GetObjectDataByMapObjectID("PlayerSpawnTrigger");
                for (int i = 0; i < objectData.Count; i++)
                {
                    if (objectData[i] is ObjectPlayerSpawnTrigger)
                    {
                        ((ObjectPlayerSpawnTrigger)objectData[i]).UpdateProfile();
                    }
                }
            }
        }

        // Sets the new profile to be used
        public void SetProfile(Profile profile)
        {
            // Valid only while editing; in game this throws instead of changing the property.
            if (GameWorld.EditMode == false)
            {
                throw new Exception("ObjectPlayerProfileInfo.SetProfile() can only be called in EditMode!");
            }

            // The undo snapshot must be taken before the value changes and the redo snapshot after
            // it, so the history entry can restore either state.
            var UndoData = new GameWorld.EditHistoryItemObjectData(this);
            Properties.Get(ObjectPropertyID.ProfileCustomization).Value = Profile.ToBase64(profile);
            var RedoData = new GameWorld.EditHistoryItemObjectData(this);
            GameWorld.EditHistoryAddEntry(new GameWorld.EditHistoryItemObject(this, GameWorld.EditHistoryObjectAction.PropertyValueChange, UndoData, RedoData));
        }

        // Returns a profile
        public Profile GetProfile()
        {
            return m_previewProfile;
        }

        // Renders the given profile onto a new render target
        public Texture2D RenderProfile(Profile profile)
        {
            // Throws outside edit mode, because the preview player it draws with exists only
            // there.
            if (GameWorld.EditMode == false)
            {
                throw new Exception("ObjectPlayerProfileInfo.RenderProfile() can only be called in EditMode");
            }

            lock (GameSFD.SpriteBatchResourceObject)
            {
                // Recreates the cached 192x136 target when it is missing, disposed or has lost its
                // content; a target that lost content but is not yet disposed is disposed first.
                if (m_previewRenderTarget == null || m_previewRenderTarget.IsDisposed || m_previewRenderTarget.IsContentLost)
                {
                    if (m_previewRenderTarget != null && m_previewRenderTarget.IsDisposed == false)
                    {
                        m_previewRenderTarget.Dispose();
                    }
                    m_previewRenderTarget = new RenderTarget2D(GameSFD.Handle.GraphicsDevice, 192, 136);
                }

                // The lock keeps other users of the shared sprite batch out until the back buffer
                // is restored below.
                GameSFD.Handle.GraphicsDevice.SetRenderTarget(m_previewRenderTarget);
                GameSFD.Handle.GraphicsDevice.Clear(Color.Black);
                GameSFD.Handle.StartSpriteBatch(GameSFD.Handle.SpriteBatch);

                if (m_profileBG != null)
                {
                    // The 192x192 background starts at y = -56, so its top 56 rows fall outside
                    // the 136-pixel target and its bottom edge meets the target's bottom (-56 +
                    // 192 = 136).
                    GameSFD.Handle.SpriteBatch.Draw(m_profileBG, new Rectangle(0, -56, 192, 192), Color.White);
                }
                else
                {
                    GameSFD.Handle.SpriteBatch.Draw(Constants.WhitePixel, new Rectangle(0, -56, 192, 192), new Color(68, 80, 188));
                }

                // Swaps in the requested profile only for this 4x draw, then restores the preview
                // profile so the editor preview keeps showing the stored one.
                m_previewPlayer.ApplyProfile(profile, true);
                m_previewPlayer.DrawOnScreen(GameSFD.Handle.SpriteBatch, new Vector2(104, 132), 0f, 4f, Color.White);
                m_previewPlayer.ApplyProfile(m_previewProfile, true);

                GameSFD.Handle.SpriteBatch.End();
                // Sets the device back to the back buffer before the lock is released.
                GameSFD.Handle.GraphicsDevice.SetRenderTarget(null);


                // Returns the cached target itself, so the next call overwrites its pixels and
                // Dispose releases it.
                return m_previewRenderTarget;
            }
        }

        public override void Dispose()
        {
            // Frees the render target under the same lock that rendering uses.
            if (IsDisposed == false)
            {
                if (m_previewRenderTarget != null && m_previewRenderTarget.IsDisposed == false)
                {
                    lock (GameSFD.SpriteBatchResourceObject)
                    {
                        m_previewRenderTarget.Dispose();
                    }
                }
                m_previewRenderTarget = null;

                if (m_previewPlayer != null)
                {
                    m_previewPlayer.Dispose();
                }
            }
            base.Dispose();
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (GameWorld.EditMode)
            {
                // The anchor is shifted by -12 on the world Y axis and converted to Box2D units,
                // because the camera maps Box2D coordinates to the screen.
                var positionBox2D = Body.Position + Converter.ConvertWorldToBox2D(new Vector2(0, -12));
                Vector2 position;
                Camera.ConvertBox2DToScreen(ref positionBox2D, out position);

                // Four blue copies, each shifted one zoom step diagonally, form an outline behind
                // the gray figure drawn last at the exact position; at zoom 2 the offsets are
                // (+2,+2), (-2,-2), (+2,-2) and (-2,+2).
                m_previewPlayer.DrawOnScreen(
                    spriteBatch,
                    position + new Vector2(Camera.Zoom),
                    0f,
                    Camera.Zoom,
                    Color.Blue);
                m_previewPlayer.DrawOnScreen(
                    spriteBatch,
                    position - new Vector2(Camera.Zoom),
                    0f,
                    Camera.Zoom,
                    Color.Blue);
                m_previewPlayer.DrawOnScreen(
                    spriteBatch,
                    position + new Vector2(Camera.Zoom, -Camera.Zoom),
                    0f,
                    Camera.Zoom,
                    Color.Blue);
                m_previewPlayer.DrawOnScreen(
                    spriteBatch,
                    position - new Vector2(Camera.Zoom, -Camera.Zoom),
                    0f,
                    Camera.Zoom,
                    Color.Blue);

                m_previewPlayer.DrawOnScreen(
                    spriteBatch,
                    position,
                    0f,
                    Camera.Zoom,
                    Color.Gray);
            }
        }

        //
        // Preview player
        //

        private Player m_previewPlayer;

        //
        // Preview profile data
        //

        private Profile m_previewProfile;
        /// <summary>
        /// Kept across RenderProfile calls and released in Dispose.
        /// </summary>
        private RenderTarget2D m_previewRenderTarget;
        private Texture2D m_profileBG;
    }
}
