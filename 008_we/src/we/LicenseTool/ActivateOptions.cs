/*
 * Defines the options for the activate and checkserial verbs, which the CommandLine parser fills
 * from the attributed properties. After parsing, Main calls Check, which prints the first problem
 * it finds and returns false. The serial number is only marked required and is not validated here.
 */
using System;

namespace we.LicenseTool
{
   using System.Net.Mail;

   using CommandLine;


   class ActivateOptions
   {
      [Option('s', "snr", Required = true, HelpText = "Serial number to activate")]
      public string SerialNumber { get; set; }

      [Option('n', "customerName", Required = true, HelpText = "Customer Name")]
      public string CustomerName { get; set; }

      [Option('e', "customerEmail", Required = true, HelpText = "Customer Email Address")]
      public string CustomerEmail { get; set; }

      public bool Check()
      {
         if (string.IsNullOrWhiteSpace(this.CustomerName))
         {
            Console.WriteLine("Invalid argument customerName: cannot be empty");
            return false;
         }

         if (string.IsNullOrWhiteSpace(this.CustomerEmail))
         {
            Console.WriteLine("Invalid argument customerEmail: cannot be empty");
            return false;
         }

         if (!this.IsValidEmail(this.CustomerEmail))
         {
            Console.WriteLine("Invalid argument customerEmail: has to be a valid email address");
            return false;
         }

         return true;
      }

      private bool IsValidEmail(string email)
      {
         try
         {
            var addr = new MailAddress(email);
            return addr.Address == email;
         }
         catch
         {
            return false;
         }
      }
   }


   class CheckSerialOptions
   {
      [Option('s', "snr", Required = true, HelpText = "Serial number to activate")]
      public string SerialNumber { get; set; }
   }
}
