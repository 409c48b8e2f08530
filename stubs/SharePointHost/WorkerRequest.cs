// Stand-in for the SharePoint server: one HTTP request as ASP.NET sees it, with its headers and POST body (postbacks).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace SharePointHost
{
    internal class WorkerRequest : SimpleWorkerRequest
    {
        private readonly string path, query, verb, rawUrl, webRoot;
        private readonly string[] headers; // name, value, name, value, ...
        private readonly byte[] body;
        private readonly Uri server;

        internal int Status = 200;
        internal readonly List<string> ResponseHeaders = new List<string>();
        internal readonly MemoryStream Output = new MemoryStream();
        internal readonly ManualResetEvent Done = new ManualResetEvent(false);

        internal WorkerRequest(string path, string query, string verb, string rawUrl, string[] headers, byte[] body, Uri server, string webRoot)
            : base(path.TrimStart('/'), query, TextWriter.Null)
        {
            this.path = path;
            this.query = query;
            this.verb = verb;
            this.rawUrl = rawUrl;
            this.headers = headers;
            this.body = body;
            this.server = server;
            this.webRoot = webRoot;
        }

        public override string GetHttpVerbName() { return verb; }
        public override string GetRawUrl() { return rawUrl; }
        public override string GetUriPath() { return path; }
        public override string GetFilePath() { return path; }
        public override string GetPathInfo() { return ""; }
        public override string GetFilePathTranslated() { return Path.Combine(webRoot, path.TrimStart('/')); }
        public override string GetQueryString() { return query; }
        public override string GetServerName() { return server.Host; }
        public override string GetLocalAddress() { return server.Host; }
        public override int GetLocalPort() { return server.Port; }
        public override string GetRemoteAddress() { return server.Host; }

        public override string GetKnownRequestHeader(int index) { return GetUnknownRequestHeader(GetKnownRequestHeaderName(index)); }

        public override string GetUnknownRequestHeader(string name)
        {
            for (int i = 0; i + 1 < headers.Length; i += 2)
                if (string.Equals(headers[i], name, StringComparison.OrdinalIgnoreCase)) return headers[i + 1];
            return null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> result = new List<string[]>();
            for (int i = 0; i + 1 < headers.Length; i += 2)
                if (GetKnownRequestHeaderIndex(headers[i]) < 0) result.Add(new[] { headers[i], headers[i + 1] });
            return result.ToArray();
        }

        /// <summary>
        /// The whole POST body is given as preloaded, so ReadEntityBody has nothing more to return.
        /// SimpleWorkerRequest itself carries no request body.
        /// </summary>
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override int GetPreloadedEntityBodyLength() { return body.Length; }
        public override int GetTotalEntityBodyLength() { return body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }

        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            ResponseHeaders.Add(name);
            ResponseHeaders.Add(value);
        }

        /// <summary>
        /// Response bytes collect in Output instead of the TextWriter that SimpleWorkerRequest
        /// writes to, which is TextWriter.Null here. EndOfRequest sets Done so the caller can wait
        /// for them.
        /// </summary>
        public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                if (length < 0) length = file.Length - offset;
                file.Seek(offset, SeekOrigin.Begin);
                byte[] buffer = new byte[length];
                int read = file.Read(buffer, 0, buffer.Length);
                Output.Write(buffer, 0, read);
            }
        }

        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest() { Done.Set(); }
    }
}
