/*
 * Bundles the values used to create an ObjectData: object and custom IDs, group, map object ID and
 * game owner. The map object ID is stored upper-cased, so a null ID throws at ToUpper. Type is
 * always Unknown here, and args starts null.
 */
namespace SFD
{
    using SFD.Tiles;
    using System;

    public class ObjectDataStartParams
    {
        public int ObjectID { get; private set; }

        public int CustomID { get; private set; }

        public ushort GroupID { get; private set; }

        public Tile.TYPE Type { get; private set; }

        public string MapObjectID { get; private set; }

        public object[] args { get; set; }

        public GameOwnerEnum GameOwner { get; private set; }

        public ObjectDataStartParams(int objectID, int customID, ushort groupID, string mapObjectID, GameOwnerEnum gameOwner)
        {
            this.ObjectID = objectID;
            this.CustomID = customID;
            this.GroupID = groupID;
            this.Type = Tile.TYPE.Unknown;
            this.MapObjectID = mapObjectID.ToUpper();
            this.GameOwner = gameOwner;
        }
    }
}
