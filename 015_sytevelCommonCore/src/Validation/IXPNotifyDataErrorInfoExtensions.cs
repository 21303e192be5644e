/*
 * Implements per-property validation for objects exposing IXPNotifyDataErrorInfo. Validate finds a
 * property by reflection and builds a ValidationErrorInfo that evaluates the property's required
 * and validation attributes. It then rewrites that property's entry in the object's error
 * dictionary and can raise the errors-changed notification. GetErrors reads the stored entries
 * back as formatted strings. A ValidationGroupAttribute makes Validate re-check the listed sibling
 * properties the same way. The dictionary comes from GetValidationErrors and is changed in place,
 * so results persist between calls.
 */
namespace sytevel.Common.Core.Validation
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using sytevel.Common.Core.Xpo.DataAnnotations.Attributes;
    using sytevel.Common.Core.Xpo.DataAnnotations.Native;
    using sytevel.Common.Extensions;

    public static class IXPNotifyDataErrorInfoExtensions
    {
        /// <summary>
        /// Returns null, not an empty list, for an empty name and for a property with no stored
        /// entry. An entry that a later successful Validate has emptied gives an empty list
        /// instead, because its key stays in the dictionary.
        /// </summary>
        public static IEnumerable GetErrors(this IXPNotifyDataErrorInfo objectToValidate, string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }
            ConcurrentDictionary<string, List<ValidationErrorInfo>> validationErrors = objectToValidate.GetValidationErrors();

            // A name with a "!" suffix is cut to the part before it: "Amount!Text" looks up
            // "Amount".
            if (propertyName.Contains("!", StringComparison.OrdinalIgnoreCase))
            {
                propertyName = propertyName.SubstringBefore("!", StringComparison.OrdinalIgnoreCase);
            }

            List<ValidationErrorInfo> validationErrorInfos;
            if (validationErrors.TryGetValue(propertyName, out validationErrorInfos))
            {
                // Builds a new list of FormattedErrorMessage strings, so callers can't change the
                // stored entries through it.
                return validationErrorInfos.Select(error => error.FormattedErrorMessage).ToList();
            }

            return null;
        }

        /// <summary>
        /// Although no events are raised and group members are skipped, this still clears and
        /// refills the stored errors for the property.
        /// </summary>
        public static bool IsPropertyValid(this IXPNotifyDataErrorInfo objectToValidate, string propertyName)
        {
            return objectToValidate.Validate(propertyName, false, false);
        }

        public static bool Validate(this IXPNotifyDataErrorInfo objectToValidate, string propertyName, bool raisePropertyErrorsChanged, bool includeValidationGroup = true)
        {
            // An empty name, and a name that isn't a public property of the object (checked
            // below), counts as valid and leaves the dictionary untouched.
            if (string.IsNullOrEmpty(propertyName))
            {
                return true;
            }

            ConcurrentDictionary<string, List<ValidationErrorInfo>> validationErrors = objectToValidate.GetValidationErrors();
            var errorMessage = string.Empty;
            var propertyInfo = objectToValidate.GetType().GetProperty(propertyName);
            if (propertyInfo != null)
            {
                var hasValidationErrors = false;
                List<ValidationErrorInfo> validationErrorInfos;
                // Old entries are cleared but the key is kept. hasValidationErrors is true only
                // when something was cleared and events are wanted, so a removal is announced once
                // below if the property is now valid.
                if (validationErrors.TryGetValue(propertyName, out validationErrorInfos))
                {
                    if (validationErrorInfos.Count > 0)
                    {
                        validationErrorInfos.Clear();
                        hasValidationErrors = raisePropertyErrorsChanged;
                    }
                }

                // Constructing the info runs the attribute checks. Afterwards the property's list
                // holds at most this one info, whose message may join several attribute messages.
                var validationErrorInfo = new ValidationErrorInfo(objectToValidate, propertyName);
                var isValid = validationErrorInfo.IsValid;
                if (!validationErrorInfo.IsValid)
                {
                    errorMessage += validationErrorInfo.ErrorMessage + Environment.NewLine;
                    objectToValidate.AddValidationError(validationErrorInfo, raisePropertyErrorsChanged);
                }
                else if (hasValidationErrors)
                {
                    // the validation error is gone; raise the event!
                    objectToValidate.RaisePropertyErrorsChanged(propertyName);
                }

                if (includeValidationGroup)
                {
                    var validationGroupAttribute = propertyInfo.GetCustomAttribute<ValidationGroupAttribute>();
                    if (validationGroupAttribute != null)
                    {
                        // Each listed name other than blanks and the property itself goes through
                        // the same clear, check and record steps. A name matching no property
                        // comes out valid, because both message lookups return null for it.
                        foreach (var groupPropertyName in validationGroupAttribute.PropertyNames)
                        {
                            if (!string.IsNullOrEmpty(groupPropertyName) && !groupPropertyName.Equals(propertyName))
                            {
                                var hasValidationErrorsInGroup = false;
                                if (validationErrors.TryGetValue(groupPropertyName, out validationErrorInfos))
                                {
                                    if (validationErrorInfos.Count > 0)
                                    {
                                        validationErrorInfos.Clear();
                                        hasValidationErrorsInGroup = raisePropertyErrorsChanged;
                                    }
                                }

                                validationErrorInfo = new ValidationErrorInfo(objectToValidate, groupPropertyName);
                                if (!validationErrorInfo.IsValid)
                                {
                                    errorMessage += validationErrorInfo.ErrorMessage + Environment.NewLine;
                                    objectToValidate.AddValidationError(validationErrorInfo, raisePropertyErrorsChanged);
                                }
                                else if (hasValidationErrorsInGroup)
                                {
                                    // the validation error is gone; raise the event!
                                    objectToValidate.RaisePropertyErrorsChanged(groupPropertyName);
                                }
                            }
                        }
                    }
                }

                // The result reflects propertyName itself, not the last group member checked.
                return isValid;
            }
            return true;
        }

        /// <summary>
        /// Creates the property's list on its first error and otherwise appends to the existing
        /// list, which Validate has just cleared. The event, when raised, names the info's own
        /// property, which may be a group member.
        /// </summary>
        private static void AddValidationError(this IXPNotifyDataErrorInfo objectToValidate, ValidationErrorInfo validationErrorInfo, bool raisePropertyErrorsChanged)
        {
            ConcurrentDictionary<string, List<ValidationErrorInfo>> validationErrors = objectToValidate.GetValidationErrors();
            List<ValidationErrorInfo> validationErrorInfos;
            if (!validationErrors.TryGetValue(validationErrorInfo.PropertyName, out validationErrorInfos))
            {
                validationErrorInfos = new List<ValidationErrorInfo>();
                validationErrorInfos.Add(validationErrorInfo);

                validationErrors.TryAdd(validationErrorInfo.PropertyName, validationErrorInfos);
            }
            else
            {
                validationErrorInfos.Add(validationErrorInfo);
            }

            if (raisePropertyErrorsChanged)
            {
                objectToValidate.RaisePropertyErrorsChanged(validationErrorInfo.PropertyName);
            }
        }
    }

    public class ValidationGroupAttribute : Attribute
    {
        /// <summary>
        /// Listed names are compared case-sensitively with the decorated property's name. For
        /// example, [ValidationGroup("Start","End")] on Start re-validates End whenever Start is
        /// validated with includeValidationGroup on.
        /// </summary>
        public ValidationGroupAttribute(params string[] propertyNames)
        {
            this.PropertyNames = propertyNames;
        }

        public string[] PropertyNames { get; private set; }
    }

    public class ValidationErrorInfo
    {
        /// <summary>
        /// Required checks take precedence. If any XPRequiredAttribute yields a message, the result
        /// is a Warning and the validation attributes are never evaluated. Otherwise any
        /// XPValidationAttribute message makes it Critical. PropertyName and ErrorMessage are set
        /// only on these invalid paths, so a valid instance leaves both null.
        /// </summary>
        public ValidationErrorInfo(IXPNotifyDataErrorInfo objectToValidate, string propertyName)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(objectToValidate, "objectToValidate");
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(propertyName, "propertyName");

            this.IsValid = true;

            var requiredMessage = GetRequiredMessage(objectToValidate, propertyName);
            if (!string.IsNullOrEmpty(requiredMessage))
            {
                this.ErrorMessage = requiredMessage;
                this.ErrorType = ValidationErrorType.Warning;
                this.PropertyName = propertyName;
                this.IsValid = false;
                return;
            }

            var validationMessage = GetValidationMessage(objectToValidate, propertyName);
            if (!string.IsNullOrEmpty(validationMessage))
            {
                this.ErrorMessage = validationMessage;
                this.ErrorType = ValidationErrorType.Critical;
                this.PropertyName = propertyName;
                this.IsValid = false;
                return;
            }
        }

        public string PropertyName { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// An info of type Critical with the message "Must be positive" gives
        /// "ErrorType=Critical;ErrorMessage=Must be positive".
        /// </summary>
        public string FormattedErrorMessage
        {
            get
            {
                var message = string.Format("ErrorType={0};ErrorMessage={1}", ErrorType.ToString(), ErrorMessage);
                return message;
            }
        }

        public ValidationErrorType ErrorType { get; private set; }

        public bool IsValid { get; private set; }

        private string GetRequiredMessage(IXPNotifyDataErrorInfo objectToValidate, string propertyName)
        {
            if (objectToValidate == null)
            {
                return null;
            }

            var pi = objectToValidate.GetType().GetProperty(propertyName);
            return pi != null ? this.GetRequiredMessage(objectToValidate, pi) : null;
        }

        /// <summary>
        /// Attributes come from MetadataHelper for the object's runtime type, and only
        /// XPRequiredAttribute instances are used. Their results are joined with newlines, but no
        /// separator is added while the collected text is still empty: results "" and "Required"
        /// give "Required". With no matching attribute the result stays null.
        /// </summary>
        private string GetRequiredMessage(IXPNotifyDataErrorInfo objectToValidate, PropertyInfo propertyInfo)
        {
            string retValue = null;

            var attributes = MetadataHelper.GetExternalAndFluentAPIAttributes(objectToValidate.GetType(), propertyInfo.Name);
            if (attributes != null)
            {
                foreach (XPRequiredAttribute requireValidationAttribute in attributes.Where(a => (a is XPRequiredAttribute)).ToList())
                {
                    var value = propertyInfo.GetValue(objectToValidate);
                    if (!string.IsNullOrEmpty(retValue))
                    {
                        retValue += Environment.NewLine;
                    }
                    retValue += requireValidationAttribute.GetValidationResult(value, propertyInfo.Name, objectToValidate);
                }
            }

            return retValue;
        }

        private string GetValidationMessage(IXPNotifyDataErrorInfo objectToValidate, string propertyName)
        {
            if (objectToValidate == null)
            {
                return null;
            }

            var pi = objectToValidate.GetType().GetProperty(propertyName);
            return pi != null ? this.GetValidationMessage(objectToValidate, pi) : null;
        }

        /// <summary>
        /// Uses the same joining as GetRequiredMessage, applied to XPValidationAttribute instances.
        /// An empty joined result counts as no error in the constructor.
        /// </summary>
        private string GetValidationMessage(IXPNotifyDataErrorInfo objectToValidate, PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                return null;
            }

            string retValue = null;

            var attributes = MetadataHelper.GetExternalAndFluentAPIAttributes(objectToValidate.GetType(), propertyInfo.Name);
            if (attributes != null)
            {
                foreach (XPValidationAttribute validationAttribute in attributes.Where(a => (a is XPValidationAttribute)).ToList())
                {
                    var value = propertyInfo.GetValue(objectToValidate);
                    if (!string.IsNullOrEmpty(retValue))
                    {
                        retValue += Environment.NewLine;
                    }
                    retValue += validationAttribute.GetValidationResult(value, propertyInfo.Name, objectToValidate);
                }
            }

            return retValue;
        }
    }
}
