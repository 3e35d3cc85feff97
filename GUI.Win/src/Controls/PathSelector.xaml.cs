using System.Collections;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;
using Microsoft.Win32;

namespace GUI.Win.Controls
{
    /// <summary>
    /// Selects what a path selector lets the user pick; Files is the default (0) value.
    /// </summary>
    public enum PathSelectorMode
    {
        Files, Folders, ExecutableFiles, SingleFolder
    }

    /// <summary>
    /// A list of paths (files, folders or programs, as Mode says) that the user adds to through the system's file
    /// dialog and removes from: the path picked goes to AddCommand, the path selected to RemoveCommand, each after it is
    /// added to or removed from Paths when that is a list (a single folder's list is left to the command). AllowAdditionalPaths,
    /// when given, is asked before the dialog opens (e.g. for an administrator check).
    /// </summary>
    public partial class PathSelector : UserControl
    {
        public delegate bool AllowAdditionalPathsDelegate();

        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode), typeof(PathSelectorMode), typeof(PathSelector));
        public static readonly DependencyProperty PathsProperty = DependencyProperty.Register(nameof(Paths), typeof(IEnumerable), typeof(PathSelector));
        public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register(nameof(AddCommand), typeof(ICommand), typeof(PathSelector));
        public static readonly DependencyProperty RemoveCommandProperty = DependencyProperty.Register(nameof(RemoveCommand), typeof(ICommand), typeof(PathSelector));
        public static readonly DependencyProperty AllowAdditionalPathsProperty = DependencyProperty.Register(nameof(AllowAdditionalPaths), typeof(AllowAdditionalPathsDelegate), typeof(PathSelector));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(ITranslatable), typeof(PathSelector));
        public static readonly DependencyProperty EmptyTextProperty = DependencyProperty.Register(nameof(EmptyText), typeof(ITranslatable), typeof(PathSelector));

        public PathSelector()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }

        public PathSelectorMode Mode { get => (PathSelectorMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }
        public IEnumerable Paths { get => (IEnumerable)GetValue(PathsProperty); set => SetValue(PathsProperty, value); }
        public ICommand AddCommand { get => (ICommand)GetValue(AddCommandProperty); set => SetValue(AddCommandProperty, value); }
        public ICommand RemoveCommand { get => (ICommand)GetValue(RemoveCommandProperty); set => SetValue(RemoveCommandProperty, value); }
        public AllowAdditionalPathsDelegate AllowAdditionalPaths { get => (AllowAdditionalPathsDelegate)GetValue(AllowAdditionalPathsProperty); set => SetValue(AllowAdditionalPathsProperty, value); }
        public ITranslatable Header { get => (ITranslatable)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public ITranslatable EmptyText { get => (ITranslatable)GetValue(EmptyTextProperty); set => SetValue(EmptyTextProperty, value); }
        public ITranslatable AddButtonText { get; } = L._i("Add");
        public ITranslatable RemoveButtonText { get; } = L._i("Remove");

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (AllowAdditionalPaths != null && !AllowAdditionalPaths())
                return;
            var path = PickPath();
            if (string.IsNullOrEmpty(path) || AddCommand?.CanExecute(path) == false)
                return;
            if (Mode != PathSelectorMode.SingleFolder && Paths is IList paths && !paths.Contains(path))
                paths.Add(path);
            AddCommand?.Execute(path);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (!(PathList.SelectedItem is string path) || RemoveCommand?.CanExecute(path) == false)
                return;
            if (Mode != PathSelectorMode.SingleFolder && Paths is IList paths)
                paths.Remove(path);
            RemoveCommand?.Execute(path);
        }

        /// <summary>
        /// WPF has no folder dialog: for a folder the file dialog is shown without checks and the folder it is in taken.
        /// </summary>
        private string PickPath()
        {
            var folders = Mode == PathSelectorMode.Folders || Mode == PathSelectorMode.SingleFolder;
            var dialog = new OpenFileDialog
            {
                CheckFileExists = !folders,
                ValidateNames = !folders,
                FileName = folders ? L._i("Select folder").Translation : string.Empty,
                Filter = Mode == PathSelectorMode.ExecutableFiles ? L._i("Programs").Translation + "|*.exe" : L._i("All files").Translation + "|*.*",
            };
            if (dialog.ShowDialog(Window.GetWindow(this)) != true)
                return null;
            return folders ? Path.GetDirectoryName(dialog.FileName) : dialog.FileName;
        }
    }
}
