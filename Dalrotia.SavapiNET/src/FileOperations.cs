using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Contains the actual file system operations.
    /// </summary>
    internal class FileOperations
    {
        /// <summary>
        /// Holds function pointers to the actual file system operations.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class FileOperationsData
        {
            internal FopsOpenDelegate Open;
            internal FopsCloseDelegate Close;
            internal FopsReadDelegate Read;
            internal FopsWriteDelegate Write;
            internal FopsTellDelegate Tell;
            internal FopsSeekDelegate Seek;
            internal FopsGetFileAttrDelegate GetFileAttr;
            internal FopsSetFileAttrDelegate SetFileAttr;
            internal FopsGetFileSizeDelegate GetFileSize;
            internal FopsUnlinkDelegate Unlink;
            internal FopsRenameDelegate Rename;
            internal FopsAccessDelegate Access;
            internal FopsMallocDelegate Malloc;
            internal FopsFreeDelegate Free;
            internal FopsGetsDelegate Gets;
            internal FopsPutsDelegate Puts;
            internal FopsGetcDelegate Getc;
            internal FopsPutcDelegate Putc;
            internal FopsUngetcDelegate Ungetc;
            internal FopsFlushDelegate Flush;
            internal FopsGetLastErrorDelegate GetLastError;
        }

        // Function pointers to the actual file system operations.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsOpenDelegate(ref IntPtr handle, IntPtr fileName, int mode, IntPtr fileContext, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsCloseDelegate(ref IntPtr handle, IntPtr fopsContext);
        /// <summary>
        /// The buffer is marshalled out only, so the native side fills it and count should not
        /// exceed its length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsReadDelegate(IntPtr handle, [Out] byte[] buffer, ulong count, ref ulong nread, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsWriteDelegate(IntPtr handle, IntPtr buffer, ulong count, ref ulong nwritten, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsTellDelegate(IntPtr handle, ref long curpos, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsSeekDelegate(IntPtr handle, long offset, int wherefrom, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsGetFileAttrDelegate(IntPtr fileName, ref int attr, IntPtr fileContext, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsSetFileAttrDelegate(IntPtr fileName, int attr, IntPtr fileContext, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsGetFileSizeDelegate(IntPtr handle, ref long fsize, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsUnlinkDelegate(IntPtr fileName, IntPtr fileContext, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsRenameDelegate(IntPtr oldname, IntPtr newname, IntPtr fileContext, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsAccessDelegate(IntPtr fileName, int amode, IntPtr fileContext, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr FopsMallocDelegate(ulong size, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FopsFreeDelegate(IntPtr ptr, IntPtr fopsContext);
        /// <summary>
        /// Gets fills an unmanaged buffer of num bytes and returns a pointer into it, or zero;
        /// the caller owns the buffer and reads the result before releasing it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate IntPtr FopsGetsDelegate(IntPtr handle, IntPtr str, int num, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsPutsDelegate(IntPtr handle, [In][MarshalAs(UnmanagedType.LPStr)]string str, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsGetcDelegate(IntPtr handle, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsPutcDelegate(IntPtr handle, int character, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsUngetcDelegate(IntPtr handle, int character, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsFlushDelegate(IntPtr handle, IntPtr fopsContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int FopsGetLastErrorDelegate(IntPtr fopsContext);

        /// <summary>
        /// Unmanaged context supplied for file operations functions. Usually used by the fops callback to identify
        /// a specific callback instance.
        /// </summary>
        public IntPtr FopsContext { get; set; }
        public IntPtr FopsHandle { get; set; }
        private FileOperationsData fopsData;

        /// <summary>
        /// Constructor for the <see cref="FileOperations"/> class.
        /// </summary>
        /// <param name="savapiInstance">Unmanaged Savapi instance.</param>
        public FileOperations(IntPtr savapiInstance)
        {
            // Both outputs start at zero and are filled by SAVAPI_get_fops.
            IntPtr fops = new IntPtr(0);
            IntPtr context = new IntPtr(0);

            //import fops from C api
            Savapi.CheckResult(NativeMethods.SAVAPI_get_fops(savapiInstance, ref fops, ref context));

            // Each native function pointer in the table is turned into one of the delegates above.
            fopsData = (FileOperationsData)Marshal.PtrToStructure(fops, typeof(FileOperationsData));
            // The context from the native call is kept unless the three-argument constructor
            // overrides it.
            FopsContext = context;
        }

        /// <summary>
        /// Constructor for the <see cref="FileOperations"/> class.
        /// </summary>
        /// <param name="savapiInstance">Unmanaged Savapi instance.</param>
        /// <param name="fopsHandle">Unmanaged file ops handle.</param>
        /// <param name="fopsContext">Unmanaged file ops contextual data.</param>
        public FileOperations(IntPtr savapiInstance, IntPtr fopsHandle, IntPtr fopsContext) : this(savapiInstance)
        {
            FopsHandle = fopsHandle;
            FopsContext = fopsContext;
        }
        /// <summary>
        /// Opens a file or memory stream.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="mode"></param>
        /// <param name="fileContext"></param>
        /// <returns></returns>
        public int Open(IntPtr fileName, int mode, IntPtr fileContext)
        {
            var handle = FopsHandle;

            // Returns the native status code unchanged; no exception is raised on failure.
            var result = fopsData.Open(ref handle, fileName, mode, fileContext, FopsContext);

            // Written back so later Read, Seek and Close calls use the handle the native open
            // produced.
            FopsHandle = handle;

            return result;
        }
        /// <summary>
        /// Closes a previously opened file or memory stream.
        /// </summary>
        public int Close()
        {
            var handle = FopsHandle;

            // Close may reset the handle, so it is written back the same way as in Open.
            var result = fopsData.Close(ref handle, FopsContext);

            FopsHandle = handle;

            return result;
        }
        /// <summary>
        /// Reads from a previously opened file or memory stream.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        /// <param name="nread"></param>
        /// <returns></returns>
        public int Read(byte[] buffer, ulong count, ref ulong nread)
        {
            return fopsData.Read(FopsHandle, buffer, count, ref nread, FopsContext);
        }
        /// <summary>
        /// Writes to a previously opened file or memory stream.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        /// <param name="nwritten"></param>
        /// <returns></returns>
        public int Write(IntPtr buffer, ulong count, ref ulong nwritten)
        {
            return fopsData.Write(FopsHandle, buffer, count, ref nwritten, FopsContext);
        }
        /// <summary>
        /// Returns the current file pointer position.
        /// </summary>
        /// <param name="curpos"></param>
        /// <returns></returns>
        public int Tell(ref long curpos)
        {
            return fopsData.Tell(FopsHandle, ref curpos, FopsContext);
        }
        /// <summary>
        /// Moves the file position to a specified location.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="wherefrom"></param>
        /// <returns></returns>
        public int Seek(long offset, int wherefrom)
        {
            return fopsData.Seek(FopsHandle, offset, wherefrom, FopsContext);
        }
        /// <summary>
        /// Gets the attributes of an existing file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="attr"></param>
        /// <param name="fileContext"></param>
        /// <returns></returns>
        public int GetFileAttr(IntPtr fileName, ref int attr, IntPtr fileContext)
        {
            return fopsData.GetFileAttr(fileName, ref attr, fileContext, FopsContext);
        }
        /// <summary>
        /// Sets the attributes of an existing file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="attr"></param>
        /// <param name="fileContext"></param>
        /// <returns></returns>
        public int SetFileAttr(IntPtr fileName, int attr, IntPtr fileContext)
        {
            return fopsData.SetFileAttr(fileName, attr, fileContext, FopsContext);
        }
        /// <summary>
        /// Gets the file size from a previously opened file or memory stream.
        /// </summary>
        /// <param name="fsize"></param>
        /// <returns></returns>
        public int GetFileSize(ref long fsize)
        {
            return fopsData.GetFileSize(FopsHandle, ref fsize, FopsContext);
        }
        /// <summary>
        /// Deletes an existing file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileContext"></param>
        /// <returns></returns>
        public int Unlink(IntPtr fileName, IntPtr fileContext)
        {
            return fopsData.Unlink(fileName, fileContext, FopsContext);
        }
        /// <summary>
        /// Renames an existing file.
        /// </summary>
        /// <param name="oldname"></param>
        /// <param name="newname"></param>
        /// <param name="fileContext"></param>
        /// <returns></returns>
        public int Rename(IntPtr oldname, IntPtr newname, IntPtr fileContext)
        {
            return fopsData.Rename(oldname, newname, fileContext, FopsContext);
        }
        /// <summary>
        /// Checks whether the specified file exists.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="amode"></param>
        /// <param name="fileContext"></param>
        /// <returns></returns>
        public int Access(IntPtr fileName, int amode, IntPtr fileContext)
        {
            return fopsData.Access(fileName, amode, fileContext, FopsContext);
        }
        /// <summary>
        /// Allocates dynamic memory.
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public IntPtr Malloc(ulong size)
        {
            return fopsData.Malloc(size, FopsContext);
        }
        /// <summary>
        /// Frees dynamic memory.
        /// </summary>
        /// <param name="ptr"></param>
        public void Free(IntPtr ptr)
        {
            fopsData.Free(ptr, FopsContext);
        }
        /// <summary>
        /// Reads a string from the current position of a file or memory stream.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string Gets(string str, int num)
        {
            IntPtr buffer = Marshal.AllocHGlobal(Math.Max(num, 1));
            try
            {
                IntPtr result = fopsData.Gets(FopsHandle, buffer, num, FopsContext);
                return result == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(result);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        /// <summary>
        /// Writes a string to the current position of the file or memory stream.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public int Puts(string str)
        {
            return fopsData.Puts(FopsHandle, str, FopsContext);
        }
        /// <summary>
        /// Reads a character from the current position of the file or memory stream.
        /// </summary>
        /// <returns></returns>
        public int Getc()
        {
            return fopsData.Getc(FopsHandle, FopsContext);
        }
        /// <summary>
        /// Writes a character to the current position of the file or memory stream.
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public int Putc(int character)
        {
            return fopsData.Putc(FopsHandle, character, FopsContext);
        }
        /// <summary>
        /// Puts back a character read from the stream.
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public int Ungetc(int character)
        {
            return fopsData.Ungetc(FopsHandle, character, FopsContext);
        }
        /// <summary>
        /// Flushes the write buffer of the file or memory stream.
        /// </summary>
        /// <returns></returns>
        public int Flush()
        {
            return fopsData.Flush(FopsHandle, FopsContext);
        }
        /// <summary>
        /// Returns the last error code used by the file or memory stream.
        /// </summary>
        /// <returns></returns>
        public int GetLastError()
        {
            return fopsData.GetLastError(FopsContext);
        }
    }
}
