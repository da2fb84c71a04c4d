/*
 * Static string helpers that rewrite and take apart XPath-like strings for unattend documents.
 * They can expand a shorthand root step into its full path, put a namespace prefix on every step,
 * trim a path to its parent, and pull out the last step or a single-quoted attribute value from a
 * predicate. Every method treats "/" as the only step separator and works by index and replace
 * calls, not by a real XPath parser. On failure each method logs a warning and returns the
 * unchanged input, an empty string, or false with an empty out value, so callers never see an
 * exception. EnumHelper builds on GetXPathPropertyValue to turn a predicate value into an enum
 * member.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnattendUtils.Helper
{
    public class XPathHelper
    {
        /// <summary>
        /// Separator tokens used by the parsers below; BackSlash serves only as a temporary marker
        /// in ParseToXElement, and Hyphen is stripped by EnumHelper.TryParseWithContains.
        /// </summary>
        public const string SingleSlash = "/";
        public const string DoubleSlash = "//";
        public const string BackSlash = "\\";
        public const string Colon = ":";
        public const string SingleQuotation = "'";
        public const string LeftBracket = "[";
        public const string RightBracket = "]";
        public const string Hyphen = "-";

        /// <summary>
        /// Parse xPath as standard xml xPath.
        /// </summary>
        /// <param name="xPath">xPath does NOT have standard xml root node.</param>
        /// <param name="entireXPath">Entire xPath which has standard xml root node.</param>
        /// <param name="rootXPaths">Root xPaths which are NOT standard xml root node, such as: auditSystem, specialize, oobeSystem, etc.</param>
        /// <returns></returns>
        public static string ParseToXmlXPath(string xPath, string entireXPath, List<string> rootXPaths)
        {
            int n = -1;
            // The input comes back untouched when it has no "//" anywhere, when the entire path is
            // blank, or when there are no root steps to expand.
            if(String.IsNullOrEmpty(xPath) || (n = xPath.IndexOf(DoubleSlash)) < 0 ||
                String.IsNullOrWhiteSpace(entireXPath) || rootXPaths == null || rootXPaths.Count <= 0)
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToXmlXPath, retun xPath!");
                return xPath;
            }

            string xmlXPath = xPath;
            try
            {
                // Roots are applied in list order, and each one works on the string already
                // changed by the roots before it. String.Replace changes every occurrence of a
                // root, not only the first.
                foreach(var rootXPath in rootXPaths)
                {
                    if((n = xmlXPath.IndexOf(rootXPath)) >= 0)
                    {
                        // Example: xPath "//oobeSystem/x", root "/oobeSystem", entireXPath
                        // "/unattend/oobeSystem". Here path is "oobeSystem" and n is 10, so the
                        // prefix is "/unattend/" and the result is "//unattend/oobeSystem/x".
                        var path = rootXPath.Substring(1);
                        n = entireXPath.IndexOf(path);
                        xmlXPath = xmlXPath.Replace(rootXPath, entireXPath.Substring(0, n) + path);
                    }
                }
                LogWrapper.Logger.Info("XPathHelper ParseToXmlXPath, entire xPath is " + xmlXPath);
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToXmlXPath error, message is " + ex.Message);
                // Any exception drops even the replacements made by earlier roots. One example is
                // a root whose name is missing from entireXPath: IndexOf gives -1, which makes
                // Substring throw.
                xmlXPath = xPath;
            }
            return xmlXPath;

        }

        /// <summary>
        /// Parse original XPath to the XPath for xml element.
        /// </summary>
        /// <param name="xPath">xPath</param>
        /// <param name="defaultNS">default namespace in unattend xml file, such as "urn:schemas-microsoft-com:unattend".</param>
        /// <returns></returns>
        public static string ParseToXElement(string xPath, string defaultNS)
        {
            if (String.IsNullOrWhiteSpace(xPath) || String.IsNullOrWhiteSpace(defaultNS))
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToXElement, xPath or defaultNS is empty!");
                return xPath;
            }

            string newXPath = xPath;
            try
            {
                // "//" is first turned into "\/", so the prefix is added once after the double
                // slash instead of twice. Example with prefix "d": "//a/b" becomes "\/a/b", then
                // "\/d:a/d:b", then "//d:a/d:b". Any backslash already in the input also ends up
                // as "/".
                newXPath = newXPath.Replace(DoubleSlash, BackSlash + SingleSlash);
                newXPath = newXPath.Replace(SingleSlash, SingleSlash + defaultNS + Colon);
                return newXPath.Replace(BackSlash, SingleSlash);

            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToXElement error, message is " + e.Message);
                // Unlike the blank-input guard, which hands back the input, a failure here returns
                // an empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Parse node xPath to its parent node xPath.
        /// </summary>
        /// <param name="xPath">Node xath.</param>
        /// <param name="parentXPath">Parent node xPath.</param>
        /// <returns></returns>
        public static bool ParseToParent(string xPath, out string parentXPath)
        {
            parentXPath = string.Empty;
            if (String.IsNullOrWhiteSpace(xPath))
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToParent, xPath is empty!");
                return false;
            }

            int n = -1;
            try
            {
                // A last slash at index 0 or 1, as in "/a" or "//a", means there is no parent
                // step, and no slash at all gives -1. Both return false.
                if ((n = xPath.LastIndexOf(SingleSlash)) <= 1)
                {
                    LogWrapper.Logger.Warn("XPathHelper ParseToParent, xml schema is empty!");
                    return false;
                }

                // Example: "//a/b" has its last slash at 3, so the parent is "//a".
                parentXPath = xPath.Substring(0, n);
                if (String.IsNullOrWhiteSpace(parentXPath))
                {
                    LogWrapper.Logger.Warn("XPathHelper ParseToParent, parentXPath is empty!");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToParent error, message is " + e.Message);
                return false;
            }

        }

        /// <summary>
        /// Get node name from its XPath.
        /// </summary>
        /// <param name="xPath">node xPath.</param>
        /// <param name="nodeName">node name with properties.</param>
        /// <returns></returns>
        public static bool GetNodeName(string xPath, out string nodeName)
        {
            nodeName = String.Empty;
            if (String.IsNullOrWhiteSpace(xPath))
            {
                LogWrapper.Logger.Warn("XPathHelper GetNodeName, xPath is empty!");
                return false;
            }

            int n = -1;
            try
            {
                // A slash anywhere, even at index 0, is enough here, so "/a" yields "a".
                if ((n = xPath.LastIndexOf(SingleSlash)) < 0)
                {
                    LogWrapper.Logger.Warn("XPathHelper GetNodeName, xml schema is empty!");
                    return false;
                }

                // The name keeps any predicate, so "/x/component[@name='y']" yields
                // "component[@name='y']". A trailing slash leaves it empty and returns false.
                nodeName = xPath.Substring(n + 1);
                if (String.IsNullOrWhiteSpace(nodeName))
                {
                    LogWrapper.Logger.Warn("XPathHelper GetNodeName, nodeName is empty!");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper GetNodeName error, message is " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get node name without properties from its XPath.
        /// </summary>
        /// <param name="xPath">node xPath.</param>
        /// <param name="nodeName">node name.</param>
        /// <returns></returns>
        public static bool GetNodeNameWithoutProperty(string xPath, out string nodeName)
        {
            nodeName = String.Empty;
            if (String.IsNullOrWhiteSpace(xPath))
            {
                LogWrapper.Logger.Warn("XPathHelper GetNodeNameWithoutProperty, xPath is empty!");
                return false;
            }

            int n = -1;
            try
            {
                if ((n = xPath.LastIndexOf(SingleSlash)) < 0)
                {
                    LogWrapper.Logger.Warn("XPathHelper GetNodeNameWithoutProperty, xml schema is empty!");
                    return false;
                }

                nodeName = xPath.Substring(n + 1);
                if (String.IsNullOrWhiteSpace(nodeName))
                {
                    LogWrapper.Logger.Warn("XPathHelper GetNodeNameWithoutProperty, nodeName is empty!");
                    return false;
                }

                // The name is cut at the first "[", so "component[@name='y']" becomes "component".
                if((n = nodeName.IndexOf(LeftBracket)) >= 0)
                {
                    nodeName = nodeName.Substring(0, n);
                }

                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper GetNodeNameWithoutProperty error, message is " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get the specific property value of xPath.
        /// </summary>
        /// <param name="xPath">xPath with property name, for example: XPath[@name="PropertyName"].</param>
        /// <param name="propertyName">property name, not contains its value.</param>
        /// <param name="propertyValue">property value</param>
        public static bool GetXPathPropertyValue(string xPath, string propertyName, out string propertyValue)
        {
            propertyValue = string.Empty;
            if(String.IsNullOrWhiteSpace(xPath) || String.IsNullOrWhiteSpace(propertyName))
            {
                LogWrapper.Logger.Warn("XPathHelper GetXPathPropertyValue, xPath or propertyName is empty!");
                return false;
            }

            // Only single-quoted values match. propertyName goes into the pattern unescaped, so
            // regex metacharacters in it act as regex syntax.
            string attribute = "@" + propertyName + "='(.+)']";
            try
            {
                // The path is split on "/" and scanned step by step. The first match in the first
                // matching step wins, and later steps are not examined.
                var xPaths = xPath.Split(SingleSlash.ToCharArray());
                foreach (var xpath in xPaths)
                {
                    if (!String.IsNullOrWhiteSpace(xpath))
                    {
                        var matches = Regex.Matches(xpath, attribute, RegexOptions.IgnoreCase);
                        foreach(Match match in matches)
                        {
                            int index = match.Value.IndexOf(SingleQuotation);
                            ++index;
                            // The greedy "(.+)" may run across several predicates, so the value is
                            // cut from the first quote to the next one. Example: in
                            // "c[@name='Shell-Setup'][@pass='x']" the match is
                            // "@name='Shell-Setup'][@pass='x']", and the value is "Shell-Setup".
                            propertyValue = match.Value.Substring(index, match.Value.Substring(index).IndexOf(SingleQuotation));
                            return true;
                        }
                    }
                }                
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper GetXPathPropertyValue error, message is " + e.Message);
            }
            // Reached when no step matched or an exception was logged; propertyValue is still
            // empty.
            return false;
        }

    }
}
