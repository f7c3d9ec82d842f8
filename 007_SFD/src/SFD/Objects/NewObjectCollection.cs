/*
 * Queues new object data until NewObjectsHandled moves it to the handled list, and splits the
 * handled list into packages of about 1400 bytes for clients loading the world.
 */
using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// World changes waiting to be sent (NewObjects) and all sent so far (HandledNewObjects, for clients that join later).
    /// </summary>
    public class NewObjectCollection
    {
        private const int PACKAGE_SIZE_BYTES = 1400;

        public List<NewObjectData> NewObjects { get; private set; }
        public List<NewObjectData> HandledNewObjects { get; private set; }

        public NewObjectCollection()
        {
            this.NewObjects = new List<NewObjectData>();
            this.HandledNewObjects = new List<NewObjectData>();
        }

        /// <summary>
        /// The handled new objects in packages of one load message each (requested by package number)
        /// </summary>
        public List<PackageNOD> NODs
        {
            get
            {
                // Rebuilt on every get, so the packages always match the current handled list.
                List<PackageNOD> packages = new List<PackageNOD>();
                PackageNOD package = null;
                int packageSize = 0;
                for (int i = 0; i < this.HandledNewObjects.Count; i++)
                {
                    NewObjectData newObjectData = this.HandledNewObjects[i];
                    // Starts a new package when the next object would push the current one past
                    // PACKAGE_SIZE_BYTES. Example: sizes 600, 600, 600 give packages starting at
                    // indexes 0 and 2. An object over 1400 bytes still gets a package, on its own.
                    if (package == null || packageSize + newObjectData.ObjectDataSizeBytes > PACKAGE_SIZE_BYTES)
                    {
                        package = new PackageNOD(i);
                        packages.Add(package);
                        packageSize = 0;
                    }
                    package.NODs.Add(newObjectData);
                    packageSize += newObjectData.ObjectDataSizeBytes;
                }
                return packages;
            }
        }

        public void AddNewObject(NewObjectData newObjectData)
        {
            // Counts handled plus pending objects, so the index is the object's place in the full
            // sequence: with 5 handled and 2 pending, the next gets 7.
            newObjectData.SyncIndex = this.HandledNewObjects.Count + this.NewObjects.Count;
            this.NewObjects.Add(newObjectData);
        }

        public void NewObjectsHandled()
        {
            // Pending objects are appended in order, so for objects added through AddNewObject the
            // SyncIndex equals the position in HandledNewObjects.
            this.HandledNewObjects.AddRange(this.NewObjects);
            this.NewObjects.Clear();
        }
    }
}
