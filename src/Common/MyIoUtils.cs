/*
 * Reports fixed-drive capacity and directory sizes, and deletes or empties directories on the
 * local file system. Drive figures are whole mebibytes from integer division, returned as strings.
 * A size of 1,610,612,736 bytes becomes "1536". Directory size is a recursive byte sum formatted
 * as KB or MB. The delete helpers report failure as false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RaldaZa.Framework.FileRecycle.Common
{
    internal static class MyIoUtils
    {
        /// <summary>
        /// Removable, network and not-ready drives are skipped.
        /// </summary>
        public static IList<DriveInfoModel> GetAllDrive()
        {
            IList<DriveInfoModel> diModelList = new List<DriveInfoModel>();
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.DriveType == DriveType.Fixed && drive.IsReady)
                {
                    DriveInfoModel diModel = new DriveInfoModel()
                    {
                        DriveFormat = drive.DriveFormat,
                        DriveName = drive.Name,
                        DriveSize = (drive.TotalSize / 1024 / 1024).ToString(),
                        DriveFree = (drive.TotalFreeSpace / 1024 / 1024).ToString(),
                        DriveSpent = ((drive.TotalSize - drive.TotalFreeSpace) / 1024 / 1024).ToString()
                    };
                    diModelList.Add(diModel);
                }
            }
            return diModelList;
        }

        public static DriveInfoModel GetDrive(string DriveName)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.DriveType == DriveType.Fixed && drive.IsReady)
                {
                    // Only the drive letter is compared, so DriveName must be a single letter such
                    // as "c". A value like "C:" never matches, and the method returns null.
                    if (drive.Name.Substring(0, 1).ToUpper() == DriveName.ToUpper())
                    {
                        DriveInfoModel diModel = new DriveInfoModel()
                        {
                            DriveFormat = drive.DriveFormat,
                            DriveName = drive.Name,
                            DriveSize = (drive.TotalSize / 1024 / 1024).ToString(),
                            DriveFree = (drive.TotalFreeSpace / 1024 / 1024).ToString(),
                            DriveSpent = ((drive.TotalSize - drive.TotalFreeSpace) / 1024 / 1024).ToString()
                        };
                        return diModel;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// If the KB figure is under 1024, the result is in KB, otherwise in MB, both truncated.
        /// For example, 500,000 bytes gives "488KB", while 5,000,000 bytes gives 4882 KB and so
        /// "4MB". Null means the path does not exist.
        /// </summary>
        public static string GetDirectorySize(string path)
        {
            long size = getDirectorySize(path);
            if (size == -1) return null;
            if (size / 1024 < 1024)
            {
                return (size / 1024).ToString() + "KB";
            }
            else
            {
                return (size / 1024 / 1024).ToString() + "MB";
            }
        }

        /// <summary>
        /// Returns -1 only when the top directory is missing. Access errors during recursion are
        /// not caught and propagate to the caller.
        /// </summary>
        private static long getDirectorySize(string path)
        {
            long ret = 0;
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists) return -1;
            foreach (FileInfo fi in di.GetFiles())
            {
                ret += fi.Length;
            }
            foreach (DirectoryInfo subDirectory in di.GetDirectories())
            {
                ret += getDirectorySize(subDirectory.FullName);
            }
            return ret;
        }

        /// <summary>
        /// Removes the directory and everything under it. A failure part-way returns false, though
        /// some contents may already be gone.
        /// </summary>
        public static bool DeleteDirectory(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists) return false;
            bool isDeleted = false;
            try
            {
                di.Delete(true);
                isDeleted = true;
            }
            catch
            {
                isDeleted = false;
            }
            return isDeleted;
        }

        /// <summary>
        /// Subdirectories go first, then files, and the directory itself is kept. On any error,
        /// items already deleted stay deleted and the method returns false.
        /// </summary>
        public static bool ClearDirectory(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            if (!dir.Exists) return false;

            bool isCleared = false;
            try
            {
                foreach(var d in dir.GetDirectories())
                    d.Delete(true);

                foreach (var f in dir.GetFiles())
                    f.Delete();
               
                isCleared = true;
            }
            catch
            {
                isCleared = false;
            }
            return isCleared;
        }
    }
}
