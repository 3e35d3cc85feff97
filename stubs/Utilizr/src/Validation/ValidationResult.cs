// Stand-in for Utilizr.Validation.ValidationResult (the maker's): whether an input is valid, and why not.
using System;
using System.Collections.Generic;

namespace Utilizr.Validation
{
    public class ValidationResult
    {
        public bool IsValid { get; set; }

        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// This result and the other together: valid only when both are, with the messages of both.
        /// </summary>
        public ValidationResult MergeResult(ValidationResult other)
        {
            var merged = new ValidationResult { IsValid = IsValid && other.IsValid };
            merged.Messages.AddRange(Messages);
            merged.Messages.AddRange(other.Messages);
            return merged;
        }

        public override string ToString() => string.Join(Environment.NewLine, Messages);
    }
}
