using System;
using System.Collections.Generic;
using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird {

  /// <summary>
  /// Заголовок таблицы: столбцы, прочитанные из хранилища.
  /// </summary>
  public class Header: Model.Data.Header {

    /// <summary>
    /// Ссылка на хранилище.
    /// </summary>
    protected StorageModel model_;

    /// <summary>
    /// Идентификатор таблицы.
    /// </summary>
    protected int tableID_;

    /// <summary>
    /// Кол-во столбцов, -1 - еще не прочитано.
    /// </summary>
    private int columnCount_ = -1;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="model">Ссылка на хранилище.</param>
    /// <param name="tableID">Идентификатор таблицы.</param>
    public Header(StorageModel model, int tableID)
      : base(null) {
      model_ = model;
      tableID_ = tableID;
    }

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="model">Ссылка на хранилище.</param>
    /// <param name="table">Таблица.</param>
    public Header(StorageModel model, Model.Data.Table table)
      : base(table) {
      model_ = model;
      tableID_ = table.TableID;
    }

    /// <summary>
    /// Количество столбцов.
    /// </summary>
    public override int SubItemsCount {
      get {
        if(-1 == columnCount_) columnCount_ = FirebirdCaseWrapper.GetColumnsCount(model_, tableID_);
        return columnCount_;
      }
    }

    public override void AddColumn(Model.Data.Column column) {
      if(columnCount_ == columns_.Count) columnCount_++;
      columns_.Add(column);
    }

    public override Model.Data.Column ItemAt(int index) {
      AbstractItemModel model = null;
      FetchMore(out model);
      return columns_[index];
    }

    public override IconType Icon {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    public override Model.Data.Properties Properties {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    public override CheckState CheckState {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    public override bool CanFetchMore() {
      return columns_.Count < SubItemsCount;
    }

    /// <summary>
    /// Загружает все столбцы заново.
    /// </summary>
    public override void FetchMore(out AbstractItemModel model) {
      model = null;
      if(false == CanFetchMore()) return;

      columns_.Clear();
      FirebirdCaseWrapper.GetAllColumns(model_, tableID_, ref columns_);
      columnCount_ = columns_.Count;
      if(columns_.Count > 0) model = columns_[0];
    }

    protected override IEnumerator<Model.Data.Column> GetCustomEnumerator() {
      AbstractItemModel model = null;
      FetchMore(out model);
      return columns_.GetEnumerator();
    }
  }
}
