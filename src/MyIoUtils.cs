/*
 * Reads fixed, ready drives into DriveInfoModel objects with sizes in whole megabytes, totals the
 * file bytes of a directory tree, and deletes or empties directories. GetAllDrive and GetDrive use
 * the same filter and the same size conversion. GetDirectorySize wraps the recursive
 * getDirectorySize and formats its byte count. The delete helpers return false for a missing path
 * or any exception instead of throwing.
 */
using RaldaZa.Framework.FileRecycle;
using System;
using System.Collections.Generic;
using System.IO;

namespace RaldaZa.Framework.FileRecycle
{
    public static class MyIoUtils
    {
        public static IList<DriveInfoModel> GetAllDrive()
        {
            IList<DriveInfoModel> list = new List<DriveInfoModel>();
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (var item in drives)
            {
                // Only drives that are Fixed and ready are kept, so removable, network and optical
                // drives, and drives not ready, are skipped; the list is empty, not null, when
                // none qualify.
                if (item.DriveType == DriveType.Fixed && item.IsReady)
                {
                    // Sizes are integer-divided twice by 1024 to whole megabytes and stored as
                    // strings, dropping the remainder; a 500,107,862,016-byte disk gives DriveSize
                    // 476940.
                    var dimodel = new DriveInfoModel()
                    {
                        DriveFormat = item.DriveFormat,
                        DriveName = item.Name,
                        DriveSize = (item.TotalSize / 1024 / 1024).ToString(),
                        DriveFree = (item.TotalFreeSpace / 1024 / 1024).ToString(),
                        DriveSpent = ((item.TotalSize - item.TotalFreeSpace) / 1024 / 1024).ToString()
                    };

                    list.Add(dimodel);
                }
            }
            return list;
        }

        public static DriveInfoModel GetDrive(string DriveName)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (var item in drives)
            {
                // The first character of the drive name is compared case-insensitively with the
                // whole argument, so "c" finds "C:\" but "C:" finds nothing; the first match is
                // returned, otherwise null.
                if (item.DriveType == DriveType.Fixed && item.IsReady && item.Name.Substring(0, 1).ToUpper() == DriveName.ToUpper())
                {
                    var dimodel = new DriveInfoModel()
                    {
                        DriveFormat = item.DriveFormat,
                        DriveName = item.Name,
                        DriveSize = (item.TotalSize / 1024 / 1024).ToString(),
                        DriveFree = (item.TotalFreeSpace / 1024 / 1024).ToString(),
                        DriveSpent = ((item.TotalSize - item.TotalFreeSpace) / 1024 / 1024).ToString()
                    };
                    return dimodel;
                }
            }

            return null;
        }


        /// <summary>
        /// 获取指定目录的总大小
        /// </summary>
        public static string GetDirectorySize(string path)
        {
            long size = getDirectorySize(path);
            // The helper returns -1 when the path does not exist, and that becomes null here.
            if (size == -1)
                return null;

            // Below 1024 KB the size is given in KB, otherwise in MB, both truncated: 500 bytes
            // gives "0KB", and 3,000,000 bytes is 2929 KB, so it gives "2MB".
            if ((size / 1024) < 1024)
                return (size / 1024).ToString() + "KB";
            else
                return (size / 1024 / 1024).ToString() + "MB";
        }

        /// <summary>
        /// 获取指定目录的总大小
        /// </summary>
        private static long getDirectorySize(string path)
        {
            long size = 0;
            // File lengths in this directory are added first, then each subdirectory is summed by
            // recursion; errors from GetFiles or GetDirectories are not caught and reach the
            // caller.
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
                return -1;

            //获取文件信息  
            foreach (FileInfo file in di.GetFiles())
            {
                size += file.Length;
            }
            //获取目录信息  
            foreach (DirectoryInfo dir in di.GetDirectories())
            {
                size += getDirectorySize(dir.FullName);
            }
            return size;
        }


        /// <param name="path"></param>
        /// <returns>返回true表示成功</returns>
        public static bool DeleteDirectory(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
                return false;

            bool result = false;
            try
            {
                // The recursive delete removes the folder with all its contents; any failure
                // returns false, and files removed before the failure stay removed.
                di.Delete(true);
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 清空文件夹，但是不删除文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <returns>返回true表示成功</returns>
        public static bool ClearDirectory(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
                return false;

            bool result = false;
            try
            {
                // Subdirectories are deleted recursively before the top-level files, and the
                // folder itself remains; a failure partway returns false with earlier deletions
                // already done.
                foreach (var directory in di.GetDirectories())
                    directory.Delete(true);
                foreach (var file in di.GetFiles())
                    file.Delete();

                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }
    }
}
