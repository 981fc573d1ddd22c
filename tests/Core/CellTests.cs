/*
 * Tests how cells of a Firebird case decode, reject reads of another type, give images and order
 * against each other. Each test gets its own FirebirdCase and makes its cells with that case's
 * factory, all in the one row and column. The case, with its temporary folder, is removed again
 * after the test.
 */
using System;
using System.Drawing;
using System.IO;
using Model.Data;
using Model.Data.Storage;
using Model.Data.Storage.Factory;
using Model.Data.Storage.Firebird;
using Xunit;

namespace BackEnd.Tests.Core
{
    /// <summary>
    /// A Firebird case in a temporary folder, as the program makes one: a node, a table in it, a column and a row.
    /// Disposing closes the case and removes the folder.
    /// </summary>
    sealed class FirebirdCase : IDisposable
    {
        readonly string dir_ = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The cast to StorageModel reaches New, Factory, Root and Close, which the fixture needs.
        /// </summary>
        readonly StorageModel model_ = (StorageModel)ModelPool.CreateModel(ModelPool.ModelTypes.Firebird, ServiceEnum.DeviceSeizure);
        public readonly IComponentFactory Factory;
        public readonly TreeItem Node;
        public readonly Column Column;
        public readonly Row Row;

        public FirebirdCase()
        {
            Directory.CreateDirectory(dir_);
            // New creates the database file inside the fresh folder, and everything below is built
            // in it, so the fixture fails here if the case cannot be made.
            Assert.True(model_.New(Path.Combine(dir_, "case.fdb")));
            Factory = model_.Factory;
            Node = Factory.CreateTreeNode(model_.Root, "Phone", Meaning.SeizedObject);
            Table table = Factory.CreateTable(Node, "Calls");
            Column = Factory.CreateColumn(table, Factory.CreatePropertyCell("Value"), ColumnType.Column);
            Row = Factory.CreateRow(table);
        }

        public void Dispose()
        {
            // The case is closed before the folder is deleted, so that case.fdb is no longer held
            // by the model when it is removed.
            model_.Close();
            Directory.Delete(dir_, true);
        }
    }

    public class CellTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test and disposes it afterwards, so
        /// every test starts from an empty case and leaves nothing behind.
        /// </summary>
        readonly FirebirdCase case_ = new FirebirdCase();

        public void Dispose()
        {
            case_.Dispose();
        }

        /// <summary>
        /// The two Make overloads give a cell its value as raw bytes or as text, with the DataType
        /// chosen by the caller.
        /// </summary>
        Cell Make(DataType type, byte[] data)
        {
            return case_.Factory.CreateCell(case_.Row, case_.Column, type, data);
        }

        Cell Make(DataType type, string text)
        {
            return case_.Factory.CreateCell(case_.Row, case_.Column, type, text);
        }

        [Fact]
        public void ValuesDecodeByDataType()
        {
            Cell text = Make(DataType.Text, "ab");
            // ToArray gives the stored bytes, which the test pins at 6 for the two characters
            // "ab", while ToString gives back the text.
            Assert.Equal(6, text.ToArray().Length);
            Assert.Equal("ab", text.ToString());

            Cell number = case_.Factory.CreateCell(case_.Row, case_.Column, 42);
            Assert.Equal(42, number.ToInt32());
            Assert.Equal("42", number.ToString());
            Assert.Equal(1L << 40, case_.Factory.CreateCell(case_.Row, case_.Column, 1L << 40).ToInt64());
            Assert.Equal(2.5, Make(DataType.Double, BitConverter.GetBytes(2.5)).ToDouble());

            DateTimeDS date = case_.Factory.CreateCell(case_.Row, case_.Column, new DateTimeContainer(2009, 1, 5, 9, 30, 2, 0, 3)).ToDateTime();
            // The container's fields (2009, 1, 5, 9, 30, 2, 0, 3) come out as day/month/year, the
            // time with milliseconds 000 and the last value as GMT+3.
            Assert.Equal("05/01/2009 09:30:02:000 GMT+3", date.ForSave());

            string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Hello \b world\b0\par caf\'e9}";
            Cell rich = Make(DataType.RtfText, rtf);
            // In the RTF cell, ToString drops control words such as \b and the font table, turns
            // \par into a newline and \'e9 into é, while ToStringRTF returns the source unchanged.
            Assert.Equal("Hello world\ncaf\u00e9", rich.ToString());
            Assert.Equal(rtf, rich.ToStringRTF());
            // A binary cell's text is a fixed label, not its bytes.
            Assert.Equal("Binary data", Make(DataType.Binary, new byte[1]).ToString());
        }

        [Fact]
        public void WrongTypeThrowsInvalidCast()
        {
            Cell text = Make(DataType.Text, "1");
            // The text "1" is not parsed: every typed read of a Text cell throws
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => text.ToInt32());
            Assert.Throws<InvalidCastException>(() => text.ToInt64());
            Assert.Throws<InvalidCastException>(() => text.ToDouble());
            Assert.Throws<InvalidCastException>(() => text.ToDateTime());
            Assert.Throws<InvalidCastException>(() => text.ToImage());
            Assert.Throws<InvalidCastException>(() => text.ToStringRTF());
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
            Cell cell = Make(DataType.Image, png);
            Assert.Equal("Image", cell.ToString());
            // ToImage decodes the stored PNG, so its size matches the 3 by 2 bitmap that was
            // saved.
            Assert.Equal(new Size(3, 2), cell.ToImage().Size);
        }

        [Fact]
        public void CompareToByValueThenByType()
        {
            Cell two = case_.Factory.CreateCell(case_.Row, case_.Column, 2);
            Cell nine = case_.Factory.CreateCell(case_.Row, case_.Column, 9);
            Assert.True(two.CompareTo(nine) < 0);
            // Double cells compare as numbers, so -1.0 sorts above -2.0.
            Assert.True(Make(DataType.Double, BitConverter.GetBytes(-1.0)).CompareTo(Make(DataType.Double, BitConverter.GetBytes(-2.0))) > 0);

            Cell a = Make(DataType.Text, "a");
            Assert.True(Make(DataType.Text, "b").CompareTo(a) > 0);

            // Different types order by DataType: Text before Integer.
            Assert.True(a.CompareTo(nine) < 0);
            // Image cells with different bytes compare as equal, so images have no order among
            // themselves.
            Assert.Equal(0, Make(DataType.Image, new byte[] { 1 }).CompareTo(Make(DataType.Image, new byte[] { 2 })));

            // A VirtualCell shows the original under another type and compares as the original.
            VirtualCell view = new VirtualCell(nine, DataType.Text);
            Assert.Equal(DataType.Text, view.DataType);
            // Were the view ordered by its Text type, it would come before the Integer two (see
            // above). It compares as nine against two instead, giving a positive result.
            Assert.True(view.CompareTo(two) > 0);
        }
    }
}
