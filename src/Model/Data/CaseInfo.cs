/*
 * Holds the case's descriptive text as plain get/set properties with no validation or conversion.
 * Every field starts as an empty string, so anything never set reads back as empty text rather
 * than null. Nothing ties the values to one another, and callers can set them in any order.
 */
namespace Model.Data
{
	/// <summary>
	/// Case information: fifteen text fields, each shown as one row.
	/// </summary>
	public class CaseInfo
	{
		#region Fields
		/// <summary>
		/// The empty initial values mean a fresh CaseInfo can be read field by field without null
		/// checks, until a setter stores null.
		/// </summary>
		private string case_number_ = string.Empty;
		private string evidence_number_ = string.Empty;
		private string device_information_ = string.Empty;
		private string company_ = string.Empty;
		private string examiner_ = string.Empty;
		private string examinerinfo_ = string.Empty;
		private string address1_ = string.Empty;
		private string address2_ = string.Empty;
		private string city_ = string.Empty;
		private string state_ = string.Empty;
		private string country_ = string.Empty;
		private string phone_ = string.Empty;
		private string fax_ = string.Empty;
		private string zip_ = string.Empty;
		private string email_ = string.Empty;
		#endregion

		#region Properties
		/// <summary>
		/// Fixed at 15 to match the fields below whatever their contents, so adding or removing a
		/// field requires changing this number.
		/// </summary>
		public int SubItemsCount
		{
			get { return 15; }
		}

		/// <summary>
		/// Setters store the value as given, null included, so after a set a getter may return
		/// null.
		/// </summary>
		public string CASE_NUMBER
		{
			get { return case_number_; }
			set { case_number_ = value; }
		}

		public string EVIDENCE_NUMBER
		{
			get { return evidence_number_; }
			set { evidence_number_ = value; }
		}

		public string DEVICE_INFORMATION
		{
			get { return device_information_; }
			set { device_information_ = value; }
		}

		public string COMPANY
		{
			get { return company_; }
			set { company_ = value; }
		}

		public string EXAMINER
		{
			get { return examiner_; }
			set { examiner_ = value; }
		}

		public string EXAMINERINFO
		{
			get { return examinerinfo_; }
			set { examinerinfo_ = value; }
		}

		public string ADDRESS1
		{
			get { return address1_; }
			set { address1_ = value; }
		}

		public string ADDRESS2
		{
			get { return address2_; }
			set { address2_ = value; }
		}

		public string CITY
		{
			get { return city_; }
			set { city_ = value; }
		}

		public string STATE
		{
			get { return state_; }
			set { state_ = value; }
		}

		public string COUNTRY
		{
			get { return country_; }
			set { country_ = value; }
		}

		public string PHONE
		{
			get { return phone_; }
			set { phone_ = value; }
		}

		public string FAX
		{
			get { return fax_; }
			set { fax_ = value; }
		}

		public string ZIP
		{
			get { return zip_; }
			set { zip_ = value; }
		}

		/// <summary>
		/// Last of the fifteen fields counted by SubItemsCount; like the others, its text is stored
		/// without any format check.
		/// </summary>
		public string EMAIL
		{
			get { return email_; }
			set { email_ = value; }
		}
		#endregion
	}
}
