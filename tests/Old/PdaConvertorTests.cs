/*
 * Builds small device backups by hand and runs them through PDAConvertor into new .pds cases.
 * MakeBackup writes a header stream with two entity descriptors, plus one data stream per entity,
 * into a storage made by the factory's wrapper, optionally encrypting each stream with Cryptor.
 * The convertor turns that storage into a device tree, which is checked after Reopen. The same
 * test then covers a device tag the convertor does not recognise, and a file that is not a storage
 * at all followed by Rollback. A separate test checks the date and pointer helpers.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using GALRALIX.DatabaseModel;
using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Disk;
using GALRALIX.DatabaseModel.OldConvertors;
using GALRALIX.DatabaseModel.Storage;
using Model.Data;
using Xunit;

namespace BackEnd.Tests.Old
{
    [Collection("Old case")]
    public class PdaConvertorTests : OldCase
    {
        /// <summary>
        /// Writes text as ASCII into a zero-filled field of exactly size bytes, so shorter text is
        /// padded with zeros. Text longer than size makes GetBytes throw.
        /// </summary>
        static void Field(BinaryWriter writer, string text, int size)
        {
            byte[] bytes = new byte[size];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            writer.Write(bytes);
        }

        /// <summary>A descriptor as LoadedEntity.GetInstance reads it for a Windows CE backup.</summary>
        static void Entity(BinaryWriter writer, string name, uint more, int size, string stream)
        {
            // An empty Field writes only zeros, and the unnamed byte runs below do the same for
            // the descriptor's unused fields, so that name, size and stream name land at the
            // offsets the reader expects.
            Field(writer, "", 5);
            writer.Write(more);
            writer.Write(new byte[2 + 2 + 4 + 4 + 2 + 4 + 4 + 4]);
            writer.Write(MyConvert.NO_BACKUP);
            writer.Write((ushort)0);
            Field(writer, name, 260);
            writer.Write(new byte[2 + 4]);
            Field(writer, "", 40);
            Field(writer, "", 12);
            // Contacts declares 3 here, and the test expects only abc, the last three of the
            // thirteen bytes stored under Small.
            writer.Write(size);
            Field(writer, stream, 10);
            writer.Write(0u);
        }

        static byte[] Encrypt(byte[] data)
        {
            // The output buffer gets one extra block of room over the input. It is pinned so its
            // address stays fixed while EncryptData writes through the raw pointer, and the
            // returned size then trims it.
            byte[] buffer = new byte[data.Length + Cryptor.BlockSize];
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            int size = Cryptor.EncryptData(data, pin.AddrOfPinnedObject());
            pin.Free();
            Array.Resize(ref buffer, size);
            return buffer;
        }

        void MakeBackup(string file, bool encrypted, string tag = "PDAW")
        {
            MemoryStream main = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(main);
            // The tag picks the device: PDAW yields the WindowsCE/PocketPC device, while an
            // unknown tag becomes the device title as it stands.
            Field(writer, tag, 5);
            writer.Write(5u);
            // These eight parts come back in the acquisition-time property as 01/01/2023 10:30:00.
            foreach (ushort part in new ushort[] { 2023, 1, 0, 1, 10, 30, 0, 0 }) // a Sunday
                writer.Write(part);
            // Two descriptors follow this value: one for the file and one for Contacts.
            writer.Write(2u);
            Entity(writer, "Documents\\a.txt", 0, 5, "D1");
            Entity(writer, "Contacts", 2, 3, "Small");

            Cryptor.SetService(ServiceEnum.None, "");
            IWrapper backup = Factory.Instance.CreateWrapper();
            backup.CreateStorage(file);
            // MainData holds the header, while D1 and Small are the streams the descriptors name.
            // When encrypted is set, every stream goes through Encrypt, the header included.
            foreach (var stream in new[] { Tuple.Create("MainData", main.ToArray()), Tuple.Create("D1", Encoding.ASCII.GetBytes("hello")), Tuple.Create("Small", Encoding.ASCII.GetBytes("0123456789abc")) })
                backup.SaveToStream(stream.Item1, encrypted ? Encrypt(stream.Item2) : stream.Item2);
            backup.CloseStorage();
        }

        /// <summary>
        /// Reads a node's value stream as text, and closes it in finally even if reading fails.
        /// </summary>
        static string Text(Node node)
        {
            Value value = (Value)node.DataEntity;
            value.OpenStream();
            try
            {
                return new StreamReader(value.Stream).ReadToEnd();
            }
            finally
            {
                value.CloseStream();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ConvertFileBuildsTheDeviceTreeInANewCase(bool encrypted)
        {
            string data = PathOf("phone.pds");
            MakeBackup(PathOf("phone.backup"), encrypted);

            PDAConvertor convertor = new PDAConvertor();
            convertor.ConvertFile(data, PathOf("phone.backup"));
            // Reopen works on whatever Common.Model.Database names, so the converted path is
            // assigned before it is called.
            Common.Model.Database = data;
            Reopen();

            Node device = Common.Data.Root.Nodes[0];
            Assert.Equal("WindowsCE/PocketPC", device.Title);
            Assert.Equal("PocketPC Vendor", ((GridValue)device.Property.DataEntity).Rows[0].Values[1].Link);
            // The backslash in Documents\a.txt becomes nested nodes: Files, then Documents, then
            // a.txt.
            Node file = device.Nodes[0].Nodes[0].Nodes[0];
            Assert.Equal(new[] { "Files", "Documents", "a.txt" }, new[] { device.Nodes[0].Title, device.Nodes[0].Nodes[0].Title, file.Title });
            Assert.Equal("hello", Text(file));
            Assert.Equal("Databases", device.Nodes[1].Title);
            Assert.Equal("Contacts", device.Nodes[1].Nodes[0].Title);
            Assert.Equal("abc", Text(device.Nodes[1].Nodes[0]));
            GridValue properties = (GridValue)device.Property.DataEntity;
            // Row 3 of the device properties holds the acquisition time written in the header.
            Assert.Equal("Acquisition Time", properties.Rows[3].Values[0].Link);
            Assert.StartsWith("01/01/2023 10:30:00", properties.Rows[3].Values[1].Link);

            Common.Model.Close();
            MakeBackup(PathOf("tablet.backup"), false, "PDAX"); // a tag of no known device
            convertor.ConvertFile(PathOf("tablet.pds"), PathOf("tablet.backup"));
            Common.Model.Database = PathOf("tablet.pds");
            Reopen();
            device = Assert.Single(Common.Data.Root.Nodes);
            Assert.Equal("PDAX", device.Title);
            Assert.Equal("hello", Text(device.Nodes[0].Nodes[0].Nodes[0]));

            Common.Model.Close();
            File.WriteAllText(PathOf("bad.backup"), "no storage"); // the backup fails to open
            // ThrowsAny accepts whatever exception type the failed open raises.
            Assert.ThrowsAny<System.Exception>(() => convertor.ConvertFile(PathOf("bad.pds"), PathOf("bad.backup")));
            convertor.Rollback();
            // After Rollback, the case path is expected to hold the text that was written to the
            // bad backup.
            Assert.Equal("no storage", File.ReadAllText(PathOf("bad.pds")));
        }

        [Fact]
        public void DatesAndPointersConvert()
        {
            // 86400 seconds is one day, so the assertion makes TIME_DIST stand for 1 January 2001.
            // Both sides use the current culture's DateTime.ToString.
            Assert.Equal(new DateTime(2001, 1, 2).ToString(), MyConvert.convertDateIntToString(MyConvert.TIME_DIST + 86400));
            // This address needs more than 32 bits, so new IntPtr(long) throws OverflowException
            // in a 32-bit process. Shifting it by 16 must keep the high bits intact.
            IntPtr high = new IntPtr(0x7f0000000000L);
            Assert.Equal(new IntPtr(0x7f0000000010L), DeviceEntity.ShiftIntPtr(high, 16));
        }
    }
}
