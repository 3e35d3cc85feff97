/*
 * Describes one recommendation card shown after a smart scan: an image, translatable header, body
 * and button text, an enabled flag and a key name. The constructor turns the supplied callback
 * into a command. That command invokes the callback with the card, logs any exception it throws,
 * and then records an analytics event named from KeyName. InvalidateLocale refreshes the three
 * texts after a language switch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Engine.Win;
using GetText;
using Utilizr.Logging;
using Utilzr.WPF;

namespace GUI.Win.Model
{
    public class SmartScanRecommendationItem: INotifyPropertyChanged
    {
        private ITranslatable _header;
        private ITranslatable _text;
        private string _keyName;
        /// <summary>
        /// The button starts enabled until ButtonEnabled is set to false.
        /// </summary>
        private bool _buttonEnabled = true;

        public string Image
        {
            get;
        }
        public ITranslatable Header
        {
            get => _header;
            set
            {
                if(Equals(_header, value)) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public ITranslatable Text
        {
            get => _text;
            set
            {
                if(Equals(_text, value)) return;
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public ITranslatable ButtonText
        {
            get;
        }

        public ICommand ButtonCommand
        {
            get;
        }

        public bool ButtonEnabled
        {
            get => _buttonEnabled;
            set
            {
                if(_buttonEnabled == value) return;
                _buttonEnabled = value;
                OnPropertyChanged(nameof(ButtonEnabled));
            }
        }

        /// <summary>
        /// Used for analytics
        /// </summary>
        public string KeyName
        {
            get => _keyName;
            set
            {
                if(string.Equals(_keyName, value, System.StringComparison.Ordinal)) return;
                _keyName = value;
                OnPropertyChanged(nameof(KeyName));
            }
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged;

        public SmartScanRecommendationItem(string image, ITranslatable header, ITranslatable text, ITranslatable buttonText, Action<SmartScanRecommendationItem> buttonCommand, string keyName)
        {
            Image = image;
            Header = header;
            Text = text;
            ButtonText = buttonText;
            KeyName = keyName;
            // The command expects the card as its parameter. A null or different parameter makes
            // it return without calling back or tracking.
            ButtonCommand = new RelayCommand(o =>
            {
                var item = o as SmartScanRecommendationItem;
                if(item == null) return;

                try
                {
                    // The callback receives the parameter item, which need not be this instance.
                    buttonCommand?.Invoke(item);
                }
                catch(Exception ex)
                {
                    // Logs with the constructor's keyName rather than the current KeyName. A
                    // failure here does not stop the tracking call below.
                    Log.Exception($"Error handling smart scan recommendation command {keyName}", ex, "cannotFixLocalProblem");
                }

                // KeyName is read at click time; with KeyName Clean the event name is
                // smartScanRecommendationsCleanRequested.
                AppCenterHelper.TrackEvent($"{"smartScanRecommendations"}{KeyName}{"Requested"}", null);
            });
        }

        public void InvalidateLocale()
        {
            OnPropertyChanged(nameof(Header), nameof(Text), nameof(ButtonText));
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
