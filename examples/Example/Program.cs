/*
 * Builds a small Firebird case, reopens it, prints its tree, checks it and exports it. Main makes
 * the case in the folder given on the command line: a "Phone" folder with two properties, a
 * "Calls" table of three rows, a binary note and a bookmark. Sign hashes the table's cells before
 * the case is saved and closed. After the case is reopened, Print walks the stored tree, and
 * ExcelReport pulls its data through Callback. The HTML report is made from an XML file that holds
 * the ReportTreeNode tree built by Node. Callback's done_ flag is set by GetFeature; after that,
 * GetProperty and GetStorageCatalog report NoMoreItems.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using ExportLibrary;
using GALRALIX;
using Reports;
using Model.Data;
using Model.Data.Storage;
using Model.Data.Storage.Factory;

namespace Example
{
	/// <summary>
	/// Makes a Firebird case in the folder given on the command line, reopens it, prints its tree,
	/// validates it and exports it to Excel and HTML beside it.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			// Exactly one argument, the output folder, is accepted; anything else prints the usage
			// and exits with code 1.
			if (args.Length != 1)
			{
				Console.Error.WriteLine("Usage: Example.exe <folder>  (the folder gets the case, its .xls and its .html)");
				return 1;
			}
			Directory.CreateDirectory(args[0]);
			// The case path is made absolute, so the derived .xls, .xml and .html paths point into
			// the same folder.
			string path = Path.Combine(Path.GetFullPath(args[0]), "example.fdb");
			// File.Delete does not throw for a missing file, so each run starts from a new case.
			File.Delete(path);

			IStorageModel model = ModelPool.CreateModel(ModelPool.ModelTypes.Firebird, ServiceEnum.DeviceSeizure);
			model.New(path);
			IComponentFactory factory = model.Factory;
			TreeItem folder = factory.CreateTreeNode(model.Root, "Phone", Meaning.Folder);
			folder.Properties.Insert("Owner", "J. Smith");
			folder.Properties.Insert("Model", "X100");
			Table calls = factory.CreateTable(folder, "Calls");
			Column number = factory.CreateColumn(calls, factory.CreatePropertyCell("Number"), ColumnType.Column);
			Column seconds = factory.CreateColumn(calls, factory.CreatePropertyCell("Seconds"), ColumnType.Number);
			string[] numbers = { "+1 555 0100", "+1 555 0101", "+1 555 0102" };
			for (int i = 0; i < numbers.Length; i++)
			{
				Row row = factory.CreateRow(calls);
				factory.CreateCell(row, number, DataType.Text, numbers[i]);
				// Durations grow with the row index: 30, 60 and 90 for i = 0, 1 and 2.
				factory.CreateCell(row, seconds, 30 * (i + 1));
			}
			Binary note = factory.CreateBinary(folder, "note.txt");
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes("Meet at noon.");
			// The ASCII text is 13 bytes; the using block closes the write stream before anything
			// else touches the binary.
			using (Stream stream = factory.CreateBinaryStream(note, Binary.AccessMode.Write, Binary.NoCache))
				stream.Write(bytes, 0, bytes.Length);
			Bookmark bookmark = factory.CreateBookmark(calls, null, "First calls");
			bookmark.Properties = factory.CreateBookmarkProperty(bookmark);
			// The bookmark only becomes part of the case's bookmarks once it is added here, and
			// Callback.GetBookmarks reads that collection.
			model.Components.Bookmarks.Add(bookmark);
			// Signing comes after all rows are written and before Save, so it covers every cell.
			Sign(model, calls);
			model.Save();
			model.Close();

			// Reopening means that printing, validation and both exports read what was stored, not
			// the objects built above.
			model.Open(path);
			Print(model.Root, "");
			Console.WriteLine("ValidateDatabase: " + model.Services.HashManager.ValidateDatabase());

			// Resources are set up for English and the DeviceSeizure service before either report
			// is made.
			ResourceManager.Initialize(Language.EN, ServiceEnum.DeviceSeizure);
			ExcelReport excel = new ExcelReport();
			excel.Initialize(Path.ChangeExtension(path, ".xls"));
			excel.Generate(new Callback(model));
			Console.WriteLine("Excel export: " + Path.ChangeExtension(path, ".xls"));

			string xml = Path.ChangeExtension(path, ".xml");
			ReportTreeNode source = new ReportTreeNode("Example case", IconType.Undefined, Meaning.Folder, null);
			// Each top-level item of the case becomes a child of the report root, converted
			// recursively by Node.
			source.Nodes.AddRange(model.Root.Cast<TreeItem>().Select(Node));
			using (StreamWriter writer = new StreamWriter(xml))
				new XmlSerializer(typeof(ReportTreeNode)).Serialize(writer, source);
			IReport html = Creator.Create(ReportType.HTML);
			// The stylesheet is taken from the program's own directory, not from the case folder.
			string stylesheet = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "report.xsl");
			html.SetConfiguration(stylesheet, xml, Path.ChangeExtension(path, ".html"), null);
			html.Generate();
			Console.WriteLine("HTML report: " + Path.ChangeExtension(path, ".html"));
			model.Close();
			return 0;
		}

		/// <summary>
		/// Signs a table's cells, as an acquisition does once it has filled the table.
		/// </summary>
		static void Sign(IStorageModel model, Table table)
		{
			foreach (Row row in table)
				foreach (Cell cell in row)
				{
					byte[] data = cell.ToArray();
					// The cell bytes are pinned so their address stays fixed during Update, and
					// the handle is freed after each cell.
					GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
					model.Services.HashManager.Update(handle.AddrOfPinnedObject(), data.Length);
					handle.Free();
				}
			string sign;
			// A zero pointer and zero length add no data; the call only ends the hash and returns
			// the signature text, which is then stored against the table's ID.
			model.Services.HashManager.Finalize(IntPtr.Zero, 0, out sign);
			model.Services.HashManager.SetDigitalSignGrid(table.TableID, sign);
		}

		/// <summary>
		/// The report data source of an item: tables, binaries, and folders with their properties and children.
		/// </summary>
		static ReportTreeNode Node(TreeItem item)
		{
			// Tables and binaries become leaf report nodes; every other item becomes a folder
			// carrying its properties, and its children are converted recursively.
			if (item is Table)
				return new ReportTableNode(item.ToString(), IconType.Undefined, item);
			if (item is Binary)
				return new ReportBinaryNode(item.ToString(), item.Icon, item);
			ReportTreeNode node = new ReportTreeNode(item.ToString(), IconType.Undefined, Meaning.Folder, item);
			node.Property = new ReportProperties(item.Properties);
			// Cast requires every child to be a TreeItem; if one is not, it throws.
			node.Nodes.AddRange(item.Cast<TreeItem>().Select(Node));
			return node;
		}

		/// <summary>
		/// What ExcelReport asks a caller for: the case info, the one device with its properties and tables, the
		/// storage catalogue of its binaries, and the bookmarks.
		/// </summary>
		class Callback : IExportCallback
		{
			readonly IStorageModel model_;
			/// <summary>
			/// This flag is false until GetFeature runs, so the device properties and storage
			/// catalogue are each handed out once before the feature, and not after it.
			/// </summary>
			bool done_;

			public Callback(IStorageModel model)
			{
				model_ = model;
			}

			TreeItem Device
			{
				// The device is the first top-level item, here the "Phone" folder; First throws
				// when the root is empty.
				get { return (TreeItem)model_.Root.Cast<TreeItem>().First(); }
			}

			/// <summary>
			/// Each inner array of rows becomes one report row, with its values in the same order
			/// as columns.
			/// </summary>
			static ReportTableNode Table(string title, string[] columns, string[][] rows)
			{
				ReportTableNode table = new ReportTableNode { Title = title };
				table.Columns.AddRange(columns.Select(column => new ReportColumn(column)));
				foreach (string[] values in rows)
				{
					ReportRow row = new ReportRow();
					row.Values.AddRange(values.Select(value => new ReportCell(value)));
					table.AddRow(row);
				}
				return table;
			}

			public ExportResultStatus GetCaseInfo(out CaseInfo node)
			{
				node = model_.Components.CaseInfo.GetCaseInfo();
				return ExportResultStatus.OK;
			}

			public ExportResultStatus GetProductInfo(out ProductInfo node)
			{
				node = new ProductInfo { ProductName = "Example", ProductVersion = "1.0" };
				return ExportResultStatus.OK;
			}

			public ExportResultStatus GetProperty(out ReportProperties property)
			{
				property = done_ ? null : new ReportProperties(Device.Properties);
				return done_ ? ExportResultStatus.NoMoreItems : ExportResultStatus.OK;
			}

			public ExportResultStatus GetDeviceTitle(out string deviceTitle)
			{
				deviceTitle = Device.ToString();
				return ExportResultStatus.OK;
			}

			public ExportResultStatus GetFeature(out ReportTreeNode node)
			{
				node = new ReportTreeNode(Device.ToString(), IconType.Undefined, Meaning.Folder, Device);
				// Only tables directly under the device are included; nested items and binaries
				// are left out.
				node.Nodes.AddRange(Device.OfType<Table>().Select(table => Node(table)));
				done_ = true;
				return ExportResultStatus.OK;
			}

			public ExportResultStatus GetStorageCatalog(out ReportTreeNode node)
			{
				// One "Name" column, with one row for each binary directly under the device.
				node = done_ ? null : Table("Files", new[] { "Name" }, Device.OfType<Binary>().Select(binary => new[] { binary.ToString() }).ToArray());
				return done_ ? ExportResultStatus.NoMoreItems : ExportResultStatus.OK;
			}

			public ExportResultStatus GetBookmarks(out ReportTreeNode node)
			{
				node = new ReportTreeNode();
				node.Nodes.Add(Table("Bookmarks", new[] { "Title", "Item" },
					model_.Components.Bookmarks.Select(bookmark => new[] { bookmark.Title, bookmark.Node.ToString() }).ToArray()));
				return ExportResultStatus.OK;
			}
		}

		/// <summary>
		/// Tables print their rows and binaries their stream length; any other tree item prints its
		/// properties and then its children, indented two more spaces.
		/// </summary>
		static void Print(TreeItem item, string indent)
		{
			foreach (AbstractItemModel child in item)
			{
				Console.WriteLine(indent + child.ToString());
				if (child is Table)
					foreach (Row row in (Table)child)
						Console.WriteLine(indent + "  | " + string.Join(" | ", System.Linq.Enumerable.Select(row, cell => cell.ToString())));
				else if (child is Binary)
					using (Stream stream = ((Binary)child).ToStream())
						Console.WriteLine(indent + "  (" + stream.Length + " bytes)");
				else if (child is TreeItem)
				{
					foreach (var property in ((TreeItem)child).Properties)
						Console.WriteLine(indent + "  " + property.Key + " = " + property.Value);
					Print((TreeItem)child, indent + "  ");
				}
			}
		}
	}
}
