/*
 * Describes one record field: name, byte offset, length, type code, decimals.
 */
namespace InstallCheck {public class DCTFIELD {
   public string	fieldName;
   public ushort	offset;
   public ushort	length;
   public ushort	type;
   public ushort	numDecimals;
}
} // namespace InstallCheck
