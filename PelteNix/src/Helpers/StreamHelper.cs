/*
 * Stream utilities: turning a string into a rewound memory stream, reading a seekable stream while
 * leaving it at its start, copying one stream into another, and opening a path as an HTTP response
 * or read-only file. GetHttpResponse retries once with default credentials when the server or
 * proxy asks for authentication.
 */
using System;
using System.IO;
using System.Net;

namespace PelteNix.Helpers
{
    public class StreamHelper
    {
        public static Stream PrepareForReuse(string stringToStream)
        {
            Stream result = new MemoryStream();
            // The writer is flushed but not disposed, since disposing it would also close the
            // MemoryStream being returned.
            StreamWriter writer = new StreamWriter(result);
            writer.Write(stringToStream);
            writer.Flush();
            return PrepareForReuse(result); 
        }

        public static Stream PrepareForReuse(Stream stream)
        {
            stream.Position = 0;
            return stream;
        }

        public static string PeekStream(Stream stream)
        {
            // Rewinding before and after makes the read start at offset 0 and leaves the stream at
            // its start, so the stream must be seekable.
            PrepareForReuse(stream);
            StreamReader reader = new StreamReader(stream);
            string result = reader.ReadToEnd();
            PrepareForReuse(stream);
            return result;
        }


        public static void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            int Length = 512;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);

            // write the required bytes
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);
            }
            // Only the destination is rewound, ready to be read; readStream is left at its end.
            writeStream.Position = 0;

        }


        public static Stream GetStream(string path)
        {
            Stream result = null;
            // A "://" marks a URL; any other colon, as in C:\data\a.xml, a local file; a path
            // without a colon returns null.
            if (path.Contains("://"))
            {
                result = GetHttpStream(path);
            }
            else if (path.Contains(":"))
            {
                result = new FileStream(path, FileMode.Open, FileAccess.Read);
            }
            return result;
        }

        public static Stream GetHttpStream(string url)
        {
            WebRequest request = WebRequest.Create(url);
            WebResponse response = GetHttpResponse(request, url);
            if (response != null)
            {
                return response.GetResponseStream();
            }
            return null;
        }

        private static WebResponse GetHttpResponse(WebRequest request, string url)
        {
            try
            {
                return request.GetResponse();
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    // The retry is a fresh request with Credentials set, so a second 401 fails
                    // this test and is rethrown; other errors rethrow with their stack intact.
                    if (response.StatusCode == HttpStatusCode.Unauthorized && request.Credentials == null)
                    {
                        request = WebRequest.Create(url);
                        request.Credentials = CredentialCache.DefaultCredentials;
                        return GetHttpResponse(request, url);
                    }
                    if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired && request.Proxy != null && request.Proxy.Credentials == null)
                    {
                        request = WebRequest.Create(url);
                        request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                        return GetHttpResponse(request, url);
                    }
                }
                throw;
            }
        }
    }
}
