using System;
using System.Collections.Generic;
using System.Linq;
using sytevel.Common.Core.Xpo.DataAnnotations.Native;

namespace sytevel.Common.Core.Validation
{
    public static class ObjectValidationExtensions
    {
        /// <summary>
        /// Validates every property that has metadata rules, through the per-property Validate,
        /// and returns the error texts one per line; an empty string means valid.
        /// </summary>
        public static string Validate(this IXPNotifyDataErrorInfo objectToValidate, bool raisePropertyErrorsChanged)
        {
            var errors = new List<string>();

            foreach (var propertyName in MetadataHelper.GetFluentAPIPropertyNames(objectToValidate.GetType()).ToList())
            {
                if (!objectToValidate.Validate(propertyName, raisePropertyErrorsChanged, false)
                    && objectToValidate.GetValidationErrors().TryGetValue(propertyName, out var validationErrorInfos))
                {
                    errors.AddRange(validationErrorInfos.Select(error => error.ErrorMessage));
                }
            }

            return string.Join(Environment.NewLine, errors);
        }
    }
}
