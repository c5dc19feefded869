using System;
using System.IO;

namespace AccessPowerTools.Tests
{
    /// <summary>
    /// A new empty folder under the temporary folder for one test.
    /// </summary>
    public static class TestFolder
    {
        public static string Create()
        {
            string folder = Path.Combine(Path.GetTempPath(), "AccessPowerToolsTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
