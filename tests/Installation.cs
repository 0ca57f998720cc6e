using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Win32;
using Xunit;

// The tests share the registry and the working folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallCheck.Tests {
	/// <summary>
	/// Installations in folders of their own, configured in a registry folder of the tests' own.
	/// </summary>
	static class Installation {
		const string CONFIGURATION_KEY = @"SOFTWARE\ACCPAC International, Inc.\ACCPAC\Configuration";

		static Installation() {
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
		}

		public static string NewFolder() {
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// Configures a new installation and returns its program folder, which holds Runtime and
		/// SharedData.
		/// </summary>
		public static string Create(string productUpdate = "") {
			string programs = NewFolder();
			Directory.CreateDirectory(Path.Combine(programs, "Runtime"));
			Directory.CreateDirectory(Path.Combine(programs, "SharedData"));
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CONFIGURATION_KEY)) {
				key.SetValue("Programs", programs);
				key.SetValue("SharedData", Path.Combine(programs, "SharedData"));
				key.SetValue("ProductUpdate", productUpdate);
			}
			return programs;
		}

		public static void RemoveConfiguration() {
			Registry.LocalMachine.DeleteSubKeyTree(CONFIGURATION_KEY, false);
		}

		/// <summary>
		/// Writes records of the a4wapi stand-in: a line each, fields separated by tabs.
		/// </summary>
		public static void Write(string programs, string file, params string[] records) {
			File.WriteAllLines(Path.Combine(programs, file), records);
		}

		/// <summary>
		/// Writes an accpac.exe that carries the file version given into the runtime folder.
		/// </summary>
		public static void WriteAccpac(string programs, string version) {
			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("accpac"),
				AssemblyBuilderAccess.Save, Path.Combine(programs, "Runtime"));
			assembly.SetCustomAttribute(new CustomAttributeBuilder(
				typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { version }));
			assembly.DefineVersionInfoResource();
			assembly.DefineDynamicModule("accpac.exe", "accpac.exe");
			assembly.Save("accpac.exe");
		}
	}
}
