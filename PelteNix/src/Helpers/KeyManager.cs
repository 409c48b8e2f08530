/*
 * Builds and parses separator-delimited keys such as "prefix.name.part". KeyManager joins its
 * prefix with a name to make a key, and for a given key returns the first part that follows the
 * prefix. SectionKeyManager builds its prefix from a parent manager's prefix plus a section name,
 * so its keys nest one level below the parent's.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PelteNix.Helpers 
{
    public class KeyManager
    {
        protected internal char Separator = '.';
        private string prefix = String.Empty;

        public KeyManager(char separator)
        {
            this.Separator = separator;
        }

        #region Statics

        public string GenerateFullString(params object[] list)
        {
            return GenerateFullKey(Separator, list);
        }

        public string ExtractFirstKeyPart(string key)
        {
            return ExtractFirstKeyPart(Separator, key);
        }

        /// <summary>
        /// The first part is appended as it is, while later null or empty parts are skipped
        /// together with their separator: ('.', "a", null, "", 3) gives "a.3". An empty list gives
        /// an empty string.
        /// </summary>
        public static string GenerateFullKey(char separator, params object[] list)
        {
            if (list.Length > 0)
            {
                StringBuilder value = new StringBuilder();

                value.Append(list[0]);

                for (int i = 1; i < list.Length; i++)
                {
                    object part = list[i];
                    if (part != null)
                    {
                        string partText = part.ToString();
                        if (partText != String.Empty)
                        {
                            value.Append(separator);
                            value.Append(partText);
                        }
                    }
                }
                return value.ToString();
            }
            return String.Empty;
        }

        public static string ExtractFirstKeyPart(char separator, string key)
        {
            if (key != null)
            {
                int index = key.IndexOf(separator);
                // The index must be above zero, so a key that starts with the separator or has
                // none is returned whole; "a.b.c" gives "a".
                if (index > 0)
                {
                    key = key.Remove(index);
                }
            }
            return key;
        }

        #endregion

        #region Properties

        public string Prefix
        {
            get { return prefix; }
            protected internal set { prefix = value; }
        }
        #endregion

        public KeyManager(char separator, string prefix)
            : this(separator)
        {
            Prefix = prefix;
        }

        #region Methods

        public string GenerateKey(string internalName)
        {
            return GenerateFullString(Prefix, internalName);
        }

        public string ExtractInternalName(string key)
        {
            // With prefix "cfg", "cfg.Name.x" gives "Name.x" after the prefix and then "Name"; a
            // key without "cfg." gives null.
            return ExtractFirstKeyPart(ExtractKeyPartsAfter(Separator, key, Prefix));
        }

        public bool IsValidKey(string key)
        {
            return key.StartsWith(Prefix + Separator);
        }

        public static string ExtractKeyPartsAfter(char separator, string key, string prefix)
        {
            // LastIndexOf picks the last occurrence, so with prefix "p" the key "p.x.p.y" yields
            // "y".
            int index = key.LastIndexOf(prefix + separator);
            if (index < 0)
            {
                return null;
            }
            return key.Substring(index + prefix.Length + 1);
        }

        #endregion
    }

    public class SectionKeyManager : KeyManager
    {
        KeyManager keyManager;
        string section;

        /// <summary>
        /// The parent must be stored before Section is set, because the Section setter reads the
        /// parent's prefix.
        /// </summary>
        public SectionKeyManager(KeyManager keyManager, string section) : base(keyManager.Separator)
        {
            this.keyManager = keyManager;
            this.Section = section;
        }
        public string Section
        {
            get { return section; }
            set
            {
                section = value;
                // With parent prefix "cfg" and section "mail" the prefix becomes "cfg.mail", so
                // GenerateKey("host") returns "cfg.mail.host". The prefix is computed here and
                // does not follow later changes to the parent's prefix.
                Prefix = GenerateFullString(keyManager.Prefix, section);
            }
        }
    }
}
