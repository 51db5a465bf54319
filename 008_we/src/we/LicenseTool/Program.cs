/*
 * Entry point of the license tool. It parses the arguments into a verb, runs the matching action
 * from the other Program parts and prints the result text. It then exits with the action's
 * ExitCodes value as the process exit code. Within the parse callback, each verb with options
 * casts the received instance to that verb's option class.
 */
using System;
using System.Runtime.InteropServices;

namespace we.LicenseTool
{
   using LicProtector;

   using Licensing;

   partial class Program
   {
      [DllImport("kernel32.dll")]
      private static extern int GetConsoleProcessList(int[] buffer, int size);

      static void Main(string[] args)
      {
         var options = new Options();
         // With no arguments the parser is never invoked, because the condition short-circuits.
         // The default hint is shown and the process exits with code 1.
         if (args == null || args.Length == 0 || !CommandLine.Parser.Default.ParseArguments(args, options, (verb, subOptions) =>
         {
            var invokedVerb = verb;
            var invokedVerbInstance = subOptions;
            // When the verb's instance is null its action is skipped, so result stays Success.
            var result = ExitCodes.Success;

            switch (invokedVerb)
            {
               case "activate":
                  if (invokedVerbInstance != null)
                  {
                     // ActivateOptions.Check and CheckOptions.Check must pass before their actions
                     // run; the check verb depends on this because only Check sets the internal
                     // application name.
                     if (((ActivateOptions)invokedVerbInstance).Check())
                     {
                        result = Activate((ActivateOptions)invokedVerbInstance);
                     }
                     else
                     {
                        result = ExitCodes.InvalidArguments;
                     }
                  }

                  break;
               case "checkserial":
                  if (invokedVerbInstance != null)
                  {
                     result = CheckSerial((CheckSerialOptions)invokedVerbInstance);
                  }

                  break;

               case "deactivate":
                  if (invokedVerbInstance != null)
                  {
                     result = Deactivate((DeactivateOptions)invokedVerbInstance);
                  }

                  break;
               case "list":
                  result = List();

                  break;
               case "check":
                  if (invokedVerbInstance != null)
                  {
                     if (((CheckOptions)invokedVerbInstance).Check())
                     {
                        result = Check((CheckOptions)invokedVerbInstance);
                     }
                     else
                     {
                        result = ExitCodes.InvalidArguments;
                     }
                  }

                  break;
               case "view":
                  if (invokedVerbInstance != null)
                  {
                     result = View((ViewOptions)invokedVerbInstance);
                  }

                  break;
               case "version":
                  result = Version();

                  break;
            }

            // The readable text comes from StringMap when the code has an entry; otherwise the
            // enum name is printed.
            if (invokedVerbInstance != null)
            {
               if (StringMap.ExitCodeMap.ContainsKey(result))
               {
                  Console.WriteLine("Result: " + StringMap.ExitCodeMap[result]);
               }
               else
               {
                  Console.WriteLine("Result: " + result);
               }
            }
            else
            {
               // verbs have been called but result is invalid type
               if (string.IsNullOrEmpty(invokedVerb))
               {
                  // no verb at all was called default action
                  Default();
               }
            }

            PressAnyKey();
            // The exit code is the ExitCodes value's integer, after the optional pause so a
            // console window stays readable.
            Environment.Exit((int)result);
         }))
         {
            Default();
            PressAnyKey();

            Environment.Exit(1);
         }
      }

      private static void PressAnyKey()
      {
         // GetConsoleProcessList returns how many processes share this console. A count of 1 means
         // only this process is attached, as when started outside a shell, so the window waits for
         // a key press before closing.
         if (GetConsoleProcessList(new int[2], 2) <= 1)
         {
            Console.Write("Press any key to continue");
            Console.ReadKey();
         }
      }
   }
}
