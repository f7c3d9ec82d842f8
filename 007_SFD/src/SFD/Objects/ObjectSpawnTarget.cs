/*
 * Respawns a copy of a bound object at this marker's position, angle and facing. The first time
 * FinalizeProperties finds a bound object (JointBodyA), its MapObjectID is stored and used for
 * every later spawn. Type 0 starts a Time countdown once the tracked object is disposed. Type 1
 * spawns on a repeating Time interval whenever Time is above zero. Each spawn rebinds JointBodyA
 * to the new object and resets the countdown, and all of this runs only off the client.
 */
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Objects
{
	public class ObjectSpawnTarget : ObjectTransparent
	{
		private bool m_timerActive;
		private float m_timeCounter;
		private int m_time;
		private int m_spawnTargetType;
		private ObjectData m_trackingObjectData;
		/// <summary>
		/// An empty value means no object has been captured yet.
		/// </summary>
		private string m_trackingOriginalMapObjectId = "";

		public ObjectSpawnTarget(ObjectDataStartParams startParams)
			: base(startParams, 0.5f)
		{
			ScriptBridge = new ObjectSpawnTargetScriptBridge(this, (ObjectDataScriptBridge)ScriptBridge);
			Use2XTexture();
		}

		public override void Initialize()
		{
			GameWorld.RemoveBodyToSync(BodyData);
			if (GameOwner != GameOwnerEnum.Client)
			{
				EnableUpdateObject();
			}
			DoDraw = GameWorld.EditMode;
		}

		public override void SetProperties()
		{
			Properties.Add(ObjectPropertyID.JointBodyA, ObjectPropertyID.NONE);
			Properties.Add(ObjectPropertyID.Time, ObjectPropertyID.NONE);
			Properties.Add(ObjectPropertyID.SpawnTargetType, ObjectPropertyID.NONE);
			Properties.Get(ObjectPropertyID.Time).ObjectPropertyInstanceValueChangingEvent +=
				new ObjectPropertyInstanceValueChangingEvent(ObjectSpawnTarget_ObjectPropertyTimeChangingEvent);
		}

		/// <summary>
		/// The minimum is 0, or 200 for a nonzero type-1 value, so 150 becomes 200 and 0 stays 0.
		/// The type used is the one cached by the last PropertyValueChanged.
		/// </summary>
		private void ObjectSpawnTarget_ObjectPropertyTimeChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
		{
			if (GameOwner == GameOwnerEnum.Client) return;

			int min = 0;

			if (m_spawnTargetType == 1 && (int)args.NewValue != 0)
			{
				min = 200;
			}

			if ((int)args.NewValue < min)
			{
				args.NewValue = min;
			}
		}

		public void SetSpawnTargetType(int type)
		{
			// Values other than 0 and 1 are ignored.
			if (type == 0 || type == 1)
			{
				Properties.Get(ObjectPropertyID.SpawnTargetType).Value = type;
			}
		}

		public int GetSpawnTargetType()
		{
			return (int)Properties.Get(ObjectPropertyID.SpawnTargetType).Value;
		}

		public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
		{
			if (GameOwner == GameOwnerEnum.Client) return;

			m_trackingObjectData = GetConnectedObject();
			m_spawnTargetType = (int)Properties.Get(ObjectPropertyID.SpawnTargetType).Value;
			m_time = (int)Properties.Get(ObjectPropertyID.Time).Value;

			// A stored type-1 time between 1 and 199 is reset to 0, which turns periodic spawning
			// off.
			if (m_spawnTargetType == 1 && m_time > 0 && m_time < 200)
			{
				Properties.Get(ObjectPropertyID.Time).Value = 0;

				if (GameWorld.EditMode)
				{
					GameWorld.EditSetMapEditorPropertiesWindow();
				}
			}

			FinalizeProperties();
		}

		public int GetTime()
		{
			return (int)Properties.Get(ObjectPropertyID.Time).Value;
		}

		public void SetTime(int ms)
		{
			Properties.Get(ObjectPropertyID.Time).Value = ms;
		}

		public override void FinalizeProperties()
		{
			m_trackingObjectData = GetConnectedObject();

			// The MapObjectID is captured only once, so later rebinding to spawned copies keeps
			// the first object as the template.
			if (m_trackingObjectData != null && string.IsNullOrEmpty(m_trackingOriginalMapObjectId))
			{
				m_trackingOriginalMapObjectId = m_trackingObjectData.MapObjectID;
				m_timeCounter = m_time;
			}
		}

		public ObjectData GetConnectedObject()
		{
			int boundObjectID = (int)Properties.Get(ObjectPropertyID.JointBodyA).Value;
			if (boundObjectID != 0)
			{
				return GameWorld.GetObjectDataByID(boundObjectID);
			}

			return null;
		}

		internal override void EditDrawExtraData(SpriteBatch spriteBatch)
		{
			var boundObject = GetConnectedObject();
			if (boundObject != null)
			{
				GameWorld.DrawLine(spriteBatch, GetWorldCenterPosition(), boundObject.GetWorldCenterPosition(), Color.Orange, 1.5f);
				GameWorld.EditHighlightObjectsOnce.Add(boundObject);
			}
		}

		public override void UpdateObject(float ms)
		{
			if (GameOwner == GameOwnerEnum.Client) return;

			if (!string.IsNullOrEmpty(m_trackingOriginalMapObjectId))
			{
				if (m_spawnTargetType == 0)
				{
					if (m_trackingObjectData != null && m_trackingObjectData.IsDisposed)
					{
						m_timeCounter = m_time;
						m_timerActive = true;
						m_trackingObjectData = null;
					}
				}

				// The counter drops on every call, even with no timer running. Example: type 1
				// with Time 1000 spawns whenever the counter reaches 0, then resets it to 1000.
				m_timeCounter -= ms;
				if (m_timerActive || (m_spawnTargetType == 1 && m_time > 0))
				{
					if (m_timeCounter <= 0)
					{
						SpawnObjectInformation spawnInformation = new SpawnObjectInformation(
							GameWorld.CreateObjectData(m_trackingOriginalMapObjectId),
							GetWorldPosition(),
							GetAngle(),
							FaceDirection,
							Vector2.Zero,
							0.0f);

						Body newTile = GameWorld.CreateTile(spawnInformation);
						m_trackingObjectData = ObjectData.Read(newTile);

						// Rebinding lets type 0 watch the new copy for disposal.
						Properties.Get(ObjectPropertyID.JointBodyA).Value = m_trackingObjectData.ObjectID;

						m_timerActive = false;
						m_timeCounter = m_time;
					}
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch, float ms)
		{
			if (GameWorld.EditMode)
				base.Draw(spriteBatch, ms);
		}

		public override void Dispose()
		{
			if (!IsDisposed)
			{
				Properties.Get(ObjectPropertyID.Time).ObjectPropertyInstanceValueChangingEvent -=
					new ObjectPropertyInstanceValueChangingEvent(ObjectSpawnTarget_ObjectPropertyTimeChangingEvent);
			}

			base.Dispose();
		}
	}
}
