/*
 * Wraps a native database link. A DBLink record is filled in through the string properties, which
 * pad to fixed widths, and Open hands it to dbLink. Open also gets back the link number that Close
 * and DropAllTables then use. The constructor stamps the record with its own marshalled size and
 * the current process id. Each native call is preceded by _paths.CWDToRuntime(), and status codes
 * come back unchanged as ushort.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace InstallCheck {/// <summary>
/// Summary description for DBS.
/// </summary>
public class DBS {
   #region Runtime fields
   /// <summary>
   /// Widths, in characters and bytes, of fixed-size DBLink fields; the matching property setters
   /// pad values with spaces to exactly these lengths.
   /// </summary>
   public const ushort
      SIZEOF_USERID   =	 8,
      SIZEOF_DATE     =	 5,
      SIZEOF_PROFID   =	 8,
      SIZEOF_PGMNAME  =  8;

   public const ushort
      DBDRVR_ID_BTRV  =  0,
      DBDRVR_ID_SQLS  =  2,
      DBDRVR_ID_DB2   =  3, 
      DBDRVR_ID_ORACLE=  4; 
    #endregion Runtime fields

    #region Dictionary fields
    public const ushort
      SIZEOF_TABLENAME     =	 8,
      SIZEOF_FIELDNAME     =	 10,
      MAX_KEYS             =	 15,
      MAX_SEGMENTS_PER_KEY =	 10;

    //********************  flgs  *********************
    public const ushort 
      FLG_AUDIT_STAMP      =	 1,
      FLG_MP_RECORD        =   2;

    public const ushort
      FT_CHAR  	  =	 1,
      FT_BYTE	  =	 2,
      FT_DATE	  =	 3,
      FT_TIME	  =	 4,
      FT_REAL	  =	 5,
      FT_BCD	  =	 6,
      FT_INT	  =	 7,
      FT_LONG	  =	 8,
      FT_BOOL	  =	 9;
    //******************	Key segment flags	******************
    public const ushort
      FLG_KEY_DUPLICATES = 1,
      FLG_KEY_MODIFIABLE = 2,
      FLG_KEY_CLUSTERED  = 4;
#endregion Dictionary fields
    /// <summary>
    /// _dblink goes by reference, so it is marshalled in and back out, and the link number lands in
    /// _wLinkNo. Close and DropAllTables use that number, so Open has to succeed first.
    /// </summary>
    public ushort Open() {
        _paths.CWDToRuntime();
        return dbLink(ref _dblink, ref _wLinkNo);
    }
    public ushort Close() {
        _paths.CWDToRuntime();
        return dbUnLink(_wLinkNo);
    }

    /// <summary>
    /// Empties the whole database behind the current link number through dbEmptyDB and returns its
    /// status code.
    /// </summary>
    public ushort DropAllTables() {
        _paths.CWDToRuntime();
        return dbEmptyDB(_wLinkNo);
    }

    public ushort DropTable(string tableName) {
      throw new System.Exception("Not implemented!");	
    }

    private DBLink _dblink;
    /// <summary>
    /// Link number written by dbLink during Open; it stays zero until then.
    /// </summary>
    private ushort _wLinkNo;
    private AccpacPaths _paths;
    public ushort LinkNo { 
        get { return _wLinkNo; }
    }


    /// <summary>
    /// Getters decode the raw bytes without trimming, so a value set as "ADMIN" reads back as
    /// "ADMIN" followed by three spaces in this 8-wide field.
    /// </summary>
    public string UserId {
        get { return Encode.MultiByteToString(_dblink.sUserID); }
        // Pads with spaces to SIZEOF_USERID characters. A longer value gives a negative count, and
        // the String constructor throws ArgumentOutOfRangeException; the other padded setters
        // behave the same way.
        set { _dblink.sUserID = Encode.StringToMultiByte(value + new String(' ', SIZEOF_USERID - value.Length)); }
    }
    public string ID
    {
        get { return Encode.MultiByteToString(_dblink.sID); }
        set { _dblink.sID = Encode.StringToMultiByte(value + new String(' ', Orgs.SIZEOF_DBUSER - value.Length)); }
    }
    public string PW {
        get { return Encode.MultiByteToString(_dblink.sPW); }
        set { _dblink.sPW = Encode.StringToMultiByte(value + new String(' ', Orgs.SIZEOF_DBPWD - value.Length)); }
    }
    public ushort Driver {
        get { return _dblink.wDriver; }
        set { _dblink.wDriver = value; }
    }
    public string Database {
        get { return Encode.MultiByteToString(_dblink.szDatabase); }
        set {
            // Unlike the other text fields, the database name gets Orgs.SIZEOF_DB characters of
            // padding plus one trailing null, filling the SIZEOF_DB + 1 width of szDatabase.
            _dblink.szDatabase = Encode.StringToMultiByte(value + new String(' ', Orgs.SIZEOF_DB - value.Length) + new String('\0',1));
        }
    }

        public ushort Flags {
        get { return _dblink.wFlags; }
        set { _dblink.wFlags = value; }
    }
    public string ProgramName {
        get { return Encode.MultiByteToString(_dblink.sProgramName); }
        set { _dblink.sProgramName = Encode.StringToMultiByte(value + new String(' ', SIZEOF_PGMNAME - value.Length)); }
    }
    /// <summary>
    /// Holds the process id set by the constructor unless a caller overwrites it.
    /// </summary>
    public int Task {
        get { return _dblink.hTask; }
        set { _dblink.hTask = value; }
    }

    public string OrgId {
        get { return Encode.MultiByteToString(_dblink.sOrgID); }
        set { _dblink.sOrgID = Encode.StringToMultiByte(value + new String(' ', Orgs.SIZEOF_ORGID - value.Length)); }
    }
    public string ProfileID {
        get { return Encode.MultiByteToString(_dblink.sProfile); }
        set { _dblink.sProfile = Encode.StringToMultiByte(value + new String(' ', SIZEOF_PROFID - value.Length)); }
    }

        #region structures
        /// <summary>
        /// Pack=1 removes alignment gaps, so each field follows the previous one directly and
        /// Marshal.SizeOf is the plain sum of the field widths.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,Pack=1)]
        private struct DBLink {
            public ushort wSizeDBLink;
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SIZEOF_USERID)]
            public byte[] sUserID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_DBUSER)]
            public byte[] sID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_DBPWD)]
            public byte[] sPW;

            public ushort wDriver;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_DB + 1)]
            public byte[] szDatabase;

            public ushort wFlags;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SIZEOF_PGMNAME)]
            public byte[] sProgramName;

            public int hTask;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_ORGID)]
            public byte[] sOrgID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SIZEOF_PROFID)]
            public byte[] sProfile;

#pragma warning disable 0169
            /// <summary>
            /// No property exposes this field, but it is still marshalled as SIZEOF_DATE bytes and
            /// counts toward wSizeDBLink.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray,
            SizeConst=SIZEOF_DATE)]
            public byte[] bcdSessionDate;
#pragma warning restore 0169
        }
        #endregion structures

        #region extern declarations
        [DllImport("a4wapi.dll",CharSet = CharSet.Ansi)]
        static extern ushort dbLink(ref DBLink lpLink, ref ushort lpwLinkNo);

        [DllImport("a4wapi.dll",CharSet= CharSet.Ansi)]
        static extern ushort dbUnLink(ushort wLinkNo);

        [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
        static extern ushort dbEmptyDB(ushort wLinkNo);
        #endregion extern declarations

        /// <summary>
        /// wSizeDBLink comes from Marshal.SizeOf, which uses the declared ByValArray widths rather
        /// than any managed array length. The string fields stay null until their setters run.
        /// </summary>
        public DBS() {
            _paths = new AccpacPaths(null);
            _dblink = new DBLink();
            _dblink.wSizeDBLink = (ushort)Marshal.SizeOf(typeof(DBLink));
            _dblink.hTask = Process.GetCurrentProcess().Id;
        }

    } // dbs
} // namespace InstallCheck
