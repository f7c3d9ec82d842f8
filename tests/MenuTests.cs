/*
 * Checks menu-side data outside the game loop. It covers a profile saved and read back, the map
 * installer run through the program's argument check with one valid and one invalid map file, the
 * colour palettes shipped in the Content folder, and an item asset loaded through an XNA
 * ContentManager. The first three tests point a static path in Constants.Paths at their own folder
 * before calling the code under test. Their results therefore depend only on files the test wrote,
 * or on the Content folder next to the test assembly.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using Xunit;

namespace SFD.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Lets the test hand a GraphicsDevice to ContentManager through the GameServiceContainer,
        /// where it is registered under IGraphicsDeviceService.
        /// </summary>
        private class DeviceService : IGraphicsDeviceService
        {
            public GraphicsDevice GraphicsDevice { get; set; }
        }

        /// <summary>
        /// A Guid in "N" format gives 32 hex digits, so each call makes a folder no earlier run has
        /// used, such as sfd_profile_ followed by those digits; the folders are left in place
        /// afterwards.
        /// </summary>
        private static string NewTempFolder(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "sfd_" + name + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        private static string ContentFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content"); }
        }

        [Fact]
        public void ProfileSavedAndLoadedBackIsTheSame()
        {
            // A fresh, empty folder means Profile.Exist below can only be true because of the Save
            // just before it.
            Constants.Paths.ProfilePath = NewTempFolder("profile");
            Profile profile = new Profile();
            profile.Name = "Tester";
            profile.Gender = Player.GenderType.Female;
            // One entry of the jagged colour table is changed so the round trip also covers nested
            // values, not only top-level fields.
            profile.EquippedItemsColors[2][1] = "ClothingBlue";
            Profile.Save(profile);

            Assert.True(Profile.Exist());
            Profile loaded = Profile.Load();
            Assert.Equal("Tester", loaded.Name);
            Assert.Equal(Player.GenderType.Female, loaded.Gender);
            Assert.Equal("ClothingBlue", loaded.EquippedItemsColors[2][1]);
        }

        [Fact]
        public void MapInstallerCopiesAMapAndRefusesAFileThatIsNotAMap()
        {
            string folder = NewTempFolder("install");
            Constants.Paths.CustomMapsPath = Path.Combine(folder, "Custom");
            string map = Path.Combine(folder, "good.sfdm");
            // BinaryWriter writes each string with a length prefix and the Guid as 16 raw bytes;
            // the test expects this sequence, ended by the "EOF" string, to be accepted as a map,
            // while the plain text file below is not.
            using (BinaryWriter writer = new BinaryWriter(File.Create(map)))
            {
                writer.Write("h_gv");
                writer.Write(Guid.NewGuid().ToByteArray());
                writer.Write("Pre-Alpha v.1.10.2b");
                writer.Write("h_wn");
                writer.Write("Good");
                writer.Write("EOF");
            }
            string notMap = Path.Combine(folder, "bad.sfdm");
            File.WriteAllText(notMap, "not a map");

            // The program's start hands .sfdm arguments to the installer dialog; close it once it shows its result
            Timer timer = new Timer() { Interval = 200 };
            // A Windows Forms timer ticks on the thread running the message loop, so it can reach
            // the dialog while DoCheck is still showing it; every 200 ms it looks for the
            // installer dialog, stops itself first so no later tick acts again, and closes it.
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is MapInstallerReplaceDialog)
                    {
                        timer.Stop();
                        form.Close();
                        return;
                    }
                }
            };
            timer.Start();
            Assert.True(new ProgramCheck().DoCheck(new string[] { map, notMap }));
            timer.Dispose();

            // The valid map keeps its file name inside CustomMapsPath; the invalid file must not
            // be copied there.
            Assert.True(File.Exists(Path.Combine(Constants.Paths.CustomMapsPath, "good.sfdm")));
            Assert.False(File.Exists(Path.Combine(Constants.Paths.CustomMapsPath, "bad.sfdm")));
        }

        [Fact]
        public void ShippedPalettesOfferColoursWithFiveShades()
        {
            Constants.Paths.ContentPath = ContentFolder;
            ColorDatabase.Load(null);
            ColorPaletteDatabase.Load(null);

            ColorPalette clothing = ColorPaletteDatabase.GetColorPalette("Clothing");
            Assert.NotEmpty(clothing.GetColorNamesFromLevel(2));
            // Every colour at level 0 of the clothing palette must have exactly five shades.
            Assert.All(clothing.GetColorsFromLevel(0), shades => Assert.Equal(5, shades.Length));
            // The PALNONE palette is expected to exist and to offer no colours at level 0.
            Assert.Empty(ColorPaletteDatabase.GetColorPalette("PALNONE").GetColorNamesFromLevel(0));
        }

        [Fact]
        public void ItemReadByItsContentReaderKeepsIdNameLayerAndPalette()
        {
            Constants.WAIT_FOR_DEVICE = false;
            GameServiceContainer services = new GameServiceContainer();
            services.AddService(typeof(IGraphicsDeviceService), new DeviceService() { GraphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, new PresentationParameters()) });
            ContentManager content = new ContentManager(services, ContentFolder);

            // The asset name is relative to ContentFolder and has no file extension, as
            // ContentManager expects; the item's own content reader fills the fields checked
            // below.
            Item item = content.Load<Item>("Data/Items/TShirt");
            Assert.Equal("TShirt", item.ID);
            Assert.Equal("T-Shirt", item.GameName);
            Assert.Equal(1, item.EquipmentLayer);
            Assert.Equal("Clothing", item.ColorPalette);
        }
    }
}
