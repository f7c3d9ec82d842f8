/*
 * Spawns a player who takes the profile of a linked profile-info object and up to three weapons
 * picked by property values. In edit mode it keeps a private preview Player that follows those
 * properties. A change to the profile target is sent to UpdateProfile, and a change to a weapon
 * property is sent to UpdateEquipment. FinalizeProperties runs both once. Draw renders the preview
 * with an outline, and EditDrawExtraData links it to its profile source. Outside edit mode,
 * TriggerNode on a non-client owner builds the real player through CreatePlayer and hands it to
 * the script trigger arguments before firing the target nodes.
 */
namespace SFD.Objects
{
	public class ObjectPlayerSpawnTrigger : ObjectTriggerBase
	{
		/// <summary>
		/// Built only in Initialize and only in edit mode, so it is null during play.
		/// UpdateEquipment, UpdateProfile and Draw reach it only behind an EditMode check, and
		/// Dispose checks it for null.
		/// </summary>
		private Player m_previewPlayer;

		/// <summary>
		/// Serves both the edit-mode preview and the real spawns in CreatePlayer. After Initialize
		/// and after every UpdateProfile it is never null, because UpdateProfile falls back to a
		/// new default Profile.
		/// </summary>
		private Profile m_previewProfile;

		public ObjectPlayerSpawnTrigger(ObjectDataStartParams startParams)
			: base(startParams)
		{
			// Replaces the inherited bridge with one that wraps it, so scripts see the
			// spawn-trigger members on top of the base trigger ones.
			ScriptBridge = new ObjectPlayerSpawnTriggerScriptBridge(this, (ObjectTriggerBaseScriptBridge)base.ScriptBridge);
		}

		public override void Initialize()
		{
			// The trigger is drawn only in the editor.
			base.DoDraw = base.GameWorld.EditMode;
			m_previewProfile = new Profile();
			if (base.GameWorld.EditMode)
			{
				m_previewPlayer = new Player(GameSFD.Handle, null, null, GameOwnerEnum.Client);
				m_previewPlayer.SetName("");
				m_previewPlayer.ApplyProfile(m_previewProfile);
				m_previewPlayer.SetAnimation(Animation.Idle, PlayerAction.Idle);
			}
		}

		public override void SetProperties()
		{
			// The first property holds the target object's ID, where 0 means no target. The three
			// weapon properties hold weapon IDs, where -1 means an empty slot.
			base.Properties.Add(ObjectPropertyID.ScriptPlayerSpawnProfileInfoTarget, ObjectPropertyID.NONE);
			base.Properties.Add(ObjectPropertyID.ScriptPlayerSpawnWeaponRifle, ObjectPropertyID.NONE);
			base.Properties.Add(ObjectPropertyID.ScriptPlayerSpawnWeaponHandgun, ObjectPropertyID.NONE);
			base.Properties.Add(ObjectPropertyID.ScriptPlayerSpawnWeaponMelee, ObjectPropertyID.NONE);
			SetBaseTriggerProperties();
		}

		public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
		{
			// Each property change refreshes only what it affects: the profile for the target
			// property, and the equipment for any of the three weapon slots.
			if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ScriptPlayerSpawnProfileInfoTarget)
			{
				UpdateProfile();
			}
			else if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ScriptPlayerSpawnWeaponRifle || propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ScriptPlayerSpawnWeaponHandgun || propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ScriptPlayerSpawnWeaponMelee)
			{
				UpdateEquipment();
			}
		}

		public override void FinalizeProperties()
		{
			// Brings the preview up to date with the loaded property values in one pass, since
			// PropertyValueChanged only reacts to later edits.
			UpdateProfile();
			UpdateEquipment();
		}

		internal void UpdateEquipment()
		{
			// There is no preview player during play, so this is an editor-only refresh.
			if (!base.GameWorld.EditMode)
			{
				return;
			}
			int rifleWeaponID = (int)base.Properties.Get(ObjectPropertyID.ScriptPlayerSpawnWeaponRifle).Value;
			int handgunWeaponID = (int)base.Properties.Get(ObjectPropertyID.ScriptPlayerSpawnWeaponHandgun).Value;
			int meleeWeaponID = (int)base.Properties.Get(ObjectPropertyID.ScriptPlayerSpawnWeaponMelee).Value;
			// The value -1 means no weapon in this slot. Any other value is cast to short and
			// looked up in the database.
			SFD.Weapons.WeaponItem rifleWeapon = ((rifleWeaponID == -1) ? null : SFD.Weapons.WeaponDatabase.GetWeapon((short)rifleWeaponID));
			SFD.Weapons.WeaponItem handgunWeapon = ((handgunWeaponID == -1) ? null : SFD.Weapons.WeaponDatabase.GetWeapon((short)handgunWeaponID));
			SFD.Weapons.WeaponItem meleeWeapon = ((meleeWeaponID == -1) ? null : SFD.Weapons.WeaponDatabase.GetWeapon((short)meleeWeaponID));
			// An empty slot is removed rather than just skipped. Otherwise, switching a property
			// to -1 (or to an ID the database does not resolve) would leave the old weapon on the
			// preview.
			if (rifleWeapon != null)
			{
				m_previewPlayer.GrabWeaponItem(rifleWeapon);
			}
			else
			{
				m_previewPlayer.RemoveWeaponItem(SFD.Weapons.WeaponItemType.Rifle, true);
			}
			if (handgunWeapon != null)
			{
				m_previewPlayer.GrabWeaponItem(handgunWeapon);
			}
			else
			{
				m_previewPlayer.RemoveWeaponItem(SFD.Weapons.WeaponItemType.Handgun, true);
			}
			if (meleeWeapon != null)
			{
				m_previewPlayer.GrabWeaponItem(meleeWeapon);
			}
			else
			{
				m_previewPlayer.RemoveWeaponItem(SFD.Weapons.WeaponItemType.Melee, true);
			}
		}

		internal void UpdateProfile()
		{
			// Reset first, so that clearing or retargeting the property never leaves the previous
			// target's profile in place.
			m_previewProfile = null;
			ObjectPlayerProfileInfo targetPlayerProfileInfoObject = GetTargetPlayerProfileInfoObject();
			if (targetPlayerProfileInfoObject != null)
			{
				m_previewProfile = targetPlayerProfileInfoObject.GetProfile();
			}
			if (m_previewProfile == null)
			{
				// Falls back to a default profile when there is no target, or when the target's
				// GetProfile returns null.
				m_previewProfile = new Profile();
			}
			if (base.GameWorld.EditMode)
			{
				m_previewPlayer.ApplyProfile(m_previewProfile);
			}
		}

		public ObjectPlayerProfileInfo GetTargetPlayerProfileInfoObject()
		{
			// A target ID of 0 means unlinked. An ID that resolves to nothing, or to an object
			// that is not an ObjectPlayerProfileInfo, also gives null.
			int profileInfoTargetID = (int)base.Properties.Get(ObjectPropertyID.ScriptPlayerSpawnProfileInfoTarget).Value;
			if (profileInfoTargetID != 0)
			{
				ObjectData objectDataByID = base.GameWorld.GetObjectDataByID(profileInfoTargetID);
				if (objectDataByID != null && objectDataByID is ObjectPlayerProfileInfo)
				{
					return (ObjectPlayerProfileInfo)objectDataByID;
				}
			}
			return null;
		}

		public Player CreatePlayer()
		{
			// Spawns at the trigger's own world position.
			return CreatePlayer(GetWorldPosition());
		}

		public Player CreatePlayer(Microsoft.Xna.Framework.Vector2 worldPosition)
		{
			// The profile's name is set to "CPU" only for the duration of the world's CreatePlayer
			// call, then restored. The shared profile therefore keeps its own name for the preview
			// and for later spawns.
			string name = m_previewProfile.Name;
			m_previewProfile.Name = "CPU";
			base.GameWorld.CreatePlayer(new SpawnObjectInformation(base.GameWorld.IDCounter.NextObjectData("PLAYER"), worldPosition), m_previewProfile, Team.Independent);
			m_previewProfile.Name = name;
			// The new player is taken as the last entry of Players, so this relies on the world's
			// CreatePlayer adding it at the end.
			Player player = base.GameWorld.Players[base.GameWorld.Players.Count - 1];
			// The spawned player faces the same way as the trigger.
			player.LastDirectionX = FaceDirection;
			int rifleWeaponID = (int)base.Properties.Get(ObjectPropertyID.ScriptPlayerSpawnWeaponRifle).Value;
			int handgunWeaponID = (int)base.Properties.Get(ObjectPropertyID.ScriptPlayerSpawnWeaponHandgun).Value;
			int meleeWeaponID = (int)base.Properties.Get(ObjectPropertyID.ScriptPlayerSpawnWeaponMelee).Value;
			SFD.Weapons.WeaponItem rifleWeapon = ((rifleWeaponID == -1) ? null : SFD.Weapons.WeaponDatabase.GetWeapon((short)rifleWeaponID));
			SFD.Weapons.WeaponItem handgunWeapon = ((handgunWeaponID == -1) ? null : SFD.Weapons.WeaponDatabase.GetWeapon((short)handgunWeaponID));
			SFD.Weapons.WeaponItem meleeWeapon = ((meleeWeaponID == -1) ? null : SFD.Weapons.WeaponDatabase.GetWeapon((short)meleeWeaponID));
			// Unlike UpdateEquipment, nothing is removed here: a fresh player only receives the
			// weapons whose slots resolve to an item.
			if (rifleWeapon != null)
			{
				player.GrabWeaponItem(rifleWeapon);
			}
			if (handgunWeapon != null)
			{
				player.GrabWeaponItem(handgunWeapon);
			}
			if (meleeWeapon != null)
			{
				player.GrabWeaponItem(meleeWeapon);
			}
			return player;
		}

		public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
		{
			// If the world refuses the execution, the trigger reports false and nothing spawns.
			if (!base.GameWorld.CheckTriggerExecution(this, sender))
			{
				return false;
			}
			Player player = null;
			// Only a non-client owner spawns, and only outside the editor. In the editor or on a
			// client the call still returns true, but no player is created and no target nodes
			// fire.
			if (!base.GameWorld.EditMode && base.GameWorld.GameOwner != GameOwnerEnum.Client)
			{
				player = CreatePlayer();
				if (player != null)
				{
					// The new player's script bridge travels in the event arguments, so a script
					// hooked to this trigger receives the spawned player.
					SFDGameScriptInterface.CreateTriggerArgs eventArgs = new SFDGameScriptInterface.CreateTriggerArgs(ScriptBridge, sender, player.ScriptBridge, enabled: false);
					// Target nodes fire only when the script-method check passes.
					if (CheckScriptTriggerMethodToRunOK(ScriptBridge, sender, eventArgs))
					{
						TriggerTargetNodes(ScriptBridge);
					}
				}
				else
				{
					ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "ObjectPlayerSpawnTrigger.TriggerNode() call to CreatePlayer() returned null. This should not happen.");
				}
			}
			return true;
		}

		internal override void EditDrawExtraData(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
		{
			// In the editor, draws an arrow to the linked profile-info object and highlights it
			// for this frame.
			ObjectPlayerProfileInfo targetPlayerProfileInfoObject = GetTargetPlayerProfileInfoObject();
			if (targetPlayerProfileInfoObject != null)
			{
				base.GameWorld.DrawEditArrowLine(spriteBatch, this, targetPlayerProfileInfoObject, Microsoft.Xna.Framework.Color.White, 1.5f, 3f);
				base.GameWorld.EditHighlightObjectsOnce.Add(targetPlayerProfileInfoObject);
			}
			base.EditDrawExtraData(spriteBatch);
		}

		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, float ms)
		{
			if (!base.GameWorld.EditMode)
			{
				return;
			}
			// The preview is anchored at the body position offset by (0, -12) world units,
			// converted to Box2D units before being added, then converted to screen space.
			Microsoft.Xna.Framework.Vector2 pos = base.Body.Position + Converter.ConvertWorldToBox2D(new Microsoft.Xna.Framework.Vector2(0f, -12f));
			Camera.ConvertBox2DToScreen(ref pos, out pos);
			m_previewPlayer.LastDirectionX = FaceDirection;
			// The preview is drawn at four offsets of one zoom step, at (±z, ±z) and (±z, ∓z), and
			// then once in gray at the center on top. This gives an outline: at zoom 2, the copies
			// sit 2 pixels away diagonally in each direction.
			Microsoft.Xna.Framework.Vector2 diagonal = new Microsoft.Xna.Framework.Vector2(Camera.Zoom);
			Microsoft.Xna.Framework.Vector2 antiDiagonal = new Microsoft.Xna.Framework.Vector2(Camera.Zoom, 0f - Camera.Zoom);
			m_previewPlayer.DrawOnScreen(spriteBatch, pos + diagonal, 0f, Camera.Zoom, (int)FaceDirection, Microsoft.Xna.Framework.Color.White);
			m_previewPlayer.DrawOnScreen(spriteBatch, pos - diagonal, 0f, Camera.Zoom, (int)FaceDirection, Microsoft.Xna.Framework.Color.White);
			m_previewPlayer.DrawOnScreen(spriteBatch, pos + antiDiagonal, 0f, Camera.Zoom, (int)FaceDirection, Microsoft.Xna.Framework.Color.White);
			m_previewPlayer.DrawOnScreen(spriteBatch, pos - antiDiagonal, 0f, Camera.Zoom, (int)FaceDirection, Microsoft.Xna.Framework.Color.White);
			m_previewPlayer.DrawOnScreen(spriteBatch, pos, 0f, Camera.Zoom, (int)FaceDirection, Microsoft.Xna.Framework.Color.Gray);
		}

		public override void Dispose()
		{
			// The preview player exists only in edit mode, so it is disposed only when it was
			// created.
			if (!IsDisposed && m_previewPlayer != null)
			{
				m_previewPlayer.Dispose();
			}
			base.Dispose();
		}
	}
}
