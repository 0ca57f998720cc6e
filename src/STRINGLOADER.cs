/*
 * Loads a module with LoadLibrary and reads its string resources by id; the module stays loaded
 * until Dispose or the finalizer frees it.
 */
using System;

using System.Runtime.InteropServices;

namespace InstallCheck {   public class StringLoader
    : IDisposable {

        private readonly IntPtr _libPtr;

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        static extern IntPtr LoadLibrary(string filename);

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        static extern bool FreeLibrary(IntPtr lib);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern int LoadString(IntPtr hInstance, int uId, out IntPtr resource, int bufferMax);

        /// <summary>
        /// A zero handle throws Win32Exception, so a constructed loader always holds a loaded
        /// module.
        /// </summary>
        public StringLoader(string filename) {
            _libPtr = LoadLibrary(filename);
            if (_libPtr == IntPtr.Zero) {
                throw new System.ComponentModel.Win32Exception();
            }
        }

        public string Load(int id) {
            IntPtr resource;
            // With bufferMax zero, LoadString copies nothing and instead returns a read-only
            // pointer into the resource with its length in characters. That text has no
            // terminating null, so the length is passed explicitly. A zero length, such as for a
            // missing id, gives null.
            int length = LoadString(_libPtr, id, out resource, 0);
            if (length != 0) {
                return Marshal.PtrToStringAuto(resource, length);
            }
            return null;
        }
        /// <summary>
        /// Suppressing finalization stops the finalizer from freeing the module a second time after
        /// an explicit Dispose.
        /// </summary>
        public void Dispose() {
            FreeLibrary(_libPtr);
            GC.SuppressFinalize(this);
        }
        ~StringLoader() {
            Dispose();
        }
    } // class StringLoader
} // namespace InstallCheck
