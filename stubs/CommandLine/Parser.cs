// Stand-in for the Parser of the CommandLine parser library (1.9 API): the first argument names a verb,
// the rest are that verb's options ("-s value", "--snr value" or "--snr=value").
using System;
using System.Linq;
using System.Reflection;
using CommandLine.Text;

namespace CommandLine
{
   public class Parser
   {
      public static Parser Default { get; } = new Parser();

      /// <summary>
      /// Binds the verb's options and hands the verb and its options object to <paramref name="onVerbCommand"/>.
      /// "help [verb]" writes the help verb's text and hands on ("help", null); "--help" writes the usage and
      /// hands on (null, null). Returns false for an unknown verb, an unknown option, a missing value or a
      /// missing required option, after writing what was wrong and the verb's help to the error stream.
      /// </summary>
      public bool ParseArguments(string[] args, object options, Action<string, object> onVerbCommand)
      {
         var type = options.GetType();
         if (args[0] == "help" || args[0] == "--help")
         {
            var attribute = args[0] == "help" ? typeof(HelpVerbOptionAttribute) : typeof(HelpOptionAttribute);
            var method = type.GetMethods().FirstOrDefault(m => m.IsDefined(attribute));
            if (method == null)
               return false;
            var parameters = method.GetParameters().Length == 1 ? new object[] { args.Length > 1 ? args[1] : null } : new object[0];
            Console.WriteLine(method.Invoke(options, parameters));
            onVerbCommand(args[0] == "help" ? "help" : null, null);
            return true;
         }

         var verb = type.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<VerbOptionAttribute>()?.LongName == args[0]);
         if (verb == null)
            return false;
         var verbOptions = Activator.CreateInstance(verb.PropertyType);
         var error = Bind(verbOptions, args.Skip(1).ToArray());
         if (error != null)
         {
            Console.Error.WriteLine(error);
            Console.Error.WriteLine(HelpText.AutoBuild(options, args[0]));
            return false;
         }

         verb.SetValue(options, verbOptions);
         onVerbCommand(args[0], verbOptions);
         return true;
      }

      static string Bind(object verbOptions, string[] args)
      {
         var optionProperties = verbOptions.GetType().GetProperties()
            .Select(p => (Property: p, Option: p.GetCustomAttribute<OptionAttribute>()))
            .Where(o => o.Option != null).ToList();
         var seen = new bool[optionProperties.Count];
         for (int i = 0; i < args.Length; i++)
         {
            var arg = args[i];
            string value = null;
            int index;
            if (arg.StartsWith("--"))
            {
               var name = arg.Substring(2);
               var equals = name.IndexOf('=');
               if (equals >= 0)
               {
                  value = name.Substring(equals + 1);
                  name = name.Substring(0, equals);
               }

               index = optionProperties.FindIndex(o => o.Option.LongName == name);
            }
            else if (arg.Length >= 2 && arg[0] == '-')
            {
               index = optionProperties.FindIndex(o => o.Option.ShortName == arg[1]);
               if (arg.Length > 2)
                  value = arg.Substring(2);
            }
            else
            {
               return $"ERROR: unexpected argument '{arg}'.";
            }

            if (index < 0)
               return $"ERROR: unknown option '{arg}'.";
            if (value == null)
            {
               if (i + 1 >= args.Length)
                  return $"ERROR: option '{arg}' needs a value.";
               value = args[++i];
            }

            optionProperties[index].Property.SetValue(verbOptions, value);
            seen[index] = true;
         }

         var missing = optionProperties.Where((o, i) => o.Option.Required && !seen[i]).ToList();
         return missing.Count == 0 ? null
            : string.Join(Environment.NewLine, missing.Select(o => $"ERROR: required option -{o.Option.ShortName}/--{o.Option.LongName} is missing."));
      }
   }
}
