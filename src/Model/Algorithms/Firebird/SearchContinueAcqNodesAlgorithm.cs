/*
 * Finds tree items whose data acquisition can be continued and that lie under a given root. Search
 * takes the ids from FirebirdCaseWrapper.GetInternalInfoList, resolves each one through the
 * model's SearchItemByIdAlgorithm starting at the model root, and keeps the items whose path
 * contains the given root's ID. Count asks the wrapper for the number directly.
 */
using System.Collections.Generic;
using Model.Data.Storage.Firebird;

namespace Model.Algorithms.Firebird {

  /// <summary>
  /// Класс SearchContinueAcqNodesAlgorithm определяет алгоритм поиска узлов,
  /// получение данных для которых может быть продолжено.
  /// </summary>
  public class SearchContinueAcqNodesAlgorithm: Model.Algorithms.SearchContinueAcqNodesAlgorithm {

    protected bool isAborted_;

    private StorageModel model_;

    public SearchContinueAcqNodesAlgorithm(StorageModel model) {
      this.model_ = model;
    }

    public override List<Model.Data.TreeItem> Search(Model.Data.TreeItem root) {
      OnStarted();
      List<Model.Data.TreeItem> list = new List<Model.Data.TreeItem>();
      List<int> internalInfo = FirebirdCaseWrapper.GetInternalInfoList(model_);

      foreach(int id in internalInfo) {

        // Ids that resolve to no tree item are skipped.
        Model.Data.TreeItem item = model_.Algorithms.SearchItemByIdAlgorithm.Search(model_.Root, id);
        if(null != item) {

          List<int> path = item.GetPath().ToArray();
          // The test is against the whole path, so items at any depth below the root qualify.
          if(path.Contains(root.ID))
            list.Add(item);

        }
      }
      OnFinished();
      return list;
    }

    public override int Count(Model.Data.TreeItem root) {
      return FirebirdCaseWrapper.GetCountContinueAcquistionTreeItems(model_, root);
    }

    public void SetModel(StorageModel model) {
      model_ = model;
    }

    /// <summary>
    /// Logical abort of algorithm's work
    /// </summary>
    public override void Abort() {
      isAborted_ = true;
      OnAborted();
    }
  }
}
