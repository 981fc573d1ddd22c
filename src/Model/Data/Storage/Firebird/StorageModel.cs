using System;
using System.IO;
using System.Reflection;

using GALRALIX;
using FirebirdSql.Data.FirebirdClient;
using Model.Data.Components;
using Model.Data.Utils;
using Model.Data.Components.Firebird;
using Model.Utils;
using System.Diagnostics;
using Model.FileLinker;

namespace Model.Data.Storage.Firebird {
  /// <summary>
  /// Класс <see cref="StorageModel">StorageModel</see> описывает модель данных
  /// для СУБД Firebird.
  /// </summary>
  public class StorageModel : IStorageModel {

    /// <summary>
    /// Строка подключения к БД.
    /// </summary>
    private const string connectionString_ = "ServerType=1;User=SYSDBA;Password=<PASSWORD>;Dialect=3;Pooling=false;Charset=UTF8;Database=";
    
    private FbConnection connection_;

    private string resourceScriptFile_ = "";

    private string databasePath_ = String.Empty;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="factory">Фабрика.</param>
    public StorageModel(Model.Data.Storage.Firebird.Factory.ComponentFactory factory, Model.Data.Components.Components components, Model.Algorithms.AlgorithmsCollection algorithmsCollection, Model.Data.ServiceEnum productService, Model.Services.Services services)
      : base(factory, components, algorithmsCollection, services) {
     
      this.databaseCreator_ = productService;
      this.databaseVersion_ = String.Empty;
      resourceScriptFile_ = @"Model.FirebirdModel.Scripts.DeviceSeizure.sql";
    }

    /// <summary>
    /// Корень модели.
    /// </summary>
    public override Model.Data.TreeItem Root {
      get {

        // Root is created on first access through Clear.
        if(null == model_) Clear();
        return model_;

      }
      set { model_ = value; }
    }


    /// <summary>
    /// Доступ только для чтения.
    /// </summary>
    public override bool ReadOnlyMode {
      get { return readOnlyMode_; }
      set {

        readOnlyMode_ = value;

        // A failed switch to writable leaves no connection, so New and Open fail on it.
        if(!SetAccessMode(readOnlyMode_) && !readOnlyMode_) throw new IOException("The case file cannot be made writable.");

      }
    }

    /// <summary>
    /// Свойство, позволяющие получить доступ к
    /// хранилищу
    /// </summary>
    public FbConnection Connection {
      get {
        return connection_;
      }
    }

    private bool IsActive {
      get {
        return !(null == connection_);
      }
    }

    /// <summary>
    ///  Создает пустое хранилище.
    /// </summary>
    /// <returns>True, если операция завершается успешом, иначе - False.</returns>
    public override bool New(string name) {

      try {

        OnDatabaseCreating(name);

        // A previously open database is closed before a new file is created.
        if(IsActive) Close();

        String databaseName = name;

        // The connection uses the linked name. The link is removed once the database is ready.
        FileLinker.FileLinker.GetFileLink(name, out databaseName);

        string connectionString = connectionString_ + databaseName;

        // Page size is 8192. The last argument lets an existing file at that name be replaced.
        FbConnection.CreateDatabase(connectionString, 8192, false, true);

        System.IO.File.Move(name, name);

        connection_ = new FbConnection(connectionString);

        // Clear resets the root and databasePath_, so the path is assigned only after it.
        Clear();

        (algorithmsCollection_ as Model.Algorithms.Firebird.AlgorithmsCollection).SetModel(this);

        connection_.Open();

        Assembly assembly = Assembly.GetAssembly(typeof(Model.Data.Storage.Firebird.StorageModel));

        using(Stream st = assembly.GetManifestResourceStream(resourceScriptFile_)) {
          // The schema comes from a script embedded in this assembly.
          FirebirdCaseWrapper.ExecuteScript(connection_, st);
        }

        ServiceEnum databaseCreator = ServiceEnum.Undefined;
        // The version is read from the new file and then stored with this model's own creator
        // value. The creator that was read is discarded.
        FirebirdCaseWrapper.GetVersion(connection_, ref databaseCreator, ref databaseVersion_);
        FirebirdCaseWrapper.SetVersion(connection_, (int)databaseCreator_, databaseVersion_);

        databasePath_ = name;

        // The property setter reopens the connection in writable mode.
        ReadOnlyMode = false;

        isDirty_ = true;

        FileLinker.FileLinker.DeleteFileLink();

        OnDatabaseCreated(databasePath_);

      } catch(Exception ex) {

        // On any failure the state is reset and the connection disposed. The error is traced and
        // false is returned instead of being thrown.
        Clear();

        if(null != connection_) {
          connection_.Close();
          connection_.Dispose();
          connection_ = null;
        }

        Trace.WriteLine(ex.Message, "Message");
        Trace.WriteLine(ex.StackTrace, "StackTrace");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Открывает хранилище.
    /// </summary>
    /// <param name="path">Путь к хранилищу.</param>
    /// <returns>True, если операция завершается успешом, иначе - False.</returns>
    public override bool Open(string path) {

      bool failed = false;

      try {

        OnDatabaseOpening(path);

        if(IsActive) Close();

        string databaseName = path;

        Model.FileLinker.FileLinker.GetFileLink(path, out databaseName);

        connection_ = new FbConnection(connectionString_ + databaseName);

        Clear();

        (algorithmsCollection_ as Model.Algorithms.Firebird.AlgorithmsCollection).SetModel(this);

        connection_.Open();
        
        FileInfo file = new FileInfo(path);

        bool readOnlyMode = file.IsReadOnly;

        // Network (UNC) paths are always opened read-only.
        if(path.StartsWith(@"\\")) readOnlyMode = true;

        FirebirdCaseWrapper.GetVersion(connection_, ref databaseCreator_, ref databaseVersion_);

        databasePath_ = path;

        // The field is assigned directly so that no reopen happens. Only the writable case goes
        // through the setter, which reopens the connection.
        readOnlyMode_ = readOnlyMode;//файл с устройства захвата не должен быть read only. так как при открытии он автоматаически записывается в служебку и статистику

        //формат файла не допускает read only, 
        if(false == readOnlyMode) {
          ReadOnlyMode = false;
        }

        Model.FileLinker.FileLinker.DeleteFileLink();

        OnDatabaseOpened(databasePath_);

      } catch(ModelException ex) {
        Trace.WriteLine("<Open Exception> Message: " + ex.Message);
        OnError(ex.Param as ModelError);
        failed = true;
      } catch(FbException ex) {
        Trace.WriteLine("<Open Exception> Message: " + ex.Message);
        Trace.WriteLine("<Open Exception> StackTrace: " + ex.StackTrace);
        Trace.WriteLine("<Open Exception> SQLSTATE: " + ex.SQLSTATE);
        OnError(FirebirdCaseWrapper.CreateModelError(ex.ErrorCode, ex.SQLSTATE));
        failed = true;
      } catch(Exception ex) {

        Trace.WriteLine(ex.Message, "Message");
        Trace.WriteLine(ex.StackTrace, "StackTrace");
        failed = true;

      }

      // This one cleanup serves all three catch branches.
      if(failed) {

        Clear();

        if(null != connection_) {
          connection_.Close();
          connection_.Dispose();
          connection_ = null;
        }


        return false;
      }

      return true;

    }

    /// <summary>
    /// Очищает рабочий каталог.
    /// </summary>
    public override void Clear() {

      OnDatabaseClearing();

      // Сброс кеша
      Model.Data.Firebird.Properties.ClearCache();

      // Создание корневого элемента дерева
      // На случай, если Open не был вызван или загрузка не удалась.
      model_ = new Model.Data.Firebird.TreeItem(this, null, "", Meaning.Unknown, DataType.Undefined);

      databasePath_ = String.Empty;
      IsDirty = false;

      OnDatabaseCleared();

    }


    /// <summary>
    /// Закрывает хранилище.
    /// </summary>
    public override void Close() {

      OnDatabaseClosing();

      if(IsActive) {

        // The file is switched to read-only before the connection is dropped.
        ReadOnlyMode = true;

        Clear();

        if(null != connection_) {
          connection_.Close();
          connection_.Dispose();
          connection_ = null;
        }

        Model.FileLinker.FileLinker.DeleteFileLink();

      }

      OnDatabaseClosed();

      // Reset after closing so that the next open starts out writable.
      readOnlyMode_ = false;
    }

    /// <summary>
    /// Сохраняет изменения в хранилище.
    /// </summary>
    /// <returns>True, если операция завершается успешом, иначе - False.</returns>
    public override bool Save() {

      //в случае неактуальности хешей, необходимо перевести БД в состояние раборы
      if(isDirty_) {
        // A dirty save first switches the file to writable mode.
        this.SetAccessMode(false);
      }

      OnDatabaseSaving(databasePath_);

      if(isDirty_) {

        if(null != Root) CommitRecursive(Root);

        (Components as Model.Data.Components.Firebird.Components).Commit();

        // The database hash is updated after the commits, so it covers the saved content.
        Services.HashManager.UpdateDatabaseHash();
      }

      IsDirty = false;

      OnDatabaseSaved(databasePath_);

      return true;
    }

    /// <summary>
    /// Сохраняет БД с именем newName.
    /// </summary>
    /// <param name="newName">Новое имя файла.</param>
    /// <returns>True, если операция завершается успешом, иначе - False.</returns>
    public override bool SaveAs(string newName) {

      OnDatabaseSaving(databasePath_);

      string oldPath = databasePath_;

      try {

        // The current file is saved and closed, copied, and then the copy is opened, so the old
        // path is no longer open afterwards.
        Save();
        Close();

        File.Copy(oldPath, newName);

        if(Open(newName)) return true;

      } catch(Exception ex) {
        Trace.WriteLine(ex.Message, "Message");
        Trace.WriteLine(ex.StackTrace, "StackTrace");
      } finally {
        // Runs even when copying or opening fails.
        OnDatabaseSaved(newName);
      }

      // When the copy fails or cannot be opened, the closed original is opened again.
      if(!IsActive) Open(oldPath);
      return false;
    }

    /// <summary>
    /// Удаляет БД.
    /// </summary>
    /// <param name="name">Имя файла.</param>
    /// <returns>True, если операция завершается успехом, иначе - False.</returns>
    public override bool Delete(string name) {

      return true;
    }

    /// <summary>
    /// Предоставляет доступ к фабрике компонентов.
    /// </summary>
    public override Model.Data.Storage.Factory.IComponentFactory Factory {
      // Each getter rebinds its component to this model on every access.
      get {
        (factory_ as Model.Data.Storage.Firebird.Factory.ComponentFactory).SetModel(this);
        return factory_;
      }
    }

    /// <summary>
    /// Предоставляет доступ к коллекции алгоритмов.
    /// </summary>
    public override Model.Algorithms.AlgorithmsCollection Algorithms {
      get {
        (algorithmsCollection_ as Model.Algorithms.Firebird.AlgorithmsCollection).SetModel(this);
        return algorithmsCollection_;
      }
    }

    /// <summary>
    /// Коллекция компонентов
    /// </summary>
    public override Model.Data.Components.Components Components {
      get {
        (components_ as Model.Data.Components.Firebird.Components).SetModel(this);
        return components_;
      }
    }

    public override Model.Services.Services Services {
      get {
        (services_ as Model.Services.Firebird.Services).SetModel(this);
        return services_;
      }
    }

    /// <summary>
    /// Имя БД.
    /// </summary>
    /// <returns>Имя БД.</returns>
    public override string GetPath() {
      return databasePath_;
    }

    /// <summary>
    /// Флаг, что модель требует фиксации.
    /// </summary>
    public override bool IsDirty {
      get { return isDirty_; }
      set {

        isDirty_ = value;

        OnIsDirtyChanged(value);

      }
    }

    private void CommitRecursive(Model.Data.TreeItem root) {

      // Unknown-meaning nodes such as the root are always visited. Containers of the listed
      // meanings are descended into, and other items commit themselves.
      if(root.IsDirty || Meaning.Unknown == root.Meaning) {

        if(Meaning.Unknown == root.Meaning || Meaning.Folder == root.Meaning ||
          Meaning.ProcessedInformation == root.Meaning ||
          Meaning.SeizedObject == root.Meaning)
          foreach(Model.Data.TreeItem item in root) CommitRecursive(item);

        root.Commit();

      }

    }

    /// <summary>
    /// Позволяет установить режим доступа к файлу
    /// </summary>
    private bool SetAccessMode(bool readOnly){

      // Without a connection nothing happens and false is returned. The connection is dropped, the
      // access mode set, and a new connection opened.
      if(null != connection_) {
        try{

          connection_.Close();
          connection_.Dispose();

          connection_ = null;

          string databaseName = databasePath_;

          Model.FileLinker.FileLinker.GetFileLink(databasePath_, out databaseName);

          Model.Data.Firebird.Utils.ModelUtils.SetAccessMode(connectionString_ + databaseName, readOnly);

          connection_ = new FbConnection(connectionString_ + databaseName);

          connection_.Open();

          Model.FileLinker.FileLinker.DeleteFileLink();
        
          return true;
        
        }catch(Exception ex){
          // On failure, connection_ may be left null.
          Trace.WriteLine(ex.Message, "Message");
          Trace.WriteLine(ex.StackTrace, "StackTrace");
        }
      }

      return false;
    }

  }
}
