using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using GALRALIX.DatabaseModel.Storage.Ole2.Windows;
using Native = GALRALIX.DatabaseModel.Storage.Ole2.Windows.Ole32;
using Xunit;

namespace BackEnd.Tests.Ole32
{
    public class Ole32Tests
    {
        // STGM_READWRITE | STGM_SHARE_EXCLUSIVE, as the storage wrappers pass it; STGM_CREATE replaces.
        private const int ReadWrite = 0x12;
        private const int Create = 0x1000 | ReadWrite;

        [Fact]
        public void CompoundFileWrittenThroughOle32ReadsBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pds");
            byte[] text = Encoding.UTF8.GetBytes("<Node>Узел</Node>");
            try
            {
                Assert.Equal(0, Native.StgCreateDocfile(path, Create, 0, out var root));
                root.CreateStorage("Node", Create, 0, 0, out var node);
                node.CreateStream("Node.properties", Create, 0, 0, out var stream);
                stream.Write(text, text.Length, IntPtr.Zero);
                Marshal.ReleaseComObject(stream);
                Marshal.ReleaseComObject(node);
                Marshal.ReleaseComObject(root);

                Assert.Equal(0u, Native.StgOpenStorage(path, null, ReadWrite, IntPtr.Zero, 0, out root));
                root.OpenStorage("Node", null, ReadWrite, IntPtr.Zero, 0, out node);
                node.OpenStream("Node.properties", IntPtr.Zero, ReadWrite, 0, out stream);
                IntPtr size = Marshal.AllocHGlobal(8);
                Assert.Equal(0, Native.IStream_Size(stream, size));
                Assert.Equal(text.Length, Marshal.ReadInt64(size));
                Marshal.FreeHGlobal(size);
                byte[] read = new byte[64];
                IntPtr count = Marshal.AllocHGlobal(4);
                stream.Read(read, read.Length, count);
                Array.Resize(ref read, Marshal.ReadInt32(count));
                Assert.Equal(text, read);
                Marshal.FreeHGlobal(count);

                root.EnumElements(0, IntPtr.Zero, 0, out var com);
                var elements = new EnumSTATSTG(com);
                var found = new List<string>();
                while (elements.Next(1, out var stat, out var fetched) == 0 && fetched == 1)
                {
                    found.Add(stat.pwcsName + ":" + stat.type);
                }
                elements.Close();
                Assert.Equal(new[] { "Node:1" }, found);
                Marshal.ReleaseComObject(stream);
                Marshal.ReleaseComObject(node);
                Marshal.ReleaseComObject(root);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
