/*
 * Maps the identity and hardware details of one pen to a row of the PenInfo table, keyed by serial
 * number, so the details can be stored once and looked up later.
 */
using SQLite;

namespace StrokeServiceLib.DataAccessLayer.Domain
{
    [Table("PenInfo")]
    public class PenInfo
    {
        /// <summary>
        /// Table&lt;PenInfo&gt; queries need a parameterless constructor, because the mapper
        /// creates the object first and then fills its properties.
        /// </summary>
        public PenInfo()
        {
        }

        /// <summary>
        /// Copies each argument into the property of the same meaning. No argument is checked.
        /// </summary>
        public PenInfo(string serial, string name, string productName, string reportVersion, string hwVersion, string swVersion, string btAddress, ushort vid, ushort pid, byte frameRate)
        {
            Serial = serial;
            Name = name;
            ProductName = productName;
            ReportVersion = reportVersion;
            HwVersion = hwVersion;
            SwVersion = swVersion;
            BtAddress = btAddress;
            Vid = vid;
            Pid = pid;
            FrameRate = frameRate;
        }

        /// <summary>
        /// Because Serial is the primary key, InsertOrReplace in SQLitePenInfoDao overwrites any
        /// earlier row for the same pen.
        /// </summary>
        [PrimaryKey]
        public string Serial { get; set; }
        public string Name { get; set; }
        public string ProductName { get; set; }
        public string ReportVersion { get; set; }
        public string HwVersion { get; set; }
        public string SwVersion { get; set; }
        public string BtAddress { get; set; }
        public ushort Vid { get; set; }
        public ushort Pid { get; set; }
        public byte FrameRate { get; set; }
    }
}
