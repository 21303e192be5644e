using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace sytevel.Common.Core.Xpo.DataAnnotations.Attributes
{
    /// <summary>
    /// Required rule declared through the metadata builder. A failure is reported as a warning.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class XPRequiredAttribute : Attribute
    {
        private readonly Func<object, object, bool> when;
        private readonly Func<object, object, string> message;

        /// <param name="allowEmptyStrings">With false, an empty or blank string counts as missing.</param>
        /// <param name="when">When given, decides alone whether the value is present (true = valid).</param>
        /// <param name="message">Error text from property value and instance.</param>
        public XPRequiredAttribute(bool allowEmptyStrings, Func<object, object, bool> when, Func<object, object, string> message)
        {
            AllowEmptyStrings = allowEmptyStrings;
            this.when = when;
            this.message = message;
        }

        public bool AllowEmptyStrings { get; private set; }

        /// <summary>
        /// Returns the error text, or null when the value is valid.
        /// </summary>
        public string GetValidationResult(object value, string propertyName, object instance)
        {
            bool isValid = when != null
                ? when(value, instance)
                : value != null && (AllowEmptyStrings || !(value is string text) || !string.IsNullOrWhiteSpace(text));

            return isValid ? null : message?.Invoke(value, instance) ?? $"Die Angabe eines Wertes für '{propertyName}' ist erforderlich.";
        }
    }

    /// <summary>
    /// Base of the other rules declared through the metadata builder. A failure is reported as
    /// critical.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public abstract class XPValidationAttribute : Attribute
    {
        private readonly Func<object, object, string> message;

        protected XPValidationAttribute(Func<object, object, string> message)
        {
            this.message = message;
        }

        /// <summary>
        /// Returns the error text, or null when the value is valid.
        /// </summary>
        public string GetValidationResult(object value, string propertyName, object instance)
        {
            return IsValid(value, instance) ? null : message?.Invoke(value, instance) ?? $"Der Wert für '{propertyName}' ist ungültig.";
        }

        protected abstract bool IsValid(object value, object instance);
    }

    /// <summary>
    /// The rule decides from property value and instance.
    /// </summary>
    public class XPInstanceRuleAttribute : XPValidationAttribute
    {
        private readonly Func<object, object, bool> rule;

        public XPInstanceRuleAttribute(Func<object, object, bool> rule, Func<object, object, string> message) : base(message)
        {
            this.rule = rule;
        }

        protected override bool IsValid(object value, object instance)
        {
            return rule(value, instance);
        }
    }

    /// <summary>
    /// The whole text must match the expression; an empty value passes (Required reports it).
    /// </summary>
    public class XPRegularExpressionAttribute : XPValidationAttribute
    {
        public XPRegularExpressionAttribute(string pattern, RegexOptions options, Func<object, object, string> message) : base(message)
        {
            Pattern = pattern;
            Options = options;
        }

        public string Pattern { get; private set; }

        public RegexOptions Options { get; private set; }

        protected override bool IsValid(object value, object instance)
        {
            string text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            Match match = Regex.Match(text, Pattern, Options);
            return match.Success && match.Index == 0 && match.Length == text.Length;
        }
    }

    /// <summary>
    /// Text or collection with at least the given length; an empty value (null) passes.
    /// </summary>
    public class XPMinLengthAttribute : XPValidationAttribute
    {
        public XPMinLengthAttribute(int length, Func<object, object, string> message) : base(message)
        {
            Length = length;
        }

        public int Length { get; private set; }

        protected override bool IsValid(object value, object instance)
        {
            if (value == null)
            {
                return true;
            }

            int length = value is string text ? text.Length : value is ICollection collection ? collection.Count : Length;
            return length >= Length;
        }
    }
}
