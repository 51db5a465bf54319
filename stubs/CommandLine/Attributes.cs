// Stand-in for the attributes of the CommandLine parser library (1.9 API): a verb, an option of a verb,
// and the methods that give the general help and the help of one verb.
using System;

namespace CommandLine
{
   [AttributeUsage(AttributeTargets.Property)]
   public class OptionAttribute : Attribute
   {
      public OptionAttribute(char shortName, string longName)
      {
         ShortName = shortName;
         LongName = longName;
      }

      public char ShortName { get; }
      public string LongName { get; }
      public bool Required { get; set; }
      public string HelpText { get; set; }
   }

   [AttributeUsage(AttributeTargets.Property)]
   public class VerbOptionAttribute : Attribute
   {
      public VerbOptionAttribute(string longName) { LongName = longName; }

      public string LongName { get; }
      public string HelpText { get; set; }
   }

   /// <summary>Marks the method that returns the general usage text ("--help").</summary>
   [AttributeUsage(AttributeTargets.Method)]
   public class HelpOptionAttribute : Attribute
   {
   }

   /// <summary>Marks the method that returns the help of a verb ("help [verb]").</summary>
   [AttributeUsage(AttributeTargets.Method)]
   public class HelpVerbOptionAttribute : Attribute
   {
   }
}
