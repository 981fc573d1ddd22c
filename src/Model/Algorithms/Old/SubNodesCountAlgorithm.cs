namespace Model.Algorithms.Old
{
	using Model.Data;
	using Model.Data.Storage.Old;
	using GALRALIX.DatabaseModel.Collections;


	/// <summary>
	/// Класс реализует алгоритм подсчета количества узлов моделей.
	/// </summary>
	public class SubNodesCountAlgorithm : Algorithms.SubNodesCountAlgorithm
	{
		/// <summary>
		/// Атрибут флага прерывания.
		/// </summary>
		protected bool isAborted_;

		/// <summary>
		/// Атрибут хранилища.
		/// </summary>
		protected StorageModel model_;


		/// <summary>
		/// Метод выполнения алгоритма.
		/// </summary>
		/// <param name="root">Указатель на обрабатываемый элемент дерева. Если корневой родительский.</param>
		/// <returns>Количество подсчитанных узлов дерева.</returns>
		public override int Execute(TreeItem root)
		{
			return Execute(root, null);
		}

		/// <summary>
		/// Метод выполнения алгоритма.
		/// </summary>
		/// <param name="root">Указатель на обрабатываемый элемент дерева. Если корневой родительский.</param>
		/// <param name="meaning">Массив значимостей узлов для обработки.</param>
		/// <returns>Количество подсчитанных узлов дерева.</returns>
		public override int Execute(TreeItem root, Meaning[] meaning)
		{
			int n = 0;
			
			NodesCollection nc = new NodesCollection();
			// root must be a Data.Old.TreeItem; any other TreeItem makes the cast yield null and
			// the Node access throw.
			GALRALIX.DatabaseModel.Database.Node node = (root as Data.Old.TreeItem).Node;

			// Items without a node are treated as groups: their children are counted recursively
			// and summed, e.g. two children with 3 and 5 sub-nodes give 8.
			if(node == null)
				foreach(TreeItem ti in root)
					n += Execute(ti, meaning);
			else
			{
				GALRALIX.DatabaseModel.Common.Data.GetAllSubNodes(node, ref nc);
				
				// The count comes from a collection created for this call alone, so sibling
				// results never overlap.
				n = nc.Count;

				// Given meanings drop the sub-nodes whose item, as OldModelWrapper makes it, has
				// none of them.
				if(meaning != null)
					foreach(GALRALIX.DatabaseModel.Database.Node sub in nc)
						if(System.Array.IndexOf(meaning, sub.DataEntity is GALRALIX.DatabaseModel.Database.Value ? Meaning.Binary
							: sub.DataEntity == null && sub.NodeType == IconType.SingleValue ? Meaning.DataList : Meaning.Table) < 0)
							n--;
			}

			return n;
		}

		/// <summary>
		/// Метод прерывает выполнение алгоритма.
		/// </summary>
		public override void Abort()
		{
			isAborted_ = true;
		}


		/// <summary>
		/// Метод устанавливает ссылку на хранилище данных.
		/// </summary>
		/// <param name="model">Хранилище данных.</param>
		public void SetModel(StorageModel model)
		{
			model_ = model;
		}
	}
}
