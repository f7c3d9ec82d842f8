/*
 * Holds one group's spawn data: a marker entry plus the entries of the objects linked to it.
 * Dispose(gameWorld) tears down the marker and every object entry the same way and leaves Marker
 * and Objects null, so the instance cannot be used afterwards.
 */
using System.Collections.Generic;

namespace SFD
{
    internal class GroupSpawnInfo
    {
        ~GroupSpawnInfo()
        {

        }

        public void Dispose(GameWorld gameWorld)
        {
            if (this.Marker != null)
            {
                if (this.Marker.ObjectData != null)
                {
                    // An object not yet disposed is given the world before its Dispose runs; one
                    // already disposed skips that step but still gets Dispose called.
                    if (!this.Marker.ObjectData.IsDisposed) { this.Marker.ObjectData.SetGameWorld(gameWorld); }
                    this.Marker.ObjectData.Dispose();
                    this.Marker.ObjectData = null;
                }

                if (this.Marker.PropertyValues != null)
                {
                    this.Marker.PropertyValues.Clear();
                    this.Marker.PropertyValues = null;
                }

                this.Marker = null;
            }

            if (this.Objects != null)
            {
                foreach (SpawnObjectInformation soi in this.Objects)
                {
                    if (soi.ObjectData != null)
                    {
                        if (!soi.ObjectData.IsDisposed) { soi.ObjectData.SetGameWorld(gameWorld); }
                        soi.ObjectData.Dispose();
                        soi.ObjectData = null;
                    }

                    if (soi.PropertyValues != null)
                    {
                        soi.PropertyValues.Clear();
                        soi.PropertyValues = null;
                    }
                }

                // Each entry is cleaned in place first, then the list itself is emptied and
                // dropped.
                this.Objects.Clear();
                this.Objects = null;
            }
        }

        /// <summary>
        /// Gets or sets marker
        /// </summary>
        public SpawnObjectInformation Marker { get; set; }

        /// <summary>
        /// Gets or sets objects
        /// </summary>
        public List<SpawnObjectInformation> Objects { get; set; }

        /// <summary>
        /// Initializes a new instance of a GroupSpawnInfo class
        /// </summary>
        public GroupSpawnInfo()
        {
            this.Objects = new List<SpawnObjectInformation>();
        }
    }
}
