/*
 * Checks the text readers and the language lookup. An .sfdx tile definition and an .sfds sound
 * list are written to temp files, read back, and checked node by node or token by token.
 * LanguageHelper is checked for missing ids and argument formatting against the texts the game
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SFD;
using SFD.Parser;
using Xunit;

namespace SFD.Tests
{
    // The language texts are the ones the game loaded (GameDataFixture)
    [Collection("Game data")]
    public class FoundationTests
    {
        /// <summary>
        /// The Guid in "N" form gives a unique file name for each call; the caller deletes the
        /// file.
        /// </summary>
        private static string WriteTemp(string extension, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "sfd_foundation_" + Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SfdxReaderReadsTileDefinition()
        {
            string path = WriteTemp(".sfdx",
                "// a crate\r\n" +
                "Tile(Crate00)\r\n{\r\n" +
                "    material = Wood;\r\n" +
                "    animation(Burn) { frameTimes = 100,100; }\r\n" +
                "    fixture(Main)\r\n    {\r\n" +
                "        collisionPoints = (-5,-5),(5,-5),(5,5),(-5,5);\r\n" +
                "        mass = 20kg;\r\n" +
                "    }\r\n}\r\n");
            // The file is deleted right after reading, before the asserts, so a failed assert does
            // not leave it behind.
            List<DataNode> nodes = SFDXReader.ReadDataNodesFromSFDXFile(path);
            File.Delete(path);

            // The leading comment line yields no node, so the whole file is one Tile node with its
            // name as the value.
            DataNode tile = Assert.Single(nodes);
            Assert.Equal("Tile", tile.Property);
            Assert.Equal("Crate00", tile.Value);
            // The three children are material, the Burn animation and the Main fixture, in file
            // order.
            Assert.Equal(3, tile.ChildNodes.Count);
            Assert.Equal("Wood", tile.ChildNodes[0].Value);
            // The frame times stay one raw string; splitting them is left to a parser.
            Assert.Equal("100,100", tile.ChildNodes[1].ChildNodes[0].Value);
            DataNode fixture = tile.ChildNodes[2];
            Assert.Equal("Main", fixture.Value);
            // Four "(x,y)" pairs become four points; points[2] is (5,5).
            CollisionPoint[] points = SFDXParser.ParseCollisionPoints(fixture.ChildNodes[0].Value);
            Assert.Equal(4, points.Length);
            Assert.Equal(-5f, points[0].x);
            Assert.Equal(5f, points[2].y);

            // An unclosed brace makes the reader throw.
            Assert.ThrowsAny<Exception>(() => SFDXReader.ReadDataNodes("Tile(Broken) { material = Wood;"));
        }

        [Fact]
        public void SfdsReaderReadsSoundList()
        {
            string path = WriteTemp(".sfds",
                "// sound id, volume, files\r\n" +
                "\r\n" +
                "Punch 1.0 Punch01 Punch02\r\n" +
                "MeleeHit, 0.8, \"Melee Hit 01\" // quoted names keep their spaces\r\n");
            List<string> commands = SFDSimpleReader.Read(path);
            File.Delete(path);

            // The comment line and the blank line give no command, and the trailing comment is cut
            // off, leaving two.
            Assert.Equal(2, commands.Count);
            Assert.Equal(new[] { "Punch", "1.0", "Punch01", "Punch02" }, SFDSimpleReader.Interpret(commands[0]).ToArray());
            string[] meleeHit = SFDSimpleReader.Interpret(commands[1]).ToArray();
            // Commas and spaces both separate tokens, and the quotes are dropped while the spaces
            // inside them are kept.
            Assert.Equal(new[] { "MeleeHit", "0.8", "Melee Hit 01" }, meleeHit);
            Assert.Equal(0.8f, SFDXParser.ParseFloat(meleeHit[1]));
        }

        [Fact]
        public void LanguageHelperFallsBackToTheIdAndFormatsArguments()
        {
            // An id with no text gives back the id itself, formatted with the arguments when they
            // fit.
            Assert.False(LanguageHelper.Exists("test.missing.id"));
            Assert.Equal("test.missing.id", LanguageHelper.GetText("test.missing.id"));
            Assert.Equal("test.missing 7", LanguageHelper.GetText("test.missing {0}", 7));
            Assert.Equal("test.missing {1}", LanguageHelper.GetText("test.missing {1}", 7)); // a format the arguments don't fit: the text as it is

            // A loaded text with a {0} slot gets the argument put in.
            string text = LanguageHelper.GetText("error.mapEditor.loadingFailed", "map.sfdm");
            Assert.Contains("map.sfdm", text);
            Assert.DoesNotContain("{0}", text);
        }
    }
}
