using System;
using System.Collections.Generic;
using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird {

  /// <summary>
  /// Таблица.
  /// </summary>
  public class Table: Model.Data.Table {

    /// <summary>
    /// Ссылка на хранилище.
    /// </summary>
    protected StorageModel model_;

    /// <summary>
    /// Кол-во записей таблицы.
    /// </summary>
    private int rowCount_ = -1;

    /// <summary>
    /// Специализированный перечислитель
    /// </summary>
    protected TableEnumerator enumerator_;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="model">Ссылка на хранилище.</param>
    /// <param name="parent">Ссылка на родительский элемент.</param>
    /// <param name="title">Заголовок объекта.</param>
    public Table(StorageModel model, Model.Data.TreeItem parent, string title)
      : base(parent, new Counters()) {

      model_ = model;
      id_ = FirebirdCaseWrapper.AddTreeItem(model, parent.ID, title, IconType.Table, Meaning.Table, DataType.Table);
      tableID_ = FirebirdCaseWrapper.AddGrid(model, id_);

      treePath_ = new TreePath(id_, title);
      treePath_.SetName += new TreePath.SetNameEventHandler(TreePath_SetName);
      treePath_.AddParent(parent.GetPath());

      // Добавляет индексы для clmIndex и rowIndex
      FirebirdCaseWrapper.ResetIndexesCells(model_);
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
    protected Table(StorageModel model, Model.Data.TreeItem parent, Header header, string title, int treeItemID, int tableID, IconType icon, DataType type, Counters counters, CheckState state)
      : base(parent, counters) {

      model_ = model;
      header_ = header;
      id_ = treeItemID;
      tableID_ = tableID;
      checkState_ = state;
      icon_ = icon;

      treePath_ = new TreePath(id_, title);
      treePath_.SetName += new TreePath.SetNameEventHandler(TreePath_SetName);

      // The parent may be null when a table is rebuilt from stored data.
      if(null != parent) treePath_.AddParent(parent.GetPath());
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
    public static Table FromData(StorageModel model, Model.Data.TreeItem parent, Header header, string title, int treeItemID, int tableID, IconType icon, DataType type, Counters counters, CheckState state) {
      return new Table(model, parent, header, title, treeItemID, tableID, icon, type, counters, state);
    }

    /// <summary>
    /// Заголовок таблицы.
    /// </summary>
    public override Model.Data.Header Header {
      get {
        if(null == header_) header_ = new Header(model_, this);
        return header_;
      }
      set { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Идентификатор таблицы.
    /// </summary>
    public override int TableID {
      get { return tableID_; }
    }


    /// <summary>
    /// Cумма MD5, SHA1
    /// </summary>
    public override Hashes Hashes {
      get {
        // Tables carry no hashes.
        return null;
      }
      set {
        throw new NotSupportedException();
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

        // The first access queries storage, and later reads use the cache.
        if(-1 == rowCount_)
          rowCount_ = FirebirdCaseWrapper.GetRowsCount(model_, TableID);

        return rowCount_;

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

          isDirty_ = true;
          model_.IsDirty = true;
          if(null != Parent) if(Parent is TreeItem) (Parent as TreeItem).IsDirty = true;

        }

        checkState_ = value;
      }
    }

    /// <summary>
    /// Возвращает i-тый дочерний элемент.
    /// </summary>
    /// <param name="index">Индекс.</param>
    /// <returns>Ссылка на запись таблицы, если индекс корректен, иначе - null.</returns>
    public override Model.Data.Row ItemAt(int index) {
      if(index >= 0 && index < SubItemsCount) {
        AbstractItemModel model = null;
        // FetchMore loads every row at once, not just the requested one.
        FetchMore(out model);
      }
      return (index >= 0 && index < rows_.Count) ? rows_[index] : null;
    }

    /// <summary>
    /// Фиксировать изменения в объекте.
    /// </summary>
    public override void Commit() {

      // Runs on every commit, even when the table is not dirty.
      FirebirdCaseWrapper.SetIndexesCells(model_);

      if(isDirty_) {

        FirebirdCaseWrapper.SetTreeItemCheckState(model_, ID, checkState_);

        // Enumerating may fetch rows from storage first.
        foreach(Row row in this) row.Commit();

        isDirty_ = false;

      }
    }

    /// <summary>
    /// Проверяет наличие дочерних узлов в объекте (при отображении иконками).
    /// </summary>
    /// <returns>True - если есть, иначе - false.</returns>
    public override bool HasChildren() {
      if(0 >= SubItemsCount) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Добавляет дочерний узел в конец списка.
    /// </summary>
    /// <param name="child">Ссылка на добавляемый дочерний узел.</param>
    /// <exception cref="System.ArgumentException">Invalid type!</exception>
    public override void AddChild(AbstractItemModel child) {
      if(!(child is Model.Data.Row)) {
        throw new ArgumentException("Invalid type! Argument must be Model.Data.Row type.");
      }
      rows_.Add(child as Model.Data.Row);
    }

    /// <summary>
    /// Удаляет дочерний узел по ссылке.
    /// </summary>
    /// <param name="child">Ссылка на удаляемый дочерний узел.</param>
    public override void RemoveChild(AbstractItemModel child) {
      throw new NotImplementedException();
    }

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
      throw new NotImplementedException();
    }


    /// <summary>
    /// Проверяет наличие узлов, которые можно догрузить.
    /// </summary>
    /// <returns>True - если есть, иначе - False.</returns>
    public override bool CanFetchMore() {
      return rows_.Count < SubItemsCount;
    }

    /// <summary>
    /// Дозагат в вирт. список узлы объекта. Если узел был в списке, то он заново не создается.
    /// </summary>
    /// <param name="list">Список для добавления новых объектов.</param>
    public override void FetchMore(out AbstractItemModel model) {
      if(false == CanFetchMore()) {
        model = null;
        return;
      }

      if(rows_.Count == SubItemsCount) {
        model = null;
      }

      // All rows are reloaded, replacing the list, and each fresh row gets a new check-change
      // handler.
      rows_.Clear();

      FirebirdCaseWrapper.GetRows(model_, this, ref rows_);

      foreach(Row row in rows_) {
        row.RowCheckChanged += new Row.RowCheckChangedDelegate(Row_CheckChanged);
      }
      if(rows_.Count > 0) {
        // Returns the first row, or null when the table has no rows.
        model = rows_[0];
      } else {
        model = null;
      }
    }

    /// <summary>
    /// Возвращает специализированный перечислитель
    /// </summary>
    /// <returns>Перечислитель <see cref="System.Collections.Generic.IEnumerator<Model.Data.AbstractItemModel>"/></returns>
    protected override System.Collections.Generic.IEnumerator<AbstractItemModel> GetCustomEnumerator() {
      // The enumerator shares rows_, so rows fetched during enumeration become visible to it.
      return new TableEnumerator(this, ref rows_);
    }

    /// <summary>
    /// Обработчик смены имени в дереве путей.
    /// </summary>
    private void TreePath_SetName(string name) {
      FirebirdCaseWrapper.SetTreeNodeName(model_, ID, name);
    }

    private void Row_CheckChanged(Model.Data.Row row) {
      // A row check change marks the table, the model and the parent dirty, so Save reaches the
      // rows.
      isDirty_ = true;
      model_.IsDirty = true;
      if(null != Parent) if(Parent is TreeItem) (Parent as TreeItem).IsDirty = true;

    }

  }


  /// <summary>
  /// Специализированный перечислитель для подузлов таблицы
  /// </summary>
  public class TableEnumerator: System.Collections.Generic.IEnumerator<AbstractItemModel> {

    private System.Collections.Generic.List<Model.Data.Row> list_;
    private Table item_;
    private int currentPosition_ = -1;

    public TableEnumerator(Table item, ref System.Collections.Generic.List<Model.Data.Row> children) {
      item_ = item;
      list_ = children;
    }

    /// <summary>
    /// Элемент коллекции в текущей позиции.
    /// </summary>
    /// <value></value>
    /// <returns>Элемент в текущей позиции.</returns>
    public AbstractItemModel Current {
      get { return list_[currentPosition_]; }
    }

    /// <summary>
    /// Secondary method which free native resources and is preparing an object to 
    /// getting of garbage collection
    /// </summary>
    public void Dispose() {
      
    }

    object System.Collections.IEnumerator.Current {
      get { return Current; }
    }

    /// <summary>
    /// Переводит перечислитель в следующую позицию.
    /// </summary>
    /// <returns>True - если перемещение прошло успешно; false - если позиция вышла за пределы количества объектов.</returns>
    public bool MoveNext() {
      bool bResult = false;
      currentPosition_++;

      // Bounds are taken from the stored row count, not from the rows already loaded.
      if(currentPosition_ < item_.SubItemsCount) {
        bResult = true;
      }

      // Rows are fetched lazily once the position passes the loaded list.
      if(currentPosition_ >= list_.Count && item_.CanFetchMore()) {
        AbstractItemModel model = null;
        item_.FetchMore(out model);
      }

      return bResult;
    }

    /// <summary>
    /// Устанавливает перечислитель в первую позицию относительно первого объекта (начальную)
    /// </summary>
    public void Reset() {
      currentPosition_ = -1;
    }
  }
}
