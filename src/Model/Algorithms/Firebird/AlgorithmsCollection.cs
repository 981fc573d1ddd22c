using Model.Data.Storage.Firebird;

namespace Model.Algorithms.Firebird
{
    /// <summary>
    /// Реализация коллекции интерфейсов алгоритмов для  Firebird Case
    /// </summary>
    public class AlgorithmsCollection : Algorithms.AlgorithmsCollection
    {
        /// <summary>
        /// 
        /// </summary>
        Model.Data.Storage.Firebird.StorageModel model_;
        /// <summary>
        /// Ленивая инициализация интерфейса алгоритма поиска элемента
        /// модели с указанным идентификатором БД
        /// </summary>
        public override Algorithms.SearchItemByIdAlgorithm SearchItemByIdAlgorithm
        {
            get
            {
                // Created once without a model, then given the current model on every get, so it
                // follows the latest SetModel.
                if (searchItemByIdAlgorithm_ == null)
                    searchItemByIdAlgorithm_ = new SearchItemByIdAlgorithm(null);
                (searchItemByIdAlgorithm_ as SearchItemByIdAlgorithm).Model = model_;
                return searchItemByIdAlgorithm_;
            }
        }
        /// <summary>
        /// Ленивая инициализация интерфейса алгоритма поиска узлов
        /// для продолжения получения данных
        /// </summary>
        public override Algorithms.SearchContinueAcqNodesAlgorithm SearchContinueAcqNodesAlgorithm
        {
            get
            {
                // Same pattern: single instance, model refreshed on each access.
                if (searchContinueAcqNodesAlgorithm_ == null)
                    searchContinueAcqNodesAlgorithm_ = new SearchContinueAcqNodesAlgorithm(null);
                (searchContinueAcqNodesAlgorithm_ as SearchContinueAcqNodesAlgorithm).SetModel(model_);
                return searchContinueAcqNodesAlgorithm_;
            }
        }
        /// <summary>
        /// Ленивая инициализация интерфейса алгоритма поиска отмеченных
        /// узлов модели
        /// </summary>
        public override Algorithms.SearchCheckedNodesAlgorithm SearchCheckedNodesAlgorithm
        {
            get
            {
                // Same pattern: single instance, model refreshed on each access.
                if (searchCheckedNodesAlgorithm_ == null)
                    searchCheckedNodesAlgorithm_ = new SearchCheckedNodesAlgorithm(null);
                (searchCheckedNodesAlgorithm_ as SearchCheckedNodesAlgorithm).SetModel(model_);
                return searchCheckedNodesAlgorithm_;
            }
        }
        /// <summary>
        /// Ленивая инициализация интерфейса алгоритма поиска и вычисления количества
        /// дочерних элементов для указанной ветки модели.
        /// </summary>
        public override Algorithms.SubNodesCountAlgorithm SubNodesCountAlgorithm
        {
            get
            {
                // Same pattern: single instance, model refreshed on each access.
                if (subNodesCountAlgorithm_ == null)
                    subNodesCountAlgorithm_ = new SubNodesCountAlgorithm(null);
                (subNodesCountAlgorithm_ as SubNodesCountAlgorithm).SetModel(model_);
                return subNodesCountAlgorithm_;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"></param>
        public void SetModel(Model.Data.Storage.Firebird.StorageModel model)
        {
            model_ = model;
        }
    }
}
