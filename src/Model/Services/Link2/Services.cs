/*
 * Link2 services. HashManager throws NotImplementedException. Updater creates a Firebird updater
 * on first read, and SetModel stores the storage model.
 */
namespace Model.Services.Link2 {
    using System;

    public class Services : Model.Services.Services {
        private Data.Storage.Link2.StorageModel model_;

        public override HashManager HashManager {
            get {
                throw new NotImplementedException();
            }
        }

        public override Updater Updater {
            get {
                // updater_ comes from the base class; the null check builds the Firebird updater
                // once and returns it on later reads.
                if (updater_ == null) {
                    updater_ = new Firebird.Updater();
                }
                return updater_;
            }
        }

        public void SetModel(Data.Storage.Link2.StorageModel model) {
            model_ = model;
        }

    }
}
