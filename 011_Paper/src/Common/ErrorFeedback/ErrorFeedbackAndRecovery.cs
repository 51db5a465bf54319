/*
 * Records an unhandled exception as a text report in a log directory, then either stops there or
 * goes on to mail the report with diagnostics files and restart or exit the process. Before
 * restarting, the host's state is written to a recovery file whose path is passed to the new
 * process. On the next start, CheckAndRecoverFromCrash finds that path among the command-line
 * arguments and hands the file to a loader. SaveRecoveryFile must be set before a crash for any
 * state to be saved. The lock is shared by all instances, but the crashing flag belongs to each
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Windows;

namespace Common.ErrorFeedback
{
	public class ErrorFeedbackAndRecovery
	{
		/// <summary>
		/// 10e6 is 10,000,000 bytes, the cap on the summed size of all attachments.
		/// </summary>
		private const long MaxiumBytesToSendAsAttachment = (long)10e6;
		/// <summary>
		/// 5e6 is 5,000,000 bytes; files at or above this size are never attached.
		/// </summary>
		private const long MaxiumSingleFileSize = (long)5e6;
		private const string ReportEmailDestination = "bugreport@crashreports.example";

		private string _logFilenameTemplate;
		private string _logDir;

		public Action<Stream> SaveRecoveryFile { get; set; }

		public bool AutoRestartWithoutDialog { get; set; }
		public bool SendErrorReportWithoutUserConfirmation { get; set; }

		/// <summary>
		/// Uptime is measured from when this object is built, not from when the process started.
		/// </summary>
		private DateTime _startupTime = DateTime.Now;

		private static object _singletonLock = new object();
		/// <summary>
		/// A crash within 30 seconds of construction blocks automatic restarts, so a program that
		/// fails on startup does not relaunch itself forever.
		/// </summary>
		private static TimeSpan _autoRestartUptime = TimeSpan.FromSeconds(30);
		private bool _isExiting = false;
		private bool _isCrashing;

		public bool IsExiting { get { return _isExiting; } }

		/// <summary>
		/// The default template passes the crash time to string.Format as {0}, and its extension
		/// also selects which files are attached. Windows error dialogs are suppressed as soon as
		/// the object exists.
		/// </summary>
		public ErrorFeedbackAndRecovery(string logDir, string logFilenameTemplate = "crash-{0:yyyy-MM-dd_hh-mm-ss}.txt", bool autoRestartWithoutDialog = false, bool sendErrorReportWithoutUserConfirmation = false)
		{
			_logDir = logDir;
			_logFilenameTemplate = logFilenameTemplate;
			AutoRestartWithoutDialog = autoRestartWithoutDialog;
			SendErrorReportWithoutUserConfirmation = sendErrorReportWithoutUserConfirmation;

			DisableWindowsErrorDialogs();
		}

		/// <summary>
		/// With the default storeLogOnly of true, only the report file is written; the process is
		/// neither exited nor restarted here.
		/// </summary>
		public void HandleCrash(System.UnhandledExceptionEventArgs e, bool storeLogOnly = true)
		{
			Exception ex = e.ExceptionObject as Exception;
			System.Diagnostics.Trace.TraceError("ErrorFeedback: Received unhandled exception: " + ex);

			lock(_singletonLock)
			{
				// A second exception raised while the first is being handled is only traced, so
				// handling never re-enters.
				if(_isCrashing)
				{
					System.Diagnostics.Trace.TraceError("ErrorFeedback: Unhandled exception while crashing. Cannot handle this one correctly. ");
					return;
				}

				_isCrashing = true;
				// The file name comes from the template filled with the current time, joined to
				// the log directory.
				string errorFilename = string.Format(_logFilenameTemplate, DateTime.Now);
				string truelogPath = _logDir + System.IO.Path.DirectorySeparatorChar + errorFilename;
				var uptime = (DateTime.Now - _startupTime);

				try
				{
					string exceptionReport;
					var info = new ExceptionReporting.Core.ExceptionReportInfo();

					// If ExceptionObject is not an Exception, this cast throws, and the outer
					// catch ends the process with FailFast.
					info.MainException = (Exception)e.ExceptionObject;
					info.ApplicationUptime = (uptime);
					var generator = new ExceptionReporting.Core.ExceptionReportGenerator(info);
					try {
						exceptionReport = generator.CreateExceptionReport().ToString();
					} catch (Exception generatorException) {
						System.Diagnostics.Trace.TraceError(String.Format("ErrorFeedback: could not generate exception report because of new exception when calling CreateExceptionReport(): {0}", generatorException));

						exceptionReport = String.Format("Failed to generate exception report from unhandled exception because of other exception: {0}", generatorException);
						exceptionReport += Environment.NewLine + Environment.NewLine;
						exceptionReport += "Original unhandled exception: " + info.MainException;
					}

					// store exception to disk
					try {
						if(!Directory.Exists(_logDir))
							Directory.CreateDirectory(_logDir);

						// The writer appends, so crashes that produce the same file name end up in
						// one file.
						using(var writer = new StreamWriter(truelogPath, true)) {
							writer.Write(exceptionReport);
						}
					} catch (Exception storeEx) {
						System.Diagnostics.Trace.TraceError("ErrorFeedback: Could not store exception to disk because of following new exception: " + storeEx);
					}

					// The method returns with _isCrashing still true, so every later crash in this
					// instance is only traced.
					if(storeLogOnly)
						return;

					// The list is read from the log directory after the report is written, so the
					// new report is included when its extension matches.
					var diagnosticsFiles = GetDiagnosticFilesToSend();

					string receiverLine = "Following report will be sent to " + ReportEmailDestination + " using an encrypted connection (SMTP SSL):" + Environment.NewLine;
					receiverLine += Environment.NewLine + Environment.NewLine;

					receiverLine += "Diagnostics files that will be attached to this report: " + Environment.NewLine;
					foreach (var file in diagnosticsFiles)
					{
						receiverLine += file + Environment.NewLine;
					}
					receiverLine += "The files will be deleted from this computer after they have been sent." + Environment.NewLine;

					receiverLine += Environment.NewLine + Environment.NewLine;
					exceptionReport = receiverLine + exceptionReport;
					string subject = "Crash - " + info.AppName + " v" + info.AppVersion;
					// display crash window
					if(!AutoRestartWithoutDialog) {

						var dialog = new ErrorReporting.CrashDialog();
						dialog.ReportText = exceptionReport;
						dialog.ApplicationName = info.AppName;
						dialog.ReceiverName = "Northwind";

						// The handler runs when the dialog raises SendReport and reads
						// UserComments at that moment, so comments typed before sending are
						// included.
						dialog.SendReport += (s, a) => SendAndClearAllDiagnosticsData(exceptionReport, subject, dialog.UserComments, diagnosticsFiles);

						try {
							// A true result means the user chose to restart; false exits with code
							// 1.
							if(dialog.ShowDialog().Value) {
								// restart
								_isExiting = true;
								RestartAndRecover();
							} else {
								_isExiting = true;
								Environment.Exit(1);
							}
						} catch (OutOfMemoryException) {
							_isExiting = true;
							// can't create dialog as we're out of memory, just restart (if allowed)
							if(uptime > _autoRestartUptime) {
								// With too little uptime, the process is neither restarted nor
								// exited here; only a trace is written.
								RestartAndRecover();
							} else {
								System.Diagnostics.Trace.TraceError("ErrorFeedback: The application is not restarted, because it was not running longer than " + _autoRestartUptime.TotalSeconds + " seconds in order to prevent restart loops");
							}
						}
					}
					else  // display no crash window, just restart (if allowed)
					{
						try {
							if(SendErrorReportWithoutUserConfirmation) {
								SendAndClearAllDiagnosticsData(exceptionReport, subject, "autorestart", diagnosticsFiles);
							}
						} catch(Exception mailException) {
							System.Diagnostics.Trace.TraceWarning("ErrorFeedback: Could not automatically send error report because of: " + mailException);
						}

						// Here a short uptime ends the process with code 1 instead of restarting
						// it.
						if(uptime > _autoRestartUptime)	{
							RestartAndRecover();
						} else {
							System.Diagnostics.Trace.TraceError("ErrorFeedback: The application is not restarted, because it was not running longer than " + _autoRestartUptime.TotalSeconds + " seconds in order to prevent restart loops");
							Environment.Exit(1);
						}
					}

				} catch(Exception realEx) {
					System.Diagnostics.Trace.TraceError("ErrorFeedback: Could not store exception because of following new exception: " + realEx);
					// FailFast ends the process at once, without running finally blocks or further
					// handlers.
					Environment.FailFast("Application crash: " + realEx);
				}
			}
		}

		/// <summary>
		/// Returns true only when a recovery file was found and the callback ran without throwing;
		/// the file is deleted afterwards so it is not loaded twice. With handleExceptions false,
		/// failures are rethrown to the caller.
		/// </summary>
		public bool CheckAndRecoverFromCrash(Action<Stream> loadRecoveryFileCallback, bool handleExceptions = true)
		{
			try {
				string recoveryFile = GetRecoveryFile();

				if(recoveryFile != null) {
					using(FileStream fs = new FileStream(recoveryFile, FileMode.Open)) {
						loadRecoveryFileCallback(fs);
					}

					File.Delete(recoveryFile);
					return true;
				}
			} catch (Exception e) {
				if(handleExceptions) {
					System.Diagnostics.Trace.WriteLine("Failed to check for recovery file or load recovery file: " + e);
					return false;
				} else {
					throw e;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the first command-line argument that is an absolute path to an existing file
		/// directly inside the log directory, or null. Per-argument errors, such as malformed
		/// paths, are ignored.
		/// </summary>
		public string GetRecoveryFile()
		{
			string recoveryFile = null;
			string[] filesInArgs = Environment.GetCommandLineArgs();
			foreach(string arg in filesInArgs) {
				try {
					if(Path.IsPathRooted(arg) && File.Exists(arg)) {
						string sourceFileDir = Path.GetFullPath(Path.GetDirectoryName(arg));
						string crashReportFileDir = Path.GetFullPath(_logDir);

						if(Equals(sourceFileDir, crashReportFileDir)) {
							return arg;
						}
					}
				} catch {}
			}

			return recoveryFile;
		}

		/// <summary>
		/// If saving the state fails, the partly written path is dropped and the program restarts
		/// without an argument. The process always ends with Environment.Exit(1) after the launch
		/// attempt.
		/// </summary>
		private void RestartAndRecover()
		{
			string recoveryTargetFile = "";
			if(SaveRecoveryFile != null) {
				try {
					if(!Directory.Exists(_logDir))
						Directory.CreateDirectory(_logDir);

					// The name has no extension, so the attachment filter built from a template
					// with an extension does not pick it up.
					var timeStamp = DateTime.Now.ToString("recovery-yyyy-MMM-dd-HH-mm-ss-fff");
					recoveryTargetFile = Path.Combine(_logDir, timeStamp);

					using(FileStream fs = new FileStream(recoveryTargetFile, FileMode.Create)) {
						SaveRecoveryFile(fs);
					}
				} catch {
					recoveryTargetFile = "";
				}
			}

			try {
				string fileInArgs = "";
				if(recoveryTargetFile != "") {
					// Quotes keep a path that contains spaces as a single argument for the new
					// process.
					fileInArgs = "\"" + recoveryTargetFile + "\"";
				}
				System.Diagnostics.Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location, fileInArgs);
			} catch { }

			try {
				Environment.Exit(1);
			} catch { }
		}

		/// <summary>
		/// Files are deleted only after a successful send, so they stay on disk for a later attempt
		/// when mailing fails.
		/// </summary>
		private void SendAndClearAllDiagnosticsData(string exceptionReport, string subject, string userComments, IList<string> filesToSend)
		{
			try {
				var sendSuccess = SendErrorReport(exceptionReport, subject, userComments, filesToSend);

				// remove diagnostics files
				// if error report could not be sent, do not remove them yet maybe the user sends them manually
				if(sendSuccess) {
					foreach (var file in filesToSend)
					{
						try {
							File.Delete(file);
						} catch(Exception e) {
							System.Diagnostics.Trace.TraceInformation("Could not delete diagnostics file " + file + ": " + e);
						}
					}
				}
			} catch(Exception mailException) {
				System.Diagnostics.Trace.TraceWarning("Could not send diagnostics information because of: " + mailException);
			}
		}

		/// <summary>
		/// Keeps a running total of accepted file sizes and stops at the first file that would push
		/// it past the cap. Example: files of 4, 4 and 3 million bytes give totals of 4, 8 and 11
		/// million, so the first two are attached and the loop breaks.
		/// </summary>
		private List<string> GetDiagnosticFilesToSend()
		{
			long remainingSizeForAttachments = 0;
			var diagnosticsFiles = new List<string>();

			// get files to Send
			foreach (var file in Directory.GetFiles(_logDir, "*" + ErrorReportExtension)) {
				try {
					var info = new FileInfo(file);
					// Oversized files are skipped without counting toward the total, so smaller
					// files after them can still be attached.
					if(info.Length < MaxiumSingleFileSize) {
						remainingSizeForAttachments += info.Length;

						if(remainingSizeForAttachments > MaxiumBytesToSendAsAttachment) {
							break;
						} else {
							diagnosticsFiles.Add(file);
						}
					}
				} catch(Exception e) {
					System.Diagnostics.Trace.TraceInformation("Could not access file " + file + " sending in crash report: " + e);
				}
			}

			return diagnosticsFiles;
		}

		/// <summary>
		/// Sends over SMTP on port 587 with SSL and explicit credentials. The body starts with the
		/// user comments and then the report. Any failure is traced and reported as false rather
		/// than thrown.
		/// </summary>
		private bool SendErrorReport(string exceptionReport, string subject, string userComments, IList<string> storedDiagnosticFiles = null)
		{
			try {
				// send exception report
				string senderServer = "mail.crashreports.example";
				int senderPort = 587;
				string senderEmail = "bugreport-sender@crashreports.example";
				string senderPassword = "<SMTP_PASSWORD>";

				string receiverEmail = ReportEmailDestination;


				SmtpClient client = new SmtpClient();
				client.Host = senderServer;
				client.Port = senderPort;

				client.EnableSsl = true;
				client.DeliveryMethod = SmtpDeliveryMethod.Network;
				client.UseDefaultCredentials = false;
				client.Credentials = new System.Net.NetworkCredential(senderEmail, senderPassword);

				MailMessage mail = new MailMessage(senderEmail, receiverEmail);

				mail.Subject = subject;
				mail.Body = "User Comments: \r\n" + userComments + "\r\n\r\n" + exceptionReport;

				// Disposing the message also disposes its attachments and releases their file
				// handles, which lets the later deletes succeed.
				using(var message = mail) {
					if(storedDiagnosticFiles != null) {
						foreach (var file in storedDiagnosticFiles)
						{
							message.Attachments.Add(new System.Net.Mail.Attachment(file));
						}
					}

					client.Send(message);
				}

				return true;

			} catch (Exception mailException) {
				// could not send bug report, ignore error
				System.Diagnostics.Trace.WriteLine("Could not send exception because of following new exception: " + mailException);
				return false;
			}
		}

		internal static class NativeMethods
		{
			// Methods
			[DllImport("kernel32.dll")]
			internal static extern ErrorModes SetErrorMode(ErrorModes mode);

			[Flags]
			internal enum ErrorModes : uint
			{
				SEM_FAILCRITICALERRORS = 1,
				SEM_NOALIGNMENTFAULTEXCEPT = 4,
				SEM_NOGPFAULTERRORBOX = 2,
				SEM_NOOPENFILEERRORBOX = 0x8000,
				SYSTEM_DEFAULT = 0
			}
		}

		private void DisableWindowsErrorDialogs()
		{
			// SetErrorMode returns the previous mode. The inner call reads the current flags,
			// briefly setting them to zero, and the outer call restores those flags with the three
			// suppression flags ORed in.
			NativeMethods.SetErrorMode(NativeMethods.SetErrorMode(NativeMethods.ErrorModes.SYSTEM_DEFAULT) | NativeMethods.ErrorModes.SEM_NOGPFAULTERRORBOX | NativeMethods.ErrorModes.SEM_FAILCRITICALERRORS | NativeMethods.ErrorModes.SEM_NOOPENFILEERRORBOX);
		}

		/// <summary>
		/// With the default template this is ".txt", so only "*.txt" files in the log directory are
		/// considered for attachment.
		/// </summary>
		private string ErrorReportExtension { get { return Path.GetExtension(_logFilenameTemplate); } }
	}
}
