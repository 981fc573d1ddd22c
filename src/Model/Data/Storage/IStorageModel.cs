/*
 * Abstract base for a storage model that holds a tree of TreeItem nodes behind a named database.
 * Subclasses implement new, open, save, save-as, clear, close, delete and path lookup, and they
 * expose the factory, components, algorithms and services given to the constructor. The class also
 * declares the database lifecycle events and the On* methods that raise them, and several of those
 * methods set IsDirty. The dirty flag therefore follows these transitions only when subclasses
 * raise the events through these methods.
 */
using System;


using Model.Algorithms;
using Model.Data.Storage.Factory;
using Model.Data.Components;
using Model.Services;

namespace Model.Data.Storage
{
    /// <summary>
    /// Abstract model of storage
    /// </summary>
    public abstract class IStorageModel
    {
        #region Constants

        /// <summary>
        /// Starts empty, and nothing in this class sets it, so Version stays empty until a subclass
        /// assigns it.
        /// </summary>
        protected String databaseVersion_ = string.Empty;

        #endregion

        /// <summary>
        /// The four arguments are stored in the protected fields below as given, with no null
        /// checks; subclasses decide what the abstract Factory, Components, Algorithms and Services
        /// accessors return.
        /// </summary>
        public IStorageModel(
            IComponentFactory factory,
            Components.Components components,
            AlgorithmsCollection algorithmsCollection,
            Model.Services.Services services)
        {
            this.factory_ = factory;
            this.components_ = components;
            this.algorithmsCollection_ = algorithmsCollection;
            this.services_ = services;
        }
        #region Abstract Methodes
        /// <summary>
        /// Connecting to the database and read Root Node
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public abstract bool New(String name);
        /// <summary>
        /// Opens a database  at a              given location.
        /// </summary>
        /// <returns></returns>
        public abstract bool Open(String name);
        /// <summary>
        /// Delete all data
        /// </summary>
        public abstract void Clear();
        /// <summary>
        /// Close current database
        /// </summary>
        public abstract void Close();
        /// <summary>
        /// Saved current database
        /// </summary>
        /// <returns></returns>
        public abstract bool Save();
        /// <summary>
        /// Saved current database by new name
        /// </summary>
        /// <returns></returns>
        public abstract bool SaveAs(String newName);
        /// <summary>
        /// Delete database 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public abstract bool Delete(string name);

        /// <summary>
        /// Get file path
        /// </summary>
        /// <returns></returns>
        public abstract string GetPath();
        #endregion

        #region Properties
        /// <summary>
        /// Version of database
        /// </summary>
        public String Version
        {
            get { return this.databaseVersion_; }
        }
        /// <summary>
        /// ID of database creator
        /// </summary>
        public ServiceEnum Creator
        {
            // Returns databaseCreator_, which keeps its enum default until a subclass sets it.
            get { return this.databaseCreator_; }
        }
        public String Name
        {
            get { return this.name_; }
            set { this.name_= value;}
        }        

        /// <summary>
        /// Gives plain read/write access to modelType_; nothing here checks or reacts to the value.
        /// </summary>
        public Model.Data.Storage.ModelPool.ModelTypes modelType
        {
            get { return this.modelType_; }
            set { this.modelType_= value;}
        }

        public abstract IComponentFactory Factory { get; }
        public abstract Components.Components Components { get; }
        public abstract AlgorithmsCollection Algorithms { get; }
        public abstract Model.Services.Services Services { get; }

        /// <summary>
        /// Root of tree model
        /// </summary>
        public abstract TreeItem Root { get; set; }
        /// <summary>
        /// Is database dirty or not
        /// </summary>
        public abstract bool IsDirty { get; set; }
        /// <summary>
        /// ReadOnly mode
        /// </summary>
        public abstract bool ReadOnlyMode { get; set; }
        #endregion

        #region EventHandler
        /// <summary>
        /// Each On* method checks its event for subscribers before invoking it, so raising an event
        /// with none attached does nothing.
        /// </summary>
        public virtual void OnDatabaseCreated(string filename) { if (DatabaseCreated != null) DatabaseCreated(filename); }
        public virtual void OnDatabaseCreating(string filename) { if (DatabaseCreating != null) DatabaseCreating(filename); }

        public virtual void OnDatabaseOpening(string filename)
        {
            if (DatabaseOpening != null)
                DatabaseOpening(filename);
        }
        /// <summary>
        /// IsDirty is cleared after the handlers run, so they see its previous value, and the model
        /// ends up marked clean even if a handler sets IsDirty to true.
        /// </summary>
        public virtual void OnDatabaseOpened(string filename)
        {
            if (DatabaseOpened != null)
                DatabaseOpened(filename);
            this.IsDirty = false;
        }
        public virtual void OnDatabaseChanged() 
        {
            // IsDirty is set true before DatabaseChanged fires, so handlers run after the model
            // has been marked as changed.
            IsDirty = true;
            if (DatabaseChanged != null)
                DatabaseChanged(this, EventArgs.Empty);
        }

        public virtual void OnDatabaseClosing() { if (DatabaseClosing != null) DatabaseClosing(); }
        public virtual void OnDatabaseClosed() { if (DatabaseClosed != null) DatabaseClosed(); }

        public virtual void OnDatabaseSaving(string filename) { if (DatabaseSaving != null) DatabaseSaving(filename); }
        public virtual void OnDatabaseSaved(string filename) { if (DatabaseSaved != null) DatabaseSaved(filename); }

        public virtual void OnDatabaseClearing() { if (DatabaseClearing != null) DatabaseClearing(); }
        public virtual void OnDatabaseCleared() { if (DatabaseCleared != null) DatabaseCleared(); }

        public virtual void OnDatabaseAcquired()
        {
            // The order here is the reverse of OnDatabaseOpened: IsDirty is cleared before
            // DatabaseAcquired fires, so a handler that sets it leaves the model dirty.
            this.IsDirty = false; 
            
            if (DatabaseAcquired != null)
                DatabaseAcquired();
        }

        /// <summary>
        /// Only raises the event; whether the IsDirty setter calls this method is up to the
        /// subclass.
        /// </summary>
        public virtual void OnIsDirtyChanged(Boolean value) { if (IsDirtyChanged != null) IsDirtyChanged(value); }

        /// <summary>
        /// Passes a request to enable or disable a cancel button on to whoever listens, and keeps
        /// no state here.
        /// </summary>
        public virtual void OnEnableCancelButton(Boolean enable) { if (EnableCancelButton != null) EnableCancelButton(enable); }

        public virtual void OnNodeDeleted(TreeItem node) { if (NodeDeleted != null) NodeDeleted(node); }
        /// <summary>
        /// NodeDeleting and NodeDeleted share one delegate type, so the same handler method can
        /// subscribe to both.
        /// </summary>
        public virtual void OnNodeDeleting(TreeItem node) { if (NodeDeleting != null) NodeDeleting(node); }

        /// <summary>
        /// Errors are reported by raising Error with a ModelError rather than by throwing, and with
        /// no subscriber the error goes nowhere.
        /// </summary>
        public virtual void OnError(ModelError error) { if (Error != null) Error(error); }


        /// <summary>
        /// The create, open and save events pass the database file name, while the close, clear and
        /// acquire events take no arguments.
        /// </summary>
        public delegate void DatabaseCreateEventHandler(string filename);
        public event DatabaseCreateEventHandler DatabaseCreating;
        public event DatabaseCreateEventHandler DatabaseCreated;

        public delegate void DatabaseOpenEventHandler(string filename);
        public event DatabaseOpenEventHandler DatabaseOpening;
        public event DatabaseOpenEventHandler DatabaseOpened;

        public delegate void DatabaseSaveEventHandler(string filename);
        public event DatabaseSaveEventHandler DatabaseSaving;
        public event DatabaseSaveEventHandler DatabaseSaved;

        public delegate void DatabaseCloseEventHandler();
        public event DatabaseCloseEventHandler DatabaseClosing;
        public event DatabaseCloseEventHandler DatabaseClosed;

        public delegate void DatabaseCleareEventHandler();
        public event DatabaseCleareEventHandler DatabaseClearing;
        public event DatabaseCleareEventHandler DatabaseCleared;

        /// <summary>
        /// This is the only event with the (sender, EventArgs) shape; OnDatabaseChanged passes this
        /// model and EventArgs.Empty.
        /// </summary>
        public delegate void DatabaseChangedEventHandler(object sender, EventArgs e);
        public event DatabaseChangedEventHandler DatabaseChanged;

        public delegate void DatabaseAcquiredEventHandler();
        public event DatabaseAcquiredEventHandler DatabaseAcquired;

        //change the state of cancel button
        public delegate void EnableCancelButtonEventHandler(Boolean enable);
        public event EnableCancelButtonEventHandler EnableCancelButton;

        public delegate void IsDirtyChangedEventHandler(Boolean value);
        public event IsDirtyChangedEventHandler IsDirtyChanged;

        public delegate void NodeDeletedEventHandler(TreeItem node);
        public event NodeDeletedEventHandler NodeDeleted;
        public event NodeDeletedEventHandler NodeDeleting;

        public delegate void ErrorEventHandler(ModelError error);
        public event ErrorEventHandler Error;
        #endregion

        #region Members
        protected Model.Data.Storage.Factory.IComponentFactory factory_;
        protected Model.Data.Components.Components components_;
        /// <summary>
        /// Field for the tree root; Root is abstract, so subclasses decide whether this field backs
        /// it.
        /// </summary>
        protected TreeItem model_;
        /// <summary>
        /// The abstract IsDirty and ReadOnlyMode properties decide whether isDirty_ and
        /// readOnlyMode_ back them; both fields start false.
        /// </summary>
        protected Boolean isDirty_ = false;

        protected AlgorithmsCollection algorithmsCollection_;
        protected Model.Services.Services services_;

        protected Boolean readOnlyMode_ = false;

        public delegate void RowCheckChangedDelegate(TreeItem node);
        public delegate void CheckChangedDelegate(TreeItem node);
        /// <summary>
        /// Creator of database for compability
        /// </summary>
        protected ServiceEnum databaseCreator_;

        /// <summary>
        /// Name of file/database
        /// </summary>
        protected String name_ = String.Empty;

        /// <summary>
        /// Backs the modelType property and holds the enum default until it is assigned.
        /// </summary>
        protected ModelPool.ModelTypes modelType_;
        #endregion
    }
}
