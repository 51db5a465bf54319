// Stand-in for the help text classes of the CommandLine parser library (1.9 API): a heading, a copyright
// line, lines before the options, and one entry per verb or option read from the attributes.
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
   public class HelpText
   {
      readonly StringBuilder _preOptions = new StringBuilder();
      readonly StringBuilder _options = new StringBuilder();

      public string Heading { get; set; }
      public string Copyright { get; set; }
      public bool AdditionalNewLineAfterOption { get; set; }
      public bool AddDashesToOption { get; set; } = true;

      /// <summary>
      /// Help for one verb of <paramref name="options"/>: the entry assembly's title and version, its copyright
      /// and the verb's options. An unknown verb gives the heading only.
      /// </summary>
      public static HelpText AutoBuild(object options, string verb)
      {
         var assembly = Assembly.GetEntryAssembly();
         var help = new HelpText
         {
            Heading = new HeadingInfo(assembly?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title, assembly?.GetName().Version.ToString()),
            Copyright = CopyrightInfo.Default,
            AdditionalNewLineAfterOption = true
         };
         var property = options.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<VerbOptionAttribute>()?.LongName == verb);
         if (property != null)
            help.AddOptions(property.GetValue(options) ?? Activator.CreateInstance(property.PropertyType));
         return help;
      }

      public void AddPreOptionsLine(string text) => _preOptions.AppendLine(text);

      /// <summary>Adds an entry for each verb and option that <paramref name="options"/> declares.</summary>
      public void AddOptions(object options)
      {
         foreach (var property in options.GetType().GetProperties())
         {
            var verb = property.GetCustomAttribute<VerbOptionAttribute>();
            var option = property.GetCustomAttribute<OptionAttribute>();
            if (verb != null)
               AddOption(verb.LongName, verb.HelpText);
            else if (option != null)
               AddOption($"-{option.ShortName}, --{option.LongName}", (option.Required ? "Required. " : "") + option.HelpText);
         }
      }

      void AddOption(string name, string text)
      {
         _options.AppendLine($"  {name,-24} {text}");
         if (AdditionalNewLineAfterOption)
            _options.AppendLine();
      }

      public override string ToString()
      {
         var text = new StringBuilder();
         if (!string.IsNullOrEmpty(Heading))
            text.AppendLine(Heading);
         if (!string.IsNullOrEmpty(Copyright))
            text.AppendLine(Copyright);
         text.AppendLine().Append(_preOptions).AppendLine().Append(_options);
         return text.ToString();
      }

      public static implicit operator string(HelpText help) => help.ToString();
   }

   public class HeadingInfo
   {
      readonly string _text;

      public HeadingInfo(string programName, string version) { _text = $"{programName} {version}".Trim(); }

      public override string ToString() => _text;

      public static implicit operator string(HeadingInfo heading) => heading.ToString();
   }

   public class CopyrightInfo
   {
      readonly string _text;

      CopyrightInfo(string text) { _text = text; }

      /// <summary>The copyright line of the entry assembly ([AssemblyCopyright]).</summary>
      public static CopyrightInfo Default =>
         new CopyrightInfo(Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright);

      public override string ToString() => _text;

      public static implicit operator string(CopyrightInfo copyright) => copyright.ToString();
   }
}
