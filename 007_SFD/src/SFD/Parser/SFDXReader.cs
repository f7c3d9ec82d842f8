using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SFD.Tiles;
using SFD.Materials;
using SFD.CollisionGroups;

namespace SFD.Parser
{
    /// <summary>
    /// Reads .sfdx data files. A file holds blocks, each handed to the database that owns its kind:
    /// <code>
    /// // comment
    /// Material(Wood) { density = 1.0; }
    /// Tile(Crate00) { material = Wood; fixture(Main) { collisionPoints = (-4,-4),(4,-4),(4,4),(-4,4); } }
    /// </code>
    /// Kinds: Tile, DefaultTile, Material, CollisionGroup.
    /// </summary>
    public static partial class SFDXReader
    {
        public static void ReadDataFromSFDXFile(string filePath)
        {
            List<DataNode> nodes = ReadDataNodesFromSFDXFile(filePath);
            foreach (DataNode node in nodes)
            {
                switch (node.Property.ToUpperInvariant())
                {
                    case "TILE":
                        TileDatabase.ConstructTile(node.ChildNodes, node.Value);
                        break;
                    case "DEFAULTTILE":
                        TileDatabase.ConstructDefaultTile(node.ChildNodes, node.Value);
                        break;
                    case "MATERIAL":
                        MaterialDatabase.ConstructMaterial(node.ChildNodes, node.Value);
                        break;
                    case "COLLISIONGROUP":
                        CollisionGroupDatabase.ConstructCollisionGroup(node.ChildNodes, node.Value);
                        break;
                    default:
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, String.Format("Error: Unknown block '{0}' in file '{1}'", node.Property, filePath));
                        break;
                }
            }
        }
    }
}
