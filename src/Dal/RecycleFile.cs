/*
 * Plain record for one recycle row, holding its ID, current and original names, timestamp and two
 * checksums, as read and written by RecycleDal.
 */
using System;

namespace RaldaZa.Framework.FileRecycle.Dal
{
    /// <summary>
    /// 实体类RecycleFile
    /// </summary>
    [Serializable]
    public class RecycleFile
    {
        public int ID
        { get; set; }
        public string OriginalName { get; set; }
        public string Name { get; set; }
        public DateTime DT { get; set; }
        public string Crc { get; set; }
        public string Crc2 { get; set; }
    }
}
