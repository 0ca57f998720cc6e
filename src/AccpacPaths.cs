using System;
using System.IO;
using Microsoft.Win32;
using InstallCheck.Properties;

namespace InstallCheck {
	/// <summary>
	/// The folders of the installed system, read from its configuration key in the registry when
	/// the object is made.
	/// </summary>
	public class AccpacPaths {
		internal const string CONFIGURATION_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\ACCPAC International, Inc.\ACCPAC\Configuration";

		string _runtimePath;
		string _sharedDataPath;

		/// <summary>
		/// defaultPath stands for a folder value that the configuration lacks. Null, as every caller
		/// passes, makes a missing key or value an ApplicationException.
		/// </summary>
		public AccpacPaths(string defaultPath) {
			string programs = (string)Registry.GetValue(CONFIGURATION_KEY, "Programs", defaultPath);
			_sharedDataPath = (string)Registry.GetValue(CONFIGURATION_KEY, "SharedData", defaultPath);
			if (programs == null || _sharedDataPath == null) {
				throw new ApplicationException(Resources.ERROR_GETTING_ACCPAC_PATHS);
			}
			_runtimePath = Path.Combine(programs, "Runtime");
		}

		public string RuntimePath {
			get { return _runtimePath; }
		}

		public string SharedDataPath {
			get { return _sharedDataPath; }
		}

		/// <summary>
		/// The native API finds its files through the working folder, so every call into it runs this
		/// first.
		/// </summary>
		public void CWDToRuntime() {
			Directory.SetCurrentDirectory(_runtimePath);
		}
	}
}
