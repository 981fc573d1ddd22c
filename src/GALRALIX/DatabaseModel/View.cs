/*
 * Holds the per-database view state: the disk-image tree under Images, the root bookmark, case
 * info, attachments, find results and the flat settings list. Before saving, UpdateSettings
 * flattens the settings of the tree under Common.Data.Root in pre-order. After loading, UpdateData
 * walks the tree in that same order and hands each settings object back to its node or grid row,
 * while also relinking bookmarks and parent pointers. Bookmark and attachment mutators mark
 * Common.Model dirty and raise matching events. Node properties are stored as rows of a Name/Value
 * grid on each node's Settings.Property node.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GALRALIX.DatabaseModel
{
	using GALRALIX.DatabaseModel.Collections;
	using GALRALIX.DatabaseModel.Database;

	public class View
	{
		public delegate void BookmarkEventHandler( Bookmark node );
		public delegate void AttachmentEventHandler( Attachment node );
		public delegate void FindResultEventHandler( FindResult node );

		// ---------------------------------------

		const string prColumnName = "Name";
		/// <summary>
		/// Column names of the property grid. AddProperty creates these columns and GetProperty
		/// finds them by the same names.
		/// </summary>
		const string prColumnValue = "Value";

		// ---------------------------------------

		Node images = new Node("Images");
		Bookmark bookmarks = new Bookmark("Bookmarks");
		CaseInfo caseInfo = new CaseInfo();
		List<Attachment> attachments = new List<Attachment>();
		List<FindResult> findResults = new List<FindResult>();

		SortedList nodesChecked; // <string id, DatabaseNode node>
		/// <summary>
		/// These are created in the constructor and in Close and emptied on database clearing;
		/// nothing else in this class reads them.
		/// </summary>
		SortedList rowsChecked; // <string id, DatabaseRow row>

		SettingsCollection settings = new SettingsCollection(); // список, хранящий Settings нод и ячеек
		/// <summary>
		/// A cursor shared by UpdateData and the recursive SettingsToNode calls. Each call consumes
		/// Current and then advances it.
		/// </summary>
		IEnumerator settingsEnumerator = null; // enumerator списка Settings

		SearchSettings searchSettings = new SearchSettings();

		// ---------------------------------------

		public SettingsCollection SettingsCollection
		{
			get { return settings; }
			set { settings = value; }
		}

		public Bookmark Bookmarks
		{
			get { return bookmarks; }
			set { bookmarks = value; }
		}

		public List<Attachment> Attachments
		{
			get { return attachments; }
			set { attachments = value; }
		}

		public List<FindResult> FindResults
		{
			get { return findResults; }
			set { findResults = value; }
		}

		public CaseInfo CaseInfo
		{
			get { return caseInfo; }
			set { caseInfo = value; }
		}

		public Node Images
		{
			get { return images; }
			set { images = value; }
		}

		public SearchSettings SearchSettings
		{
			get { return searchSettings; }
			set { searchSettings = value; }
		}

		// ---------------------------------------

		public event BookmarkEventHandler BookmarkAdded;
		public event BookmarkEventHandler BookmarkDeleted;
		public event BookmarkEventHandler BookmarkUpdated;

		public event AttachmentEventHandler AttachmentAdded;
		public event AttachmentEventHandler AttachmentEdited;
		public event AttachmentEventHandler AttachmentDeleted;

		public event FindResultEventHandler FindResultAdded;
		public event FindResultEventHandler FindResultDeleted;

		// ---------------------------------------

		/// <summary>
		/// Вызывается перед сохранением модели.
		/// Обновить список свойств (список должен быть полностью готов при сохранении модели)
		/// </summary>
		public void UpdateSettings()
		{
			// A new collection on each call keeps repeated saves from appending to the previous
			// list.
			settings = new SettingsCollection();
			NodeToSettings( Common.Data.Root );
		}

		/// <summary>
		/// Вызывается после загрузки модели.
		/// Перераспределить свойства, восстановив связи
		/// </summary>
		public void UpdateData()
		{
			settingsEnumerator = settings.GetEnumerator();
			settingsEnumerator.Reset();
			// Moves the cursor onto the first element so that the first SettingsToNode call can
			// read Current.
			settingsEnumerator.MoveNext();

			SettingsToNode( Common.Data.Root );
		}

		/// <summary>
		/// Pre-order flattening: the node's settings come first, then one entry per grid row, then
		/// each child subtree. For example, a root holding a two-row grid and one child yields
		/// [root, row0, row1, child]. SettingsToNode depends on this exact order.
		/// </summary>
		private void NodeToSettings( Node nodeParent )
		{
			settings.Add( nodeParent.Settings );

			if( nodeParent.DataEntity != null
				&& nodeParent.DataEntity is GridValue )
			{
				GridValue gv = (GridValue)nodeParent.DataEntity;
				foreach( Row r in gv.Rows )
				{
					settings.Add( r.Settings );
				}
			}

			foreach( Node n in nodeParent.Nodes )
				NodeToSettings( n );
		}

		private void ClearSortRules( Settings settings )
		{
			if( settings.GridColumnsSettings == null || settings.GridColumnsSettings.Count == 0 )
				return;

			foreach( GridColumnSettings colSettings in settings.GridColumnsSettings )
			{
				// Loaded grids therefore open unsorted whatever sort state was saved.
				colSettings.IsSortedColumn = false;
			}
		}

		/// <summary>
		/// Mirrors NodeToSettings step for step, so the tree must have the same shape and row
		/// counts as when it was saved, or settings land on the wrong nodes. Only top-level
		/// bookmarks are relinked: each one whose node id matches gets this loaded node in place of
		/// its stale reference.
		/// </summary>
		private void SettingsToNode( Node nodeParent )
		{
			// пройти по всем закладкам и их списку нод и заменить везде старые ноды на новые из базы
			for( int b = 0; b < bookmarks.Nodes.Count; b++ )
			{
				if( bookmarks.Nodes[ b ].Node.id == nodeParent.id )
				{
					bookmarks.Nodes[ b ].Node = nodeParent;
				}
			}

			try
			{
				//настройки ноды
				nodeParent.Settings = (Settings)settingsEnumerator.Current;

				// сбрасываем сортировку
				ClearSortRules( nodeParent.Settings );

				// The cursor advances after each settings object is taken. When the list runs out,
				// the walk stops here and this node's rows and children are left untouched.
				if( settingsEnumerator.MoveNext() == false )
					return;

				//если есть данные - также присваиваем им настройки ноды
				if( nodeParent.DataEntity != null )
				{
					if( nodeParent.DataEntity is GridValue )
					{
						GridValue gv = (GridValue)nodeParent.DataEntity;
						gv.parent = nodeParent;

						// и все остальные настройки строк
						for( int i = 0; i < gv.Rows.Count; i++ )
						{
							// проходим сами строки
							Row row = gv.Rows[ i ];
							row.Settings = (Settings)settingsEnumerator.Current;
							row.parent = gv;

							if( settingsEnumerator.MoveNext() == false )
								return;
						}
					}
					else
						nodeParent.DataEntity.parent = nodeParent;
				}

				// проходим все ноды
				foreach( Node n in nodeParent.Nodes )
					SettingsToNode( n );
			}
			catch( InvalidOperationException exc )
			{
				// The exception is caught per recursion level, so a failure ends only this subtree
				// and the caller's loop goes on with the next sibling.
				Foundation.Diagnostics.Tracer.WriteLine( "InvalidOperationException : in SettingsToNode " + exc.Message );
			}
		}

		/// <summary>
		/// Получить ноду по её id
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public Node GetNodeByID( int id )
		{
			// Searches depth-first in pre-order below Common.Data.Root; the root itself is never
			// compared. The first match is returned, or null if there is none.
			foreach( Node n in Common.Data.Root.Nodes )
			{
				Node node = GetNodeByID( n, id );
				if( node != null )
					return node;
			}
			return null;
		}

		private Node GetNodeByID( Node node, int id )
		{
			if( node.id == id )
				return node;

			foreach( Node n in node.Nodes )
			{
				Node res = GetNodeByID( n, id );
				if( res != null )
					return res;
			}
			return null;
		}

		// ---------------------------------------

		public View()
		{
			nodesChecked = new SortedList();
			rowsChecked = new SortedList();
			attachments = new List<Attachment>();
			findResults = new List<FindResult>();
			// Common.Model must already exist, since the constructor subscribes to its events.
			HookToModel();
		}

		// ---------------------------------------

		/// <summary>
		/// Удаляет образы дисков, помеченные для удаления либо все образы файлов которых удалены,
		/// а также удалённые образы файлов
		/// </summary>
		public void Clear()
		{
			// Works on Common.View.Images. Removals are deferred until after the loops, so no
			// collection is changed while a foreach is walking it.
			NodesCollection nodesForDelete = new NodesCollection(); // кандидаты на удаление

			// проходим через все образы дисков
			foreach( Node deviceNode in Common.View.Images.Nodes )
			{
				// Starts true, so a device image with no file nodes at all counts as fully deleted
				// and is removed.
				bool deviceDeleted = true; // все файлы образа дисков удалены, будет удалён сам образ

				NodesCollection deletedFiles = new NodesCollection(); // удалённые файлы из образа диска

				// проходим через все образы фалов расположенных в образах дисков
				foreach( Node fsNode in deviceNode.Nodes )
				{
					// образ файла удалён
					if( fsNode.Deleted )
					{
						//удаляем считывающий образ с ФС
						foreach( Node subFsNode in fsNode.Nodes )
						{
							// Storage entries are keyed by the child's DataEntity id as a string,
							// for example id 42 gives "42".
							Common.Model.ViewStorage.Delete( Convert.ToString( subFsNode.DataEntity.id ) );
						}

						// образ файла удалён
						deletedFiles.Add( fsNode );
					}
					else
					{
						// файл образа не удалён
						// образ диска не будет удалён
						deviceDeleted = false;
					}

				} // подходим к следующему образу файла

				if( deviceNode.Deleted || deviceDeleted )
				{
					// добавляем в кандидаты на удаление
					nodesForDelete.Add( deviceNode );
				}

				// по окончании проверки образов файлов в образе диска удаляем образы удалённых файлов
				foreach( Node node in deletedFiles )
				{
					Common.View.RemoveFileNode( deviceNode, node );
				}

			}
			// по окончании проверки образов дисков удаляем образы удалённых образов дисков
			foreach( Node node in nodesForDelete )
			{
				// RemoveDeviceNode also removes any file nodes still under the device.
				Common.View.RemoveDeviceNode( node );
			}
		}



		public void Close()
		{
			nodesChecked = new SortedList();
			rowsChecked = new SortedList();
		}
		// ---------------------------------------

		public void AddDeviceNode( Node deviceNode )
		{
			// Добвляем образ диска в образы дисков
			images.Nodes.Add( deviceNode );
		}

		/// <summary>
		/// deviceNode must already be in Images, for example added through AddDeviceNode, because
		/// it is located by IndexOf.
		/// </summary>
		public void AddFileNode( Node deviceNode, Node fileNode )
		{
			// Получаем элемент списка образов файлов из списка, ассоциированного
			// с образом диска, в котором хранится файл
			int indexDeviceNode = images.Nodes.IndexOf( deviceNode );

			//Добавлеяем образ файла в образ диска
			images.Nodes[ indexDeviceNode ].Nodes.Add( fileNode );
		}

		public void RemoveDeviceNode( Node deviceNode )
		{
			int index = images.Nodes.IndexOf( deviceNode );

			// Walking backwards keeps earlier indices valid while entries are removed.
			for( int j = images.Nodes[ index ].Nodes.Count - 1; j >= 0; j-- )
			{
				RemoveFileNode( deviceNode, images.Nodes[ index ].Nodes[ j ] );
			}
			images.Nodes.Remove( deviceNode );
		}

		public void RemoveFileNode( Node deviceNode, Node fileNode )
		{
			// Находим образ диска, соответствующий ноде в дереве, которую нужно удалить
			int indexDeviceNode = images.Nodes.IndexOf( deviceNode );

			// находим данные, которые предполагаются к удалению
			int indexFileNode = images.Nodes[ indexDeviceNode ].Nodes.IndexOf( fileNode );
			Node toRemove = images.Nodes[ indexDeviceNode ].Nodes[ indexFileNode ];

			// удаляем узел
			images.Nodes[ indexDeviceNode ].Nodes.Remove( fileNode );
		}

		// ---------------------------------------

		public BookmarksCollection GetBookmarks()
		{
			// Returns the live collection, so changes made through it skip the dirty flag and
			// events.
			return Bookmarks.Nodes;
		}

		public void AddBookmark( Bookmark node )
		{
			// The root bookmark was built with the title constructor, so its Inserted handler sets
			// the new bookmark's parent.
			Bookmarks.Nodes.Add( node );

			Common.Model.IsDirty = true;

			OnBookmarkAdded( node );
		}

		/// <summary>
		/// Replaces the stored bookmark equal by value with the node that was passed in and raises
		/// BookmarkUpdated with it.
		/// </summary>
		public void UpdateBookmark( Bookmark node )
		{
			for( int i = 0; i < Bookmarks.Nodes.Count; i++ )
			{
				Bookmark n = Bookmarks.Nodes[ i ];
				if( n.EqualsValue( node ) )
				{
					Bookmarks.Nodes.Remove( n );
					// Remove followed by Add moves the updated bookmark to the end of the
					// collection.
					Bookmarks.Nodes.Add( node );

					Common.Model.IsDirty = true;

					OnBookmarkUpdated( node );
					return;
				}
			}

			// When no stored bookmark matches, the event still fires but with null, and the model
			// is not marked dirty.
			OnBookmarkUpdated( null );
		}

		public void DeleteBookmark( Bookmark node )
		{
			Bookmarks.Nodes.Remove( node );

			Common.Model.IsDirty = true;

			OnBookmarkDeleted( node );
		}

		public void DeleteBookmarksToNode( Node node )
		{
			// Matches are collected first so that deleting them does not change the collection
			// during the foreach. Each deletion marks the model dirty and raises BookmarkDeleted,
			// and the recursion also removes bookmarks on every descendant node.
			ArrayList toRemove = new ArrayList();
			foreach( Bookmark b in bookmarks.Nodes )
			{
				if( node.id == b.Node.id )
					toRemove.Add( b );
			}

			for( int i = 0; i < toRemove.Count; i++ )
			{
				DeleteBookmark( (Bookmark)toRemove[ i ] );
			}

			// рекурсивно переходим в подноды
			foreach( Node subnode in node.Nodes )
			{
				DeleteBookmarksToNode( subnode );
			}
		}

		public void OnBookmarkAdded( Bookmark node )
		{
			// The event field is null when there are no subscribers, so it is checked before
			// invoking.
			if( BookmarkAdded != null )
				BookmarkAdded( node );
		}

		public void OnBookmarkUpdated( Bookmark node )
		{
			if( BookmarkUpdated != null )
				BookmarkUpdated( node );
		}

		public void OnBookmarkDeleted( Bookmark node )
		{
			if( BookmarkDeleted != null )
				BookmarkDeleted( node );
		}
		// ---------------------------------------

		public Value AddProperty( string name, Node node, object data, DataType type )
		{
			// The property node and its grid are created lazily on first use.
			if( node.Settings.Property == null )
				node.Settings.Property = new Node();

			Node propertyNode = node.Settings.Property;

			GridValue gv = null;
			if( propertyNode.DataEntity == null )
			{
				gv = new GridValue( propertyNode );
				propertyNode.DataEntity = gv;
			}
			else
			{
				gv = (GridValue)propertyNode.DataEntity;
			}

			ColumnsCollection cols = gv.Columns;

			Column colName = cols[ prColumnName ];
			Column colValue = cols[ prColumnValue ];

			if( colName == null )
				colName = gv.AddColumn( prColumnName );

			if( colValue == null )
				colValue = gv.AddColumn( prColumnValue );

			// Every call appends a row, even when a property with that name already exists.
			// GetProperty then returns the first matching row.
			Row row = gv.AddRow();

			gv.AddValue( colName, row, name, DataType.Text );
			gv.AddValue( colValue, row, data, type );

			node.Settings.Property = propertyNode;

			// Returns the stored value cell so the caller can edit it directly.
			return gv.GetValue( colValue, row );
		}

		public Value GetProperty( string name, Node node )
		{
			// Any missing link in the chain yields null instead of throwing.
			if( node == null
				|| node.Settings == null
				|| node.Settings.Property == null
				|| node.Settings.Property.DataEntity == null )
				return null;
			
			Node propertyNode = node.Settings.Property;

			GridValue gv = (GridValue)propertyNode.DataEntity;

			ColumnsCollection cols = gv.Columns;

			Column colName = cols[ prColumnName ];
			Column colValue = cols[ prColumnValue ];

			if( colName == null || colValue == null )
				return null;

			foreach( Row row in gv.Rows )
			{
				// Rows are scanned in order and the first name cell whose Link equals name wins.
				if( row[ colName ].Link == name )
					return row[ colValue ];
			}

			return null;
		}

		public GridValue GetPropertyGrid( Node node )
		{
			GridValue gv = null;
			// Returns null unless the whole chain exists and the data is a GridValue.
			if( node != null
				&& node.Settings != null
				&& node.Settings.Property != null
				&& node.Settings.Property.DataEntity != null
				&& node.Settings.Property.DataEntity is GridValue )
				gv = (GridValue)node.Settings.Property.DataEntity;

			return gv;
		}

		// ---------------------------------------

		public void AddAttachment( Attachment attachment )
		{
			attachments.Add( attachment );

			Common.Model.IsDirty = true;

			OnAttachmentAdded( attachment );
		}

		public void EditAttachment( Attachment attachment, string description )
		{
			// The attachment is changed in place; it does not have to be in the attachments list.
			attachment.Description = description;

			Common.Model.IsDirty = true;

			OnAttachmentEdited( attachment );
		}

		public void DeleteAttachment( Attachment attachment )
		{
			attachments.Remove( attachment );

			Common.Model.IsDirty = true;

			OnAttachmentDeleted( attachment );
		}

		public void OnAttachmentAdded( Attachment attachment )
		{
			if( AttachmentAdded != null )
				AttachmentAdded( attachment );
		}

		public void OnAttachmentEdited( Attachment attachment )
		{
			if( AttachmentEdited != null )
				AttachmentEdited( attachment );
		}

		public void OnAttachmentDeleted( Attachment attachment )
		{
			if( AttachmentDeleted != null )
				AttachmentDeleted( attachment );
		}

		// ---------------------------------------

		public void AddFindResult( FindResult sRes )
		{
			// Unlike bookmarks and attachments, this does not raise an event; OnFindResultAdded is
			// a separate public call.
			FindResults.Add( sRes );

			Common.Model.IsDirty = true;
		}

		public void DeleteFindResult( FindResult sRes )
		{
			FindResults.Remove( sRes );

			Common.Model.IsDirty = true;
		}

		public void ClearFindResults()
		{
			FindResults.Clear();

			// The model is marked dirty even when the list was already empty.
			Common.Model.IsDirty = true;
		}

		public void OnFindResultAdded( FindResult sRes )
		{
			if( FindResultAdded != null )
				FindResultAdded( sRes );
		}

		public void OnFindResultDeleted( FindResult sRes )
		{
			if( FindResultDeleted != null )
				FindResultDeleted( sRes );
		}

		// ---------------------------------------

		private void HookToModel()
		{
			Common.Model.DatabaseClosing += new Model.DatabaseCloseEventHandler( Model_DatabaseClosing );
			Common.Model.DatabaseClearing += new Model.DatabaseCleareEventHandler( Model_DatabaseClearing );
		}

		private void Model_DatabaseClearing()
		{
			// Clears the contents but keeps the same instances, including the root bookmark;
			// Images and the settings list are not touched here.
			bookmarks.Nodes.Clear();
			attachments.Clear();
			nodesChecked.Clear();
			rowsChecked.Clear();
			caseInfo.Clear();
			findResults.Clear();
		}

		private void Model_DatabaseClosing()
		{
		}
	}
}
