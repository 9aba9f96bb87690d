/*
 * Covers loopback exemption, port availability and HtmlParser link previews. LoopbackSite serves
 * fixed responses on a loopback port, so HtmlParser can fetch a page, its og:image thumbnail and
 * its icon without outside access. The saved files land in the test data folder, named from the
 * host, the given Guid and the file name joined by underscores. The exemption test uses two
 * LoopbackExemption instances in turn to show that what one sets, the next reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Quavilor.Network;
using Xunit;

namespace Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// The first four bytes are the PNG signature, and the saved thumbnail and favicon are
        /// compared with these bytes one for one.
        /// </summary>
        private static readonly byte[] Image = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

        // Link previews and the exemption list go to the test data folder.
        private readonly string folder = TestData.Folder;

        [Fact]
        public void LoopbackExemptionIsSetAndKeepsTheSidsExemptBefore()
        {
            const string first = "S-1-15-2-1111111111-2222222222-3333333333-444444444-555555555-666666666-777777777";
            const string second = "S-1-15-2-1-2-3-4-5-6-7";

            // A fresh second instance shows that the exemptions outlast the instance that set
            // them, and that setting the second did not remove the first.
            using (var exemption = new LoopbackExemption())
            {
                Assert.False(exemption.IsLoopbackExempted(first));
                exemption.SetLoopbackExemption(first);
                exemption.SetLoopbackExemption(second);
            }

            using (var exemption = new LoopbackExemption())
            {
                Assert.True(exemption.IsLoopbackExempted(first));
                Assert.True(exemption.IsLoopbackExempted(second));
            }
        }

        [Fact]
        public void PortsHeldOnLoopbackAreReportedInUse()
        {
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            // While the listener holds the port, both the TCP check and the general check report
            // it in use, and after Stop it is free again.
            tcp.Start();
            var tcpPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
            Assert.False(LocalNetworkConnectivity.IsTcpPortAvailable(tcpPort));
            Assert.False(LocalNetworkConnectivity.IsPortAvailable(tcpPort));
            tcp.Stop();
            Assert.True(LocalNetworkConnectivity.IsTcpPortAvailable(tcpPort));

            // IsPortAvailable also reports a port that only UDP holds.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var udpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                Assert.False(LocalNetworkConnectivity.IsUdpPortAvailable(udpPort));
                Assert.False(LocalNetworkConnectivity.IsPortAvailable(udpPort));
            }
        }

        [Fact]
        public async Task LinkPreviewOfALoopbackPageGivesTitleDescriptionThumbnailAndFavicon()
        {
            var id = Guid.NewGuid();
            string url;
            UrlInformation info;
            using (var site = new LoopbackSite())
            {
                url = site.Root + "/page";
                site.Add("/page", "text/html; charset=utf-8", "<html lang=\"en\"><head><title>Loopback page</title>" +
                    "<meta property=\"og:description\" content=\"Kim's page, served &amp; read here\">" +
                    "<meta property=\"og:image\" content=\"" + site.Root + "/thumb.png\">" +
                    "<link rel=\"icon\" href=\"" + site.Root + "/icon.png\"></head><body></body></html>");
                site.Add("/thumb.png", "image/png", Image);
                site.Add("/icon.png", "image/png", Image);

                // The &amp; entity is decoded in the description, and the lang attribute gives
                // Language.
                info = await HtmlParser.LoadUrlInformation(url, id);
                Assert.Equal("Loopback page", info.Title);
                Assert.Equal("Kim's page, served & read here", info.Description);
                Assert.Equal("en", info.Language);
                Assert.Equal("127.0.0.1_" + id + "_thumb.png", info.ImageFileName);
                Assert.Equal(Image, File.ReadAllBytes(Path.Combine(folder, info.ImageFileName)));

                // The favicon is saved under the id with _favicon and the icon's extension.
                var favicon = await HtmlParser.LoadFavicon(url, id);
                Assert.Equal("127.0.0.1_" + id + "_favicon.png", favicon);
                Assert.Equal(Image, File.ReadAllBytes(Path.Combine(folder, favicon)));
                // GetHtmlFormat puts the title inside a link, with a space on each side.
                Assert.Contains("> Loopback page </a>", await HtmlParser.GetHtmlFormat(url));
            }

            // A thumbnail saved within the month is used without asking the site again.
            var cached = await HtmlParser.LoadUrlInformation(url, id, true);
            Assert.Equal(info.ImageFileName, cached.ImageFileName);
            // With the cache flag the page is not fetched, so the title is NoDataTag.
            Assert.Equal(HtmlParser.NoDataTag, cached.Title);
        }

        [Fact]
        public async Task PageWithoutTagsHasNoTitleOrDescriptionAndFallsBackToFaviconIcoOnTheHostRoot()
        {
            using (var site = new LoopbackSite())
            {
                site.Add("/", "text/html; charset=utf-8", "<html><body><p>plain</p></body></html>");

                var info = await HtmlParser.LoadUrlInformation(site.Root + "/", Guid.NewGuid());

                Assert.Equal(string.Empty, info.Title);
                Assert.Equal(string.Empty, info.Description);
                // The response's address keeps scheme and host only, so the page's port is lost.
                Assert.Equal("http://127.0.0.1/favicon.ico", info.ImageUrl);
                // No icon was saved from that address, so the file name is NoDataTag.
                Assert.Equal(HtmlParser.NoDataTag, info.ImageFileName);
            }
        }

        [Fact]
        public async Task UnreachablePageGivesNoPreviewAndNoFavicon()
        {
            // A free port is found and released at once, so the URL points where nothing listens.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            // An unreachable page gives null, an empty favicon name and false, with no exception.
            Assert.Null(await HtmlParser.LoadUrlInformation(url, Guid.NewGuid()));
            Assert.Equal(string.Empty, await HtmlParser.LoadFavicon(url, Guid.NewGuid()));
            Assert.False(await HtmlParser.IsPossibleToOpenURL(url));
        }

        /// <summary>
        /// Serves the added files on a free 127.0.0.1 port; any other path is not found.
        /// </summary>
        private sealed class LoopbackSite : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Dictionary<string, Tuple<string, byte[]>> files = new Dictionary<string, Tuple<string, byte[]>>();

            internal LoopbackSite()
            {
                // Binding a TcpListener to port 0 finds a free port for the HttpListener prefix.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // HttpListener prefixes must end with a slash.
                listener.Prefixes.Add(Root + "/");
                listener.Start();
                // Answer runs in the background until Dispose closes the listener.
                Task.Run(Answer);
            }

            internal string Root { get; }

            internal void Add(string path, string contentType, string html)
            {
                Add(path, contentType, Encoding.UTF8.GetBytes(html));
            }

            internal void Add(string path, string contentType, byte[] body)
            {
                // Adding a path again replaces the earlier content.
                files[path] = Tuple.Create(contentType, body);
            }

            private async Task Answer()
            {
                try
                {
                    while (true)
                    {
                        var context = await listener.GetContextAsync();
                        Tuple<string, byte[]> file;
                        // Only AbsolutePath is matched, so a query string is ignored, and a miss
                        // returns 404 with an empty body.
                        if (files.TryGetValue(context.Request.Url.AbsolutePath, out file))
                        {
                            context.Response.ContentType = file.Item1;
                            // The length is set before the body is written, so the response is
                            // sent with a fixed length rather than chunked.
                            context.Response.ContentLength64 = file.Item2.Length;
                            context.Response.OutputStream.Write(file.Item2, 0, file.Item2.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }

                        // Closing the response sends it, and the loop then waits for the next
                        // request.
                        context.Response.Close();
                    }
                }
                catch (Exception) when (!listener.IsListening)
                {
                }
            }

            public void Dispose()
            {
                // Closing the listener ends the pending GetContextAsync in Answer.
                listener.Close();
            }
        }
    }
}
