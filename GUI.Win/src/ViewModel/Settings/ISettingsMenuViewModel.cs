/*
 * Contract for a settings menu entry: icon, title and LazyUI view, text initialisation, state
 * loading, an IPC flag and a SaveState event.
 */
using GetText;
using System;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel.Settings
{
    public interface ISettingsMenuViewModel
    {
        event EventHandler SaveState;

        string MenuIcon { get; }
        ITranslatable MenuTitle { get; }
        LazyUI View { get; }
        bool StateLoaded { get; }
        bool IpcRequired { get; }

        void InitText();
        void LoadState();
    }
}
