/*
 * Checks the utility helpers against fixed examples: backup file names built from an object type
 * and name and parsed back, object-name encoding, folder-name resolution, runtime assertions, log
 * rollover, and file backup and clearing. Tests in this assembly run one at a time, so the log
 * test's change to the static log path is not seen by other tests.
 */
using System;
using System.IO;

using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Utilities;
using SelbeRia.ZALVOVAN.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccessPowerTools.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void ObjectNamesMapToFileNamesAndBack()
        {
            // A backup file name is the upper-case type word, an underscore, the unchanged name
            // (spaces kept) and ".xml" for a table.
            Assert.Equal("TABLE_Order Details.xml", AccessDatabaseObjectInfo.GetBackUpFileName(AccessDataBaseObjectTypeEnumeration.Table, "Order Details"));
            // The schema name adds "Schema" straight after the object name, with no separator.
            Assert.Equal("TABLE_Order DetailsSchema.xml", AccessDatabaseObjectInfo.GetBackUpFileNameForObjectSchema(AccessDataBaseObjectTypeEnumeration.Table, "Order Details"));
            Assert.Equal("TABLE_Order Details_TextData.txt", AccessDatabaseObjectInfo.GetBackUpFileNameForDelimitedTextExport(AccessDataBaseObjectTypeEnumeration.Table, "Order Details"));
            // A macro gets ".txt", and the dot in "a.b" is encoded as _x002E_.
            Assert.Equal("MACRO_a_x002E_b.txt", new AccessDatabaseObjectInfo(AccessDataBaseObjectTypeEnumeration.Macro, "a.b").BackUpFileName);
            Assert.EndsWith("TABLE_Order DetailsSchema.xml", new AccessDatabaseObjectInfo(AccessDataBaseObjectTypeEnumeration.Table, "Order Details").SimulationSeedObjectSchemaFileFullPath);

            // The folder part is ignored, and both the prefix and the extension match in any
            // letter case.
            Assert.Equal(AccessDataBaseObjectTypeEnumeration.Form, AccessDatabaseObjectInfo.GetObjectTypeByFileName(Path.Combine("x", "form_Orders.TXT")));
            Assert.Equal(AccessDataBaseObjectTypeEnumeration.Query, AccessDatabaseObjectInfo.GetObjectTypeByFileName("QUERY_q.txt"));
            Assert.Equal(AccessDataBaseObjectTypeEnumeration.Module, AccessDatabaseObjectInfo.GetObjectTypeByFileName("MODULE_m.txt"));
            // A file name with no known type prefix throws ApplicationException.
            Assert.Throws<ApplicationException>(() => AccessDatabaseObjectInfo.GetObjectTypeByFileName("notes.txt"));

            // The name is everything after the first underscore, so later underscores stay in it.
            Assert.Equal("My_Code", AccessDatabaseObjectInfo.GetObjectNameFromFileName("MODULE_My_Code.txt"));
            // A file name fails the assertion if its extension is not .txt or if nothing comes
            // before the first underscore, while an empty string raises NullOrEmptyStringException
            // instead.
            Assert.Throws<AssertionException>(() => AccessDatabaseObjectInfo.GetObjectNameFromFileName("MODULE_x.bas"));
            Assert.Throws<AssertionException>(() => AccessDatabaseObjectInfo.GetObjectNameFromFileName("_x.txt"));
            Assert.Throws<NullOrEmptyStringException>(() => AccessDatabaseObjectInfo.GetObjectNameFromFileName(""));
        }

        [Fact]
        public void ObjectTypeAndNameParsesBack()
        {
            // The ObjectTypeAndName text goes back through the string constructor, and the " - "
            // inside the name survives the round trip.
            AccessDatabaseObjectInfo info = new AccessDatabaseObjectInfo(
                new AccessDatabaseObjectInfo(AccessDataBaseObjectTypeEnumeration.Report, "Sales - 2024").ObjectTypeAndName);

            Assert.Equal(AccessDataBaseObjectTypeEnumeration.Report, info.Type);
            Assert.Equal("Sales - 2024", info.Name);
            // "Page" is not a known type word, so parsing throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new AccessDatabaseObjectInfo("Page - x"));
        }

        [Fact]
        public void NamesEncodeAndDecode()
        {
            string name = "Orders & Items (2024).v2-final_A";

            // Worked example: & becomes _x0026_, ( becomes _x0028_, ) becomes _x0029_ and the dot
            // becomes _x002E_. Hyphens, letters, digits and plain underscores are unchanged.
            Assert.Equal("Orders _x0026_ Items _x0028_2024_x0029__x002E_v2-final_A", Strings.EncodeObjectName(name));
            Assert.Equal(name, Strings.DecodeObjectName(Strings.EncodeObjectName(name)));
            // Decoding an encoded name gives back the original even when it already holds
            // underscores or text shaped like an escape, such as "a_x002E_b".
            foreach (string underscored in new[] { "tax_xmas", "Box_x", "a_x002E_b" })
            {
                Assert.Equal(underscored, Strings.DecodeObjectName(Strings.EncodeObjectName(underscored)));
            }
        }

        [Fact]
        public void ParentRelativeFolderNameKeepsItsName()
        {
            // A path starting with ..\ becomes an absolute folder path that keeps its last segment
            // and ends with a backslash.
            Assert.EndsWith(@"\Data\", Context.MakeAbsoluteFolderName(@"..\Data"));
        }

        [Fact]
        public void AssertionsThrowTheirExceptions()
        {
            RunTimeAssert.True(true, "not thrown");
            Assert.Equal("message", Assert.Throws<AssertionException>(() => RunTimeAssert.True(false, "message")).Message);
            Assert.Equal("gone", Assert.Throws<AssertionException>(() => RunTimeAssert.NotNull(null, "gone")).Message);
            Assert.Throws<NullOrEmptyStringException>(() => RunTimeAssert.NotNullOrEmptyString(null));
            // A string of only whitespace is not empty, so no exception is thrown.
            RunTimeAssert.NotNullOrEmptyString(" ");
            Assert.Throws<AssertionException>(() => RunTimeAssert.FileExists(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
            Assert.Throws<AssertionException>(() => RunTimeAssert.FolderExists(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
            Exception inner = new Exception("inner");
            // The given exception is kept as the same instance on
            // UnreachableCodeException.Exception.
            Assert.Same(inner, Assert.Throws<UnreachableCodeException>(() => RunTimeAssert.ImpossibleException(inner, "x")).Exception);
        }

        [Fact]
        public void LogWriterRollsOverPastOneMegabyte()
        {
            string folder = TestFolder.Create();
            string log = Path.Combine(folder, "Logs", "LogFile.log");
            // The path is static and shared, so it is saved here and restored in the finally
            // block.
            string savedPath = SimpleLogWriter.LogFullPath;
            try
            {
                SimpleLogWriter.LogFullPath = log;
                SimpleLogWriter.WriteLogLine("first");
                Assert.EndsWith(" - first" + Environment.NewLine, File.ReadAllText(log));

                // Padding by 1 MiB takes the file past one megabyte, so the next write rolls it
                // over: the old text moves to a .bak file, and the log restarts with only the new
                // line.
                File.AppendAllText(log, new string('x', 1024 * 1024));
                SimpleLogWriter.WriteLogLine("second");

                Assert.EndsWith(" - second" + Environment.NewLine, File.ReadAllText(log));
                Assert.DoesNotContain("first", File.ReadAllText(log));
                Assert.Contains("first", File.ReadAllText(log + ".bak"));
            }
            finally
            {
                SimpleLogWriter.LogFullPath = savedPath;
            }
        }

        [Fact]
        public void FilesAndFoldersClearsAndBacksUp()
        {
            string folder = TestFolder.Create();
            string file = Path.Combine(folder, "data.mdb");
            File.WriteAllText(file, "1");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "kept.txt"), "");

            // Each backup makes a new copy named name;N.ext, with N counting up from 1.
            FilesAndFolders.BackUpFile(file);
            FilesAndFolders.BackUpFile(file);
            Assert.True(File.Exists(Path.Combine(folder, "data;1.mdb")));
            Assert.True(File.Exists(Path.Combine(folder, "data;2.mdb")));

            // Only files directly inside the folder are deleted. Subfolders and their files stay,
            // and a folder that does not exist fails the assertion.
            FilesAndFolders.ClearFolder(folder);
            Assert.Empty(Directory.GetFiles(folder));
            Assert.True(File.Exists(Path.Combine(folder, "sub", "kept.txt")));
            Assert.Throws<AssertionException>(() => FilesAndFolders.ClearFolder(Path.Combine(folder, "missing")));
        }
    }
}
