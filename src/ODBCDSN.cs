namespace InstallCheck {
	/// <summary>
	/// An ODBC data source name, as ODBCManager finds it.
	/// </summary>
	public class ODBCDSN {
		string _serverName;

		public ODBCDSN(string serverName) {
			_serverName = serverName;
		}

		public string ServerName {
			get { return _serverName; }
		}
	}
}
