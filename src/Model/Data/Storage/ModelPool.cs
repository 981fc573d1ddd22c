using System;

namespace Model.Data.Storage
{
    /// <summary>
    /// Creates a ready storage model of a given type, with its factory, components, algorithms
    /// and services.
    /// </summary>
    public class ModelPool
    {
        /// <summary>
        /// Storage types; the values are fixed.
        /// </summary>
        public enum ModelTypes
        {
            Firebird = 0,
            Old = 1
        }

        /// <summary>
        /// Creates the storage model of the given type for the product service. Each storage
        /// type has one case; a type whose storage is not in the library throws
        /// NotSupportedException.
        /// </summary>
        public static IStorageModel CreateModel(ModelTypes type, ServiceEnum service)
        {
            IStorageModel model = null;
            switch (type)
            {
                case ModelTypes.Firebird:
                    model = new Firebird.StorageModel(new Firebird.Factory.ComponentFactory(), new Model.Data.Components.Firebird.Components(),
                        new Model.Algorithms.Firebird.AlgorithmsCollection(), service, new Model.Services.Firebird.Services());
                    break;
                case ModelTypes.Old:
                    model = new Old.StorageModel(new Old.Factory.ComponentFactory(), new Model.Data.Components.Old.Components(),
                        new Model.Algorithms.Old.AlgorithmsCollection(), service, new Model.Services.Old.Services());
                    break;
                default:
                    throw new NotSupportedException(Convert.ToString(type));
            }
            model.modelType = type;
            return model;
        }
    }
}
