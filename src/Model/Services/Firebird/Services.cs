/*
 * Lazily creates the Firebird hash manager and updater from the model passed to SetModel. The hash
 * manager is pointed at the current model on every access. The updater keeps the model it had at
 * creation, so a later SetModel does not reach it.
 */
using Model.Data;
using Model.Data.Storage;
using Model.Data.Storage.Firebird;

namespace Model.Services.Firebird
{
	public class Services : Model.Services.Services
	{
		private Model.Data.Storage.Firebird.StorageModel model_;

		//
		// Properties
		//
		public override Model.Services.HashManager HashManager
		{
			get
			{
				if (hashManager_ == null)
				{
					hashManager_ = new HashManager(model_);
				}
				((HashManager)hashManager_).SetModel(model_);
				return hashManager_;
			}
		}

		public override Model.Services.Updater Updater
		{
			get
			{
				if (updater_ == null)
				{
					updater_ = new Updater();
					((Updater)updater_).SetModel(model_);
				}
				return updater_;
			}
		}

		public void SetModel(Model.Data.Storage.Firebird.StorageModel model)
		{
			this.model_ = model;
		}
	}
}
