/*
 * Maps a registered client application to a Subscriber row: an auto-incremented Id, a unique name,
 * when it was last active, and its auto-start launch details, all kept as strings.
 */
using SQLite;
using System;

namespace StrokeServiceLib.DataAccessLayer.Domain
{
    [Table("Subscriber")]
    public class Subscriber
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Unique]
        public string Name { get; set; }
        public DateTime LastTimeActive { get; set; }

        public string AutoStartStartRange { get; set; }
        public string AutoStartEndRange { get; set; }
        public string ExeName { get; set; }
        public string Target { get; set; }
        public string WorkingDir { get; set; }
    }


}
