/*
 * Describes a key: flag bits, a segment count and segment values.
 */
namespace InstallCheck {public class DCTKEY {
   public ushort	flgs;
   public ushort	numSegments;

   public ushort[]	segments;
}
} // namespace InstallCheck
