/*
 * Opens a path as a stream, trying a SharePoint file first for URLs and, for other paths or when
 * that yields null, falling back to StreamHelper's HTTP or file handling.
 */
using System;
using Microsoft.SharePoint;
using System.IO;
using PelteNix.Helpers;

namespace PelteNix.SharePoint.Helpers
{
	public class SPStreamHelper
	{
        public static Stream GetStream(string path)
        {
            Stream result=null;
            if (path.Contains("://"))
            {
                result = GetSharePointStream(path);
            }
            if (result == null)
            {
                result = StreamHelper.GetStream(path);
            }
            return result;
        }

        public static Stream GetSharePointStream(string url)
        {
            Stream stream = null;
            try
            {
                using (SPSite site = new SPSite(url))
                {
                    if (site != null)
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            SPFile file = web.GetFile(url);
                            Stream binary = file.OpenBinaryStream();
                            // The file is copied into a rewound MemoryStream so it stays readable
                            // after the site and web are disposed; an exception while opening the
                            // site or file leaves null for GetStream's fallback.
                            stream = new MemoryStream();
                            StreamHelper.ReadWriteStream(binary, stream);

                        }
                    }
                }
            }
            catch
            {
            }

            return stream;
        }


	}
}
