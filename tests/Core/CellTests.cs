using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Model.Data;
using Xunit;

namespace BackEnd.Tests.Core
{
    public class CellTests
    {
        // The smallest concrete cell: the core's PropertyCell holding given bytes.
        class BytesCell : PropertyCell
        {
            public BytesCell(DataType type, byte[] data) : base(type) { data_ = data; }
            public override IconType Icon { get; set; }
            public override Properties Properties { get; set; }
            public override CheckState CheckState { get; set; }
        }

        static byte[] Marshalled(DateTimeContainer container)
        {
            byte[] bytes = new byte[Marshal.SizeOf(container)];
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            Marshal.StructureToPtr(container, ptr, false);
            Marshal.Copy(ptr, bytes, 0, bytes.Length);
            Marshal.FreeHGlobal(ptr);
            return bytes;
        }

        [Fact]
        public void ValuesDecodeByDataType()
        {
            BytesCell text = new BytesCell(DataType.Text, null);
            Assert.Equal(string.Empty, text.ToString());
            text.SetData("ab");
            Assert.Equal(6, text.ToArray().Length);
            Assert.Equal("ab", text.ToString());

            Assert.Equal(42, new BytesCell(DataType.Integer, BitConverter.GetBytes(42)).ToInt32());
            Assert.Equal("42", new BytesCell(DataType.Int, BitConverter.GetBytes(42)).ToString());
            Assert.Equal(1L << 40, new BytesCell(DataType.Integer64, BitConverter.GetBytes(1L << 40)).ToInt64());
            Assert.Equal(2.5, new BytesCell(DataType.Double, BitConverter.GetBytes(2.5)).ToDouble());

            DateTimeDS date = new BytesCell(DataType.DateTime,
                Marshalled(new DateTimeContainer(2009, 1, 5, 9, 30, 2, 0, 3))).ToDateTime();
            Assert.Equal("05/01/2009 09:30:02:000 GMT+3", date.ForSave());
            Assert.Equal(string.Empty, new BytesCell(DataType.DateTime, null).ToDateTime().ToString());

            string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Hello \b world\b0\par caf\'e9}";
            BytesCell rich = new BytesCell(DataType.RtfText, Encoding.Unicode.GetBytes(rtf));
            Assert.Equal("Hello world\ncaf\u00e9", rich.ToString());
            Assert.Equal(rtf, rich.ToStringRTF());
            Assert.Equal("Binary data", new BytesCell(DataType.Binary, new byte[1]).ToString());
        }

        [Fact]
        public void WrongTypeOrNoDataThrowsInvalidCast()
        {
            BytesCell text = new BytesCell(DataType.Text, Encoding.Unicode.GetBytes("1"));
            Assert.Throws<InvalidCastException>(() => text.ToInt32());
            Assert.Throws<InvalidCastException>(() => text.ToInt64());
            Assert.Throws<InvalidCastException>(() => text.ToDouble());
            Assert.Throws<InvalidCastException>(() => text.ToDateTime());
            Assert.Throws<InvalidCastException>(() => text.ToImage());
            Assert.Throws<InvalidCastException>(() => text.ToStringRTF());
            Assert.Throws<InvalidCastException>(() => new BytesCell(DataType.Integer, null).ToInt32());
        }

        [Fact]
        public void ImageCellGivesTheImage()
        {
            byte[] png;
            using (Bitmap bitmap = new Bitmap(3, 2))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }
            BytesCell cell = new BytesCell(DataType.Image, png);
            Assert.Equal("Image", cell.ToString());
            Assert.Equal(new Size(3, 2), cell.ToImage().Size);
        }

        [Fact]
        public void CompareToByValueThenByType()
        {
            BytesCell two = new BytesCell(DataType.Integer, BitConverter.GetBytes(2));
            BytesCell nine = new BytesCell(DataType.Integer, BitConverter.GetBytes(9));
            Assert.True(two.CompareTo(nine) < 0);
            Assert.True(new BytesCell(DataType.Double, BitConverter.GetBytes(-1.0)).CompareTo(
                new BytesCell(DataType.Double, BitConverter.GetBytes(-2.0))) > 0);

            BytesCell b = new BytesCell(DataType.Text, null);
            b.SetData("b");
            BytesCell a = new BytesCell(DataType.Text, null);
            a.SetData("a");
            Assert.True(b.CompareTo(a) > 0);

            // Different types order by DataType: Text before Integer.
            Assert.True(a.CompareTo(nine) < 0);
            Assert.Equal(0, new BytesCell(DataType.Image, new byte[] { 1 }).CompareTo(new BytesCell(DataType.Image, new byte[] { 2 })));

            // A VirtualCell shows the original under another type and compares as the original.
            VirtualCell view = new VirtualCell(nine, DataType.Text);
            Assert.Equal(DataType.Text, view.DataType);
            Assert.True(view.CompareTo(two) > 0);
        }
    }
}
