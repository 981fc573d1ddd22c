namespace Model.Data.Firebird
{
    /// <summary>
    /// The case information as the case database stores it, in its single CASEINFO row.
    /// </summary>
    public class CaseInfo : Data.CaseInfo
    {
    }
}
