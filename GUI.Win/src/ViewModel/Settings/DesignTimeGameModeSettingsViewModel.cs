/*
 * Design-time subclass of the game mode settings view model whose constructor only calls the base
 * constructor and adds nothing else.
 */
using GetText;
using Engine.Win;
using GUI.Win.Model;
using CyleRia;
using System.Windows.Interop;
using Branding;
using GUI.Win.Util;
using Utilizr;
using Microsoft.Win32;

namespace GUI.Win.ViewModel.Settings
{
    public class DesignTimeGameModeSettingsViewModel : GameModeSettingsViewModel
    {
        public DesignTimeGameModeSettingsViewModel() : base()
        {
        }
    }
}
