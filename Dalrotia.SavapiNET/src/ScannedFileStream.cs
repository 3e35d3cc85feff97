/*
 * Gives a scan callback stream-like access to the file being scanned by forwarding each call to a
 * FileOperations object. Methods that get a status code pass it to CheckResult, which turns any
 * failure into an IOException. Position and Seek both report the offset by asking Tell.
 */
using System;
using System.IO;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Gives access to the scanned file, use it in the initial callback of a Scanner instance.
    /// </summary>
    public class ScannedFileStream
    {
        private FileOperations fops;

        internal ScannedFileStream(IntPtr savapiInstance)
        {
            this.fops = new FileOperations(savapiInstance);
        }

        internal ScannedFileStream(IntPtr savapiInstance, IntPtr fopsHandle, IntPtr fopsContext)
        {
            this.fops = new FileOperations(savapiInstance, fopsHandle, fopsContext);
        }

        /// <summary>
        /// Only zero counts as success; any other code, positive or negative, raises an IOException
        /// with no message.
        /// </summary>
        internal static void CheckResult(int result)
        {
            if (result != 0)
            {
                throw new IOException();
            }
        }

        public long Position
        {
            get { return this.Tell(); }
            set { this.Seek(value, SeekOrigin.Begin); }
        }

        public long Size
        {
            get
            {
                long s = 0;
                CheckResult(fops.GetFileSize(ref s));
                return s;
            }
        }

        public ulong Read(byte[] buffer, ulong count)
        {
            ulong bytes = 0;
            CheckResult(fops.Read(buffer, count, ref bytes));
            return bytes;
        }

        public long Tell()
        {
            long pos = 0;
            CheckResult(fops.Tell(ref pos));
            return pos;
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            // Convert.ToInt32 turns SeekOrigin into its numeric value (Begin 0, Current 1, End 2).
            // The new offset is then read back through Tell instead of being computed here.
            CheckResult(fops.Seek(offset, Convert.ToInt32(origin)));
            return this.Tell();
        }

        public int ReadByte()
        {
            // The Getc result is returned without any check, so the caller must read end-of-file
            // or error from the value itself.
            return fops.Getc();
        }

        public void WriteByte(int character)
        {
            // Here only -1 counts as failure, unlike the nonzero rule in CheckResult.
            if (fops.Putc(character) == -1)
            {
                throw new IOException();
            }
        }

        public void Flush()
        {
            CheckResult(fops.Flush());
        }
    }
}
