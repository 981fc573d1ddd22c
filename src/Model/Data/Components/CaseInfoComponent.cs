namespace Model.Data.Components
{
	/// <summary>
	/// The case information of a storage.
	/// </summary>
	public abstract class CaseInfoComponent : IComponent
	{
		public abstract CaseInfo GetCaseInfo();
		public abstract void Update(CaseInfo caseInfo);
	}
}
