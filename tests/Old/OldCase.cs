using System;
using System.IO;
using GALRALIX.DatabaseModel;
using Model.Data;
using Xunit;

namespace BackEnd.Tests.Old
{
    /// <summary>
    /// The old case format lives in one static facade, so its tests run one at a time, each on a
    /// case in a temporary folder of its own.
    /// </summary>
    [CollectionDefinition("Old case", DisableParallelization = true)]
    public class OldCaseCollection
    {
    }

    public abstract class OldCase : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "oldcase-" + Guid.NewGuid().ToString("N"));

        protected OldCase()
        {
            Directory.CreateDirectory(Folder);
            Common.Model.Close();
            Common.Service = ServiceEnum.VACService; // cases with the .pds extension
        }

        protected string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        /// <summary>Closes the case and opens it again from its files.</summary>
        protected void Reopen()
        {
            string name = Common.Model.Database;
            Common.Model.Close();
            Common.Model.Open(name);
        }

        public void Dispose()
        {
            Common.Model.Close();
            Directory.Delete(Folder, true);
        }
    }
}
