/*
 * Posts a SOAP 1.1 request built from an action string and "name:value" parameters. SoapAction
 * splits the action into method name and namespace. GenerateSoapEnvelope puts a method element
 * with one child per parameter into a fixed envelope template. Invoke posts that document to Url,
 * reposting while the reply is empty or a refresh page. The reply only goes to the trace, and
 * failures are traced and swallowed; the namespace manager that finds the Body is built once and
 * shared.
 */
using System;
using System.Xml;
using System.Net;
using System.Diagnostics;
using System.IO;
namespace PelteNix.Helpers
{
    public class SoapService
    {
        /// <summary>
        /// The Body starts empty; GenerateSoapEnvelope finds it through the soap prefix and appends
        /// the method element to it.
        /// </summary>
        protected static readonly string SOAPTEMPLATE = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body /></soap:Envelope>";

        private string url;


        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public SoapService()
        {
        }

        public SoapService(string url)
        {
            Url = url;
        }

        public void Invoke(string soapAction, object[] parameters)
        {
            // With no Url set the call does nothing: no envelope is built and nothing is traced.
            if (!string.IsNullOrEmpty(Url))
            {
                SoapAction action = new SoapAction(soapAction);
                // The envelope is built once and saved again into each new request, so every
                // repost sends the same body.
                XmlDocument xdoc = GenerateSoapEnvelope(action, parameters);
                string response = string.Empty;
                int posts = 0;
                try
                {              
                    // Posts again while the reply is empty or looks like a refresh page pointing
                    // back to Url, five times in all at most.
                    do
                    {
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);

                        request.Headers.Add("SOAPAction", action.ToString());
                        request.ContentType = @"text/xml;charset=""utf-8""";
                        request.Accept = @"text/xml";
                        request.Method = "POST";
                        // Timeout is in milliseconds: 30 seconds for each post.
                        request.Timeout = 30000;

                        var stream = request.GetRequestStream();
                        xdoc.Save(stream);
                        stream.Close();

                        WebResponse sps_response = request.GetResponse();
                        stream = sps_response.GetResponseStream();
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            response = sr.ReadToEnd();
                        }
                        Trace.TraceInformation(response);
                    } while (++posts < 5 && (string.IsNullOrEmpty(response) || HasRefreshForUrl(response, url)));
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.ToString());
                }
            }
        }

        private static bool HasRefreshForUrl(string response, string url)
        {
            // Both sides are lower-cased so the match ignores case; a reply containing "Refresh"
            // and the Url in capitals still counts.
            response = response.ToLower();
            url = url.ToLower();
            return response.Contains("refresh") && response.Contains(url);
        }

        public static XmlDocument GenerateSoapEnvelope(SoapAction soapAction, object[] parameters)
        {
            //prepare envelope to be posted
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(SOAPTEMPLATE);

            //Make method element
            XmlElement method = doc.CreateElement(soapAction.MethodName, soapAction.Namespace);
            foreach (var parameter in parameters)
            {
                string param = parameter.ToString();
                int index = param.IndexOf(':');
                // The split is at the first colon, and index > 0 skips text with no colon or a
                // leading one: "id: 42" becomes an element id with text 42, and "link:a:b" gives
                // link with text a:b.
                if (index > 0)
                {
                    string name = param.Substring(0, index).Trim();
                    string value = param.Substring(index + 1).Trim();
                    XmlElement parameterElement = doc.CreateElement(name, soapAction.Namespace);
                    parameterElement.InnerText = value;
                    method.AppendChild(parameterElement);
                }
            }

            // NamespaceManager maps the soap prefix; without that mapping this XPath cannot
            // resolve soap:Envelope.
            XmlNode nodeBody = doc.SelectSingleNode("soap:Envelope/soap:Body", NamespaceManager);
            nodeBody.AppendChild(method);

            return doc;
        }

        protected static System.Xml.XmlNamespaceManager NamespaceManager
        {
            get
            {
                if (m_nsmgr == null)
                {
                    System.Xml.NameTable nt = new System.Xml.NameTable();
                    System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(nt);
                    nsmgr.AddNamespace("soap", @"http://schemas.xmlsoap.org/soap/envelope/");
                    m_nsmgr = nsmgr;
                }
                return m_nsmgr;
            }
        }
        private static System.Xml.XmlNamespaceManager m_nsmgr;
    }

    public class SoapAction
    {
        public string MethodName;
        public string Namespace;
        private string soapAction;

        public SoapAction(string soapAction)
        {
            this.soapAction = soapAction;
            // Everything after the last slash is the method, the rest with its slash the
            // namespace: "urn:svc/GetItems" gives GetItems and "urn:svc/". With no slash the whole
            // string becomes the method name.
            int lastIndex = soapAction.LastIndexOf('/') + 1;
            MethodName = soapAction.Substring(lastIndex);
            Namespace = soapAction.Substring(0, lastIndex);
        }

        public override string ToString()
        {
            // The full action string is what Invoke sends as the SOAPAction header.
            return soapAction;
        }
    }
}
