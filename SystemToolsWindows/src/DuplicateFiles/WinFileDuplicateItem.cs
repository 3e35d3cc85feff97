/*
 * Represents one file in a duplicate group: its path, its size, its creation and modification
 * times stored as Unix-second integers, and a bindable pending-delete flag. Every setter raises
 * PropertyChanged. Setting IsDeletePending also raises IsDeletePendingChanged, which the owning
 * group listens to. Icon and thumbnail properties forward to OwnerGroup, so it must be assigned
 * before they are read. Delete removes the file through the Win32 API and reports failure as a
 * Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.FileSystem;
using Utilizr.Logging;
using Utilizr.Shell.Resources;
using Utilizr.Windows;
using Utilizr.Windows.Util;
using Utilzr.WPF;

namespace SystemToolsWindows.DuplicateFiles
{
    [DebuggerDisplay("FileName = {FileName}, Timestamp = {Timestamp}")]
    public class WinFileDuplicateItem : IFileDuplicateItem, INotifyPropertyChanged, IFileDuplicateListViewItem
    {
        private string _filePath;
        private long _size;
        /// <summary>
        /// Seconds since the Unix epoch in UTC, as produced by ToUnixTimestamp in the constructor;
        /// the same holds for the modified field below.
        /// </summary>
        private int _creationTimestampUtc;
        private int _modifiedTimestampUtc;
        private bool _isDeletePending;
        private bool _warnAllCopiesPendingDelete;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler IsDeletePendingChanged;

        public string FileExtension
        {
            get { return Path.GetExtension(FilePath); }
        }
        public string FileName
        {
            get { return Path.GetFileName(FilePath); }
        }
        public string FolderPath
        {
            get { return PathHelper.GetDirectoryName(FilePath); }
        }
        public string FilePath
        {
            get { return _filePath; }
            // Raises a notification for each listed name; the path-based properties above have no
            // backing fields, so their values change with this one.
            set { _filePath = value; OnPropertyChanged(ga.iz.er(), ga.iz.eS(), ga.iz.es()); }
        }
        public long Size
        {
            get { return _size; }
            set { _size = value; OnPropertyChanged(ga.iz.eT()); }
        }
        public string CreatedText
        {
            // Converts the stored UTC seconds back to a DateTime and then to local time before
            // formatting; ModifiedText does the same.
            get { return string.Format(ga.iz.et(), CreationTimestampUtc.ToDateTime(DateTimeKind.Utc).ToLocalTime()); }
        }
        public int CreationTimestampUtc
        {
            get { return _creationTimestampUtc; }
            set { _creationTimestampUtc = value; OnPropertyChanged(ga.iz.eU(), ga.iz.eu()); }
        }
        public string ModifiedText
        {
            get { return string.Format(ga.iz.et(), ModifiedTimestampUtc.ToDateTime(DateTimeKind.Utc).ToLocalTime()); }
        }
        public int ModifiedTimestampUtc
        {
            get { return _modifiedTimestampUtc; }
            set { _modifiedTimestampUtc = value; OnPropertyChanged(ga.iz.eV(), ga.iz.ev()); }
        }
        public bool IsDeletePending
        {
            get { return _isDeletePending; }
            // IsDeletePendingChanged is raised on every set, even when the value is unchanged, and
            // the group's handler uses it to recompute warnings and counts.
            set { _isDeletePending = value; OnPropertyChanged(ga.iz.eW(), ga.iz.ew()); OnIsDeletePendingChanged(); }
        }
        public bool WarnAllCopiesPendingDelete
        {
            get { return _warnAllCopiesPendingDelete; }
            // Written by the owning group, which sets the same value on all members depending on
            // whether every copy is pending.
            set { _warnAllCopiesPendingDelete = value; OnPropertyChanged(ga.iz.ew()); }
        }
        public WinFileDuplicateGroup OwnerGroup { get; set; }
        public ICommand ShowFileCommand { get; }
        public ICommand ShowFolderCommand { get; }

        // IFileDuplicateListViewItem Members
        public byte[] Icon { get { return OwnerGroup.Icon; } }
        /// <summary>
        /// Like Icon above, these read through OwnerGroup and throw NullReferenceException if it
        /// has not been assigned.
        /// </summary>
        public byte[] ThumbnailSmall { get { return OwnerGroup.ThumbnailSmall; } }
        public byte[] ThumbnailLarge { get { return OwnerGroup.ThumbnailLarge; } }
        public bool ShowPreviewNotThumbnail { get { return OwnerGroup.ShowPreviewNotThumbnail; } }

        public WinFileDuplicateItem(string filePath, long size, DateTime creationTimeUtc, DateTime modifiedTimeUtc)
        {
            FilePath = filePath;
            Size = size;
            // DateTime values are reduced to int Unix seconds here, and the text properties
            // convert them back.
            CreationTimestampUtc = creationTimeUtc.ToUnixTimestamp(DateTimeKind.Utc);
            ModifiedTimestampUtc = modifiedTimeUtc.ToUnixTimestamp(DateTimeKind.Utc);
            // Both command properties hold one shared RelayCommand instance, which calls ShowFile.
            ShowFolderCommand = ShowFileCommand = new RelayCommand((o) => { ShowFile(); });
        }

        public void ShowFile()
        {
            try
            {
                // Returns quietly when the file is gone; any other failure is logged rather than
                // thrown.
                if (!FilePath.FileExists())
                    return;

                // Opens the containing folder and passes the file name so that file is shown
                // within it.
                FolderPath.ShowItemsInExplorer(Path.GetFileName(FilePath));
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }
        public void ShowFolder()
        {
            try
            {
                // Returns quietly when the folder is gone; errors are logged, not thrown.
                if (!FolderPath.DirectoryExists())
                    return;

                FolderPath.ShowItemsInExplorer();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }
        public bool Exists()
        {
            return FilePath.FileExists();
        }
        public void Delete()
        {
            // The path is converted with UncFullPath before the call. DeleteFileW returns zero on
            // failure, and the last Win32 error code goes into the thrown exception.
            var uncPath = FilePath.UncFullPath();
            var retVal = Win32.DeleteFileW(uncPath);
            if (retVal == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), ga.iz.eX() + uncPath);
            }
        }

        public void InvalidateLocale()
        {
            // Re-raises the listed names so values that depend on the locale are re-read.
            OnPropertyChanged(ga.iz.eT(), ga.iz.ev(), ga.iz.eu());
        }

        protected virtual void OnIsDeletePendingChanged()
        {
            // Does nothing when there are no subscribers.
            IsDeletePendingChanged?.Invoke(this, new EventArgs());
        }
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
