/*
 * Sorts the world's live grouped objects into groups by group ID, each with at most one marker and
 * every other member in a list. When the world is prepared, every group that has a marker gets a
 * snapshot of its marker and members (position, angle, facing, layer, colours and properties),
 * stored on the marker. The members are then removed from the world. The clean cycle runs after
 * all removals and before any marker spawns. GroupInfo builds a new dictionary on each read, so
 * each GetGroupInfo call rebuilds every group.
 */
using System.Collections.Generic;
using SFD.Objects;

namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// Gets the groups of the world by group ID: each group's marker and its other objects.
        /// </summary>
        internal Dictionary<ushort, GroupInfo> GroupInfo
        {
            get
            {
                Dictionary<ushort, GroupInfo> groups = new Dictionary<ushort, GroupInfo>();
                List<ObjectData> objects = new List<ObjectData>(this.AllObjects());
                // Sorting by ObjectID makes the lowest-ID marker the group's marker; for example,
                // with markers 5 and 9 in one group, 5 becomes Marker and 9 is kept as an ordinary
                // member.
                objects.Sort((a, b) => a.ObjectID.CompareTo(b.ObjectID));
                foreach (ObjectData od in objects)
                {
                    // Objects with group ID 0 are never grouped, and disposed or terminating
                    // objects are left out.
                    if (od.GroupID == 0 || od.IsDisposed || od.TerminationInitiated)
                    {
                        continue;
                    }
                    GroupInfo info;
                    if (!groups.TryGetValue(od.GroupID, out info))
                    {
                        info = new GroupInfo();
                        groups.Add(od.GroupID, info);
                    }
                    if (od is ObjectGroupMarker && info.Marker == null)
                    {
                        info.Marker = (ObjectGroupMarker)od;
                    }
                    else
                    {
                        info.Objects.Add(od);
                    }
                }
                return groups;
            }
        }

        internal GroupInfo GetGroupInfo(ushort groupID)
        {
            GroupInfo info;
            // Leaves info null when no live object has that group ID.
            this.GroupInfo.TryGetValue(groupID, out info);
            return info;
        }

        /// <summary>
        /// Takes the objects of each group with a marker out of the world; the marker spawns them (at load when it activates on startup).
        /// </summary>
        private void PrepareSpawnGroups()
        {
            List<ObjectGroupMarker> markers = new List<ObjectGroupMarker>();
            foreach (KeyValuePair<ushort, GroupInfo> group in this.GroupInfo)
            {
                ObjectGroupMarker marker = group.Value.Marker;
                if (marker == null)
                {
                    continue;
                }
                GroupSpawnInfo spawnInfo = new GroupSpawnInfo();
                spawnInfo.Marker = this.CreateGroupSpawnObjectInformation(marker);
                foreach (ObjectData od in group.Value.Objects)
                {
                    // The snapshot is taken before Remove, so it is read from the object while it
                    // is still in the world.
                    spawnInfo.Objects.Add(this.CreateGroupSpawnObjectInformation(od));
                    od.Remove();
                }
                marker.SetGroupInfo(spawnInfo);
                markers.Add(marker);
            }
            this.HandleObjectCleanCycle();

            foreach (ObjectGroupMarker marker in markers)
            {
                // Markers that do not activate on startup keep their spawn info without spawning
                // here.
                if (marker.ActivateOnStartup)
                {
                    marker.SpawnGroup(true);
                }
            }
        }

        private SpawnObjectInformation CreateGroupSpawnObjectInformation(ObjectData od)
        {
            SpawnObjectInformation soi = new SpawnObjectInformation(od, od.GetWorldPosition(), od.GetAngle(), od.FaceDirection, od.LocalRenderLayer);
            soi.GroupID = od.GroupID;
            soi.Colors = od.ColorsCopy;
            soi.PropertyValues = ObjectProperties.Load(od.Properties, false);
            return soi;
        }
    }
}
