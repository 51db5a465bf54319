/*
 * Maps ARGB hex color strings to readable color names, using a list read from an XML file in a
 * fixed subfolder of the machine-wide common application data folder. A single instance is created
 * lazily, and its constructor loads the list once. GetColorName then searches that list in memory
 * and falls back to the hex string it was given. If the load finds no entries, six default
 * mappings are written to the file and read back, so the file is created on first use. Reading and
 * writing both use DataContractSerializer over a List<ColorConfig>.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Paper.Utilities
{
  internal class ColorConverterHelper
  {
    /// <summary>
    /// Created on the first read of Instance and reused by every later read.
    /// </summary>
    private static ColorConverterHelper _helper;
    private List<ColorConfig> _configs;

    private ColorConverterHelper()
    {
      ReloadConfigs();
    }

    public static ColorConverterHelper Instance
    {
      get
      {
        if (_helper == null)
        {
          _helper = new ColorConverterHelper();
        }
        return _helper;
      }
    }

    /// <summary>
    /// Uses exact, case-sensitive string equality, so "#ffffffff" does not match "#FFFFFFFF".
    /// Returns the name of the first match in list order, or the input itself when nothing matches.
    /// </summary>
    public String GetColorName(string hex)
    {
      foreach (ColorConfig config in _configs)
      {
        if (config.Hex == hex)
        {
          return config.Name;
        }
      }
      return hex;
    }

    #region Private
    /// <summary>
    /// A missing file, a parse error and a file holding an empty list all end in the same branch.
    /// Each writes the defaults and re-reads them, so _configs reflects what is actually on disk.
    /// If the re-read also fails, _configs stays empty and every lookup returns its input.
    /// </summary>
    private void ReloadConfigs()
    {
      _configs = DeserializeColorConfigs();

      if (_configs.Count == 0)
      {
        List<ColorConfig> defaultConfigs = new List<ColorConfig>();
        defaultConfigs.Add(new ColorConfig("#FFFFF452", "yellow"));
        defaultConfigs.Add(new ColorConfig("#FF9FD067", "green"));
        defaultConfigs.Add(new ColorConfig("#FFFDB930", "orange"));
        defaultConfigs.Add(new ColorConfig("#FF00BBE4", "blue"));
        defaultConfigs.Add(new ColorConfig("#FFF8B1BF", "pink"));
        defaultConfigs.Add(new ColorConfig("#FFFFFFFF", "white"));

        SerializeColorConfigs(defaultConfigs);

        _configs = DeserializeColorConfigs();
      }
    }

    private static List<ColorConfig> DeserializeColorConfigs()
    {
      List<ColorConfig> colorConfigs = new List<ColorConfig>();
      // Must stay identical to the path built in SerializeColorConfigs, or the defaults would be
      // written where this method never looks.
      string additionPath = @"\galrotix\Paper2.0\ColorMappings";

      var commonFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

      string path = commonFolder + additionPath;
      if (Directory.Exists(path))
      {
        // The search pattern has no wildcards, so at most the one file named ColorMapping.xml is
        // read.
        foreach (String file in Directory.GetFiles(path, "ColorMapping.xml"))
        {          
          if (File.Exists(file))
          {
            try
            {
              using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
              using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas()))
              {
                DataContractSerializer dcs = new DataContractSerializer(colorConfigs.GetType());
                colorConfigs = (List<ColorConfig>)dcs.ReadObject(reader);
              }
            }
            catch (Exception e)
            {
              // The error is only traced. The method goes on to return the empty list created
              // above, which makes ReloadConfigs rewrite the defaults.
              System.Diagnostics.Trace.TraceError("Error Parsing XML Color Configuration " + file + "\n\n" + e.Message);
            }
          }
        }
      }
        
      return colorConfigs;
    }

    /// <summary>
    /// FileMode.Create truncates any existing file, so the whole mapping list is replaced, not
    /// merged.
    /// </summary>
    public static void SerializeColorConfigs(List<ColorConfig> colorConfigs)
    {
      string additionPath = @"\galrotix\Paper2.0\ColorMappings";

      var commonFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

      string path = commonFolder + additionPath;
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }

      if (Directory.Exists(path))
      {
        FileStream writer = new FileStream(path + @"\ColorMapping.xml", FileMode.Create);
        DataContractSerializer ser = new DataContractSerializer(colorConfigs.GetType());
        ser.WriteObject(writer, colorConfigs);
        writer.Close();
      }
    }

    #endregion
  }

  /// <summary>
  /// The XML element names come from this contract name and namespace, not from the class name.
  /// Changing either would stop existing files from deserializing.
  /// </summary>
  [DataContract(Name = "PenConfig", Namespace = "http://www.galrotix.com")]
  public class ColorConfig
  {
    [DataMember]
    public string Hex { get; set; }

    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// DataContractSerializer does not run constructors, so this one is used only for the defaults
    /// built in code.
    /// </summary>
    public ColorConfig(string hex, string name)
    {
      Hex = hex;
      Name = name;
    }
  }
}
