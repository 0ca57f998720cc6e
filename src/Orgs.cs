/*
 * Wraps the native organization API in a4wapi.dll: one instance holds a single marshalled Org
 * record and one native handle, which Open obtains and Close or the finalizer releases. Callers
 * set key or field values through the properties, then call a Get variant, Insert, Update or
 * Delete, each of which passes the shared record by reference, so results land in the same buffer
 * the properties read. The fixed-width database location field is decoded into Server, DSN and
 * Database after each successful read and re-encoded from them before Insert and Update, using the
 * format chosen by DriverID. The Open, Close and record methods catch a missing DLL and return a
 * code instead of throwing.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace InstallCheck {
	public class Orgs {
		#region Constants
		/// <summary>
		/// Byte widths of the fixed arrays in Org. The setters pad strings to these widths, so a
		/// longer value makes the pad count negative and the String constructor throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public const ushort SIZEOF_ORGID = 6;
		public const ushort SIZEOF_ORGDESC = 60;
		public const ushort SIZEOF_DB = 260;
		public const ushort SIZEOF_DBUSER = 128;
		public const ushort SIZEOF_DBPWD = 64;

		/// <summary>
		/// Values for the Type property, matching the two org types named on wOrgType.
		/// </summary>
		public const ushort SYSTEM = 0;
		public const ushort COMPANY = 1;
		#endregion

		#region Private members
		/// <summary>
		/// The one record buffer shared by every native call and every property, so a read
		/// overwrites whatever the properties last set.
		/// </summary>
		Org _org;
		/// <summary>
		/// Decoded parts of bDatabase. UnpackDatabase fills them and PackDatabase writes them back,
		/// so setting them changes nothing in the record until Insert or Update.
		/// </summary>
		string _server;
		string _dsn;
		string _database;
		/// <summary>
		/// IntPtr.Zero means not open. Open, Close and the finalizer all test it.
		/// </summary>
		IntPtr _handleOrg;

		AccpacPaths _paths;
		#endregion

		#region Dll imports
		[DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
		static extern int orgOpen(int reserved, out IntPtr handle);
	
		[DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
		static extern int orgClose(IntPtr handle);

		[DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
		static extern int orgGet(IntPtr handle, ref Org org);

		[DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
		static extern int orgGetGE(IntPtr handle, ref Org org);

		[DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
		static extern int orgGetNext(IntPtr handle, ref Org org);

		[DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
		static extern int orgInsert(IntPtr handle, ref Org org);

		[DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
		static extern int orgUpdate(IntPtr handle, ref Org org);

		[DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
		static extern int orgDelete(IntPtr handle, ref Org org);

		#endregion

		#region Constructors
		public Orgs() {
			_paths = new AccpacPaths(null);
			_org = new Org();
			_handleOrg = IntPtr.Zero;
			_server = string.Empty;
			_dsn = string.Empty;
			_database = string.Empty;

		}
		#endregion

		#region FSDK functions
		/// <summary>
		/// Calling it again is harmless: while a handle is held it returns 0 without a second
		/// native call. A missing DLL returns 1 here, where the other methods return -1.
		/// </summary>
		public Int32 Open() {
			Int32 returnValue;

			try {
				_paths.CWDToRuntime();

				if (_handleOrg == IntPtr.Zero) {
					returnValue = orgOpen(0, out _handleOrg);
				}
				else {
					returnValue = 0;
				}
			}
			catch (DllNotFoundException) {
				returnValue = 1;
			}

			return returnValue;
		}
		/// <summary>
		/// The handle is cleared only when orgClose reports 0, so after a failed close it is kept
		/// and Close can be retried. With no handle open, Close returns 0.
		/// </summary>
		public Int32 Close() {
			Int32 returnValue;

			try {
				_paths.CWDToRuntime();

				returnValue = 0;

				if (_handleOrg != IntPtr.Zero) {
					returnValue = orgClose(_handleOrg);
					if (returnValue == 0) {
						_handleOrg = IntPtr.Zero;
					}
				}
			}
			catch (DllNotFoundException) {
				returnValue = -1;
			}

			return returnValue;
		}
		/// <summary>
		/// Reads using whatever key fields _org currently holds, as left by Get(string), the OrgID
		/// property or a previous read.
		/// </summary>
		public Int32 Get() {
			Int32 returnValue;

			try {
				_paths.CWDToRuntime();
				// The record is passed by ref, so the native side can write into it. The size is
				// therefore set again before every call.
				_org.wSizeOrg = (UInt16)Marshal.SizeOf(typeof(Org));
				returnValue = orgGet(_handleOrg, ref _org);

				// A record that was read but whose database string will not split returns BAD_DATA,
				// with Server, DSN and Database left empty.
				if (returnValue == 0 && !UnpackDatabase()) {
					returnValue = Ecodes.BAD_DATA;
				}
			}
			catch (DllNotFoundException) {
				returnValue = -1;
			}

			return returnValue;
		}

		public Int32 Get(string sOrgID) {
			SetOrgID(sOrgID);
			return Get();
		}

		/// <summary>
		/// Same flow as Get, through orgGetGE, including the BAD_DATA result when the database
		/// string does not split.
		/// </summary>
		public Int32 GetGE() {
			Int32 returnValue;

			try {
				_paths.CWDToRuntime();
				_org.wSizeOrg = (UInt16)Marshal.SizeOf(typeof(Org));
				returnValue = orgGetGE(_handleOrg, ref _org);

				if (returnValue == 0 && !UnpackDatabase()) {
					returnValue = Ecodes.BAD_DATA;
				}
			}
			catch (DllNotFoundException) {
				returnValue = -1;
			}

			return returnValue;
		}

		public Int32 GetGE(string sOrgID) {
			SetOrgID(sOrgID);
			return GetGE();
		}

		/// <summary>
		/// Sends the buffer as the last call left it, then unpacks the result the same way Get
		/// does.
		/// </summary>
		public Int32 GetNext() {
			Int32 returnValue;

			try {
				_paths.CWDToRuntime();
				_org.wSizeOrg = (UInt16)Marshal.SizeOf(typeof(Org));
				returnValue = orgGetNext(_handleOrg, ref _org);

				if (returnValue == 0 && !UnpackDatabase()) {
					returnValue = Ecodes.BAD_DATA;
				}
			}
			catch (DllNotFoundException) {
				returnValue = -1;
			}

			return returnValue;
		}

		/// <summary>
		/// Packing runs before the try. An unsupported DriverID returns BAD_DATA with no native
		/// call, and an overlong Server, DSN or Database throws from PackDatabase outside the
		/// DllNotFoundException handler.
		/// </summary>
		public Int32 Insert() {
			Int32 returnValue;

			if (!PackDatabase()) {
				return Ecodes.BAD_DATA;
			}

			try {
				_paths.CWDToRuntime();
				_org.wSizeOrg = (UInt16)Marshal.SizeOf(typeof(Org));
				returnValue = orgInsert(_handleOrg, ref _org);
			}
			catch (DllNotFoundException) {
				returnValue = -1;
			}

			return returnValue;
		}

		/// <summary>
		/// Same packing rule as Insert, so Server, DSN and Database must be set to match DriverID
		/// before calling.
		/// </summary>
		public Int32 Update() {
			Int32 returnValue;

			if (!PackDatabase()) {
				return Ecodes.BAD_DATA;
			}

			try {
				_paths.CWDToRuntime();
				_org.wSizeOrg = (UInt16)Marshal.SizeOf(typeof(Org));
				returnValue = orgUpdate(_handleOrg, ref _org);
			}
			catch (DllNotFoundException) {
				returnValue = -1;
			}

			return returnValue;
		}

		/// <summary>
		/// Unlike Insert and Update it does not pack bDatabase, so only the fields already in the
		/// record are sent.
		/// </summary>
		public Int32 Delete() {
			Int32 returnValue;

			try {
				_paths.CWDToRuntime();
				_org.wSizeOrg = (UInt16)Marshal.SizeOf(typeof(Org));
				returnValue = orgDelete(_handleOrg, ref _org);
			}
			catch (DllNotFoundException) {
				returnValue = -1;
			}

			return returnValue;
		}

		#endregion

		#region Org Properties
		string GetOrgID() {
			// TrimEnd() with no arguments strips any trailing whitespace, while the other text
			// getters strip only spaces.
			return Encode.MultiByteToString(_org.bOrgID).TrimEnd();			
		}
		void SetOrgID(string value) {
			// Pads with spaces to six characters: "AB" becomes "AB" followed by four spaces. A
			// null value fails on value.Length.
			_org.bOrgID = Encode.StringToMultiByte(value + new String(' ', SIZEOF_ORGID - value.Length));
		}
		public string OrgID {
			get {
				return GetOrgID();
			}
			set {
				SetOrgID(value);
			}
		}

		string GetDescription() {
			return Encode.MultiByteToString(_org.bDesc).TrimEnd(' ');
		}
		void SetDescription(string value) {
			_org.bDesc = Encode.StringToMultiByte(value + new String(' ', Orgs.SIZEOF_ORGDESC - value.Length));			
		}
		public string Description {
			get {
				return GetDescription();
			}

			set {
				SetDescription(value);
			}
		}

		public UInt16 Type {
			get {
				return _org.wOrgType;
			}
			set {
				_org.wOrgType = value;
			}
		}

		string GetSystemOrgID() {
			return Encode.MultiByteToString(_org.bSystemOrgID).TrimEnd(' ');	
		}
		void SetSystemOrgID(string value) {
			_org.bSystemOrgID = Encode.StringToMultiByte(value + new String(' ', SIZEOF_ORGID - value.Length));
		}
		public string SystemOrgID {
			get {
				return GetSystemOrgID();
			}
			set {
				SetSystemOrgID(value);
			}
		}

		public UInt16 DriverID {
			get {
				return _org.wDriverID;
			}
			set {
				_org.wDriverID = value;
			}
		}

		/// <summary>
		/// Clears the three parts first, so a failed parse leaves them empty instead of holding the
		/// previous record's values.
		/// </summary>
		bool UnpackDatabase() {
			_server = string.Empty;
			_dsn = string.Empty;
			_database = string.Empty;

			string d = Encode.MultiByteToString(_org.bDatabase);
			// Keeps only the text before the first NUL, dropping the '\0' padding PackDatabase
			// writes: "SRV.CO1" followed by NULs becomes "SRV.CO1".
			d = d.Split('\0')[0];

			string[] results;
			switch (_org.wDriverID)	{
				case DBS.DBDRVR_ID_BTRV: // Pervasive "<Server>.<DSN>"

					// Exactly one dot is required. "SRV.CO1" gives Server "SRV" and DSN "CO1", and
					// Database is copied from DSN. "SRV" or "A.B.C" fails.
					results = d.Split('.');
					if (results.Length != 2) {
						return false;
					}

					_server = results[0];
					_dsn = results[1];

					_database = _dsn;

					return true;

				case DBS.DBDRVR_ID_SQLS: // SQL Server
					if (d.Contains("..")) {
						// Splits on the literal two-character separator, escaped so the dots are
						// not regex wildcards. "SQL01..CO1" gives Server "SQL01" and Database
						// "CO1" and leaves DSN empty; a second ".." makes three parts and fails.
						results = Regex.Split(d, Regex.Escape(".."));

						if (results.Length != 2) {
							return false;
						}

						_server = results[0];
						_database = results[1];
					}
					else {
						// <A4W Database>.<ODBC System DSN Name>.<Database To Be Used>
						results = d.Split('.');
						// ".DSN1.CO1" splits to "", "DSN1" and "CO1". The first part is not kept,
						// so Server stays empty and ServerName falls back to the DSN lookup.
						if (results.Length != 3) {
							return false;
						}

						_dsn = results[1];
						_database = results[2];
					}

					return true;
			}

			// Any other driver ID fails, so Get returns BAD_DATA for records with IDs 3 and 4.
			return false;
		}

		/// <summary>
		/// Rebuilds bDatabase from Server, DSN and Database in the form UnpackDatabase parses for
		/// the current DriverID, padded with NULs to SIZEOF_DB. For example, Server "SQL01" and
		/// Database "CO1" give "SQL01..CO1" followed by 250 NULs.
		/// </summary>
		bool PackDatabase() {
			string results;
			switch (_org.wDriverID) {
				case DBS.DBDRVR_ID_BTRV: // Pervasive
					// For this driver Database is not written, only Server and DSN; UnpackDatabase
					// later copies DSN into Database.
					results = string.Format("{0}.{1}", _server, _dsn);
					results = results + new String('\0', SIZEOF_DB - results.Length);
					break;

				case DBS.DBDRVR_ID_SQLS: // SQL Server
					// When Server is empty, the leading dot gives the three-part form that
					// UnpackDatabase reads back. Otherwise DSN is not stored.
					if (_server.Length == 0) {
						results = string.Format(".{0}.{1}", _dsn, _database); // <A4W Database>.<ODBC System DSN Name>.<Database To Be Used>
					}
					else {
						results = string.Format("{0}..{1}", _server, _database);
					}

					results = results + new String('\0', SIZEOF_DB - results.Length);
					break;

				default:
					// Any other driver returns false, so Insert and Update return BAD_DATA without
					// writing the record.
					return false;
			}

			_org.bDatabase = Encode.StringToMultiByte(results);

			return true;
		}
		public String DSN {
			get { return _dsn; }
			set { _dsn = value; }
		}
		public String Server {
			get { return _server; }
			set { _server = value; }
		}
		public String Database {
			get { return _database; }
			set { _database = value; }
		}

		string GetServerName() {
			// Tries Server first, then the ODBC system DSN's server, and returns empty when
			// neither resolves.
			if (_server.Length > 0) {
				return _server;
			}

			// Get the ODBC system DSN and lookup the serverName
			if (_dsn.Length > 0) {
				ODBCDSN dsn = ODBCManager.GetSystemDSN(_dsn);
				if (dsn != null) {
					return dsn.ServerName;
				}
			}

			return string.Empty;
		}
		public String ServerName {
			get {
				return GetServerName();
			}
		}

		public UInt16 SecurityLevel {
			get {
				return _org.wSecLevel;
			}
			set {
				_org.wSecLevel = value;
			}
		}

		string GetSignonID() {
			return Encode.MultiByteToString(_org.bSignonID).TrimEnd(' ');	
		}
		void SetSignonID(string value) {
			_org.bSignonID = Encode.StringToMultiByte(value + new String(' ', SIZEOF_DBUSER - value.Length));
		}
		public string SignonID {
			get {
				return GetSignonID();
			}
			set {
				SetSignonID(value);
			}
		}

		byte[] GetPassword() {
			// Returns the record's own array, not a copy, so writing into it changes the buffer
			// that Insert or Update later sends.
			return _org.bSignonPW;
		}
		void SetPassword(byte[] value) {
			// Copies at most SIZEOF_DBPWD bytes and zero-fills the rest. A 10-byte value gives
			// those 10 bytes plus 54 zeros, and anything longer than 64 bytes is cut.
			byte[] password = new byte[SIZEOF_DBPWD];
			for (int i = 0; i < SIZEOF_DBPWD; i++)
			{
				if (i < value.Length)
				{
					password[i] = value[i];
				}
				else
				{
					password[i] = 0;
				}
			}
			_org.bSignonPW = password;
		}
		public byte[] Password {
			get {
				return GetPassword();
			}
			set {
				SetPassword(value);
			}
		}

		public Boolean SecurityEnabled {
			get {
				// Any nonzero native value reads as true. The setter writes only 0 or 1.
				return _org.fSecEnabled != 0;
			}
			set {
				_org.fSecEnabled = (UInt16)(value ? 1 : 0);
			}
		}

		public UInt16 Status {
			get {
				return _org.wStatus;
			}
			set {
				_org.wStatus = value;
			}
		}
		public String ServerType {
			get {
				// Names four driver IDs, while UnpackDatabase and PackDatabase accept only two of
				// them.
				switch (_org.wDriverID) {
					case DBS.DBDRVR_ID_BTRV: return "Pervasive.SQL";
					case DBS.DBDRVR_ID_SQLS: return "Microsoft SQL Server";
					case DBS.DBDRVR_ID_ORACLE: return "Oracle";
					case DBS.DBDRVR_ID_DB2: return "IBM DB2";
					default: return "Unknown";
				}
			}
		}
		#endregion

		#region Destructor
		/// <summary>
		/// Closes a handle still open at collection time. It ignores the result and clears the
		/// handle either way.
		/// </summary>
		~Orgs() {
			// Ensure orgs are closed
			if (_handleOrg != IntPtr.Zero) {
				orgClose(_handleOrg);
				_handleOrg = IntPtr.Zero;
			}
		}
		#endregion

		#region FSDK <org> structure
		/// <summary>
		/// Sequential layout with Pack = 1 places fields back to back with no alignment padding.
		/// Each ByValArray is marshalled inline as exactly SizeConst bytes, which is why the string
		/// setters pad to those widths.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		internal struct Org {
			public UInt16 wSizeOrg;						// Size of data structure for ABI version control.

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_ORGID)]
			public byte[] bOrgID;						// Org ID (We use A4W API, so string is turned to array of bytes before passing to unmanaged code)

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_ORGDESC)]
			public byte[] bDesc;						// Org Descriptive Name

			public UInt16 wOrgType;						// Org type (SYSTEM or COMPANY)

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_ORGID)]
			public byte[] bSystemOrgID;					// Associated System Org for company orgs, otherwise this is not used

			public UInt16 wDriverID;					// Database Driver (0=Pervasive,2=SQLServer, 4= Oracle, 3=IBM DB2)

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_DB)]
			public byte[] bDatabase;					// Database Location string

			public UInt16 wSecLevel;					// If Advanced Security Enabled, security grade applied to this Org

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_DBUSER)]
			public byte[] bSignonID;					// Database SignOn ID

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_DBPWD)]
			public byte[] bSignonPW;					// Database SignOn Password

			public UInt16 fSecEnabled;					// Boolean value: Enable Advanced Security on this org

			public UInt16 wStatus;						// Operational status of this org
		}
		#endregion

	}
}
