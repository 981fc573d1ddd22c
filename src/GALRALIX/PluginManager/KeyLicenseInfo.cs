using System;

namespace GALRALIX.PluginManager
{
	/// <summary>
	/// Registration key with the name and company it was issued to
	/// </summary>
	public struct KeyLicenseInfo
	{
		public string Name;
		public string Company;
		public string ActivationKey;
	}
}
