using System;
using System.Collections.Generic;
using System.IO;
using Model.Data.Sorter;
using Model.Data.Storage.Firebird;
using Model.Data.Firebird.Utils;

namespace Model.Data.Firebird {
  /// <summary>
  /// Бинарный (двоичный, unicode char) объект, представляющий файл СИ.
  /// </summary>
  public class Binary : Model.Data.Binary {

    private StorageModel model_;

    /// <summary>
    /// Идентификатор бинарных данных.
    /// </summary>
    protected int binaryID_;

    protected bool isStreamValid_ = true;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="model">Ссылка на хранилище.</param>
    /// <param name="parent">Ссылка на родительский элемент.</param>
    /// <param name="title">Заголовок объекта.</param>
    public Binary(StorageModel model, Model.Data.TreeItem parent, string title)
      : base(parent, new Counters()) {

      model_ = model;
      // The tree item is added first because its id is what the binary record is attached to.
      id_ = FirebirdCaseWrapper.AddTreeItem(model_, parent.ID, title, IconType.Binary, Meaning.AcquiredObject, DataType.Binary);
      binaryID_ = FirebirdCaseWrapper.AddBinary(model_, id_);

      treePath_ = new TreePath(id_, title);
      // Renaming through the path writes the new name to storage at once.
      treePath_.SetName += new TreePath.SetNameEventHandler(TreePath_SetName);
      treePath_.AddParent(parent.GetPath());
    }

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="model">Ссылка на хранилище.</param>
    /// <param name="parent">Ссылка на родительский элемент.</param>
    /// <param name="title">Заголовок узла.</param>
    /// <param name="dsItemID">Идентификатор узла в хранилище.</param>
    /// <param name="icon">Иконка узла.</param>
    /// <param name="type">Тип узла.</param>
    /// <param name="sub">Информация о кол-ве подузлов.</param>
    protected Binary(StorageModel model, Model.Data.TreeItem parent, string title, int dsItemID, int idBinary, IconType icon, DataType type, Counters counters, CheckState state)
      : base(parent, counters) {

      model_ = model;
      id_ = dsItemID;
      icon_ = icon;
      binaryID_ = idBinary;
      checkState_ = state;

      treePath_ = new TreePath(id_, title);
      treePath_.SetName += new TreePath.SetNameEventHandler(TreePath_SetName);
      treePath_.AddParent(parent.GetPath());
    }

    /// <summary>
    /// Создает элемент таблицы из полученных статических данных.
    /// </summary>
    /// <param name="model">Ссылка на хранилище.</param>
    /// <param name="parent">Ссылка на родительский элемент.</param>
    /// <param name="title">Заголовок узла.</param>
    /// <param name="dsItemID">Идентификатор узла в хранилище.</param>
    /// <param name="icon">Иконка узла.</param>
    /// <param name="type">Тип узла.</param>
    /// <param name="sub">Информация о кол-ве подузлов.</param>
    /// <returns>Сформированный узел.</returns>
    public static Binary FromData(StorageModel model, Model.Data.TreeItem parent, string title, int dsItemID, int idBinary, IconType icon, DataType type, Counters counters, CheckState state) {
      return new Binary(model, parent, title, dsItemID, idBinary, icon, type, counters, state);
    }

    /// <summary>
    /// Идентификатор бинарных данных.
    /// </summary>
    public int BinaryID {
      get { return binaryID_; }
    }


    //
    // Model::AbstractItemModel
    //

    /// <summary>
    /// Cумма MD5, SHA1
    /// </summary>
    public override Hashes Hashes {
      get {
        // The flag is set on the first hash match, and the loop stops at the second match. It
        // stops early only when both entries are found.
        bool bSaveResult = false;
        Model.Data.Properties properties = Properties;
        foreach(KeyValuePair<Data.PropertyCell, Data.PropertyCell> prop in properties) {
          if(prop.Key.ToString() == GALRALIX.ResourceManager.Instance.GetString("Application.MD5")) {
            hashes_.MD5 = prop.Value.ToString();
            if(bSaveResult) break;
            bSaveResult = true;
          }
          if(prop.Key.ToString() == GALRALIX.ResourceManager.Instance.GetString("Application.SHA1")) {
            hashes_.SHA1 = prop.Value.ToString();
            if(bSaveResult) break;
            bSaveResult = true;
          }
        }
        return hashes_;
      }
      set {
        hashes_ = value;
        // Once a stream was closed invalid, hashes are kept in memory only and are not written to
        // the properties.
        if(isStreamValid_) {
          List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
          list.Add(new KeyValuePair<string, string>(GALRALIX.ResourceManager.Instance.GetString("Application.MD5"), hashes_.MD5));
          list.Add(new KeyValuePair<string, string>(GALRALIX.ResourceManager.Instance.GetString("Application.SHA1"), hashes_.SHA1));
          Properties.Update(list);
        }
      }
    }

    /// <summary>
    /// Internal info test
    /// </summary>
    public override InternalInfo InternalInfo {
      get {
        return FirebirdCaseWrapper.GetInternalInfo(model_, this);
      }
      set {
        FirebirdCaseWrapper.SetInternalInfo(model_, ID, value);
      }
    }

    /// <summary>
    /// Количество подэлементов.
    /// </summary>
    public override int SubItemsCount {
      get {
        // A binary is always a leaf of the tree.
        return 0;
      }
    }

    /// <summary>
    /// Иконка, ассоциированная с данным элементом.
    /// </summary>
    public override IconType Icon {
      get {
        return icon_;
      }
      set {
        icon_ = value;
        // Unlike check state, the icon is written to storage immediately.
        FirebirdCaseWrapper.SetTreeItemIcon(model_, id_, icon_);
      }
    }

    /// <summary>
    /// Свойства элемента.
    /// </summary>
    public override Model.Data.Properties Properties {
      get {
        if(null == properties_) {
          properties_ = new Properties(model_, ID);
        }
        return properties_;
      }
      set {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Состояние элемента в виджите дерева элементов.
    /// </summary>
    public override CheckState CheckState {
      get {
        return checkState_;
      }
      set {
        if(checkState_ != value) {

          // The change is written only on Commit. The parent is marked dirty too, so the recursive
          // save reaches this item.
          isDirty_ = true;
          model_.IsDirty = true;
          if(null != Parent) if(Parent is TreeItem) (Parent as TreeItem).IsDirty = true;

        }
        checkState_ = value;
      }
    }


    /// <summary>
    /// Проверяет наличие дочерних узлов в объекте (при отображении иконками).
    /// </summary>
    /// <returns>True - если есть, иначе - false.</returns>
    public override bool HasChildren() {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Добавляет дочерний узел в конец списка.
    /// </summary>
    /// <param name="child">Ссылка на добавляемый дочерний узел.</param>
    public override void AddChild(AbstractItemModel child) {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Удаляет дочерний узел 
    /// </summary>
    /// <param name="child">Ссылка на удаляемый дочерний узел.</param>
    public override void RemoveChild(AbstractItemModel child) {
      throw new NotImplementedException();
    }

    //
    // Model::Data::TreeItem
    //

    /// <summary>
    /// Возвращает путь с родительскими узлами.
    /// </summary>
    /// <returns>Ссылка на дерево путей.</returns>
    public override TreePath GetPath() {
      return treePath_;
    }

    /// <summary>
    /// Возвращает узел, указанный в пути.
    /// </summary>
    /// <param name="path">Путь.</param>
    /// <returns>Ссылка на тип AbstractItem. Если путь пуст, проверка пуста.</returns>
    public override AbstractItemModel ExpandPath(TreePath path) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Проверяет наличие узлов, которые можно догрузить.
    /// </summary>
    /// <returns>True - если есть, иначе - False.</returns>
    public override bool CanFetchMore() {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Дозагат в вирт. список узлы объекта. Если узел был в списке, то он заново не создается.
    /// </summary>
    /// <param name="list">Список для добавления новых объектов.</param>
    public override void FetchMore(out AbstractItemModel model) {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Возвращает специализированный перечислитель
    /// </summary>
    /// <returns>Перечислитель <see cref="System.Collections.Generic.IEnumerator<Model.Data.AbstractItemModel>"/></returns>
    protected override System.Collections.Generic.IEnumerator<AbstractItemModel> GetCustomEnumerator() {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Фиксировать измененеия в объекте.
    /// </summary>
    public override void Commit() {

      if(isDirty_) {
        FirebirdCaseWrapper.SetTreeItemCheckState(model_, ID, checkState_);
        isDirty_ = false;
      }

    }

    /// <summary>
    /// Преобразует бинарный объект в поток.
    /// </summary>
    public override System.IO.Stream ToStream() {

      // Every call returns a new read-only stream, and the caller owns and disposes it.
      return new Model.Data.Firebird.BinaryStream(model_, binaryID_, AccessMode.ReadOnly);

    }

    /// <summary>
    /// Данный обработчик события вызывается только в случае
    /// открытия бинарного объекта на запись
    /// </summary>
    public void StreamClosing(Stream stream) {

      BinaryStream binaryStream = stream as BinaryStream;
      if(null != binaryStream && false == binaryStream.IsValid) {

        // An invalid stream records nothing and also stops later hash writes.
        isStreamValid_ = false;

        return;

      }

      // The size property and type detection apply only to streams opened for writing.
      if(AccessMode.Write == binaryStream.ModeFlag) {

        Properties.Insert("Acquired file size ", stream.Length.ToString());

        // Type detection is skipped while the icon is Unknown.
        if(IconType.Unknown != Icon) {

          // A separate read-only clone is used so that detection works apart from the closing
          // stream. The clone is disposed in finally.
          BinaryStream clone = new BinaryStream(stream as BinaryStream);

          try {

            clone.Open(AccessMode.ReadOnly);

            Detectors.MagicDetector detector = new Detectors.MagicDetector();

            List<DetectInfo> detectInfoList = detector.Check(clone);

            CategoryType category = CategoryType.Undetected;

            if(detectInfoList.Count > 0) {
              // The first detection result decides the icon. An empty list leaves the category
              // Undetected.
              category = detectInfoList[0].CategoryID;
            } else {
              Foundation.Diagnostics.Tracer.WriteLine("StreamClosing function: listDetectInfo is Empty");
            }

            this.Icon = ModelUtils.GetBinaryIcon(category);

          } finally {

            if(null != clone) clone.Dispose();

          }

        }

      }

    }

    public override bool IsEmpty() {

      return FirebirdCaseWrapper.GetDataIds( model_, binaryID_ ).Count == 0;
    }

    /// <summary>
    /// Обработчик смены имени в дереве путей.
    /// </summary>
    private void TreePath_SetName(string name) {
      FirebirdCaseWrapper.SetTreeNodeName(model_, ID, name);
    }

  }

}
