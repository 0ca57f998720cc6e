/*
 * Reads one organization's site configuration record through a native library. Open gets a handle
 * for the shared data directory and marks the object open only on success. Get requires that
 * state, looks up the record keyed by a space-padded organization id, and copies the result into
 * the public fields. Close releases the handle. Open and Close return 0 without a native call when
 * already in the requested state, and every native call is preceded by _paths.CWDToRuntime().
 */
using System;
using System.Text;

using System.Runtime.InteropServices;


namespace InstallCheck {/// <summary>
/// Summary description for SITECNFG API Library.
/// </summary>
public class SITECNFG {
    #region fields


    /// <summary>
    /// Both client sizes work out to 60 bytes (16*4-4).
    /// </summary>
    private const int SIZEOF_CLIENTID = (16 * 4) - 4;
    private const int SIZEOF_CLIENTNAME = (16 * 4) - 4;
    private const int SIZEOF_CLIENTCONTACT = 35;
    private const int SIZEOF_DEALERNAME = 35;
    private const int SIZEOF_CONSULTANTNAME = 35;
    private const int SIZEOF_DBDATE = 5;
    private const int SIZEOF_FILLER = 11;

	/// <summary>
	/// Blocks a second open and any Get before Open; it is cleared only when sitecnfgClose reports
	/// success.
	/// </summary>
	private bool _isOpen = false;
	private int _handle;
    private AccpacPaths _paths;

    #region externals
	[DllImport("a4wapi.dll", EntryPoint="sitecnfgOpen",CharSet=CharSet.Ansi)]
	static extern int sitecnfgOpen(ref int handle, 
                                   string shareddatadirectory);

	[DllImport("a4wapi.dll", EntryPoint="sitecnfgClose",CharSet=CharSet.Ansi)]
	static extern int sitecnfgClose(int handle);
	
	[DllImport("a4wapi.dll", EntryPoint="sitecnfgGet",CharSet=CharSet.Ansi)]
	static extern int sitecnfgGet(int handle, 
                                  ref SITECNFGREC rec, 
                                  int recsize);

	[DllImport("a4wapi.dll", EntryPoint="sitecnfgInit",CharSet=CharSet.Ansi)]
	static extern int sitecnfgInit(ref SITECNFGREC rec, 
                                   int recsize);
    #endregion externals

    #endregion fields

    #region structures
    /// <summary>
    /// Pack=1 keeps fields adjacent, and Get passes the marshalled size of this layout as recsize.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct SITECNFGREC {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Orgs.SIZEOF_ORGID)]
        public char[] bOrgID;
        /// <summary>
        /// Converts between the char array and a string. The setter keeps whatever length it is
        /// given, so Get pads the key to Orgs.SIZEOF_ORGID before assigning it.
        /// </summary>
        public string orgId {
            get { return new string(bOrgID); }
            set { bOrgID = value.ToCharArray(); }
        }

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SIZEOF_CLIENTID)]
        public string bClientID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SIZEOF_CLIENTNAME)]
        public byte[] bClientName;

        /// <summary>
        /// Non-zero means opted in; Get turns it into the optIn bool.
        /// </summary>
        public ushort wOptIn;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SIZEOF_DBDATE)]
        public byte[] bDateToCallHome;

        public ushort wCallHomeFailures;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SIZEOF_DBDATE)]
        public byte[] bLastCallHome;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SIZEOF_DEALERNAME)]
        public string bDealerName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SIZEOF_CONSULTANTNAME)]
        public string bConsultantName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SIZEOF_CLIENTCONTACT)]
        public string bClientContact;

        [MarshalAs(UnmanagedType.ByValArray,SizeConst=SIZEOF_FILLER)]
        public byte[] bFiller;
    }
    #endregion structures

	public SITECNFG() {
        _paths = new AccpacPaths(null);
    }
	public int Open() {
        if(_isOpen) { 
            return 0;
        }
        _paths.CWDToRuntime();
        // The handle is written through ref. On a non-zero result _isOpen stays false and the
        // error code is returned.
        int err = sitecnfgOpen(ref _handle, _paths.SharedDataPath);
        _isOpen = err==0;
        return err;
	}
	public int Close() {
        if(!_isOpen) { 
            return 0; 
        }
        _paths.CWDToRuntime();
        int err =  sitecnfgClose(_handle);
        if(err== 0) {  _isOpen = false; }
        return err;
	}

	/// <summary>
	/// Throws ApplicationException unless Open has succeeded. If sitecnfgGet returns non-zero, Get
	/// returns that code at once and the public fields keep their earlier values.
	/// </summary>
	public int Get(string key) {
        if(!_isOpen) {
            throw new ApplicationException("config file not open");
        }

        _paths.CWDToRuntime();

        SITECNFGREC rec = new SITECNFGREC();
        // The key is space-padded to Orgs.SIZEOF_ORGID characters; a longer key makes the String
        // constructor throw.
        rec.orgId = key + new String(' ', Orgs.SIZEOF_ORGID - key.Length);

        int recsize = Marshal.SizeOf(typeof(SITECNFGREC));
        int err= sitecnfgGet(_handle, ref  rec, recsize);
        if(err!=0) { return err; }
        orgID = rec.orgId;
        clientID = rec.bClientID;
        // ASCII decoding turns bytes above 127 into '?' and keeps padding and zero bytes. The
        // untouched bytes are also kept in abClientName.
        clientName = Encoding.ASCII.GetString(rec.bClientName);
        dealerName = rec.bDealerName;
        consultantName = rec.bConsultantName;
        contactName = rec.bClientContact;
        optIn = rec.wOptIn != 0;
        abClientName = rec.bClientName;

        return err;
	}

    /// <summary>
    /// Set only by a successful Get; until then the strings are null and optIn is false.
    /// </summary>
    public String orgID;
    public String clientID;
    public String clientName;
    public bool optIn;
    public String dealerName;
    public String consultantName;
    public String contactName;

    public byte[] abClientName;
} // class SITECNFG
} // namespace InstallCheck
