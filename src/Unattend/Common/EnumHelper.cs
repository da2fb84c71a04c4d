using System;

namespace UnattendUtils.Helper
{
    /// <summary>
    /// Reads enum values from xPath predicates or type names. default(TEnum) stands for "not found"
    /// throughout.
    /// </summary>
    public class EnumHelper<TEnum> where TEnum : struct
    {
        /// <summary>
        /// Get enum value from the property value of xPath.
        /// </summary>
        /// <param name="xPath">xPath with property.</param>
        /// <param name="propertyName">property name.</param>
        /// <param name="result">enum value.</param>
        public static void GetEnumValue(string xPath, string propertyName, out TEnum result)
        {
            // result stays default when the property is missing. Enum.TryParse also accepts
            // numeric text, so "3" parses even if no member has that value.
            result = default(TEnum);
            string propertyValue = string.Empty;
            if (XPathHelper.GetXPathPropertyValue(xPath, propertyName, out propertyValue))
            {
                if (!Enum.TryParse<TEnum>(propertyValue, true, out result))
                {
                    LogWrapper.Logger.Warn("EnumHelper GetEnumValue, result is UnKnown!");
                    return;
                }
            }
            else
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue, propertyValue is empty!");
            }
        }

        /// <summary>
        /// Get enum value from the property value of xPath, optionally matching by containment.
        /// </summary>
        /// <param name="xPath">xPath with property.</param>
        /// <param name="propertyName">property name.</param>
        /// <param name="result">enum value.</param>
        /// <param name="isContains">whether to match enum names contained in the value.</param>
        public static void GetEnumValue(string xPath, string propertyName, out TEnum result, bool isContains)
        {
            result = default(TEnum);
            string propertyValue = string.Empty;
            if (XPathHelper.GetXPathPropertyValue(xPath, propertyName, out propertyValue))
            {
                // The non-short-circuit '&' means TryParse always runs. The containment fallback
                // runs only when parsing fails and isContains is true. Otherwise a failed parse
                // leaves result at default without a log entry.
                if (!Enum.TryParse<TEnum>(propertyValue, true, out result) & isContains)
                {
                    LogWrapper.Logger.Warn("EnumHelper GetEnumValue with contain, result is UnKnown!");
                    TryParseWithContains(propertyValue, out result, true);
                    return;
                }
            }
            else
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue with contain, propertyValue is empty!");
            }
        }

        /// <summary>
        /// Find the first enum value whose name is contained in the value.
        /// </summary>
        /// <param name="value">text to search.</param>
        /// <param name="result">enum value.</param>
        /// <param name="ignoreCase">whether to ignore case.</param>
        /// <returns></returns>
        public static bool TryParseWithContains(string value, out TEnum result, bool ignoreCase)
        {
            result = default(TEnum);
            if (String.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            try
            {
                // Hyphens are removed so attribute text can match a member name. For example,
                // "Microsoft-Windows-Shell-Setup" becomes "MicrosoftWindowsShellSetup", which
                // contains "ShellSetup".
                string text = value.Replace(XPathHelper.Hyphen, string.Empty);
                // Enum.GetValues returns members in value order, and the first name contained in
                // the text wins.
                foreach (TEnum enumValue in Enum.GetValues(typeof(TEnum)))
                {
                    if (ignoreCase && text.ToLower().Contains(enumValue.ToString().ToLower()))
                    {
                        result = enumValue;
                    }
                    else if (text.Contains(enumValue.ToString()))
                    {
                        result = enumValue;
                    }

                    // A match on the default member cannot be told apart from no match. The loop
                    // goes on, and the method reports false for it.
                    if (!object.Equals(default(TEnum), result))
                    {
                        break;
                    }
                }
                bool found = !object.Equals(default(TEnum), result);
                LogWrapper.Logger.Info("EnumHelper TryParseWithContains, return " + found + "!");
                return found;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("EnumHelper TryParseWithContains error, message is " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get enum value from the type name of the object.
        /// </summary>
        /// <param name="obj">object whose type name (or first generic argument name) is used.</param>
        /// <returns></returns>
        public static TEnum GetEnumValue(object obj)
        {
            TEnum result = default(TEnum);
            if (obj == null)
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue for obj, obj is null!");
                return result;
            }

            Type type = obj.GetType();
            try
            {
                // For a generic type, the first type argument's name is used. For example, a
                // List<Reseal> gives "Reseal". The parse here is case-sensitive, unlike the
                // isContains overload.
                if (Enum.TryParse<TEnum>(type.IsGenericType ? type.GenericTypeArguments[0].Name : type.Name, out result))
                {
                    return result;
                }
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue for obj, result is UnKnown!");
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("EnumHelper GetEnumValue error for obj, message is " + e.Message);
                result = default(TEnum);
            }
            return result;
        }

        /// <summary>
        /// Get enum value from the type name of the object, optionally matching by containment.
        /// </summary>
        /// <param name="obj">object whose type name (or first generic argument name) is used.</param>
        /// <param name="isContains">whether to match enum names contained in the type name.</param>
        /// <returns></returns>
        public static TEnum GetEnumValue(object obj, bool isContains)
        {
            TEnum result = default(TEnum);
            if (obj == null)
            {
                LogWrapper.Logger.Warn("EnumHelper GetEnumValue for obj and contain, obj is null!");
                return result;
            }

            Type type = obj.GetType();
            try
            {
                string typeName = type.IsGenericType ? type.GenericTypeArguments[0].Name : type.Name;
                // As in the xPath overload, the containment fallback runs only when the
                // case-insensitive parse fails and isContains is true.
                if (!Enum.TryParse<TEnum>(typeName, true, out result) & isContains)
                {
                    LogWrapper.Logger.Warn("EnumHelper GetEnumValue for obj and contain, result is UnKnown!");
                    TryParseWithContains(typeName, out result, true);
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("EnumHelper GetEnumValue error for obj and contain, message is " + e.Message);
                result = default(TEnum);
            }
            return result;
        }
    }
}
