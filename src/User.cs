/*
 * Wraps the native user API in a4wapi.dll in the same pattern as the org wrapper. One instance
 * owns a UserStruct buffer and a numeric handle; Open obtains the handle, and each record method
 * refreshes wSize and passes the buffer by reference, so reads fill it and writes send it. Only
 * UserID can be set from managed code, while UserName and Language come back from the last record
 * read. Open, Close and the record methods turn a missing DLL into -1, and a separate property
 * decides password-complexity support from the runtime's accpac.exe file version.
 */
using System;
using System.Runtime.InteropServices;

namespace InstallCheck
 {
   public class User
   {
     #region Constants

     /// <summary>
     /// SIZEOF_USERNAME and SIZEOF_LANGID size the UserStruct arrays. The user ID width comes from
     /// DBS.SIZEOF_USERID instead.
     /// </summary>
     public const UInt16 SIZEOF_USERNAME = 60;
     public const UInt16 SIZEOF_LANGID = 3;
     public const UInt16 SIZEOF_WINDOWS_USER = 256;
     public const UInt16 SIZEOF_WINDOWS_DOMAIN = 256;
     public const UInt16 SIZEOF_WINDOWS_PASSWORD = 256;

     #endregion

     #region Private members

     UserStruct _user;
     /// <summary>
     /// A 32-bit handle where 0 means not open. Open, Close and the finalizer all test it.
     /// </summary>
     UInt32 _handleUser;

     AccpacPaths _paths;
     #endregion

     #region Dll imports
     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrOpen(Int32 reserved, ref UInt32 handle);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrClose(UInt32 handle);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrGet(UInt32 handle, ref UserStruct user);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrGetGE(UInt32 handle, ref UserStruct user);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrGetNext(UInt32 handle, ref UserStruct user);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrGetLE(UInt32 handle, ref UserStruct user);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrGetPrev(UInt32 handle, ref UserStruct user);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrInsert(UInt32 handle, ref UserStruct user);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrUpdate(UInt32 handle, ref UserStruct user);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrDelete(UInt32 handle, ref UserStruct user);

     /// <summary>
     /// These entry points take raw pointers for their string arguments, so a caller must pass
     /// pointers to native string buffers, not .NET strings.
     /// </summary>
     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrValidate(Int32 reserved, IntPtr userid, IntPtr pw);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrWinUsersExist(Int32 reserved);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrValidateWinUser(Int32 reserved, IntPtr domain, IntPtr winuserid,
                                             IntPtr pw);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrGetUserID(Int32 reserved, IntPtr domain, IntPtr winuserid,
                                     IntPtr userid);

     [DllImport("a4wapi.dll", CharSet = CharSet.Ansi)]
     static extern Int32 usrDisabled(IntPtr userid);

     #endregion

     #region Constructors

     public User()
     {
       _paths = new AccpacPaths(null);
       _user = new UserStruct();
       _handleUser = 0;

     }

     #endregion

     #region FSDK functions

     /// <summary>
     /// Returns 0 without a native call while a handle is already held.
     /// </summary>
     public Int32 Open()
     {
       int returnValue;
       try
       {
         _paths.CWDToRuntime();

         if (_handleUser == 0)
         {
           returnValue = usrOpen(0, ref _handleUser);
         }
         else
         {
           returnValue = 0;
         }
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     /// <summary>
     /// The handle is reset only after usrClose returns 0, so a failed close keeps it for a retry.
     /// </summary>
     public Int32 Close()
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         returnValue = 0;
         if (_handleUser != 0)
         {
           returnValue = usrClose(_handleUser);
           if (returnValue == 0)
           {
             _handleUser = 0;
           }
         }
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     public Int32 Get()
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         returnValue = usrGet(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     /// <summary>
     /// Writes the key into the buffer before usrGet reads it. A null sUserId throws
     /// NullReferenceException from the UserID setter, which the DllNotFoundException handler does
     /// not catch.
     /// </summary>
     public Int32 Get(string sUserId)
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         UserID = sUserId;
         returnValue = usrGet(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     public Int32 GetGE()
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         returnValue = usrGetGE(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     /// <summary>
     /// Same key-then-read sequence as Get(string), through usrGetGE.
     /// </summary>
     public Int32 GetGE(string sUserId)
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         UserID = sUserId;
         returnValue = usrGetGE(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     /// <summary>
     /// Uses whatever key the buffer already holds from an earlier read or UserID assignment.
     /// </summary>
     public Int32 GetLE()
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         returnValue = usrGetLE(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     public Int32 GetLE(string sUserId)
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         UserID = sUserId;
         returnValue = usrGetLE(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     /// <summary>
     /// Sends the buffer exactly as the previous call left it.
     /// </summary>
     public Int32 GetNext()
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         returnValue = usrGetNext(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     public Int32 GetPrev()
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         returnValue = usrGetPrev(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     /// <summary>
     /// Sends the buffer as it stands. Only UserID has a setter, so the other fields hold whatever
     /// the last read left, or null arrays on a fresh instance.
     /// </summary>
     public Int32 Insert()
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         returnValue = usrInsert(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     public Int32 Update()
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         returnValue = usrUpdate(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     public Int32 Delete()
     {
       Int32 returnValue;

       try
       {
         _paths.CWDToRuntime();
         _user.wSize = (UInt16)Marshal.SizeOf(typeof(UserStruct));
         returnValue = usrDelete(_handleUser, ref _user);
       }
       catch (DllNotFoundException)
       {
         returnValue = -1;
       }

       return returnValue;
     }

     #endregion

     #region User properties

     public string UserID
     {
       get
       {
         // TrimEnd() removes the padding spaces the setter adds.
         return Encode.MultiByteToString(_user.bUserID).TrimEnd();
       }
       set
       {
         // Pads with spaces to DBS.SIZEOF_USERID characters so the array fills the fixed field. A
         // longer value makes the pad count negative and throws ArgumentOutOfRangeException.
         _user.bUserID = Encode.StringToMultiByte(value + new String(' ', DBS.SIZEOF_USERID - value.Length));
       }
     }

     public string UserName
     {
       get { return Encode.MultiByteToString(_user.bUserName).TrimEnd(); }
     }

     public string Language
     {
       get { return Encode.MultiByteToString(_user.bLanguageID).TrimEnd(); }
     }

     public Boolean SupportsIncreasedPasswordComplexity
     {
       get
       {
         try
         {
           string[] versionSplitResult = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(_paths.RuntimePath, "accpac.exe")).FileVersion.Split('.');
           int major = System.Convert.ToInt32(versionSplitResult[0]);
           int feature = System.Convert.ToInt32(versionSplitResult[1]);

           // 6.9.x (ufu_version >= '2')
           if (major >= 6 && feature == 9 && string.Compare(Helper.ProductUpdate, "2", StringComparison.Ordinal) >= 0 || major > 6)
           {
             // && binds tighter than ||, so this line is reached for any major above 6, or for
             // major 6 with feature 9 and ProductUpdate ordinally at or above "2". For example,
             // 7.0 passes, but 6.8, or 6.9 with update "1", does not.
             return true;
           }
           return false;
         }
         catch
         {
           return false;
         }
       }
     }
     #endregion

     #region Destructor
     /// <summary>
     /// Calls CWDToRuntime before usrClose, as the other methods do, and ignores the close result.
     /// </summary>
     ~User()
     {
       // Ensure users are closed
       if (_handleUser != 0)
       {
         _paths.CWDToRuntime();
         usrClose(_handleUser);
         _handleUser = 0;
       }
     }
     #endregion

     #region FSDK <user> structure
     /// <summary>
     /// Byte-packed sequential layout. wSize is set to Marshal.SizeOf of this struct before every
     /// native call.
     /// </summary>
     [StructLayout(LayoutKind.Sequential, Pack = 1)]
     internal struct UserStruct
     {
       public UInt16 wSize;                    // Size of data structure for ABI version control.

       [MarshalAs(UnmanagedType.ByValArray, SizeConst = DBS.SIZEOF_USERID)]
       public byte[] bUserID;                       // User ID

       [MarshalAs(UnmanagedType.ByValArray, SizeConst = User.SIZEOF_USERNAME)]
       public byte[] bUserName;                    // User Name

       /// <summary>
       /// Eight bytes that keep wAcctType and the later fields at their offsets. No member here
       /// reads or writes it.
       /// </summary>
       [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
       public byte[] bBufUnused;					// Unused space

       /// <summary>
       /// wAcctType and wAcctStatus have no property, so managed code neither reads nor sets them.
       /// </summary>
       public UInt16 wAcctType;					// Account type

       public UInt16 wAcctStatus;					// Account status

       [MarshalAs(UnmanagedType.ByValArray, SizeConst = User.SIZEOF_LANGID)]
       public byte[] bLanguageID;					// User Language

     }
     #endregion

   }

}
