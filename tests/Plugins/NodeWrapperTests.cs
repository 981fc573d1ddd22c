/*
 * Drives a FolderWrapper's native callback table the way a plugin would. Each function pointer in
 * INodeCallbacks is turned back into its delegate type with Fn and invoked with a zero handler,
 * while results come back through test delegates passed as function pointers. The single test
 * creates a Firebird case with Phone and a child Card and wraps both, the card's wrapper having
 * the phone's as its parent. It then sets and reads the name, type, properties and internal info,
 * walks to the parent, deletes the card and reopens the file to see what persisted. Native buffers
 * come from Alloc and are all freed in Dispose, together with the temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GALRALIX.PluginManager;
using Model.Data;
using Model.Data.Storage;
using Model.Data.Storage.Firebird;
using Xunit;

namespace BackEnd.Tests.Plugins
{
    public class NodeWrapperTests : IDisposable
    {
        // What a plugin hands to GetName and GetProperties; ldr.dll's trampolines call it with the handler.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void NameCallback(IntPtr handler, [MarshalAs(UnmanagedType.LPWStr)] string name);

        /// <summary>
        /// Receives a pointer to size consecutive Property structures, which the handler reads one
        /// by one.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void PropertiesCallback(IntPtr handler, IntPtr props, int size);

        /// <summary>
        /// A unique directory per instance keeps case files from different test runs apart.
        /// </summary>
        readonly string dir_ = Path.Combine(Path.GetTempPath(), "plugins-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every AllocHGlobal pointer handed out by Alloc, freed in Dispose.
        /// </summary>
        readonly List<IntPtr> memory_ = new List<IntPtr>();

        public NodeWrapperTests()
        {
            Directory.CreateDirectory(dir_);
        }

        public void Dispose()
        {
            memory_.ForEach(Marshal.FreeHGlobal);
            Directory.Delete(dir_, true);
        }

        /// <summary>
        /// The cast goes through object because T is constrained only to class, and C# does not
        /// allow a direct cast from Delegate to such a type parameter.
        /// </summary>
        static T Fn<T>(IntPtr pointer) where T : class
        {
            return (T)(object)Marshal.GetDelegateForFunctionPointer(pointer, typeof(T));
        }

        IntPtr Alloc(int size)
        {
            IntPtr pointer = Marshal.AllocHGlobal(size);
            memory_.Add(pointer);
            return pointer;
        }

        // A native array of Property, as a plugin passes it to SetProperties and UpdateProperties.
        IntPtr Properties(params string[] pairs)
        {
            // Two pairs with a struct size of s give a 2s-byte block; element i is written at
            // offset i*s. fDeleteOld is false because the memory is fresh.
            int size = Marshal.SizeOf(typeof(Property));
            IntPtr array = Alloc(size * pairs.Length / 2);
            for (int i = 0; i < pairs.Length / 2; i++)
                Marshal.StructureToPtr(new Property { name = pairs[2 * i], value = pairs[2 * i + 1] }, array + i * size, false);
            return array;
        }

        [Fact]
        public void PluginReadsAndChangesTheItemThroughItsCallbacks()
        {
            string path = Path.Combine(dir_, "case.fdb");
            StorageModel model = (StorageModel)ModelPool.CreateModel(ModelPool.ModelTypes.Firebird, ServiceEnum.DeviceSeizure);
            Assert.True(model.New(path));
            TreeItem phone = model.Factory.CreateTreeNode(model.Root, "Phone", Meaning.SeizedObject);
            TreeItem card = model.Factory.CreateTreeNode(phone, "Card", Meaning.SeizedObject);
            FolderWrapper folder = new FolderWrapper(model, phone, null);
            FolderWrapper node = new FolderWrapper(model, card, folder);
            // Both wrappers need InitCallbacks before use; the card's GetParent hands back the
            // phone wrapper's callback table.
            folder.InitCallbacks();
            node.InitCallbacks();
            INodeCallbacks callbacks = node.Callbacks.NodeCallbacks;

            string name = null;
            // The delegate stays in a local, so it remains referenced while native code calls
            // through its pointer.
            NameCallback onName = (handler, text) => name = text;
            // The setters and getters return 1 on success; GetName answers through the supplied
            // callback rather than a return value.
            Assert.Equal(1, Fn<INodeCallbacks.SetNameEventHandler>(callbacks.SetName)(IntPtr.Zero, "SIM card"));
            Assert.Equal(1, Fn<INodeCallbacks.GetNameEventHandler>(callbacks.GetName)(IntPtr.Zero, Marshal.GetFunctionPointerForDelegate(onName), IntPtr.Zero));
            Assert.Equal("SIM card", name);

            IconType icon = IconType.Undefined;
            Assert.Equal(1, Fn<INodeCallbacks.SetTypeEventHandler>(callbacks.SetNodeType)(IntPtr.Zero, IconType.Book));
            Assert.Equal(1, Fn<INodeCallbacks.GetTypeEventHandler>(callbacks.GetNodeType)(IntPtr.Zero, ref icon));
            Assert.Equal(IconType.Book, icon);

            Dictionary<string, string> properties = new Dictionary<string, string>();
            PropertiesCallback onProperties = (handler, props, size) =>
            {
                for (int i = 0; i < size; i++)
                {
                    Property p = (Property)Marshal.PtrToStructure(props + i * Marshal.SizeOf(typeof(Property)), typeof(Property));
                    properties.Add(p.name, p.value);
                }
            };
            // SetProperties stores two pairs; UpdateProperties then overwrites Carrier and adds
            // PIN. GetProperties must therefore report three entries, with the updated Carrier
            // value.
            Assert.Equal(1, Fn<INodeCallbacks.SetPropertiesEventHandler>(callbacks.SetProperties)(IntPtr.Zero, Properties("ICCID", "8944", "Carrier", "Vodafone"), 2));
            Assert.Equal(1, Fn<INodeCallbacks.UpdatePropertiesEventHandler>(callbacks.UpdateProperties)(IntPtr.Zero, Properties("Carrier", "O2", "PIN", "1234"), 2));
            Assert.Equal(1, Fn<INodeCallbacks.GetPropertiesEventHandler>(callbacks.GetProperties)(IntPtr.Zero, Marshal.GetFunctionPointerForDelegate(onProperties), IntPtr.Zero));
            Assert.Equal(new Dictionary<string, string> { { "ICCID", "8944" }, { "Carrier", "O2" }, { "PIN", "1234" } }, properties);

            // Three bytes are put in native memory for the info being set.
            IntPtr acquired = Alloc(3);
            Marshal.Copy(new byte[] { 7, 8, 9 }, 0, acquired, 3);
            InternalInfoContainer info = new InternalInfoContainer { PluginId = (PluginIdEnum)5, ContAcqInfoPtr = acquired, FeatureName = "Contacts", FullAcquired = 0, Size = 3 };
            Assert.Equal(1, Fn<INodeCallbacks.SetInternalInfoEventHandler>(callbacks.SetInternalInfo)(IntPtr.Zero, info));
            // The caller supplies its own 3-byte buffer in read. Afterwards the bytes at
            // read.ContAcqInfoPtr must be 7, 8, 9, and the other fields must match what was set.
            InternalInfoContainer read = new InternalInfoContainer { ContAcqInfoPtr = Alloc(3) };
            Assert.Equal(1, Fn<INodeCallbacks.GetInternalInfoEventHandler>(callbacks.GetInternalInfo)(IntPtr.Zero, ref read));
            byte[] bytes = new byte[3];
            Marshal.Copy(read.ContAcqInfoPtr, bytes, 0, 3);
            Assert.Equal(new byte[] { 7, 8, 9 }, bytes);
            Assert.Equal(((PluginIdEnum)5, "Contacts", 0, 3), (read.PluginId, read.FeatureName, read.FullAcquired, read.Size));

            // GetParent documents 0 on success; the parent's own callbacks come back, and work.
            FolderCallbacks parent;
            Assert.Equal(1, Fn<INodeCallbacks.HasParentEventHandler>(callbacks.HasParent)(IntPtr.Zero));
            Assert.Equal(0, Fn<INodeCallbacks.GetParentEventHandler>(callbacks.GetParent)(IntPtr.Zero, out parent));
            Assert.Equal(1, Fn<INodeCallbacks.SetNameEventHandler>(parent.NodeCallbacks.SetName)(IntPtr.Zero, "Phone 2"));
            // The phone's wrapper was built with a null parent, so HasParent reports 0.
            Assert.Equal(0, Fn<INodeCallbacks.HasParentEventHandler>(parent.NodeCallbacks.HasParent)(IntPtr.Zero));

            // DeleteCurrentItem documents 0 after a deletion.
            Assert.Equal(0, Fn<INodeCallbacks.DeleteCurrentItemEventHandler>(callbacks.DeleteCurrentItem)(IntPtr.Zero));
            // Saving and reopening shows the parent's rename persisted and the card gone from the
            // phone.
            Assert.True(model.Save());
            model.Close();
            Assert.True(model.Open(path));
            TreeItem phone2 = (TreeItem)model.Root.Single();
            Assert.Equal("Phone 2", phone2.GetPath().FullBaseName);
            Assert.Empty(phone2);
            model.Close();
        }
    }
}
