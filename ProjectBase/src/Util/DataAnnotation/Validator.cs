using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProjectBase.Util.DataAnnotation
{
    /// <summary>
    /// Checks values against the System.ComponentModel.DataAnnotations attributes of a property.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Throws a ValidationException carrying the first failing attribute's message.
        /// </summary>
        public static void ValidateProperty(object instance, string propertyName, object value)
        {
            System.ComponentModel.DataAnnotations.Validator.ValidateProperty(value,
                new ValidationContext(instance, null, null) { MemberName = propertyName });
        }

        /// <summary>
        /// The errors of every property of the object.
        /// </summary>
        public static IEnumerable<ErrorInfo> GetErrors(object instance)
        {
            return instance.GetType().GetProperties()
                .SelectMany(p => GetErrors(instance.GetType(), p.Name, p.GetValue(instance, null)));
        }

        /// <summary>
        /// The errors that the value would get for the type's property, without an instance.
        /// </summary>
        public static IEnumerable<ErrorInfo> GetErrors(Type type, string propertyName, object value)
        {
            return Attribute.GetCustomAttributes(type.GetProperty(propertyName), typeof(ValidationAttribute), true)
                .Cast<ValidationAttribute>()
                .Where(a => !a.IsValid(value))
                .Select(a => new ErrorInfo(a.FormatErrorMessage(propertyName)))
                .ToList();
        }
    }
}
