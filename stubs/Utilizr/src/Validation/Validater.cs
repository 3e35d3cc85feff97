// Stand-in for Utilizr.Validation.Validater (the maker's input validator for a form field): checks an input with its
// rule and keeps the last result for the view to show.
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using GetText;

namespace Utilizr.Validation
{
    public class Validater : INotifyPropertyChanged
    {
        private static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private readonly Func<string, ValidationResult> _rule;
        private string _lastInput;

        public event PropertyChangedEventHandler PropertyChanged;

        public Validater(Func<string, ValidationResult> rule)
        {
            _rule = rule;
        }

        /// <summary>
        /// The last result, or null when nothing has been checked since the errors were cleared.
        /// </summary>
        public ValidationResult Result { get; private set; }

        public ValidationResult Validate(string input)
        {
            _lastInput = input;
            return SetResult(_rule(input));
        }

        /// <summary>
        /// Checks the last input again.
        /// </summary>
        public ValidationResult Validate() => Validate(_lastInput);

        public void ClearErrors() => SetResult(null);

        /// <summary>
        /// A name of at least minLength characters once prepared (e.g. trimmed).
        /// </summary>
        public static Validater CreateNameValidater(int minLength, Func<string, string> prepare = null)
        {
            return MinLength(minLength, prepare, L._("Please enter your name"), L._("Your name must be at least {0} characters long", minLength));
        }

        public static Validater CreatePasswordValidater(int minLength = 8, Func<string, string> prepare = null)
        {
            return MinLength(minLength, prepare, L._("Please enter your password"), L._("Your password must be at least {0} characters long", minLength));
        }

        public static Validater CreateEmailValidater(Func<string, string> prepare = null)
        {
            return new Validater(input =>
            {
                var email = prepare == null ? input : prepare(input);
                var result = new ValidationResult { IsValid = !string.IsNullOrEmpty(email) && Email.IsMatch(email) };
                if (!result.IsValid)
                    result.Messages.Add(string.IsNullOrEmpty(email) ? L._("Please enter your email address") : L._("Please enter a valid email address"));
                return result;
            });
        }

        private static Validater MinLength(int minLength, Func<string, string> prepare, string emptyMessage, string shortMessage)
        {
            return new Validater(input =>
            {
                var value = prepare == null ? input : prepare(input);
                var result = new ValidationResult { IsValid = value != null && value.Length >= minLength };
                if (!result.IsValid)
                    result.Messages.Add(string.IsNullOrEmpty(value) ? emptyMessage : shortMessage);
                return result;
            });
        }

        private ValidationResult SetResult(ValidationResult result)
        {
            Result = result;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
            return result;
        }
    }
}
