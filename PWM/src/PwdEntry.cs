using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace PWM
{
    /// <summary>
    /// One login in the vault. Its password is set and read through PwdManager, which keeps it encrypted here.
    /// </summary>
    public class PwdEntry : INotifyPropertyChanged
    {
        private string _title;
        private string _url;
        private string _username;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Url
        {
            get => _url;
            set => Set(ref _url, value);
        }

        public string Username
        {
            get => _username;
            set => Set(ref _username, value);
        }

        [JsonProperty("Password")]
        internal string Cipher { get; set; }

        /// <summary>
        /// Adds the entry to the vault, or writes its changes there.
        /// </summary>
        public void Save() => PwdManager.Save(this);

        public void Delete() => PwdManager.Delete(this);

        private void Set(ref string field, string value, [CallerMemberName] string name = null)
        {
            if (field == value)
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
