using System;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using Model.Data;

namespace GALRALIX.PluginManager
{
	/// <summary>
	/// Loader events pertaining to plugin initializing
	/// </summary>
	public class Loader : IDisposable
	{
		#region Event Delegates definition
		/// <summary>Event handler to handle plugin initialization event</summary>
		/// <param name="info">plugin initialization info</param>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void PluginFoundEventHandler(PluginInfo info);

		/// <summary>Event handler to handle dongle wait form request event</summary>
		/// <param name="timerValue">The maximum waiting time</param>
		public delegate void RequestDongleWaitFormEventHandler(int timerValue);

		/// <summary>Event handler to handle dongle tick timer event</summary>
		/// <param name="timerValue">The maximum waiting time</param>
		public delegate void RequestDongleTickEventHandler(int timerValue);

		/// <summary>Event handler to handle dongle fail event</summary>
		public delegate void RequestDongleFailEventHandler();

		/// <summary>Event handler to handle dongle attach event</summary>
		public delegate void RequestDongleAttachedEventHandler();

		/// <summary>Event handler to handle flash wait form request event</summary>
		/// <param name="timerValue">The maximum attempts</param>
		public delegate void RequestFlashWaitFormEventHandler(int timerValue);

		/// <summary>Event handler to handle flash tick timer event</summary>
		/// <param name="timerValue">The maximum attempts</param>
		public delegate void RequestFlashTickEventHandler(int timerValue);

		/// <summary>Event handler to handle flash fail event</summary>
		public delegate void RequestFlashFailEventHandler();
		
		/// <summary>Event handler to handle flash attach event</summary>
		public delegate void RequestFlashAttachedEventHandler();
		
		/// <summary>Event handler to handle the initialized success event</summary>
		public delegate void InitializedEventHandler();

		/// <summary>Event handler to handle the initialized error event</summary>
		/// <param name="errorMessage">Error message</param>
		public delegate void ErrorInitializedEventHandler(string errorMessage);

		/// <summary>Event handler to handle registration state</summary>
		public delegate void TrialStateEventHandler(int days, int execs, int regInfo, int regState, int trialState, string hid, string name, string company);

		/// <summary>Event handler to handle registration state</summary>
		public delegate void DongleTrialStateEventHandler(int days, int execs, int licenseDays, int regInfo, int regState, int trialState, string hid, string name, string company);
		#endregion //Event Delegates definition

		#region Events
		/// <summary>Plugin loaded event</summary>
		public event PluginFoundEventHandler PluginFound
		{
			// Synchronized accessors lock on the Loader instance, so handlers can be added or
			// removed from any thread without losing a subscription. The same holds for every
			// event below.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_PluginFound += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_PluginFound -= value; }
		}
		private PluginFoundEventHandler event_PluginFound;

		/// <summary>Dongle wait form event</summary>
		public event RequestDongleWaitFormEventHandler RequestDongleWaitForm
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_RequestDongleWaitForm += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_RequestDongleWaitForm -= value; }
		}
		private RequestDongleWaitFormEventHandler event_RequestDongleWaitForm;

		/// <summary>Dongle ticking</summary>
		public event RequestDongleTickEventHandler RequestDongleTick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_RequestDongleTick += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_RequestDongleTick -= value; }
		}
		private RequestDongleTickEventHandler event_RequestDongleTick;

		/// <summary>Dongle missing</summary>
		public event RequestDongleFailEventHandler RequestDongleFail
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_RequestDongleFail += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_RequestDongleFail -= value; }
		}
		private RequestDongleFailEventHandler event_RequestDongleFail;

		/// <summary>Dongle attach</summary>
		public event RequestDongleAttachedEventHandler RequestDongleAttached
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_RequestDongleAttached += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_RequestDongleAttached -= value; }
		}
		private RequestDongleAttachedEventHandler event_RequestDongleAttached;

		/// <summary>Flash wait form event</summary>
		public event RequestFlashWaitFormEventHandler RequestFlashWaitForm
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_RequestFlashWaitForm += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_RequestFlashWaitForm -= value; }
		}
		private RequestFlashWaitFormEventHandler event_RequestFlashWaitForm;

		/// <summary>Flash ticking</summary>
		public event RequestFlashTickEventHandler RequestFlashTick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_RequestFlashTick += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_RequestFlashTick -= value; }
		}
		private RequestFlashTickEventHandler event_RequestFlashTick;

		/// <summary>Flash missing</summary>
		public event RequestFlashFailEventHandler RequestFlashFail
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_RequestFlashFail += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_RequestFlashFail -= value; }
		}
		private RequestFlashFailEventHandler event_RequestFlashFail;

		/// <summary>Flash attach</summary>
		public event RequestFlashAttachedEventHandler RequestFlashAttached
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_RequestFlashAttached += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_RequestFlashAttached -= value; }
		}
		private RequestFlashAttachedEventHandler event_RequestFlashAttached;

		/// <summary>Loader initialized event</summary>
		public event InitializedEventHandler Initialized
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_Initialized += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_Initialized -= value; }
		}
		private InitializedEventHandler event_Initialized;

		/// <summary>Loader initialized with error event</summary>
		public event ErrorInitializedEventHandler ErrorInitialized
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_ErrorInitialized += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_ErrorInitialized -= value; }
		}
		private ErrorInitializedEventHandler event_ErrorInitialized;

		/// <summary>Trial state event</summary>
		public event TrialStateEventHandler TrialState
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_TrialState += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_TrialState -= value; }
		}
		private TrialStateEventHandler event_TrialState;


		/// <summary>Dongle trial state event</summary>
		public event DongleTrialStateEventHandler DongleTrialState
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { event_DongleTrialState += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { event_DongleTrialState -= value; }
		}
		private DongleTrialStateEventHandler event_DongleTrialState;
		#endregion //Events

		#region Loader initialization code definition
		/// <summary>
		/// These are the codes from InitializeLoader that get their own exception. Any other
		/// negative code is treated as fatal, and zero or above counts as success.
		/// </summary>
		public enum LoaderInitializationCode
		{
			LI_REGISTRATION_FLASH_ERROR	= -4,
			LI_REGISTRATION_FAILS_EXCEPTION	= -2,
			LI_REGISTRATION_FATAL_ERROR	= -1,
		};
		#endregion //Loader initialization code definition

		#region Exceptions
		/// <summary>
		/// Exception messages are resource keys, not display text, and ErrorInitialized receives
		/// the key. This class and RegistrationFailsException share one key, so the host cannot
		/// tell them apart by message.
		/// </summary>
		public class RegistartionFatalError : Exception
		{
			public RegistartionFatalError() :
				base ("PDAConstructor.ctor.UnableLoadCore") {}
		};
		public class RegistrationFailsException : Exception
		{
			public RegistrationFailsException() :
				base("PDAConstructor.ctor.UnableLoadCore") { }
		};
		public class DongleFailsException : Exception
		{
			public DongleFailsException() :
				base ("PDAConstructor.ctor.InitDongleError") {}
		};
		public class FlashFailsException : Exception
		{
			public FlashFailsException() : 
				base ("PDAConstructor.ctor.InitFlashError") {}
		};
		#endregion //Exceptions

		#region LoaderInterop internal class
		LoaderInterop loaderInterop_;
		#endregion //LoaderInterop internal class

		#region Plugins informations lists
		/// <summary>
		/// Plugin info list private variable, synchronized: the worker thread adds to it while
		/// the host may read it
		/// </summary>
		System.Collections.ArrayList pluginsInfos_ = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList());

		/// <summary>
		/// Stick base info list private variable
		/// </summary>
		System.Collections.ArrayList stickBaseInfos_ = new System.Collections.ArrayList();

		/// <summary>
		/// Import plugin info list private variable
		/// </summary>
		System.Collections.ArrayList importPluginsInfos_ = new System.Collections.ArrayList();
		#endregion //Plugins informations lists

		/// <summary>
		/// Plugin path private string variable
		/// </summary>
		string pluginPath_ = String.Empty;

		/// <summary>Service</summary>
		private ServiceEnum service_;

		/// <summary>Is initialized flag</summary>
		private bool isInitialized_;
		
		/// <summary>
		/// Host application content private Version variable
		/// </summary>
		System.Version guiVersion_ = new System.Version();

		/// <summary>
		/// Default constructor
		/// </summary>
		public Loader()
		{
			// The callback table is filled here in the constructor so it is complete before
			// Initialize hands it to native code.
			InitLoaderProcessEvents();
		}

		/// <summary>
		/// Default destructor
		/// </summary>
		~Loader()
		{
			// Runs Dispose, and so native deinitialization, only when Dispose was not already
			// called, because Dispose suppresses finalization. A failed deinitialization is
			// dropped here, since an exception on the finalizer thread would end the process.
			try
			{
				Dispose();
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Method that initializes the Loader.dll
		/// </summary>
		/// <param name="service">service</param>
		/// <param name="pluginPath">path to plugins to be loaded</param>
		/// <param name="guiVersion">The application version, and meaning platform version</param>
		public void Initialize(ServiceEnum service, string pluginPath, System.Version guiVersion)
		{
			// Initialize returns at once. The outcome comes later as Initialized or
			// ErrorInitialized, raised on the worker thread. Handlers that touch forms need to
			// marshal back to the UI thread.
			service_ = service;
			pluginPath_ = pluginPath;
			guiVersion_ = guiVersion;
			Thread thread = new Thread(new ThreadStart(InitializeThreadFunction));
			thread.Start();
		}

		/// <summary>
		/// Deinit loader
		/// </summary>
		public void Deinitialize()
		{
			// Any nonzero native result counts as failure.
			if (0 != DeinitializeLoader())
				throw new Exception("Unable deinit loader");
		}

		public bool CheckKeyLicense(KeyLicenseInfo licenseInfo)
		{
			// A nonzero native result means the key was accepted.
			return 0 != CheckRegistrationKeyLicense(licenseInfo.Name, licenseInfo.Company, licenseInfo.ActivationKey);
		}

		public bool DoesAllowTemporaryKey()
		{
			// Only the exact value 1 means allowed; any other nonzero result gives false.
			return 1 == CheckDoesAllowTemporaryKey();
		}

		public bool CheckKeyLicenseCE(byte[] key)
		{
			// The length is passed in bytes. A null key throws here, before native code is
			// reached.
			return 0 != CheckRegistrationKeyLicenseCE(key, key.GetLength(0));
		}

		public bool InstallKeyLicense(KeyLicenseInfo licenseInfo)
		{
			return InstallRegistrationKeyLicense(licenseInfo.Name, licenseInfo.Company, licenseInfo.ActivationKey);
		}

		public void InstallKeyLicenseCE(byte[] key)
		{
			// The native call reports nothing back, so the caller cannot tell whether the install
			// worked.
			InstallRegistrationKeyLicenseCE(key, key.GetLength(0));
		}

		public bool GenerateHardwareID_CE(string path)
		{
			return 0 != GenerateHardwareIDFile_CE(path);
		}


		/// <summary>
		/// Get is initialized flag
		/// </summary>
		public bool IsInitialized
		{
			// False until the worker thread succeeds, and set back to false after a failed
			// attempt.
			get { return isInitialized_; }
		}

		/// <summary>
		/// Get acquisition plugins info
		/// </summary>
		public PluginInfo[] AcquisitionPlugins
		{
			// Each read builds a new array from the plugins recorded so far during initialization.
			get { return GetPluginInfo(PluginType.PLUGIN_ACQUISITION); }
		}

		/// <summary>
		/// Get import plugins info
		/// </summary>
		public PluginInfo[] ImportPlugins
		{
			get { return GetPluginInfo(PluginType.PLUGIN_IMPORT); }
		}

		/// <summary>
		/// Get sim cloner plugins info
		/// </summary>
		public PluginInfo[] SimClonerPlugins
		{
			get { return GetPluginInfo(PluginType.SimCloner); }
		}

		/// <summary>Get Registration data</summary>
		public Registration Registration
		{
			get
			{
				// Each read calls the native loader again and returns a fresh copy.
				Registration reg = new Registration();
				RegistrationLoader(ref reg);
				return reg;
			}
		}

		public Registration.BuildEnum Build
		{
			get
			{
				// Stays Undefined if the native call leaves the value unchanged.
				Registration.BuildEnum build = Registration.BuildEnum.Undefined;
				BuildInfoLoader(ref build);
				return build;
			}
		}

		/// <summary>
		/// Init loader process events
		/// </summary>
		private void InitLoaderProcessEvents()
		{
			// Create interop struct
			loaderInterop_ = new LoaderInterop();
			// Process events
			loaderInterop_.loaderInteropDelegates_.RequestDongleWaitForm = OnRequestDongleWaitForm;
			loaderInterop_.loaderInteropDelegates_.RequestDongleTick = OnRequestDongleTick;
			loaderInterop_.loaderInteropDelegates_.RequestDongleFail = OnRequestDongleFail;
			loaderInterop_.loaderInteropDelegates_.RequestDongleAttached = OnRequestDongleAttached;
			loaderInterop_.loaderInteropDelegates_.RequestTrialState = OnRequestTrialState;
			loaderInterop_.loaderInteropDelegates_.RequestDongleTrialState = OnRequestDongleTrialState;
			loaderInterop_.loaderInteropDelegates_.RequestFlashWaitForm = OnRequestFlashWaitForm;
			loaderInterop_.loaderInteropDelegates_.RequestFlashTick = OnRequestFlashTick;
			loaderInterop_.loaderInteropDelegates_.RequestFlashFail = OnRequestFlashFail;
			loaderInterop_.loaderInteropDelegates_.RequestFlashAttached = OnRequestFlashAttached;
		}

		/// <summary>
		/// Initialize thread function
		/// </summary>
		private void InitializeThreadFunction()
		{
			// Every path ends in exactly one of ErrorInitialized or Initialized. Exceptions here
			// only carry the message key into the outer catch.
			try
			{
				// Clear plugins info list
				pluginsInfos_.Clear();
				LoaderInitializationCode lInitCode;
				// Any failure in pinning or in the native call, including a missing ldr.dll, is
				// reported as RegistartionFatalError. The struct is unpinned as soon as
				// InitializeLoader returns or throws, so its address is fixed only during that call.
				try
				{
					// Pin interop struct
					LoaderInterop.LoaderInteropStruct interopStruct = loaderInterop_.GetStructForMarshal();
					// Call GCHandle.Alloc, I need to get a pointer to the struct
					GCHandle pinnedStruct = GCHandle.Alloc(interopStruct, GCHandleType.Pinned);
					// Отримання вказівника на поле interopStruct_
					IntPtr ptrToStruct = pinnedStruct.AddrOfPinnedObject();
					try
					{
						// Initialize loader
						lInitCode = (LoaderInitializationCode)InitializeLoader(new Version(guiVersion_), pluginPath_, service_, new PluginFoundEventHandler(OnPluginFound), ptrToStruct);
					}
					finally
					{
						// Free pinned struct
						pinnedStruct.Free();
					}
				}
				catch(Exception)
				{
					throw new RegistartionFatalError();
				}
				// -1 is reported as RegistrationFailsException, and -2 is the dongle case.
				if(lInitCode == LoaderInitializationCode.LI_REGISTRATION_FATAL_ERROR)
					throw new RegistrationFailsException();
				if (lInitCode == LoaderInitializationCode.LI_REGISTRATION_FAILS_EXCEPTION)
				{
					// Open the folder containing the dongle manager
					try
					{
						// Launching the dongle manager is best effort. The stored path is joined
						// to the file name directly, so it must end with a separator. If the key
						// is absent the path is null and only the bare file name is tried. Any
						// failure is swallowed, and the dongle error is still reported.
						string path = Registry.GetValue(
										@"HKEY_LOCAL_MACHINE\SOFTWARE\Zenvador Corporation\Dongle Manager", "Path", String.Empty) as string;

						string dongleManagerPath = path + "DongleManager.exe";
						Process.Start(dongleManagerPath);
					}
					catch(Exception)
					{
					}
					throw new DongleFailsException();
				}
				if (lInitCode == LoaderInitializationCode.LI_REGISTRATION_FLASH_ERROR)
					throw new FlashFailsException();
				// Catches negative codes with no case of their own, such as -3.
				if((int)lInitCode < 0)
					throw new Loader.RegistartionFatalError();
			}
			catch(Exception excepr)
			{
				isInitialized_ = false;
				OnErrorInitialized(excepr.Message);
				return ;
			}
			// The flag is set before the event is raised, so handlers already see IsInitialized as
			// true.
			isInitialized_ = true;
			OnInitialized();
		}

		/// <summary>
		/// Get plugin info
		/// </summary>
		/// <param name="type">Type of plugin</param>
		/// <returns>Plugin info</returns>
		private PluginInfo[] GetPluginInfo(PluginType type)
		{
			// Keeps the order in which the loader reported the plugins. A copy is read, so a plugin
			// reported meanwhile does not break the loop.
			System.Collections.ArrayList result = new System.Collections.ArrayList();
			foreach (PluginInfo info in pluginsInfos_.ToArray())
			{
				if (type == info.Type)
					result.Add(info);
			}
			return (PluginInfo[])result.ToArray(typeof(PluginInfo));
		}

		/// <summary>
		/// On plugin found callback
		/// </summary>
		/// <param name="info">Plugin info</param>

		private void OnPluginFound(PluginInfo info)
		{
			// Call delegate
			if (event_PluginFound != null)
			{
				// The handler runs before the plugin is added.
				event_PluginFound(info);
			}
			// A plugin is recorded when Loaded is nonzero, whether or not a handler is subscribed.
			if (info.Loaded != 0)
				pluginsInfos_.Add(info);
		}
	
		/// <summary>
		/// On Request Wait dongle form callback
		/// </summary>
		/// <param name="timerValue"></param>
		private void OnRequestDongleWaitForm(int timerValue)
		{
			// These forwarders are what native code calls. With no subscriber the notification is
			// dropped.
			if (event_RequestDongleWaitForm != null)
				event_RequestDongleWaitForm(timerValue);
		}

		private void OnRequestDongleTick(int timerValue)
		{
			if (event_RequestDongleTick != null)
				event_RequestDongleTick(timerValue);
		}
	
		private void OnRequestDongleFail()
		{
			if (event_RequestDongleFail != null)
				event_RequestDongleFail();
		}

		private void OnRequestDongleAttached()
		{
			if (event_RequestDongleAttached != null)
				event_RequestDongleAttached();
		}

		private void OnRequestFlashWaitForm(int timerValue)
		{
			if (event_RequestFlashWaitForm != null)
				event_RequestFlashWaitForm(timerValue);
		}

		private void OnRequestFlashTick(int timerValue)
		{
			if (event_RequestFlashTick != null)
				event_RequestFlashTick(timerValue);
		}

		private void OnRequestFlashFail()
		{
			if (event_RequestFlashFail != null)
				event_RequestFlashFail();
		}

		private void OnRequestFlashAttached()
		{
			if (event_RequestFlashAttached != null)
				event_RequestFlashAttached();
		}
			
		private void OnRequestTrialState(int days, int execs, int regInfo, int regState, int trialState, string hid, string name, string company)
		{
			if (event_TrialState != null)
				event_TrialState(days, execs, regInfo, regState, trialState, hid, name, company);
		}

		private void OnRequestDongleTrialState(int days, int execs, int licenseDays, int regInfo, int regState, int trialState, string hid, string name, string company)
		{
			if (event_DongleTrialState != null)
				event_DongleTrialState(days, execs, licenseDays, regInfo, regState, trialState, hid, name, company);
		}


		/// <summary>
		/// On initialized event callback
		/// </summary>

		private void OnInitialized()
		{
			if (event_Initialized != null)
				event_Initialized();
		}

		/// <summary>
		/// On initialized error event callback
		/// </summary>
		/// <param name="errorMessage"></param>
		private void OnErrorInitialized(string errorMessage)
		{
			if (event_ErrorInitialized != null)
				event_ErrorInitialized(errorMessage);
		}
		#region IDisposable Members
		/// <summary>
		/// Interface function
		/// </summary>
		public void Dispose()
		{
			// If Deinitialize throws, SuppressFinalize is not reached, and the finalizer will call
			// Deinitialize again.
			Deinitialize();
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Imports
		/// <summary>
		/// onPluginFound is called back as cdecl, per the delegate attribute. events points to the
		/// callback table that is pinned only for the duration of this call.
		/// </summary>
		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int InitializeLoader(
			Version guiVersion,
			[MarshalAs(UnmanagedType.LPWStr)] string pluginPath,
			ServiceEnum service,
			[MarshalAs(UnmanagedType.FunctionPtr)] PluginFoundEventHandler onPluginFound,
			IntPtr events);
		#endregion

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void RegistrationLoader(ref Registration reg);

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void BuildInfoLoader(ref Registration.BuildEnum build);

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int DeinitializeLoader();

		/// <summary>
		/// Name, company and key go out as ANSI strings, while paths go out as UTF-16.
		/// </summary>
		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int CheckRegistrationKeyLicense(
			[MarshalAs(UnmanagedType.LPStr)]string name,
			[MarshalAs(UnmanagedType.LPStr)]string company,
			[MarshalAs(UnmanagedType.LPStr)]string key);

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int CheckDoesAllowTemporaryKey();

		/// <summary>
		/// SizeParamIndex 1 tells the marshaler that the array length is in the second argument.
		/// </summary>
		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int CheckRegistrationKeyLicenseCE(
			[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]byte[] key, int keyLegth);

		/// <summary>
		/// The bool result is marshalled as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool InstallRegistrationKeyLicense(
			[MarshalAs(UnmanagedType.LPStr)]string name,
			[MarshalAs(UnmanagedType.LPStr)]string company,
			[MarshalAs(UnmanagedType.LPStr)]string key);

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void InstallRegistrationKeyLicenseCE(
			[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]byte[] key, int keyLegth);

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GenerateHardwareIDFile_CE([MarshalAs(UnmanagedType.LPWStr)]string path);
	}
}
