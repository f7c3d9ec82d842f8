/*
 * Editor-placed marker that builds a weapon spawn node at its position on its first update outside
 * edit mode, using per-weapon chance properties. It registers that node with the world's spawn
 * manager. In play it is hidden, ignores hits and runs a single update on non-client owners. When
 * removed, it takes its node back out of the manager.
 */
using SFD.Weapons;
using System;
using System.Collections.Generic;

namespace SFD.Objects
{
    /// <summary>
    /// Used to create objects that spawn weapons, for editor Only
    /// </summary>
    public class ObjectSpawnWeapon : ObjectTransparent
    {
        WeaponSpawnNodeOLD m_weaponSpawnNode;
        bool m_spawnWeaponInitialized;

        public ObjectSpawnWeapon(ObjectDataStartParams startParams) :
            base(startParams, 0.5f)
        {
        }

        public override void SetProperties()
        {
            WeaponBaseProperties b;
            int propertyId;
            foreach (KeyValuePair<int, int> kvp in WeaponItem.ID.DefaultWeaponSpawnChance())
            {
                b = WeaponDatabase.GetWeapon((short)kvp.Key).BaseProperties;
                // Property IDs are the weapon ID plus 10000, so weapon 5 maps to 10005;
                // UpdateObject computes the same key.
                propertyId = 10000 + b.WeaponID;   //workaround to avoid generic id..
                // A value of -1 means the weapon's default spawn chance is used.
                this.Properties.Add(propertyId, -1);
            }
        }

        public override void Initialize()
        {
            this.EditorOnly = true;

            if (!this.GameWorld.EditMode)
            {
                this.DoDraw = false;
                this.DoImpactHit = false;
                this.DoExplosionHit = false;
                this.DoFireHit = false;
                this.DoDestroyObject = false;

                if (this.GameOwner != GameOwnerEnum.Client)
                {
                    //Enable updates once to initilize the object
                    this.EnableUpdateObject();
                }
            }
        }

        public override void UpdateObject(float ms)
        {
            if (!m_spawnWeaponInitialized)
            {
                // Clients only mark themselves done and build no node.
                if (this.GameOwner != GameOwnerEnum.Client)
                {
                    m_weaponSpawnNode = new WeaponSpawnNodeOLD(this.GameWorld, GetWorldPosition(), 20000, 2000, 20000);
                    WeaponBaseProperties b;
                    int propertyId, propertyValue;
                    foreach (KeyValuePair<int, int> kvp in WeaponItem.ID.DefaultWeaponSpawnChance())
                    {
                        b = WeaponDatabase.GetWeapon((short)kvp.Key).BaseProperties;
                        propertyId = 10000 + b.WeaponID;   //workaround to avoid generic id..
                        propertyValue = (int)this.Properties.Get(propertyId).Value;
                        // Any negative value falls back to the default chance from
                        // DefaultWeaponSpawnChance.
                        if (propertyValue < 0)
                        {
                            propertyValue = kvp.Value;
                        }
                        m_weaponSpawnNode.Add(b.WeaponNameID.ToUpper(), propertyValue);
                    }
                    this.GameWorld.WeaponSpawnManagerOLD.AddNode(m_weaponSpawnNode);
                }
                m_spawnWeaponInitialized = true;
                // Updates are turned off again after this single pass.
                this.DisableUpdateObject();
            }
        }

        public override void OnRemoveObject()
        {
            // m_weaponSpawnNode is null on clients and before the first update, so nothing is
            // removed then.
            if (this.GameOwner != GameOwnerEnum.Client && m_weaponSpawnNode != null)
            {
                this.GameWorld.WeaponSpawnManagerOLD.RemoveNode(m_weaponSpawnNode);
            }
        }
    }
}
