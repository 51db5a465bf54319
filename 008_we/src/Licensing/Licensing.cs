/*
 * Wraps a license file handled by the LicProtector library. It finds the file, checks the main
 * module with or without dialogs, activates and deactivates modules online, verifies a
 * subscription online and lists the modules the file holds. Each operation creates a fresh license
 * object and waits on a machine-wide named mutex derived from the read key, so that processes
 * sharing the file take turns. It then works on the file and, in a finally block, calls Quit and
 * releases the mutex. Initialize has to run first, because every operation reads the path it
 * stores in _licenseFile. SimpleAppLicense binds one application to one main module and one
 * license file name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using LicProtector;


namespace Licensing
{
	/// <summary>
	/// Base for one license project. Subclasses supply the file lookup and the two check variants,
	/// and this class does the locked work on the file.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = false, Feature = "preset(normal)")]
	abstract class LicenseProjectBase : IDisposable
	{
		/// <summary>
		/// Markers looked for in the action log of the last PrepareAndCheck. Finding either one
		/// makes CheckLicenseDefault save the customer name and email into the local settings.
		/// </summary>
		private const string UserActivationIndicator = "U";
		private const string AutomaticActivationIndicator = "A";

		/// <summary>
		/// Named mutex with the Global prefix, so it spans sessions. Every method that opens the
		/// license file waits on it first and releases it in finally only if it was acquired.
		/// </summary>
		Mutex _licenseFileMutex;
		protected string _readKey;
		protected string _licenseFile;

		/// <summary>
		/// Written directly as an out argument by CheckLicense and CheckLicenseNoGui.
		/// </summary>
		bool _mainModuleIsDemo;

		/// <summary>
		/// Module that last passed a check. OpenLicenseDialog switches the viewer to it when the
		/// file names a different main module.
		/// </summary>
		string _activatedMainModule;

		/// <summary>
		/// Filled lazily by ParseAvailableModules on the first read of AvailableModules. It becomes
		/// an empty dictionary, not null, when the file cannot be prepared.
		/// </summary>
		private Dictionary<string, string> _availableModules;

		protected string _licenseDialogImage;

		bool _isInitialized;

		/// <summary>
		/// These start empty so the properties return no null before a check. The check methods
		/// write these fields through out arguments, so the setters' whitespace filter does not
		/// apply on those paths.
		/// </summary>
		private string _mainModuleSerial = "";
		private string _mainModuleCustomerName = "";
		private string _mainModuleCustomerEmail = "";

		internal abstract string Name { get; }

		protected abstract bool TryFindLicenseFile(out string licenseFile);

		public abstract bool CanHandleApplication(GalroTixApplications application);

		/// <summary>
		/// Check that may show library dialogs. The out values end up in the fields behind the
		/// MainModule properties.
		/// </summary>
		protected abstract bool CheckLicense(GalroTixApplications application, out bool isDemo,out string serialNumber, out string customerName, out string customerEmail);

		/// <summary>
		/// Check without dialogs. When demoIsFailure is true, a demo license counts as invalid.
		/// </summary>
		protected abstract bool CheckLicenseHidden(GalroTixApplications application, out bool isDemo, out string serialNumber, out string customerName, out string customerEmail, bool demoIsFailure);

		public bool IsGuiEnabled { get; set; } = true;

		/// <summary>
		/// Full control is granted to the world SID so that processes running under other accounts
		/// can open the same global mutex. Projects built with the same read key hash to the same
		/// mutex name and share one lock.
		/// </summary>
		public LicenseProjectBase(string readKey, GalroTixConfig config)
		{
			Config = config;
			_readKey = readKey;

			var everyoneSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
			var rule = new MutexAccessRule(everyoneSID, MutexRights.FullControl, AccessControlType.Allow);
			var securitySettings = new MutexSecurity();
			securitySettings.AddAccessRule(rule);

			_licenseFileMutex = new Mutex(false, @"Global\galrotix" + readKey.GetHashCode(), out var wasCreated, securitySettings);
			_licenseDialogImage = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Resources\galrotix.jpg";
		}

		public string LicenseFile => _licenseFile;

		public string MainModuleSerialnumber => _mainModuleSerial;

		public bool MainModuleIsDemo => _mainModuleIsDemo;

		public string MainModuleCustomerName
		{
			get { return _mainModuleCustomerName; }
			// Blank or whitespace values are ignored, so an earlier name survives.
			protected set { if(!string.IsNullOrWhiteSpace(value)) _mainModuleCustomerName = value; }
		}

		public string MainModuleCustomerEmail
		{
			get { return _mainModuleCustomerEmail; }
			protected set { if (!string.IsNullOrWhiteSpace(value)) _mainModuleCustomerEmail = value; }
		}

		public string ActivatedMainModule
		{
			get { return _activatedMainModule; }
			protected set { _activatedMainModule = value; }
		}

		internal Dictionary<string, string> AvailableModules
		{
			get
			{
				// The module list is parsed once, on the first read, and the result is cached from
				// then on.
				if (_availableModules == null)
					ParseAvailableModules();
				return _availableModules;
			}
		}

		protected GalroTixConfig Config { get; private set; }

		/// <summary>
		/// Opens the library's license viewer for the file. Every exception, including a failed
		/// lock, is caught and reported in a message box instead of being thrown.
		/// </summary>
		public virtual void OpenLicenseDialog()
		{
			var lic = GalroTixLicense.CreateLicProtectorEXE410();
			var hasLocked = false;
			try
			{
				Trace.WriteLine("Checking license file " + _licenseFile + ". Entering mutex session and (potentially) waiting for other processes to finish their license check.");
				try
				{
					// WaitOne without a timeout blocks until the mutex is free. An
					// AbandonedMutexException still hands over ownership, which is why the catch
					// sets hasLocked so that finally releases the mutex.
					hasLocked = _licenseFileMutex.WaitOne();
					if(!hasLocked)
						throw new TimeoutException("Could not acquire lock to license file");
				}
				catch (AbandonedMutexException ex)
				{
					Trace.TraceWarning("OpenLD: Mutex " + _licenseFileMutex + " was abandoned! Continue anyways.");
					hasLocked = true;
				}

				Trace.WriteLine("Mutex is free");
				lic.Prepare(_licenseFile, _readKey);
				// Only overrides the file's main module when a module has already passed a check
				// in this instance.
				if(ActivatedMainModule != null && lic.MainModuleID != ActivatedMainModule)
				{
					lic.MainModuleID = ActivatedMainModule;
				}
				lic.ShowLicViewer();
			}
			catch (Exception e)
			{
				Trace.WriteLine("Opening License Viewer failed: " + e);
				ShowMessageBox("The license dialog could not be opened.", "Opening license dialog failed.", 
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
			finally
			{
				Trace.WriteLine("Check done, releasing mutex.");
				// Quit runs even when Prepare or the viewer threw. The mutex is released only if
				// it was actually acquired.
				lic.Quit();

				if (hasLocked)
					_licenseFileMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Initialize the license file project. Returns true when a license file was found and the init was
		/// successful
		/// </summary>
		/// <returns></returns>
		public bool Initialize()
		{
			// Once initialized, it only re-checks that the stored file still exists and does not
			// search again.
			if(_isInitialized)
				return !string.IsNullOrWhiteSpace(_licenseFile) && File.Exists(_licenseFile);

			// The subclass writes the found path, or its failure value, straight into
			// _licenseFile.
			return TryFindLicenseFile(out _licenseFile);
		}

		public bool CheckLicense(GalroTixApplications application)
		{
			return CheckLicense(application, out _mainModuleIsDemo, out _mainModuleSerial, out _mainModuleCustomerName, out _mainModuleCustomerEmail);
		}

		public bool CheckLicenseNoGui(GalroTixApplications application, bool demoIsFailure)
		{
			return CheckLicenseHidden(application, out _mainModuleIsDemo, out _mainModuleSerial, out _mainModuleCustomerName, out _mainModuleCustomerEmail, demoIsFailure);
		}

		/// <summary>
		/// Activates a module with a serial number without showing the activation pages and returns
		/// the last library status. A tampered file or a missing license can still lead on to
		/// registration when the module's verification value is 2 (onlyExtendDemo). In that case
		/// validation and the web activation test are skipped.
		/// </summary>
		public LPStatusEXE410 ActivateLicenseNoGui(string module, string serialNumber, string customerName, string customerEmail)
		{
			bool onlyExtendDemo = false;
			var lic = GalroTixLicense.CreateLicProtectorEXE410();
			var hasLocked = false;
			try
			{
				Trace.WriteLine("Checking license file " + _licenseFile + ". Entering mutex session and (potentially) waiting for other processes to finish their license check.");
				try
				{
					hasLocked = _licenseFileMutex.WaitOne();
					if (!hasLocked)
						throw new TimeoutException("Could not acquire lock to license file");
				}
				catch (AbandonedMutexException ex)
				{
					Trace.TraceWarning("OpenLD: Mutex " + _licenseFileMutex + " was abandoned! Continue anyways.");
					hasLocked = true;
				}

				lic.LockIsError = true;
				var prepRes = lic.PrepareAdvanced(_licenseFile, _readKey);
				// A tampered file is retried with PrepareForce. The method goes on only if that
				// passes and the module's verification value is 2; otherwise it returns the force
				// result.
				if (prepRes == LPStatusEXE410.lpLicTampered)
				{
					var fRes = lic.PrepareForce(_licenseFile, _readKey);
					if (fRes == LPStatusEXE410.lpLicencePassed && lic.GetVerificationOfModule(module) == 2)
					{
						onlyExtendDemo = true;
					}
					else
					{
						return fRes;
					}
				}
				else if (prepRes != LPStatusEXE410.lpLicencePassed)
				{
					return prepRes;
				}

				if (!onlyExtendDemo)
				{
					string outD = "";
					// Tampered or no license continues only for verification value 2. A module
					// that already passes shows a message and returns that status. Any other
					// status falls through to the web activation test.
					var checkRes = lic.ValidateEx(module, "", true, ref outD);
					if (checkRes == LPStatusEXE410.lpLicTampered || checkRes == LPStatusEXE410.lpNoLic)
					{
						if (lic.GetVerificationOfModule(module) == 2)
						{
							onlyExtendDemo = true;
						}
						else
						{
							return checkRes;
						}
					}
					else if (checkRes == LPStatusEXE410.lpLicencePassed)
					{
						ShowMessageBox("License for " + Name + " " + module + " is already activated", "License Activation",
							MessageBoxButton.OK, MessageBoxImage.Information);
						return checkRes;
					}

					if (!onlyExtendDemo)
					{
						// A web activation value of 2 returns the validation status without
						// activating, and -1 maps to module not found. Any other value goes on to
						// apply the key.
						var res = lic.GetWebActivation(module);

						if (res == 2)
						{
							return checkRes;
						}

						if (res == -1)
						{
							return LPStatusEXE410.lpModuleNotFound;
						}
					}
				}

				// Name and email are stored under RNM and REM, the same fields that the check
				// methods read back. The start, progress and result pages are turned off because
				// this path has no wizard.
				lic.MainModuleID = module;
				lic.SetVal(module, "RNM", customerName);
				lic.SetVal(module, "REM", customerEmail);
				lic.ShowWAProgressPage = false;
				lic.ShowWAResultPage = false;
				lic.ShowWAStartPage = false;

				lic.SetRegisterSerialNo(serialNumber, false);
				var actRes = lic.ApplyActivationKey(serialNumber);
				// A passed or already-used key goes on to web registration when the web activation
				// value is 1 or 3, or when extending a demo. Otherwise the key's own status is
				// returned.
				switch (actRes)
				{
					case LPStatusEXE410.lpLicencePassed:
					case LPStatusEXE410.lpKeyAlreadyUsed:
						{
							var webRes = lic.GetWebActivation(module);

							if (webRes == 1 || webRes == 3 
							    || onlyExtendDemo)
							{
								LPStatusEXE410 result;
								// Up to five attempts are made. Each webservice error shows a
								// message, whose count starts at 4, and waits one second. If all
								// five fail, tries reaches 0 and the last webservice error is
								// returned.
								int tries = 5;
								do
								{
									result = lic.WebRegisterExt("", module, serialNumber, customerEmail, true,
										"default", "<activation-service-password>", false);
									tries--;

									if (result == LPStatusEXE410.lpWebserviceError)
									{
										ShowMessageBox($"Failed to connect to activation server. Retrying ({tries})...", "License Activation",
											MessageBoxButton.OK, MessageBoxImage.Information);
										Thread.Sleep(1000); //Wait one second
									}
								} while (result == LPStatusEXE410.lpWebserviceError && tries > 0);

								// The local run number is reset only when the file was tampered at
								// the start and registration then passed.
								if (prepRes == LPStatusEXE410.lpLicTampered && result == LPStatusEXE410.lpLicencePassed)
								{
									lic.ResetLocalRunNo(0);
								}

								return result;
							}
							else
							{
								return actRes;
							}
						}
					default:
						return actRes;
				}
			}
			finally
			{
				Trace.WriteLine("Check done, releasing mutex.");

				if (hasLocked)
					_licenseFileMutex.ReleaseMutex();

				lic.Quit();
			}
		}

		/// <summary>
		/// Deactivates a module online and returns the serial it used. Force-prepare must pass and
		/// the web activation value must be 2, otherwise entry not found is returned. An empty
		/// serial gives module not found. It uses the same five-attempt retry as activation.
		/// </summary>
		public LPStatusEXE410 DeactivateLicenseNoGui(string module, out string serial)
		{
			serial = "";

			var lic = GalroTixLicense.CreateLicProtectorEXE410();
			var hasLocked = false;
			try
			{
				Trace.WriteLine("Checking license file " + _licenseFile + ". Entering mutex session and (potentially) waiting for other processes to finish their license check.");
				try
				{
					hasLocked = _licenseFileMutex.WaitOne();
					if (!hasLocked)
						throw new TimeoutException("Could not acquire lock to license file");
				}
				catch (AbandonedMutexException ex)
				{
					Trace.TraceWarning("OpenLD: Mutex " + _licenseFileMutex + " was abandoned! Continue anyways.");
					hasLocked = true;
				}

				var prepRes = lic.PrepareForce(_licenseFile, _readKey);
				if (prepRes != LPStatusEXE410.lpLicencePassed)
					return prepRes;

				var wRes = lic.GetWebActivation(module);
				if (wRes != 2)
					return LPStatusEXE410.lpEntryNotFound;

				lic.ShowWAProgressPage = false;
				lic.ShowWAResultPage = false;
				lic.ShowWAStartPage = false;
				serial = lic.GetSerial(module);
				if (String.IsNullOrEmpty(serial))
					return LPStatusEXE410.lpModuleNotFound;

				int tries = 5;
				LPStatusEXE410 result;
				do
				{
					// Only deactivate a product licence - the product remains activated
					result = lic.DeactivateModule("", module, serial, true, "default", "<activation-service-password>");
					tries--;
					if (result == LPStatusEXE410.lpWebserviceError)
					{
						ShowMessageBox($"Failed to connect to activation server. Retrying ({tries})...", "License Activation",
							MessageBoxButton.OK, MessageBoxImage.Information);
						Thread.Sleep(1000); //Wait one second
					}
				} while (result == LPStatusEXE410.lpWebserviceError && tries > 0);

				return result;
			}
			finally
			{
				Trace.WriteLine("Check done, releasing mutex.");

				if (hasLocked)
					_licenseFileMutex.ReleaseMutex();

				lic.Quit();
			}
		}

		/// <summary>
		/// Discards every out value and keeps only the validity result.
		/// </summary>
		protected bool CheckLicenseModuleNoGui(string module, bool demoIsFailure)
		{
			return CheckLicenseModuleNoGui(module, out _, out _, out _, out _, demoIsFailure);
		}

		/// <summary>
		/// Validates a module without dialogs after PrepareForce. If preparing fails, every out
		/// value stays empty or false and the result is false. A valid result, including an
		/// accepted demo, records the module as the activated main module.
		/// </summary>
		protected bool CheckLicenseModuleNoGui(string module, out string serialNumber, out bool isDemo, out string customerName, out string customerEmail, bool demoIsFailure)
		{
			bool licenseValid = false;
			serialNumber = "";
			customerEmail = "";
			customerName = "";
			isDemo = false;
			var lic = GalroTixLicense.CreateLicProtectorEXE410();
			var hasLocked = false;
			try
			{
				Trace.TraceInformation("Licensing::CheckModule {1}: Checking license file {0}. Entering mutex session and (potentially) waiting for other processes to finish their license check.", _licenseFile, module);
				try
				{
					hasLocked = _licenseFileMutex.WaitOne();
					if (!hasLocked)
						throw new TimeoutException("Could not acquire lock to license file");
				}
				catch (AbandonedMutexException ex)
				{
					Trace.TraceWarning("Licensing::CheckModule {1}: Mutex {0} was abandoned! Continue anyways.", _licenseFileMutex, module);
					hasLocked = true;
				}

				Trace.TraceInformation("Licensing::CheckModule: Mutex is free");

				if(lic.PrepareForce(_licenseFile, _readKey) == LPStatusEXE410.lpLicencePassed)
				{
					lic.LockIsError  = true;
					if (lic.MainModuleID != module)
						lic.MainModuleID = module;

					var res = lic.Validate(module, "", true);
					// Serial, name and email are read whatever the validation result was. Missing
					// values become empty strings.
					serialNumber = lic.GetSerial(module);
					customerName = lic.GetVal(module, "RNM") ?? "";
					customerEmail = lic.GetVal(module, "REM") ?? "";
					switch (res)
					{
						case LPStatusEXE410.lpLicencePassed:
							licenseValid = true;
							break;
						// A demo counts as valid unless demoIsFailure is set, and isDemo is
						// reported either way.
						case LPStatusEXE410.lpLicenceDemoMode:
							licenseValid = !demoIsFailure;
							isDemo = true;
							break;
						default:
							Trace.TraceWarning("Licensing::CheckModule: Result = {0}", res);
							licenseValid = false;
							break;
					}

					if(licenseValid)
						_activatedMainModule = module;
				}
			}
			finally
			{
				Trace.TraceInformation("Licensing::CheckModule: Releasing mutex.");
				lic.Quit();

				if (hasLocked)
					_licenseFileMutex.ReleaseMutex();
			}

			Trace.TraceInformation("Licensing::CheckModule {1}: {0}", licenseValid ? "positive" : "negative", module);
			return licenseValid;
		}

		/// <summary>
		/// Interactive check. It sets up the registration dialog, prepares the file, fills in a
		/// missing name and email from the saved settings, runs PrepareAndCheck and saves name and
		/// email when the action log shows an activation. Any exception shows a message box and
		/// gives false.
		/// </summary>
		protected bool CheckLicenseDefault(string module, string displayProductName, out string serialNumber, out bool isDemo, out string customerName, out string customerEmail)
		{
			isDemo = false;
			serialNumber = "";
			customerName = "";
			customerEmail = "";

			bool licenseValid = false;
			var lic = GalroTixLicense.CreateLicProtectorEXE410();
			var hasLocked = false;
			try
			{
				Trace.TraceInformation("Licensing: Checking license file {0}. Entering mutex session and (potentially) waiting for other processes to finish their license check.", _licenseFile);
				try
				{
					hasLocked = _licenseFileMutex.WaitOne();
					if (!hasLocked)
						throw new TimeoutException("Could not acquire lock to license file");
				}
				catch (AbandonedMutexException ex)
				{
					Trace.TraceWarning("Licensing: Mutex {0} was abandoned! Continue anyways.", _licenseFileMutex);
					hasLocked = true;
				}

				Trace.TraceInformation("Licensing: Mutex is free");

				// Language key "2" is the one under which ChangeLicenseText registers the English
				// texts. German uses "1".
				lic.SetRegisterLanguages("2");
				lic.CheckSysdateChanged = true;

				// Enable activation via mail program.
				lic.UseMAPI = true;

				var result = lic.SetRegisterLicTransfer(true, "default", "<activation-service-password>");

				// Custom texts are set before the dialog settings and before preparing, so the
				// pages shown by PrepareAndCheck use them.
				ChangeLicenseText(lic);

				var backgroundFile = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Resources\license-background.png";

				lic.SetRegisterSettings(_licenseDialogImage, true, true, "Jalnezo", displayProductName
					, true, false
					, "support@vendor.example", ""
					, true
					, "support@vendor.example", false, "support@vendor.example"
					, "Your registration information is sent to our Activation Center. Please allow 1 to 2 business days to send an unlock key."
					, 0
					, "http://vendor.example/buy?" + WebUtility.HtmlEncode(displayProductName)
					, "http://support.vendor.example"
					, backgroundFile, 1, 0
					, "support@vendor.example", false);

				lic.SetEasyGoProperty("ActionAfterSuccess", "", "1");

				// A stage 1 failure is only traced. Stage 2 decides validity.
				result = lic.Prepare(_licenseFile, _readKey);
				if (result != LPStatusEXE410.lpLicencePassed)
				{
					Trace.TraceWarning("Licensing: Stage 1 result = {0}", result);
				}

				if (lic.MainModuleID != module)
					lic.MainModuleID = module;

				lic.LockIsError = true;

				// We store name and email not only in the LicenseFile but also in our settings, so if the LicenseFile
				// is removed, we can reuse e.g. demo information without entering our name and email again
				var settings = LicenseSettings.Load();
				// Saved values seed the module only when it has no RNM value yet. Empty saved name
				// or email is skipped.
				if (lic.GetVal(module, "RNM") == null)
				{
					if(settings.Name != "")
						lic.SetVal(module, "RNM", settings.Name);
					if (settings.Email != "")
						lic.SetVal(module, "REM", settings.Email);
				}

				string dString ="";
				// Only this result decides validity. For example, a failing stage 1 followed by a
				// passing stage 2 still yields true.
				result = lic.PrepareAndCheck(_licenseFile, _readKey, module, "", true, false, ref dString);
				if (result != LPStatusEXE410.lpLicencePassed)
				{
					Trace.TraceWarning("Licensing: Stage 2 result = {0}", result);
				}
				customerName = lic.GetVal(module, "RNM") ?? "";
				customerEmail = lic.GetVal(module, "REM") ?? "";

				var log = lic.GetActionsOfLastPrepareAndCheck();
				if (log != null)
				{
					// U = user activation, A= automatic activation
					if (log.Contains(UserActivationIndicator) || log.Contains(AutomaticActivationIndicator))
					{
						if(customerName != "")
							settings.Name = customerName;
						if (customerEmail != "")
							settings.Email = customerEmail;
						settings.Save();
					}
				}

				// The serial is read even when the check failed. A null serial becomes an empty
				// string.
				serialNumber = lic.GetSerial(module) ?? "";
				if (result == LPStatusEXE410.lpLicencePassed)
				{
					licenseValid = true;

					_activatedMainModule = module;

					// The demo flag comes from a second validation that runs only when stage 2
					// passed. Otherwise isDemo stays false.
					isDemo = lic.ValidateEx(module, "", false, ref dString) == LPStatusEXE410.lpLicenceDemoMode;
					if(isDemo)
						Trace.TraceInformation("Licensing: Is in trial mode");
				}
			}
			catch (Exception e)
			{
				Trace.TraceError("Licensing: Exception while checking license {0}", e);
				ShowMessageBox("Error validating licence: " + e.Message, displayProductName, MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
			finally
			{
				Trace.TraceInformation("Licensing: Releasing mutex.");
				lic.Quit();

				if (hasLocked)
					_licenseFileMutex.ReleaseMutex();
			}

			Trace.TraceInformation("Licensing: Check was {0}", licenseValid ? "positive" : "negative");

			return licenseValid;
		}

		/// <summary>
		/// A new thread keeps the blocking mutex wait and the web call off the caller's thread. The
		/// task completes with whatever VerifyLicenseOnline returns.
		/// </summary>
		public Task<bool> VerifyLicenseOnlineAsync()
		{
			var tcs = new TaskCompletionSource<bool>();
			var thread = new Thread(() =>
			{
				tcs.SetResult(VerifyLicenseOnline());
			});
			thread.Start();

			return tcs.Task;
		}

		/// <summary>
		/// Checks the file's own main module online. Returns false when force-prepare or local
		/// validation does not pass.
		/// </summary>
		bool VerifyLicenseOnline()
		{
			var lic = GalroTixLicense.CreateLicProtectorEXE410();
			bool hasLocked = false;
			try
			{
				Trace.WriteLine($"Checking license file {_licenseFile}. " +
				                $"Entering mutex session and (potentially) waiting for other processes to finish their license check.");
				try
				{
					hasLocked = _licenseFileMutex.WaitOne();
					if (!hasLocked)
						throw new TimeoutException("Could not acquire lock to license file");
				}
				catch (AbandonedMutexException ex)
				{
					Trace.TraceWarning($"OpenLD: Mutex {_licenseFileMutex} was abandoned! Continue anyways.");
					hasLocked = true;
				}

				Trace.WriteLine("Mutex is free");
				var result = lic.PrepareForce(_licenseFile, _readKey);
				if (result == LPStatusEXE410.lpLicencePassed)
				{
					lic.LockIsError = true;

					var res = lic.Validate(lic.MainModuleID, "", true);
					if (res == LPStatusEXE410.lpLicencePassed)
					{
						return VerifyLicenseOnline(lic);
					}

					Trace.TraceWarning($"Verification of license not possible because of {res}");
					return false;
				}

				Trace.TraceWarning($"Verification of license not possible because of {result}");
				return false;
			}
			finally
			{
				Trace.WriteLine("Check done, releasing mutex.");
				lic.Quit();

				if (hasLocked)
					_licenseFileMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Only a definite negative answer returns false. Passed, webservice errors, unhandled
		/// errors and COM exceptions all count as verified; for example, an unreachable server
		/// gives lpWebserviceError and therefore true.
		/// </summary>
		bool VerifyLicenseOnline(LicProtectorEXE410 lic)
		{
			var serial = lic.GetSerial(lic.MainModuleID);
			Trace.TraceInformation($"Verify license online ({lic.Projectname} {lic.MainModuleID})");
			lic.ShowWAStartPage = lic.ShowWAResultPage = lic.ShowWAProgressPage = false;
			try
			{
				var result = lic.CheckModuleSubscription("", lic.MainModuleID, serial, true, false, "", "", false);
				Trace.TraceInformation($"Verify license online result: {result}");
				switch (result)
				{
					case LPStatusEXE410.lpLicencePassed:
					case LPStatusEXE410.lpWebserviceError:
					case LPStatusEXE410.lpUnhandledError:
						return true;
					default:
						return false;
				}
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				Trace.TraceError($"On-line device license check failed with {ex}");
				return true;
			}
		}

		/// <summary>
		/// Returns the module the given serial belongs to, or an empty string when the library does
		/// not take it as a serial. The PrepareForce status is not checked.
		/// </summary>
		internal string CheckSerial(string serialnumber)
		{
			var lic = GalroTixLicense.CreateLicProtectorEXE410();
			var hasLocked = false;
			try
			{
				Trace.WriteLine("Checking license file " + _licenseFile + ". Entering mutex session and (potentially) waiting for other processes to finish their license check.");
				try
				{
					hasLocked = _licenseFileMutex.WaitOne();
					if (!hasLocked)
						throw new TimeoutException("Could not acquire lock to license file");
				}
				catch (AbandonedMutexException ex)
				{
					Trace.TraceWarning("OpenLD: Mutex " + _licenseFileMutex + " was abandoned! Continue anyways.");
					hasLocked = true;
				}
				lic.PrepareForce(_licenseFile, _readKey);
				if (lic.GetKeyIsSerial(serialnumber))
				{
					return lic.GetKeyModule(serialnumber);
				}

			}
			finally
			{
				Trace.WriteLine("Check done, releasing mutex.");
				lic.Quit();

				if (hasLocked)
					_licenseFileMutex.ReleaseMutex();
			}
			return "";
		}

		/// <summary>
		/// Splits the module list on ';' and reads it in pairs, the first item as key and the
		/// second as value. For example, "A;Alpha;B;Beta" gives A→Alpha and B→Beta. An odd trailing
		/// item is dropped because the loop runs Length/2 times, and a repeated key makes Add
		/// throw.
		/// </summary>
		void ParseAvailableModules()
		{
			string moduleList = null;

			var lic = GalroTixLicense.CreateLicProtectorEXE410();
			var hasLocked = false;
			try
			{
				Trace.WriteLine("Checking license file " + _licenseFile + ". Entering mutex session and (potentially) waiting for other processes to finish their license check.");
				try
				{
					hasLocked = _licenseFileMutex.WaitOne();
					if (!hasLocked)
						throw new TimeoutException("Could not acquire lock to license file");
				}
				catch (AbandonedMutexException ex)
				{
					Trace.TraceWarning("OpenLD: Mutex " + _licenseFileMutex + " was abandoned! Continue anyways.");
					hasLocked = true;
				}

				var result = lic.PrepareForce(_licenseFile, _readKey);
				if (result == LPStatusEXE410.lpLicencePassed)
				{
					moduleList = lic.GetModuleList(true, false);
				}
			}
			finally
			{
				Trace.WriteLine("Check done, releasing mutex.");

				if (hasLocked)
					_licenseFileMutex.ReleaseMutex();

				lic.Quit();
			}

			_availableModules = new Dictionary<string, string>();
			if (moduleList != null)
			{
				var l = moduleList.Split(';');
				for (int i = 0; i < l.Length / 2; i++)
					_availableModules.Add(l[i * 2].Trim(), l[i * 2 + 1].Trim());
			}
		}

		/// <summary>
		/// Registers replacement texts by language key and text number, with German under "1" and
		/// English under "2". It is static and changes only the license object passed in.
		/// </summary>
		internal static void ChangeLicenseText(LicProtectorEXE410 lic)
		{
			lic.SetCustomText("1", 1765, "Um das Produkt zu aktivieren, benötigen Sie eine Seriennummer. Die Seriennummer sollten Sie von ihrem Händler erhalten haben. Bei Fragen wenden Sie sich per E-Mail an unser Support-Team: support@vendor.example.");
			lic.SetCustomText("2", 1765, "To activate the product you need a Serial Number. You should already have received a Serial Number from Jalnezo or your reseller. If that is not the case, please contact our support team at support@vendor.example");

			lic.SetCustomText("1", 611, "Manuelle Aktivierung");
			lic.SetCustomText("2", 611, "Manual Activation");

			lic.SetCustomText("1", 643, "Manuelle Aktivierung");
			lic.SetCustomText("2", 643, "Manual Activation");

			lic.SetCustomText("1", 612, "Verwenden Sie diese Option, wenn Sie auf diesem Computer keinen Zugang zum Internet haben.");
			lic.SetCustomText("2", 612, "Use this option, if this computer is not connected to the internet.");

			lic.SetCustomText("1", 705, "Ein Aktvierungsformular (PDF) wurde generiert und sollte nun angezeigt werden.");
			lic.SetCustomText("2", 705, "The activation form (PDF) was generated and should have been opened already.");

			lic.SetCustomText("1", 751, "Bitte senden Sie dieses PDF an $email.");
			lic.SetCustomText("2", 751, "Please send this PDF to $email.");

			lic.SetCustomText("1", 1776, "Manuelle Registrierung für $product");
			lic.SetCustomText("2", 1776, "Manual registration for $product");

			lic.SetCustomText("1", 1777, "Bitte senden Sie dieses Dokument an $1");
			lic.SetCustomText("2", 1777, "Please send this document to $1");

			lic.SetCustomText("1", 1786, "Der folgende Block enthält die Information in automatisch auswertbarer Form. \n--- STARTBLOCK ---\n$1\n--- ENDBLOCK ---");
			lic.SetCustomText("2", 1786, "The following block contains the information in an automatically processable form. \n--- STARTBLOCK ---\n$1\n--- ENDBLOCK ---");

			lic.SetCustomText("1", 1055, "Zugriff auf Lizenzdatei ist fehlgeschlagen. Ihre Lizenzdatei ist beschädigt oder wurde gesperrt. Bitte kontaktieren sie den Supportdienst.");
			lic.SetCustomText("2", 1055, "Failed to access license file. The license file is damaged or has been locked. Please contact support.");
		}

		// Helper

		void ShowMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			// MessageBox.Show is modal. The retry loops in activation and deactivation therefore
			// wait on each message while they still hold the mutex.
			MessageBox.Show(messageBoxText, caption, button, icon);
		}

		public void Dispose()
		{
			// Only the mutex is disposed here. License objects are created and ended inside each
			// method.
			_licenseFileMutex?.Dispose();
		}
	}

	/// <summary>
	/// Project for a single application. The constructor's serial argument is kept as the main
	/// module that both checks target.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = false, Feature = "preset(normal)")]
	abstract class SimpleAppLicense : LicenseProjectBase
	{
		string _productName;
		string _mainModule;
		string _licenseFilename;
		GalroTixApplications _application;

		public SimpleAppLicense(string licenseCode, GalroTixApplications applicationID, string friendlyName, string serial, string customLicenseFilename, GalroTixConfig config)
			: base(licenseCode, config)
		{
			_application = applicationID;
			_productName = friendlyName;
			_mainModule = serial;
			_licenseFilename = customLicenseFilename;
		}

		public override bool CanHandleApplication(GalroTixApplications application)
		{
			// One instance handles exactly one application id.
			return _application == application;
		}

		/// <summary>
		/// The path is built by plain string concatenation, not Path.Combine, so any separator has
		/// to come from the folder value. licenseFile stays empty when the file is missing.
		/// </summary>
		protected override bool TryFindLicenseFile(out string licenseFile)
		{
			licenseFile = "";
			var filename = GalroTixLicense.LicenseFolder + _licenseFilename;
			if(File.Exists(filename))
			{
				licenseFile = filename;
				return true;
			}
			return false;
		}

		protected override bool CheckLicense(GalroTixApplications application, out bool isDemo, 
			out string serialNumber, out string customerName, out string customerEmail)
		{
			// The application argument is ignored. The check always uses the main module and
			// product name given to the constructor.
			return CheckLicenseDefault(_mainModule, _productName, out serialNumber, out isDemo, out customerName , out customerEmail);
		}

		protected override bool CheckLicenseHidden(GalroTixApplications application, out bool isDemo, out string serialNumber, 
			out string customerName, out string customerEmail, bool demoIsFailure)
		{
			// Runs the no-dialog module check for the fixed main module and passes demoIsFailure
			// through.
			return CheckLicenseModuleNoGui(_mainModule, out serialNumber, out isDemo, out customerName, out customerEmail, demoIsFailure);
		}

		internal override string Name => _productName;
	}
}
