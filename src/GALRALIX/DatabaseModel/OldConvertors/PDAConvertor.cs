/*
 * Converts a legacy device backup into a new data file with extended (.ldo) and view (.viw)
 * storages. The backup is a compound storage with a required MainData stream and an optional Small
 * stream. ConvertFile creates the outputs, opens the backup and calls LoadAndConvert.
 * LoadAndConvert reads the header, decides whether the data is encrypted, parses the entity table
 * and passes each entity's bytes to AddData. AddData files each entity under the device node using
 * folder nodes cached in fields. Rollback removes the outputs and restores the backup under the
 * data file name.
 */
using System;
using System.IO;
using Foundation.Diagnostics;
using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Storage;
using GALRALIX.DatabaseModel.Collections;
using GALRALIX.DatabaseModel.Disk;
using ServiceEnum = Model.Data.ServiceEnum;
using Hashes = Model.Data.Hashes;
using NodeTypeEnum = Model.Data.IconType;
using Exception = System.Exception;

namespace GALRALIX.DatabaseModel.OldConvertors
{
    public class PDAConvertor
    {
        // delegates
        public delegate void CountDelegate(int count);
        /// <summary>
        /// Raised once per run with the entity count read from the header, before any entity is
        /// converted.
        /// </summary>
        public event CountDelegate GetEntityCount;

        public delegate void CountNameDelegate(int count, string name);
        /// <summary>
        /// Raised after each entity has been added to the tree, with the entity's index and its
        /// path joined to its name.
        /// </summary>
        public event CountNameDelegate GetNextEntity;

        public delegate void SimpleDelegate();
        /// <summary>
        /// StartProcess and FinishProcess bracket LoadAndConvert; FinishProcess is raised only
        /// after every entity has been processed and the backup streams are closed.
        /// </summary>
        public event SimpleDelegate StartProcess;
        public event SimpleDelegate FinishProcess;

        //
        // File Tags
        //

        private OldFileHeader oldFileHeader = new OldFileHeader();

        /// <summary>
        /// System Inforamtion
        /// </summary>
        private Node device;

        /// <summary>
        /// Memory Infromation
        /// </summary>
        private Node memoryNode;

        /// <summary>
        /// Databases
        /// </summary>
        private Node databasesNode;

        /// <summary>
        /// Card0 Node
        /// </summary>
        private Node card0Node;

        /// <summary>
        /// Root of the Files folder. AddData creates it lazily for Windows CE entries outside
        /// "Database" and for the default formats.
        /// </summary>
        private Node filesNode;

        /// <summary>
        /// RAM location
        /// </summary>
        private Node RAMLocationNode;

        /// <summary>
        /// ROM location
        /// </summary>
        private Node ROMLocationNode;

        /// <summary>
        /// IStorage Entries
        /// </summary>
        private LoadedEntity[] entities;

        /// <summary>
        /// Stream entries found by name in the backup's enumerated objects. mainData must exist for
        /// conversion to proceed; smallData may stay null.
        /// </summary>
        private FileObject mainData, smallData;

        /// <summary>
        /// Path of the opened backup file; Rollback moves this file back to the data file path.
        /// </summary>
        private string currentFileName = String.Empty;

        /// <summary>
        /// Native storage taken from iStorageWrapper once the backup is open.
        /// </summary>
        protected IStorage storage;

        /// <summary>
        /// Public so callers can reach the backup wrapper; Rollback closes its streams and storage
        /// if they are still open.
        /// </summary>
        public GALRALIX.DatabaseModel.Storage.IWrapper iStorageWrapper;
        /// <summary>
        /// workPath
        /// </summary>
        protected string workPath = String.Empty;

        /// <summary>
        /// Whole contents of the Small stream, already decrypted when crypted is true. When crypted
        /// is true, entities whose stream is Small are sliced from this array instead of being read
        /// from storage again.
        /// </summary>
        private byte[] small;

        /// <summary>
        /// Set by LoadAndConvert when the plain MainData header fails its check. Once set, the same
        /// decryption applies to Small and to every entity buffer for the rest of the run.
        /// </summary>
        private bool crypted;

        /// <summary>
        /// dataFile Path + fileName
        /// </summary>
        private string dataFile = String.Empty;

        /// <summary>
        /// Output names come from the directory and base name of dataFile. The data file gets the
        /// extension given for the current service, and the .ldo and .viw files sit beside it.
        /// Common.Data, Common.Model and Common.View are used directly, so they must already be set
        /// up before this call.
        /// </summary>
        public void ConvertFile(string dataFile, string backupFile)
        {
            Tracer.Indent();
            Tracer.WriteLine("ConvertFile", this.ToString());

            string fileName = Path.GetFileNameWithoutExtension(dataFile);
            string path = Path.GetDirectoryName(dataFile);
            string ext = Model.ServiceToExt(Common.Service);
            // The separator is added only when there is a directory part, so a bare file name
            // produces paths relative to the current directory.
            if (!String.IsNullOrEmpty(path))
                path += Path.DirectorySeparatorChar;

            //
            // Create Data
            //
            IWrapper dataWrapper = Factory.Instance.CreateWrapper();
            // Kept in the field so Rollback can delete this file and derive the .viw path from it.
            this.dataFile = path + fileName + ext;
            dataWrapper.CreateStorage(this.dataFile);
            Common.Data.Root.Wrapper = dataWrapper;

            //
            // Create Extended (*.ldo)
            //
            string extendFile = path + fileName + ".ldo";
            Common.Data.Root.ExtStorage.Create(extendFile);

            //
            // Create View
            //
            string viewFile = path + fileName + ".viw";

            IWrapper viewWrapper = Factory.Instance.CreateWrapper();
            viewWrapper.CreateStorage(viewFile);
            Common.Model.ViewStorage = viewWrapper;

            // Save view
            Stream stream = Stream.Null;

            // stream starts as Stream.Null, so the finally block can call Close even when
            // GetWriteStream throws.
            try
            {
                stream = Common.Model.ViewStorage.GetWriteStream("view");
                // View settings are refreshed first, and the view object is then written as XML
                // into the "view" stream of the view storage.
                Common.View.UpdateSettings();
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(View));
                xs.Serialize(stream, Common.View);
            }
            finally
            {
                stream.Close();
            }

            //
            // Create IStorage object for reading backup
            //
            iStorageWrapper = (Storage.Ole2.Windows.IStorageWrapper)Storage.Factory.Instance.CreateWrapper();
            // Remembered so Rollback knows which file to move back.
            currentFileName = backupFile;
            iStorageWrapper.OpenStorage(backupFile);
            storage = iStorageWrapper.Storage;

            // The base name passed in is used only for the trace message.
            LoadAndConvert(fileName);

            Tracer.Unindent();
        }

        /// <summary>
        /// Undoes a conversion. It closes the view storage first, so the .viw file is no longer
        /// held open, then deletes the new data and view files. Next it closes every open backup
        /// stream and the backup storage, and finally moves the backup file to the data file's
        /// name. Deleting the data file beforehand matters because File.Move throws when the
        /// destination already exists. Relies on dataFile and currentFileName having been set by
        /// ConvertFile.
        /// </summary>
        public void Rollback()
        {
            string fileName = Path.GetFileNameWithoutExtension(dataFile);
            string path = Path.GetDirectoryName(dataFile);
            string ext = Path.GetExtension(dataFile);
            string viewFile = Path.Combine(path, fileName + ".viw");

            if (Common.Model.ViewStorage != null)
                Common.Model.ViewStorage.CloseStorage();

            if (File.Exists(dataFile))
                File.Delete(dataFile);
            if (File.Exists(viewFile))
                File.Delete(viewFile);

            // Open streams are closed before CloseStorage, so the backup file is released before
            // it is moved.
            if ((iStorageWrapper != null) && (iStorageWrapper.Storage != null))
            {
                if (iStorageWrapper.FileObjectsCollection != null)
                {
                    foreach (FileObject obj in iStorageWrapper.FileObjectsCollection)
                    {
                        if (obj.FileStream != null)
                            obj.FileStream.Close();
                    }
                }
				iStorageWrapper.CloseStorage();
            }
            File.Move(currentFileName, dataFile);
        }

        /// <summary>
        /// Converts 4 Bytes to Int32
        /// </summary>
        private Int64 Convert4bToInt32(byte b0, byte b1, byte b2, byte b3)
        {
            // Combines the bytes big-endian, with b0 most significant. Widening to Int64 first
            // keeps a b0 of 0x80 or more positive: bytes 0x80, 0, 0, 1 give 2147483649.
            return (Int64)b0 << 24 | (Int64)b1 << 16 | (Int64)b2 << 8 | b3;
        }

        /// <summary>
        /// Tests whether template occurs in bData starting at startPosition. A null bData never
        /// matches, while a null template always does.
        /// </summary>
        private bool IsEqualBytes(byte[] bData, int startPosition, byte[] template)
        {
            if (null == bData)
            {
                return false;
            }

            if (null == template)
            {
                return true;
            }

            // Not enough bytes remain for the template: for example, length 10, start 8 and a
            // 3-byte template returns false before the loop runs.
            if ((bData.Length - startPosition) < template.Length)
            {
                return false;
            }

            for (int i = 0; i < template.Length; i++)
            {
                if (bData[i + startPosition] != template[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Traces the count, then raises GetEntityCount only if there is a subscriber.
        /// </summary>
        protected void OnGotEntityCount(int count)
        {
            Tracer.Indent();
            Tracer.WriteLine("OnGotEntityCount " + count.ToString(), this.ToString());
            if (GetEntityCount != null)
                GetEntityCount(count);
            Tracer.Unindent();
        }

        protected void OnGotNextEntity(int count, string name)
        {
            if (GetNextEntity != null)
                GetNextEntity(count, name);
        }

        protected void OnStartProcess()
        {
            if (StartProcess != null)
                StartProcess();
        }

        protected void OnFinishProcess()
        {
            if (FinishProcess != null)
                FinishProcess();
        }

        /// <summary>
        /// Each byte becomes two hex digits, with a leading zero added for values below 0x10, and
        /// the joined text is upper-cased. For example, bytes 0x0A, 0xFF give "0AFF". Reading
        /// hash.Length makes a null array throw NullReferenceException.
        /// </summary>
        public string ConvertHashBytesToString(byte[] hash)
        {
            string resStr = String.Empty;
            string str = String.Empty;
            for (int i = 0; i < hash.Length; i++)
            {
                str = Convert.ToString(hash[i], 16);
                if (str.Length == 1)
                    str = "0" + str;
                resStr += str;
            }
            return resStr.ToUpper();
        }

        /// <summary>
        /// Create Folder in exist storage
        /// </summary>
        private Node CreateFolder(string path, Node root)
        {
            // Walks or builds a folder chain below root, one path segment at a time, and returns
            // the deepest folder.
            Node node = root;
            Node newNode = null;
            string[] nodeNames = path.Split('\\'); // device paths, as LoadedEntity split them

            foreach (string nodeName in nodeNames)
            {
                // Empty segments produced by leading, trailing or doubled backslashes are skipped,
                // so \A\\B\ walks only A, then B.
                if (nodeName != "")
                {
                    NodesCollection children = Common.Data.GetNodes(node);
                    newNode = null;
                    foreach (Node n in children)
                    {
                        // Matching is by exact, case-sensitive title, and the first match is
                        // reused, so entities that share a path share the same folders.
                        if (n.Title == nodeName)
                        {
                            newNode = n;
                            break;
                        }
                    }
                    if (newNode == null)
                    {
                        // Missing levels are created as folder nodes and typed immediately, so the
                        // next entity with the same path finds and reuses them.
                        newNode = Common.Data.AddNode(nodeName, node, NodeTypeEnum.Folder, true);
                        Common.Data.SetTypes(newNode);
                    }
                    node = newNode;
                }
            }
            // An empty or separator-only path returns root itself.
            return node;
        }

        /// <summary>
        /// Writes the full set of device properties: size, record count, location, three
        /// timestamps, version and MD5.
        /// </summary>
        private void AddAllProperties(Node node, DeviceEntity entity)
        {
            #region
            // Info
            Common.Data.AddProperty("Size", node, entity.Size);
            Common.Data.AddProperty("Record Count", node, entity.RecordCount);
            // A location of "card" in any letter case is shown as "External Card"; every other
            // location is stored as given.
            if (entity.Location.ToLower() != "card")
                Common.Data.AddProperty("Location", node, entity.Location);
            else
                Common.Data.AddProperty("Location", node, "External Card");

            #region
            // Time
            DateTime na = new DateTime(0);
            // DateTime(0) marks an absent timestamp, which is stored as the text "N/A" rather than
            // as a date.
            if (entity.Created != na)
                Common.Data.AddProperty("Create Time", node, entity.Created);
            else
                Common.Data.AddProperty("Create Time", node, "N/A");
            if (entity.Modified != na)
                Common.Data.AddProperty("Modified Time", node, entity.Modified);
            else
                Common.Data.AddProperty("Modified Time", node, "N/A");
            if (entity.Backup != na)
                Common.Data.AddProperty("Backup Time", node, entity.Backup);
            else
                Common.Data.AddProperty("Backup Time", node, "N/A");
            #endregion

            Common.Data.AddProperty("Version", node, entity.Version);
            string hash = ConvertHashBytesToString(entity.Hash);
            // This is hash of empty byte array
            if (hash.Equals("00000000000000000000000000000000"))
                hash = "d41d8cd98f00b204e9800998ecf8427e";

            Common.Data.AddProperty(Hashes.nameMD5, node, hash);
            #endregion
        }

        /// <summary>
        /// Method to add data and properties of device entity
        /// </summary>
        /// <param name="entity">device entity</param>
        /// <param name="bData">data buffer</param>
        public void AddData(DeviceEntity entity, byte[] bData)
        {
            Tracer.Indent();
            Tracer.WriteLine("AddData " + entity.Name, this.ToString());

            Node node = null;
            Value v = null;

            // The header text read by LoadAndConvert selects the layout. Folder nodes are created
            // on first use and cached in fields, so every entity of one run lands under the same
            // folders.
            switch (oldFileHeader.head)
            {
                // Databases
                case MyConvert.BLACKBERRY_HEADER:        // BlackBerry
                    // For BlackBerry, the entity named "Memory" becomes its own node directly
                    // under the device. Every other entity goes under Databases and gets Record
                    // Count, Size and MD5, but not the full AddAllProperties set.
                    if (entity.Name == "Memory")
                    {
                        memoryNode = Common.Data.AddNode("Memory Image", device, NodeTypeEnum.Locked, false);
                        node = memoryNode;
                    }
                    else
                    {
                        if (databasesNode == null)
                        {
                            databasesNode = Common.Data.AddNode("Databases", device, NodeTypeEnum.Folder, true);
                            Common.Data.SetTypes(databasesNode);
                        }
                        node = Common.Data.AddNode(entity.Name, databasesNode, NodeTypeEnum.Locked, false);
                        Common.Data.AddProperty("Record Count", node, entity.RecordCount);
                    }
                    // The raw bytes become the node's binary data entity; the properties are then
                    // added, saved and typed.
                    v = new Value(bData, DataType.Binary, node);
                    node.DataEntity = v;

                    Common.Data.AddProperty("Size", node, entity.Size);
                    // The hash is stored exactly as converted here, without the empty-data
                    // replacement that AddAllProperties makes.
                    Common.Data.AddProperty(Hashes.nameMD5, node, ConvertHashBytesToString(entity.Hash));

                    Common.Data.SaveProperty(node);
                    Common.Data.SetTypes(node);
                    break;
                case MyConvert.WINCE_HEADER:       // Windows CE
                    // Only a location of exactly "Database" (case-sensitive) goes under Databases;
                    // anything else is filed under Files, following the entity's path.
                    if (entity.Location == "Database")
                    {
                        if (databasesNode == null)
                        {
                            databasesNode = Common.Data.AddNode("Databases", device, NodeTypeEnum.Folder, true);
                            Common.Data.SetTypes(databasesNode);
                        }
                        node = Common.Data.AddNode(entity.Name, databasesNode, NodeTypeEnum.Locked, false);
                    }
                    else
                    {
                        if (filesNode == null)
                        {
                            filesNode = Common.Data.AddNode("Files", device, NodeTypeEnum.Folder, true);
                            Common.Data.SetTypes(filesNode);
                        }
                        node = CreateFolder(entity.Path, filesNode);
                        node = Common.Data.AddNode(entity.Name, node, NodeTypeEnum.Locked, false);
                    }
                    v = new Value(bData, DataType.Binary, node);
                    node.DataEntity = v;

                    // Add DeviceInfo
                    AddAllProperties(node, entity);

                    Common.Data.SaveProperty(node);
                    Common.Data.SetTypes(node);
                    break;

                case MyConvert.PALM_DEMO_HEADER:        // Palm OS Demo
                case MyConvert.PALM_HEADER:        // Palm OS
                    // The cast requires a LoadedEntity, which is what LoadAndConvert passes. An
                    // identifier of "memoryimage" in any letter case becomes a node named after
                    // its location under Memory Images, and break then skips the database
                    // handling.
                    if (((LoadedEntity)entity).identifier.ToLower() == "memoryimage")
                    {
                        if (memoryNode == null)
                        {
                            memoryNode = Common.Data.AddNode("Memory Images", device, NodeTypeEnum.Folder, true);
                            Common.Data.SetTypes(memoryNode);
                        }
                        node = Common.Data.AddNode(entity.Location, memoryNode, NodeTypeEnum.Locked, false);
                        v = new Value(bData, DataType.Binary, node);
                        node.DataEntity = v;

                        // Add DeviceInfo
                        AddAllProperties(node, entity);

                        Common.Data.SaveProperty(node);
                        Common.Data.SetTypes(node);
                        break;
                    }

                    // Size is replaced by the actual data length before AddAllProperties writes
                    // it.
                    entity.Size = bData.Length;
                    if (databasesNode == null)
                    {
                        databasesNode = Common.Data.AddNode("Databases", device, NodeTypeEnum.Folder, true);
                        Common.Data.SetTypes(databasesNode);
                    }
                    if (card0Node == null)
                    {
                        card0Node = Common.Data.AddNode("PalmCard", databasesNode, NodeTypeEnum.Folder, true);
                        Common.Data.SetTypes(card0Node);
                    }
                    // RAM and ROM entries get their own folders inside PalmCard. Any other
                    // location hangs its path directly off Databases, outside PalmCard.
                    if (entity.Location.ToLower() == "ram")
                    {
                        if (RAMLocationNode == null)
                        {
                            RAMLocationNode = Common.Data.AddNode("in RAM", card0Node, NodeTypeEnum.Folder, true);
                            Common.Data.SetTypes(RAMLocationNode);
                        }
                        node = CreateFolder(entity.Path, RAMLocationNode);
                    }
                    else if (entity.Location.ToLower() == "rom")
                    {
                        if (ROMLocationNode == null)
                        {
                            ROMLocationNode = Common.Data.AddNode("in ROM", card0Node, NodeTypeEnum.Folder, true);
                            Common.Data.SetTypes(ROMLocationNode);
                        }
                        node = CreateFolder(entity.Path, ROMLocationNode);
                    }
                    else
                        node = CreateFolder(entity.Path, databasesNode);
                    node = Common.Data.AddNode(entity.Name, node, NodeTypeEnum.Locked, false);
                    v = new Value(bData, DataType.Binary, node);
                    node.DataEntity = v;

                    // Add DeviceInfo
                    AddAllProperties(node, entity);

                    Common.Data.SaveProperty(node);
                    Common.Data.SetTypes(node);
                    break;
                default:							// PDA formats
                    // Unknown headers file every entity under Files by path, with Size taken from
                    // the data length.
                    entity.Size = bData.Length;
                    if (filesNode == null)
                    {
                        filesNode = Common.Data.AddNode("Files", device, NodeTypeEnum.Folder, true);
                        Common.Data.SetTypes(filesNode);
                    }
                    node = CreateFolder(entity.Path, filesNode);
                    node = Common.Data.AddNode(entity.Name, node, NodeTypeEnum.Locked, false);
                    v = new Value(bData, DataType.Binary, node);
                    node.DataEntity = v;

                    // Add DeviceInfo
                    AddAllProperties(node, entity);

                    Common.Data.SaveProperty(node);
                    Common.Data.SetTypes(node);
                    break;
            }
            Tracer.Unindent();
        }

        /// <summary>
        /// Copies a whole backup stream into memory and returns it as a MemoryStream, decrypting it
        /// first when crypted is true.
        /// </summary>
        protected void LoadToStream(FileObject md, ref Stream stream, bool crypted)
        {
            byte[] buffer = new byte[md.FileStream.Length];
            md.FileStream.Read(buffer, 0, (int)md.FileStream.Length);

            if (crypted == true)
            {
                // DecryptData writes into a buffer as long as the input and returns the plaintext
                // size, which bounds the stream. For example, 4096 encrypted bytes that yield 4080
                // give a 4080-byte stream.
                Cryptor.SetService(ServiceEnum.None, "");
                byte[] buffItemCrypt = new byte[buffer.Length];
                // Pinning fixes the array in place while native code writes through the raw
                // pointer; the handle is freed as soon as decryption returns.
                System.Runtime.InteropServices.GCHandle pinHdl = System.Runtime.InteropServices.GCHandle.Alloc(buffItemCrypt, System.Runtime.InteropServices.GCHandleType.Pinned);
                IntPtr buffDataCryptPtr = pinHdl.AddrOfPinnedObject();

                int size = Cryptor.DecryptData(buffer, buffDataCryptPtr);

                pinHdl.Free();

                stream = new MemoryStream(buffItemCrypt, 0, size);
            }
            else
                stream = new MemoryStream(buffer, 0, (int)md.FileStream.Length);
        }

        /// <summary>
        /// Runs the full conversion of the opened backup. The steps are: locate MainData and Small,
        /// read the header with or without decryption, load Small, parse the entity table, create
        /// the device node with its properties, then load each entity and add it through AddData,
        /// and finally close the backup.
        /// </summary>
        protected void LoadAndConvert(string deviceName)
        {
            // Cached folder nodes and the crypted flag are cleared, so a second run on the same
            // instance builds a fresh tree instead of adding to folders from the previous device.
            databasesNode = null;
            memoryNode = null;
            filesNode = null;
            card0Node = null;
            RAMLocationNode = null;
            ROMLocationNode = null;
            device = null;
            crypted = false;

            Tracer.Indent();
            Tracer.WriteLine("LoadAndConvert " + deviceName, this.ToString());
            OnStartProcess();

            mainData = null;
            smallData = null;
            // Fills FileObjectsCollection with the backup's entries, which the loop then scans by
            // name, stopping early once both streams are found.
            iStorageWrapper.EnumIStorageObject();

            foreach (GALRALIX.DatabaseModel.Storage.FileObject md in iStorageWrapper.FileObjectsCollection)
            {
                if (md.FileName == "MainData")
                    mainData = md;
                if (md.FileName == "Small")
                    smallData = md;
                if ((mainData != null) && (smallData != null))
                    break;
            }
            // Without MainData there is no header or entity table, so conversion stops before any
            // node is created.
            if (mainData == null)
                throw new InvalidDataException("No MainData stream in backup file");

            Stream stream = null;

            // try not crypted
            if (mainData != null)
            {
                // The stream is opened for exclusive read-write access; the header is then parsed
                // from the in-memory copy that LoadToStream returns.
                mainData.FileStream = iStorageWrapper.Storage.OpenStream(mainData.FileName, (uint)(Win32.STGM.STGM_READWRITE | Win32.STGM.STGM_SHARE_EXCLUSIVE));

                LoadToStream(mainData, ref stream, crypted);

                oldFileHeader.readFromStream(stream, false);
            }
            // A header that does not start with "PD" is taken to mean the plain read failed.
            // MainData is then reopened from its start and read again with decryption, and crypted
            // stays set for all later data.
            if (oldFileHeader.head.StartsWith("PD") == false && mainData.FileStream != null)
            {      	// if not opened try crypted
                mainData.FileStream.Close();
                mainData.FileStream = iStorageWrapper.Storage.OpenStream(mainData.FileName, (uint)(Win32.STGM.STGM_READWRITE | Win32.STGM.STGM_SHARE_EXCLUSIVE));

                crypted = true;
                LoadToStream(mainData, ref stream, crypted);

                oldFileHeader.readFromStream(stream, false);
            }

            // The in-memory stream still holds the header and the entity table, so the file stream
            // can be closed at this point.
            if (mainData.FileStream != null)
            {
                mainData.FileStream.Close();
                mainData.FileStream = null;
            }

            // Small is read in full. When the data is encrypted, it is decrypted and trimmed to
            // the returned size, so later slices index plaintext.
            if (smallData != null)
            {
                small = null;
                smallData.FileStream = iStorageWrapper.Storage.OpenStream(smallData.FileName, (uint)(Win32.STGM.STGM_READWRITE | Win32.STGM.STGM_SHARE_EXCLUSIVE));
                MyConvert.readByteStream(smallData, (UInt32)smallData.FileStream.Length, out small);
                smallData.FileStream.Close();
                smallData.FileStream = null;
                if (crypted == true)
                {
                    Cryptor.SetService(ServiceEnum.None, "");
                    byte[] buffItemCrypt = new byte[small.Length];
                    System.Runtime.InteropServices.GCHandle pinHdl = System.Runtime.InteropServices.GCHandle.Alloc(buffItemCrypt, System.Runtime.InteropServices.GCHandleType.Pinned);
                    IntPtr buffDataCryptPtr = pinHdl.AddrOfPinnedObject();

                    int size = Cryptor.DecryptData(small, buffDataCryptPtr);

                    pinHdl.Free();

                    small = new byte[size];
                    Array.Copy(buffItemCrypt, 0, small, 0, size);
                }
            }
            // The count is checked against the bytes left after the header, so a corrupt count
            // cannot size the entities array beyond what the stream holds. For example, 80
            // entities with 50 bytes left is rejected.
            long entityCount = (long)oldFileHeader.count;
            if (entityCount < 0 || entityCount > stream.Length - stream.Position)
                throw new InvalidDataException("Invalid entity count in backup file");

            OnGotEntityCount((int)oldFileHeader.count);
            // Entity records are read one after another from the same stream, each parse
            // continuing where the previous one stopped.
            entities = new LoadedEntity[(Int32)oldFileHeader.count];
            for (int i = 0; i < (Int32)oldFileHeader.count; i++)
                entities[i] = LoadedEntity.GetInstance(stream, oldFileHeader.head, crypted);

            // Add Device Information
            switch (oldFileHeader.head)
            {
                // Databases
                case MyConvert.BLACKBERRY_HEADER:        // BlackBerry
                    device = Common.Data.AddNode("RIM Blackberry", true);
                    break;
                case MyConvert.WINCE_HEADER:       // Windows CE
                    device = Common.Data.AddNode("WindowsCE/PocketPC", true);
                    Common.Data.AddProperty ("Vendor", device, "PocketPC Vendor");
                    Common.Data.AddProperty ("Device", device, "PocketPC/WindowsCE Device");
                    break;
                case MyConvert.PALM_HEADER:        // Palm OS
                    device = Common.Data.AddNode("Palm OS - Based Device", true);
                    break;

                case MyConvert.PALM_DEMO_HEADER:        // Palm OS Demo
                    device = Common.Data.AddNode("Palm Demo", true);
                    break;
                default:							// PDA formats
                    // Known headers get fixed device titles; any other header text becomes the
                    // device node's title itself.
                    device = Common.Data.AddNode(oldFileHeader.head, true);
                    break;
            }

            Common.Data.AddProperty("File version", device, oldFileHeader.version);

            // Acquisition time
            DateTime tmp = MyConvert.convertBytesToDateTime(oldFileHeader.sysTime);
            // DateTime.MinValue results are left out, so only timestamps that converted to a real
            // date become properties.
            if (DateTime.MinValue != tmp)
                Common.Data.AddProperty("Acquisition Time", device, tmp);

            // Device time
            tmp = MyConvert.convertBytesToDateTime(oldFileHeader.deviceTime);
            if (DateTime.MinValue != tmp)
                Common.Data.AddProperty("Device Time", device, tmp);

            // Device TimeStamp
            tmp = MyConvert.convertBytesToDateTime(oldFileHeader.deviceTimeStamp);
            if (DateTime.MinValue != tmp)
                Common.Data.AddProperty("Device Time Stamp", device, tmp);

            // The device properties are saved and the node typed only after all of them have been
            // added.
            Common.Data.SaveProperty(device);
            Common.Data.SetTypes(device);

            for (int i = 0; i < (Int32)oldFileHeader.count; i++)
            {
                int offset = 0;
                // Despite its name, offset is the byte count to read: the entity size when
                // needToRead is set, otherwise zero.
                offset = (entities[i].needToRead == true) ? entities[i].Size : 0;

                uint position = entities[i].streamOffset;

                // For PDA - entities at small stream are with different offset
                if (oldFileHeader.head == MyConvert.WINCE_HEADER)
                {
                    // Windows CE entries stored in Small sit 10 bytes past their recorded offset,
                    // so a recorded offset of 200 is read from 210.
                    if (entities[i].streamName.ToLower() == "small")
                        position += 10;
                }
                byte[] buffer = null;
                if (crypted == true)
                {
                    if (entities[i].streamName.ToLower() == "small")
                    {
                        // Bounds check before slicing the decrypted Small array: with 1000 bytes,
                        // position 990 and a count of 20, it throws because 20 > 1000 - 990.
                        if (small == null || offset < 0 || position > small.Length || offset > small.Length - position)
                            throw new InvalidDataException("Invalid entity bounds in backup file");
                        buffer = new byte[offset];
                        Array.Copy(small, position, buffer, 0, offset);

                    }
                    else
                    {
                        // Entities in other streams are read raw from storage, then decrypted and
                        // trimmed in the same way as MainData.
                        buffer = entities[i].LoadData(iStorageWrapper, (uint)offset, position, true);

                        Cryptor.SetService(ServiceEnum.None, "");
                        byte[] buffItemCrypt = new byte[buffer.Length];
                        System.Runtime.InteropServices.GCHandle pinHdl = System.Runtime.InteropServices.GCHandle.Alloc(buffItemCrypt, System.Runtime.InteropServices.GCHandleType.Pinned);
                        IntPtr buffDataCryptPtr = pinHdl.AddrOfPinnedObject();

                        int size = Cryptor.DecryptData(buffer, buffDataCryptPtr);

                        pinHdl.Free();

                        buffer = new byte[size];
                        Array.Copy(buffItemCrypt, 0, buffer, 0, size);

                    }
                }
                else
                {
                    buffer = entities[i].LoadData(iStorageWrapper, (uint)offset, position, false);
                }
                entities[i].Size = buffer.Length;	// we need to correct entity size because of zeros at the end
                // AddData receives the corrected size, which it writes as the Size property.
                AddData(entities[i], buffer);

                // The index is zero-based, so the last event carries count - 1.
                OnGotNextEntity(i, entities[i].Path + entities[i].Name);
            }

            // Close all streams
            try
            {
			    // Release errors are caught and only traced, so FinishProcess is still raised
			    // after a failed close.
			    foreach (FileObject obj in iStorageWrapper.FileObjectsCollection)
				    if (obj.FileStream != null)
					    obj.FileStream.Close();
			    iStorageWrapper.CloseStorage();
            }
            catch (Exception e)
            {
                Tracer.WriteLine("error >> " + e.Message);
            }

            OnFinishProcess();
            Tracer.Unindent();
        }
    } // of class
} // of namespace
