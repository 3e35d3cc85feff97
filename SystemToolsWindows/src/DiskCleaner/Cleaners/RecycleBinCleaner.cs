/*
 * Reports the user's home-drive recycle bin as one scanned-and-found entry, then empties it
 * through shell32 with no confirmation, progress window or sound. The scan calls SHQueryRecycleBin
 * with a struct layout chosen by process bitness, retrying with the other layout when the first
 * call returns a nonzero HRESULT. The clean step needs a DiskItem of this cleaner's type from the
 * scan and moves its count and size into either the deleted or the failed totals, depending on
 * whether emptying threw. Both the per-cleaner fields and the shared RunningTotals are updated.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Linq;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilizr.Windows;
using Utilizr.Info;


namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    public class RecycleBinCleaner : AbstractCleaner
    {
        // Optotions found here: https://msdn.microsoft.com/en-us/library/windows/desktop/bb762164(v=vs.85).aspx
        private static readonly uint SHERB_NOCONFIRMATION = 1;
        private static readonly uint SHERB_NOPROGRESSUI = 2;
        private static readonly uint SHERB_NOSOUND = 4;

        [DllImport("shell32.dll")]
        private static extern int SHEmptyRecycleBin(IntPtr hWnd, string pszRootPath, uint dwFlags);

        public override DiskCleanerType CleanerType => DiskCleanerType.RECYCLE_BIN;

        protected override void StartScanWork(DiskCleanerInfo info)
        {
            try
            {
                // The whole bin becomes a single entry, so the scanned and found figures below are
                // always identical.
                SHQUERYRBINFO_AnyBit recycleBin = QueryRecycleBin(info.UserHomeDrive);
                // The per-cleaner fields are assigned, while RunningTotals, which is shared across
                // cleaners, is incremented.
                ItemScannedCount = recycleBin.i64NumItems;
                RunningTotals.Scanned += recycleBin.i64NumItems;
                ItemScannedByteCount = recycleBin.i64Size;
                RunningTotals.ScannedBytes += recycleBin.i64Size;
                OnItemScanned(GetLocation(info.UserSID), ItemScannedByteCount, recycleBin.i64NumItems);

                ItemsFoundCount = recycleBin.i64NumItems;
                RunningTotals.Found += recycleBin.i64NumItems;
                ItemsFoundByteCount = recycleBin.i64Size;
                RunningTotals.FoundBytes += recycleBin.i64Size;
                OnItemFound(GetLocation(info.UserSID), ItemsFoundByteCount, recycleBin.i64NumItems);
            }
            catch (Exception e)
            {
                // On failure no counts or events are produced, so the scan step ends with nothing
                // found for this cleaner.
                Log.Exception(LogCat, e, Trans._p("DiskCleaner", "exception_default_msg"));
            }
        }

        protected override void StartCleanWork(DiskCleanerInfo info, IEnumerable<DiskItem> itemsToDelete)
        {
            // Only the first item of this cleaner's type is used. If there is none, the method
            // throws before the bin is touched.
            var item = itemsToDelete.FirstOrDefault(p => p.CleanerType == CleanerType);
            if (item == null)
            {
                throw new ArgumentException(String.Format(Trans._p("DiskCleaner", "arg_exception_delete_call"), Trans._p("Variables", "items_name_label"), typeof(DiskItem).Name, CleanerType));
            }

            try
            {
                // Only an exception from this call routes the item into the failed totals in the
                // catch block.
                EmptyRecycleBinImpl(info.UserHomeDrive);
                // The deleted figures reuse the item's scanned values rather than querying the bin
                // again. For example, an item with Represents 12 and Bytes 3000 adds 12 items and
                // 3000 bytes.
                ItemsDeletedCount = item.Represents;
                RunningTotals.Deleted += item.Represents;
                ItemsDeletedByteCount = item.Bytes;
                RunningTotals.DeletedBytes += item.Bytes;
                OnItemDeleted(GetLocation(info.UserSID), item.Bytes, true, item.Represents);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, Trans._p("DiskCleaner", "exception_default_msg"));
                ItemsDeletedFailedCount = item.Represents;
                RunningTotals.DeleteFailed += item.Represents;
                ItemsDeletedFailedByteCount = item.Bytes;
                RunningTotals.DeleteFailedBytes += item.Bytes;

                OnItemDeleted(GetLocation(info.UserSID), item.Bytes, false, item.Represents);

            }
        }

        /// <summary>
        /// Empties the bin on the given drive. An empty root path asks the shell to empty the bins on
        /// all drives, not just the user's home drive.
        /// </summary>
        public virtual void EmptyRecycleBinImpl(string drive)
        {
            // IntPtr.Zero gives the shell call no owner window. The drive string is passed through
            // unchanged.
            SHEmptyRecycleBin(IntPtr.Zero, drive, SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND);
        }

        private string GetLocation(string userSID)
        {
            string location;
            // Both branches produce a translated label with the user's SID appended. Only the
            // label key differs between XP-or-lower and later systems.
            if (Platform.IsXPOrLower)
            {
                //windows XP
                location = Trans._p("recyclebin NTreader_path userSID_label x", Messages.ntcleaner_logging_msg) + userSID;
            }
            else
            {
                //All other versions
                location = Trans._p("recyclebin winxpreader_path userSID_label x", Messages.recyclebin_64bit_logging_msg) + userSID;
            }
            return location;
        }

        private SHQUERYRBINFO_AnyBit QueryRecycleBin(string drive)
        {
            // The layout matching the process bitness is tried first. The other layout serves only
            // as a fallback.
            if (Platform.Is64BitProcess)
            {
                return QueryX64(drive);
            }

            return QueryX86(drive);
        }

        private static SHQUERYRBINFO_AnyBit QueryX86(string drive)
        {
            int res;
            RecycleBinX86.SHQUERYRBINFO x86Info = RecycleBinX86.QueryRecycleBinX86(drive, out res);

            // Zero is S_OK. Any other result falls through to the other layout, whose values are
            // returned even if that call fails too.
            if (res == 0)
            {
                return new SHQUERYRBINFO_AnyBit()
                {
                    cbSize = x86Info.cbSize,
                    i64NumItems = x86Info.i64NumItems,
                    i64Size = x86Info.i64Size
                };
            }

            // This result's HRESULT is not examined, so the caller receives whatever the struct
            // holds after the call.
            RecycleBinX64.SHQUERYRBINFO x64Info = RecycleBinX64.QueryRecycleBinX64(drive, out res);
            return new SHQUERYRBINFO_AnyBit()
            {
                cbSize = x64Info.cbSize,
                i64NumItems = x64Info.i64NumItems,
                i64Size = x64Info.i64Size
            };
        }

        private static SHQUERYRBINFO_AnyBit QueryX64(string drive)
        {
            int res;
            RecycleBinX64.SHQUERYRBINFO x64Info = RecycleBinX64.QueryRecycleBinX64(drive, out res);

            // This mirrors QueryX86 in the opposite order: a successful 64-bit query returns at
            // once, and otherwise the 32-bit layout is tried.
            if (res == 0)
            {
                return new SHQUERYRBINFO_AnyBit()
                {
                    cbSize = x64Info.cbSize,
                    i64NumItems = x64Info.i64NumItems,
                    i64Size = x64Info.i64Size
                };
            }

            RecycleBinX86.SHQUERYRBINFO x86Info = RecycleBinX86.QueryRecycleBinX86(drive, out res);
            return new SHQUERYRBINFO_AnyBit()
            {
                cbSize = x86Info.cbSize,
                i64NumItems = x86Info.i64NumItems,
                i64Size = x86Info.i64Size
            };
        }

        private static class RecycleBinX86
        {
            /// <summary>
            /// Sequential layout of int, long, long with Pack = 4 puts the fields at offsets 0, 4
            /// and 12, giving a 20-byte struct.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            public struct SHQUERYRBINFO
            {
                public int cbSize;
                public long i64Size;
                public long i64NumItems;
            }

            [DllImport("shell32.dll")]
            private static extern int SHQueryRecycleBin(string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

            /// <summary>
            /// C# version of the SHQueryRecycleBin function
            /// </summary>
            /// <param name="drive">Drive or path for which to query the Recycle Bin. If NULL, the overall Recycle Bin folder is queried.</param>
            /// <returns>An SHQUERYRBINFO, containing the recycle bin size and number of items in the bin+</returns>
            public static SHQUERYRBINFO QueryRecycleBinX86(string drive, out int hresult)
            {
                var info = new SHQUERYRBINFO();
                // cbSize must hold the struct's marshalled size before the call, so the shell can
                // tell which layout it was given.
                info.cbSize = Marshal.SizeOf(typeof(SHQUERYRBINFO));
                hresult = SHQueryRecycleBin(drive, ref info);

                return info;
            }
        }

        private static class RecycleBinX64
        {
            /// <summary>
            /// With Pack = 8 the two longs are aligned to offsets 8 and 16, giving a 24-byte
            /// struct. This is why the two layouts are not interchangeable.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 8)]
            public struct SHQUERYRBINFO
            {
                public int cbSize;
                public long i64Size;
                public long i64NumItems;
            }

            [DllImport("shell32.dll")]
            private static extern int SHQueryRecycleBin(string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

            /// <summary>
            /// C# version of the SHQueryRecycleBin function
            /// </summary>
            /// <param name="drive">Drive or path for which to query the Recycle Bin. If NULL, the overall Recycle Bin folder is queried.</param>
            /// <returns>An SHQUERYRBINFO, containing the recycle bin size and number of items in the bin+</returns>
            public static SHQUERYRBINFO QueryRecycleBinX64(string drive, out int hresult)
            {
                var info = new SHQUERYRBINFO();
                // Here Marshal.SizeOf yields 24, compared with 20 for the Pack = 4 struct.
                info.cbSize = Marshal.SizeOf(typeof(SHQUERYRBINFO));
                hresult = SHQueryRecycleBin(drive, ref info);

                return info;
            }
        }

        /// <summary>
        /// This bitness-neutral copy lets the scan code read the same three fields whichever native
        /// layout answered the query.
        /// </summary>
        public struct SHQUERYRBINFO_AnyBit
        {
            public int cbSize;
            public long i64Size;
            public long i64NumItems;
        }
    }
}
