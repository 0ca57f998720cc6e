using Microsoft.Win32;

namespace InstallCheck {
	public static class Helper {
		/// <summary>
		/// The installed system's product update level, from its configuration key; empty when the
		/// value is not there.
		/// </summary>
		public static string ProductUpdate {
			get { return (string)Registry.GetValue(AccpacPaths.CONFIGURATION_KEY, "ProductUpdate", null) ?? string.Empty; }
		}
	}
}
