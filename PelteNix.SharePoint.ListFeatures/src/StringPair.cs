/*
 * Holds one key and value as public, mutable fields, with no validation.
 */
namespace PelteNix.SharePoint.ListFeatures
{
    public class StringPair
    {
        public string Key;

        public string Value;

        public StringPair(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
