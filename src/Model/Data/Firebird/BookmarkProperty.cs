/*
 * Presents a stored bookmark's descriptive data as seven label/value cell pairs, built either for
 * a new bookmark or from values already read from storage. The public constructor derives the
 * values from the bookmark, fills the pair list and then stores the record, keeping the returned
 * id; FromData takes ready cells and stores nothing. Each string property reads its value cell
 * and, when the value changes, writes and commits only that cell. Enumeration and Load both hand
 * out the same pair list, filled once per instance in a fixed order.
 */
using System.Collections.Generic;

namespace Model.Data.Firebird
{
	public class BookmarkProperty : Model.Data.BookmarkProperty
	{
		#region Fields

		/// <summary>
		/// Storage model whose factory creates the cells and which receives the new record.
		/// </summary>
		protected Storage.Firebird.StorageModel model_;
		/// <summary>
		/// Id of the stored record; -1 until the public constructor stores it or FromData supplies
		/// it.
		/// </summary>
		protected int id_ = -1;
		/// <summary>
		/// Label/value pairs in display order, filled once by FillProperties and shared with
		/// callers of Load.
		/// </summary>
		protected List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> properties_ = new List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>>();

		#endregion // Fields

		#region Instance

		/// <summary>
		/// Title, description and the node path's base name seed the first three values; path,
		/// attached text and both timestamps start empty, and the label cells hold fixed English
		/// captions. FillProperties runs before AddBookmarkProperty, so the pair list is complete
		/// when the record is stored.
		/// </summary>
		public BookmarkProperty(Storage.Firebird.StorageModel model, Bookmark bookmark)
			:
			base(bookmark.ID)
		{
			model_ = model;

			shortDescription_ = model_.Factory.CreatePropertyCell(bookmark.Title);
			detailDescription_ = model_.Factory.CreatePropertyCell(bookmark.Description);
			fileName_ = model_.Factory.CreatePropertyCell(bookmark.Node.GetPath().FullBaseName);
			path_ = model_.Factory.CreatePropertyCell("");
			text_ = model_.Factory.CreatePropertyCell("");
			addedTimestamp_ = model_.Factory.CreatePropertyCell("");
			editedTimestamp_ = model_.Factory.CreatePropertyCell("");
			shortDescriptionName_ = model_.Factory.CreatePropertyCell("Short Description");
			detailDescriptionName_ = model_.Factory.CreatePropertyCell("Detailed Description");
			fileNameName_ = model_.Factory.CreatePropertyCell("File Name");
			pathName_ = model_.Factory.CreatePropertyCell("Path");
			textName_ = model_.Factory.CreatePropertyCell("Attached Data");
			addedTimestampName_ = model_.Factory.CreatePropertyCell("Added timestamp");
			editedTimestampName_ = model_.Factory.CreatePropertyCell("Edited timestamp");

			FillProperties();

			id_ = Storage.Firebird.FirebirdCaseWrapper.AddBookmarkProperty(model_, bookmark.ID, this);

		}

		/// <summary>
		/// Rebuilds an instance around cells already loaded from storage; unlike the public
		/// constructor it stores nothing, so no second record is created.
		/// </summary>
		protected BookmarkProperty(
			Storage.Firebird.StorageModel model,
			int id,
			int bookmarkID,
			PropertyCell shortDescriptionName,
			PropertyCell shortDescription,
			PropertyCell descriptionName,
			PropertyCell description,
			PropertyCell fileNameName,
			PropertyCell fileName,
			PropertyCell pathName,
			PropertyCell path,
			PropertyCell textName,
			PropertyCell text,
			PropertyCell addedTimestampName,
			PropertyCell addedTimestamp,
			PropertyCell editedTimestampName,
			PropertyCell editedTimestamp
			)
			:
			base(bookmarkID)
		{
			model_ = model;
			id_ = id;
			shortDescription_ = shortDescription;
			shortDescriptionName_ = shortDescriptionName;
			detailDescription_ = description;
			detailDescriptionName_ = descriptionName;
			fileName_ = fileName;
			fileNameName_ = fileNameName;
			path_ = path;
			pathName_ = pathName;
			text_ = text;
			textName_ = textName;
			addedTimestamp_ = addedTimestamp;
			addedTimestampName_ = addedTimestampName;
			editedTimestamp_ = editedTimestamp;
			editedTimestampName_ = editedTimestampName;

			FillProperties();
		}

		/// <summary>
		/// Factory used for records already in storage; every argument is passed through unchanged.
		/// </summary>
		public static BookmarkProperty FromData(
			Storage.Firebird.StorageModel model,
			int id, int bookmarkID,
			PropertyCell shortDescriptionName,
			PropertyCell shortDescription,
			PropertyCell descriptionName,
			PropertyCell description,
			PropertyCell fileNameName,
			PropertyCell fileName,
			PropertyCell pathName,
			PropertyCell path,
			PropertyCell textName,
			PropertyCell text,
			PropertyCell addedTimestampName,
			PropertyCell addedTimestamp,
			PropertyCell editedTimestampName,
			PropertyCell editedTimestamp
			)
		{
			return new BookmarkProperty(model,
				id,
				bookmarkID,
				shortDescriptionName,
				shortDescription,
				descriptionName,
				description,
				fileNameName,
				fileName,
				pathName,
				path,
				textName,
				text,
				addedTimestampName,
				addedTimestamp,
				editedTimestampName,
				editedTimestamp
			);
		}

		/// <summary>
		/// Adds the pairs as label then value, in this order: short description, detail, file name,
		/// path, attached data, added and edited timestamps. Each constructor calls it once; a
		/// second call would add every pair again.
		/// </summary>
		void FillProperties()
		{
			properties_.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(shortDescriptionName_, shortDescription_));
			properties_.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(detailDescriptionName_, detailDescription_));
			properties_.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(fileNameName_, fileName_));
			properties_.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(pathName_, path_));
			properties_.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(textName_, text_));
			properties_.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(addedTimestampName_, addedTimestamp_));
			properties_.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(editedTimestampName_, editedTimestamp_));
		}

		#endregion // Instance

		#region BookmarkProperty Members

		/// <summary>
		/// Each setter below compares the current text with the new value and sets and commits the
		/// cell only on a difference, so assigning an equal string causes no storage write.
		/// Example: with Path "a", setting "a" does nothing and setting "b" commits once.
		/// </summary>
		public override string Path
		{
			get
			{
				return path_.ToString();
			}
			set
			{
				if (path_.ToString() != value)
				{
					path_.SetData(value);
					(path_ as PropertyCell).Commit();
				}
			}
		}

		public override string FileName
		{
			get
			{
				return fileName_.ToString();
			}
			set
			{
				if (fileName_.ToString() != value)
				{
					fileName_.SetData(value);
					(fileName_ as PropertyCell).Commit();
				}
			}
		}

		public override string ShortDescription
		{
			get
			{
				return shortDescription_.ToString();
			}
			set
			{
				if (shortDescription_.ToString() != value)
				{
					shortDescription_.SetData(value);
					(shortDescription_ as PropertyCell).Commit();
				}
			}
		}

		public override string DetailDescription
		{
			get
			{
				return detailDescription_.ToString();
			}
			set
			{
				if (detailDescription_.ToString() != value)
				{
					detailDescription_.SetData(value);
					(detailDescription_ as PropertyCell).Commit();
				}
			}
		}

		public override string Text
		{
			get
			{
				return text_.ToString();
			}
			set
			{
				if (text_.ToString() != value)
				{
					text_.SetData(value);
					(text_ as PropertyCell).Commit();
				}
			}
		}

		public override string AddedTimestamp
		{
			get
			{
				return addedTimestamp_.ToString();
			}
			set
			{
				if (addedTimestamp_.ToString() != value)
				{
					addedTimestamp_.SetData(value);
					(addedTimestamp_ as PropertyCell).Commit();
				}
			}
		}

		public override string EditedTimestamp
		{
			get
			{
				return editedTimestamp_.ToString();
			}
			set
			{
				if (editedTimestamp_.ToString() != value)
				{
					editedTimestamp_.SetData(value);
					(editedTimestamp_ as PropertyCell).Commit();
				}
			}
		}
		#endregion // BookmarkProperty Members

		#region Properties Members

		/// <summary>
		/// Enumerates the pair list from Load through a BookmarkPropertyEnumerator.
		/// </summary>
		protected override IEnumerator<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> GetCustomEnumerator()
		{
			return new BookmarkPropertyEnumerator(this);
		}

		/// <summary>
		/// Returns the internal list itself, not a copy, so changes a caller makes show in later
		/// enumerations.
		/// </summary>
		override public List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> Load()
		{
			return properties_;
		}

		#endregion // Properties Members
	}
}
