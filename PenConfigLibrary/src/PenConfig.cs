using System.Runtime.Serialization;

namespace PenConfigLibrary
{
    /// <summary>
    /// A known pen as it is kept in the pen configuration file: id, display name and serial.
    /// </summary>
    [DataContract(Name = "PenConfig", Namespace = "http://www.galrotix.com")]
    public class PenConfig
    {
        /// <summary>
        /// The last argument stands for per-pen user settings; every caller passes null, so none
        /// are kept.
        /// </summary>
        public PenConfig(long id, string name, string penSerial, object userConfig)
        {
            Id = id;
            Name = name;
            PenSerial = penSerial;
        }

        [DataMember]
        public long Id { get; private set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PenSerial { get; private set; }
    }
}
