/*
 * Splits a url string into protocol, server, directory, name, extension and query string, and
 * rebuilds a url from those parts. The FullPath setter cuts the query string off first, then runs
 * each Extract method on the remaining base path, and the getter hands the stored parts to
 * ComposePath. Because every part is a plain settable string, a caller can change one, such as
 * Name, and read the new url back from FullPath.
 */
using System;
using System.Collections.Generic;

namespace PelteNix.Helpers
{
    public class UrlPath
    {
        /// <summary>
        /// Parts are stored without their separators: no "://" after the protocol, no dot before
        /// the extension and no '?' before the query.
        /// </summary>
        string queryString;
        string extension;
        string name;
        string server;
        string protocol;
        string directory;

        public string QueryString
        {
            get { return queryString; }
            set { queryString = value; }
        }

        public string Extension
        {
            get { return extension; }
            set { extension = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        public string Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        public string Directory
        {
            get { return directory; }
            set { directory = value; }
        }

        /// <summary>
        /// Setting splits the url into parts; getting puts them back together, so an unchanged
        /// value may not round-trip exactly.
        /// </summary>
        public string FullPath
        {
            get { return ComposePath(Protocol, Server, Directory, Name, Extension, QueryString); }
            set
            {
                QueryString = ExtractQueryString(value);
                // The query is removed before the other parts are taken, so a '.' or '/' inside it
                // cannot be read as an extension or a directory separator.
                string basePath = ExtractUrlBeforeQueryString(value);
                Protocol = ExtractProtocol(basePath);
                Server = ExtractServer(basePath);
                Directory = ExtractDirectory(basePath);
                Name = ExtractName(basePath);
                Extension = ExtractExtension(basePath);
            }
        }

        public string FullPathWithoutQueryString
        {
            get { return ComposePath(Protocol, Server, Directory, Name, Extension, string.Empty); }
        }

        public UrlPath(string fullpath)
        {
            // All parsing happens in the FullPath setter; a null fullpath throws there at the
            // first IndexOf.
            FullPath  = fullpath;
        }

        /// <summary>
        /// A plain case-insensitive prefix test, so "/sites/ab" counts as subsumed by "/sites/a".
        /// </summary>
        public static bool IsPathSubsumed(string pathSubsumed, string pathSubsumer)
        {
            string subsumerCaseInsens = pathSubsumer.ToLowerInvariant();
            string subsumedCaseInsens = pathSubsumed.ToLowerInvariant();

            return subsumedCaseInsens.StartsWith(subsumerCaseInsens);
        }

        public static string ExtractExtension(string path)
        {
            int index = path.LastIndexOf('.');
            // A dot counts only when it comes after the last slash: "a.b/c" gives empty,
            // "dir/file.txt" gives "txt". With neither a dot nor a slash both indexes are -1, so
            // the result is empty too.
            if (index <= path.LastIndexOf('/'))
            {
                return string.Empty;
            }
            return path.Substring(index + 1);
        }
        public static string ExtractName(string path)
        {
            int index = path.LastIndexOf('.');
            // Uses the same after-the-last-slash test as ExtractExtension, so the two agree on
            // where the name ends.
            if (index > path.LastIndexOf('/'))
            {
                path = path.Substring(0, index);
            }

            index = path.LastIndexOf('/');
            // LastIndexOf never returns less than -1, so this branch is never taken; with no
            // slash, Substring(0) returns the whole path.
            if (index < -1)
            {
                return path;
            }
            return path.Substring(index + 1);
        }

        public static string ExtractProtocol(string path)
        {
            int index = path.IndexOf("://");
            if (index < 0)
            {
                return string.Empty;
            }
            return path.Substring(0, index);
        }

        public static string ExtractServer(string fullpath)
        {
            bool hasProtocol;
            string path = ExtractPath(fullpath, out hasProtocol);
            if (!hasProtocol)
            {
                return string.Empty;
            }

            int index = path.IndexOf('/');
            if (index < 0)
            {
                return path;
            }
            return path.Substring(0, index);

        }

        /// <summary>
        /// Without a protocol the whole part before the last slash is the directory; with one the
        /// server is cut off first.
        /// </summary>
        public static string ExtractDirectory(string fullpath)
        {
            bool hasProtocol;
            string path = ExtractPath(fullpath, out hasProtocol);
            if (!hasProtocol)
            {
                return path;
            }

            // The first segment is the server, so "host/dir/sub" leaves "dir/sub" and "host" alone
            // leaves no directory.
            int index = path.IndexOf('/');
            if (index < 0)
            {
                return string.Empty;
            }
            return path.Substring(index + 1);
        }

        /// <summary>
        /// Returns the text between the protocol, if any, and the last slash, and reports whether a
        /// protocol was found. Example: "/dir/page.aspx" gives "/dir" and false; a path with no
        /// slash gives empty.
        /// </summary>
        protected static string ExtractPath(string path, out bool hasProtocol)
        {
            int index = path.IndexOf("://");
            if (index < 0)
            {
                index = 0;
                hasProtocol = false;
            }
            else
            {
                index += 3;
                hasProtocol = true;
            }
            path = path.Substring(index);

            index = path.LastIndexOf('/');
            if (index < 0)
            {
                return string.Empty;
            }

            return path.Substring(0, index);
        }

        /// <summary>
        /// A repeated key makes Dictionary.Add throw; parts with no '=' or an empty key are
        /// skipped. Values are not URL-decoded.
        /// </summary>
        public static Dictionary<string, string> GetParametersFromQueryString(string queryString)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(queryString))
            {
                string[] query = queryString.Split('&');
                foreach (string queryPart in query)
                {
                    // Only the first '=' splits, so "t=a=b" maps t to "a=b".
                    int index = queryPart.IndexOf('=');
                    if (index > 0)
                    {
                        string key = queryPart.Remove(index).Trim();
                        string value = queryPart.Substring(index + 1).Trim();
                        parameters.Add(key, value);
                    }
                }
            }
            return parameters;
        }

        public static string ExtractQueryString(string url)
        {
            string query = string.Empty;
            // A '?' at position 0 is not treated as a query separator.
            int index = url.IndexOf('?');
            if (index > 0)
            {
                query = url.Substring(index + 1);
            }
            return query;
        }

        public static string ExtractUrlBeforeQueryString(string url)
        {
            string basePath = url;
            int index = basePath.IndexOf('?');
            if (index > 0)
            {
                basePath = url.Remove(index);
            }
            return basePath;
        }

        private string ComposePath(string protocol, string server, string directory, string name, string extension, string queryString)
        {
            string resultpath = name;
            if (!string.IsNullOrEmpty(extension))
            {
                resultpath = string.Format("{0}.{1}", resultpath, extension);
            }
            if (!string.IsNullOrEmpty(directory))
            {
                resultpath = string.Format("{0}/{1}", directory, resultpath);
            }
            if (!string.IsNullOrEmpty(protocol))
            {
                resultpath = string.Format("{0}://{1}/{2}", protocol, server, resultpath);  
            }
            if (!string.IsNullOrEmpty(queryString))
            {
                resultpath = string.Format("{0}?{1}", resultpath, queryString);
            }
            return resultpath;
        }
    }
}
