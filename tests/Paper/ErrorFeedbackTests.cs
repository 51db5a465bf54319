using System;
using System.IO;
using Common.ErrorFeedback;
using Xunit;

namespace Tests.Paper
{
	/// <summary>
	/// Paper's and Pinboard's crash handler. Under Mono its constructor reaches kernel32's SetErrorMode through the
	/// dllmap in Common.ErrorFeedback.dll.config. Everything after the log file (crash dialog, mail, restart with a
	/// recovery file) ends the process with Environment.Exit, so only the log and the recovery look-up run here.
	/// </summary>
	public class ErrorFeedbackTests : IDisposable
	{
		private readonly string _logDir = Path.Combine(Path.GetTempPath(), "paper-crash-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_logDir))
			{
				Directory.Delete(_logDir, true);
			}
		}

		[Fact]
		public void CrashIsStoredAsReportInTheLogFolder()
		{
			var feedback = new ErrorFeedbackAndRecovery(_logDir);

			feedback.HandleCrash(new UnhandledExceptionEventArgs(Crash("page stream broke"), true), storeLogOnly: true);

			var log = Assert.Single(Directory.GetFiles(_logDir, "crash-*.txt"));
			var report = File.ReadAllText(log);
			Assert.Contains("System.InvalidOperationException", report);
			Assert.Contains("page stream broke", report);
			Assert.Contains("Uptime: ", report);
			Assert.False(feedback.IsExiting);
		}

		[Fact]
		public void OnlyTheFirstUnhandledExceptionIsReported()
		{
			// One file name for every crash: a second report would be appended to it.
			var feedback = new ErrorFeedbackAndRecovery(_logDir, "crash.txt");

			feedback.HandleCrash(new UnhandledExceptionEventArgs(Crash("first"), true), storeLogOnly: true);
			feedback.HandleCrash(new UnhandledExceptionEventArgs(Crash("second"), true), storeLogOnly: true);

			var report = File.ReadAllText(Path.Combine(_logDir, "crash.txt"));
			Assert.Contains("first", report);
			Assert.DoesNotContain("second", report);
		}

		[Fact]
		public void StartWithoutRecoveryFileLoadsNothing()
		{
			var feedback = new ErrorFeedbackAndRecovery(_logDir);
			bool loaded = false;

			Assert.False(feedback.CheckAndRecoverFromCrash(stream => loaded = true));
			Assert.False(loaded);
		}

		[Fact]
		public void RecoveryFileIsAnyArgumentInTheLogFolder()
		{
			// The restart passes the recovery file's full path; the new instance knows it only by its folder. The
			// test runner's own path (Mono passes it rooted) stands for it: with the runner's folder as log folder,
			// written in another form, that argument is taken.
			string runner = Environment.GetCommandLineArgs()[0];
			string runnerFolder = Path.GetDirectoryName(runner);
			var feedback = new ErrorFeedbackAndRecovery(Path.Combine(runnerFolder, "..", Path.GetFileName(runnerFolder)));

			Assert.Equal(runner, feedback.GetRecoveryFile());
		}

		private static Exception Crash(string message)
		{
			try
			{
				throw new InvalidOperationException(message);
			}
			catch (Exception e)
			{
				return e;
			}
		}
	}
}
