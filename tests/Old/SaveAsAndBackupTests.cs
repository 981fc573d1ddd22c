/*
 * Tests saving a case under a new name, deleting the old case, rolling back a conversion from an
 * obsolete-format backup, and refusing to open an incomplete file set. Names lists the case
 * folder's file names in ordinal order, so each file set can be compared as a fixed array.
 */
using System.IO;
using GALRALIX.DatabaseModel;
using GALRALIX.DatabaseModel.Disk;
using Model.Utils;
using Xunit;

namespace BackEnd.Tests.Old
{
    [Collection("Old case")]
    public class SaveAsAndBackupTests : OldCase
    {
        [Fact]
        public void SaveAsOpensTheCopyAndDeleteRemovesEveryFile()
        {
            Common.Model.New(PathOf("A.pds"));
            Common.Data.SetTypes(Common.Data.AddNode("Device", true));

            // SaveAs switches the open case to the copy, so Reopen afterwards reads C.pds.
            Common.Model.SaveAs(PathOf("C.pds"));
            Assert.Equal(PathOf("C.pds"), Common.Model.Database);
            Reopen();
            Assert.Equal("Device", Common.Data.Root.Nodes[0].Title);

            Common.Model.Close();
            // Deleting A.pds must remove all of A's files and leave C's five-file set untouched.
            Common.Model.Delete(PathOf("A.pds"));
            Assert.Equal(new[] { "C.ldo", "C.pds", "C.pds.hash", "C.viw", "C.vrs" }, Names());
        }

        [Fact]
        public void RollbackPutsBackTheObsoleteFormatBackup()
        {
            string file = PathOf("book.pds");
            Common.Model.New(file);
            Common.Data.SetTypes(Common.Data.AddNode("Kept", true));
            Reopen();

            string backup = ((DeviceFormat_1)Common.Model.Format).SaveAsObsolete(file);
            Assert.Equal(file + ".backup", backup);
            // A second call with a different path returns the backup already made, so the first
            // backup path stays fixed.
            Assert.Equal(backup, ((DeviceFormat_1)Common.Model.Format).SaveAsObsolete(PathOf("book.backup.pds")));
            Common.Data.SetTypes(Common.Data.AddNode("Converted", true));

            // Rollback must drop the Converted node added after the backup, bring back Kept and
            // remove the backup file.
            Common.Model.Rollback();
            Assert.Equal("Kept", Assert.Single(Common.Data.Root.Nodes).Title);
            Assert.DoesNotContain("book.pds.backup", Names());
        }

        [Fact]
        public void OpenRefusesAFileSetWithoutItsVersionMarker()
        {
            Common.Model.New(PathOf("B.pds"));
            Common.Model.Close();
            File.Delete(PathOf("B.vrs"));

            ModelException error = Assert.Throws<ModelException>(() => Common.Model.Open(PathOf("B.pds")));
            Assert.Equal("Application.CaseOpeningError", error.Message);
            // A failed open leaves no case path set.
            Assert.Equal(string.Empty, Common.Model.Database);
        }

        string[] Names()
        {
            string[] names = Directory.GetFiles(Folder);
            for (int i = 0; i < names.Length; i++)
                names[i] = Path.GetFileName(names[i]);
            // An ordinal sort makes the order independent of the culture and of the order GetFiles
            // returns.
            System.Array.Sort(names, System.StringComparer.Ordinal);
            return names;
        }
    }
}
