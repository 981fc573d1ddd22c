namespace Model.Data.Storage.Old.Factory
{
	using System;
	using System.IO;

	using Model.Data;


	/// <summary>
	/// Класс реализует фабрику компонентов.
	/// </summary>
	public class ComponentFactory : Storage.Factory.IComponentFactory
    {
		/// <summary>
		/// Атрибут хранилища Utils.
		/// </summary>
        private Model.Data.Old.Utils.ModelUtils utils_;
		
		/// <summary>
		/// Атрибут хранилища.
		/// </summary>
		private StorageModel model_;
        

		/// <summary>
		/// Метод создает объект класса TreeItem.
		/// </summary>
		/// <param name="parent">Родительский узел.</param>
		/// <param name="title">Название узла.</param>
		/// <param name="meaning">Смысл узла.</param>
		/// <returns>Созданный узел.</returns>
		public override TreeItem CreateTreeNode(TreeItem parent, string title, Meaning meaning)
		{
			// This factory builds nothing: every Create method throws NotSupportedException, so
			// callers must handle the exception for storages served by it.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Row.
		/// </summary>
		/// <param name="table">Ссылка на таблицу, в которой хранится.</param>
		/// <returns>Созданная строка.</returns>
		public override Row CreateRow(Table table)
		{
			// Rows cannot be added either; code that fills tables through this factory fails at
			// the first row.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Cell.
		/// </summary>
		/// <param name="row">Строка в которой будет создана ячейка.</param>
		/// <param name="column">Колонка в которой будет создана ячейка.</param>
		/// <param name="type">Тип данных хранимых в ячейке.</param>
		/// <param name="text">Строка, соответствующая содержимому ячейки.</param>
		/// <returns>Созданная ячейка.</returns>
		public override Cell CreateCell(Row row, Column column, DataType type, string text)
		{
			// Cells are refused for every overload, whatever the data type, so no value can be
			// stored through this factory.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Cell.
		/// </summary>
		/// <param name="row">Строка в которой будет создана ячейка.</param>
		/// <param name="column">Колонка в которой будет создана ячейка.</param>
		/// <param name="type">Тип данных хранимых в ячейке.</param>
		/// <param name="data">Массив байт, соответствующих данным в ячейке.</param>
		/// <returns>Созданная ячейка.</returns>
		public override Cell CreateCell(Row row, Column column, DataType type, byte[] data)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Cell.
		/// </summary>
		/// <param name="row">Строка в которой будет создана ячейка.</param>
		/// <param name="column">Колонка в которой будет создана ячейка.</param>
		/// <param name="dataTime">Дата и время в ячейке.</param> 
		/// <returns>Созданная ячейка.</returns>
		public override Cell CreateCell(Row row, Column column, DateTimeContainer dataTime)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Cell.
		/// </summary>
		/// <param name="row">Строка в которой будет создана ячейка.</param>
		/// <param name="column">Колонка в которой будет создана ячейка.</param>
		/// <param name="value">Целочисленное значение,записываемое в ячейку.</param>
		/// <returns>Созданная ячейка.</returns>
		public override Cell CreateCell(Row row, Column column, int value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Cell.
		/// </summary>
		/// <param name="row">Строка в которой будет создана ячейка.</param>
		/// <param name="column">Колонка в которой будет создана ячейка.</param>
		/// <param name="value">Целочисленное значение, записываемое в ячейку.</param> 
		/// <returns>Созданная ячейка.</returns>
		public override Cell CreateCell(Row row, Column column, long value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Copies cell.
		/// </summary>
		/// <param name="row">Row.</param>
		/// <param name="column">Column.</param>
		/// <param name="originalCell">Original cell.</param>
		/// <returns>Copied cell.</returns>
		public override Cell CreateCell(Row row, Column column, Cell originalCell)
		{
			// Copying a cell is refused as well, so a copy fails before the source cell is read.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса PropertyCell.
		/// </summary>
		/// <param name="text">Строка, соответствующая содержимому ячейки с названием.</param>
		/// <returns>Созданная ячейка.</returns>
		public override PropertyCell CreatePropertyCell(string text)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Column.
		/// </summary>
		/// <param name="type">Тип столбца.</param>
		/// <param name="table">Ссылка на таблицу, в которой будет создана колонка.</param>
		/// <param name="headerCell">Ячейка с именем колонки.</param>
		/// <returns>Созданные колонка.</returns>
		public override Column CreateColumn(Table table, PropertyCell headerCell, ColumnType type)
		{
			// Tables, their columns and header cells cannot be created, so no part of a grid can
			// be built here.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Table.
		/// </summary>
		/// <param name="parent">Родительский узел.</param>
		/// <param name="title">Название самой таблицы.</param>
		/// <returns>Созданная таблица.</returns>
		public override Table CreateTable(TreeItem parent, string title)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Binary.
		/// </summary>
		/// <param name="parent">Родительский узел.</param>
		/// <param name="title">Название данных.</param>
		/// <returns>Созданный объект класса Binary.</returns>
		public override Binary CreateBinary(TreeItem parent, string title)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Stream.
		/// </summary>
		/// <param name="binary">Данные.</param> 
		/// <param name="mode">Режим работы сохранения.</param>
		/// <param name="cashSize">Размер блока данных, считываемых из потока за одну операцию.</param>
		/// <returns>Созданный поток.</returns>
		public override Stream CreateBinaryStream(Binary binary, Binary.AccessMode mode, uint cashSize)
		{
			// Streams over binary data are refused whatever the mode or cashSize.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Bookmark.
		/// </summary>
		/// <param name="parent">Родительский узел.</param>
		/// <param name="row">Строка, на которую будет ссылаться закладка.</param>
		/// <param name="title">Название закладки.</param>
		/// <returns>Созданная закладка.</returns>
		public override Bookmark CreateBookmark(TreeItem parent, Cell row, string title)
		{
			// Bookmarks and their properties cannot be added through this factory.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса BookmarkProperty.
		/// </summary>
		/// <param name="bookmark">Закладка, к которой добавляется свойство.</param>
		/// <returns>Созданное свойство.</returns>
		public override BookmarkProperty CreateBookmarkProperty(Bookmark bookmark)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса Attachment.
		/// </summary>
		/// <param name="filename">Название файла.</param>
		/// <param name="description">Описание файла.</param>
		/// <param name="stream">Содержимое файла.</param>
		/// <returns>Созданный присоединенный файл.</returns>
		public override Attachment CreateAttachment(string filename, string description, Stream stream)
		{
			// Attachments are refused; the passed stream is neither read nor closed here.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Метод создает объект класса AttachmentProperty.
		/// </summary>
		/// <param name="attachment">Присоединенный файл, к которому добавляется свойство.</param>
		/// <returns>Созданное свойство.</returns>
		public override AttachmentProperty CreateAttachmentProperty(Attachment attachment)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Интерфейс класса, содержащего полезные методы.
		/// </summary>
		public override Data.Utils.ModelUtils Utils
		{
			get 
			{
				// One ModelUtils is created lazily and reused for the life of the factory.
				if(utils_ == null)
					utils_ = new Model.Data.Old.Utils.ModelUtils();
				// The model is reapplied on each access, so a SetModel call made after the first
				// access still reaches the utils; before any SetModel call they receive null.
				utils_.SetModel(model_);
				return utils_;
			}
		}
		
		/// <summary>
		/// Метод устанавливает ссылку на хранилище данных.
		/// </summary>
		/// <param name="model">Хранилище данных.</param>
		public void SetModel(StorageModel model)
		{
			// Reaches the utils object only at the next Utils access.
			model_ = model;
		}
	}
}
