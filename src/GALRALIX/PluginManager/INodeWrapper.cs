/*
 * Wraps one storage tree item so native plugin code can read and change it through a table of
 * callbacks. InitCallbacks wraps each handler through delegatesPool_ and stores the results in
 * callbacks_. The handlers then act on treeNode_ and return an int status code to native code.
 * Wrappers form a tree that mirrors the storage tree: each constructor adds the new wrapper to its
 * parent's children_, and OnDeleteCurrentItem removes the wrapper from that list and the item from
 * its tree parent.
 */
using System;
using System.Timers;
using System.Diagnostics;
using System.Security.Policy;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Model.Data;
using Model.Data.Storage;

using Foundation;
using Foundation.Diagnostics;

namespace GALRALIX.PluginManager
{
	public class INodeWrapper
	{
		protected IStorageModel currentModel_;
		protected TreeItem treeNode_;
		protected INodeCallbacks callbacks_;

		//Delegates pool
		protected DelegatesPool delegatesPool_;

		//Parent container wrapper
		protected FolderWrapper parent_;

		/// <summary>
		/// Filled by the constructors of wrappers built with this one as parent, and pruned only by
		/// OnDeleteCurrentItem.
		/// </summary>
		protected List<INodeWrapper> children_ = new List<INodeWrapper>();

		//Id of node
		protected int id_ = -1;

		/// <summary>
		/// A null parent makes this a root wrapper, and OnHasParent will report 0 for it.
		/// </summary>
		protected INodeWrapper(IStorageModel model, TreeItem treeNode, FolderWrapper parent)
		{
			currentModel_ = model;
			treeNode_ = treeNode;
			parent_ = parent;
			if (parent_ != null)
				parent_.children_.Add(this);
			delegatesPool_ = new DelegatesPool();
		}

		/// <summary>
		/// Writes into the callbacks_ object already held, so callbacks_ must be assigned before
		/// this runs. Each handler is passed through delegatesPool_.AddDelegate, and the returned
		/// value is stored in the matching callbacks_ field.
		/// </summary>
		public void InitCallbacks()
		{
			callbacks_.GetName = delegatesPool_.AddDelegate(
				new INodeCallbacks.GetNameEventHandler(OnGetName));
			callbacks_.SetName = delegatesPool_.AddDelegate(
				new INodeCallbacks.SetNameEventHandler(OnSetName));
			callbacks_.GetNodeType = delegatesPool_.AddDelegate(
				new INodeCallbacks.GetTypeEventHandler(OnGetType));
			callbacks_.SetNodeType = delegatesPool_.AddDelegate(
				new INodeCallbacks.SetTypeEventHandler(OnSetType));
			callbacks_.GetProperties = delegatesPool_.AddDelegate(
				new INodeCallbacks.GetPropertiesEventHandler(OnGetProperties));
			callbacks_.SetProperties = delegatesPool_.AddDelegate(
				new INodeCallbacks.SetPropertiesEventHandler(OnSetProperties));
			callbacks_.UpdateProperties = delegatesPool_.AddDelegate(
				new INodeCallbacks.UpdatePropertiesEventHandler(OnUpdateProperties));
			callbacks_.GetInternalInfo = delegatesPool_.AddDelegate(
				new INodeCallbacks.GetInternalInfoEventHandler(OnGetInternalInfo));
			callbacks_.SetInternalInfo = delegatesPool_.AddDelegate(
				new INodeCallbacks.SetInternalInfoEventHandler(OnSetInternalInfo));
			callbacks_.GetParent = delegatesPool_.AddDelegate(
				new INodeCallbacks.GetParentEventHandler(OnGetParent));
			callbacks_.HasParent = delegatesPool_.AddDelegate(
				new INodeCallbacks.HasParentEventHandler(OnHasParent));
			callbacks_.DeleteCurrentItem = delegatesPool_.AddDelegate(
				new INodeCallbacks.DeleteCurrentItemEventHandler(OnDeleteCurrentItem));
		}

		/// <summary>
		/// Does not return the name directly. It hands FullBaseName, marshalled as a wide string,
		/// to native gCallerHelper1 together with the caller's callback and handler. An exception,
		/// such as from a null treeNode_, yields 0.
		/// </summary>
		int OnGetName(IntPtr This, IntPtr callback, IntPtr handler)
		{
			try
			{
				gCallerHelper1(This, callback, handler, treeNode_.GetPath().FullBaseName);
				return 1;
			}
			catch (Exception exc)
			{
				Tracer.WriteLine("<OnGetName> [ERROR]: %s", exc.Message);
				return 0;
			}
		}

		int OnSetName(IntPtr This, [MarshalAs(UnmanagedType.LPWStr)] string name)
		{
				if (treeNode_ != null)
				{
					treeNode_.GetPath().FullBaseName = name;
					return 1;
				}
				else
					Tracer.WriteLine("<OnSetName> [ERROR]: Node Doesn't exist");
			return 0;
		}

		int OnGetType(IntPtr This, ref IconType type)
		{
				if (treeNode_ != null)
				{
					type = treeNode_.Icon;
					return 1;
				}
				else
					Tracer.WriteLine("<OnGetType> [ERROR]: Node Doesn't exist");
			return 0;
		}

		int OnSetType(IntPtr This, IconType type)
		{
			try
			{
				treeNode_.Icon = type;
				return 1;
			}
			catch (Exception exc)
			{
				Tracer.WriteLine("<OnSetType> [ERROR]: %s", exc.Message);
				return 0;
			}
		}
		
		/// <summary>
		/// Copies each key and value into a Property array using ToString and passes it to native
		/// code. For example, three entries give an array of length 3 and size 3. When Properties
		/// is null nothing is sent, but the result is still 1.
		/// </summary>
		int OnGetProperties(IntPtr This, IntPtr callback, IntPtr handler)
		{
			int result;
			try
			{
				Properties properties = treeNode_.Properties;
				if (properties != null)
				{
					//marshaling properties from c# to c++
					Property [] props = new Property[properties.Count];
					int i = 0;
					foreach (KeyValuePair<PropertyCell, PropertyCell> keyValue in properties)
					{
						props[i].name = keyValue.Key.ToString();
						props[i].value = keyValue.Value.ToString();
						i++;
					}
					
					gCallerHelper2(This, callback, handler, props, props.Length);
				}
				result = 1;
			}
			catch (Exception exc) {
				Tracer.WriteLine("<OnGetProperties> [ERROR]: %s", exc.Message);
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Reads size Property structs laid out back to back in native memory, stepping by
		/// Marshal.SizeOf(Property). For example, with a struct size of 16, element 2 is read at
		/// ptrToProperties plus 32. A size of zero or less gives an empty list, and any failure
		/// gives null.
		/// </summary>
		List<Property> UnMarshalProperty(IntPtr This, IntPtr ptrToProperties, int size)
		{
			List<Property> props = new List<Property>();
			
			if (size > 0) 
            {
				try
				{
					for(int i = 0; i < size; i++)
					{
						props.Add(
							(Property)Marshal.PtrToStructure(
														(IntPtr)((long)ptrToProperties +
														(i * Marshal.SizeOf(typeof(Property)))),
														typeof(Property)
														));
					}
				}
				catch(Exception exc)
				{
					Tracer.WriteLine("<UnMarshalProperty> [ERROR]: %s", exc.Message);
					props = null;
				}
            }
			return props;
		}

		/// <summary>
		/// An empty list still calls Update and returns 1. Only a null list from a failed read
		/// returns 0.
		/// </summary>
		int OnUpdateProperties(IntPtr This, IntPtr ptrToProperties, int size)
		{
			int result = 0;
			List<Property> propertyList = UnMarshalProperty(This, ptrToProperties, size);
			if (propertyList != null)
			{
				//mapping
				List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
				foreach (Property property in propertyList)
				{
					keyValuePairs.Add(
						new KeyValuePair<string, string>(property.name, property.value));
				}
				//update properties
				treeNode_.Properties.Update(keyValuePairs);
				result = 1;
			}

			return result;
		}

		/// <summary>
		/// The clear runs before unmarshalling, so a failed read leaves a non-ObjectLink item with
		/// no properties and returns 0. For an ObjectLink item, the new entries are inserted
		/// alongside the existing ones.
		/// </summary>
		int OnSetProperties(IntPtr This, IntPtr ptrToProperties, int size)
		{
			int result = 0;
			//clear all properties if the tree item is not object link
			if (treeNode_.Meaning != Meaning.ObjectLink)
			{
				treeNode_.Properties.Clear();
			}
			List<Property> propertyList = UnMarshalProperty(This, ptrToProperties, size);
			if (propertyList != null)
			{
				//add to node properties
				foreach (Property property in propertyList)
				{
					treeNode_.Properties.Insert(property.name, property.value);
				}
				result = 1;
			}

			return result;
		}

		int OnGetInternalInfo(IntPtr This, ref InternalInfoContainer info)
		{
			try
			{
				// A zero ContAcqInfoPtr leaves info untouched and still returns 1. Otherwise the
				// native buffer must hold ContAcqInfo.Length elements, and that length is also
				// reported in Size.
				if (info.ContAcqInfoPtr != IntPtr.Zero)
				{
					Marshal.Copy(treeNode_.InternalInfo.ContAcqInfo, 0,
								info.ContAcqInfoPtr, treeNode_.InternalInfo.ContAcqInfo.Length);
					info.FeatureName = treeNode_.InternalInfo.FeatureName;
					// Turns the bool into 1 or 0 for the native struct.
					info.FullAcquired = Convert.ToInt32(treeNode_.InternalInfo.FullAcquired);
					info.PluginId = treeNode_.InternalInfo.PluginId;
					info.BinarySize = treeNode_.InternalInfo.BinarySize;
					info.Size = treeNode_.InternalInfo.ContAcqInfo.Length;
				}
				return 1;
			}
			catch (Exception exc)
			{
				Tracer.WriteLine("<OnGetInternalInfo> [ERROR]: %s", exc.Message);
				return 0;
			}
		}

		int OnSetInternalInfo(IntPtr This, InternalInfoContainer info)
		{
			if (treeNode_ != null)
			{
				treeNode_.InternalInfo = new InternalInfo(info);
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// The parent's callbacks go out through folderCallbacks, and the return value is 0 whether
		/// or not a parent exists.
		/// </summary>
		int OnGetParent(IntPtr This, out FolderCallbacks folderCallbacks)
		{
			if (parent_ != null)
				folderCallbacks = parent_.Callbacks;
			else
                folderCallbacks = null;
			return 0;
		}

		int OnHasParent(IntPtr This)
		{
			if (parent_ == null)
				return 0;
			return 1;
		}

		/// <summary>
		/// Returns 0 after a removal, and 1 when the item or its tree parent is null. parent_ is
		/// used without a check, so an item with a tree parent must belong to a wrapper built with
		/// a FolderWrapper parent.
		/// </summary>
		int OnDeleteCurrentItem(IntPtr This)
		{
			if (treeNode_ != null && treeNode_.Parent != null)
			{
				INodeWrapper nodeToDelete = null;
				foreach(INodeWrapper node in parent_.children_)
				{
					if (node.treeNode_ == treeNode_)
					{
						nodeToDelete = node;
						break;
					}
				}
				// Checked only in debug builds. In release builds a null nodeToDelete reaches
				// Remove, which finds nothing to remove.
				System.Diagnostics.Debug.Assert(nodeToDelete != null);
				parent_.children_.Remove(nodeToDelete);
				TreeItem parent = treeNode_.Parent as TreeItem;
				// The wrapper is detached first, then the tree item is removed from its storage
				// parent.
				parent.RemoveChild(this.treeNode_);
			}
			else
			{
				return 1;
			}

			return 0;
		}

		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void gCallerHelper1(IntPtr This, IntPtr callback, IntPtr func, [MarshalAs(UnmanagedType.LPWStr)] string name);

		/// <summary>
		/// SizeParamIndex 4 tells the marshaller to take the array length from the size argument.
		/// </summary>
		[DllImport("ldr.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void gCallerHelper2(IntPtr This, IntPtr callback, IntPtr func,
			[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] Property[] props, int size);
	}
}
