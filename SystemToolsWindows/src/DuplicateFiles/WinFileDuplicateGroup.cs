/*
 * Holds a set of files that share one content hash and exposes them as a bindable list-view group
 * for the duplicate finder UI. AddDuplicate keeps the files sorted by path as they arrive. The
 * group subscribes to each file's IsDeletePendingChanged, so toggling one file recomputes the
 * all-copies warning on every member, re-raises PropertyChanged and raises
 * PendingDeleteCountChanged. The bulk select methods detach that handler while they edit items, so
 * only one round of notifications goes out. The preview choice, thumbnails and icon all come from
 * the file created first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Shell.Resources;
using Utilizr.Windows.Util;
using Utilzr.WPF;

namespace SystemToolsWindows.DuplicateFiles
{
    [DebuggerDisplay("OriginalItem.FileName={OriginalItem.FileName}, Hash={Hash}, AllItemsCount={AllItemsCount}")]
    public class WinFileDuplicateGroup : IFileDuplicateGroup, INotifyPropertyChanged, IFileDuplicateListViewItem
    {
        private string _hash;
        private bool _isSelected;
        private bool _isGroupToggled;
        /// <summary>
        /// Kept in ascending path order by AddDuplicate, and every member added through it has an
        /// IsDeletePendingChanged subscription that RemoveDuplicate undoes.
        /// </summary>
        private List<IFileDuplicateItem> _files;
        /// <summary>
        /// Set once by the static constructor; if that lookup throws, the field keeps its default
        /// value.
        /// </summary>
        private static readonly Uri _defaultIconUri;
        /// <summary>
        /// Filled once by the static constructor; ShowPreviewNotThumbnail matches the original
        /// file's extension against it.
        /// </summary>
        private static readonly List<string> _previewExtensions;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only from Item_IsDeletePendingChanged, that is when one member's flag is set
        /// individually; SelectAllForDelete and UnselectAll do not raise it.
        /// </summary>
        public event EventHandler PendingDeleteCountChanged;
        public event EventHandler GroupToggled;

        public string Hash
        {
            get { return _hash; }
            private set { _hash = value; OnPropertyChanged(ga.iz.ED()); }
        }
        public IFileDuplicateItem OriginalItem
        {
            // The earliest creation timestamp wins, and because OrderBy is stable a tie goes to
            // the file earlier in path order; like the three properties below, First() throws
            // InvalidOperationException once the group is empty.
            get { return _files.OrderBy(p => p.CreationTimestampUtc).First(); }
        }
        public IFileDuplicateItem LatestItem
        {
            get { return _files.OrderByDescending(p => p.CreationTimestampUtc).First(); }
        }
        public IFileDuplicateItem OldestModifiedItem
        {
            get { return _files.OrderBy(p => p.ModifiedTimestampUtc).First(); }
        }
        public IFileDuplicateItem LastModifiedItem
        {
            get { return _files.OrderByDescending(p => p.ModifiedTimestampUtc).First(); }
        }
        public ReadOnlyCollection<IFileDuplicateItem> AllItems
        {
            get { return _files.AsReadOnly(); }
        }
        public int AllItemsCount
        {
            get { return _files.Count; }
        }
        public bool HasDuplicates
        {
            get { return AllItemsCount > 1; }
        }
        public bool DeletingAllCopies
        {
            // Also true for an empty group, because All over no items returns true.
            get { return _files.All(p => p.IsDeletePending); }
        }
        public int DeletePendingCount
        {
            get { return _files.Count(p => p.IsDeletePending); }
        }

        public string DeletePendingOutOfTotalText
        {
            // For example, with 2 of 5 files pending, 2 and 5 are passed as the format arguments.
            get { return string.Format(ga.iz.Ed(), DeletePendingCount, AllItemsCount); }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(ga.iz.EE()); }
        }
        public bool IsGroupToggled
        {
            get { return _isGroupToggled; }
            set { _isGroupToggled = value; OnPropertyChanged(ga.iz.Ee()); }
        }
        public bool ShowPreviewNotThumbnail
        {
            get
            {
                // Path.GetExtension keeps the leading dot, so it is trimmed before the
                // case-insensitive match; photo.JPG gives JPG.
                var ext = Path.GetExtension(OriginalItem.FilePath).Trim('.');
                return _previewExtensions.Any(p => p.Equals(ext, StringComparison.InvariantCultureIgnoreCase));
            }
        }
        public byte[] ThumbnailLarge
        {
            // No fallback icon is passed here, so a failed large thumbnail falls straight back to
            // Icon.
            get { return GetThumbnail(256, 256); }
        }
        public byte[] ThumbnailSmall
        {
            get { return GetThumbnail(64, 64, ga.iz.EF()); }
        }
        public byte[] Icon
        {
            get { return OriginalItem.FilePath.GetIcon(_defaultIconUri); }
        }
        /// <summary>
        /// Starts true, so a new group counts as matching until a filter sets it otherwise.
        /// </summary>
        public bool FilterMatch { get; set; } = true;
        public ICommand GroupToggledCommand { get; }

        static WinFileDuplicateGroup()
        {
            _previewExtensions = new List<string>
            {
                ga.iz.Ef(), ga.iz.EG(), ga.iz.Eg(), ga.iz.EH(), ga.iz.Eh(), ga.iz.EI(),
                ga.iz.Ei(), ga.iz.EJ(), ga.iz.Ej(), ga.iz.EK(), ga.iz.Ek(), ga.iz.EL(), ga.iz.El(),
                ga.iz.EM(), ga.iz.Em(), ga.iz.EN(), ga.iz.En(), ga.iz.EO(), ga.iz.Eo(), ga.iz.EP(),
                ga.iz.Ep(), ga.iz.EQ(), ga.iz.Eq(), ga.iz.ER(), ga.iz.Er(), ga.iz.ES(), ga.iz.Es(),
                ga.iz.ET(), ga.iz.Et(), ga.iz.EU(), ga.iz.Eu(), ga.iz.EV(), ga.iz.Ev(), ga.iz.EW(),
                ga.iz.Ew(), ga.iz.EX(), ga.iz.Ex(), ga.iz.EY(), ga.iz.Ey(), ga.iz.EZ(), ga.iz.Ez(),
                ga.iz.eA(), ga.iz.ea(), ga.iz.eB(), ga.iz.eb(), ga.iz.eC(), ga.iz.ec(), ga.iz.eD(),
                ga.iz.ed(), ga.iz.eE(), ga.iz.ee(), ga.iz.eF(), ga.iz.ef(), ga.iz.eG(), ga.iz.eg(),
                ga.iz.eH(), ga.iz.eh(), ga.iz.ef(), ga.iz.eI(), ga.iz.eF(), ga.iz.ei(), ga.iz.eJ(),
                ga.iz.ej(), ga.iz.eK(), ga.iz.ek(), ga.iz.eL(), ga.iz.EV(), ga.iz.el(), ga.iz.eM(),
                ga.iz.em(), ga.iz.eN()
            };

            // A failure here is only logged, so the type still loads, and Icon then receives the
            // field's default value.
            try
            {
                _defaultIconUri = ga.iz.en().GetImageUri();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }
        public WinFileDuplicateGroup(IFileDuplicateItem item, string hash)
        {
            // Nothing can have subscribed yet, so this notification has no listeners.
            Hash = hash;
            _files = new List<IFileDuplicateItem>();

            // The first item goes through the same path as later ones, so it is sorted and gets
            // the pending-delete subscription too.
            AddDuplicate(item);

            GroupToggledCommand = new RelayCommand((param) =>
            {
                OnGroupToggled();
            });
        }
        public bool AddDuplicate(IFileDuplicateItem item)
        {
            // Paths are compared ordinally without case, so C:\A.txt and c:\a.txt count as one
            // file; the second add returns false without subscribing.
            if (_files.Any(p => p.FilePath.Equals(item.FilePath, StringComparison.OrdinalIgnoreCase)))
                return false;

            // Subscribed before insertion, and only for paths not already in the group.
            item.IsDeletePendingChanged += Item_IsDeletePendingChanged;

            var added = false;
            for (var n = 0; n < _files.Count; n++)
            {
                var f = _files[n];
                // Inserts before the first existing path that sorts equal to or after the new one
                // under culture-sensitive string.Compare. For example, adding b to [a, c] stops at
                // c (Compare returns 1) and gives [a, b, c]; if no path sorts after it, the item
                // is appended.
                if (string.Compare(f.FilePath, item.FilePath) > -1)
                {
                    _files.Insert(n, item);
                    added = true;
                    break;
                }
            }
            if (!added)
                _files.Add(item);

            // Membership changed, so the counts and derived items must be re-read by bindings.
            FirePropertyChanges();

            return true;
        }
        public void RemoveDuplicate(IFileDuplicateItem item)
        {
            // Detaching first stops the removed file from updating this group. List.Remove does
            // nothing for an item that is not present, but notifications are still raised.
            item.IsDeletePendingChanged -= Item_IsDeletePendingChanged;

            _files.Remove(item);

            FirePropertyChanges();
        }
        public void SelectAllForDelete(IFileDuplicateItem excludeDelete)
        {
            // Every item except the one whose path equals excludeDelete.FilePath (exact,
            // case-sensitive match) is marked. Detaching the handler around each edit stops the
            // per-item recompute and PendingDeleteCountChanged from firing; a single
            // FirePropertyChanges follows instead.
            foreach (var i in AllItems)
            {
                i.IsDeletePendingChanged -= Item_IsDeletePendingChanged;
                i.IsDeletePending = i.FilePath != excludeDelete.FilePath;
                i.WarnAllCopiesPendingDelete = false;
                i.IsDeletePendingChanged += Item_IsDeletePendingChanged;
            }

            FirePropertyChanges();
        }
        public void UnselectAll()
        {
            // Uses the same detach pattern as SelectAllForDelete; with nothing pending, no copy
            // needs the all-copies warning.
            foreach (var i in AllItems)
            {
                i.IsDeletePendingChanged -= Item_IsDeletePendingChanged;
                i.IsDeletePending = false;
                i.WarnAllCopiesPendingDelete = false;
                i.IsDeletePendingChanged += Item_IsDeletePendingChanged;
            }

            FirePropertyChanges();
        }

        private void FirePropertyChanges()
        {
            // Called after any change to membership or pending flags; OnPropertyChanged raises one
            // event per listed name.
            OnPropertyChanged(ga.iz.eO(),
                ga.iz.eo(), ga.iz.eP(),
                ga.iz.ep(), ga.iz.eQ(),
                ga.iz.eq(), ga.iz.eR());
        }
        private void Item_IsDeletePendingChanged(object sender, EventArgs e)
        {
            // Every member gets the same flag. With 3 files all pending, all 3 warn; clearing any
            // one sets all back to false.
            foreach (var i in AllItems)
            {
                i.WarnAllCopiesPendingDelete = DeletingAllCopies;    
            }

            FirePropertyChanges();

            OnPendingDeleteCountChanged();
        }
        private byte[] GetThumbnail(int width, int height, string fallbackIcon = null)
        {
            // Shell thumbnails are tried only on Vista and later; older systems go straight to
            // Icon.
            if (Platform.IsVistaAndHigher)
            {
                try
                {
                    return OriginalItem.FilePath.GetThumbnailBytes(width, height, ThumbnailOptions.None);
                }
                catch (Exception e)
                {
                    Log.Exception(LoggingLevel.Debug, e);

                    // see if icon fallback bytes were supplied for the thumbnail fallback
                    if (!string.IsNullOrEmpty(fallbackIcon))
                    {
                        try
                        {
                            // Returns the supplied fallback resource's bytes in place of the
                            // thumbnail.
                            return fallbackIcon.GetImageBytes();
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(LoggingLevel.Debug, ex);
                        }
                    }
                }
            }

            // Reached on older platforms, or when the thumbnail failed and the fallback was
            // missing or also failed.
            return Icon;
        }

        public void InvalidateLocale()
        {
            // Re-raises a single name so text that depends on the locale is re-read.
            OnPropertyChanged(ga.iz.eR());
        }

        protected virtual void OnPendingDeleteCountChanged()
        {
            PendingDeleteCountChanged?.Invoke(this, EventArgs.Empty);
        }
        protected virtual void OnGroupToggled()
        {
            GroupToggled?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raises one event per name, and does nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
