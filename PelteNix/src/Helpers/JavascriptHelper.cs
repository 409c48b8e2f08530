using System.Collections.Generic;
using System.Text;

namespace PelteNix.Helpers
{
    public class JavascriptHelper
    {
        /// <summary>
        /// Items are wrapped in single quotes without escaping, e.g. [a, b] gives "'a','b'"; the
        /// caller adds the brackets.
        /// </summary>
        public static string ListToJsArray(List<string> arrayString)
       {
          // first create a new list of string with appended single quotes around each string item
          List<string>jsList = arrayString.ConvertAll<string>(delegate(string old)
             {
                return string.Format("'{0}'", old);
             });
	  	
          // now convert the eles in the list to JS array
          return string.Join(",", jsList.ToArray());
       }


	    public static string EscapeChar(string text, char charToEscape)
		{
			if (!string.IsNullOrEmpty(text))
			{
				StringBuilder sb = new StringBuilder();
				// read string from end to front and
				// escape escape chars
				bool prevCharIsEscapeChar = false;
				// Walking backwards means a backslash just before an escaped character is seen
				// after it and is escaped too, so "\'" becomes "\\\'".
				for (int i = text.Length -1; i >= 0; i--)
				{
					char c = text[i];
					sb.Append(c);
					if (c == charToEscape || (prevCharIsEscapeChar && c == '\\'))
					{
						prevCharIsEscapeChar = true;
						sb.Append('\\');
					}
					else
						prevCharIsEscapeChar = false;
				}

				// revert to front to end string
				text = sb.ToString();
				sb = new StringBuilder();
				// The reversed buffer is flipped back into the original order.
				for (int i = text.Length -1; i >= 0; i--)
				{
					sb.Append(text[i]);
				}

				return sb.ToString();
			}
			// Null and empty input both give an empty string.
			return string.Empty;
		}
    }
}
