/*
 * WPF validation rule that accepts a bound value only if it matches a configured regular
 * expression and reports ErrorMessage otherwise. The constructors chain, so each longer one sets
 * one more of pattern, message and options; with no pattern, every value passes.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace FlexCare.Helpers.Validation
{
    public class RegexValidationRule : ValidationRule
    {
        private string errorMessage;

        private RegexOptions regexOptions = RegexOptions.None;

        private string regexText;

        private bool regexTextValid = false;

        public RegexValidationRule()
        {
        }

        public RegexValidationRule(string regexText)
        {
            this.RegexText = regexText;
        }

        public RegexValidationRule(string regexText, string errorMessage) : this(regexText)
        {
            this.ErrorMessage = errorMessage;
        }

        public RegexValidationRule(string regexText, string errorMessage, RegexOptions regexOptions) : this(regexText, errorMessage)
        {
            this.RegexOptions = regexOptions;
        }

        public string ErrorMessage
        {
            get => this.errorMessage;

            set => this.errorMessage = value;
        }

        public RegexOptions RegexOptions
        {
            get => this.regexOptions;

            set => this.regexOptions = value;
        }

        public string RegexText
        {
            get => this.regexText;

            set => this.regexText = value;
        }

        public bool RegexTextValid
        {
            get => this.regexTextValid;

            set => this.regexTextValid = value;
        }

        /// <summary>
        /// <para>Validates the specified object value to determine if it matches the Regular Expression.</para>
        /// </summary>
        /// <returns>
        /// <para>A <see cref="System.Windows.Controls.ValidationResult"/> object based on the result of the evaluation.</para>
        /// </returns>
        /// <param name="value">
        /// <para>The value to check.</para>
        /// </param>
        /// <param name="cultureInfo">
        /// <para>The culture selected.</para>
        /// </param>
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            var result = ValidationResult.ValidResult;

            if (!string.IsNullOrEmpty(this.RegexText))
            {
                // Non-string values, including null, are tested as an empty string, so the pattern
                // ^\d+$ rejects a bound number 5 while [a-z]* accepts it.
                var text = value as string ?? string.Empty;

                // IsMatch succeeds on a match anywhere in the text unless the pattern is anchored,
                // so \d accepts ab1. An invalid pattern throws an ArgumentException here rather
                // than failing validation.
                if (!Regex.IsMatch(text, this.RegexText, this.RegexOptions))
                {
                    // If ErrorMessage is unset, the failed result has null error content.
                    result = new ValidationResult(false, this.ErrorMessage);
                }
            }

            return result;
        }
    }
}
