/*
 * Returns an enum value's DescriptionAttribute text when its named member carries one, otherwise
 * the value's invariant string. A value with no single matching member, such as combined flags
 * ("A, B") or an undefined number, falls back to that string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace cyviRix.Framework.Util
{
    public static class EnumExtensions
    {
        public static string GetDescription<T>(this T e) where T : IConvertible
        {
            var memInfo = e.GetType().GetMember(e.ToString(CultureInfo.InvariantCulture)).FirstOrDefault();
            var descriptionAttribute = memInfo == null ? null : memInfo.GetCustomAttribute(typeof (DescriptionAttribute)) as DescriptionAttribute;

            if (descriptionAttribute != null)
            {
                return descriptionAttribute.Description;
            }
            return e.ToString(CultureInfo.InvariantCulture);
        }
    }
}
