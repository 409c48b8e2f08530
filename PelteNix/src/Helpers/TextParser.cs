/*
 * Replaces bracketed tokens in a text with values from an IStringDictionary, a date format or a
 * subclass override. ParseText scans the text once and passes each token's key, attribute list and
 * optional prefix to one of the two virtual GetString overloads. OnNullMode and CustomFiller
 * decide what a token without a value becomes. RemoveBlock is a separate static helper for paired
 * [name]...[/name] markers.
 */
using System.Collections.Generic;
using System.Text;

namespace PelteNix.Helpers
{
    public class TextParser
    {
        #region Properties
        private OnNullMode onNullMode;
        /// <summary>
        /// Gets or sets the on null mode.
        /// </summary>
        /// <value>The on null mode.</value>
        public OnNullMode OnNullMode
        {
            get { return onNullMode; }
            set { onNullMode = value; }
        }

        private string customFiller;
        /// <summary>
        /// Gets or sets the custom filler.
        /// </summary>
        /// <value>The custom filler.</value>
        public string CustomFiller
        {
            get { return customFiller; }
            // Setting a filler also switches OnNullMode to CustomFiller, so assigning CustomFiller
            // alone makes unresolved tokens use it.
            set 
            {
                this.customFiller = value;
                this.OnNullMode = OnNullMode.CustomFiller;
            }
        }
        #endregion // Properties

        /// <summary>
        /// The default constructor is protected so it can be used to do lazy initialization of properties.
        /// </summary>
        protected TextParser()
        {
        }

        /// <summary>
        /// Gets a default TextParser.
        /// </summary>
        /// <value>The default.</value>
        public static TextParser Default
        {
            get
            {
                // Each read builds a new parser, so settings changed on one Default instance never
                // reach another.
                return new TextParser();
            }
        }

        /// <summary>
        /// Parses the text by examining all format instructions for the given format string.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns></returns>
        public string ParseText(string original, IStringDictionary dictionary)
        {
            if (original == null)
            {
                return null;
            }

            string format = original;

            StringBuilder finalFormat = new StringBuilder();
            // appender is finalFormat outside a token and a fresh buffer inside one, so plain text
            // goes straight to the result while token text is collected apart.
            StringBuilder appender = finalFormat;
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];

                if (c == '[')
                {
                    appender = new StringBuilder();
                    continue;
                }
                else if (c == ']')
                {
                    string value = null;
                    string key = appender.ToString();
                    // whole joins the output parsed so far, the raw token and the unparsed rest;
                    // for "Hi [name] x" it is "Hi [name] x", with any earlier tokens already
                    // replaced.
                    string wholeKey = string.Format("{0}[{1}]{2}", finalFormat, key, format.Substring(i + 1));
                    // With commas the first entry is the key and the rest are attributes, so
                    // "name,upper" gives key "name" and attributes ["upper"]; without a comma the
                    // list keeps one entry, the key itself.
                    List<string> attributes = new List<string>(key.Split(','));
                    if (attributes.Count > 1)
                    {
                        key = attributes[0];
                        attributes.RemoveAt(0);
                    }

                    // The part after the first colon is the prefix, so "Title:item" asks for key
                    // "Title" with prefix "item"; a colon at position 0 is not a separator.
                    int pix = key.IndexOf(':');
                    if (pix > 0)
                    {
                        string prefix = key.Substring(pix + 1), keyPart = key.Remove(pix);
                        value = GetString(dictionary, keyPart, wholeKey, attributes, prefix);
                    }
                    else
                    {
                        value = GetString(dictionary, key, wholeKey, attributes);
                    }

                    // A null value becomes "[key]" under LeaveToken (attributes gone, prefix
                    // kept), the filler under CustomFiller, and nothing in any other mode.
                    if (value != null)
                    {
                        finalFormat.Append(value);
                    }
                    else if (OnNullMode == OnNullMode.LeaveToken)
                    {
                        finalFormat.AppendFormat("[{0}]", key);
                    }
                    else if (OnNullMode == OnNullMode.CustomFiller)
                    {
                        finalFormat.Append(CustomFiller);
                    }
                    appender = finalFormat;
                }
                else
                {
                    appender.Append(c);
                }
            }
            return finalFormat.ToString();
        }

        protected virtual string GetString(IStringDictionary dictionary, string key, string whole, List<string> attributes, string prefix)
        {
            // A "d" prefix formats the current time with the key, as in "[yyyy-MM-dd:d]"; because
            // the split is at the first colon, a format containing a colon cannot be used this
            // way.
            if (prefix == "d")
            {
                return System.DateTime.Now.ToString(key);
            }
            return dictionary.GetString(key, whole, attributes, prefix);
        }

        protected virtual string GetString(IStringDictionary dictionary, string key, string whole, List<string> attributes)
        {
            return dictionary.GetString(key, whole, attributes);
        }

        /// <summary>
        /// Removes a block from the given text.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="block">The block.</param>
        /// <param name="removeContent">if set to <c>true</c> [remove content].</param>
        /// <returns></returns>
        public static string RemoveBlock(string format, string block, bool removeContent)
        {
            if (removeContent)
            {
                // block goes into the pattern unescaped, and the greedy .* without Singleline
                // matches from the first opening marker to the last closing marker on one line.
                string expression = string.Format("\\[{0}\\].*\\[\\/{0}\\]", block);
                return System.Text.RegularExpressions.Regex.Replace(format, expression, string.Empty);
            }
            else
            {
                // Only the markers go, so "[x]a[/x]" becomes "a".
                format = format.Replace(string.Format("[{0}]", block), string.Empty);
                format = format.Replace(string.Format("[/{0}]", block), string.Empty);
                return format;
            }
        }
    }
}
