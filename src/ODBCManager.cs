using Microsoft.Win32;

namespace InstallCheck {
	/// <summary>
	/// Reads the ODBC system DSNs, each a key under ODBC.INI in HKEY_LOCAL_MACHINE.
	/// </summary>
	public static class ODBCManager {
		const string ODBC_INI_KEY = @"SOFTWARE\ODBC\ODBC.INI\";

		/// <summary>
		/// Returns null when there is no system DSN of that name.
		/// </summary>
		public static ODBCDSN GetSystemDSN(string name) {
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ODBC_INI_KEY + name)) {
				if (key == null) {
					return null;
				}
				return new ODBCDSN((string)key.GetValue("Server", string.Empty));
			}
		}
	}
}
