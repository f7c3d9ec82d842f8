/*
 * Keeps collision groups by case-insensitive name. Load empties the table and hands each .sfdx
 * file in the content folder Data\Tiles\CollisionGroups to SFDXReader. ConstructCollisionGroup
 * builds a group from a list of property nodes and stores it, and Get returns a stored group or
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SFD.Parser;

namespace SFD.CollisionGroups
{
    public static class CollisionGroupDatabase
    {
        /// <summary>
        /// OrdinalIgnoreCase makes "Player" and "PLAYER" the same key.
        /// </summary>
        static Dictionary<string, CollisionGroup> m_collisionGroups = new Dictionary<string, CollisionGroup>(StringComparer.OrdinalIgnoreCase);

        public static void Load(GameSFD game)
        {
            m_collisionGroups.Clear();
            string folder = Constants.Paths.GetContentFullPath("Data\\Tiles\\CollisionGroups\\");
            // A missing folder is reported and leaves the table empty rather than throwing.
            if (!Directory.Exists(folder))
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Error: Missing folder '" + folder + "'");
                return;
            }
            string[] files = Directory.GetFiles(folder, "*.sfdx");
            for (int i = 0; i < files.Length; i++)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading collision groups from file '" + files[i] + "'");
                // Load itself adds no entries; entries enter the table only through
                // ConstructCollisionGroup.
                SFDXReader.ReadDataFromSFDXFile(files[i]);
            }
        }

        /// <summary>
        /// Bits are written in binary ("0000000000000001"), the group index as a number.
        /// </summary>
        public static void ConstructCollisionGroup(List<DataNode> nodeProperties, string name)
        {
            // Properties that are left out stay zero; under Box2D's mask test a zero MASKBITS or
            // CATEGORYBITS means the group collides with nothing.
            ushort categoryBits = 0;
            ushort aboveBits = 0;
            ushort maskBits = 0;
            short groupIndex = 0;
            foreach (DataNode node in nodeProperties)
            {
                switch (node.Property.ToUpperInvariant())
                {
                    case "CATEGORYBITS":
                        // Base 2, so "0000000000000101" gives 5; more than 16 digits or characters
                        // other than 0 and 1 throw.
                        categoryBits = Convert.ToUInt16(node.Value, 2);
                        break;
                    case "ABOVEBITS":
                        aboveBits = Convert.ToUInt16(node.Value, 2);
                        break;
                    case "MASKBITS":
                        maskBits = Convert.ToUInt16(node.Value, 2);
                        break;
                    case "GROUPINDEX":
                        // Decimal, and may be negative; short.Parse uses the current culture.
                        groupIndex = short.Parse(node.Value);
                        break;
                    default:
                        // An unknown property throws, so the group is never stored and later
                        // properties in the list are not read.
                        throw new Exception("Error: Property '" + node.Property + "' for collision group '" + name + "' is not supported");
                }
            }
            // A later group with the same name replaces the earlier one.
            m_collisionGroups[name] = new CollisionGroup(name, categoryBits, aboveBits, maskBits, groupIndex);
        }

        public static CollisionGroup Get(string name)
        {
            CollisionGroup collisionGroup;
            if (!m_collisionGroups.TryGetValue(name, out collisionGroup))
            {
                // Unknown names throw here; a null name makes TryGetValue throw
                // ArgumentNullException first.
                throw new Exception("Error: Collision group '" + name + "' does not exist");
            }
            return collisionGroup;
        }
    }
}
