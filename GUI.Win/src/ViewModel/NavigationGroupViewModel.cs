/*
 * Models one navigation group: a header item built as a NavigationItemViewModel, plus an ordered
 * list of child navigation providers that a side panel can list. The first two constructors chain
 * into the fullest one. That one builds the header item, copies the children, selects the first
 * child and, when given a menu index, lets the header borrow that child's view so the group has a
 * page of its own. Bound properties raise change notifications only when the value really changes.
 * Insert and remove calls notify MenuItems as a whole, because a plain List raises no change
 * events itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GetText;
using Utilizr.Logging;
using Utilzr.WPF;

namespace GUI.Win.ViewModel
{
    [DebuggerDisplay("{NavItemVm.Title.Translation}")]
    public sealed class NavigationGroupViewModel : ParentViewModel, INavigationProvider
    {
        private Action _preLightboxShown;
        private bool _hasPanelOpen;
        private bool _isAttemptingOpen;
        private INavigationProvider _selectedMenuItem;
        private bool _isHidden;
        public NavigationItemViewModel NavItemVm { get; }
        public List<INavigationProvider> MenuItems { get; }

        /// <summary>
        /// True once at least one child exists. It is computed on each read, so insert and remove
        /// calls only notify MenuItems, not this property.
        /// </summary>
        public bool CanOpenSidePanel => MenuItems.Any();
        /// <summary>
        /// True when the header item has a view, which the fullest constructor sets only when it
        /// gets a root menu index.
        /// </summary>
        public bool HasRootGroupView => NavItemVm.View != null;
        /// <summary>
        /// Index into MenuItems of the child whose view the header shares; UpdateSelectedMenuItem
        /// also reads it. Null means the group has no view of its own.
        /// </summary>
        public int? GroupViewMenuItemIndex { get; }
        public bool IsLightboxOnly { get; }
        public Action PreLightboxShown
        {
            get => _preLightboxShown;
            set
            {
                if (Equals(_preLightboxShown, value)) return;
                _preLightboxShown = value;
                OnPropertyChanged(nameof(PreLightboxShown));
            }
        }
        public bool HasPanelOpen
        {
            get => _hasPanelOpen;
            set
            {
                if (_hasPanelOpen == value) return;
                _hasPanelOpen = value;
                OnPropertyChanged(nameof(HasPanelOpen));
            }
        }

        public bool IsAttemptingOpen
        {
            get => _isAttemptingOpen;
            set
            {
                if (_isAttemptingOpen == value) return;
                _isAttemptingOpen = value;
                OnPropertyChanged(nameof(IsAttemptingOpen));
            }
        }
        public INavigationProvider SelectedMenuItem
        {
            get => _selectedMenuItem;
            set
            {
                if (Equals(_selectedMenuItem, value)) return;
                _selectedMenuItem = value;
                OnPropertyChanged(nameof(SelectedMenuItem));
            }
        }
        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                if (_isHidden == value) return;
                _isHidden = value;
                OnPropertyChanged(nameof(IsHidden));
            }
        }

        /// <summary>
        /// Builds a childless group: passing null as the params array leaves MenuItems empty and
        /// SelectedMenuItem null. IsLightboxOnly is set only by this constructor and stays false
        /// for the others.
        /// </summary>
        public NavigationGroupViewModel(string keyName, ITranslatable tooltip, NavCategory navCategory, string icon, string iconHover, 
                                        bool isLightboxOnly = false)
                                        : this(keyName, tooltip, navCategory, icon, iconHover, null)
        {
            IsLightboxOnly = isLightboxOnly;
        }

        /// <summary>
        /// Chains with a null root index, so the header item gets no view from any child.
        /// </summary>
        public NavigationGroupViewModel(string keyName, ITranslatable groupTitle, NavCategory navCategory, string icon, string iconHover,
                                        params INavigationProvider[] children)
                                        : this(keyName, groupTitle, null, navCategory, icon, iconHover, children)
        {
        }

        public NavigationGroupViewModel(string keyName, ITranslatable groupTitle, int? rootViewMenuItemIndex, NavCategory navCategory, 
                                        string icon, string iconHover, params INavigationProvider[] children)
        {
            // The header is built with no message and marked usable during a scan, so
            // MenuItemEnabled is always true for a group header.
            NavItemVm = new NavigationItemViewModel(keyName, groupTitle, null, navCategory, true, icon: icon, iconHover: iconHover);

            GroupViewMenuItemIndex = rootViewMenuItemIndex;
            MenuItems = new List<INavigationProvider>();

            if (children != null)
            {
                MenuItems.AddRange(children);
                // FirstOrDefault yields null for an empty array, so a group with zero children
                // starts with no selection.
                SelectedMenuItem = MenuItems.FirstOrDefault();
            }

            if (rootViewMenuItemIndex != null)
            {
                // The index must lie inside MenuItems. For example, index 1 with three children
                // copies the second child's view, and index 3 throws ArgumentOutOfRangeException
                // from the constructor. The view is copied once here, so a later change to the
                // child's View does not reach the header.
                NavItemVm.View = MenuItems[rootViewMenuItemIndex.Value].NavItemVm.View;
            }
        }

        /// <summary>
        /// List.Insert throws for an index below zero or above Count. The catch logs that failure,
        /// so the caller never sees it and no notification is raised.
        /// </summary>
        public void InsertMenuItemChild(INavigationProvider vm, int index)
        {
            try
            {
                MenuItems.Insert(index, vm);
                OnPropertyChanged(nameof(MenuItems));
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Error inserting " + vm.NavItemVm.Title.English + " into NavGroupVm.MenuItems");
            }
        }

        /// <summary>
        /// List.Remove returns false and does not throw when the item is absent, so the
        /// notification is raised even then.
        /// </summary>
        public void RemoveMenuItemChild(INavigationProvider vm)
        {
            try
            {
                MenuItems.Remove(vm);
                OnPropertyChanged(nameof(MenuItems));
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Error removing " + vm.NavItemVm.Title.English + " from NavGroupVm.MenuItems");
            }
        }

        /// <summary>
        /// Points the selection back at the child that owns the group view. Groups built without a
        /// root index keep their current selection.
        /// </summary>
        public void UpdateSelectedMenuItem()
        {
            if (!GroupViewMenuItemIndex.HasValue) return;
            SelectedMenuItem = MenuItems[GroupViewMenuItemIndex.Value];
        }
    }
}
