namespace RaldaZa.Framework.FileRecycle
{
    /// <summary>
    /// One drive as MyIoUtils reports it; sizes are whole megabytes as strings.
    /// </summary>
    public class DriveInfoModel
    {
        public string DriveFormat { get; set; }
        public string DriveName { get; set; }
        public string DriveSize { get; set; }
        public string DriveFree { get; set; }
        public string DriveSpent { get; set; }
    }
}
