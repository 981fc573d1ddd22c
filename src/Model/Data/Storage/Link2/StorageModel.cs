namespace Model.Data.Storage.Link2
{
	/// <summary>
	/// The Link2 case file is a Firebird case file.
	/// </summary>
	public class StorageModel : Model.Data.Storage.Firebird.StorageModel
	{
		public StorageModel(Model.Data.Storage.Firebird.Factory.ComponentFactory factory, Model.Data.Components.Components components, Model.Algorithms.AlgorithmsCollection algorithmsCollection, Model.Data.ServiceEnum productService, Model.Services.Services services)
			: base(factory, components, algorithmsCollection, productService, services)
		{
		}
	}
}
