using System;
using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird {
  /// <summary>
  /// Клетка в записи.
  /// </summary>
  public class Cell: Model.Data.Cell {

    protected Model.Data.Storage.Firebird.StorageModel model_;
    protected int idRow_;
    protected int idColumn_;
    protected int idData_;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="model">Хранилище.</param>
    /// <param name="parent">Ссылка на родительский элемент.</param>
    /// <param name="idColumn">Идентификатор столбца.</param>
    /// <param name="idRow">Идентификатор записи таблицы.</param>
    /// <param name="type">Тип содержимого клетки.</param>
    /// <param name="text">Содержимое клетки в виде строки.</param>
    public Cell(Model.Data.Storage.Firebird.StorageModel model, Model.Data.Row parent, int idColumn, int idRow, DataType type, string text)
      : base(parent, type) {

      model_ = model;
      idRow_ = idRow;
      idColumn_ = idColumn;
      dataType_ = type;
      // SetData stores the text as a new data record, and CommitData then links that record to the
      // column and row, so the data must exist first.
      SetData(text);

      CommitData();
    }

    public Cell(Model.Data.Storage.Firebird.StorageModel model, Model.Data.Row parent, int idColumn, int idRow, DataType type, byte[] data)
      : base(parent, type) {

      model_ = model;
      idRow_ = idRow;
      idColumn_ = idColumn;
      dataType_ = type;
      data_ = data;

      // The data record is written before CommitData because the cell record points at idData_.
      idData_ = FirebirdCaseWrapper.AddData(model_, -1, dataType_, data_, Model.Data.Storage.Firebird.DataCryptType.Crypt_Full_Final);

      CommitData();
    }

    public Cell(Model.Data.Storage.Firebird.StorageModel model, Model.Data.Row parent, int idColumn, int idRow, Model.Data.Cell cell)
      : base(parent, cell.DataType) {

      model_ = model;
      idRow_ = idRow;
      idColumn_ = idColumn;
      dataType_ = cell.DataType;      
      data_ = cell.ToArray();

      idData_ = FirebirdCaseWrapper.AddData(model_, -1, dataType_, data_, Model.Data.Storage.Firebird.DataCryptType.Crypt_Full_Final);

      CommitData();
    }

    public Cell(Model.Data.Storage.Firebird.StorageModel model, Model.Data.Row parent, int idColumn, int idRow, DateTimeContainer dateTime)
      : base(parent, DataType.DateTime) {

      model_ = model;
      idRow_ = idRow;
      idColumn_ = idColumn;

      // Marshal.SizeOf gives the unmanaged size of the struct, which is then copied through
      // unmanaged memory so data_ holds its raw bytes.
      int size = System.Runtime.InteropServices.Marshal.SizeOf(dateTime);
      data_ = new byte[size];
      IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
      System.Runtime.InteropServices.Marshal.StructureToPtr(dateTime, ptr, true);
      System.Runtime.InteropServices.Marshal.Copy(ptr, data_, 0, size);
      System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

      // Stored the same way as the byte-array constructor, as data first and then the cell link.
      idData_ = Model.Data.Storage.Firebird.FirebirdCaseWrapper.AddData(model_, -1, dataType_, data_,
                                                                              Model.Data.Storage.Firebird.DataCryptType.Crypt_Full_Final);
      CommitData();

    }


    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="model">Хранилище.</param>
    /// <param name="parent">Ссылка на родительский элемент.</param>
    /// <param name="idColumn">Идентификатор столбца.</param>
    /// <param name="idRow">Идентификатор записи таблицы.</param>
    /// <param name="type">Тип содержимого клетки.</param>
    /// <param name="data">Содержимое клетки в виде массива байт.</param>
    protected Cell(Model.Data.Storage.Firebird.StorageModel model, Model.Data.Row parent, int idColumn, int idRow, int idData, DataType type, byte[] data)
      : base(parent, type) {

      // Writes nothing to storage. FromData uses it to rebuild a cell whose data and cell records
      // already exist.
      model_ = model;
      idRow_ = idRow;
      idColumn_ = idColumn;
      dataType_ = type;
      data_ = data;
      idData_ = idData;
    }

    /// <summary>
    /// Создает элемент таблицы из полученных статических данных.
    /// </summary>
    /// <param name="model">Ссылка на хранилище.</param>
    /// <param name="parent">Ссылка на родительский элемент.</param>
    /// <param name="idColumn">Идентификатор столбца.</param>
    /// <param name="idRow">Идентификатор записи таблицы.</param>
    /// <param name="type">Тип данных клетки.</param>
    /// <param name="data">Содержимое клетки.</param>
    /// <returns>Сформрованная клетка.</returns>
    public static Cell FromData(Model.Data.Storage.Firebird.StorageModel model, Model.Data.Row parent, int idColumn, int idRow, int idData, DataType type, byte[] data) {
      return new Cell(model, parent, idColumn, idRow, idData, type, data);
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
      }
    }

    /// <summary>
    /// Свойства элемента
    /// </summary>
    /// <remarks>Для клеток эта функция не поддерживается</remarks>
    /// <exception cref="NotImplementedException">Этот метод не поддерживается</exception>
    public override Model.Data.Properties Properties {
      // Cells have no properties, so both accessors always throw.
      get { throw new NotImplementedException(); }
      set { throw new NotImplementedException(); }
    }

    public override CheckState CheckState {
      get {
        return checkState_;
      }
      set {
        checkState_ = value;
      }
    }

    /// <summary>
    /// Идентификатор записи таблицы.
    /// </summary>
    public int RowID {
      get { return idRow_; }
    }

    /// <summary>
    /// Сохраняет содержимое клетки в хранилище.
    /// </summary>
    /// <param name="data">Данные клетки.</param>
    public override void SetData(string data) {

      base.SetData(data);

      // Only the first call writes. When idData_ is already set the call throws, so a stored
      // cell's text cannot be rewritten.
      if(0 == idData_) {
        idData_ = FirebirdCaseWrapper.AddData(model_, -1, this.DataType, data_, Model.Data.Storage.Firebird.DataCryptType.Crypt_Full_Final);
      } else {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Фиксировать изменение.
    /// </summary>
    private void CommitData() {
      // id_ becomes the id of the cell record, and idData_ must be set before this runs.
      id_ = FirebirdCaseWrapper.AddCell(model_, this.idColumn_, this.idRow_, this.idData_);
    }

  }

}
