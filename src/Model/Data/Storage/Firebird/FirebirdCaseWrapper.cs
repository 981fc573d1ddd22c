/*
 * Reads and writes a case kept in a Firebird database: a tree of items, grids of rows, columns and
 * cells, data blocks for binaries, attachments and sorter items, properties, bookmarks, internal
 * info, version and case info, plus hashes over that content. Public methods run SQL on
 * model.Connection through ExecuteQuery, which binds one positional value, or through
 * ExecuteProcedure and ExecuteProcedureScalar, which bind a dictionary of named values. Reader
 * rows become model objects through the FromData factories. Each data block is encrypted by
 * EncryptData on write and decrypted by DecryptData on read, using the crypt type stored with it.
 * Most StorageModel readers report errors through model.OnError and return a default, while the
 * overloads that take a bare FbConnection rethrow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;

using FirebirdSql.Data.FirebirdClient;
using GALRALIX.DatabaseModel.Disk;

using Model.Utils;
using Model.Data;
using Model.Data.Firebird;
using Model.Data.Sorter;
using Model.Services;

namespace Model.Data.Storage.Firebird
{
    /// <summary>
    /// Holds only static methods and a few static fields, so there is no per-instance state.
    /// Callers pass a StorageModel, whose Connection is the shared open link. Most methods check
    /// that link first and throw ArgumentNullException when it is null. The hashing helpers also
    /// share model.Services.HashManager, which keeps running state between calls.
    /// </summary>
    internal class FirebirdCaseWrapper
    {
    #region Методы
        /// <summary>
        /// Appends the direct children of parent to result, one TreeItem per DSITEMS row, without
        /// clearing what the list already holds. Each item is built by CreateTreeItem, which may
        /// run more queries for grid and binary nodes. Driver and model errors are reported through
        /// model.OnError rather than thrown, so after a failure result keeps whatever rows were
        /// added before it.
        /// </summary>
        public static void GetChildren(StorageModel model, TreeItem parent, ref List<AbstractItemModel> result)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            // An ID of 0 stands for the root. It is bound as a null value so that the IS NOT
            // DISTINCT FROM test matches rows whose ID_PARENT is NULL. For example, parent.ID 0
            // selects the top-level items, and parent.ID 5 selects the rows with ID_PARENT = 5.
            Object objNodeParentId = null;
            if(parent.ID != 0)
                objNodeParentId = parent.ID;
            // IS NOT DISTINCT FROM is used instead of "=" because NULL = NULL is not true in SQL,
            // and the root's children have a NULL parent. With this form the single statement
            // serves both the root and ordinary nodes.
            string commandText = "SELECT \"ID\", \"NAME\", \"MEANING\", \"ICON\", \"DATATYPE\", \"PRIVATE_ITEMS\", \"ITEMS\", \"CHECK_STATE\"" +
                " FROM \"DSITEMS\" WHERE ID_PARENT IS NOT DISTINCT FROM ?";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, objNodeParentId))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID"];
                            string name = (string)reader["NAME"];
                            // The integer columns are cast straight to the enums, so any stored
                            // value becomes an enum value even when no named member matches it.
                            // The code does not check the range here.
                            Meaning meaning = (Meaning)((int)reader["MEANING"]);
                            DataType type = (DataType)((int)reader["DATATYPE"]);
                            IconType icon = (IconType)((int)reader["ICON"]);
                            CheckState state = (CheckState)((int)reader["CHECK_STATE"]);                            
						    int items = (int)reader["ITEMS"];
						    int privateItems = (int)reader["PRIVATE_ITEMS"];

                            // CreateTreeItem runs its own queries for grids and binaries while
                            // this reader is still open on the same connection. Items are added in
                            // the order the database returns them, because the statement has no
                            // ORDER BY.
                            TreeItem item = CreateTreeItem(model, parent, id, name, meaning, type, icon, items, privateItems, state);
                            result.Add(item);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                // ExecuteQuery and the helpers it feeds turn driver failures into ModelException
                // with a ModelError in Param. That error is handed to the model instead of being
                // rethrown.
                Trace.WriteLine("<GetChildren Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetChildren Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetChildren Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetChildren Exception> SQLSTATE: " + ex.SQLSTATE);

                // An FbException that reaches this point was raised while reading rows, because
                // ExecuteQuery has already wrapped errors from running the command.
                // CreateModelError maps its SQLSTATE to a ModelError.
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Chooses the concrete item type from the node's meaning. Grid nodes become Table objects,
        /// and this needs the grid id and a Header loaded from the database. Binary nodes become
        /// Binary objects, and this needs the binary id. Every other meaning becomes a plain
        /// TreeItem. The item and private-item counts travel in a Counters object.
        /// </summary>
        private static TreeItem CreateTreeItem(StorageModel model, TreeItem parent, int id, string name,
            Meaning meaning, DataType type, IconType icon, int items, int privateItems, CheckState state)
        {
            TreeItem item = null;

		    // The two counts come from the ITEMS and PRIVATE_ITEMS columns of the same DSITEMS
		    // row. They are passed through unchanged, so the item does not have to count its
		    // children again.
		    Counters itemCounters = new Counters();
		    itemCounters.Items = items;
		    itemCounters.PrivateItems = privateItems;

            switch(meaning)
            {
                case Meaning.MeaningTable :
                    // GetTableID throws when no GRIDS row points at this node. That exception is
                    // not a ModelException or FbException, so it passes straight through
                    // GetChildren's catch blocks to its caller.
                    int tableID = GetTableID(model, id);
                    Data.Firebird.Header header = new Data.Firebird.Header(model, tableID);
                    item = Data.Firebird.Table.FromData(model, parent, header, name, id, tableID, icon, type, itemCounters, state);
                    break;

                case Meaning.MeaningBinary :
                    // GetBinaryID runs before Binary.FromData. A grid or binary node without its
                    // backing row therefore stops the whole child listing instead of producing a
                    // half-built item.
                    item = Data.Firebird.Binary.FromData(model, parent, name, id, GetBinaryID(model, id), icon, type, itemCounters, state);
                    break;

                default :
                    // This is the fallback for every meaning other than table and binary, so
                    // folders and other plain nodes need no extra query.
                    item = Data.Firebird.TreeItem.FromData(model, parent, id, name, meaning, type, icon, itemCounters, state);
                    break;
            }
            return item;
        }

        /// <summary>
        /// Removes a tree item by calling the procedure REMOVE_TREE_ITEM with the item's id. There
        /// is no try block, so FbException from ExecuteProcedureScalar reaches the caller as it is.
        /// </summary>
        public static void DeleteTreeItem(StorageModel model, TreeItem item)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string,object>();
            parameters.Add("@ID", item.ID);
            // The binary and grid meaning codes are sent as parameters, not written into the
            // procedure. The procedure therefore receives the same integer values as the C#
            // Meaning enum, and both sides stay in step if the enum values change.
            parameters.Add("@MEANING_BINARY", (int)Meaning.MeaningBinary);
            parameters.Add("@MEANING_GRID", (int)Meaning.MeaningTable);
            ExecuteProcedureScalar(model.Connection, "REMOVE_TREE_ITEM", parameters);
        }

        /// <summary>
        /// Builds a TreePath for a DSITEMS id from the rows of the selectable procedure
        /// GET_TREE_PATH. It returns null when the procedure yields no rows, and it also returns
        /// null after an error has been reported to the model.
        /// </summary>
        public static TreePath GetTreePath(StorageModel model, int dsItemID)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string,object>();
            parameters.Add("@ID_DSITEM", dsItemID);
            TreePath path = null;

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    // The SQL text uses a positional "?", and the value is bound under the
                    // dictionary key "@ID_DSITEM". ExecuteProcedure adds every dictionary entry by
                    // name in the order the dictionary gives them.
                    using(FbDataReader reader = ExecuteProcedure(command, model.Connection, "SELECT NEWID, TITLE FROM GET_TREE_PATH(?)",
                        parameters))
                    {
                        while(reader.Read())
                        {
                            Object objId = reader["NEWID"];
                            // A NULL NEWID is turned into 0, so a row without an id still yields a
                            // path part instead of failing the int cast.
                            int id = objId is System.DBNull ? 0 : (int)objId;
                            string title = (string)reader["TITLE"];
                            TreePath pathPart = new TreePath(id, title);
                            // The first row read becomes the object that is returned. Every later
                            // row is passed to that object's AddParent in the order the procedure
                            // emits them, so the row order of GET_TREE_PATH decides how the path
                            // is put together.
                            if(path == null)
                                path = pathPart;
                            else
                                path.AddParent(pathPart);
                        }
                        // This return is inside the using blocks, so the reader and command are
                        // disposed before the caller gets the path.
                        return path;
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetTreePath Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetTreePath Exception> Message " + ex.Message);
                Trace.WriteLine("<GetTreePath Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetTreePath Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return null; // Не должны добираться
        }

        /// <summary>
        /// Fills two parallel lists for one node. result gets a name/value pair of PropertyCell
        /// objects, and ids gets the ID_DSITEM of the same row. Index i of ids always belongs to
        /// index i of result, because both are appended in the same loop pass. Neither list is
        /// cleared on error.
        /// </summary>
        public static void GetProperties(StorageModel model, int nodeId, ref List<KeyValuePair<PropertyCell, PropertyCell>> result, 
            ref List<int> ids)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            // Выборка свойств просто по номеру узла
            string commandText = "SELECT * FROM PROPERTIES_NAME_VALUE_VIEW WHERE ID_DSITEM=?";

            try
            {
                //  Сбор свойств
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, nodeId))
                    {
                        while(reader.Read())
                        {
                            // Each row of PROPERTIES_NAME_VALUE_VIEW carries two property cells
                            // side by side. The P1/D1 columns describe the name and the P2/D2
                            // columns describe the value, each with its own data id, raw bytes,
                            // data type and crypt type.
                            int propItemId = (int)reader["ID_DSITEM"];
                            int idName = (int)reader["P1_ID"];
                            int idNameData = (int)reader["D1_ID"];
                            byte[] rawDataName = (byte[])reader["D1_DATA"];
                            DataType typeName = (DataType)((int)reader["D1_TYPE"]);
                            DataCryptType cryptTypeName = (DataCryptType)((int)reader["D1_CRYPT"]);

                            int idValue = (int)reader["P2_ID"];
                            int idValueData = (int)reader["D2_ID"];
                            byte[] rawDataValue = (byte[])reader["D2_DATA"];
                            DataType typeValue = (DataType)((int)reader["D2_TYPE"]);
                            DataCryptType cryptTypeValue = (DataCryptType)((int)reader["D2_CRYPT"]);

                            // The name and the value are decrypted separately with their own crypt
                            // types, so one of them can be stored encrypted while the other is
                            // stored plain.
                            PropertyCell namePropertyCell = Data.Firebird.PropertyCell.FromData(model, idName, idNameData, DecryptData(model, rawDataName, cryptTypeName), typeName);
                            PropertyCell valuePropertyCell = Data.Firebird.PropertyCell.FromData(model, idValue, idValueData, DecryptData(model, rawDataValue, cryptTypeValue), typeValue);
                            
                            result.Add(new KeyValuePair<PropertyCell, PropertyCell>(namePropertyCell, valuePropertyCell));

                            // The id is appended only after the pair has been added. If building
                            // either cell throws, neither list grows for that row, and the two
                            // lists keep the same length.
                            ids.Add(propItemId);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetProperties Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetProperties Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetProperties Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetProperties Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Appends every column of grid gridId to result, ordered by SEQUENCE_NUMBER. Each column's
        /// header cell comes from the PROPERTY_CELLS row it points to, and that cell's content
        /// comes from the linked DATAS block, which is decrypted before the cell is built.
        /// </summary>
        public static void GetAllColumns(StorageModel model, int gridId, ref List<Column> result)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            // The statement is assembled in pieces: column fields, the linked property cell, its
            // data block, then two LEFT JOINs, the grid filter and the ordering. Columns are
            // aliased so that each reader lookup below has a single, clear name.
            string commandText = "SELECT \"COLUMNS\".\"ID\" as COLUMN_ID, \"COLUMNS\".\"COLUMN_TYPE\" as COLUMN_TYPE,";
            commandText += "\"PROPERTY_CELLS\".\"ID\" as CELL_ID,";
            commandText += " \"DATAS\".\"ID\" as DATA_ID, \"DATAS\".\"DATA\" as DATA_DATA, \"DATAS\".\"TYPE\" as DATA_TYPE, \"DATAS\".\"CRYPTED\" as DATA_CRYPT FROM \"COLUMNS\"";
            commandText += " LEFT JOIN \"PROPERTY_CELLS\" on \"COLUMNS\".\"ID_PROPERTY_CELL\"=\"PROPERTY_CELLS\".\"ID\"";
            commandText += " LEFT JOIN \"DATAS\" on \"PROPERTY_CELLS\".\"ID_DATA\"=\"DATAS\".\"ID\"";
            commandText += " WHERE \"COLUMNS\".\"ID_GRID\"=?";
            commandText += " ORDER BY \"COLUMNS\".\"SEQUENCE_NUMBER\"";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, gridId))
                    {
                        while(reader.Read())
                        {
                            int columnId = (int)reader["COLUMN_ID"];
                            int cellId = (int)reader["CELL_ID"];
                            int dataId = (int)reader["DATA_ID"];
                            ColumnType type = (ColumnType)((int)reader["COLUMN_TYPE"]);

                            byte[] rawData = (byte[])reader["DATA_DATA"];
                            DataType dataType = (DataType)((int)reader["DATA_TYPE"]);
                            DataCryptType cryptType = (DataCryptType)((int)reader["DATA_CRYPT"]);

                            // The column's title cell is built from the decrypted data first and
                            // then handed to Column.FromData. The order of columns in result
                            // follows SEQUENCE_NUMBER, not the column ids.
                            Data.Firebird.PropertyCell propertyCell = Data.Firebird.PropertyCell.FromData(model, cellId, dataId, DecryptData(model, rawData, cryptType), dataType);
                            Column column = Data.Firebird.Column.FromData(model, gridId, columnId, propertyCell, type);
                            result.Add(column);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetAllColumns Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetAllColumns Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetAllColumns Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetAllColumns Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Appends the rows of a table to result in SEQUENCE_NUMBER order. Each row keeps a
        /// reference to table and its stored check state. It filters on table.TableID, the GRIDS
        /// id, and not on the tree node id.
        /// </summary>
        public static void GetRows(StorageModel model, Table table, ref List<Row> result)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    // ORDER BY SEQUENCE_NUMBER gives the display order. Without it the rows would
                    // come back in whatever order the database chooses.
                    string commandText = "SELECT \"ID\", \"ID_GRID\", \"CHECK_STATE\" FROM \"ROWS\" WHERE ID_GRID=? ORDER BY \"SEQUENCE_NUMBER\"";
                    
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, table.TableID))
                    {
                        while(reader.Read())
                        {
                            int rowId = (int)reader["ID"];
                            int dataGridId = (int)reader["ID_GRID"];
                            CheckState state = (CheckState)((int)reader["CHECK_STATE"]);
                            // Row.FromData receives both the table object and the ID_GRID read
                            // back from the row. Because of the WHERE clause, that ID_GRID always
                            // equals table.TableID.
                            result.Add(Data.Firebird.Row.FromData(model, table, rowId, state, dataGridId));
                                
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetRows Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetRows Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetRows Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetRows Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Appends the cells of one row to result, ordered by their column's SEQUENCE_NUMBER, with
        /// each cell's data already decrypted. Unlike most readers here, it clears result on any
        /// reported error, so the caller gets either every cell of the row or none.
        /// </summary>
        public static void GetCells(StorageModel model, Data.Firebird.Row row, ref List<Cell> result)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            // The statement starts from DATAS and joins CELLS with INNER JOIN, so only cells that
            // have a data block are returned. COLUMNS is joined only so the cells can be ordered
            // by column position.
            string commandText = "SELECT CELLS.ID as CELL_ID, DATAS.ID as DATA_ID, COLUMNS.ID as COLUMN_ID, DATAS.DATA as DATA_DATA, DATAS.TYPE as DATA_TYPE, DATAS.CRYPTED as DATA_CRYPTED FROM DATAS";
            commandText += " INNER JOIN CELLS on CELLS.ID_DATA=DATAS.ID";
            commandText += " LEFT JOIN COLUMNS on CELLS.ID_COLUMN=COLUMNS.ID";
            commandText += " WHERE CELLS.ID_ROW=? ORDER BY COLUMNS.SEQUENCE_NUMBER";
            
            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {                    
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, row.ID))
                    {
                        while(reader.Read())
                        {
                            int cellId = (int)reader["CELL_ID"];
                            int dataId = (int)reader["DATA_ID"];
                            int columnId = (int)reader["COLUMN_ID"];
                            byte[] rawData = (byte[])reader["DATA_DATA"];
                            DataType dataType = (DataType)((int)reader["DATA_TYPE"]);
                            DataCryptType cryptType = (DataCryptType)((int)reader["DATA_CRYPTED"]);
                            result.Add(Data.Firebird.Cell.FromData(model, row, columnId, row.ID, dataId, dataType, DecryptData(model, rawData, cryptType)));
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetCells Exception> Message: " + ex.Message);
                // result is cleared before the error is reported, so cells added before the
                // failure are dropped and a part-filled row never reaches the caller.
                result.Clear();

                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetCells Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetCells Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetCells Exception> SQLSTATE: " + ex.SQLSTATE);

                result.Clear();
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

		/// <summary>
		/// Loads the data block of a cell and converts it by its stored type. Hash and number types
		/// return the decrypted bytes, string types return a string, a timestamp returns a
		/// DateTimeDS, and a double returns a boxed double. There is no try block: an unknown type,
		/// a missing row or a driver error all reach the caller as exceptions.
		/// </summary>
		public static object GetData(StorageModel model, int idCell)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Object result;
            using(FbCommand command = model.Connection.CreateCommand())
            {
                string commandText = "SELECT \"TYPE\", \"DATA\", \"CRYPTED\" FROM \"DATAS\" inner join \"CELLS\" on CELLS.ID_DATA=DATAS.ID where CELLS.ID=?";
                    
                // The join goes from the cell id to its DATAS row. Only the first row matters,
                // because the loop body always returns or throws.
                using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, idCell))
                {
                    while(reader.Read())
                    {
                        DataType type = (DataType)((int)reader["TYPE"]);
                        DataCryptType cryptType = (DataCryptType)((int)reader["CRYPTED"]);

                        byte[] rawData = (byte[])reader["DATA"];
                        // Decryption happens before the type switch, so every branch below works
                        // on plain bytes.
                        byte[] data = DecryptData(model, rawData, cryptType);

                        switch(type)
                        {
                            case DataType.kSHA:
                            case DataType.kNumber:
                            case DataType.kjSHA: // jSHA2-512 - точно такой же как и SHA-512, только в кэш добавили timestamp и client.sl
                                result = data;
                                break;
                            case DataType.kString:
                            case DataType.kUnicodeString:
                            case DataType.kAnsiString:
                                // All three string types are decoded with Encoding.Unicode, that
                                // is UTF-16 little-endian, two bytes per character. For example,
                                // the 4 bytes 41 00 42 00 decode to "AB".
                                result = Encoding.Unicode.GetString(data);
                                break;
                            case DataType.kTimestamp:
                                DateTimeContainer time;
                                // A timestamp block holds nine 32-bit little-endian integers in
                                // fixed order: year, month, day, hour, minute, second,
                                // millisecond, timezone and isNull. That makes 36 bytes; for
                                // example, bytes 8 to 11 are the day. A shorter block makes
                                // ReadInt32 throw EndOfStreamException.
                                using(BinaryReader br = new BinaryReader(new MemoryStream(data)))
                                {
                                    time.year = br.ReadInt32();
                                    time.month = br.ReadInt32();
                                    time.day = br.ReadInt32();
                                    time.hour = br.ReadInt32();
                                    time.minute = br.ReadInt32();
                                    time.second = br.ReadInt32();
                                    time.millisecond = br.ReadInt32();
                                    time.timezone = br.ReadInt32();
                                    time.isNull = br.ReadInt32(); 
                                }
                                result = new DateTimeDS(time);
                                break;
                            case DataType.kNumberDouble:
                                // A double block is read as one 8-byte little-endian IEEE value.
                                // Any bytes after the first eight are ignored.
                                using(BinaryReader br = new BinaryReader(new MemoryStream(data)))
                                {
                                    result = br.ReadDouble();
                                }
                                break;
                            default:
                                // A type outside the cases above stops the read with a plain
                                // Exception instead of returning the raw bytes.
                                throw new Exception("No type");
                        }    
                        return result;
                    }
                    // This line is reached only when the join returns no row, that is, when the
                    // cell id is unknown or the cell has no data block.
                    throw new Exception("Data with spec cell id was not found");
                }
            }
        }

        /// <summary>
        /// Returns the DATAS ids of a binary as the selectable procedure GET_DATAS_IDS emits them.
        /// The list is empty when there are none, and it is also emptied when an error was
        /// reported, so a caller cannot tell these two cases apart from the list alone.
        /// </summary>
        public static List<int> GetDataIds(StorageModel model, int idBinary)
        {
            List<int> result = new List<int>();

            if(model.Connection == null)
                throw new ArgumentNullException();

            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // The value is bound by the name "@ID_BINARY" while the SQL uses a positional "?".
                // ExecuteProcedure adds it as the only parameter of this command.
                parameters.Add("@ID_BINARY", idBinary);
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteProcedure(command, model.Connection, "SELECT * FROM GET_DATAS_IDS(?)", parameters))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID"];
                            result.Add(id);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetDataIds Exception> Message: " + ex.Message);
                result.Clear();
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetDataIds Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetDataIds Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetDataIds Exception> SQLSTATE: " + ex.SQLSTATE);

                result.Clear();
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return result;
        }

        /// <summary>
        /// Returns the ids of all DATAS rows that match a raw SQL condition. The condition text is
        /// pasted after WHERE as it is, and a null or empty condition selects every row. Errors are
        /// logged and rethrown, because there is no StorageModel here to report them to.
        /// </summary>
        public static List<int> GetDataIds(FbConnection connection, string condition)
        {
            if(connection == null)
                throw new ArgumentNullException();

            List<int> result = new List<int>();

            try
            {
                using(FbCommand command = connection.CreateCommand())
                {
                    StringBuilder builder = new StringBuilder("SELECT \"ID\" FROM \"DATAS\"");
                    // The same three-way pattern (base SELECT, then " WHERE " and the condition
                    // only when one is given) recurs in GetDataArray, GetData and GetRawData. The
                    // condition must be a complete SQL predicate such as "id=42".
                    if(!string.IsNullOrEmpty(condition))
                    {
                        builder.Append(" WHERE ");
                        builder.Append(condition);
                    }
                    // Null is passed as the positional value because ExecuteQuery always adds one
                    // parameter, even when the text contains no placeholder.
                    using(FbDataReader reader = ExecuteQuery(command, connection, builder.ToString(), null))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID"];
                            result.Add(id);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetDataIds Exception> Message: " + ex.Message);
                // A ModelException here comes from ExecuteQuery wrapping a driver error. It is
                // logged and rethrown with throw, which keeps the original stack trace.
                throw;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetDataIds Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetDataIds Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetDataIds Exception> SQLSTATE: " + ex.SQLSTATE);
                
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns the ids of the ATTACHMENT_DATA blocks of one attachment in SEQUENCE_NUMBER
        /// order, so reading them in list order gives the blocks in stored order. The list is
        /// emptied when an error is reported.
        /// </summary>
        public static List<int> GetAttachmentDataIds(StorageModel model, int idAttachment)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            List<int> result = new List<int>();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT \"ID\" FROM \"ATTACHMENT_DATA\" WHERE ID_ATTACHMENT=? ORDER BY \"SEQUENCE_NUMBER\"", idAttachment))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID"];
                            result.Add(id);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetAttachmentDataIds Exception> Message: " + ex.Message);
                result.Clear();
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetAttachmentDataIds Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetAttachmentDataIds Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetAttachmentDataIds Exception> SQLSTATE: " + ex.SQLSTATE);

                result.Clear();
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return result;
        }

        /// <summary>
        /// Turns a DATAS id into the condition text for the string overload. For example, idData 42
        /// gives "id=42", and the query becomes SELECT ... FROM "DATAS" WHERE id=42.
        /// </summary>
        public static byte[] GetDataArray(StorageModel model, int idData)
        {
            StringBuilder builder = new StringBuilder("id=");
            builder.Append(Convert.ToString(idData));
            return GetDataArray(model, builder.ToString());
        }

        /// <summary>
        /// Returns the decrypted content of the first DATAS row that matches condition, decrypted
        /// according to model.Creator. When no row matches, a plain Exception is thrown and passes
        /// through the catch blocks, which handle only ModelException and FbException.
        /// </summary>
        public static byte[] GetDataArray(StorageModel model, string condition)
        {
            if(model.Connection == null)
                throw new Exception("Data with spec condition was not found");    

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    StringBuilder builder = new StringBuilder("SELECT \"DATA\", \"TYPE\", \"CRYPTED\" FROM \"DATAS\"");
                    if(!string.IsNullOrEmpty(condition))
                    {
                        builder.Append(" WHERE ");
                        builder.Append(condition);
                    }
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, builder.ToString(), null))
                    {
                        // The loop body returns on the first row, so any further matching rows are
                        // never read. The TYPE column is read here but does not affect the result.
                        while(reader.Read())
                        {
                            byte[] rawData = (byte[])reader["DATA"];
                            DataType type = (DataType)((int)reader["TYPE"]);
                            DataCryptType cryptType = (DataCryptType)reader["CRYPTED"];             
                            
                            return DecryptData(model, rawData, cryptType);
                        }                        
                    }

                    // This throw runs only after the reader has been disposed without returning,
                    // that is, when the condition matched nothing.
                    throw new Exception("Data with spec condition was not found");
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetDataArray Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetDataArray Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetDataArray Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetDataArray Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            // Reached only after a ModelException or FbException has been reported to the model.
            // The caller then gets an empty array instead of an exception.
            return new byte[0]; // Не должны добираться сюды
        }

        /// <summary>
        /// Reads the first DATAS row that matches condition. It returns the decrypted bytes, the
        /// crypt type and the raw integer TYPE through out parameters. Driver errors and a missing
        /// row are both thrown to the caller.
        /// </summary>
        public static void GetData(FbConnection connection, string condition, out byte[] data,
            out DataCryptType encryptType, out int dataType)
        {
            if(connection == null)
                throw new ArgumentNullException();

            try
            {
                using(FbCommand command = connection.CreateCommand())
                {
                    StringBuilder builder = new StringBuilder("SELECT \"DATA\", \"TYPE\", \"CRYPTED\" FROM \"DATAS\"");
                    if(!string.IsNullOrEmpty(condition))
                    {
                        builder.Append(" WHERE ");
                        builder.Append(condition);
                    }
                    using(FbDataReader reader = ExecuteQuery(command, connection, builder.ToString(), null))
                    {
                        if(reader.Read())
                        {
                            byte[] rawData = (byte[])reader["DATA"];
                            dataType = (int)(reader["TYPE"]);
                            encryptType = (DataCryptType)(reader["CRYPTED"]);
                            // ServiceEnum.Firebird is passed as the creator because no
                            // StorageModel is available. For Crypt_Full_Final_Old data this makes
                            // DecryptData switch the Cryptor service for the call, whatever
                            // product wrote the case.
                            data = DecryptData(ServiceEnum.Firebird, rawData, encryptType);
                            return;
                        }
                    }
                    // The out parameters are not assigned on this path. That is allowed only
                    // because the method leaves by throwing.
                    throw new Exception("Data with specified condition was not found");
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetData Exception> Message: " + ex.Message);
                throw;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetData Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetData Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetData Exception> SQLSTATE: " + ex.SQLSTATE);
                
                throw;
            }
        }

        /// <summary>
        /// Returns the DATAS id of the first row that matches condition, together with its bytes,
        /// crypt type and TYPE exactly as stored, without decryption. When nothing matches it
        /// returns -1 with an empty array, Crypt_None and 0 instead of throwing. Errors are
        /// rethrown.
        /// </summary>
        public static int GetRawData(FbConnection connection, string condition, out byte[] data,
            out DataCryptType encryptType, out int dataType)
        {
            if(connection == null)
                throw new ArgumentNullException();

            try
            {
                using(FbCommand command = connection.CreateCommand())
                {
                    StringBuilder builder = new StringBuilder("SELECT ID, \"DATA\", \"TYPE\", \"CRYPTED\" FROM \"DATAS\"");
                    if(!string.IsNullOrEmpty(condition))
                    {
                        builder.Append(" WHERE ");
                        builder.Append(condition);
                    }
                    using(FbDataReader reader = ExecuteQuery(command, connection, builder.ToString(), null))
                    {
                        if(reader.Read())
                        {
                            int id = (int)(reader["ID"]);
                            // The DATA column is returned as stored. Callers that need plain
                            // content must call DecryptData themselves, using the crypt type
                            // returned next to it.
                            data = (byte[])reader["DATA"];
                            dataType = (int)(reader["TYPE"]);
                            encryptType = (DataCryptType)(reader["CRYPTED"]);                            
                            return id;
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetRawData Exception> Message: " + ex.Message);
                throw;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetRawData Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetRawData Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetRawData Exception> SQLSTATE: " + ex.SQLSTATE);
                
                throw;
            }

            // The out parameters are set on the no-row path so that the method can return
            // normally. The value -1 is the caller's sign that nothing matched.
            data = new byte[0];
            encryptType = DataCryptType.Crypt_None;
            dataType = 0;
            return -1;
        }

        /// <summary>
        /// Returns the decrypted content of one ATTACHMENT_DATA block by its id. A missing id
        /// throws a plain Exception, which these catch blocks do not handle, while reported driver
        /// or model errors lead to an empty array.
        /// </summary>
        public static byte[] GetAttachmentDataArray(StorageModel model, int idData)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT \"DATA\", \"TYPE\", \"CRYPTED\" FROM \"ATTACHMENT_DATA\" WHERE id=?", idData))
                    {
                        while(reader.Read())
                        {
                            byte[] rawData = (byte[])reader["DATA"];
                            DataType type = (DataType)((int)reader["TYPE"]);
                            DataCryptType cryptType = (DataCryptType)reader["CRYPTED"];
                            return DecryptData(model, rawData, cryptType);
                        }
                        // The throw sits inside the reader's using block but after the loop, so it
                        // runs only when the id matched no row.
                        throw new Exception("Data with spec id was not found");
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetAttachmentDataArray Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetAttachmentDataArray Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetAttachmentDataArray Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetAttachmentDataArray Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return new byte[0]; // Не должны добираться сюды
        }

        ///
        /// Вернет список dataId, указывающих на data-блоки из sorter_data
        ///
        public static List<int> GetSorterItemDataIds(StorageModel model, int idSorterItem)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            List<int> result = new List<int>();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    // Ordering by SEQUENCE_NUMBER keeps the ids in the order in which the blocks
                    // of the sorter item were stored. Reading them in list order gives back the
                    // original byte order of its content.
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT \"ID\" FROM \"SORTER_DATA\" WHERE ID_SORTER_ITEM=? ORDER BY \"SEQUENCE_NUMBER\"", idSorterItem))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID"];
                            result.Add(id);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetSorterItemDataIds Exception> Message: " + ex.Message);
                result.Clear();
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetSorterItemDataIds Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetSorterItemDataIds Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetSorterItemDataIds Exception> SQLSTATE: " + ex.SQLSTATE);

                result.Clear();
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return result;
        }

        /// <summary>
        /// Loads the sorter items and leaves only the top-level ones in result. Items whose parent
        /// is found among the rows already read are linked to it and then removed from the list. It
        /// returns without touching result when the procedure GET_SORTER_ITEMS does not exist in
        /// this database, and it clears result after a reported error.
        /// </summary>
        public static void GetSorterItems(StorageModel model, ref List<NodeLink> result)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            // Checking the catalog first lets a database without this procedure yield an empty
            // sorter instead of an error.
            if (!IsProcedureExist(model, "GET_SORTER_ITEMS"))
                return;

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    string commandText = "SELECT ID, ID_DSITEM, CATEGORY_ID, NAME, THUMBNAIL_NAME, \"OFFSET\", \"LENGTH\", ID_PARENT FROM GET_SORTER_ITEMS";
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID"];
                            int dsItemID = (int)reader["ID_DSITEM"];
                            CategoryType categoryType = (CategoryType)((int)reader["CATEGORY_ID"]);
                            // OFFSET and LENGTH are read as signed 64-bit values and converted to
                            // unsigned. Negative values wrap, for example -1 becomes
                            // 18446744073709551615, while values of 0 or more stay the same.
                            UInt64 offset = (UInt64)((Int64)reader["OFFSET"]);
                            UInt64 length = (UInt64)((Int64)reader["LENGTH"]);
                            string name = (string)reader["NAME"];
                            string thumbnailName = (string)reader["THUMBNAIL_NAME"];

                            object parentIdObj = reader["ID_PARENT"];
                            NodeLink nodeLinkParent = null;
                            // The parent is looked up only among the links already in result. A
                            // parent row that comes after its child is not found, so that child
                            // keeps a null parent and stays in the top-level list. Each lookup
                            // walks the list, so the cost grows with the square of the row count.
                            if(!(parentIdObj is System.DBNull)) // Не всегда указывается parentID
                            {
                                int parentId = (int)parentIdObj;
                                foreach(NodeLink link in result)
                                {
                                    if(parentId == link.ID)
                                    {
                                        nodeLinkParent = link;
                                        break;
                                    }
                                }
                            }

                            DetectInfo detectInfo = new DetectInfo(dsItemID, categoryType, offset, length);
                            NodeLink nodeLink = new NodeLink(id, nodeLinkParent, name, detectInfo, thumbnailName, model);
                            result.Add(nodeLink);
                        }

                        // Удаляем nodelink'и, у которых есть родители
                        List<NodeLink> markedLinks = new List<NodeLink>();
                        // The links with a parent are first collected into markedLinks and only
                        // then removed. Removing from result while a foreach runs over it would
                        // throw InvalidOperationException.
                        foreach(NodeLink link in result)
                        {
                            if(link.Parent != null)
                                markedLinks.Add(link);
                        }

                        foreach(NodeLink link in markedLinks)
                        {
                            result.Remove(link);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetSorterItems Exception> Message: " + ex.Message);
                // The list is cleared before the error is reported, so the caller never sees a
                // partly linked set of items.
                result.Clear();
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetSorterItems Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetSorterItems Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetSorterItems Exception> SQLSTATE: " + ex.SQLSTATE);

                result.Clear();
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Returns the ID of the first top-level sorter item whose ThumbnailName equals
        /// thumbnailName, or -1 when none matches. It reloads all sorter items on every call
        /// through GetSorterItems, so child items, which that method removes, are never matched.
        /// </summary>
        public static int GetSorterBinaryID(StorageModel model, string thumbnailName)
        {
            int result = -1;
            List<NodeLink> tempNodeLinkCollection = new List<NodeLink>();
            GetSorterItems(model, ref tempNodeLinkCollection);

            foreach(NodeLink nodeLink in tempNodeLinkCollection)
            {
                if(nodeLink.ThumbnailName == thumbnailName)
                {
                    result = nodeLink.ID;
                    break;
                }
            }

            return result;
        }
        /// <summary>
        /// Adds a sorter item for a tree node in a category through the procedure
        /// INSERT_SORTER_ITEM and returns the new id. The procedure's result must come back as
        /// Int32. Any other value, including null or DBNull, raises InvalidCastException, and
        /// driver errors pass through unchanged.
        /// </summary>
        public static int AddSorterItem(StorageModel model, NodeLink nodeLink, Category category)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_DSITEM", nodeLink.TreeNode.ID);
            parameters.Add("@ID_CATEGORY", category.ID);
            parameters.Add("@NAME", nodeLink.Title);
            parameters.Add("@THUMBNAIL_NAME", nodeLink.ThumbnailName);
            
            // Without DetectInfo the item is stored with offset 0 and length 0. Otherwise the
            // StreamLocation offset and length are stored as they are.
            if(nodeLink.DetectInfo == null) 
            {
                parameters.Add("@OFFSET", 0);
                parameters.Add("@LENGTH", 0);
            }
            else
            {
                parameters.Add("@OFFSET", nodeLink.DetectInfo.StreamLocation.offset);
                parameters.Add("@LENGTH", nodeLink.DetectInfo.StreamLocation.length);
            }

            // The parent is always stored as NULL here. GetSorterItems treats such rows as
            // top-level items.
            parameters.Add("@ID_PARENT", null);
            
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_SORTER_ITEM", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД                
        }

        /// <summary>
        /// Adds a category through the procedure INSERT_SORTER_CATEGORY, storing its CategoryType
        /// as an integer together with its name. It returns the new id, or throws
        /// InvalidCastException when the result is not Int32.
        /// </summary>
        public static int AddSorterCategory(StorageModel model, Category category)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@CATEGORY_ID", (int)category.CategoryType);
            parameters.Add("@NAME", category.Name);
            
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_SORTER_CATEGORY", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Returns every row of SORTER_CATEGORIES as a Category attached to
        /// model.Components.Sorter. The list is empty when the procedure GET_SORTER_ITEMS is
        /// absent, and it is emptied after a reported error.
        /// </summary>
        public static List<Category> GetSorterCategories(StorageModel model)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            List<Category> result = new List<Category>();

            // This uses the same catalog check as GetSorterItems, so categories and items are both
            // skipped for a database that lacks the procedure GET_SORTER_ITEMS.
            if (!IsProcedureExist(model, "GET_SORTER_ITEMS"))
                return result;

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    string commandText = "SELECT ID, CATEGORY_ID, NAME FROM SORTER_CATEGORIES";
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                    {
                        while(reader.Read())
                        {                            
                            string name = (string)reader["NAME"];
                            CategoryType categoryType = (CategoryType)((int)reader["CATEGORY_ID"]);

                            // The Category is built from its type and name, and its database ID is
                            // set afterwards, because the constructor used here does not take one.
                            Category category = new Category(categoryType, name, model.Components.Sorter);
                            category.ID = (int)reader["ID"];
                            result.Add(category);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetSorterCategories Exception> Message: " + ex.Message);
                result.Clear();
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetSorterCategories Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetSorterCategories Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetSorterCategories Exception> SQLSTATE: " + ex.SQLSTATE);

                result.Clear();
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }

            return result;
        }

        /// <summary>
        /// Empties both sorter tables, categories first and then items. Each DELETE runs on its own
        /// command. There is no try block, so a failure surfaces as the ModelException raised by
        /// ExecuteQuery, and a failure in the second DELETE leaves the first already executed.
        /// </summary>
        public static void ClearSorter(StorageModel model)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            using(FbCommand command = model.Connection.CreateCommand())
            {
                // A DELETE is run through ExecuteQuery, which opens a reader. The statement runs
                // when the reader is created, and the single Read call is made before the reader
                // is disposed.
                string commandText = "DELETE FROM SORTER_CATEGORIES";
                using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                {
                    reader.Read();
                }
            }

            using(FbCommand command = model.Connection.CreateCommand())
            {
                string commandText = "DELETE FROM SORTER_ITEMS";
                using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Returns the decrypted content of one SORTER_DATA block by its id. If the id matches no
        /// row, the loop body never runs and the method falls through to the empty array without
        /// reporting anything.
        /// </summary>
        public static byte[] GetSorterItemDataArray(StorageModel model, int idData)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT \"DATA\", \"TYPE\", \"CRYPTED\" FROM \"SORTER_DATA\" WHERE id=?", idData))
                    {
                        while(reader.Read())
                        {
                            byte[] rawData = (byte[])reader["DATA"];
                            DataType type = (DataType)((int)reader["TYPE"]);
                            DataCryptType cryptType = (DataCryptType)reader["CRYPTED"];
                            return DecryptData(model, rawData, cryptType);
                        }
                    }                        
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetSorterItemDataArray Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetSorterItemDataArray Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetSorterItemDataArray Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetSorterItemDataArray Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            // An empty array comes back both after a reported error and when the id is unknown.
            // Callers cannot tell the two apart from the return value.
            return new byte[0]; // Не должны добираться сюды
        }
        
        /// <summary>
        /// Inserts a DSITEMS row through the procedure INSERT_DSITEM and returns its new id. A
        /// parentId of 0 stores NULL as the parent, which is how GetChildren later finds root
        /// items. Every new item starts Unchecked.
        /// </summary>
        public static int AddTreeItem(StorageModel model, int parentId, string name, IconType iconType, Meaning nodeMeaning, DataType type)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // This is the same 0-to-NULL mapping as in GetChildren. Keeping the two in step is
            // what lets an item added under the root show up when the root's children are listed.
            Object objParentId = null;
            if(parentId != 0)
                objParentId = parentId;

            parameters.Add("@ID_PARENT", objParentId);
            parameters.Add("@NAME", name);
            parameters.Add("@ICON", (int)iconType);
            parameters.Add("@MEANING", (int)nodeMeaning);
            parameters.Add("@DATATYPE", (int)type);
            parameters.Add("@CHECK_STATE", (int)CheckState.Unchecked);
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_DSITEM", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Stores the internal info of a tree node through the procedure INSERT_INTERNALINFO. A
        /// null internalInfo does nothing, and no row is written. The procedure's result is not
        /// checked.
        /// </summary>
        public static void SetInternalInfo(StorageModel model, int id, InternalInfo internalInfo)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            if(internalInfo == null)
                return;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_DSITEM", id);
            parameters.Add("@BINARYSIZE", internalInfo.BinarySize);
            parameters.Add("@CONT_ACQ_INFO", internalInfo.ContAcqInfo);
            // The flag is stored as 1 or 0. GetInternalInfo reads only the value 1 as true.
            parameters.Add("@IS_FULL_ACQUIRED", internalInfo.FullAcquired ? 1 : 0);
            parameters.Add("@FEATURE_NAME", internalInfo.FeatureName);
            parameters.Add("@PLUGIN_ID", internalInfo.PluginId);

            ExecuteProcedureScalar(model.Connection, "INSERT_INTERNALINFO", parameters);            
        }

        /// <summary>
        /// Returns null when the node has no INTERNALINFO row. A NULL CONT_ACQ_INFO becomes a null
        /// array, a NULL BINARYSIZE leaves the default size.
        /// </summary>
        public static InternalInfo GetInternalInfo(StorageModel model, TreeItem node)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            InternalInfo result = null;

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection,
                        "SELECT BINARYSIZE, CONT_ACQ_INFO, IS_FULL_ACQUIRED, FEATURE_NAME, PLUGIN_ID FROM \"INTERNALINFO\" WHERE ID_DSITEM=?", node.ID))
                    {
                        if(reader.Read())
                        {
                            // The plugin id is read first because InternalInfo's constructor takes
                            // it. The other fields are set on the new object afterwards.
                            PluginIdEnum id = (PluginIdEnum)((int)reader["PLUGIN_ID"]);
                            result = new InternalInfo(id);
                            int isFullAcquired = (int)reader["IS_FULL_ACQUIRED"];
                            // Only the stored value 1 means fully acquired. Any other integer, for
                            // example 2, reads as false.
                            result.FullAcquired = (isFullAcquired==1) ? true : false;
                            result.FeatureName = (string)reader["FEATURE_NAME"];
                            Object val = reader["CONT_ACQ_INFO"];
                            result.ContAcqInfo = (val is System.DBNull) ? null : (byte[])val;
                            Object size = reader["BINARYSIZE"];
                            // BINARYSIZE goes through Convert.ToUInt64, so any numeric column type
                            // is accepted. A negative stored value makes Convert throw
                            // OverflowException, which these catch blocks do not handle.
                            if(!(size is System.DBNull)) result.BinarySize = Convert.ToUInt64(size);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetInternalInfo Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetInternalInfo Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetInternalInfo Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetInternalInfo Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return result;
        }

        /// <summary>
        /// Returns the DSITEMS id of every INTERNALINFO row in database order. The list is emptied
        /// after a reported error, so an empty list means either no rows or a failure.
        /// </summary>
        public static List<int> GetInternalInfoList(StorageModel model)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            List<int> result = new List<int>();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT ID_DSITEM FROM INTERNALINFO", null))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID_DSITEM"];
                            result.Add(id);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetInternalInfoList Exception> Message: " + ex.Message);
                result.Clear();
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetInternalInfoList Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetInternalInfoList Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetInternalInfoList Exception> SQLSTATE: " + ex.SQLSTATE);

                result.Clear();
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return result;
        }

        /// <summary>
        /// Renames a tree item. The new name is bound as the positional parameter, while the
        /// numeric id is written into the SQL text as decimal digits.
        /// </summary>
        public static void SetTreeNodeName(StorageModel model, int id, string name)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            // Convert.ToString of an int gives only digits and an optional minus sign, so the
            // WHERE clause is always a plain number comparison, for example DSITEMS.ID=17.
            string commandText = "UPDATE \"DSITEMS\" SET NAME=? WHERE DSITEMS.ID=" + Convert.ToString(id);
                using(FbCommand command = model.Connection.CreateCommand())
            {
                using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, name))
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Links two existing property cells, a name and a value, to a tree item through the
        /// procedure INSERT_PROPERTY and returns the new property id. The cells must already exist,
        /// for example from AddPropertyCell. A non-Int32 result throws InvalidCastException.
        /// </summary>
        public static int AddProperty(StorageModel model, int idDsItem, int idCell_Name, int idCell_Value)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_DSITEM", idDsItem);
            parameters.Add("@ID_CELL_NAME", idCell_Name);
            parameters.Add("@ID_CELL_VALUE", idCell_Value);
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_PROPERTY", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Creates the GRIDS row of a tree item through the procedure INSERT_GRID and returns the
        /// grid id. Later calls such as AddRow, AddColumn and GetRows use this grid id, not the
        /// DSITEMS id.
        /// </summary>
        public static int AddGrid(StorageModel model, int idDsItem)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_DSITEM", idDsItem);
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_GRID", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Adds a row to a grid through the procedure INSERT_ROW. New rows start Unchecked. Returns
        /// the row id, which AddCell and GetCells later use.
        /// </summary>
        public static int AddRow(StorageModel model, int gridId)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_GRID", gridId);
            parameters.Add("@CHECK_STATE", (int)CheckState.Unchecked);
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_ROW", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Adds a column to a grid whose header is an existing property cell, through the procedure
        /// INSERT_COLUMN, and returns the column id. The ColumnType value is passed as the enum
        /// itself, not cast to int as the other enum arguments in this file are.
        /// </summary>
        public static int AddColumn(StorageModel model, int gridId, int idPropertyCell, ColumnType type)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_GRID", gridId);
            parameters.Add("@ID_PROPERTY_CELL", idPropertyCell);
            parameters.Add("@COLUMN_TYPE", type);
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_COLUMN", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }
        
        /// <summary>
        /// Encrypts data with the requested crypt type and stores it as a DATAS block of a binary
        /// through the procedure INSERT_RAW_DATA. Returns the block id. The stored crypt type is
        /// what later readers pass to DecryptData, so writing and reading agree on the algorithm.
        /// </summary>
        public static int AddData(StorageModel model, int binaryId, DataType dataType, byte[] data, DataCryptType encryptType)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();
                
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_BINARY", binaryId);
            parameters.Add("@TYPE", (int)dataType);
            // Encryption happens before the call. EncryptData throws NotImplementedException for
            // crypt types it cannot produce, so nothing is written for those.
            parameters.Add("@DATA", EncryptData(data, encryptType));
            // The crypt type is stored as its integer value next to the bytes. Every read path in
            // this file casts it back to DataCryptType to choose the decryption branch.
            parameters.Add("@IS_CRYPTED", (int)encryptType);

            object result = ExecuteProcedureScalar(model.Connection, "INSERT_RAW_DATA", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }        

        /// <summary>
        /// Same flow as AddData, but the encrypted block goes to ATTACHMENT_DATA through the
        /// procedure INSERT_ATTACHMENT_DATA and is keyed by the attachment id.
        /// </summary>
        public static int AddAttachmentData(StorageModel model, int attachmentID, DataType dataType, byte[] data, DataCryptType encryptType)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();
                
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_ATTACHMENT", attachmentID);
            parameters.Add("@TYPE", (int)dataType);
            parameters.Add("@DATA", EncryptData(data, encryptType));
            parameters.Add("@IS_CRYPTED", (int)encryptType);

            object result = ExecuteProcedureScalar(model.Connection, "INSERT_ATTACHMENT_DATA", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Same flow as AddData, but the encrypted block goes to SORTER_DATA through the procedure
        /// INSERT_SORTER_DATA and is keyed by the sorter item id.
        /// </summary>
        public static int AddSorterItemData(StorageModel model, int sorterItemID, DataType dataType, byte[] data, DataCryptType encryptType)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();
                
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_SORTER_ITEM", sorterItemID);
            parameters.Add("@TYPE", (int)dataType);
            parameters.Add("@DATA", EncryptData(data, encryptType));
            parameters.Add("@IS_CRYPTED", (int)encryptType);

            object result = ExecuteProcedureScalar(model.Connection, "INSERT_SORTER_DATA", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Replaces the type, bytes and crypt type of one DATAS row, encrypting the new bytes
        /// first. The id is written into the SQL as decimal digits, and the three values are bound
        /// as parameters. Errors are not caught here.
        /// </summary>
        public static void UpdateData(FbConnection connection, int id, DataType dataType, byte[] data, DataCryptType encryptType)
        {
            if(connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@TYPE", (int)dataType);
            parameters.Add("@DATA", EncryptData(data, encryptType));
            parameters.Add("@CRYPTED", (int)encryptType);

            using(FbCommand command = connection.CreateCommand())
            {
                // The parameters were added in the order TYPE, DATA, CRYPTED, which matches the
                // order of the three "?" placeholders in the SET clause.
                using(FbDataReader reader = ExecuteProcedure(command, connection, 
                    "UPDATE DATAS SET TYPE=?, DATA=?, CRYPTED=? WHERE ID=" + Convert.ToString(id), parameters))
                {
                    reader.Read();
                }
            }
        }
        
        /// <summary>
        /// Creates a CELLS row that ties a row, a column and an existing data block together,
        /// through the procedure INSERT_CELL, and returns the cell id. GetCells later reads cells
        /// back by row and orders them by the column's sequence number.
        /// </summary>
        public static int AddCell(StorageModel model, int colId, int rowId, int dataId)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_ROW", rowId);
            parameters.Add("@ID_COLUMN", colId);
            parameters.Add("@ID_DATA", dataId);
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_CELL", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        } 

        /// <summary>
        /// Wraps an existing DATAS block in a PROPERTY_CELLS row through the procedure
        /// INSERT_PROPERTY_CELL and returns its id, which AddProperty, AddColumn and the
        /// property-row methods refer to.
        /// </summary>
        public static int AddPropertyCell(StorageModel model, int dataId)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_DATA", dataId);
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_PROPERTY_CELL", parameters);            
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Creates the BINARIES row of a tree item through the procedure INSERT_BINARY and returns
        /// the binary id. AddData stores the item's data blocks under this id.
        /// </summary>
        public static int AddBinary(StorageModel model, int idDsItem)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_DSITEM", idDsItem);
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_BINARY", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }
        /// <summary>
        /// Links an attachment to an existing data block through the procedure
        /// INSERT_ATTACHMENT_BINARY and returns the new id. A non-Int32 result throws
        /// InvalidCastException.
        /// </summary>
        public static int AddAttachmentBinary(StorageModel model, int idAttachment, int idData)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_ATTACHMENT", idAttachment);
            parameters.Add("@ID_DATA", idData);
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_ATTACHMENT_BINARY", parameters);            
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Calls the procedure CLEAN_BINARY for one binary id. The result is ignored and errors are
        /// not caught.
        /// </summary>
        public static void CleanBinary(StorageModel model, int idBinary)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_BINARY", idBinary);
            ExecuteProcedureScalar(model.Connection, "CLEAN_BINARY", parameters);
        }

        /// <summary>
        /// Inserts a bookmark through the procedure INSERT_BOOKMARK and returns its id. The row id
        /// is taken from bookmark.RowID, while the tree item id comes from the idDSItem argument.
        /// The selection bounds, title and description come from the bookmark.
        /// </summary>
        public static int AddBookmark(StorageModel model, int idRow, int idDSItem, Data.Firebird.Bookmark bookmark)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_ROW", bookmark.RowID);
            parameters.Add("@ID_DSITEM", idDSItem);
            parameters.Add("@SELECTION_BEG", bookmark.Selection.Start);
            parameters.Add("@SELECTION_END", bookmark.Selection.End);
            parameters.Add("@NAME", bookmark.Title);
            parameters.Add("@DESCRIPTION", bookmark.Description);
            
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_BOOKMARK", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Writes a bookmark's selection, title and description back through the procedure
        /// UPDATE_BOOKMARK, keyed by bookmark.ID. The procedure's result is not checked.
        /// </summary>
        public static void UpdateBookmark(StorageModel model, Data.Firebird.Bookmark bookmark)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@SELECTION_BEGIN", bookmark.Selection.Start);
            parameters.Add("@SELECTION_END", bookmark.Selection.End);
            parameters.Add("@NAME", bookmark.Title);
            parameters.Add("@DESCRIPTION", bookmark.Description);
            parameters.Add("@ID_BOOKMARK", bookmark.ID);
            
            ExecuteProcedureScalar(model.Connection, "UPDATE_BOOKMARK", parameters);
        }

        /// <summary>
        /// Updates only the DESCRIPTION of an attachment. The description is bound as a parameter,
        /// and the id is written into the SQL as decimal digits.
        /// </summary>
        public static void UpdateAttachment(StorageModel model, Data.Firebird.Attachment attachment)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            using(FbCommand command = model.Connection.CreateCommand())
            {
                string idStr = Convert.ToString(attachment.ID);
                using(FbDataReader reader = ExecuteQuery(command, model.Connection, "UPDATE ATTACHMENTS SET DESCRIPTION=? WHERE ID=" + idStr, attachment.Description))
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Removes a bookmark by its id through the procedure REMOVE_BOOKMARK. Errors from the
        /// driver reach the caller unchanged.
        /// </summary>
        public static void DeleteBookmark(StorageModel model, Data.Firebird.Bookmark bookmark)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@BOOKMARK_ID", bookmark.ID);
            ExecuteProcedureScalar(model.Connection, "REMOVE_BOOKMARK", parameters);
        }

        /// <summary>
        /// Inserts an attachment with its full file name and description through the procedure
        /// INSERT_ATTACHMENT and returns its id. The content blocks are added separately through
        /// AddAttachmentData.
        /// </summary>
        public static int AddAttachment(StorageModel model, Data.Firebird.Attachment attachment)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@FILENAME", attachment.FullFileName);
            parameters.Add("@DESCRIPTION", attachment.Description);
            
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_ATTACHMENT", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Deletes an ATTACHMENTS row by id with a direct DELETE statement. There is no try block,
        /// so a failure surfaces as ModelException from ExecuteQuery.
        /// </summary>
        public static void DeleteAttachment(StorageModel model, Data.Firebird.Attachment attachment)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            using(FbCommand command = model.Connection.CreateCommand())
            {
                using(FbDataReader reader = ExecuteQuery(command, model.Connection, "DELETE FROM ATTACHMENTS WHERE ID=?", attachment.ID))
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Stores a bookmark's property cells through the procedure INSERT_BOOKMARK_PROPERTIES. The
        /// meaning of each pair comes only from its position in the enumeration of property: short
        /// description, detailed description, file name, path, text, added time, edited time. Pairs
        /// after the seventh are ignored, and fewer pairs leave the later parameters absent.
        /// </summary>
        public static int AddBookmarkProperty(StorageModel model, int bookmarkID, BookmarkProperty property)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_BOOKMARK", bookmarkID);

            // counter is the zero-based position of the pair. For example, the third pair (counter
            // 2) supplies the two FILENAME parameters, the key's ID for the name cell and the
            // value's ID for the content cell.
            int counter=0;
            foreach(KeyValuePair<PropertyCell, PropertyCell> item in property)
            {
                switch(counter)
                {
                    case 0:
                        parameters.Add("@ID_CELL_SHORT_DESCRIPTION_NAME", item.Key.ID);
                        parameters.Add("@ID_CELL_SHORT_DESCRIPTION", item.Value.ID);
                        break;

                    case 1:
                        parameters.Add("@ID_CELL_DETAILED_DESCRIPTION_NAME", item.Key.ID);
                        parameters.Add("@ID_CELL_DETAILED_DESCRIPTION", item.Value.ID);
                        break;

                    case 2:
                        parameters.Add("@ID_CELL_FILENAME_NAME", item.Key.ID);
                        parameters.Add("@ID_CELL_FILENAME", item.Value.ID);
                        break;

                    case 3:
                        parameters.Add("@ID_CELL_PATH_NAME", item.Key.ID);
                        parameters.Add("@ID_CELL_PATH", item.Value.ID);
                        break;

                    case 4:
                        parameters.Add("@ID_CELL_TEXT_NAME", item.Key.ID);
                        parameters.Add("@ID_CELL_TEXT", item.Value.ID);
                        break;

                    case 5:
                        parameters.Add("@ID_CELL_ADDED_TIMESTAMP_NAME", item.Key.ID);
                        parameters.Add("@ID_CELL_ADDED_TIMESTAMP", item.Value.ID);
                        break;

                    case 6:
                        parameters.Add("@ID_CELL_EDITED_TIMESTAMP_NAME", item.Key.ID);
                        parameters.Add("@ID_CELL_EDITED_TIMESTAMP", item.Value.ID);
                        break;
                }
                counter++;
            }
            
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_BOOKMARK_PROPERTIES", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Works like AddBookmarkProperty for attachments: the first pair is the full file name and
        /// the second is the file size, and any further pairs are ignored. The stored procedure is
        /// INSERT_ATTACHMENT_PROPERTY.
        /// </summary>
        public static int AddAttachmentProperty(StorageModel model, int attachmentID, AttachmentProperty property)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_ATTACHMENT", attachmentID);

            int counter=0;
            foreach(KeyValuePair<PropertyCell, PropertyCell> item in property)
            {
                switch(counter)
                {
                    case 0:
                        parameters.Add("@ID_CELL_FULLFILENAME_NAME", item.Key.ID);
                        parameters.Add("@ID_CELL_FULLFILENAME", item.Value.ID);
                        break;

                    case 1:
                        parameters.Add("@ID_CELL_FILESIZE_NAME", item.Key.ID);
                        parameters.Add("@ID_CELL_FILESIZE", item.Value.ID);
                        break;
                }
                counter++;
            }
            
            object result = ExecuteProcedureScalar(model.Connection, "INSERT_ATTACHMENT_PROPERTY", parameters);
            if(result is System.Int32)
                return (int)result;
            else
                throw new InvalidCastException(); // Проблемы с БД
        }

        /// <summary>
        /// Loads the BOOKMARK_PROPERTIES row of a bookmark and resolves its fourteen cell ids into
        /// PropertyCell objects, one query each through GetPropertyCell. When the bookmark has no
        /// such row, a plain Exception is thrown and passes through these catch blocks.
        /// </summary>
        public static BookmarkProperty GetBookmarkProperty(StorageModel model, Bookmark bookmark)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            // Все пропертиз должны быть заполнены значениями, иначе команда не сработает верно
            string commandText = "SELECT BOOKMARK_PROPERTIES.ID as B_ID, ID_BOOKMARK,";
            commandText += " ID_CELL_S_DESCRIPTION_NAME, ID_CELL_SHORT_DESCRIPTION,";
            commandText += " ID_CELL_D_DESCRIPTION_NAME, ID_CELL_DETAILED_DESCRIPTION,";
            commandText += " ID_CELL_FILENAME_NAME, ID_CELL_FILENAME,";
            commandText += " ID_CELL_PATH_NAME, ID_CELL_PATH,";
            commandText += " ID_CELL_TEXT_NAME, ID_CELL_TEXT,";
            commandText += " ID_CELL_ADDED_TIMESTAMP_NAME, ID_CELL_ADDED_TIMESTAMP,";
            commandText += " ID_CELL_EDITED_TIMESTAMP_NAME, ID_CELL_EDITED_TIMESTAMP";
            commandText += " FROM BOOKMARK_PROPERTIES WHERE ID_BOOKMARK=?";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, bookmark.ID))
                    {
                        if(reader.Read())
                        {
                            int id = (int)reader["B_ID"];
                            int bookmarkID = (int)reader["ID_BOOKMARK"];
                            int cellShortDescriptionNameID = (int)reader["ID_CELL_S_DESCRIPTION_NAME"];
                            int cellShortDescriptionID = (int)reader["ID_CELL_SHORT_DESCRIPTION"];
                            int cellDetailedDescriptionNameID = (int)reader["ID_CELL_D_DESCRIPTION_NAME"];
                            int cellDetailedDescriptionID = (int)reader["ID_CELL_DETAILED_DESCRIPTION"];
                            int cellFileNameNameID = (int)reader["ID_CELL_FILENAME_NAME"];
                            int cellFileNameID = (int)reader["ID_CELL_FILENAME"];
                            int cellPathNameID = (int)reader["ID_CELL_PATH_NAME"];
                            int cellPathID = (int)reader["ID_CELL_PATH"];
                            int cellTextNameID = (int)reader["ID_CELL_TEXT_NAME"];
                            int cellTextID = (int)reader["ID_CELL_TEXT"];
                            int cellAddedTimestampNameID = (int)reader["ID_CELL_ADDED_TIMESTAMP_NAME"];
                            int cellAddedTimestampID = (int)reader["ID_CELL_ADDED_TIMESTAMP"];
                            int cellEditedTimestampNameID = (int)reader["ID_CELL_EDITED_TIMESTAMP_NAME"];
                            int cellEditedTimestampID = (int)reader["ID_CELL_EDITED_TIMESTAMP"];

                            // Each GetPropertyCell call opens its own command while this reader is
                            // still open. GetPropertyCell rethrows ModelException, so a failure
                            // there is reported by this method's catch block.
                            Data.Firebird.PropertyCell cellShortDescription = GetPropertyCell(model, cellShortDescriptionID);
                            Data.Firebird.PropertyCell cellShortDescriptionName = GetPropertyCell(model, cellShortDescriptionNameID);
                            Data.Firebird.PropertyCell cellDetailedDescription = GetPropertyCell(model, cellDetailedDescriptionID);
                            Data.Firebird.PropertyCell cellDetailedDescriptionName = GetPropertyCell(model, cellDetailedDescriptionNameID);
                            Data.Firebird.PropertyCell cellFileName = GetPropertyCell(model, cellFileNameID);
                            Data.Firebird.PropertyCell cellFileNameName = GetPropertyCell(model, cellFileNameNameID);
                            Data.Firebird.PropertyCell cellPath = GetPropertyCell(model, cellPathID);
                            Data.Firebird.PropertyCell cellPathName = GetPropertyCell(model, cellPathNameID);
                            Data.Firebird.PropertyCell cellText = GetPropertyCell(model, cellTextID);
                            Data.Firebird.PropertyCell cellTextName = GetPropertyCell(model, cellTextNameID);
                            Data.Firebird.PropertyCell cellAddedTimestamp = GetPropertyCell(model, cellAddedTimestampID);
                            Data.Firebird.PropertyCell cellAddedTimestampName = GetPropertyCell(model, cellAddedTimestampNameID);
                            Data.Firebird.PropertyCell cellEditedTimestamp = GetPropertyCell(model, cellEditedTimestampID);
                            Data.Firebird.PropertyCell cellEditedTimestampName = GetPropertyCell(model, cellEditedTimestampNameID);


                            BookmarkProperty property = Data.Firebird.BookmarkProperty.FromData(model, id, bookmarkID, 
                                cellShortDescriptionName, cellShortDescription, cellDetailedDescriptionName, cellDetailedDescription, 
                                cellFileNameName, cellFileName, cellPathName, cellPath, cellTextName, cellText, cellAddedTimestampName, cellAddedTimestamp, 
                                cellEditedTimestampName, cellEditedTimestamp);
                            return property;
                        }
                    }
                }
                // This throw is reached only when the reader returned no row. The return inside
                // the if has already handled the found case.
                throw new Exception("Data with specified condition was not found");
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetBookmarkProperty Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetBookmarkProperty Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetBookmarkProperty Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetBookmarkProperty Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            // Reached only after a ModelException or FbException has been reported, so callers
            // receive null.
            return null; // Не должны добираться
        }

        // Сохраняет версию продукта и файла
        public static void SetVersion(FbConnection connection, int productService, string databaseVersion)
        {
            if(connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@DATABASE_VERSION", databaseVersion);
            parameters.Add("@PRODUCT_ID", productService);
            // The product id and the database version string are written through the procedure
            // SET_VERSION. Unlike the StorageModel methods, this overload takes a bare connection,
            // so it can run before a model exists.
            ExecuteProcedureScalar(connection, "SET_VERSION", parameters);
        }

        /// <summary>
        /// Reads the first VERSION row into the two ref arguments. When the table is empty both
        /// arguments keep the values the caller passed in, so callers should preset them. Errors
        /// are logged and rethrown.
        /// </summary>
        public static void GetVersion(FbConnection connection, ref ServiceEnum productService, ref string databaseVersion)
        {
            if(connection == null)
                throw new ArgumentNullException();

            try
            {
                using(FbCommand command = connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, connection, "SELECT * FROM VERSION", null))
                    {
                        if(reader.Read())
                        {
                            // PRODUCT_ID is cast to ServiceEnum without a range check, and
                            // FILE_VERSION is read as a string. A NULL in either column makes the
                            // cast throw InvalidCastException.
                            productService = ((ServiceEnum)((int)reader["PRODUCT_ID"]));
                            databaseVersion = (string)reader["FILE_VERSION"];
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetVersion Exception> Message: " + ex.Message);
                throw;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetVersion Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetVersion Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetVersion Exception> SQLSTATE: " + ex.SQLSTATE);
                throw;
            }
        }

        /// <summary>
        /// Changes a tree item's icon through the procedure UPDATE_DSITEM_ICON, passing the icon as
        /// its integer value.
        /// </summary>
        public static void SetTreeItemIcon(StorageModel model, int Id, IconType type)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID", Id);
            parameters.Add("@ICON", (int)type);
            ExecuteProcedureScalar(model.Connection, "UPDATE_DSITEM_ICON", parameters);
        }

        /// <summary>
        /// Stores a hash string for a binary. The hash is bound as a parameter, and the numeric id
        /// is written into the SQL text. ValidateBinaries later checks the binary's stream against
        /// this value.
        /// </summary>
        public static void SetBinaryHash(StorageModel model, int id, string sign)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            string commandText = "UPDATE BINARIES SET \"HASH\"=? WHERE ID=" + Convert.ToString(id);
                using(FbCommand command = model.Connection.CreateCommand())
            {
                using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, sign))
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Stores a hash string for a grid in the same way. Grid hashes come from
        /// CalculateHashForGrids and are checked by ValidateTables.
        /// </summary>
        public static void SetGridHash(StorageModel model, int id, string sign)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            string commandText = "UPDATE GRIDS SET \"HASH\"=? WHERE ID=" + Convert.ToString(id);
                using(FbCommand command = model.Connection.CreateCommand())
            {
                using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, sign))
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Sets a tree item's check state through the procedure UPDATE_DSITEM_CHECKSTATE. The
        /// Indeterminate value is also passed, so the procedure receives that code from the C# enum
        /// instead of holding it itself.
        /// </summary>
        public static void SetTreeItemCheckState(StorageModel model, int Id, CheckState state)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID", Id);
            parameters.Add("@CHECK_STATE", (int)state);
            parameters.Add("@INDETERMINATE_STATE", CheckState.Indeterminate);
            ExecuteProcedureScalar(model.Connection, "UPDATE_DSITEM_CHECKSTATE", parameters);
        }        

        /// <summary>
        /// Sets a row's check state through the procedure UPDATE_ROW_CHECKSTATE, passing the row
        /// id, the grid id, the new state and the Indeterminate value.
        /// </summary>
        public static void SetRowCheckState(StorageModel model, Data.Firebird.Row row, int tableID, CheckState state)
        {
            if(model.Connection == null) throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("@ID", row.ID);
            parameters.Add("@ID_GRID", tableID);
            parameters.Add("@CHECK_STATE", (int)state);
            parameters.Add("@INDETERMINATE_STATE", CheckState.Indeterminate);
            
            ExecuteProcedureScalar(model.Connection, "UPDATE_ROW_CHECKSTATE", parameters);
        }

        /// <summary>
        /// Changes a tree item's data type through the procedure UPDATE_DSITEM_DATATYPE, passing
        /// the type as its integer value.
        /// </summary>
        public static void SetTreeItemDataType(StorageModel model, int Id, DataType type)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID", Id);
            parameters.Add("@DATATYPE", (int)type);
            ExecuteProcedureScalar(model.Connection, "UPDATE_DSITEM_DATATYPE", parameters);
        }

        /// <summary>
        /// Removes every property of a tree item through the procedure REMOVE_PROPERTIES. Errors
        /// from the driver reach the caller unchanged.
        /// </summary>
        public static void ClearAllProperties(StorageModel model, int idDsItem)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ID_DSITEM", idDsItem);
            ExecuteProcedureScalar(model.Connection, "REMOVE_PROPERTIES", parameters);
        }

        /// <summary>
        /// Deletes every CELLS row of a row with a direct DELETE. The row itself and its ROWS entry
        /// are not touched by this statement.
        /// </summary>
        public static void ClearRow(StorageModel model, int rowID)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            using(FbCommand command = model.Connection.CreateCommand())
            {
                using(FbDataReader reader = ExecuteQuery(command, model.Connection,
                    "DELETE FROM \"CELLS\" WHERE ID_ROW=?", rowID))
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Calls the procedure RESET_INDEXES_CELLS with no parameters. The empty dictionary is
        /// needed because ExecuteProcedureScalar always enumerates one.
        /// </summary>
        public static void ResetIndexesCells(StorageModel model)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            ExecuteProcedureScalar(model.Connection, "RESET_INDEXES_CELLS", parameters);
        }

        /// <summary>
        /// Calls the procedure SET_INDEXES_CELLS with no parameters, in the same way as
        /// ResetIndexesCells.
        /// </summary>
        public static void SetIndexesCells(StorageModel model)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            ExecuteProcedureScalar(model.Connection, "SET_INDEXES_CELLS", parameters);
        }

        /// <summary>
        /// Counts the ROWS of a grid. It returns 0 both for an empty grid and after a reported
        /// error.
        /// </summary>
        public static int GetRowsCount(StorageModel model, int tableID)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();
            
            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT COUNT(*) FROM \"ROWS\" WHERE ID_GRID=?", tableID))
                    {
                        while(reader.Read())
                        {
                            // The COUNT(*) column has no alias and is read by the name COUNT.
                            // Convert.ToInt32 accepts whatever integer type the driver returns for
                            // it.
                            int rowsCount = Convert.ToInt32(reader["COUNT"]);
                            return rowsCount;
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetRowsCount Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetRowsCount Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetRowsCount Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetRowsCount Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return 0; // Не должны добираться
        }
        /// <summary>
        /// Counts the CELLS of a row with the same pattern as GetRowsCount: the count, or 0 after a
        /// reported error.
        /// </summary>
        public static int GetCellsCount(StorageModel model, int rowID)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();
            
            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT COUNT(*) FROM \"CELLS\" WHERE ID_ROW=?", rowID))
                    {
                        while(reader.Read())
                        {
                            int cellsCount = Convert.ToInt32(reader["COUNT"]);
                            return cellsCount;
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetCellsCount Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetCellsCount Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetCellsCount Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetCellsCount Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return 0; // Не должны добираться
        }

        /// <summary>
        /// Counts the direct children of parent using the same null mapping and IS NOT DISTINCT
        /// FROM test as GetChildren. For a given node, this count and the number of items
        /// GetChildren appends are taken from the same rows.
        /// </summary>
        public static int GetChildrenCount(StorageModel model, AbstractItemModel parent)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            string commandText = "SELECT COUNT(*) FROM \"DSITEMS\" WHERE ID_PARENT IS NOT DISTINCT FROM ?";
            // A parent.ID of 0 becomes null so that the root's children, whose ID_PARENT is NULL,
            // are counted.
            Object objNodeParentId = (parent.ID == 0) ? null : (Object)parent.ID;

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, objNodeParentId))
                    {
                        while(reader.Read())
                        {
                            int nodesCount = Convert.ToInt32(reader["COUNT"]);
                            return nodesCount;
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetChildrenCount Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetChildrenCount Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetChildrenCount Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetChildrenCount Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return 0; // Не должны добираться
        }

        /// <summary>
        /// Counts the COLUMNS of a grid. It returns 0 for no columns and after a reported error.
        /// </summary>
        public static int GetColumnsCount(StorageModel model, int tableID)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();
            
            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT COUNT(*) FROM \"COLUMNS\" WHERE ID_GRID=?", tableID))
                    {
                        while(reader.Read())
                        {
                            return Convert.ToInt32(reader["COUNT"]);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetColumnsCount Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetColumnsCount Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetColumnsCount Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetColumnsCount Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return 0; // Не должны добираться
        }

        /// <summary>
        /// Returns the stored PRIVATE_ITEMS counter of a tree item instead of counting rows. It
        /// returns 0 when the id is unknown or after a reported error.
        /// </summary>
        public static int GetSubItemsCountForTreeItem(StorageModel model, int dsItemID)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();
            
            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection,
                        "SELECT PRIVATE_ITEMS FROM \"DSITEMS\" WHERE ID=?", dsItemID))
                    {
                        while(reader.Read())
                        {
                            int subItemsCount = (int)reader["PRIVATE_ITEMS"];
                            return subItemsCount;
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetSubItemsCountForTreeItem Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetSubItemsCountForTreeItem Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetSubItemsCountForTreeItem Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetSubItemsCountForTreeItem Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return 0; // Не должны добираться
        }

        /// <summary>
        /// Fills binaryObjects with the DSITEMS id of every item that has the given meaning and
        /// also has a BINARIES row. The comma join with the id condition acts as an inner join, so
        /// items without a binary are left out.
        /// </summary>
        public static void GetBinariesIdByType(StorageModel model, Meaning meaning, ref List<Model.Data.Components.SorterComponent.BinaryObject> binaryObjects)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();
            // The list is cleared first, so after a reported error it holds only the entries read
            // before the failure.
            binaryObjects.Clear();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, 
                        @"SELECT DSITEMS.ID as ID FROM DSITEMS, BINARIES WHERE ( ( BINARIES.ID_DSITEM = DSITEMS.ID ) AND ( DSITEMS.MEANING = ? ) ) ", meaning))
                    {
                        while(reader.Read())
                        {
                            Model.Data.Components.SorterComponent.BinaryObject tempBinary;

                            tempBinary.dsItemId = (int)reader["ID"];
                            binaryObjects.Add(tempBinary);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetBinariesIdByType Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetBinariesIdByType Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetBinariesIdByType Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetBinariesIdByType Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Returns the stored ITEMS counter of a tree item. GetSubItemsCountForTreeItem reads
        /// PRIVATE_ITEMS from the same row instead.
        /// </summary>
        public static int GetAllSubItemsCountForTreeItem(StorageModel model, int dsItemID)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();
            
            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection,
                        "SELECT ITEMS FROM \"DSITEMS\" WHERE ID=?", dsItemID))
                    {
                        while(reader.Read())
                        {
                            int subItemsCount = (int)reader["ITEMS"];
                            return subItemsCount;
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetAllSubItemsCountForTreeItem Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetAllSubItemsCountForTreeItem Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetAllSubItemsCountForTreeItem Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetAllSubItemsCountForTreeItem Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return 0; // Не должны добираться
        }
        
        /// <summary>
        /// Asks the procedure GET_SIGNIFICANT_SUBITEMS for a count under item. Only MeaningBinary
        /// and MeaningTable are allowed in meaning. Each one present fills its own parameter, and
        /// each one absent stays null. An empty array leaves both null.
        /// </summary>
        public static int GetSignificantSubItemsCount(StorageModel model, TreeItem item, Meaning[] meaning)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // The same 0-to-null root mapping as GetChildren is applied to the parent id.
            Object objNodeParentId = (item.ID == 0) ? null : (Object)item.ID;
            parameters.Add("@ID_PARENT", objNodeParentId);
            parameters.Add("@MEANING_BINARY", null);
            parameters.Add("@MEANING_GRID", null);

            // For example, an array holding only MeaningBinary sends the binary code and leaves
            // @MEANING_GRID null. Any other meaning throws before the database is called.
            // Repeating a meaning only overwrites the same entry.
            foreach(Meaning m in meaning)
            {
                if(m == Meaning.MeaningBinary)
                    parameters["@MEANING_BINARY"] = (int)m;
                else if(m == Meaning.MeaningTable)
                    parameters["@MEANING_GRID"] = (int)m;
                else
                    throw new Exception("Not allowed meaning is used");
            }

            try
            {
                // This call is inside the try, so driver errors are reported and the method
                // returns 0. The InvalidCastException for a non-Int32 result is not caught and
                // reaches the caller.
                Object objSignificantSubItemsCount = ExecuteProcedureScalar(model.Connection, 
                    "GET_SIGNIFICANT_SUBITEMS", parameters);
                if(objSignificantSubItemsCount is System.Int32)
                {
                    return (int)objSignificantSubItemsCount;
                }
                else
                    throw new InvalidCastException(); // Проблемы с БД
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetSignificantSubItemsCount Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetSignificantSubItemsCount Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetSignificantSubItemsCount Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetSignificantSubItemsCount Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return 0; // Не должны добираться
        }

        /// <summary>
        /// Replaces the stored case info. It deletes every CASEINFO row and then writes the fields
        /// of caseInfo through the procedure SET_CASEINFO. Errors are reported through the model
        /// and not rethrown.
        /// </summary>
        public static void CommitCaseInfo(StorageModel model, CaseInfo caseInfo)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    // The table name comes from the TABLE_CASEINFO field. The delete runs first so
                    // that earlier rows are gone before the procedure writes the new values.
                    string commandText = "DELETE FROM " + TABLE_CASEINFO;
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                    {
                        reader.Read();
                    }
                }

                Dictionary<string, object> parameters = new Dictionary<string, object>();

                parameters.Add("@DEVICE_INFORMATION", caseInfo.DEVICE_INFORMATION);
                parameters.Add("@EXAMINER", caseInfo.EXAMINER);
                parameters.Add("@ADDRESS1", caseInfo.ADDRESS1);
                parameters.Add("@ADDRESS2", caseInfo.ADDRESS2);
                parameters.Add("@CITY", caseInfo.CITY);
                parameters.Add("@STATE", caseInfo.STATE);
                parameters.Add("@COUNTRY", caseInfo.COUNTRY);
                parameters.Add("@PHONE", caseInfo.PHONE);
                parameters.Add("@FAX", caseInfo.FAX);
                parameters.Add("@CASE_NUMBER", caseInfo.CASE_NUMBER);
                parameters.Add("@ZIP", caseInfo.ZIP);
                parameters.Add("@EMAIL", caseInfo.EMAIL);
                parameters.Add("@COMPANY", caseInfo.COMPANY);
                parameters.Add("@EVIDENCE_NUMBER", caseInfo.EVIDENCE_NUMBER);
                parameters.Add("@EXAMINERINFO", caseInfo.EXAMINERINFO);

                ExecuteProcedureScalar(model.Connection, "SET_CASEINFO", parameters);
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<CommitCaseInfo Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<CommitCaseInfo Exception> Message: " + ex.Message);
                Trace.WriteLine("<CommitCaseInfo Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<CommitCaseInfo Exception> SQLSTATE: " + ex.SQLSTATE);
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Copies the first CASEINFO row into caseInfo, reading its fifteen fields in two separate
        /// SELECTs. Fields stay unchanged when the table is empty. A NULL in any column makes its
        /// string cast throw InvalidCastException, which these catch blocks do not handle.
        /// </summary>
        public static void GetCaseInfo(StorageModel model, Data.Firebird.CaseInfo caseInfo)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            // The column list is split across two statements that each read the first row of the
            // same table. Both therefore depend on the table holding a single row, as
            // CommitCaseInfo leaves it.
            string firstPartCommandText = "SELECT DEVICE_INFORMATION, EXAMINER, ADDRESS1, ADDRESS2, CITY, STATE, COUNTRY FROM \"CASEINFO\"";
            string secondPartCommandText = "SELECT PHONE, FAX, CASE_NUMBER, ZIP, EMAIL, COMPANY, EVIDENCE_NUMBER, EXAMINERINFO FROM \"CASEINFO\"";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, firstPartCommandText, null))
                    {
                        if(reader.Read())
                        {
                            caseInfo.DEVICE_INFORMATION = (string)reader["DEVICE_INFORMATION"];
                            caseInfo.EXAMINER = (string)reader["EXAMINER"];
                            caseInfo.ADDRESS1 = (string)reader["ADDRESS1"];
                            caseInfo.ADDRESS2 = (string)reader["ADDRESS2"];
                            caseInfo.CITY = (string)reader["CITY"];
                            caseInfo.STATE = (string)reader["STATE"];
                            caseInfo.COUNTRY = (string)reader["COUNTRY"];
                        }
                    }
                }

                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, secondPartCommandText, null))
                    {
                        if(reader.Read())
                        {
                            caseInfo.PHONE = (string)reader["PHONE"];
                            caseInfo.FAX = (string)reader["FAX"];
                            caseInfo.CASE_NUMBER = (string)reader["CASE_NUMBER"];
                            caseInfo.ZIP = (string)reader["ZIP"];
                            caseInfo.EMAIL = (string)reader["EMAIL"];
                            caseInfo.COMPANY = (string)reader["COMPANY"];
                            caseInfo.EVIDENCE_NUMBER = (string)reader["EVIDENCE_NUMBER"];
                            caseInfo.EXAMINERINFO = (string)reader["EXAMINERINFO"];
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetCaseInfo Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetCaseInfo Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetCaseInfo Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetCaseInfo Exception> SQLSTATE: " + ex.SQLSTATE);
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }
        
        /// <summary>
        /// Counts INTERNALINFO rows whose tree item has a parent that is neither NULL nor 0, so
        /// items at the root are not counted. The node argument does not enter the query. It
        /// returns 0 after a reported error.
        /// </summary>
        public static int GetCountContinueAcquistionTreeItems(StorageModel model, TreeItem node)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            //Залезает в DSITEMS и получает всех у кого ID_PARENT != 0
            //Проверяет, что есть в INTERNALINFO
            string commandText = "SELECT COUNT(*) FROM INTERNALINFO INNER JOIN ";
            commandText += "DSITEMS on ID_DSITEM=DSITEMS.ID where (DSITEMS.ID_PARENT is DISTINCT FROM NULL AND DSITEMS.ID_PARENT <> 0)";


            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                    {
                        while(reader.Read())
                        {
                            int continueCount = Convert.ToInt32(reader["COUNT"]);
                            return continueCount;
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetCountContinueAcquistionTreeItems Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetCountContinueAcquistionTreeItems Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetCountContinueAcquistionTreeItems Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetCountContinueAcquistionTreeItems Exception> SQLSTATE: " + ex.SQLSTATE);
                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return 0;

        }

        /// <summary>
        /// Appends every bookmark in the database to result, each built by Bookmark.FromData from
        /// its id, tree item, row, selection bounds, name and description. Errors are reported and
        /// rows added before them stay in result.
        /// </summary>
        public static void GetBookmarks(StorageModel model, ref List<Bookmark> result)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            string commandText = "SELECT BOOKMARKS.ID as ID, BOOKMARKS.ID_ROW as ROWID, BOOKMARKS.ID_DSITEM as ID_DSITEM,";
            commandText += " BOOKMARKS.SELECTION_BEGIN as S_BEGIN, BOOKMARKS.SELECTION_END as S_END, BOOKMARKS.NAME as NAME,";
            commandText += " BOOKMARKS.DESCRIPTION as DESCRIPTION FROM \"BOOKMARKS\"";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID"];
                            int rowId = (int)reader["ROWID"];
                            int idDsItem = (int)reader["ID_DSITEM"];
                            int selBeg = (int)reader["S_BEGIN"];
                            int selEnd = (int)reader["S_END"];
                            string name = (string)reader["NAME"];
                            string description = (string)reader["DESCRIPTION"];                            

                            Bookmark bookmark = Data.Firebird.Bookmark.FromData(model, id, idDsItem, rowId, selBeg, selEnd, name, description);
                            result.Add(bookmark);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetBookmarks Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetBookmarks Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetBookmarks Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetBookmarks Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Appends every attachment that has a properties row to result. It returns at once when
        /// the ATTACHMENTS table does not exist in this database, which lets such databases open
        /// without errors.
        /// </summary>
        public static void GetAttachments(StorageModel model, ref List<Attachment> result)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            try
            {
                if (!IsTableExist(model, "ATTACHMENTS"))
                    return;
                string commandText = "SELECT ATTACHMENTS.ID as ID, P1.ID as PROP_ID, ATTACHMENTS.FILENAME as FILENAME, ATTACHMENTS.DESCRIPTION as DESCRIPTION,";
                commandText += " P1.ID_CELL_FILESIZE_NAME as FILESIZE_NAME, P1.ID_CELL_FILESIZE as FILESIZE,";
                commandText += " P1.ID_CELL_FULLFILENAME_NAME as FULLFILENAME_NAME, P1.ID_CELL_FULLFILENAME as FULLFILENAME";
                commandText += " FROM ATTACHMENTS";
                // The INNER JOIN drops attachments that have no ATTACHMENT_PROPERTIES row. Such
                // attachments never appear in result.
                commandText += " INNER JOIN ATTACHMENT_PROPERTIES P1 on P1.ID_ATTACHMENT=ATTACHMENTS.ID";

                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID"];
                            int propID = (int)reader["PROP_ID"];
                            string fileName = (string)reader["FILENAME"];
                            string description = (string)reader["DESCRIPTION"];
                            int cellFullFileNameNameID = (int)reader["FULLFILENAME_NAME"];
                            int cellFullFileNameID = (int)reader["FULLFILENAME"];
                            int cellFileSizeNameID = (int)reader["FILESIZE_NAME"];
                            int cellFileSizeID = (int)reader["FILESIZE"];

                            // Each attachment costs four extra queries, one per property cell,
                            // each on its own command while the outer reader stays open.
                            PropertyCell cellFullFileName = GetPropertyCell(model, cellFullFileNameID);
                            PropertyCell cellFullFileNameName = GetPropertyCell(model, cellFullFileNameNameID);

                            PropertyCell cellFileSize = GetPropertyCell(model, cellFileSizeID);
                            PropertyCell cellFileSizeName = GetPropertyCell(model, cellFileSizeNameID);

                            AttachmentProperty property = Data.Firebird.AttachmentProperty.FromData(model, propID, id, cellFullFileNameName, cellFullFileName,
                                cellFileSizeName, cellFileSize);
                            
                            Attachment attachment = Data.Firebird.Attachment.FromData(model, id, fileName, description, property);
                            result.Add(attachment);
                        }
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetAttachments Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetAttachments Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetAttachments Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetAttachments Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Checks every binary against its stored hash. A binary without a hash must have an empty
        /// stream. A binary with a hash has its whole stream fed block by block into the shared
        /// HashManager in verify mode and is then checked. Returns false at the first failure, true
        /// when all pass, and false after a reported error.
        /// </summary>
        public static bool ValidateBinaries(StorageModel model)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            string commandText = "SELECT BINARIES.ID as BINARY_ID, BINARIES.HASH as HASH";
            commandText += " FROM BINARIES";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                    {
                        while(reader.Read())
                        {
                            int binaryID = (int)reader["BINARY_ID"];

                            string sign = string.Empty;
                            Object objSign = reader["HASH"];

                            using(BinaryStream binaryStream = new BinaryStream(model, binaryID, Binary.AccessMode.Read))
                            {
                                // A NULL hash is accepted only for a binary with no content. Any
                                // content without a hash makes the whole check fail.
                                if(objSign is System.DBNull)
                                {
                                    if(!binaryStream.IsEmpty) // Если без хэша, то должен быть пустым.
                                        return false; // ошибка                                        
                                }
                                else
                                {
                                    sign = (string)objSign; 
                                    long length = binaryStream.Length;
                                    // The first buffer is the smaller of the stream length and
                                    // BlockSize. For example, a 100-byte stream with a BlockSize
                                    // of 4096 is read in one 100-byte block.
                                    int blockSize = (length < binaryStream.BlockSize) ? (int)length : binaryStream.BlockSize;
                                    byte[] data = new byte[blockSize];
                                    int actual = binaryStream.Read(data, 0, blockSize);

                                    while(actual > 0)
                                    {
                                        // Each buffer is pinned so that the native hash code gets
                                        // a fixed address. It is unpinned right after UpdateVerify
                                        // returns. The loop ends when Read returns 0.
                                        GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
                                        IntPtr ptr = h.AddrOfPinnedObject();
                                        model.Services.HashManager.UpdateVerify(ptr, actual, sign);
                                        h.Free();
                                        long remainder = length - actual;
                                        blockSize = (remainder < binaryStream.BlockSize) ? (int)remainder : binaryStream.BlockSize;
                                        data = new byte[blockSize];

                                        actual = binaryStream.Read(data, 0, blockSize);
                                    }

                                    // The zero-length call ends the verification that the
                                    // UpdateVerify calls built up. Because the HashManager keeps
                                    // that state, no other hash work may run between the first
                                    // block and this call.
                                    if(!model.Services.HashManager.VerifyData(IntPtr.Zero, 0, sign))
                                        return false; // ошибка
                                }
                            }
                        }
                        return true;
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<ValidateBinaries Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<ValidateBinaries Exception> Message: " + ex.Message);
                Trace.WriteLine("<ValidateBinaries Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<ValidateBinaries Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return false;
        }

        /// <summary>
        /// Runs CalculateOrValidateHashForGrids in verify mode, which is chosen by passing a null
        /// list.
        /// </summary>
        public static bool ValidateTables(StorageModel model)
        {
            List<KeyValuePair<string, int>> hashAndGridIDList = null;
            return CalculateOrValidateHashForGrids(model, ref hashAndGridIDList);
        }

        /// <summary>
        /// Runs CalculateOrValidateHashForGrids in compute mode by passing a new, empty list.
        /// Returns one (hash, grid id) pair per grid, suitable for SetGridHash.
        /// </summary>
        public static List<KeyValuePair<string, int>> CalculateHashForGrids(StorageModel model)
        {
            List<KeyValuePair<string, int>> hashAndGridIDList = new List<KeyValuePair<string,int>>();
            CalculateOrValidateHashForGrids(model, ref hashAndGridIDList);

            return hashAndGridIDList;
        }

        /// <summary>
        /// Checks the stored database hash. It feeds DSITEMS, BINARIES and DATAS into the
        /// HashManager in verify mode and then asks for the verdict. A NULL stored hash fails at
        /// once.
        /// </summary>
        public static bool ValidateGlobalHash(StorageModel model)
        {
            Object sign = ExecuteProcedureScalar(model.Connection, "GET_DATABASE_HASH", new Dictionary<string,object>());
            if(sign is System.DBNull)
                return false;

            string str = sign as string;
            StartRSAFunc startRSAFunction = new StartRSAFunc(StartVerifyRSA);

            // The three passes run in the same order as in CalculateGlobalDatabaseHash. The hash
            // covers the concatenated input, so a different order gives a different result and
            // verification fails.
            CalculateRSA_ForDSItems(model, startRSAFunction, str);
            CalculateRSA_ForBinaries(model, startRSAFunction, str);
            CalculateRSA_ForDatas(model, startRSAFunction, str);
            return model.Services.HashManager.VerifyData(IntPtr.Zero, 0, str);
        }

        /// <summary>
        /// Computes the global database hash over DSITEMS, BINARIES and DATAS, in that order,
        /// through the update delegate. It returns the value produced when the HashManager is
        /// finalized. UpdateTableHash can store that value for ValidateGlobalHash to check.
        /// </summary>
        public static string CalculateGlobalDatabaseHash(StorageModel model)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            string sign = string.Empty;
            StartRSAFunc startRSAFunction = new StartRSAFunc(StartUpdateRSA);

            CalculateRSA_ForDSItems(model, startRSAFunction, sign);
            CalculateRSA_ForBinaries(model, startRSAFunction, sign);
            CalculateRSA_ForDatas(model, startRSAFunction, sign);
            // Finalize ends the running hash that the three passes built up and writes the result
            // into sign, replacing the empty value passed to them. StartUpdateRSA ignores that
            // value.
            model.Services.HashManager.Finalize(IntPtr.Zero, 0, out sign);

            return sign;
        }

        /// <summary>
        /// Stores a database hash through the procedure SET_DATABASE_HASH. It throws
        /// InvalidCastException unless the procedure returns an Int32.
        /// </summary>
        public static void UpdateTableHash(StorageModel model, string value)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Dictionary<string, object> parameters = new Dictionary<string,object>();
            parameters.Add("@VALUE", value);
            Object res = ExecuteProcedureScalar(model.Connection, "SET_DATABASE_HASH", parameters);
            if(!(res is System.Int32))
                throw new InvalidCastException();  // Проблемы с БД
        }

        /// <summary>
        /// Reports whether a table of that exact name exists in the Firebird catalog RDB$RELATIONS.
        /// Callers here pass names in upper case, as the catalog holds them. It returns false both
        /// when the table is absent and after a reported error.
        /// </summary>
        public static bool IsTableExist(StorageModel model, string tableName)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            string commandText = "SELECT RDB$RELATION_NAME FROM RDB$RELATIONS WHERE RDB$RELATION_NAME = ?";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, tableName))
                    {
                        if(reader.Read())
                            return true;
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<IsTableExist Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<IsTableExist Exception> Message: " + ex.Message);
                Trace.WriteLine("<IsTableExist Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<IsTableExist Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return false;
        }

        /// <summary>
        /// Reports whether a procedure exists, using the catalog RDB$PROCEDURES in the same way
        /// that IsTableExist uses RDB$RELATIONS.
        /// </summary>
        public static bool IsProcedureExist(StorageModel model, string procedureName)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            string commandText = "SELECT RDB$PROCEDURE_NAME FROM RDB$PROCEDURES WHERE RDB$PROCEDURE_NAME = ?";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, procedureName))
                    {
                        if(reader.Read())
                            return true;
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<IsProcedureExist Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<IsProcedureExist Exception> Message: " + ex.Message);
                Trace.WriteLine("<IsProcedureExist Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<IsProcedureExist Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return false;
        }

        /// <summary>
        /// Runs commandText on command and returns the open reader, which the caller must dispose.
        /// It always adds one parameter named "?" holding value, even when value is null. A reused
        /// command would therefore collect extra parameters, which is why each caller creates a
        /// fresh command.
        /// </summary>
        public static FbDataReader ExecuteQuery(FbCommand command, FbConnection connection, string commandText, Object value)
        {
            try
            {
                command.CommandText = commandText;
                command.Parameters.AddWithValue("?", value);
                FbDataReader reader = command.ExecuteReader();
                return reader;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<ExecuteQuery Exception> Message: " + ex.Message);
                Trace.WriteLine("<ExecuteQuery Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<ExecuteQuery Exception> SQLSTATE: " + ex.SQLSTATE);

                // Driver errors are logged and rethrown as ModelException, with the mapped
                // ModelError as its parameter. This is why callers catch ModelException and pass
                // ex.Param to model.OnError.
                throw new ModelException("Model.Error.CannotCompleteRequest", CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
        }

        /// <summary>
        /// Runs commandText with every dictionary entry added as a named parameter and returns the
        /// open reader. Callers use it for SELECT ... FROM procedure statements and for UPDATE.
        /// Unlike ExecuteQuery, it rethrows FbException without wrapping it.
        /// </summary>
        public static FbDataReader ExecuteProcedure(FbCommand command, FbConnection connection, 
            string commandText, Dictionary<string, object> parameters)
        {
            try
            {
                command.CommandText = commandText;
                foreach(KeyValuePair<string, object> param in parameters)
                {
                    command.Parameters.AddWithValue(param.Key, param.Value);
                }
                FbDataReader reader = command.ExecuteReader();
                return reader;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<ExecuteProcedure Exception> Message: " + ex.Message);
                Trace.WriteLine("<ExecuteProcedure Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<ExecuteProcedure Exception> SQLSTATE: " + ex.SQLSTATE);

                throw;
            }
        }

        /// <summary>
        /// Runs a stored procedure by name with named parameters on a command it creates and
        /// disposes itself, and returns the ExecuteScalar result: the first column of the first
        /// row, or null when there is none. Errors are logged and rethrown as FbException. The Add
        /// methods rely on that first value being the new id.
        /// </summary>
        public static Object ExecuteProcedureScalar(FbConnection connection, string procedureName, Dictionary<string, Object> parameters)
        {
            try
            {
                Object obj = null;

                using(FbCommand command = connection.CreateCommand())
                {
                    command.CommandText = procedureName;
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    foreach(KeyValuePair<string, object> param in parameters)
                    {
                        command.Parameters.AddWithValue(param.Key, param.Value);
                    }
                    // The value is kept in obj so that it can be returned after the command has
                    // been disposed.
                    obj = command.ExecuteScalar();
                }
                return obj;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<ExecuteProcedureScalar Exception> Message: " + ex.Message);
                Trace.WriteLine("<ExecuteProcedureScalar Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<ExecuteProcedureScalar Exception> SQLSTATE: " + ex.SQLSTATE);

                throw;
            }
        }

        /// <summary>
        /// Runs a script as a series of statements. The stream is read in full as ASCII and cut at
        /// every '#'. Each piece that is not blank is run with ExecuteNonQuery in order. Disposing
        /// the StreamReader also disposes scriptStream. A failing statement stops the script, and
        /// the earlier statements have already run.
        /// </summary>
        public static void ExecuteScript(FbConnection connection, Stream scriptStream)
        {
            try
            {
                using (TextReader script = new StreamReader(scriptStream, System.Text.Encoding.ASCII))
                {
                    using(FbCommand command = connection.CreateCommand())
                    {
                        string s = script.ReadToEnd();
                        // For example, "CREATE TABLE A (X INT)#CREATE TABLE B (Y INT)#" gives
                        // three pieces. The last one is empty, so two statements run.
                        string[] lines = s.Split('#');
                        foreach (string line in lines)
                        {
                            if (line.Trim() != "")
                            {
                                command.CommandText = line;
                                Trace.WriteLine(line, "Script:");
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<ExecuteScript Exception> Message: " + ex.Message);
                Trace.WriteLine("<ExecuteScript Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<ExecuteScript Exception> SQLSTATE: " + ex.SQLSTATE);

                throw;
            }
        }

        /// <summary>
        /// Maps a driver error to a ModelError. SQLSTATE 08001 becomes a CANNOT_LOAD_LIB error that
        /// keeps the driver's error code. Every other state, including null, becomes a generic
        /// SQL_ERROR with code 0.
        /// </summary>
        public static ModelError CreateModelError(int errorCode, string sqlState)
        {
            ModelError error = null;
            if(sqlState == SQLSTATE_08001)
            {
                error = new ModelError(errorCode, ModelError.ClassError.CANNOT_LOAD_LIB, "Model.Error.ConnectionFailed");
            }
            else
            {
                error = new ModelError(0, ModelError.ClassError.SQL_ERROR, "Model.Error.CannotCompleteRequest");
            }
            return error;
        }

        /// <summary>
        /// Loads one property cell by id together with its decrypted data block. It returns null
        /// when the id matches no row. Because of the while loop, the last row read would win.
        /// Errors are logged and rethrown, so the calling method's catch blocks decide how to
        /// report them.
        /// </summary>
        private static Data.Firebird.PropertyCell GetPropertyCell(StorageModel model, int id)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            Data.Firebird.PropertyCell result = null;

            string commandText = "SELECT \"PROPERTY_CELLS\".\"ID\" as ID, DATAS.ID as DATA_ID,";
            commandText += " DATAS.DATA as DATA, DATAS.TYPE as TYPE, DATAS.CRYPTED as CRYPT FROM \"PROPERTY_CELLS\"";
            commandText += " LEFT JOIN \"DATAS\" on PROPERTY_CELLS.ID_DATA=DATAS.ID";
            commandText += " WHERE \"PROPERTY_CELLS\".\"ID\"=?";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, id))
                    {
                        while(reader.Read())
                        {
                            int cellId = (int)reader["ID"];
                            int dataId = (int)reader["DATA_ID"];
                            byte[] rawData = (byte[])reader["DATA"];
                            DataType type = (DataType)((int)reader["TYPE"]);
                            DataCryptType cryptType = (DataCryptType)((int)reader["CRYPT"]);
                            result = Data.Firebird.PropertyCell.FromData(model, cellId, dataId, DecryptData(model, rawData, cryptType), type);
                        }
                        return result;
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetPropertyCell Exception> Message: " + ex.Message);
                throw;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetPropertyCell Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetPropertyCell Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetPropertyCell Exception> SQLSTATE: " + ex.SQLSTATE);
                
                throw;
            }
        }

        /// <summary>
        /// Returns the id of the first GRIDS row whose ID_DSITEM is nodeId. It throws a plain
        /// Exception when the node has no grid, and it rethrows model and driver errors after
        /// logging them.
        /// </summary>
        private static int GetTableID(StorageModel model, int nodeId)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT \"ID\" FROM \"GRIDS\" WHERE ID_DSITEM=?", nodeId))
                    {
                        while(reader.Read())
                        {
                            int tableId = (int)reader["ID"];
                            return tableId;
                        }
                    }
                }
                throw new Exception("Model.Error.CannotCompleteRequest");
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetTableID Exception> Message: " + ex.Message);
                throw;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetTableID Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetTableID Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetTableID Exception> SQLSTATE: " + ex.SQLSTATE);
                
                throw;
            }
        }

        /// <summary>
        /// Returns the id of the first BINARIES row whose ID_DSITEM is dsItemID. It throws a plain
        /// Exception when the node has no binary.
        /// </summary>
        private static int GetBinaryID(StorageModel model, int dsItemID)
        {
            if(model.Connection == null)
                throw new ArgumentNullException();

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, "SELECT \"ID\" FROM \"BINARIES\" WHERE ID_DSITEM=?", dsItemID))
                    {
                        while(reader.Read())
                        {
                            int binaryId = (int)reader["ID"];
                            return binaryId;
                        }
                    }
                }
                throw new Exception("Binary with spec node id was not found");
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<GetBinaryID Exception> Message: " + ex.Message);
                throw;
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<GetBinaryID Exception> Message: " + ex.Message);
                Trace.WriteLine("<GetBinaryID Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<GetBinaryID Exception> SQLSTATE: " + ex.SQLSTATE);

                throw;
            }
        }

        /// <summary>
        /// Turns plain bytes into the stored form for a crypt type. Crypt_None returns the input
        /// array itself, not a copy. The two full-final types encrypt the whole input as one final
        /// block. Every other type throws NotImplementedException, so block types can be read but
        /// not written here.
        /// </summary>
        private static byte[] EncryptData(byte[] data, DataCryptType encryptType)
        {
            // Данные
            byte[] result = new byte[0];
            switch(encryptType)
            {
                case DataCryptType.Crypt_Full_Final_Old:
                    {
                        // Шифрование
                        AESEncryptTransform transform = new AESEncryptTransform();
                        // The output is the input length rounded down to whole blocks plus one
                        // more block. With a block size of 16, 20 bytes give 16 + 16 = 32, 32
                        // bytes give 48, and 0 bytes give 16.
                        int outputSize = data.GetLength(0) / transform.OutputBlockSize * transform.OutputBlockSize + transform.OutputBlockSize;

                        result = new byte[outputSize];

                        int actual = -1;

                        GCHandle h1 = GCHandle.Alloc(result, GCHandleType.Pinned);
                        GCHandle h2 = GCHandle.Alloc(data, GCHandleType.Pinned);

                        try
                        {
                            IntPtr ptr1 = h1.AddrOfPinnedObject();
                            IntPtr ptr2 = h2.AddrOfPinnedObject();

                            // The old variant switches the Cryptor service to Firebird for this
                            // one call and sets it to GPS afterwards. DecryptData makes the same
                            // switch when it reads such blocks.
                            Cryptor.SetService(ServiceEnum.Firebird, "");
                            actual = Cryptor.EncryptFinalBlock(ptr2, 0, data.GetLength(0), ptr1, 0, null);
                            Cryptor.SetService(ServiceEnum.GPS, "");
                        }
                        finally
                        {
                            h1.Free();
                            h2.Free();
                        }

                        // The size the Cryptor reports must equal the size worked out above. Any
                        // difference throws, so a buffer with stray bytes is never returned as
                        // stored data.
                        if(outputSize != actual)
                        {
                            throw new Exception("BinaryStream::AddData: Invalid size");
                        }
                    }
                    break;

                case DataCryptType.Crypt_Full_Final:
                    {
                        // Шифрование
                        AESEncryptTransform transform = new AESEncryptTransform();
                        int outputSize = data.GetLength(0) / transform.OutputBlockSize * transform.OutputBlockSize + transform.OutputBlockSize;

                        result = new byte[outputSize];

                        int actual = -1;

                        GCHandle h1 = GCHandle.Alloc(result, GCHandleType.Pinned);
                        GCHandle h2 = GCHandle.Alloc(data, GCHandleType.Pinned);

                        try
                        {
                            IntPtr ptr1 = h1.AddrOfPinnedObject();
                            IntPtr ptr2 = h2.AddrOfPinnedObject();

                            actual = Cryptor.EncryptFinalBlock(ptr2, 0, data.GetLength(0), ptr1, 0, null);
                        }
                        finally
                        {
                            h1.Free();
                            h2.Free();
                        }

                        if(outputSize != actual)
                        {
                            throw new Exception("BinaryStream::AddData: Invalid size");
                        }
                    }
                    break;

                case DataCryptType.Crypt_None:
                    {
                        // Plain data is returned at once. The shared result variable and the size
                        // check below apply only to the encrypted cases.
                        return data;
                    }
                default:
                    throw new NotImplementedException();
            }
            return result;
        }

        /// <summary>
        /// Decrypts using the product that created the case, taken from model.Creator. That decides
        /// whether old full-final blocks need the Firebird service switch.
        /// </summary>
        private static byte[] DecryptData(StorageModel model, byte[] data, DataCryptType encryptType)
        {
            return DecryptData(model.Creator, data, encryptType);
        }

        /// <summary>
        /// Turns stored bytes back into plain bytes for a crypt type. The work buffer has the
        /// length of the input. Afterwards only the first actual bytes are copied out. A negative
        /// actual from a full-final branch throws CaseCorruptedException, while Crypt_None returns
        /// the input array itself.
        /// </summary>
        private static byte[] DecryptData(ServiceEnum creator, byte[] data, DataCryptType encryptType)
        {
            Array buffer = Array.CreateInstance(typeof(byte), data.GetLength(0));
            int actual = -1;

            switch(encryptType)
            {
                case DataCryptType.Crypt_Full_Final_Old:
                    {
                        GCHandle h1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                        GCHandle h2 = GCHandle.Alloc(data, GCHandleType.Pinned);
                        try
                        {
                            IntPtr ptr1 = h1.AddrOfPinnedObject();
                            IntPtr ptr2 = h2.AddrOfPinnedObject();
                            // The service switch depends on the creator of the case, not on the
                            // crypt type alone. Old full-final data created by another product is
                            // decrypted with whatever service is current.
                            if(creator == ServiceEnum.Firebird)
                            {
                                Cryptor.SetService(ServiceEnum.Firebird, "");
                                actual = Cryptor.DecryptFinalBlock(ptr2, 0, data.GetLength(0), ptr1, 0, null);
                                Cryptor.SetService(ServiceEnum.GPS, "");
                            }
                            else
                                actual = Cryptor.DecryptFinalBlock(ptr2, 0, data.GetLength(0), ptr1, 0, null);

                        }
                        finally
                        {
                            h1.Free();
                            h2.Free();
                        }
                    }
                    break;
                
                case DataCryptType.Crypt_Full_Final:
                    {
                        GCHandle h1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                        GCHandle h2 = GCHandle.Alloc(data, GCHandleType.Pinned);
                        try
                        {
                            IntPtr ptr1 = h1.AddrOfPinnedObject();
                            IntPtr ptr2 = h2.AddrOfPinnedObject();
                            actual = Cryptor.DecryptFinalBlock(ptr2, 0, data.GetLength(0), ptr1, 0, null);
                        }
                        finally
                        {
                            h1.Free();
                            h2.Free();
                        }
                    }
                    break;

                case DataCryptType.Crypt_Block_4K:
                case DataCryptType.Crypt_Block_4K_Old:
                    // Only the first block is encrypted: at most 16384 bytes, or the whole input
                    // if it is shorter. For example, a 20000-byte input decrypts 16384 bytes and
                    // copies the other 3616 bytes as they are.
                    int blockSize = Math.Min(16384, data.GetLength(0));
                    {
                        GCHandle h1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                        GCHandle h2 = GCHandle.Alloc(data, GCHandleType.Pinned);
                        try
                        {
                            IntPtr ptr1 = h1.AddrOfPinnedObject();
                            IntPtr ptr2 = h2.AddrOfPinnedObject();
                            if(encryptType == DataCryptType.Crypt_Block_4K_Old)
                            {                                
                                Cryptor.SetService(ServiceEnum.Firebird, "");
                                actual = Cryptor.DecryptBlock(ptr2, 0, blockSize, ptr1, 0, null);
                                Cryptor.SetService(ServiceEnum.GPS, "");
                            } 
                            else
                                actual = Cryptor.DecryptBlock(ptr2, 0, blockSize, ptr1, 0, null);

                            // When block decryption fails, actual is set to 0, so this branch
                            // returns an empty array instead of throwing, unlike the full-final
                            // branches.
                            if(actual<0)
                                actual = 0;                            
                            else
                            {
                                // The bytes after the first block are copied right behind the
                                // decrypted bytes, and actual grows by their count. For example,
                                // 16384 decrypted bytes plus a 3616-byte tail give actual 20000.
                                Buffer.BlockCopy(data, blockSize, buffer, actual, data.GetLength(0)-blockSize);
                                actual += data.GetLength(0)-blockSize;
                            }
                        }
                        finally
                        {
                            h1.Free();
                            h2.Free();
                        }
                    }
                    break;

                case DataCryptType.Crypt_None:
                    {
                        return data;
                    }
                default:
                    throw new NotImplementedException();
            }

            // A negative actual can only come from the full-final branches. The block branch has
            // already changed it to 0 or a positive count.
            if(actual<0)
                throw new Model.Utils.CaseCorruptedException("Model.Error.ErrorDecryptData");
            byte[] result = new byte[actual];
            Buffer.BlockCopy(buffer, 0, result, 0, actual);
            return result;
        }

        /// <summary>
        /// Matches StartRSAFunc for compute mode. The sign argument is ignored because the hash is
        /// only being built.
        /// </summary>
        private static void StartUpdateRSA(HashManager hashManager, IntPtr data, int size, string sign)
        {
            hashManager.Update(data, size);
        }

        /// <summary>
        /// Matches StartRSAFunc for verify mode. It passes the expected sign on with each chunk.
        /// </summary>
        private static void StartVerifyRSA(HashManager hashManager, IntPtr data, int size, string sign)
        {
            hashManager.UpdateVerify(data, size, sign);
        }

        // Генерация CHECKSUM по полям из таблицы DSItems
        private static void CalculateRSA_ForDSItems(StorageModel model, StartRSAFunc StartRSAFunction, string sign)
        {
            // Feeds one string per row of the procedure GET_DSITEMS_DATA into the hash through
            // StartRSAFunction. Columns are read by position, so the procedure's column order must
            // stay id, name, meaning, data type, icon, check state, parent, private items, items.
            using(FbCommand command = model.Connection.CreateCommand())
            {
                using(FbDataReader reader = ExecuteProcedure(command, model.Connection, "SELECT * FROM GET_DSITEMS_DATA", new Dictionary<string,object>()))
                {
                    while(reader.Read())
                    {
                        int itemIndex = 0;
                        int itemId = reader.GetInt32(itemIndex++);
                        string itemName = reader.GetString(itemIndex++);
                        int itemMeaning = reader.GetInt32(itemIndex++);
                        int itemDataType = reader.GetInt32(itemIndex++);
                        int itemIcon = reader.GetInt32(itemIndex++);
                        int itemCheckState = 0;
                        // A NULL check state is hashed as 0. The other columns are read with
                        // GetInt32 and GetString and must not be NULL.
                        Object objItemCheckState = reader.GetValue(itemIndex++);
                        if(!(objItemCheckState is System.DBNull))
                            itemCheckState = (int)objItemCheckState;

                        int idParent = reader.GetInt32(itemIndex++);
                        int privateItems = reader.GetInt32(itemIndex++);
                        int items = reader.GetInt32(itemIndex++);
                        
                        // The values are joined as decimal text with no separators. For example,
                        // id 12, name "Docs", meaning 3, data type 0, icon 5, check state 0,
                        // parent 1, private items 2 and items 7 give "12Docs3050127".
                        string arranged = Convert.ToString(itemId) + itemName + Convert.ToString(itemMeaning) + Convert.ToString(itemDataType) +
                            Convert.ToString(itemIcon) + Convert.ToString(itemCheckState) + Convert.ToString(idParent) + 
                            Convert.ToString(privateItems) + Convert.ToString(items);


                        // The string is copied to unmanaged memory as UTF-16, so its byte size is
                        // Length * 2 (26 bytes for the example above), and the terminator is not
                        // counted. The memory is freed right after the call.
                        IntPtr ptr = Marshal.StringToHGlobalUni(arranged);
                        StartRSAFunction(model.Services.HashManager, ptr, arranged.Length * 2, sign);
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            }
        }

        /// <summary>
        /// Feeds one string per BINARIES row, made of the binary id, the tree item id and the hash,
        /// into the hash. A NULL hash adds nothing to the string.
        /// </summary>
        private static void CalculateRSA_ForBinaries(StorageModel model, StartRSAFunc StartRSAFunction, string sign)
        {
            using(FbCommand command = model.Connection.CreateCommand())
            {
                using(FbDataReader reader = ExecuteProcedure(command, model.Connection, 
                    "SELECT * FROM GET_BINARIES_DATA", new Dictionary<string,object>()))
                {
                    while(reader.Read())
                    {
                        int itemIndex = 0;
                        int binary_id = reader.GetInt32(itemIndex++);
                        int dsitems_id = reader.GetInt32(itemIndex++);

                        string hash = string.Empty;
                        Object objHash = reader.GetValue(itemIndex++);
                        if(!(objHash is System.DBNull))
                            hash = (string)objHash;

                        string arranged = Convert.ToString(binary_id) + Convert.ToString(dsitems_id) + hash;

                        IntPtr ptr = Marshal.StringToHGlobalUni(arranged);
                        StartRSAFunction(model.Services.HashManager, ptr, arranged.Length * 2, sign);
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            }
        }

        /// <summary>
        /// Feeds one string per DATAS row, made of id, binary id, type, sequence number and crypt
        /// type, into the hash, skipping the ids returned by GetBookmarksIDs. The DATA bytes
        /// themselves are not part of this string.
        /// </summary>
        private static void CalculateRSA_ForDatas(StorageModel model, StartRSAFunc StartRSAFunction, string sign)
        {
            // Временный массив, с ID-шниками, которые нельзя учитывать в hash'е.
            List<int> bookmarksIDs = GetBookmarksIDs(model);
            
            using(FbCommand command = model.Connection.CreateCommand())
            {
                using(FbDataReader reader = ExecuteProcedure(command, model.Connection,
                    "SELECT ID, ID_BINARY, \"TYPE\", SEQUENCE_NUMBER, CRYPTED FROM GET_DATAS_DATA", new Dictionary<string,object>()))
                {
                    while(reader.Read())
                    {
                        int itemIndex = 0;
                        // The id is read first so that an excluded row can be skipped before its
                        // other columns are read. itemIndex restarts at 0 on the next row.
                        int id = reader.GetInt32(itemIndex++);

                        // Исключаем данные такого типа (BOOKMARKS -> DESCRIPTION)
                        if(bookmarksIDs.Contains(id))
                            continue;

                        int id_binary = reader.GetInt32(itemIndex++);
                        int type = reader.GetInt32(itemIndex++);
                        int sequenceNumber = reader.GetInt32(itemIndex++);
                        int cryptType = reader.GetInt32(itemIndex++);

                        string arranged = Convert.ToString(id) + Convert.ToString(id_binary) + Convert.ToString(type) + 
                            Convert.ToString(sequenceNumber) + Convert.ToString(cryptType);

                        IntPtr ptr = Marshal.StringToHGlobalUni(arranged);
                        StartRSAFunction(model.Services.HashManager, ptr, arranged.Length * 2, sign);
                        Marshal.FreeHGlobal(ptr);
                    }
                }
            }
        }
        /// <summary>
        /// Метод верифицирует hash существующих таблиц, если hashAndGridIDList==null,
        /// или вычисляет hash таблиц, если hashAndGridIDList!=null. 
        /// </summary>
        private static bool CalculateOrValidateHashForGrids(StorageModel model, ref List<KeyValuePair<string, int>> hashAndGridIDList)
        {
            // Reads each grid with its tree item and stored hash and builds a temporary Table so
            // that its rows and cells can be walked. In verify mode, a grid that has rows but a
            // NULL hash fails, and so does any grid whose cells do not match its hash. In compute
            // mode, every grid gets a (hash, grid id) pair.
            if(model.Connection == null)
                throw new ArgumentNullException();

            string commandText = "SELECT DSITEMS.ID as ID, GRIDS.ID as TABLE_ID, GRIDS.HASH as HASH";
            commandText += " FROM GRIDS LEFT JOIN DSITEMS on GRIDS.ID_DSITEM=DSITEMS.ID";

            try
            {
                using(FbCommand command = model.Connection.CreateCommand())
                {
                    using(FbDataReader reader = ExecuteQuery(command, model.Connection, commandText, null))
                    {
                        while(reader.Read())
                        {
                            int id = (int)reader["ID"];
                            int tableID = (int)reader["TABLE_ID"];
                            // A Header is loaded for the grid before the temporary Table is built.
                            // The placeholder name, icon, type and counters are needed only to
                            // construct the object used for walking cells.
                            Data.Firebird.Header header = new Data.Firebird.Header(model, tableID);
                            
                            Data.Firebird.Table tmp = Data.Firebird.Table.FromData(model, null,
                                header, "", id, tableID, IconType.Table, DataType.kTable, new Counters(),
                                CheckState.Unchecked);

                            string sign = string.Empty;

                            // The mode is chosen by the list reference alone, so an empty but
                            // non-null list still means compute mode and always ends with true.
                            if(hashAndGridIDList == null)
                            {
                                Object objSign = reader["HASH"];
                                if(objSign is System.DBNull)
                                {
                                    if(tmp.SubItemsCount > 0)
                                        return false;   // ошибка
                                }
                                else
                                    sign = (string)objSign;

                                if(VerifyData(model, tmp, sign))
                                    continue;
                                return false;   // ошибка
                            }
                            else
                                hashAndGridIDList.Add(new KeyValuePair<string, int>(GenerateHash(model, tmp), tableID));
                        }

                        return true;
                    }
                }
            }
            catch(ModelException ex)
            {
                Trace.WriteLine("<CalculateOrValidateHashForGrids Exception> Message: " + ex.Message);
                model.OnError(ex.Param as ModelError);
            }
            catch(FbException ex)
            {
                Trace.WriteLine("<CalculateOrValidateHashForGrids Exception> Message: " + ex.Message);
                Trace.WriteLine("<CalculateOrValidateHashForGrids Exception> StackTrace: " + ex.StackTrace);
                Trace.WriteLine("<CalculateOrValidateHashForGrids Exception> SQLSTATE: " + ex.SQLSTATE);

                model.OnError(CreateModelError(ex.ErrorCode, ex.SQLSTATE));
            }
            return false;
        }

        /// <summary>
        /// Feeds the bytes of every cell, row by row, into the shared HashManager and finalizes it
        /// into a sign string. Row and cell order follow the table's enumeration, so the same
        /// content in the same order gives the same sign.
        /// </summary>
        private static string GenerateHash(StorageModel model, Data.Firebird.Table table)
        {
            foreach(Data.Row r in (TreeItem)table)
            {
                foreach(Data.Cell c in r)
                {
                    byte[] cnt = c.ToArray();
                    GCHandle h = GCHandle.Alloc(cnt, GCHandleType.Pinned);
                    IntPtr ptr = h.AddrOfPinnedObject();
                    model.Services.HashManager.Update(ptr, cnt.GetLength(0));
                    h.Free();
                }
            }
            string sign = "";
            // Finalize ends the running hash, so the next grid starts from a fresh state instead
            // of carrying bytes over from this one.
            model.Services.HashManager.Finalize(IntPtr.Zero, 0, out sign);
            return sign;
        }

        /// <summary>
        /// Feeds the bytes of every cell to the HashManager in verify mode, in the same order as
        /// GenerateHash, and then returns the verdict for sign. A sign made by GenerateHash
        /// therefore matches as long as the cells are unchanged.
        /// </summary>
        private static bool VerifyData(StorageModel model, Data.Firebird.Table table, string sign)
        {
            foreach(Data.Row r in (TreeItem)table)
            {
                foreach(Data.Cell c in r)
                {
                    byte[] cnt = c.ToArray();
                    GCHandle h = GCHandle.Alloc(cnt, GCHandleType.Pinned);
                    IntPtr ptr = h.AddrOfPinnedObject();
                    model.Services.HashManager.UpdateVerify(ptr, cnt.GetLength(0), sign);
                    h.Free();
                }
            }
            return model.Services.HashManager.VerifyData(IntPtr.Zero, 0, sign);
        }

        // Возвращает Id тех данных, для которых менять хэш нельзя
        private static List<int> GetBookmarksIDs(StorageModel model)
        {
            // Collects the DATAS ids listed by the procedure GET_DATAS_INFO_BOOKMARKS. The list is
            // read in full before the DATAS pass opens its reader.
            List<int> result = new List<int>();

            using(FbCommand command = model.Connection.CreateCommand())
            {
                using(FbDataReader reader = ExecuteProcedure(command, model.Connection,
                    "SELECT ID FROM GET_DATAS_INFO_BOOKMARKS", new Dictionary<string,object>()))
                {
                    while(reader.Read())
                    {
                        result.Add(reader.GetInt32(0));                        
                    }
                }
            }

            return result;
        }
    #endregion

    #region Поля
        /// <summary>
        /// Used by CommitCaseInfo to build its DELETE statement.
        /// </summary>
        private static string TABLE_CASEINFO = "CASEINFO";
	    /// <summary>
	    /// The SQLSTATE value that CreateModelError treats as a connection failure instead of a
	    /// generic SQL error.
	    /// </summary>
	    private static string SQLSTATE_08001 = "08001"; 
        /// <summary>
        /// Lets the three RSA traversal methods serve both compute and verify mode. StartUpdateRSA
        /// or StartVerifyRSA is passed in, and the traversal code stays the same.
        /// </summary>
        private delegate void StartRSAFunc(HashManager hashManager, IntPtr data, int size, string sign);
    #endregion
    }
}
