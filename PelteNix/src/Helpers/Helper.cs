using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace PelteNix.Helpers
{
    public class Helper
    {
        /// <summary>
        /// Combines the strings.
        /// </summary>
        /// <param name="separator">The separator.</param>
        /// <param name="strings">The strings.</param>
        /// <returns></returns>
        public static string CombineStrings(string separator, params string[] strings)
        {
            List<string> items = new List<string>();
            // Arguments come in pairs of value and splitter; a trailing unpaired value is ignored.
            for (int i = 0; i + 1 < strings.Length; i += 2)
            {
                string value = strings[i];
                string splitter = strings[i + 1];
                if (!string.IsNullOrEmpty(value))
                {
                    string[] splittedItems = value.Split(new string[] { splitter }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string splittedItem in splittedItems)
                    {
                        string trimmedItem = splittedItem.Trim();
                        // Trimmed items are deduplicated case-sensitively, keeping first-seen
                        // order, e.g. ("a;b", ";", "b,c", ",") with ", " gives "a, b, c".
                        if (!string.IsNullOrEmpty(trimmedItem) && !items.Contains(trimmedItem))
                        {
                            items.Add(trimmedItem);
                        }
                    }
                }
            }
            return string.Join(separator, items.ToArray());
        }

        /// <summary>
        /// Gets the assembly resource.
        /// </summary>
        /// <param name="fullId">The assembly resource key. e.g. 'PelteNix.Helpers.Content.WSPSettings.xml'</param>
        /// <returns>The content of the resource.</returns>
        public static string GetAssemblyResource(string fullId)
        {
            return GetAssemblyResource(fullId, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Gets the assembly resource.
        /// </summary>
        /// <param name="fullId">The assembly resource key. e.g. 'PelteNix.Helpers.Content.WSPSettings.xml'</param>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The content of the resource.</returns>
        public static string GetAssemblyResource(string fullId, Assembly assembly)
        {
            // An unknown resource name gives a null stream, and the reader constructor then
            // throws.
            Stream stream = assembly.GetManifestResourceStream(fullId);
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

		public static string GetHttpResource(string content)
		{
			return GetHttpResource(content, string.Empty);
		}

		public static string GetHttpResource(string content, string defaultClassKey)
		{
			string prefix = "$resources:";
			// The prefix is matched case-insensitively, and everything before it is ignored.
			int resIndex = content.ToLower().IndexOf(prefix);
			if (resIndex > -1)
			{
				string remainder = content.Substring(resIndex + prefix.Length);
				string[] resourceInfo = remainder.Split(',');
				// Needs at least "class,key"; an empty class part falls back to defaultClassKey.
				// If nothing resolves, the input is returned unchanged.
				if (resourceInfo.Length > 1)
				{
					string classkey = resourceInfo[0].Trim();
					if (string.IsNullOrEmpty(classkey))
					{
						classkey = defaultClassKey;
					}
					string resourcekey = resourceInfo[1].Trim();
					if (!string.IsNullOrEmpty(classkey) && !string.IsNullOrEmpty(resourcekey))
					{
						object resourceValue = HttpContext.GetGlobalResourceObject(classkey, resourcekey);
						if (resourceValue != null)
						{
							content = resourceValue.ToString();
						}
					}
				}
			}
			return content;
		}


        /// <summary>
        /// Converts the ulong to int32 hex pair.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="high">The high.</param>
        /// <param name="low">The low.</param>
        public static void ConvertULongToInt32HexPair(ulong value, out string high, out string low)
        {
            // Splits into the upper and lower 32 bits as hex, e.g. 0x100000002 gives "0x1" and
            // "0x2".
            high = "0x" + (value >> 32).ToString("X", CultureInfo.InvariantCulture);
            low = "0x" + (value & 0xFFFFFFFF).ToString("X", CultureInfo.InvariantCulture);
        }

        #region Conversion helpers
        /// <summary>
        /// Gets the string or default.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static string GetStringOrDefault(string value, string defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Gets the integer or default.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static int GetIntegerOrDefault(string value, int defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            int result;
            if (int.TryParse(value, out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the boolean or default.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static bool GetBooleanOrDefault(string value, bool defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            bool result;
            if (bool.TryParse(value, out result))
            {
                return result;
            }
            if (value.Equals("on", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            if (value.Equals("off", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the Date time or default.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static DateTime GetDateTimeOrDefault(string value, DateTime defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            DateTime result;
            // Parsing uses the current culture, so the same text can give different dates on
            // different servers.
            if (DateTime.TryParse(value, out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Converts to type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static object ConvertToType(object value, Type type)
        {
            if (value != null && value.GetType() == typeof(string))
            {
                if (type == typeof(bool))
                {
                    return GetBooleanOrDefault(value.ToString(), false);
                }
                else if (type == typeof(int))
                {
                    // A non-numeric string becomes -1 here, not 0.
                    return GetIntegerOrDefault(value.ToString(), -1);
                }
                else if (type.IsEnum)
                {
                    return Enum.Parse(type, value.ToString());
                }
                else
                {
                    return value.ToString();
                }
            }
            return value;
        }

        /// <summary>
        /// Gets the enumeration value.
        /// </summary>
        /// <typeparam name="T">The Enumaration type.</typeparam>
        /// <param name="strValue">The string value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static T GetEnumValue<T>(string strValue, T defaultValue)
        {
            // Enum.Parse throws on an unknown or null name; that gives defaultValue.
            object parsed = null;
            try
            {
                parsed = Enum.Parse(typeof(T), strValue);
            }
            catch (ArgumentException)
            {
            }
            if (parsed == null)
            {
                return defaultValue;
            }
            return (T)parsed;
        }
        #endregion

        #region AlphaNumerical conversion methods
        /// <summary>
        /// Converts any text string to a Ascii string.
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static string ConvertToAlphaNumericalAsciiString(string inputString)
        {
            StringBuilder outputString = new StringBuilder();
            for (int i = 0; i < inputString.Length; i++)
            {
                string normalizableSubstring = inputString.Substring(i, 1);
                // FormKD splits accented letters into a base letter plus combining marks, e.g. 'é'
                // becomes "e" and a mark, so only the ASCII part is kept.
                normalizableSubstring = normalizableSubstring.Normalize(System.Text.NormalizationForm.FormKD);
                if (normalizableSubstring.Length == 1)
                {
                    char character = ConvertToAlphaNumericalChar(normalizableSubstring[0]);
                    if (character > 0)
                    {
                        outputString.Append(character);
                    }
                }
                else
                {
                    int asciicnt = 0;
                    for (int j = 0; j < normalizableSubstring.Length; j++)
                    {
                        char c = normalizableSubstring[j];
                        // Only the ASCII parts of the decomposed character are mapped; non-ASCII
                        // marks are dropped.
                        if (c < 0x80)
                        {
                            c = ConvertToAlphaNumericalChar(normalizableSubstring[j]);
                            if (c > 0)
                            {
                                outputString.Append(c);
                            }
                            asciicnt++;
                        }
                    }

                    // none of the parts were ascii, so just add the character literally
                    if (asciicnt == 0)
                    {
                        // A character with no ASCII part after decomposition is kept as it stands,
                        // so the output can still contain non-ASCII text.
                        outputString.Append(inputString.Substring(i, 1));
                    }
                }
            }
            return outputString.ToString();
        }

        public static string ConvertToLowerAlphaNumericalDashedAsciiString(string inputString)
        {
            StringBuilder outputString = new StringBuilder();
            for (int i = 0; i < inputString.Length; i++)
            {
                string normalizableSubstring = inputString.Substring(i, 1);
                normalizableSubstring = normalizableSubstring.Normalize(System.Text.NormalizationForm.FormKD);
                if (normalizableSubstring.Length == 1)
                {
                    char character = ConvertToLowerAlphaNumericalChar(normalizableSubstring[0]);
                    // Spaces and dashes become a single dash, so "A  b" gives "a-b". A leading
                    // dash can still appear.
                    character = ConvertToDashIfNecessary(outputString.ToString(), character);
                    if (character > 0)
                    {
                        outputString.Append(character);
                    }
                }
                else
                {
                    int asciicnt = 0;
                    for (int j = 0; j < normalizableSubstring.Length; j++)
                    {
                        char c = normalizableSubstring[j];
                        if (c < 0x80)
                        {
                            c = ConvertToLowerAlphaNumericalChar(normalizableSubstring[j]);
                            c = ConvertToDashIfNecessary(outputString.ToString(), c);
                            if (c > 0)
                            {
                                outputString.Append(c);
                            }
                            asciicnt++;
                        }
                    }

                    // none of the parts were ascii, so just add the character literally
                    if (asciicnt == 0)
                    {
                        outputString.Append(inputString.Substring(i, 1));
                    }
                }
            }
            return outputString.ToString();
        }

        /// <summary>
        /// Converts some characters into a dash if followed by a valid sign.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="nextChar">The next char.</param>
        /// <returns>
        /// The parsed character, or a \0 when it cannnot be parsed.
        /// </returns>
        /// <remarks>
        /// Dashes can only be placed ones in a row, so if the given current character string ends with a dash nothing is added (a \0).
        /// </remarks>
        private static char ConvertToDashIfNecessary(string current, char nextChar)
        {
            if (nextChar == '-' || nextChar == ' ')
            {
                // A dash is only written when the output does not already end in one, so runs of
                // spaces or dashes collapse.
                if (current.Length == 0 || current[current.Length - 1] != '-')
                {
                    return '-';
                }
                else
                {
                    return '\0';
                }
            }
            else
            {
                return nextChar;
            }
        }

        /// <summary>
        /// Converts the char to alpha numerical char.
        /// </summary>
        /// <param name="c">The character.</param>
        public static char ConvertToLowerAlphaNumericalChar(char c)
        {
            if ('a' <= c && c <= 'z')
                return c;
            if ('0' <= c && c <= '9')
                return c;
            if ('A' <= c && c <= 'Z')
                return (char)(c + 0x20);
            if (c == '-' || c == ' ')
                return c;
            // '\0' means "drop this character"; callers skip any value that is not above zero.
            return '\0';
        }

        /// <summary>
        /// Converts the char to alpha numerical char.
        /// </summary>
        /// <param name="c">The character.</param>
        public static char ConvertToAlphaNumericalChar(char c)
        {
            if ('a' <= c && c <= 'z')
                return c;
            if ('0' <= c && c <= '9')
                return c;
            if ('A' <= c && c <= 'Z')
                return c;
            if (c == '-' || c == ' ')
                return c;
            return '\0';
        }
        #endregion

        /// <summary>
        /// Gets the assembly's (dll) file version.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns></returns>
        public static string GetAssemblyFileVersion(Assembly assembly)
        {
            string fileVersion = string.Empty;
            if (assembly != null)
            {
                Attribute[] attrs = Attribute.GetCustomAttributes(assembly, typeof(AssemblyFileVersionAttribute));
                if (attrs.Length > 0)
                {
                    AssemblyFileVersionAttribute fileAttribute = (AssemblyFileVersionAttribute)attrs[0];
                    fileVersion = fileAttribute.Version;
                }
                else
                {
                    fileVersion = string.Empty;
                }
            }
            return fileVersion;
        }

        /// <summary>
        /// Creates the random string with lowercased alphanumerical keywords.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <returns>random generated string of the given length in lowercased alphanumerical format.</returns>
        public static string CreateRandomString(int length)
        {
            // The alphabet has 35 symbols because it has no 'l'. The modulo over a 32-bit value
            // gives a slight, negligible bias toward the first symbols.
            string allowedChars = "abcdefghijkmnopqrstuvwxyz0123456789";
            char[] chars = new char[length];
            byte[] randomBytes = new byte[4];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    rng.GetBytes(randomBytes);
                    uint randomValue = BitConverter.ToUInt32(randomBytes, 0);
                    chars[i] = allowedChars[(int)(randomValue % (uint)allowedChars.Length)];
                }
            }

            return new string(chars);
        }
    }
}
