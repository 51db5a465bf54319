/*
 * Checks helpers from the multi-user controls utilities: DocumentUrl parsing and formatting, a
 * string comparison extension, SecureString conversion, a generic singleton, a named-mutex guard
 * and a settings-upgrade extension. DocumentUrl.DefaultApplicationScheme is static state, so the
 * test that changes it puts it back to null.
 */
using System;
using System.Configuration;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using InputFramework.MultiUserControls.Utilities;
using Xunit;
using Schemes = InputFramework.MultiUserControls.Utilities.DocumentUrl.Schemes;

namespace Tests.Foundation
{
	public class UtilitiesTests
	{
		[Theory]
		[InlineData("flow://docs.example/abc123", Schemes.Flow, "abc123", "abc123")]
		[InlineData("https://sketch.workspace.example/123456789", Schemes.Sketch, "123456789", "123-456-789")]
		public void DocumentUrlParsesSchemeAndWebUrls(string input, Schemes scheme, string id, string idWithDashes)
		{
			var url = new DocumentUrl(input);

			Assert.Equal(scheme, url.Scheme);
			Assert.Equal($"{scheme.ToString().ToLowerInvariant()}://docs.example/{id}", url.ToString());
			Assert.Equal(idWithDashes, url.DocumentIdWithDashes);
			Assert.Equal($"https://{scheme.ToString().ToLowerInvariant()}.workspace.example/{id}", url.WebUrl);
		}

		/// <summary>
		/// With Flow as the target, Flow URLs and bare ids are accepted, and dashes in a bare id
		/// are dropped; a Sketch URL and the five-character abc12 are rejected.
		/// </summary>
		[Theory]
		[InlineData("flow://docs.example/abc123", "flow://docs.example/abc123")]
		[InlineData("https://flow.workspace.example/abc123", "flow://docs.example/abc123")]
		[InlineData("abc123", "flow://docs.example/abc123")]
		[InlineData("123-456-789", "flow://docs.example/123456789")]
		[InlineData("sketch://docs.example/abc123", null)]
		[InlineData("abc12", null)]
		public void DocumentUrlTryParseTakesUrlsAndBareIdsOfTheTargetScheme(string input, string expected)
		{
			Assert.Equal(expected != null, DocumentUrl.TryParse(input, out var url, Schemes.Flow));
			// url?.ToString() also checks that url is null whenever TryParse returns false.
			Assert.Equal(expected, url?.ToString());
		}

		[Fact]
		public void DocumentUrlTryParseUsesDefaultApplicationScheme()
		{
			DocumentUrl.DefaultApplicationScheme = null;
			// With no target scheme and no default, TryParse throws instead of returning false.
			Assert.Throws<DocumentUrlException>(() => DocumentUrl.TryParse("abc123", out _));

			DocumentUrl.DefaultApplicationScheme = Schemes.Sketch;
			try
			{
				Assert.True(DocumentUrl.TryParse("abc123", out var url));
				Assert.Equal(Schemes.Sketch, url.Scheme);
			}
			finally
			{
				// Resetting in finally keeps a failed assertion from leaving Sketch as the default
				// for later tests.
				DocumentUrl.DefaultApplicationScheme = null;
			}
		}

		[Fact]
		public void DocumentUrlThrowsOnInvalidInput()
		{
			// The Paper web URL fails in the constructor; whitespace and a five-digit id fail in
			// Create.
			Assert.Throws<DocumentUrlException>(() => new DocumentUrl("https://paper.workspace.example/abc123"));
			Assert.Throws<DocumentUrlException>(() => DocumentUrl.Create(Schemes.Paper, " "));
			Assert.Throws<DocumentUrlException>(() => DocumentUrl.Create(Schemes.Paper, "12345"));
		}

		/// <summary>
		/// The cases cover a run in the middle of both strings, the longer of two matches (abcd
		/// over abc), no common character giving "", and a null receiver giving "" instead of
		/// throwing.
		/// </summary>
		[Theory]
		[InlineData("abcde", "xbcdy", "bcd")]
		[InlineData("xabcyabcd", "abcd", "abcd")]
		[InlineData("abc", "xyz", "")]
		[InlineData(null, "abc", "")]
		public void LongestCommonSubstring(string a, string b, string expected)
		{
			Assert.Equal(expected, a.LongestCommonSubstring(b));
		}

		[Fact]
		public void SecureStringRoundTrips()
		{
			// Non-ASCII letters check that the round trip keeps characters beyond ASCII.
			var secure = "pässwörd".ToSecureString();

			Assert.True(secure.IsReadOnly());
			Assert.Equal("pässwörd", secure.ToUnsecureString());
			Assert.Null(((string)null).ToSecureString());
			Assert.Null(((SecureString)null).ToUnsecureString());
		}

		class Shared { }

		[Fact]
		public void SingletonGivesAllThreadsOneInstance()
		{
			var instances = new Shared[8];
			// Eight parallel reads of Instance; the assertion requires all of them to be the same
			// object.
			Parallel.For(0, instances.Length, i => instances[i] = Singleton<Shared>.Instance);

			Assert.All(instances, s => Assert.Same(Singleton<Shared>.Instance, s));
		}

		// Mono's named mutexes are per process, so the second holder is another thread of this process.
		[Fact]
		public void SingleGlobalInstanceSecondHolderTimesOutUntilFirstIsDisposed()
		{
			const string id = "galrotixtest-single";
			Func<bool> takenByOtherThread = () =>
			{
				bool taken = false;
				var thread = new Thread(() =>
				{
					// A timeout of 0 makes the constructor throw TimeoutException at once while
					// the mutex is held; on success it is released again right away.
					try { new SingleGlobalInstance(0, id).Dispose(); taken = true; }
					catch (TimeoutException) { }
				});
				thread.Start();
				// Join comes before taken is read, so the thread's write is seen.
				thread.Join();
				return taken;
			};

			using (new SingleGlobalInstance(0, id))
				Assert.False(takenByOtherThread());
			Assert.True(takenByOtherThread());
		}

		class UpgradeSettings : ApplicationSettingsBase
		{
			/// <summary>
			/// The "True" default means a new settings object starts out requiring an upgrade.
			/// </summary>
			[UserScopedSetting, DefaultSettingValue("True")]
			public bool INTERNAL_UpgradeRequired
			{
				get => (bool)this[nameof(INTERNAL_UpgradeRequired)];
				set => this[nameof(INTERNAL_UpgradeRequired)] = value;
			}
		}

		[Fact]
		public void SettingsHelperUpgradesOnceAndSavesTheFlag()
		{
			var settings = new UpgradeSettings { INTERNAL_UpgradeRequired = true };
			// Saved, so the stored value is true before the helper runs.
			settings.Save();

			settings.CheckAndUpgrade(nameof(UpgradeSettings.INTERNAL_UpgradeRequired));

			Assert.False(settings.INTERNAL_UpgradeRequired);
			// A fresh instance reads the stored value, which shows the helper saved the false
			// flag.
			Assert.False(new UpgradeSettings().INTERNAL_UpgradeRequired);
		}
	}
}
