/*
 * Runs a nested lightbox that generates a random password for the add/edit dialog. Changing
 * Length, IncludeNumeric or IncludeSymbols calls Generate, which asks PwdGenerator for a password
 * with per-class minimum and maximum counts, stores it in Pwd and marks the vault dirty.
 * ExamplePwd exposes the plain text for display, for copying to the clipboard, and for handing to
 * the add/edit view model's SetPwdDelegate before the nested lightbox closes. The constructor
 * writes the backing fields directly so that setup produces a single generation.
 */
using GetText;
using GUI.Win.View.PasswordManager.LightboxContent;
using System;
using System.Security;
using System.Windows.Input;
using Utilizr;
using Utilzr.WPF;

namespace GUI.Win.ViewModel
{
    public class PasswordVaultGeneratorViewModel : Utilzr.WPF.ParentViewModel, ILightBoxHeaderViewModel, ILightBoxFooterViewModel
    {
        #region Fields and events
        int _length;
        bool _includeNumeric;
        bool _includeSymbols;
        SecureString _pwd;
        Action<string> _setPwdDelegate;
        #endregion

        #region Properties
		public PasswordVaultViewModel PasswordVaultVm { get; }
        public PasswordVaultAddEditViewModel PasswordVaultAddEditVm { get; }
        public ITranslatable LengthText => L._i("Length");
        public ITranslatable NumbersText => L._i("Include Numbers");
        public ITranslatable SymbolsText => L._i("Include Symbols");
        public ITranslatable CopyToolTip => L._i("Copy Password to Clipboard");
        public ICommand LightBoxButtonCommand { get; }
        public ICommand LightBoxSecondaryButtonCommand { get; }
        public ICommand CopyCommand { get; }
        public ITranslatable LightBoxHeaderText => L._i("Password Generator");
        public ITranslatable LightBoxSubheaderText => null;
        public ITranslatable LightBoxButtonText => L._i("Use Password");
        public ITranslatable LightBoxSecondaryButtonText => L._i("Cancel");
        public bool IsDestructiveLightBoxButton => false;
        public bool LightBoxButtonsEnabled => true;
        public bool ShowLightBoxSecondaryButton => true;
        public bool IsNestedLightBox => true;
        /// <summary>
        /// Always notifies, but regenerates only when the value actually changes, so rebinding the
        /// same length keeps the current password.
        /// </summary>
        public int Length
        {
            get => _length;
            set
            {
                var previousValue = _length;
                _length = value;
                OnPropertyChanged(nameof(Length));
                
                if (previousValue != value)
                    Generate();
            }
        }

        /// <summary>
        /// The sum of all four per-class minimums, so the smallest length the view offers still
        /// leaves room for every required class when numbers and symbols are both on.
        /// </summary>
        public int MinPasswordLength => PWM.PwdGenerator.DefaultMinPunctuation + PWM.PwdGenerator.DefaultMinNumeric + PWM.PwdGenerator.DefaultMinLower + PWM.PwdGenerator.DefaultMinUpper;
        public int MaxPasswordLength => 32;

        /// <summary>
        /// Unlike Length, this regenerates on every set, even when the value is unchanged; the same
        /// holds for IncludeSymbols.
        /// </summary>
        public bool IncludeNumeric
        {
            get => _includeNumeric;
            set
            {
                _includeNumeric = value;
                OnPropertyChanged(nameof(IncludeNumeric));
                Generate();
            }
        }

        public bool IncludeSymbols
        {
            get => _includeSymbols;
            set
            {
                _includeSymbols = value;
                OnPropertyChanged(nameof(IncludeSymbols));
                Generate();
            }
        }

        /// <summary>
        /// ExamplePwd is derived from this value, so its change is raised too.
        /// </summary>
        public SecureString Pwd
        {
            get => _pwd;
            set
            {
                if (object.Equals(_pwd, value))
                    return;

                _pwd = value;
                OnPropertyChanged(nameof(Pwd));
                OnPropertyChanged(nameof(ExamplePwd));
            }
        }

        /// <summary>
        /// Converted from the secure string on each read; the copy and use-password actions both
        /// read it.
        /// </summary>
        public string ExamplePwd => Pwd.ToUnsecureString();

        public Action<string> SetPwdDelegate
        {
            get => _setPwdDelegate;
            set
            {
                if (object.Equals(SetPwdDelegate, value))
                    return;

                _setPwdDelegate = value;
                OnPropertyChanged(nameof(SetPwdDelegate));
            }
        }
        #endregion

        #region Constructors
        public PasswordVaultGeneratorViewModel(PasswordVaultViewModel vm, PasswordVaultAddEditViewModel addEditVm)
        {
            PasswordVaultVm = vm;
            PasswordVaultAddEditVm = addEditVm;
            CopyCommand = new RelayCommand(Copy);
            LightBoxButtonCommand = new RelayCommand(SetPassword);
            LightBoxSecondaryButtonCommand = new RelayCommand(PasswordVaultVm.CloseNestedLightBox);

            // Backing fields are set instead of properties because each property setter calls
            // Generate, which would run three times with partly set options.
            _length = PWM.PwdGenerator.DefaultLength;
            _includeNumeric = true;
            _includeSymbols = true;
            // Notifies once for the initial values before the single generation below.
            OnPropertyChanged(nameof(Length),
                                nameof(IncludeNumeric),
                                nameof(IncludeSymbols));
            Generate();

            L.LocaleChanged += (s, e) => InitText();
        }
        #endregion

        #region Methods
        void InitText()
        {
            OnPropertyChanged(nameof(LengthText),
                                nameof(NumbersText),
                                nameof(SymbolsText),
                                nameof(CopyToolTip),
                                nameof(LightBoxHeaderText),
                                nameof(LightBoxButtonText),
                                nameof(LightBoxSecondaryButtonText));
        }

        /// <summary>
        /// Lowercase and uppercase minimums always apply. When an option is off its minimum and
        /// maximum are both 0, so that class is excluded entirely instead of merely becoming
        /// optional.
        /// </summary>
        private void Generate()
        {
            var length = Length;
            var minLower = PWM.PwdGenerator.DefaultMinLower;
            var minUpper = PWM.PwdGenerator.DefaultMinUpper;

            var minPunct = IncludeSymbols ? PWM.PwdGenerator.DefaultMinPunctuation : 0;
            var maxPunct = IncludeSymbols ? PWM.PwdGenerator.DefaultMaxPunctuation : 0;
            
            var minNumeric = IncludeNumeric ? PWM.PwdGenerator.DefaultMinNumeric : 0;
            var maxNumeric = IncludeNumeric ? PWM.PwdGenerator.DefaultMaxNumeric : 0;

            Pwd = PWM.PwdGenerator.NewPwd( length, minLower, minUpper, minPunct, minNumeric, maxPunct, maxNumeric );
            // Set on every generation, including the one run by the constructor.
            PasswordVaultVm.DirtyFlag = true;
        }

        private void Copy(object paramter = null)
        {
            // Places the plain-text password on the system clipboard.
            System.Windows.Clipboard.SetDataObject(ExamplePwd);
        }

        private void SetPassword(object parameter = null)
        {
            // With no delegate set on the add/edit view model nothing is passed back, but the
            // nested lightbox still closes.
            PasswordVaultAddEditVm.SetPwdDelegate?.Invoke(ExamplePwd);
            PasswordVaultVm.CloseNestedLightBox();
        }
        #endregion
    }
}
