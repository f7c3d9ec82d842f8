/*
 * Spawns one random weapon, with each weapon weighted by its own spawn-chance property.
 * SetProperties adds one property per entry of the default weapon spawn-chance table, and
 * SpawnWeapon reads the same property IDs back, so both loops depend on the same table and the
 * same 10000-plus-ID offset. TriggerNode spawns the weapon and passes its script bridge, or null,
 * to the script trigger arguments before firing the target nodes.
 */
using System.Collections.Generic;

namespace SFD.Objects
{
	public class ObjectSpawnItemTrigger : ObjectTriggerBase
	{
		public ObjectSpawnItemTrigger(ObjectDataStartParams startParams)
			: base(startParams)
		{
		}

		public override void SetProperties()
		{
			foreach (KeyValuePair<int, int> item in SFD.Weapons.WeaponItem.ID.DefaultWeaponSpawnChance())
			{
				// The property ID is 10000 plus the weapon ID: weapon ID 5 gives property 10005.
				// The default value -1 means the table's own chance applies.
				int propertyID = 10000 + SFD.Weapons.WeaponDatabase.GetWeapon((short)item.Key).BaseProperties.WeaponID;
				base.Properties.Add(propertyID, -1);
			}
			SetBaseTriggerProperties();
		}

		public override bool TriggerNode(SFDGameScriptInterface.BaseObject sender)
		{
			if (!base.GameWorld.CheckTriggerExecution(this, sender))
			{
				return false;
			}
			ObjectData objectData = SpawnWeapon();
			// When no weapon was spawned, scripts receive a null object in the event arguments.
			SFDGameScriptInterface.CreateTriggerArgs eventArgs = new SFDGameScriptInterface.CreateTriggerArgs(ScriptBridge, sender, objectData == null ? null : objectData.ScriptBridge, enabled: false);
			if (CheckScriptTriggerMethodToRunOK(ScriptBridge, sender, eventArgs))
			{
				TriggerTargetNodes(ScriptBridge);
			}
			return true;
		}

		public ObjectData SpawnWeapon()
		{
			TicketShare<short> ticketShare = new TicketShare<short>();
			foreach (KeyValuePair<int, int> item in SFD.Weapons.WeaponItem.ID.DefaultWeaponSpawnChance())
			{
				SFD.Weapons.WeaponBaseProperties baseProperties = SFD.Weapons.WeaponDatabase.GetWeapon((short)item.Key).BaseProperties;
				int propertyID = 10000 + baseProperties.WeaponID;
				int spawnChance = (int)base.Properties.Get(propertyID).Value;
				// A negative value falls back to the default chance. A value of 0 leaves the
				// weapon out of the draw entirely.
				if (spawnChance < 0)
				{
					spawnChance = item.Value;
				}
				if (spawnChance > 0)
				{
					ticketShare.Add(baseProperties.WeaponID, spawnChance);
				}
			}
			short random = ticketShare.GetRandom();
			ticketShare.Dispose();
			ticketShare = null;
			// Only a positive drawn ID spawns anything. A result of 0 or less, or an ID the
			// database does not resolve, makes this return null.
			if (random > 0)
			{
				SFD.Weapons.WeaponItem weapon = SFD.Weapons.WeaponDatabase.GetWeapon(random);
				if (weapon != null)
				{
					SpawnObjectInformation objectParams = new SpawnObjectInformation(base.GameWorld.IDCounter.NextObjectData(weapon.BaseProperties.ModelID), GetWorldCenterPosition(), GetAngle(), 1);
					Box2D.XNA.Body objectFromSpawnParams = base.GameWorld.CreateWeaponItem(objectParams, weapon.BaseProperties.SpawnsInSheath, true, true);
					// The ObjectData is recovered from the new body's fixture list and tagged with
					// the weapon item it represents.
					ObjectData objectData = ObjectData.Read(objectFromSpawnParams.GetFixtureList());
					objectData.InternalData = weapon;
					return objectData;
				}
			}
			return null;
		}

		public override void Initialize()
		{
			// The trigger is drawn only in the editor.
			base.DoDraw = base.GameWorld.EditMode;
		}
	}
}
