/*
 * Converts between strings and bytes using the system's default code page, for the fixed-width
 * text fields in native records.
 */
using System.Text;

namespace InstallCheck {
    public class Encode {
        public static string MultiByteToString(byte[] bytes) {
            Encoding encdg =
                Encoding.GetEncoding(Encoding.Default.CodePage);
            // GetCharCount sizes the buffer so that GetChars fills it exactly. Padding spaces and
            // any zero bytes stay in the result as characters.
            char[] chars = new char[encdg.GetCharCount(bytes, 0, bytes.Length)];
            encdg.GetChars(bytes, 0, bytes.Length, chars, 0);
            return new string(chars);
        }

        public static string MultiByteToString(byte[] bytes, int offset, int length) {
            Encoding encdg =
                Encoding.GetEncoding(Encoding.Default.CodePage);
            char[] chars = new char[encdg.GetCharCount(bytes, offset, length)];
            encdg.GetChars(bytes, offset, length, chars, 0);
            return new string(chars);
        }

        public static byte[] StringToMultiByte(string str) {
            return Encoding.GetEncoding(Encoding.Default.CodePage).GetBytes(str);
        }        
    }

} // namespace InstallCheck
