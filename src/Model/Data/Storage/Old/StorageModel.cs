/*
 * StorageModel adapts the old GALRALIX database, reached through the static Common object, to the
 * IStorageModel interface. Open and Close drive Common.Model and raise the opening, opened,
 * closing and closed events around that work. The root TreeItem is rebuilt on each open and clear.
 */
using System;
using System.Diagnostics;

using Model.Data;
using Model.Data.Components;
using Model.Data.Storage;
using Model.Data.Storage.Factory;

using Model.Algorithms;
using Model.Services;

using GALRALIX.DatabaseModel;
using Model.Data.Storage.Old.Factory;

namespace Model.Data.Storage.Old
{
	public class StorageModel : IStorageModel
	{
		private ServiceEnum service_;
		private string databasePath_ = string.Empty;

		public StorageModel(IComponentFactory factory,
							Components.Components components,
							AlgorithmsCollection algorithmsCollection,
							ServiceEnum appService,
							Model.Services.Services services)
			: base(factory, components, algorithmsCollection, services)
		{
			service_ = appService;
			// Every Common member shares the application service that is set here.
			Common.Service = service_;
		}

		public override TreeItem Root
		{
			get { return model_; }
			set { model_ = value; }
		}

		public override bool ReadOnlyMode
		{
			get { return readOnlyMode_; }
			set { readOnlyMode_ = value; }
		}

		public override IComponentFactory Factory
		{
			// Each read rebinds the factory to this model, so factory_ must be a ComponentFactory,
			// because otherwise the as cast gives null and the call throws.
			get
			{
				(factory_ as Factory.ComponentFactory).SetModel(this);
				return factory_;
			}
		}

		public override Model.Services.Services Services
		{
			get
			{
				(services_ as Services.Old.Services).SetModel(this);
				return services_;
			}
		}

		public override bool New(string name)
		{
			throw new NotSupportedException();
		}

		 public override bool Open(string name)
		 {
			// Any database already open is closed first, which also resets the path and the root.
			Close();			 
			OnDatabaseOpening(name);
			try
			{
				Trace.WriteLine("Start Open the OldStoredModel");

                 Common.Model.Open(name);
				// The root item wraps the data root that was just loaded by Common.Model.Open.
				model_ = new Model.Data.Old.TreeItem(this, Common.Data.Root, null, "", Meaning.INDIVIDUALLY, DataType.INTEGER);

				databasePath_ = name;
			
				OnDatabaseOpened(name);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
				// The error is logged and rethrown, so Opened is not raised and the path stays
				// empty.
				throw;
			}

			return true;
		}

		public override void Close()
		{
			OnDatabaseClosing();

			try
			{
				// Clear runs before Common.Model.Close and raises its own clearing events. Errors
				// from either call are only logged, so closing always finishes and raises Closed.
				Clear();
                Common.Model.Close();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}

			databasePath_ = string.Empty;

			OnDatabaseClosed();
		}

		public override bool Save()
		{
			// Only the saving and saved events are raised here, and nothing is written.
			OnDatabaseSaving(databasePath_);
			OnDatabaseSaved(databasePath_);

			return true;
		}

		public override bool SaveAs(string newName)
		{
			return true;
		}

		public override bool Delete(string name)
		{
			return true;
		}

		public override string GetPath()
		{
			return databasePath_;
		}

		public override bool IsDirty
		{
			get { return isDirty_; }
			set { isDirty_ = value; }
		}

		 public override void Clear()
		 {
			 OnDatabaseClearing();
			 
			 // The new root has no data node, which leaves an empty tree.
			 model_ = new Model.Data.Old.TreeItem(this, null, null, "", Meaning.INDIVIDUALLY, DataType.INTEGER);
			 databasePath_ = string.Empty;
			 IsDirty = false;

			 OnDatabaseCleared();
		 }

		public override Components.Components Components
		{
			get
			{
				(components_ as Components.Old.Components).SetModel(this);
				return components_;
			}
		}

		public override AlgorithmsCollection Algorithms
		{
			get
			{
				(algorithmsCollection_ as Model.Algorithms.Old.AlgorithmsCollection).SetModel(this);
				return algorithmsCollection_;
			}
		}
	}
}
