/*
 * Checks the parts that read installation state: the folders from the configuration key and the
 * working folder switch, ServerName falling back to a system DSN's Server value, and the version
 * gate for password complexity. Each test creates a fresh installation so the key points at new
 * folders.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace InstallCheck.Tests {
	public class InstallationTests {
		[Fact]
		public void PathsComeFromTheRegistryAndCWDToRuntimeEntersTheRuntimeFolder() {
			string programs = Installation.Create();

			AccpacPaths paths = new AccpacPaths(null);
			paths.CWDToRuntime();

			Assert.Equal(Path.Combine(programs, "Runtime"), paths.RuntimePath);
			Assert.Equal(Path.Combine(programs, "SharedData"), paths.SharedDataPath);
			// The process's working folder is shared, which is one reason the tests run one at a
			// time.
			Assert.Equal(paths.RuntimePath, Directory.GetCurrentDirectory());
		}

		[Fact]
		public void ServerNameIsTheServerElseTheServerOfTheSystemDSN() {
			Installation.Create();
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ODBC\ODBC.INI\SALESDSN")) {
				key.SetValue("Server", "ODBCHOST");
			}
			Orgs orgs = new Orgs();
			Assert.Equal("", orgs.ServerName); // before any Get

			orgs.Server = "";
			orgs.DSN = "SALESDSN";
			// An empty Server takes the Server value of the system DSN that DSN names.
			Assert.Equal("ODBCHOST", orgs.ServerName);
			orgs.DSN = "NODSN";
			Assert.Equal("", orgs.ServerName);
			orgs.Server = "SQLHOST";
			// A non-empty Server wins over the DSN.
			Assert.Equal("SQLHOST", orgs.ServerName);
		}

		[Fact]
		public void PasswordComplexityNeedsVersion69WithUpdate2OrALaterMajorVersion() {
			string programs = Installation.Create("2");
			User user = new User();
			Assert.False(user.SupportsIncreasedPasswordComplexity); // no accpac.exe

			Installation.WriteAccpac(programs, "6.9.0.0");
			// The same User answers anew after each rewrite of accpac.exe, so the version is read
			// on every access.
			Assert.True(user.SupportsIncreasedPasswordComplexity);
			Installation.WriteAccpac(programs, "6.8.0.0");
			Assert.False(user.SupportsIncreasedPasswordComplexity);
			Installation.WriteAccpac(programs, "7.0.0.0");
			Assert.True(user.SupportsIncreasedPasswordComplexity);

			// Update level 1 fails even with version 6.9.
			programs = Installation.Create("1");
			Installation.WriteAccpac(programs, "6.9.0.0");
			Assert.False(new User().SupportsIncreasedPasswordComplexity);
		}
	}
}
