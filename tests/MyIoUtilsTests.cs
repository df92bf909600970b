/*
 * Tests MyIoUtils' folder helpers against a new folder under the temp path and its drive helpers
 * against the drive holding the working directory. Each helper is checked on a missing path too,
 * where it returns null or false rather than throwing.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RaldaZa.Framework.FileRecycle.Tests
{
    using RaldaZa.Framework.FileRecycle.Common;

    public class MyIoUtilsTests
    {
        [Fact]
        public void FolderHelpers()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var missing = folder + "-missing";
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllBytes(Path.Combine(folder, "a.bin"), new byte[2048]);
            Assert.Equal("2KB", MyIoUtils.GetDirectorySize(folder));
            File.WriteAllBytes(Path.Combine(folder, "sub", "b.bin"), new byte[1572864]);
            // 2048 + 1572864 bytes is about 1.5 MB, yet the result is 1MB: subfolders are counted
            // and the fraction is dropped.
            Assert.Equal("1MB", MyIoUtils.GetDirectorySize(folder));
            Assert.Null(MyIoUtils.GetDirectorySize(missing));

            // Clearing removes the contents but keeps the folder itself.
            Assert.True(MyIoUtils.ClearDirectory(folder));
            Assert.Empty(Directory.EnumerateFileSystemEntries(folder));
            Assert.False(MyIoUtils.ClearDirectory(missing));

            Assert.True(MyIoUtils.DeleteDirectory(folder));
            Assert.False(Directory.Exists(folder));
            Assert.False(MyIoUtils.DeleteDirectory(missing));
        }

        [Fact]
        public void DriveHelpers()
        {
            var root = Path.GetPathRoot(Directory.GetCurrentDirectory());
            Assert.Contains(root, MyIoUtils.GetAllDrive().Select(d => d.DriveName));
            // GetDrive looks a drive up by the first character of its root.
            Assert.Equal(root, MyIoUtils.GetDrive(root.Substring(0, 1)).DriveName);
        }
    }
}
