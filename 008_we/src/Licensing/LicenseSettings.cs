/*
 * Keeps the licensee's name, email and serial numbers as a data-contract XML file named
 * settings.xml in the license folder. Save and Load log every exception instead of throwing. Load
 * returns an empty instance when the file is missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;

namespace Licensing
{
    [DataContract(Namespace = "http://schema.example/2014/Licensing")]
    public class LicenseSettings
    {
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Email { get; set; }

        [DataMember]
        public List<String> SerialNumbers { get; private set; }

        public LicenseSettings()
        {
            SerialNumbers = new List<String>();
        }

        public void Save()
        {
            try
            {
                // OpenOrCreate keeps existing bytes, so the length is reset first; without it, a
                // shorter write would leave the tail of the old XML behind.
                using (var stream = new FileStream(GalroTixLicense.LicenseFolder + "\\settings.xml", FileMode.OpenOrCreate))
                {
                    stream.SetLength(0);
                    var serializer = new DataContractSerializer(typeof(LicenseSettings));
                    serializer.WriteObject(stream, this);
                }
            }
            catch(System.Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        public static LicenseSettings Load()
        {
            try
            {
                // A missing file or an object of another type both give a fresh empty instance.
                using (var stream = new FileStream(GalroTixLicense.LicenseFolder + "\\settings.xml", FileMode.Open))
                {
                    var serializer = new DataContractSerializer(typeof(LicenseSettings));
                    return (serializer.ReadObject(stream) as LicenseSettings) ?? new LicenseSettings();
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex);
                return new LicenseSettings();
            }
        }

    }
}
