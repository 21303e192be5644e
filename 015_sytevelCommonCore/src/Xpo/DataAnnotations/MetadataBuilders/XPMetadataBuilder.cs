using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using sytevel.Common.Core.Xpo.DataAnnotations.Attributes;
using sytevel.Common.Core.Xpo.DataAnnotations.Native;

namespace sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders
{
    /// <summary>
    /// Collects the rules an entity declares in its static BuildMetadata(XPMetadataBuilder&lt;T&gt;)
    /// method, per property; MetadataHelper runs these methods and hands out the attributes.
    /// </summary>
    public class XPMetadataBuilder<T>
    {
        private readonly Dictionary<string, IPropertyMetadataBuilder> properties = new Dictionary<string, IPropertyMetadataBuilder>();

        /// <summary>
        /// Returns the builder of the property; a property named twice gets the same builder.
        /// </summary>
        public PropertyMetadataBuilder<T, TProperty> Property<TProperty>(Expression<Func<T, TProperty>> propertyExpression)
        {
            Expression body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            ExceptionFactory.ThrowIfArgument(!(body is MemberExpression), nameof(propertyExpression), "Der Ausdruck '{0}' bezeichnet keine Eigenschaft.", propertyExpression);
            string propertyName = ((MemberExpression)body).Member.Name;

            if (!properties.TryGetValue(propertyName, out var builder))
            {
                builder = new PropertyMetadataBuilder<T, TProperty>();
                properties.Add(propertyName, builder);
            }

            return (PropertyMetadataBuilder<T, TProperty>)builder;
        }

        internal IEnumerable<KeyValuePair<string, IEnumerable<Attribute>>> GetPropertyAttributes()
        {
            return properties.Select(entry => new KeyValuePair<string, IEnumerable<Attribute>>(entry.Key, entry.Value.Attributes));
        }
    }

    /// <summary>
    /// Rules of one property; each method returns the builder so rules can be chained.
    /// </summary>
    public abstract class PropertyMetadataBuilderGeneric<T, TProperty, TBuilder> : IPropertyMetadataBuilder, IAttributeBuilderInternal<TBuilder>
        where TBuilder : PropertyMetadataBuilderGeneric<T, TProperty, TBuilder>
    {
        private readonly List<Attribute> attributes = new List<Attribute>();

        IEnumerable<Attribute> IPropertyMetadataBuilder.Attributes
        {
            get { return attributes; }
        }

        public TBuilder Required(Func<TProperty, T, string> message)
        {
            return Required(false, message);
        }

        public TBuilder Required(bool allowEmptyStrings, Func<TProperty, T, string> message)
        {
            return AddOrReplaceAttribute(new XPRequiredAttribute(allowEmptyStrings, null, Wrap(message)));
        }

        public TBuilder Required(bool allowEmptyStrings, Func<T, string> message)
        {
            return AddOrReplaceAttribute(new XPRequiredAttribute(allowEmptyStrings, null, (value, instance) => message((T)instance)));
        }

        /// <param name="when">Returns true when the value counts as present.</param>
        public TBuilder Required(Func<TProperty, T, bool> when, Func<TProperty, T, string> message)
        {
            return AddOrReplaceAttribute(new XPRequiredAttribute(false, (value, instance) => when((TProperty)value, (T)instance), Wrap(message)));
        }

        /// <param name="rule">Returns true when the value is valid.</param>
        public TBuilder MatchesInstanceRule(Func<TProperty, T, bool> rule, Func<TProperty, T, string> message)
        {
            return AddAttribute(new XPInstanceRuleAttribute((value, instance) => rule((TProperty)value, (T)instance), Wrap(message)));
        }

        public TBuilder MatchesRegularExpression(string regex, RegexOptions options, Func<TProperty, T, string> message)
        {
            return AddAttribute(new XPRegularExpressionAttribute(regex, options, Wrap(message)));
        }

        public TBuilder MinLength(int length, Func<TProperty, T, string> message)
        {
            return AddAttribute(new XPMinLengthAttribute(length, Wrap(message)));
        }

        public TBuilder AddOrReplaceAttribute<TAttribute>(TAttribute attribute) where TAttribute : Attribute
        {
            attributes.RemoveAll(existing => existing.GetType() == attribute.GetType());
            return AddAttribute(attribute);
        }

        public TBuilder AddOrModifyAttribute<TAttribute>(Action<TAttribute> setAttributeValue = null) where TAttribute : Attribute, new()
        {
            var attribute = attributes.OfType<TAttribute>().FirstOrDefault();
            if (attribute == null)
            {
                attribute = new TAttribute();
                attributes.Add(attribute);
            }

            setAttributeValue?.Invoke(attribute);
            return (TBuilder)this;
        }

        private TBuilder AddAttribute(Attribute attribute)
        {
            attributes.Add(attribute);
            return (TBuilder)this;
        }

        private static Func<object, object, string> Wrap(Func<TProperty, T, string> message)
        {
            return message == null ? (Func<object, object, string>)null : (value, instance) => message((TProperty)value, (T)instance);
        }
    }

    public class PropertyMetadataBuilder<T, TProperty> : PropertyMetadataBuilderGeneric<T, TProperty, PropertyMetadataBuilder<T, TProperty>>
    {
        internal PropertyMetadataBuilder()
        {
        }
    }

    /// <summary>
    /// Builder handed to IEnumMetadataProvider implementations.
    /// </summary>
    public class EnumMetadataBuilder<T> where T : struct
    {
    }
}
