using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// World changes waiting to be sent (NewObjects) and all sent so far (HandledNewObjects, for clients that join later).
    /// </summary>
    public class NewObjectCollection
    {
        public List<NewObjectData> NewObjects { get; private set; }
        public List<NewObjectData> HandledNewObjects { get; private set; }

        public NewObjectCollection()
        {
            this.NewObjects = new List<NewObjectData>();
            this.HandledNewObjects = new List<NewObjectData>();
        }

        public List<NewObjectData> NODs { get { return this.HandledNewObjects; } }

        public void AddNewObject(NewObjectData newObjectData)
        {
            newObjectData.SyncIndex = this.HandledNewObjects.Count + this.NewObjects.Count;
            this.NewObjects.Add(newObjectData);
        }

        public void NewObjectsHandled()
        {
            this.HandledNewObjects.AddRange(this.NewObjects);
            this.NewObjects.Clear();
        }
    }
}
