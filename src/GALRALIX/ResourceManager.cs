using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;

using Model.Data;
using Foundation;

namespace GALRALIX
{
	/// <summary>
	/// Each name becomes part of a resource name, for example "ResourceManager_" + DE, so renaming
	/// a member changes which table is loaded.
	/// </summary>
	public enum Language
	{ 
		EN,
		DE,
		ES,
		FR,
		IT,
		RU
	}

	/// <summary>
	/// You can use ResourceManager like this:
	/// <code>
	/// string foo = ResourceManager.Instance.GetString("FooKey");
	/// (results "foobar" in French)
	/// </code>
	/// </summary>
	public class ResourceManager
	{
		private const string root = "Device_Seizure.ResourceManager.";

		private System.Resources.ResourceManager nativeCommonManager;
		private System.Resources.ResourceManager nativeConfigManager;
		private System.Resources.ResourceManager currentCommonManager;
		private System.Resources.ResourceManager currentConfigManager;

		private Language curLang;

		private Assembly assembly;

		public static void Initialize(Language language, ServiceEnum service)
		{
			// Instance throws until this has run once. Calling it again replaces the shared
			// instance, which changes language and edition for every caller.
			g_resourceManager = new ResourceManager(language, service);
		}

		/// <summary>
		/// RunTime returns in Native Lang if not finds
		/// </summary>
		/// <param name="name">PropertyName</param>
		/// <returns></returns>
		public string GetString(string name)
		{
			// A key that is missing from every table gives "", never null. So callers cannot tell
			// a missing key from a value that is really empty.
			string v = currentConfigManager.GetString(name);
			if (null == v)
				v = currentCommonManager.GetString(name);
			if (null == v)
				v = nativeConfigManager.GetString(name);
			if (null == v)
				v = nativeCommonManager.GetString(name);
			if (null == v)
				v = "";
			return v;
		}

		/// <summary>
		/// Built for Plugin DLLs. 
		/// 通常のGetSringとの違いは、リソースが見つからないとき(通常EMPTY_STRINGが返ってくる)
		/// にあり、このメソッドはかわりにnameにわたされたStringを返す.
		/// </summary>
		/// <param name="name">PropertyName</param>
		/// <returns>If found in resources, value of the resource. If not found, "name" returned</returns>
		public string GetPluginString(string name)
		{
			string s = GetString(name);
			// Only the "" fallback is swapped for the key name, so a resource whose value is
			// really empty also comes back as its name.
			if (s == String.Empty)
				return name;

			return s;
		}

		public System.Drawing.Image GetImage(String name)
		{
			return GetImage(name, ServiceEnum.None);
		}
		public System.Drawing.Image GetImage(String name, ServiceEnum service)
		{
			String s = ServiceToString(service);
			return Drawing.ImageFromStream(assembly.GetManifestResourceStream(root + "Images." + s + name));
		}

		public System.Drawing.Icon GetIcon(String name)
		{
			return GetIcon(name, ServiceEnum.None);
		}
		public System.Drawing.Icon GetIcon(String name, ServiceEnum service)
		{
			String s = ServiceToString(service);
			// The icon is built straight from the stream, so a missing resource fails here instead
			// of returning null the way GetImageResourceStream does. The icon keeps a copy of the
			// data, so the stream is closed after it.
			using (Stream st = assembly.GetManifestResourceStream(root + "Images." + s + name))
			{
				System.Drawing.Icon icon = new System.Drawing.Icon(st);
				return icon;
			}
		}

		/// <summary>
		/// Loads certain resource stream
		/// </summary>
		/// <param name="name">image's name</param>
		/// <returns>ResourceStream. If not found, null </returns>
		public System.IO.Stream GetImageResourceStream(String name)
		{
			return GetImageResourceStream(name,ServiceEnum.None);
		}

		/// <summary>
		/// Loads certain image resource stream
		/// </summary>
		/// <param name="name">image's name</param>
		/// <param name="service"></param>
		/// <returns>ResourceStream. If not found, null </returns>
		public System.IO.Stream GetImageResourceStream(String name, ServiceEnum service)
		{
			String s = ServiceToString(service);
			return assembly.GetManifestResourceStream(root + "Images." + s + name);
		}

		public System.IO.Stream GetResourceStream(String path)
		{
			return assembly.GetManifestResourceStream(root + path);
		}


		public String[] GetEncodings()
		{
			return GetStringItems("Encodings.txt");
		}

		public String[] GetLocales()
		{
			return GetStringItems("Locales.txt");
		}


		/// <summary>
		/// Returns extension string that corresponds to the service.
		/// </summary>
		/// <param name="service">Use ServiceEnum.None to obtain basic (common) extension string.</param>
		public String ServiceToExtension(ServiceEnum service)
		{
			// Editions not listed here, including None, return "".
			String s = "";
			switch (service)
			{
				case ServiceEnum.Old_Sim:
				case ServiceEnum.Old_DS:
				case ServiceEnum.Old_DSViewer:
					s = ".ds";
					break;
				case ServiceEnum.Old_DSLite:
					s = ".pds";
					break;
				case ServiceEnum.Old_FreeStyle:
					s = ".ws";
					break;
			}
			return s;
		}

		/// <summary>
		/// Checks whether the filename has the extension of the service
		/// </summary>
		/// <param name="filename">filename</param>
		/// <param name="service">The service to check extension</param>
		/// <returns>false for wrong filename</returns>
		public bool HasExtension(String filename, ServiceEnum service)
		{
			// ServiceEnum.None and any edition not listed give an empty extension, and
			// EndsWith("") is true for every filename. The test is case-sensitive under the
			// current culture.
			return Path.GetFileName(filename).EndsWith(ServiceToExtension(service));
		}

		public class ServiceEnumException : Exception
		{
		}

		private String[] GetStringItems(string fileName)
		{
			Stream s = GetResourceStream(fileName);
			String str = null;
			ArrayList list = new ArrayList();
			// The reader closes the resource stream with it, also when reading throws.
			using (StreamReader sr = new StreamReader(s))
			{
				while((str = sr.ReadLine()) != null)
				{
					// A line starting with '#' is a comment and is left out, and so is an empty line.
					if (str.Length > 0 && str[0] != '#') 
						list.Add(str);
				}
			}
			// The items come back sorted, not in the order they appear in the file.
			list.Sort();
			return (String[])(list.ToArray(typeof(string)));
		}

		private ResourceManager(Language language, ServiceEnum service)
		{
			curLang = language;
			assembly = Assembly.GetExecutingAssembly();


			string service_string = "";
			// This mapping covers fewer editions than ServiceToString and uses other spellings, so
			// the two must be kept in step by hand.
			switch(service)
			{
				case ServiceEnum.Old_Sim:
					service_string = "Sim"; break;
				case ServiceEnum.Old_DS:
					service_string = "DS"; break;
				case ServiceEnum.Old_DSViewer:
					service_string = "DSVIEWER"; break;
				case ServiceEnum.Old_D_Pocket:
					service_string = "DS_POCKET"; break;
				case ServiceEnum.Old_FreeStyle:
					service_string = "LINK2"; break;
				case ServiceEnum.Old_DSLite:
				case ServiceEnum.Old_CS_Update_DS_Lite:
				case ServiceEnum.Old_CS_Update_DS_Viewer:
					service_string = "DS_LITE"; break;
			}

			// Four tables are built, and GetString searches them in this order: current language
			// plus edition, current language, English plus edition, English. If service_string
			// stays empty, the edition names end in "_", for example "ResourceManager_DE_".
			nativeCommonManager = new System.Resources.ResourceManager(root+"ResourceManager_EN",
				assembly);
			nativeConfigManager = new System.Resources.ResourceManager(root+"ResourceManager_EN_"
				+service_string,
				assembly);
			currentCommonManager = new System.Resources.ResourceManager(root+"ResourceManager_"
				+curLang,
				assembly);
			currentConfigManager = new System.Resources.ResourceManager(root+"ResourceManager_"
				+curLang+"_"+service_string,
				assembly);

		}

		/// <summary>
		/// The returned prefix ends in "." so it joins the folder and file name into one resource
		/// name. For example, Old_DS with "Logo.png" gives root + "Images.DeviceSeizure.Logo.png".
		/// ServiceEnum.None gives no prefix, and any edition not listed here throws
		/// ServiceEnumException.
		/// </summary>
		private string ServiceToString(ServiceEnum service)
		{
			string v = String.Empty;
			switch (service)
			{
				case ServiceEnum.Old_Sim: v = "CellSeizureSE."; break;
				case ServiceEnum.Old_DSLite: v = "DeviceSeizureLite."; break;
				case ServiceEnum.Old_DS: v = "DeviceSeizure."; break;
				case ServiceEnum.Old_DSViewer: v = "DeviceSeizureViewer."; break;
				case ServiceEnum.Old_CS_Update_DS_Viewer:
				case ServiceEnum.Old_CS_Update_DS_Lite: v = "CSUpdater."; break;
				case ServiceEnum.Old_D_Pocket: v = "DSPocket."; break;
				case ServiceEnum.Old_FreeStyle: v = "Link2."; break;
				case ServiceEnum.None: v = ""; break;
				default: throw new ServiceEnumException();
			}
			return v;
		}

		static ResourceManager g_resourceManager;

		public static GALRALIX.ResourceManager Instance
		{
			get
			{
				if (g_resourceManager == null)
					throw new Exception("RecourceManager not initialized.");
				return g_resourceManager;
			}
		}

		public bool IgnoreCase
		{
			// Reads only the English common table. The setter keeps all four tables equal, so this
			// one stands for the rest.
			get { return this.nativeCommonManager.IgnoreCase; }
			set
			{
				nativeCommonManager.IgnoreCase = value;
				nativeConfigManager.IgnoreCase = value;
				currentCommonManager.IgnoreCase = value;
				currentConfigManager.IgnoreCase = value;
			}
		}

		public Language CurrentLanguage
		{
			get { return this.curLang; }
		}
	}

}
