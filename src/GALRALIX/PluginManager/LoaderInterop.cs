/*
 * Holds the managed callbacks that a native loader calls for dongle, flash and trial events, and
 * turns them into a flat table of function pointers. A caller first fills every delegate in
 * loaderInteropDelegates_, then calls GetStructForMarshal and passes the returned struct to native
 * code. The pointer struct lists the same ten callbacks in the same order as the delegate struct.
 */
using System;
using System.Runtime.InteropServices;

namespace GALRALIX.PluginManager
{
	/// <summary>
	/// Dongle, flash and trial callbacks of the Loader, handed to InitializeLoader as a table of
	/// function pointers. The delegates live here, so they stay alive as long as the Loader.
	/// </summary>
	public class LoaderInterop
	{
		/// <summary>
		/// Each delegate type is marked Cdecl, so the pointers made from it use the
		/// caller-cleans-stack convention; the native declarations must match or the stack is
		/// corrupted on return.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void TimerEventHandler(int timerValue);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void NotifyEventHandler();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void TrialStateEventHandler(int days, int execs, int regInfo, int regState, int trialState, string hid, string name, string company);

		/// <summary>
		/// Same as TrialStateEventHandler, except for the extra licenseDays argument after execs.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void DongleTrialStateEventHandler(int days, int execs, int licenseDays, int regInfo, int regState, int trialState, string hid, string name, string company);

		/// <summary>
		/// Loader callbacks, in the order of the native table
		/// </summary>
		public struct LoaderInteropDelegates
		{
			public TimerEventHandler RequestDongleWaitForm;
			public TimerEventHandler RequestDongleTick;
			public NotifyEventHandler RequestDongleFail;
			public NotifyEventHandler RequestDongleAttached;
			public TrialStateEventHandler RequestTrialState;
			public DongleTrialStateEventHandler RequestDongleTrialState;
			public TimerEventHandler RequestFlashWaitForm;
			public TimerEventHandler RequestFlashTick;
			public NotifyEventHandler RequestFlashFail;
			public NotifyEventHandler RequestFlashAttached;
		}

		/// <summary>
		/// The native table: function pointers only, so it can be pinned
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct LoaderInteropStruct
		{
			/// <summary>
			/// The field order is the table layout the native side reads, so reordering or
			/// inserting a field shifts every later pointer.
			/// </summary>
			public IntPtr RequestDongleWaitForm;
			public IntPtr RequestDongleTick;
			public IntPtr RequestDongleFail;
			public IntPtr RequestDongleAttached;
			public IntPtr RequestTrialState;
			public IntPtr RequestDongleTrialState;
			public IntPtr RequestFlashWaitForm;
			public IntPtr RequestFlashTick;
			public IntPtr RequestFlashFail;
			public IntPtr RequestFlashAttached;
		}

		/// <summary>
		/// All ten delegates must be set before GetStructForMarshal is called. Replacing this
		/// struct lets the earlier delegates be collected, which leaves any table already handed
		/// out pointing at freed thunks.
		/// </summary>
		public LoaderInteropDelegates loaderInteropDelegates_;

		/// <summary>
		/// Builds the native table from loaderInteropDelegates_
		/// </summary>
		public LoaderInteropStruct GetStructForMarshal()
		{
			// Assigning all ten fields one by one satisfies definite assignment without calling
			// new.
			LoaderInteropStruct result;
			// GetFunctionPointerForDelegate throws ArgumentNullException for an unset delegate.
			// The pointer alone does not keep its delegate alive.
			result.RequestDongleWaitForm = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestDongleWaitForm);
			result.RequestDongleTick = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestDongleTick);
			result.RequestDongleFail = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestDongleFail);
			result.RequestDongleAttached = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestDongleAttached);
			result.RequestTrialState = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestTrialState);
			result.RequestDongleTrialState = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestDongleTrialState);
			result.RequestFlashWaitForm = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestFlashWaitForm);
			result.RequestFlashTick = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestFlashTick);
			result.RequestFlashFail = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestFlashFail);
			result.RequestFlashAttached = Marshal.GetFunctionPointerForDelegate(loaderInteropDelegates_.RequestFlashAttached);
			return result;
		}
	}
}
