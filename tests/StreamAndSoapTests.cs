/*
 * Tests for StreamHelper and SoapService against Responder, a one-shot HTTP server on the loopback
 * address. Each Responder replays a fixed list of replies, one per connection, and records every
 * request it received. The tests then count those requests to check retries and reposts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using PelteNix.Helpers;
using Xunit;

namespace PelteNix.Tests
{
    public class StreamAndSoapTests
    {
        /// <summary>
        /// Answers one request per reply ("status line\nbody", "{url}" is replaced) on 127.0.0.1 and a free port, then
        /// stops; it also stops after 30 seconds.
        /// </summary>
        class Responder
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which the constructor then reads back
            /// into Url.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly Timer timer;
            public readonly List<string> Requests = new List<string>();
            public readonly string Url;

            public Responder(params string[] replies)
            {
                listener.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/service.asmx";
                // Stopping the listener after 30 s keeps a test from hanging when fewer requests
                // arrive than replies were queued.
                timer = new Timer(state => listener.Stop(), null, 30000, Timeout.Infinite);
                // A background task answers the replies in order. Once the last one is sent, the
                // listener stops, so further requests fail to connect.
                Task.Run(() =>
                {
                    try
                    {
                        foreach (string reply in replies)
                        {
                            Answer(reply.Replace("{url}", Url));
                        }
                    }
                    finally
                    {
                        listener.Stop();
                    }
                });
            }

            void Answer(string reply)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 30000;
                    NetworkStream stream = client.GetStream();
                    List<byte> head = new List<byte>();
                    int next;
                    // Headers are read one byte at a time until the blank line, so the body is not
                    // read into the header text.
                    while (!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n") && (next = stream.ReadByte()) >= 0)
                    {
                        head.Add((byte)next);
                    }
                    string headers = Encoding.ASCII.GetString(head.ToArray());
                    if (headers.Contains("Expect: 100-continue"))
                    {
                        // Clients that send "Expect: 100-continue" wait for this before sending
                        // the body. 25 is the byte length of the literal.
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                    }
                    int index = headers.IndexOf("Content-Length: ");
                    // 16 is the length of "Content-Length: ". For "Content-Length: 12\r\n" the
                    // substring runs up to '\r' and gives 12. Without the header, the body is
                    // empty.
                    byte[] body = new byte[index < 0 ? 0 : int.Parse(headers.Substring(index + 16, headers.IndexOf('\r', index) - index - 16))];
                    // Read may return fewer bytes than asked for, so the loop continues until the
                    // body is full or the stream ends.
                    for (int read = 0, count = 1; read < body.Length && count > 0; read += count)
                    {
                        count = stream.Read(body, read, body.Length - read);
                    }
                    lock (Requests)
                    {
                        Requests.Add(headers + Encoding.UTF8.GetString(body));
                    }
                    // The reply splits at its first newline into status and body, so "401
                    // Unauthorized\n" has an empty body.
                    string[] parts = reply.Split(new char[] { '\n' }, 2);
                    byte[] content = Encoding.UTF8.GetBytes(parts[1]);
                    // "Connection: close" makes the client open a new connection for each request,
                    // matching one accept per reply.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + parts[0] + "\r\nContent-Type: text/xml\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                    stream.Write(content, 0, content.Length);
                }
            }
        }

        static string ReadAll(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void StreamHelperReadsFilesAndHttpRetryingWithDefaultCredentialsAfterA401()
        {
            Stream prepared = StreamHelper.PrepareForReuse("héllo");
            // "é" takes two bytes in UTF-8, so "héllo" is 6 bytes long. PeekStream must leave the
            // position at 0.
            Assert.Equal(6, prepared.Length);
            Assert.Equal("héllo", StreamHelper.PeekStream(prepared));
            Assert.Equal(0, prepared.Position);
            byte[] bytes = new byte[1500];
            new Random(1).NextBytes(bytes);
            MemoryStream copy = new MemoryStream();
            StreamHelper.ReadWriteStream(new MemoryStream(bytes), copy);
            // The copy must come back rewound to 0, holding all 1500 random bytes.
            Assert.Equal(0, copy.Position);
            Assert.Equal(bytes, copy.ToArray());

            // A file path is known by its ':' (a drive letter on Windows).
            string folder = Path.Combine(Path.GetTempPath(), "peltenix:" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "file text");
            Assert.Equal("file text", ReadAll(StreamHelper.GetStream(Path.Combine(folder, "a.txt"))));
            Directory.Delete(folder, true);
            // A path without a ':' is not taken for a file, and GetStream returns null.
            Assert.Null(StreamHelper.GetStream("relative.txt"));

            // After a 401 the request is sent once more with default credentials, 2 requests in
            // all. A second 401 throws WebException, and a 404 is not retried.
            Responder once = new Responder("401 Unauthorized\n", "200 OK\nserved");
            Assert.Equal("served", ReadAll(StreamHelper.GetStream(once.Url)));
            Assert.Equal(2, once.Requests.Count);
            Responder always = new Responder("401 Unauthorized\n", "401 Unauthorized\n");
            Assert.Throws<WebException>(() => StreamHelper.GetStream(always.Url));
            Assert.Equal(2, always.Requests.Count);
            Responder missing = new Responder("404 Not Found\n");
            Assert.Throws<WebException>(() => StreamHelper.GetStream(missing.Url));
            Assert.Single(missing.Requests);
        }

        [Fact]
        public void SoapServicePostsTheEnvelopeAgainUntilAReplyThatIsNoRefresh()
        {
            // The first reply is empty and the second is a Refresh meta tag pointing back at the
            // service. Only the third, an envelope, ends the reposting.
            Responder service = new Responder("200 OK\n", "200 OK\n<meta http-equiv=\"Refresh\" content=\"0; url={url}\">", "200 OK\n<soap:Envelope />");
            // Each argument is "name: value" with the value trimmed, so "id: 42" becomes
            // <id>42</id>. "junk" has no colon and ":x" no name, so both are dropped.
            new SoapService(service.Url).Invoke("http://tempuri.org/DoIt", new object[] { "id: 42", "name:a b", "junk", ":x" });
            Assert.Equal(3, service.Requests.Count);
            foreach (string request in service.Requests)
            {
                Assert.StartsWith("POST /service.asmx ", request);
                Assert.Contains("SOAPAction: http://tempuri.org/DoIt\r\n", request);
                XmlDocument envelope = new XmlDocument();
                // The body may begin with a byte order mark, which is trimmed before parsing.
                envelope.LoadXml(request.Substring(request.IndexOf("\r\n\r\n") + 4).TrimStart('\uFEFF'));
                Assert.Equal("soap:Body", envelope.DocumentElement.FirstChild.Name);
                Assert.Equal("<DoIt xmlns=\"http://tempuri.org/\"><id>42</id><name>a b</name></DoIt>", envelope.DocumentElement.FirstChild.InnerXml);
            }

            // A service that keeps answering with nothing gets five posts in all.
            Responder empty = new Responder("200 OK\n", "200 OK\n", "200 OK\n", "200 OK\n", "200 OK\n", "200 OK\n", "200 OK\n");
            // Of the seven replies queued, only five are consumed.
            new SoapService(empty.Url).Invoke("http://tempuri.org/DoIt", new object[0]);
            Assert.Equal(5, empty.Requests.Count);

            // Failures are traced and swallowed.
            Responder failing = new Responder("500 Internal Server Error\n");
            new SoapService(failing.Url).Invoke("http://tempuri.org/DoIt", new object[0]);
            Assert.Single(failing.Requests);
        }
    }
}
