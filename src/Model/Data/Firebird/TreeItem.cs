using System;
using System.Collections.Generic;
using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird {

  /// <summary>
  /// Узел дерева (папка). Корень дерева не хранится в БД и имеет идентификатор 0.
  /// </summary>
  public class TreeItem: Model.Data.TreeItem {

    /// <summary>
    /// Ссылка на хранилище.
    /// </summary>
    protected StorageModel model_;

    /// <summary>
    /// Кол-во дочерних узлов, -1 - еще не прочитано.
    /// </summary>
    private int childCount_ = -1;

    /// <summary>
    /// Конструктор. Узел с родителем сразу записывается в хранилище.
    /// </summary>
    /// <param name="model">Ссылка на хранилище.</param>
    /// <param name="parent">Ссылка на родительский элемент, null - корень.</param>
    /// <param name="title">Заголовок узла.</param>
    /// <param name="meaning">Назначение узла.</param>
    /// <param name="type">Тип узла.</param>
    public TreeItem(StorageModel model, Model.Data.TreeItem parent, string title, Meaning meaning, DataType type)
      : base(parent, meaning, ModelType.Undefined, type, new Counters()) {

      model_ = model;
      id_ = 0;
      icon_ = IconType.Folder;
      checkState_ = CheckState.Unchecked;

      if(null != parent) id_ = FirebirdCaseWrapper.AddTreeItem(model_, parent.ID, title, icon_, meaning, type);

      treePath_ = new TreePath(id_, title);
      treePath_.SetName += new TreePath.SetNameEventHandler(TreePath_SetName);
      if(null != parent) treePath_.AddParent(parent.GetPath());
    }

    /// <summary>
    /// Конструктор узла, уже записанного в хранилище.
    /// </summary>
    protected TreeItem(StorageModel model, Model.Data.TreeItem parent, int id, string title, Meaning meaning, DataType type, IconType icon, Counters counters, CheckState state)
      : base(parent, meaning, ModelType.Undefined, type, counters) {

      model_ = model;
      id_ = id;
      icon_ = icon;
      checkState_ = state;

      treePath_ = new TreePath(id_, title);
      treePath_.SetName += new TreePath.SetNameEventHandler(TreePath_SetName);
      treePath_.AddParent(parent.GetPath());
    }

    /// <summary>
    /// Создает узел из прочитанных из хранилища данных.
    /// </summary>
    public static TreeItem FromData(StorageModel model, Model.Data.TreeItem parent, int id, string title, Meaning meaning, DataType type, IconType icon, Counters counters, CheckState state) {
      return new TreeItem(model, parent, id, title, meaning, type, icon, counters, state);
    }

    public override Hashes Hashes {
      get { return null; }
      set { throw new NotSupportedException(); }
    }

    public override InternalInfo InternalInfo {
      get { return FirebirdCaseWrapper.GetInternalInfo(model_, this); }
      set { FirebirdCaseWrapper.SetInternalInfo(model_, ID, value); }
    }

    /// <summary>
    /// Количество дочерних узлов.
    /// </summary>
    public override int SubItemsCount {
      get {
        if(-1 == childCount_) childCount_ = FirebirdCaseWrapper.GetChildrenCount(model_, this);
        return childCount_;
      }
    }

    public override IconType Icon {
      get { return icon_; }
      set {
        icon_ = value;
        FirebirdCaseWrapper.SetTreeItemIcon(model_, id_, icon_);
      }
    }

    public override Model.Data.Properties Properties {
      get {
        if(null == properties_) properties_ = new Properties(model_, ID);
        return properties_;
      }
      set { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Состояние записывается в хранилище при сохранении.
    /// </summary>
    public override CheckState CheckState {
      get { return checkState_; }
      set {
        if(checkState_ != value) {
          IsDirty = true;
          model_.IsDirty = true;
        }
        checkState_ = value;
      }
    }

    public override bool HasChildren() {
      return SubItemsCount > 0;
    }

    public override void AddChild(AbstractItemModel child) {
      if(childCount_ == children_.Count) childCount_++;
      children_.Add(child);
    }

    /// <summary>
    /// Удаляет дочерний узел вместе с его содержимым из хранилища.
    /// </summary>
    public override void RemoveChild(AbstractItemModel child) {
      model_.OnNodeDeleting(child as Model.Data.TreeItem);
      FirebirdCaseWrapper.DeleteTreeItem(model_, child as Model.Data.TreeItem);
      if(children_.Remove(child) && -1 != childCount_) childCount_--;
      model_.OnNodeDeleted(child as Model.Data.TreeItem);
    }

    public override TreePath GetPath() {
      return treePath_;
    }

    /// <summary>
    /// Спускается от этого узла по узлам пути до последнего из них.
    /// </summary>
    public override AbstractItemModel ExpandPath(TreePath path) {
      List<int> ids = path.ToArray();
      AbstractItemModel item = this;
      bool found = true;
      while(found && item is Model.Data.TreeItem && !(item is Model.Data.Table) && !(item is Model.Data.Binary)) {
        found = false;
        foreach(AbstractItemModel child in (item as Model.Data.TreeItem)) {
          if(ids.Contains(child.ID)) {
            item = child;
            found = true;
            break;
          }
        }
      }
      return item;
    }

    public override void Commit() {
      if(isDirty_) {
        if(0 != ID) FirebirdCaseWrapper.SetTreeItemCheckState(model_, ID, checkState_);
        isDirty_ = false;
      }
    }

    public override bool CanFetchMore() {
      return children_.Count < SubItemsCount;
    }

    /// <summary>
    /// Загружает все дочерние узлы заново.
    /// </summary>
    public override void FetchMore(out AbstractItemModel model) {
      model = null;
      if(false == CanFetchMore()) return;

      children_.Clear();
      FirebirdCaseWrapper.GetChildren(model_, this, ref children_);
      childCount_ = children_.Count;
      if(children_.Count > 0) model = children_[0];
    }

    protected override IEnumerator<AbstractItemModel> GetCustomEnumerator() {
      AbstractItemModel model = null;
      FetchMore(out model);
      return children_.GetEnumerator();
    }

    /// <summary>
    /// Обработчик смены имени в дереве путей.
    /// </summary>
    private void TreePath_SetName(string name) {
      FirebirdCaseWrapper.SetTreeNodeName(model_, ID, name);
    }

  }

}
