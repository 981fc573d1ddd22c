/*
 * Drives the life of one database file through an IDBFormat: New, Open, Save, SaveAs, Close and
 * Delete each hand the file work to the format, and all but Delete raise a before and an after
 * event around it. New and Open start by calling Close, and when they fail they end in ClearAll,
 * which empties the stored name and clears the dirty flag. The dirty flag can be frozen by nested
 * InNotDetectChanges and OutNotDetectChanges calls. Separately, GetStorageRootNode builds a
 * detached copy of the Common.Data node tree for the format to store, holding either every
 * non-deleted node or only the checked ones.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Model.Utils;
using Model.Data;

using GALRALIX.DatabaseModel.Database;
using GALRALIX.DatabaseModel.Storage;
using static GALRALIX.DatabaseModel.Common;
using GALRALIX.DatabaseModel.Collections;
using GALRALIX.DatabaseModel.Disk;

using Foundation.Diagnostics;

using ExportLibrary;
using NodeTypeEnum = Model.Data.IconType;
using Column = GALRALIX.DatabaseModel.Database.Column;
using Row = GALRALIX.DatabaseModel.Database.Row;
using Settings = GALRALIX.DatabaseModel.Database.Settings;

namespace GALRALIX.DatabaseModel
{
    [Serializable]
    public class Model
    {
        //---	CreateEnter
        public delegate void DatabaseCreateEventHandler(string filename);
        public event DatabaseCreateEventHandler DatabaseCreating;
        public event DatabaseCreateEventHandler DatabaseCreated;
        //---	OpenEnter
        public delegate void DatabaseOpenEventHandler(string filename);
        public event DatabaseOpenEventHandler DatabaseOpening;
        public event DatabaseOpenEventHandler DatabaseOpened;
        //---	SaveEnter
        public delegate void DatabaseSaveEventHandler(string filename);
        public event DatabaseSaveEventHandler DatabaseSaving;
        public event DatabaseSaveEventHandler DatabaseSaved;
        //---	CloseEnter
        public delegate void DatabaseCloseEventHandler();
        public event DatabaseCloseEventHandler DatabaseClosing;
        public event DatabaseCloseEventHandler DatabaseClosed;
        //---	ClearedEnter
        public delegate void DatabaseCleareEventHandler();
        public event DatabaseCleareEventHandler DatabaseClearing;
        public event DatabaseCleareEventHandler DatabaseCleared;
        //---	ChangedEnter
        public delegate void DatabaseChangedEventHandler(object sender, EventArgs e);
        public event DatabaseChangedEventHandler DatabaseChanged;
        //---	AcquiredEnter
        public delegate void DatabaseAcquiredEventHandler();
        public event DatabaseAcquiredEventHandler DatabaseAcquired;
        //---	EnableCancelButtonEnter
        public delegate void EnableCancelButtonEventHandler( bool enable );
        public event EnableCancelButtonEventHandler EnableCancelButton;

        //---	IsDirtyChangedEnter
        public delegate void IsDirtyChangedEventHandler( bool value );
        public event IsDirtyChangedEventHandler IsDirtyChanged;

        private ServiceEnum convertFromService;
        public ServiceEnum ConvertFromService
        {
            get
            {
                return convertFromService;
            }
            set
            {
                convertFromService = value;
            }
        }
        IWrapper viewStorage_;
        // для того чтобы сохранялось состояние split для окна preview
        // необходимо при сериализации сохранить состояние
        public IWrapper ViewStorage
        {
            get
            {
                return viewStorage_;
            }
            set
            {
                viewStorage_ = value;
            }
        }
        private bool hasChangedSinceLastSave = false;
        /// <summary>
        /// While change detection is off, a write does nothing at all: the flag keeps its value and
        /// IsDirtyChanged is not raised. While it is on, every write raises IsDirtyChanged even
        /// when the value does not change, so setting false twice notifies twice.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return hasChangedSinceLastSave;
            }
            set
            {
                if( detectChanges_ == true )
                {
                    hasChangedSinceLastSave = value;
                    OnIsDirtyChanged( value );
                }
            }
        }

        /// <summary>
        /// Because of the as cast, this returns null when the format given to the constructor does
        /// not implement ICurrentFormat.
        /// </summary>
        public ICurrentFormat Format
        {
            get
            {
                return format_ as ICurrentFormat;
            }
        }

        /// <summary>
        /// Holds the path of the open file. Save treats an empty string as no database and returns
        /// at once, and ClearAll sets it back to empty.
        /// </summary>
        public string Database
        {
            get { return name_; }
            set { name_ = value; }
        }

        private IDBFormat format_ = null;

        private string name_ = string.Empty;
        //
        bool detectChanges_ = true;
        /// <summary>
        /// Stack of earlier detectChanges_ values. InNotDetectChanges pushes and
        /// OutNotDetectChanges pops, so suppression can nest and the outermost Out restores the
        /// state from before the first In.
        /// </summary>
        List<bool> backDetectChanges_ = new List<bool>();

        // Storage
        private Node GetLiveTree( Node rootNode, bool saveAll, ReportSettings settings )
        {
            // Only the root's shell is copied here, not its DataEntity. Its non-deleted direct
            // children are added without the saveAll and report filter that GetLive applies; that
            // filter starts one level down.
            Node root = new Node( rootNode.Title, rootNode.NodeType );
            
            root.PhisicalName = rootNode.PhisicalName;
            root.Wrapper = rootNode.Wrapper;
            root.ExtStorage = rootNode.ExtStorage;
            
            if( rootNode.Property != null )
            {
                root.Property = GetProperty( rootNode.Property );
            }
            if( rootNode.Settings != null )
            {
                root.Settings = GetSettings( rootNode.Settings );
            }

            foreach( Node node in rootNode.Nodes )
            {
                if (node.Deleted)
                    continue;
                root.Nodes.Add( GetLive(node, saveAll, settings) );
            }

            return root;
        }

        /// <summary>
        /// Only an acqInfo with two or more children is wrapped; with exactly one child, or none,
        /// the returned root is empty.
        /// </summary>
        private Node GetViewRootNode( Node acqInfo )
        {
            Node root = new Node();
            // не записываем пустые nodes
            if( acqInfo.Nodes.Count > 1 )
            {
                root.Add( acqInfo );
            }
            return root;
        }

        /// <summary>
        /// The copy keeps the title, type and data, with every grid row copied because all is true,
        /// but none of the property node's children.
        /// </summary>
        private Node GetProperty( Node node )
        {
            Node property = new Node( node.Title, node.NodeType );
            property.DataEntity = GetDataEntity( node, true );

            return property;
        }

        /// <summary>
        /// Whatever Clone does with the column list, the list is replaced by a new ArrayList of
        /// per-entry clones, so the copy never shares that list or its entries with the source.
        /// </summary>
        private Settings GetSettings( Settings settings )
        {
            Settings s = settings.Clone() as Settings;
            s.GridColumnsSettings = new ArrayList();
            foreach( GridColumnSettings gcs in settings.GridColumnsSettings )
            {
                s.GridColumnsSettings.Add( gcs.Clone() );
            }
            return s;
        }

        /// <summary>
        /// Builds the data for a copied node. A grid gets a new GridValue with the same column
        /// titles and the chosen rows, a single Value is returned as the same object, and any other
        /// entity, or none, gives null.
        /// </summary>
        private DataEntity GetDataEntity( Node node, bool all )
        {
            DataEntity dataEnitity = null;

            if( node.DataEntity != null )
            {
                if( node.DataEntity is GridValue )
                {
                    dataEnitity = new GridValue( node );

                    foreach( Column column in (node.DataEntity as GridValue).Columns )
                    {
                        (dataEnitity as GridValue).AddColumn( column.Title );
                    }

                    foreach( Row row in (node.DataEntity as GridValue).Rows )
                    {
                        // With all false only checked rows are kept: of three rows where only the
                        // second is checked, the copy has one row. Column titles are copied in
                        // full either way.
                        if( all == true || Common.Data.GetRowChecked( row ) == true )
                        {
                            Row newRow = (dataEnitity as GridValue).AddRow();
                            for( int i = 0 ; i < row.Values.Count ; i++ )
                            {
                                // Only RTF cells are cloned. A cell whose clone throws is logged
                                // and shared like the others, so the row keeps one value per column.
                                if( row[ i ].Type == DataType.RtfText )
                                {
                                    try
                                    {
                                        newRow.AddValue( row[ i ].Clone() as Value );
                                    }
                                    catch( System.Exception )
                                    {
                                        Tracer.WriteLine( "[EXEPTION]: Can't convert Text to RTF" );
                                        newRow.AddValue( row[ i ] );
                                    }
                                }
                                else
                                {
                                    newRow.AddValue( row[ i ] );
                                }
                            }
                        }
                    }
                }

                if( node.DataEntity is Value )
                {
                    dataEnitity = node.DataEntity;
                }
            }
            return dataEnitity;
        }

        /// <summary>
        /// Recursive copy used when only checked items are saved. It descends only into checked
        /// children and, through GetDataEntity with all false, keeps only checked grid rows.
        /// </summary>
        private Node GetSelected( Node node, bool saveAll, ReportSettings settings )
        {
            Node selected = new Node( node.Title, node.NodeType );

            selected.PhisicalName = node.PhisicalName;
            selected.Wrapper = node.Wrapper;
            selected.ExtStorage = node.ExtStorage;

            if( node.Property != null )
            {
                selected.Property = GetProperty( node.Property );
            }
            if( node.Settings != null )
            {
                selected.Settings = GetSettings( node.Settings );
            }

            selected.DataEntity = GetDataEntity( node, false );

            foreach( Node tmpNode in node.Nodes )
            {
                if( Common.Data.GetNodeChecked( tmpNode ) == true )
                {
                    // The child is copied before the filter below runs, so a folder's Nodes.Count
                    // already reflects its own filtered children. Since && binds before ||, a
                    // child is kept when saveAll is set, or when it is a Folder or DeleteFolder
                    // with at least one kept child, or when it is a grid, or when settings asks
                    // for its type. For example, a checked folder whose only child is dropped ends
                    // with no nodes and is dropped too. settings is read only when the earlier
                    // tests are false.
                    Node n = GetSelected( tmpNode, saveAll, settings );

                    // для case report
                    if( saveAll == true ||
                        ( ( n.NodeType == NodeTypeEnum.Folder || n.NodeType == NodeTypeEnum.DeleteFolder )
                          && n.Nodes.Count > 0 ||
                          n.IsGrid() || settings.NeedSaveNodeBinary( n.NodeType ) )
                    )
                    {
                        selected.Nodes.Add( n );
                    }
                }
            }

            return selected;
        }

        /// <summary>
        /// Recursive copy of the whole tree: deleted children are skipped, all grid rows are kept,
        /// and each copied child passes the same filter as in GetSelected.
        /// </summary>
        private Node GetLive( Node node, bool saveAll, ReportSettings settings )
        {
            Node live = new Node( node.Title, node.NodeType );

            live.PhisicalName = node.PhisicalName;
            live.Wrapper = node.Wrapper;
            live.ExtStorage = node.ExtStorage;

            if( node.Property != null )
            {
                live.Property = GetProperty( node.Property );
            }
            if( node.Settings != null )
            {
                live.Settings = GetSettings( node.Settings );
            }

            live.DataEntity = GetDataEntity( node, true );

            foreach( Node tmpNode in node.Nodes )
            {
                if (tmpNode.Deleted)
                    continue;
                Node n = GetLive( tmpNode, saveAll, settings );

                // для case report
                if( saveAll == true ||
                    ( ( n.NodeType == NodeTypeEnum.Folder || n.NodeType == NodeTypeEnum.DeleteFolder )
                      && n.Nodes.Count > 0 ||
                      n.IsGrid() || settings.NeedSaveNodeBinary( n.NodeType ) )
                )
                {
                    live.Nodes.Add( n );
                }
            }

            return live;
        }

        /// <summary>
        /// Root-level counterpart of GetSelected. Only checked direct children are copied, and they
        /// are added without the filter that applies further down; the root's own DataEntity is not
        /// copied.
        /// </summary>
        private Node GetSelectedTree( Node rootNode, bool saveAll, ReportSettings settings )
        {
            Node root = new Node( rootNode.Title, rootNode.NodeType );

            root.PhisicalName = rootNode.PhisicalName;
            root.Wrapper = rootNode.Wrapper;
            root.ExtStorage = rootNode.ExtStorage;

            if( rootNode.Property != null )
            {
                root.Property = GetProperty( rootNode.Property );
            }
            if( rootNode.Settings != null )
            {
                root.Settings = GetSettings( rootNode.Settings );
            }

            foreach( Node node in rootNode.Nodes )
            {
                if( Common.Data.GetNodeChecked( node ) == true )
                {
                    root.Nodes.Add( GetSelected( node, saveAll, settings ) );
                }
            }

            return root;
        }

        /// <summary>
        /// The copy always starts from Common.Data.Root; isSelected picks between the checked-only
        /// copy and the full non-deleted copy.
        /// </summary>
        public Node GetStorageRootNode( bool isSelected, bool saveAll, ReportSettings settings )
        {
            Node root = null;
            if( isSelected )
                root = GetSelectedTree( Common.Data.Root, saveAll, settings );
            else
                root = GetLiveTree( Common.Data.Root, saveAll, settings );

            return root;
        }


        /// <summary>
        /// The format given here does all file work, and the operations below call it directly.
        /// </summary>
        public Model( IDBFormat format )
        {
            format_ = format;
        }

        /// <summary>
        /// Maps the service to a file extension with its leading dot; for example, PDSService gives
        /// ".pda". An unlisted service fails Trace.Assert and yields an empty string if execution
        /// continues.
        /// </summary>
        public static string ServiceToExt( ServiceEnum service )
        {
            string ext = "";
            switch( service )
            {
                case ServiceEnum.CommonService:
                case ServiceEnum.PDSMagic:
                case ServiceEnum.CSEService:
                {
                    ext = ".cse";
                    break;
                }
                case ServiceEnum.PDSService:
                {
                    ext = ".pda";
                    break;
                }
                case ServiceEnum.DemoService:
                case ServiceEnum.NarcoService:
                case ServiceEnum.NarcoMedia:
                case ServiceEnum.NarcoMobile:
	            case ServiceEnum.VACService:
	            {
		            ext = ".pds";
		            break;
	            }
	            default:
	            {
		            Trace.Assert( false );
		            break;
	            }
            }
            return ext;

        }
        /// <summary>
        /// Only Image, Sound and Binary count as binary. Number, like any other type, falls through
        /// to the default branch and gives false.
        /// </summary>
        public bool IsBinaryType( DataType type )
        {
            bool bres = false;
            switch( type )
            {
                case DataType.Image:
                case DataType.Sound:
                case DataType.Binary:
                    bres = true;
                    break;

                case DataType.Number:

                default:
                    bres = false;
                    break;
            }
            return bres;
        }
        /// <summary>
        /// True for a node holding one Value of a binary type, or for any grid whatever its size or
        /// content.
        /// </summary>
        public bool CanExportData( Node node )
        {
            return node != null &&
                node.DataEntity != null &&
                ( ( node.DataEntity is Value && IsBinaryType( ( node.DataEntity as Value ).Type ) ) ||
                node.DataEntity is GridValue );
        }
        /// <summary>
        /// Any entity that is not a Value is read as a GridValue. A grid qualifies only with
        /// exactly one column and one row whose first value is binary, so a grid with one row and
        /// two columns gives false.
        /// </summary>
        public bool CanOpenData( Node node )
        {
            if( node != null && node.DataEntity != null )
            {
                if( node.DataEntity is Value )
                {
                    return IsBinaryType( ( node.DataEntity as Value ).Type );
                }
                else
                {
                    GridValue grid = (node.DataEntity as GridValue);
                    if( grid.Columns.Count == 1 && grid.Rows.Count == 1 && IsBinaryType( grid.Rows[ 0 ].Values[ 0 ].Type ) )
                        return true;
                    else
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Open refuses the file when this returns false.
        /// </summary>
        public bool IsCurrentFormat( string fileName )
        {
            return format_.VersionControl( fileName );
        }

        /// <summary>
        /// The catch rethrows the exception unchanged; the try exists so that the finally undoes
        /// the trace indent.
        /// </summary>
        public void Delete( string filename )
        {
            try
            {
                Tracer.Indent();

                Tracer.WriteLine( "Delete " + filename, "Model" );

                format_.DeleteFiles( filename );
            }
            catch( System.Exception )
            {
                throw;
            }
            finally
            {
                Tracer.Unindent();
            }
        }

        /// <summary>
        /// The steps run in this order: close the current database, store the new name so Creating
        /// handlers already see it in Database, let the format create the file, then raise Created.
        /// Any exception, including one from a handler, runs ClearAll, which empties the name
        /// again, before it propagates.
        /// </summary>
        public void New( string filename )
        {
            try
            {
                Tracer.Indent();

                Tracer.WriteLine( "New " + filename, "Model" );

                Close();
                
                name_ = filename;

                OnDatabaseCreating( filename );

                format_.New( filename );

                OnDatabaseCreated( filename );
            }
            catch
            {
                ClearAll();

                throw;
            }
            finally
            {
                Tracer.Unindent();
            }
        }

        /// <summary>
        /// The name is stored only after the format opens the file, and OnDatabaseOpened clears
        /// IsDirty after its handlers run. A storage exception becomes a ModelException with the
        /// same message, and a ModelException passes through. Anything else, including the failed
        /// version check below, becomes a ModelException with a fixed message, so "Not supported
        /// format" only reaches the trace. Each of these paths runs ClearAll before throwing.
        /// </summary>
        public void Open( string filename )
        {
            try
            {
                Tracer.Indent();

                Tracer.WriteLine( "Open " + filename, "Model" );

                Close();

                OnDatabaseOpening( filename );

                if( IsCurrentFormat( filename ) == false )
                {
                    throw new System.Exception( "Not supported format" );
                }

                format_.Open( filename );

                name_ = filename;

                OnDatabaseOpened( filename );
            }
            catch( GALRALIX.DatabaseModel.Storage.Exception stE )
            {
                Tracer.WriteLine( stE.Message, "Model.Open" );

                ClearAll();
                throw new ModelException( stE.Message );
            }
            catch( ModelException de )
            {
                Tracer.WriteLine( de.Message, "Model.Open" );

                ClearAll();

                throw;
            }
            catch( System.Exception e )
            {
                Tracer.WriteLine( e.Message, "Model.Open" );

                Tracer.WriteLine( e.StackTrace, "Model.Open" );

                ClearAll();
                throw new ModelException( "Application.CaseOpeningError" );
            }
            finally
            {
                Tracer.Unindent();
            }

        }

        public void Save()
        {
            try
            {
                Tracer.Indent();

                Tracer.WriteLine( "Save " + Database, "Model" );
                // An empty name returns before any event is raised; the finally still undoes the
                // indent.
                if( Database == string.Empty )
                    return;

                OnDatabaseSaving( Database );

                // Saving has already been raised at this point, so a missing file gives Saving
                // without Saved.
                if( File.Exists( Database ) == false )
                {
                    Tracer.WriteLine( "File " + Database + " not exists" );

                    throw new FileNotFoundException( "File " + Database + " not exists" );
                }

                // This runs before format_.Save, so it has completed before the format writes the
                // file.
                Common.View.UpdateSettings();

                format_.Save( Database );

                // сбрасывать в false IsDirty при сохранении 
                // потому что базу могут сохранить и сразу попытаться закрыть
                IsDirty = false;

                OnDatabaseSaved( Database );
            }
            catch( System.Exception e )
            {
                Tracer.WriteLine( e.Message, "Model.Save" );

                throw;
            }
            finally
            {
                Tracer.Unindent();
            }
        }

        /// <summary>
        /// The current file must exist, and this check throws before any event is raised.
        /// </summary>
        public void SaveAs( string fileName )
        {
            Tracer.Indent();

            if( File.Exists( Database ) == false )
            {
                Tracer.WriteLine( "File " + Database + " not exists" );
                Tracer.Unindent();

                throw new FileNotFoundException( "File " + Database + " not exists" );
            }

            OnDatabaseSaving( fileName );

            // The target gets the extension of Common.Service when its own lower-cased extension
            // differs. With the CSE service, "case.CSE" stays as it is, while "case.txt" becomes
            // "case.txt.cse".
            string currentExt = Path.GetExtension( fileName ).ToLower();
            string ext = string.Empty;

            ext = ServiceToExt( Common.Service );

            if( currentExt != ext )
                fileName += ext;

            // Kept before the try so the IOException branch can reopen the original file after
            // ClearAll has emptied the name.
            string databaseFileName = Database;

            try
            {
                format_.SaveAs( Database, fileName );
                // The name and the dirty flag change only after format_.SaveAs has returned.
                name_ = fileName;
                IsDirty = false;
            }
            catch( System.IO.IOException e )
            {
                //после попытки сохранения произошла ошибка, так как 
                //файл с которого открываем файл открыт, по этому заново
                //открываем исходный файл
                OnDatabaseClosing();
                ClearAll();
                OnDatabaseClosed();
                // Open itself starts with Close, so Closing and Closed are raised again before the
                // original file is reopened.
                Open( databaseFileName );

                Tracer.Unindent();
                throw e;
            }
            catch( BadStorage )
            {
                OnDatabaseClosing();
                ClearAll();
                // Unlike ClearAll alone, this leaves Database null rather than empty.
                name_ = null;
                OnDatabaseClosed();

                Tracer.Unindent();
                throw;
            }

            OnDatabaseSaved( fileName );

            Tracer.Unindent();
        }

        /// <summary>
        /// Only IOException and ModelException are logged and swallowed, so New and Open carry on
        /// when closing fails that way. If format_.Close throws one of them, ClearAll and the
        /// Closed event are skipped. Other exceptions propagate.
        /// </summary>
        public void Close()
        {
            try
            {
                Tracer.Indent();
                Tracer.WriteLine( "Close" , "Model" );

                OnDatabaseClosing();
                
                format_.Close();
                ClearAll();

                OnDatabaseClosed();
            }
            catch( System.IO.IOException e )
            {
                Tracer.WriteLine( e.Message, "Model.Close" );
                Tracer.WriteLine( e.StackTrace, "Model.Close" );
            }
            catch( ModelException e )
            {
                Tracer.WriteLine( e.Message, "Model.Close" );
                Tracer.WriteLine( e.StackTrace, "Model.Close" );
            }
            finally
            {
                Tracer.Unindent();
            }
        }
        /// <summary>
        /// Cleanup runs on the file before UnSaveObsolete, and both go straight to the format with
        /// no events or tracing.
        /// </summary>
        public void UnSaveObsolete( string filename )
        {
            format_.Cleanup( filename );
            format_.UnSaveObsolete( filename );

        }
        public void Rollback()
        {
            format_.Rollback();
        }

        /// <summary>
        /// The reset happens between the Clearing and Cleared events. Setting IsDirty here has no
        /// effect while change detection is off.
        /// </summary>
        public void ClearAll()
        {
            OnDatabaseClearing();

            name_ = String.Empty;
            IsDirty = false;

            OnDatabaseCleared();
        }

        private void OnDatabaseCreated( string filename )
        {
            if( DatabaseCreated != null )
                DatabaseCreated( filename );
        }

        private void OnDatabaseCreating( string filename )
        {
            if( DatabaseCreating != null )
                DatabaseCreating( filename );
        }

        public void OnDatabaseOpening( string filename )
        {
            if( DatabaseOpening != null )
                DatabaseOpening( filename );
        }

        /// <summary>
        /// IsDirty is cleared after the handlers run, so any change they report while the database
        /// opens does not leave it dirty.
        /// </summary>
        public void OnDatabaseOpened( string filename )
        {
            if( DatabaseOpened != null )
                DatabaseOpened( filename );
            IsDirty = false;
        }
        /// <summary>
        /// The flag is set before handlers run, so they already see IsDirty as true.
        /// </summary>
        public void OnDatabaseChanged()
        {
            IsDirty = true;
            if (DatabaseChanged != null)
                DatabaseChanged( this, EventArgs.Empty );
        }

        public void OnDatabaseClosing()
        {
            if( DatabaseClosing != null )
                DatabaseClosing();
        }

        public void OnDatabaseClosed()
        {
            if( DatabaseClosed != null )
                DatabaseClosed();
        }

        public void OnDatabaseSaving( string filename )
        {
            if( DatabaseSaving != null )
                DatabaseSaving( filename );
        }

        public void OnDatabaseSaved( string filename )
        {
            if( DatabaseSaved != null )
                DatabaseSaved( filename );
        }

        public void OnDatabaseClearing()
        {
            if( DatabaseClearing != null )
                DatabaseClearing();
        }

        public void OnDatabaseCleared()
        {
            if( DatabaseCleared != null )
                DatabaseCleared();
        }

        /// <summary>
        /// The dirty flag is cleared first, so DatabaseAcquired handlers see a clean database.
        /// </summary>
        public void OnDatabaseAcquired()
        {
            IsDirty = false;
            if( DatabaseAcquired != null )
                DatabaseAcquired();
        }

        public void OnIsDirtyChanged( bool value )
        {
            if( IsDirtyChanged != null )
                IsDirtyChanged( value );
        }

        public virtual void OnEnableCancelButton( bool enable )
        {
            if( EnableCancelButton != null )
                EnableCancelButton( enable );
        }

        /// <summary>
        /// Calls can nest: In, In, Out leaves detection off, and the second Out restores the value
        /// from before the first In.
        /// </summary>
        public void InNotDetectChanges()
        {
            backDetectChanges_.Add( detectChanges_ );
            detectChanges_ = false;
        }
        /// <summary>
        /// An Out without a matching In throws instead of popping an empty stack.
        /// </summary>
        public void OutNotDetectChanges()
        {
            if( backDetectChanges_.Count == 0 )
                throw new System.Exception( "Needs InNotDetectChanges call before" );

            detectChanges_ = backDetectChanges_[ backDetectChanges_.Count - 1 ];
            backDetectChanges_.RemoveAt( backDetectChanges_.Count - 1 );

        }
    }
}
