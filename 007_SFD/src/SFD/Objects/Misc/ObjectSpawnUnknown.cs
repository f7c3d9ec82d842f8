/*
 * An editor placeholder that, outside edit mode, spawns one object chosen by weight from a fixed
 * list of tile IDs, or spawns nothing. Each candidate has an int weight property, and negative
 * weights are clamped to 0. On a non-client the first update draws a tile ID through GetSpawnTile
 * and creates it at this position, angle and facing, then stops updating. In edit mode Draw
 * alternates every 500 ms between the placeholder decal and a preview of the next candidate with a
 * positive weight.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Box2D.XNA;
using SFD.Tiles;

namespace SFD.Objects
{
    public class ObjectSpawnUnknown : ObjectTransparent
    {
        /// <summary>
        /// Shared by all instances and built once by the first constructor; m_spawnDecals[i] is the
        /// preview for m_spawnIndex[i].
        /// </summary>
        private static ObjectDecal[] m_spawnDecals;
        private static ObjectPropertyID[] m_spawnIndex;
        private float m_showNextResultTimer = 500;

        private bool m_objectSpawned;

        public ObjectSpawnUnknown(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
        {
            if (ObjectSpawnUnknown.m_spawnIndex == null)
            {
                ObjectSpawnUnknown.m_spawnIndex = new ObjectPropertyID[] {
                    ObjectPropertyID.UnknownSpawn_Crate00,
                    ObjectPropertyID.UnknownSpawn_Barrel00,
                    ObjectPropertyID.UnknownSpawn_BarrelExplosive,
                    ObjectPropertyID.UnknownSpawn_PropaneTank,
                    ObjectPropertyID.UnknownSpawn_FileCab00,
                    ObjectPropertyID.UnknownSpawn_Table00,
                    ObjectPropertyID.UnknownSpawn_MetalTable00,
                    ObjectPropertyID.UnknownSpawn_Desk00,
                    ObjectPropertyID.UnknownSpawn_ComfyChair,
                    ObjectPropertyID.UnknownSpawn_GasCan00,
                    ObjectPropertyID.UnknownSpawn_MetalDesk00
                };

                ObjectSpawnUnknown.m_spawnDecals = new ObjectDecal[ObjectSpawnUnknown.m_spawnIndex.Length];
                for (int i = 0; i < ObjectSpawnUnknown.m_spawnIndex.Length; i++)
                {
                    // The tile ID is the enum name without its prefix, so UnknownSpawn_Crate00
                    // gives Crate00.
                    string tileID = ObjectSpawnUnknown.m_spawnIndex[i].ToString().Substring("UnknownSpawn_".Length);
                    ObjectSpawnUnknown.m_spawnDecals[i] = new ObjectDecal(SFD.Tiles.Textures.GetTexture(tileID));
                }
            }
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            // Every int property here is a weight, so any negative value is written back as 0.
            if (propertyChanged.Base.ValueType == typeof(int))
            {
                int value = (int)propertyChanged.Value;
                if (value < 0)
                {
                    propertyChanged.Value = 0;
                }
            }
        }

        /// <summary>
        /// Where the preview search starts. It may reach the list length, which the modulo in
        /// GetNextDecal wraps round.
        /// </summary>
        private int m_currIndex = 0;
        private ObjectDecal GetNextDecal()
        {
            int index = -1;
            // Scans once round the list from m_currIndex. With 11 entries and m_currIndex 10, if
            // entries 10 and 0 weigh 0 and entry 1 is positive, it returns entry 1 and the next
            // search starts at 2.
            for (int i = m_currIndex; i < m_currIndex + ObjectSpawnUnknown.m_spawnIndex.Length; i++)
            {
                int currIndex = i % ObjectSpawnUnknown.m_spawnIndex.Length;
                int currPropValue = (int)this.Properties.Get(ObjectSpawnUnknown.m_spawnIndex[currIndex]).Value;
                if (currPropValue > 0)
                {
                    index = currIndex;
                    break;
                }
            }

            // If no weight is positive it returns null and leaves m_currIndex unchanged.
            if (index == -1)
            {
                return null;
            }
            else
            {
                this.m_currIndex = index + 1;
                return ObjectSpawnUnknown.m_spawnDecals[index];
            }
        }

        internal string GetSpawnTile()
        {
            // Candidates go in with their weights, plus the empty ID weighted by the Nothing
            // property. GetRandom's pick is returned, and an empty result means no spawn.
            TicketShare<string> possibleMaterial = new TicketShare<string>();

            for (int i = 0; i < ObjectSpawnUnknown.m_spawnIndex.Length; i++)
            {
                possibleMaterial.Add(ObjectSpawnUnknown.m_spawnIndex[i].ToString().Substring("UnknownSpawn_".Length), (int)this.Properties.Get(ObjectSpawnUnknown.m_spawnIndex[i]).Value);
            }

            possibleMaterial.Add("", (int)this.Properties.Get(ObjectPropertyID.UnknownSpawn_Nothing).Value);

            return possibleMaterial.GetRandom();
        }

        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_Crate00, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_Barrel00, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_BarrelExplosive, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_PropaneTank, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_GasCan00, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_FileCab00, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_Table00, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_MetalTable00, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_Desk00, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_ComfyChair, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_MetalDesk00, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.UnknownSpawn_Nothing, ObjectPropertyID.NONE);
        }

        public override void Initialize()
        {
            this.EditorOnly = true; //Will show more details in editor mode

            if (!this.GameWorld.EditMode)
            {
                this.DoDraw = false;                //Hide it
                this.DoImpactHit = false;           //Dont propagate events
                this.DoExplosionHit = false;        //Dont propagate events
                this.DoFireHit = false;             //Dont propagate events
                this.DoDestroyObject = false;       //Don't destroy object

                // Only a non-client enables updates, so clients never reach the spawn code in
                // UpdateObject.
                if (this.GameOwner != GameOwnerEnum.Client)
                {
                    this.EnableUpdateObject();    //Spawn on server with this object enabled in update phase
                }
            }

            // The first decal is kept so that Draw can restore it after a preview; this needs at
            // least one decal to be present.
            this.m_originalDecal = this.GetDecals()[0];
            this.m_prevDrawTime = DateTime.Now;
        }

        public override void UpdateObject(float ms)
        {
            // Runs once: the flag is set and updates are disabled even when nothing was spawned.
            if (!this.m_objectSpawned)
            {
                if (this.GameOwner != GameOwnerEnum.Client)
                {
                    string spawnTile = this.GetSpawnTile();
                    if (!String.IsNullOrEmpty(spawnTile))
                    {
                        // Passes the tile ID and this object's CustomID to
                        // IDCounter.NextObjectData, and this object's position, angle and facing
                        // to the spawn.
                        SpawnObjectInformation spawnInfo = new SpawnObjectInformation(this.GameWorld.IDCounter.NextObjectData(spawnTile, this.CustomID), this.GetWorldPosition(), this.GetAngle(), this.FaceDirection);
                        this.GameWorld.CreateTile(spawnInfo);
                    }
                }

                this.m_objectSpawned = true;
                this.DisableUpdateObject();
            }
        }

        private bool m_showResult;
        private ObjectDecal m_originalDecal;
        private DateTime m_prevDrawTime = DateTime.MinValue;
        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // A zero-ms draw while a preview is showing puts the placeholder decal back at once.
            if (ms == 0 && this.m_showResult)
            {
                this.m_showResult = false;
                this.ClearDecals();
                this.AddDecal(this.m_originalDecal);
            }

            // Every 500 ms the decal flips from the placeholder to the next preview, or from a
            // preview back to the placeholder, so each preview shows for one interval.
            this.m_showNextResultTimer -= ms;
            if (this.m_showNextResultTimer < 0)
            {
                this.m_showNextResultTimer = 500;

                if (this.m_showResult)
                {
                    this.m_showResult = false;
                    this.ClearDecals();
                    this.AddDecal(this.m_originalDecal);
                }
                else
                {
                    ObjectDecal nextDecal = this.GetNextDecal();
                    // If no weight is positive, the placeholder stays and no preview is shown.
                    if (nextDecal != null)
                    {
                        this.ClearDecals();
                        this.AddDecal(nextDecal);
                        this.m_showResult = true;
                    }
                }
            }

            base.Draw(spriteBatch, ms);
            this.m_prevDrawTime = DateTime.Now;
        }
    }
}
