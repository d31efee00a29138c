/*
 * Tests of IxviTra: the tree's own drawing, the registry helpers, and the start's monitor window
 * filled through EDIDUtil from a folder of monitors that the stand-in in stubs/ reads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxviTra;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class IxviTraTests
    {
        /// <summary>
        /// Opens OnDrawNode to the test.
        /// </summary>
        class DrawnTreeView : CustomizeTreeView
        {
            public Bitmap Draw(TreeNode Node)
            {
                // The 120×20 bitmap is cleared to black, while the node bounds passed below are
                // only 60 wide, so any pixel the override paints beyond column 59 shows that it
                // drew past the bounds it was given.
                Bitmap Image = new Bitmap(120, 20);
                using (Graphics G = Graphics.FromImage(Image))
                {
                    G.Clear(Color.Black);
                    OnDrawNode(new DrawTreeNodeEventArgs(G, Node, new Rectangle(0, 0, 60, 20), 0));
                }
                return Image;
            }
        }

        static int[] Pixels(Bitmap Image)
        {
            // Flattens the bitmap row by row: index i maps to column i % Width and row i / Width,
            // so in a 120-wide image i = 125 is pixel (5, 1).
            return Enumerable.Range(0, Image.Width * Image.Height).Select(i => Image.GetPixel(i % Image.Width, i / Image.Width).ToArgb()).ToArray();
        }

        /// <summary>
        /// The rightmost column that holds neither the window colour nor the black of the bitmap.
        /// </summary>
        static int InkEnd(Bitmap Image)
        {
            int[] All = Pixels(Image);
            // Max throws InvalidOperationException when no pixel is ink, so both drawings must put
            // some label pixels on the bitmap for the width comparison to run.
            return Enumerable.Range(0, All.Length).Where(i => All[i] != SystemColors.Window.ToArgb() && All[i] != Color.Black.ToArgb()).Max(i => i % Image.Width);
        }

        [Fact]
        public void SelectedNodeIsBoldInMenuHighlightOnAWiderWindowRectangle()
        {
            DrawnTreeView Tree = new DrawnTreeView();
            TreeNode Node = Tree.Nodes.Add("Monitor");
            Node.ForeColor = Color.Red;
            Tree.Nodes.Add("Other");

            // The same node is drawn twice, once while it is selected and once while another node
            // is, so that only the selection state differs between the two bitmaps.
            Tree.SelectedNode = Node;
            Bitmap Selected = Tree.Draw(Node);
            Tree.SelectedNode = Tree.Nodes[1];
            Bitmap Plain = Tree.Draw(Node);

            // In the selected drawing, column 79 holds the window colour and column 80 is still
            // black. The filled rectangle therefore ends 20 pixels past the 60-pixel bounds, while
            // the plain drawing leaves column 60 untouched.
            Assert.Equal(SystemColors.Window.ToArgb(), Selected.GetPixel(79, 19).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Selected.GetPixel(80, 19).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Plain.GetPixel(60, 19).ToArgb());
            // While selected, the label uses MenuHighlight in place of the node's red ForeColor.
            // The plain drawing keeps the red.
            Assert.Contains(SystemColors.MenuHighlight.ToArgb(), Pixels(Selected));
            Assert.DoesNotContain(Color.Red.ToArgb(), Pixels(Selected));
            Assert.Contains(Color.Red.ToArgb(), Pixels(Plain));
            Assert.True(InkEnd(Selected) > InkEnd(Plain), "the selected label is drawn bold, so wider");
        }

        const string Key = @"Software\IxviTraTests";

        [Fact]
        public void RegistryWritesReadsListsAndSearchesChildKeysFirst()
        {
            try
            {
                // The value is written as the integer 5 but read back as the string "5". The
                // lower-case name "count" still finds the value written as "COUNT".
                Assert.True(RegistryClass.WriteRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key, "COUNT", 5));
                Assert.True(RegistryClass.WriteRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key + @"\child", "COUNT", 7));

                Assert.Equal("5", RegistryClass.ReadRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key, "count"));
                Assert.Equal(new[] { "COUNT" }, RegistryClass.ReadRegistryValueNames(RegistryClass.RegistryType.CURRENT_USER, Key));
                Assert.Equal(new[] { "child" }, RegistryClass.ReadRegistrySubKeyNames(RegistryClass.RegistryType.CURRENT_USER, Key));
                object Value = null;
                // The parent key and its child both hold COUNT, yet the search returns the child's
                // path and its value 7. The child key is searched before the parent's own value.
                Assert.Equal(Key + @"\child", RegistryClass.SearchRegistryValue(RegistryClass.RegistryType.CURRENT_USER, Key, "COUNT", ref Value));
                Assert.Equal(7, Value);

                // A missing value name and a missing key each give null, as do the listings and
                // the search, rather than throwing.
                Assert.Null(RegistryClass.ReadRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key, "MISSING"));
                Assert.Null(RegistryClass.ReadRegistryKey(RegistryClass.RegistryType.CURRENT_USER, Key + @"\MISSING", "COUNT"));
                Assert.Null(RegistryClass.ReadRegistryValueNames(RegistryClass.RegistryType.CURRENT_USER, Key + @"\MISSING"));
                Assert.Null(RegistryClass.ReadRegistrySubKeyNames(RegistryClass.RegistryType.CURRENT_USER, Key + @"\MISSING"));
                Assert.Null(RegistryClass.SearchRegistryValue(RegistryClass.RegistryType.CURRENT_USER, Key, "MISSING", ref Value));
            }
            finally
            {
                // The false argument keeps the cleanup from throwing when a failed write left no
                // key behind.
                Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            }
        }

        /// <summary>
        /// A 128-byte EDID block with the fields that PullEDID decodes.
        /// </summary>
        static byte[] Edid(byte[] Maker, byte[] Product, byte[] Serial, byte Week, byte Year, byte[] Timing, byte Tag75, string Text75, byte Tag93, string Text93)
        {
            // Bytes 8, 10, 12, 16 and 17 take the maker, product, serial, week and year. The two
            // tag bytes at 75 and 93, with their text at 77 and 95, sit in the second and third
            // descriptor slots of the EDID layout.
            byte[] Block = new byte[128];
            new byte[] { 0, 255, 255, 255, 255, 255, 255, 0 }.CopyTo(Block, 0);
            Maker.CopyTo(Block, 8);
            Product.CopyTo(Block, 10);
            Serial.CopyTo(Block, 12);
            Block[16] = Week;
            Block[17] = Year;
            Block[56] = Timing[0];
            Block[58] = Timing[1];
            Block[59] = Timing[2];
            Block[61] = Timing[3];
            Block[75] = Tag75;
            System.Text.Encoding.ASCII.GetBytes(Text75).CopyTo(Block, 77);
            Block[93] = Tag93;
            System.Text.Encoding.ASCII.GetBytes(Text93).CopyTo(Block, 95);
            return Block;
        }

        [Fact]
        public void MonitorWindowListsEveryMonitorWithItsDecodedFields()
        {
            // According to the asserts below, Named's text after the tag at 93 becomes its node
            // title. Unnamed has no such name, so its node is titled with its VESA ID, and its
            // text at 95 becomes the Manufacturer entry.
            byte[] Named = Edid(new byte[] { 0x10, 0xAC }, new byte[] { 0x34, 0x12 }, new byte[4], 5, 30, new byte[] { 0x80, 0x70, 0x38, 0x40 }, 0xFF, "ABC1234567890", 0xFC, "TestMonitor\n ");
            byte[] Unnamed = Edid(new byte[] { 0x04, 0x21 }, new byte[] { 0xCD, 0xAB }, new byte[] { 0x78, 0x56, 0x34, 0x12 }, 52, 25, new byte[] { 0x00, 0xA0, 0xA0, 0x50 }, 0xFD, "", 0xFE, "Free text\n   ");
            string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Each connector gets its own folder holding an "edid" file. IXVITRA_MONITORS points
            // the monitor source at this folder.
            Directory.CreateDirectory(Path.Combine(Folder, "card0-DP-1"));
            Directory.CreateDirectory(Path.Combine(Folder, "card0-HDMI-A-1"));
            // A monitor whose key can't be opened: its "edid" can't be read.
            Directory.CreateDirectory(Path.Combine(Folder, "card0-DVI-D-1", "edid"));
            File.WriteAllBytes(Path.Combine(Folder, "card0-DP-1", "edid"), Unnamed);
            File.WriteAllBytes(Path.Combine(Folder, "card0-HDMI-A-1", "edid"), Named);
            Environment.SetEnvironmentVariable("IXVITRA_MONITORS", Folder);
            try
            {
                using (Form Window = Program.CreateMonitorWindow())
                {
                    TreeNodeCollection Monitors = ((CustomizeTreeView)Window.Controls[0]).Nodes;
                    // There are three connector folders but only two nodes: the one whose "edid"
                    // is a directory yields no monitor. The remaining two are expected in DP-1
                    // then HDMI-A-1 order.
                    Assert.Equal(2, Monitors.Count);
                    Assert.Equal("AAAABCD", Monitors[0].Text);
                    // The child nodes follow a fixed order, ending with the whole block as
                    // dash-separated hex from BitConverter.ToString.
                    Assert.Equal(new[] { "Manufacturer: Free text", "SerialNumber: 305419896", "ManufacturerID: AAA", "ProductID: 0xABCD", "VESA_MonitorID: AAAABCD", "ManufactureWeek: 52/2015", "MaximumResolution: 2560x1440", "FullEDID: " + BitConverter.ToString(Unnamed) },
                        Monitors[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                    Assert.Equal("TestMonitor", Monitors[1].Text);
                    Assert.Equal(new[] { "Manufacturer: ", "SerialNumber: ABC1234567890", "ManufacturerID: DEL", "ProductID: 0x1234", "VESA_MonitorID: DEL1234", "ManufactureWeek: 05/2020", "MaximumResolution: 1920x1080", "FullEDID: " + BitConverter.ToString(Named) },
                        Monitors[1].Nodes.Cast<TreeNode>().Select(n => n.Text));
                }
            }
            finally
            {
                // The variable is cleared before the folder is removed, so later tests don't read
                // a deleted path.
                Environment.SetEnvironmentVariable("IXVITRA_MONITORS", null);
                Directory.Delete(Folder, true);
            }
        }
    }
}
