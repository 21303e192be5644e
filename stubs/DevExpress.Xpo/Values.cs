// Stands in for DevExpress XPO: conversion of member values to the form kept in a store and back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    internal static class StorageValues
    {
        private static readonly HashSet<Type> simpleTypes = new HashSet<Type>
        {
            typeof(string), typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int),
            typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(char),
            typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(byte[]),
        };

        public static bool IsStorable(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum || simpleTypes.Contains(type);
        }

        /// <summary>Converts a value to the given type; null gives the type's default.</summary>
        public static object ChangeType(object value, Type type)
        {
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum)
                return value is string s ? Enum.Parse(t, s) : Enum.ToObject(t, Convert.ChangeType(value, Enum.GetUnderlyingType(t), CultureInfo.InvariantCulture));
            if (t == typeof(Guid) && value is string g) return Guid.Parse(g);
            if (t == typeof(TimeSpan) && value is string ts) return TimeSpan.Parse(ts, CultureInfo.InvariantCulture);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                return Convert.ChangeType(value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value, t, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>The value as the store keeps it: converted, references as keys, enums as numbers.</summary>
        public static object ToStorage(XPMemberInfo member, object value)
        {
            if (member.Converter != null) value = member.Converter.ConvertToStorageType(value);
            else if (value is IXPSimpleObject o)
            {
                var key = o.ClassInfo.KeyProperty;
                return key == null ? null : ToStorage(key, key.GetValue(o));
            }
            return value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
        }

        /// <summary>The member value for a stored value; references are looked up in the session.</summary>
        public static object FromStorage(XPMemberInfo member, object raw, Session session)
        {
            if (raw is DBNull) raw = null;
            if (member.Converter != null)
                return member.Converter.ConvertFromStorageType(raw == null ? null : ChangeType(raw, member.Converter.StorageType));
            var reference = member.ReferenceType;
            if (reference != null) return raw == null ? null : session.GetObjectByKey(reference, raw);
            return ChangeType(raw, member.MemberType);
        }

        /// <summary>Same object: the same instance, or the same class family and key in another session.</summary>
        public static bool SameObject(object a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (!(a is IXPSimpleObject x) || !(b is IXPSimpleObject y)) return false;
            var kx = x.Session.GetKeyValue(x);
            return kx != null && x.ClassInfo.IdentityRoot.ClassType == y.ClassInfo.IdentityRoot.ClassType && Equals(kx, y.Session.GetKeyValue(y));
        }
    }

    /// <summary>Compares by reference: persistent classes may override Equals.</summary>
    internal sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();
        public new bool Equals(object x, object y) => ReferenceEquals(x, y);
        public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
