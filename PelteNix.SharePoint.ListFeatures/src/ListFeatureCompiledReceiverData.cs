using System;
using Microsoft.SharePoint;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures
{
    /// <summary>
    /// Receiver data as stored on an event receiver: tracker data and the element's own data,
    /// joined by Core.SEPARATORSTRING. For example, "T" and "D" give "T;#D".
    /// </summary>
    public class ListFeatureCompiledReceiverData
    {
        public string TrackerData;

        public string Data;

        public ListFeatureCompiledReceiverData(string trackerData, string data)
        {
            TrackerData = trackerData;
            Data = data;
        }

        public ListFeatureCompiledReceiverData(string compiled)
        {
            // Parsing goes through the Compiled setter, so any field missing from the string stays
            // null.
            Compiled = compiled;
        }

        public string Compiled
        {
            get { return string.Format("{0}{1}{2}", TrackerData, Core.SEPARATORSTRING, Data); }
            set
            {
                // Empty tokens keep their place: ";#D" yields TrackerData "" and Data "D". Any
                // third token is dropped, so Data must not contain the separator.
                string[] tokens = value.Split(new string[] { Core.SEPARATORSTRING }, StringSplitOptions.None);
                if (tokens.Length > 0) TrackerData = tokens[0];
                if (tokens.Length > 1) Data = tokens[1];
            }
        }
    }
}
