/*
 * Supplies the Old-namespace HashManager and Updater, each created lazily on first access, and
 * injects the storage model given to SetModel into the hash manager.
 */
namespace Model.Services.Old
{
	public class Services : global::Model.Services.Services
	{
		private global::Model.Data.Storage.Old.StorageModel model_;

		#region Services Members

		public override global::Model.Services.HashManager HashManager
		{
			get 
			{
				if( hashManager_ == null )
				{
					hashManager_ = new HashManager();
				}
				(hashManager_ as HashManager).SetModel( model_ );
				return hashManager_;
			}
		}

		public override global::Model.Services.Updater Updater
		{
			get 
			{
				if( updater_ == null )
				{
					updater_ = new Updater();
				}
				return updater_;
			}
		}

		#endregion

		public void SetModel( global::Model.Data.Storage.Old.StorageModel model )
		{
			// Affects only later HashManager accesses; the Updater never receives it.
			model_ = model;
		}
	}
}
