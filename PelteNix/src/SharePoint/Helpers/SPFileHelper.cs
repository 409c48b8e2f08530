/*
 * Static helpers for SharePoint files: publishing with approval, switching a library's forced
 * checkout on or off, and reading a file by absolute URL as text or bytes. The two readers open
 * their own site and web on each call.
 */
using System.IO;
using PelteNix.SharePoint.Helpers;
using Microsoft.SharePoint;

namespace PelteNix.SharePoint.Helpers
{
    public class SPFileHelper
    {
        /// <summary>
        /// Publish the file and, if necessary, approve it.
        /// </summary>
        /// <param name="file">The file.</param>
        public static void PublishAndApproveIfNecessary(SPFile file)
        {
            if (file.InDocumentLibrary)
            {
                file.Publish(string.Empty);
                // ModerationInformation is non-null only when the list requires content approval,
                // so Approve runs only where the published version would otherwise wait as
                // pending.
                if (file.Item.ModerationInformation != null)
                {
                    file.Approve(string.Empty);
                }
            }
        }

        public static void EnableForceCheckoutIfNecessary(SPFile file, SPWeb web)
        {
            if (file.InDocumentLibrary)
            {
                SPList list = web.Lists[file.ParentFolder.ParentListId];
                if (!list.ForceCheckout)
                {
                    list.ForceCheckout = true;
                    list.Update();
                }
            }
        }

        /// <summary>
        /// Returns true only when it actually turned forced checkout off, so a caller can call
        /// EnableForceCheckoutIfNecessary afterwards in just that case and leave the list as it
        /// was.
        /// </summary>
        public static bool DisableForceCheckoutIfNecessary(SPFile file, SPWeb web)
        {
            if (file.InDocumentLibrary)
            {
                SPList list = web.Lists[file.ParentFolder.ParentListId];
                if (list.ForceCheckout)
                {
                    list.ForceCheckout = false;
                    list.Update();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Any failure yields an empty string. The site and web are disposed either way.
        /// </summary>
        public static string ReadFile(string absoluteUrl)
        {
            string content = string.Empty;
            SPSite site = null;
            SPWeb web = null;
            try
            {
                site = new SPSite(absoluteUrl);
                // OpenWeb without arguments opens the web the URL points into, so GetFile can
                // resolve the same absolute URL.
                web = site.OpenWeb();
                SPFile file = web.GetFile(absoluteUrl);

                // StreamReader honours a byte order mark and otherwise decodes as UTF-8.
                using (StreamReader sr = new StreamReader(file.OpenBinaryStream()))
                {
                    content = sr.ReadToEnd();
                }
            }
            catch
            {
            }
            finally
            {
                SPHelper.TryDisposeWeb(web);
                SPHelper.TryDisposeSite(site);
            }
            return content;
        }

        /// <summary>
        /// Unlike ReadFile, any failure gives null rather than an empty result.
        /// </summary>
        public static byte[] ReadFileAsBinary(string absoluteUrl)
        {
            byte[] bytes = null;
            SPSite site = null;
            SPWeb web = null;
            try
            {
                site = new SPSite(absoluteUrl);
                web = site.OpenWeb();
                SPFile file = web.GetFile(absoluteUrl);

                bytes = file.OpenBinary();
            }
            catch
            {
            }
            finally
            {
                SPHelper.TryDisposeWeb(web);
                SPHelper.TryDisposeSite(site);
            }
            return bytes;
        }
    }
}
