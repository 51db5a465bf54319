// Stand-in for the LicProtector 4.10 licensing component (a COM server and the client of its licence
// server), which cannot be had here. It always refuses: it reads no licence file as valid, knows no serial
// number, and answers every check, activation, deactivation and online check with a refusal status. The
// interop types are compiled into the program that uses them, as the component's embedded interop types
// are (the status enums in LicProtector/LicensingGlobals.cs carry [TypeIdentifier]).
using System;
using System.Collections.Generic;
using System.IO;

namespace LicProtector
{
   /// <summary>The component's interface, with the members the Licensing code calls.</summary>
   public interface ILicProtectorEXE410
   {
      string MainModuleID { get; set; }
      string Projectname { get; }
      bool LockIsError { get; set; }
      bool ShowWAProgressPage { get; set; }
      bool ShowWAResultPage { get; set; }
      bool ShowWAStartPage { get; set; }
      bool CheckSysdateChanged { get; set; }
      bool UseMAPI { get; set; }
      bool UseLocalIEProxy { get; set; }
      int SecurityLevel { get; set; }

      LPStatusEXE410 Prepare(string licenseFile, string readKey);
      LPStatusEXE410 PrepareAdvanced(string licenseFile, string readKey);
      LPStatusEXE410 PrepareForce(string licenseFile, string readKey);
      LPStatusEXE410 PrepareAndCheck(string licenseFile, string readKey, string module, string userName, bool addUser, bool showDialog, ref string details);
      LPStatusEXE410 Validate(string module, string userName, bool addUser);
      LPStatusEXE410 ValidateEx(string module, string userName, bool addUser, ref string details);
      LPStatusEXE410 ApplyActivationKey(string key);
      LPStatusEXE410 WebRegisterExt(string webServiceUrl, string module, string serial, string email, bool showDialogs, string user, string password, bool lockOnly);
      LPStatusEXE410 DeactivateModule(string webServiceUrl, string module, string serial, bool showDialogs, string user, string password);
      LPStatusEXE410 CheckModuleSubscription(string webServiceUrl, string module, string serial, bool showDialogs, bool lockOnly, string user, string password, bool renew);
      LPStatusEXE410 SetRegisterLicTransfer(bool enable, string user, string password);
      int GetWebActivation(string module);
      int GetVerificationOfModule(string module);
      string GetSerial(string module);
      string GetVal(string module, string key);
      void SetVal(string module, string key, string value);
      string GetModuleList(bool withNames, bool onlyActivated);
      bool GetKeyIsSerial(string key);
      string GetKeyModule(string key);
      string GetActionsOfLastPrepareAndCheck();
      string GetInstCode(LPCopyProtectEXE410 copyProtection);
      void SetRegisterSerialNo(string serial, bool readOnly);
      void SetRegisterLanguages(string languages);
      void SetRegisterSettings(string image, bool showBuy, bool showActivation, string company, string product, bool showMail, bool showFax,
         string mailTo, string fax, bool showWeb, string webMail, bool showPrint, string printMail, string text, int days, string buyUrl,
         string supportUrl, string background, int layout, int color, string contactMail, bool showPhone);
      void SetEasyGoProperty(string name, string module, string value);
      void SetCustomText(string language, int id, string text);
      void SetLanguage(string language);
      void ResetLocalRunNo(int count);
      void ShowLicViewer();
      void Quit();
   }

   /// <summary>The component's coclass interface, as its interop types name it.</summary>
   public interface LicProtectorEXE410 : ILicProtectorEXE410
   {
   }

   /// <summary>The refusing stand-in of the component.</summary>
   public class LicProtectorEXE410Class : LicProtectorEXE410
   {
      readonly Dictionary<string, string> _values = new Dictionary<string, string>();
      string _licenseFile;
      LPStatusEXE410 _status = LPStatusEXE410.lpNoLicFileAccess;

      public string MainModuleID { get; set; } = "";
      public string Projectname => "";
      public bool LockIsError { get; set; }
      public bool ShowWAProgressPage { get; set; }
      public bool ShowWAResultPage { get; set; }
      public bool ShowWAStartPage { get; set; }
      public bool CheckSysdateChanged { get; set; }
      public bool UseMAPI { get; set; }
      public bool UseLocalIEProxy { get; set; }
      public int SecurityLevel { get; set; }

      /// <summary>
      /// A file that cannot be read gives lpNoLicFileAccess; any other is not accepted (lpInvalidLicFile),
      /// since the stand-in reads no licence file as valid. Every later check answers with this refusal.
      /// </summary>
      public LPStatusEXE410 Prepare(string licenseFile, string readKey)
      {
         _licenseFile = licenseFile;
         try
         {
            File.ReadAllBytes(licenseFile);
            _status = LPStatusEXE410.lpInvalidLicFile;
         }
         catch (Exception)
         {
            _status = LPStatusEXE410.lpNoLicFileAccess;
         }

         return _status;
      }

      public LPStatusEXE410 PrepareAdvanced(string licenseFile, string readKey) => Prepare(licenseFile, readKey);
      public LPStatusEXE410 PrepareForce(string licenseFile, string readKey) => Prepare(licenseFile, readKey);

      public LPStatusEXE410 PrepareAndCheck(string licenseFile, string readKey, string module, string userName, bool addUser, bool showDialog, ref string details)
      {
         details = "";
         return Prepare(licenseFile, readKey);
      }

      public LPStatusEXE410 Validate(string module, string userName, bool addUser) => _status;

      public LPStatusEXE410 ValidateEx(string module, string userName, bool addUser, ref string details)
      {
         details = "";
         return _status;
      }

      public LPStatusEXE410 ApplyActivationKey(string key) => _status;
      public LPStatusEXE410 WebRegisterExt(string webServiceUrl, string module, string serial, string email, bool showDialogs, string user, string password, bool lockOnly) => _status;
      public LPStatusEXE410 DeactivateModule(string webServiceUrl, string module, string serial, bool showDialogs, string user, string password) => _status;
      public LPStatusEXE410 CheckModuleSubscription(string webServiceUrl, string module, string serial, bool showDialogs, bool lockOnly, string user, string password, bool renew) => _status;
      public LPStatusEXE410 SetRegisterLicTransfer(bool enable, string user, string password) => LPStatusEXE410.lpNotImplemented;

      /// <summary>-1: the module is not in an accepted licence file (there is none).</summary>
      public int GetWebActivation(string module) => -1;
      public int GetVerificationOfModule(string module) => 0;
      public string GetSerial(string module) => "";

      public string GetVal(string module, string key) => _values.TryGetValue(module + "/" + key, out var value) ? value : null;
      public void SetVal(string module, string key, string value) => _values[module + "/" + key] = value;

      public string GetModuleList(bool withNames, bool onlyActivated) => "";
      public bool GetKeyIsSerial(string key) => false;
      public string GetKeyModule(string key) => "";
      public string GetActionsOfLastPrepareAndCheck() => "";

      /// <summary>The installation code of this machine: the kind of code and the host name.</summary>
      public string GetInstCode(LPCopyProtectEXE410 copyProtection) => $"{copyProtection}:{Environment.MachineName}";

      public void SetRegisterSerialNo(string serial, bool readOnly) { }
      public void SetRegisterLanguages(string languages) { }
      public void SetRegisterSettings(string image, bool showBuy, bool showActivation, string company, string product, bool showMail, bool showFax,
         string mailTo, string fax, bool showWeb, string webMail, bool showPrint, string printMail, string text, int days, string buyUrl,
         string supportUrl, string background, int layout, int color, string contactMail, bool showPhone) { }
      public void SetEasyGoProperty(string name, string module, string value) { }
      public void SetCustomText(string language, int id, string text) { }
      public void SetLanguage(string language) { }
      public void ResetLocalRunNo(int count) { }

      /// <summary>The licence viewer: shows the prepared file and what the stand-in answered for it.</summary>
      public void ShowLicViewer() => Console.WriteLine($"Licence file {_licenseFile}: {_status}");

      public void Quit() => _values.Clear();
   }
}
