/*
 * Records the files directly inside one folder through RecycleDal and prints what it did. The
 * folder's size is checked first and the run stops with exit code 1 if the folder is missing. Each
 * file is then hashed and inserted under a fresh ID unless the data layer already has it. Repeated
 * names and every drive's sizes are printed last.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace RaldaZa.Framework.FileRecycle.Example
{
    using RaldaZa.Framework.FileRecycle.Common;
    using RaldaZa.Framework.FileRecycle.Dal;

    /// <summary>
    /// Records the files of one folder in recycle.db: dotnet run --project example -- FOLDER [PASSWORD]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var folder = args[0];
            // The host's part: RecycleDal's relative file name and its new-file check both mean the
            // working directory.
            AppDomain.CurrentDomain.SetData("DataDirectory", Directory.GetCurrentDirectory());
            var dal = new RecycleDal("recycle.db", args.Length > 1 ? args[1] : "");

            // Null means the folder does not exist; otherwise a short size string such as 2KB, as
            // the tests show.
            var size = MyIoUtils.GetDirectorySize(folder);
            if (size == null)
            {
                Console.WriteLine("The folder does not exist: " + folder);
                return 1;
            }
            Console.WriteLine("Folder size: " + size);

            // Only files at the top level are recorded; subfolders are not walked.
            foreach (var path in Directory.GetFiles(folder))
            {
                // Crc is the MD5 of the whole file as uppercase hex, so files with the same
                // content share a checksum.
                var file = new RecycleFile
                {
                    OriginalName = Path.GetFullPath(path),
                    Name = Path.GetFileName(path),
                    Crc = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path)))
                };
                if (dal.Exists(file))
                {
                    Console.WriteLine("Already recorded: " + file.OriginalName);
                }
                else
                {
                    // GetMaxId gives one more than the largest stored ID (1 on an empty table), so
                    // each new record takes the next free ID.
                    file.ID = dal.GetMaxId();
                    dal.Insert(file);
                    Console.WriteLine(string.Format("Recorded {0} as ID {1}", file.OriginalName, file.ID));
                }
                Console.WriteLine("  stored name for its checksum: " + dal.GetNameByCrc(file.Crc));
            }

            // Only names held by at least two records are listed.
            Console.WriteLine("Names stored more than once: " + string.Join(", ", dal.GetRepNameCountMore2()));
            foreach (var drive in MyIoUtils.GetAllDrive())
            {
                // Drive sizes are whole megabytes, already formatted as strings.
                Console.WriteLine(string.Format("Drive {0} ({1}): {2} MB, {3} MB free",
                    drive.DriveName, drive.DriveFormat, drive.DriveSize, drive.DriveFree));
            }
            return 0;
        }
    }
}
