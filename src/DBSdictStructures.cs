/*
 * Describes a table: name, record length, flags, and its fields and keys with counts.
 */
namespace InstallCheck {public class DCTTABLE {
   public string		tableName;
   public ushort	reclen;
   public ushort	numFields;
   public ushort	numKeys;
   public ushort	flgs;
   public ushort	firstAuditFld;
   public DCTFIELD[]	fields;
   public DCTKEY[]	keys;
}
} // namespace InstallCheck
