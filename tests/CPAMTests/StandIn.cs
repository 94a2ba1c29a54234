using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using CPAMLib;
using Xunit;

namespace CPAMTests
{
    /// <summary>
    /// Starts the article site's stand-in on a free port with a copy of the shipped data file, and
    /// points this process's web requests at it, as the program's users do with http_proxy.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        SiteStub.SiteStub m_site;
        public string DataFile { get; private set; }
        public int Port { get; private set; }

        public StandIn()
        {
            DataFile = Path.GetTempFileName();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml"), DataFile, true);
            Port = FreePort();
            m_site = new SiteStub.SiteStub(Port, DataFile);
            m_site.Start();
            WebRequest.DefaultWebProxy = new WebProxy(string.Format("http://127.0.0.1:{0}", Port));
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Sets one attribute of the item with the given title in the data file.
        /// </summary>
        public void Edit(string title, string attribute, string value)
        {
            XElement site = XElement.Load(DataFile);
            site.Descendants().Single(item => (string)item.Attribute("title") == title).SetAttributeValue(attribute, value);
            site.Save(DataFile);
        }

        public void Remove(string title)
        {
            XElement site = XElement.Load(DataFile);
            site.Descendants().Single(item => (string)item.Attribute("title") == title).Remove();
            site.Save(DataFile);
        }

        public static ArticleManager NewManager()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return new ArticleManager { AppDataPath = folder };
        }

        /// <summary>
        /// Runs one check to its end; true when it completed, false when ScrapeFail was raised.
        /// </summary>
        public static bool Check(ArticleManager manager, string memberID)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            bool completed = false;
            ScraperEventHandler complete = (sender, e) => { completed = true; done.Set(); };
            ScraperEventHandler fail = (sender, e) => done.Set();
            manager.ScrapeComplete += complete;
            manager.ScrapeFail += fail;
            manager.ScrapeWebPage(memberID);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)), "the check neither completed nor failed");
            manager.ScraperThread.Join();
            manager.ScrapeComplete -= complete;
            manager.ScrapeFail -= fail;
            return completed;
        }

        public void Dispose()
        {
            m_site.Stop();
        }
    }
}
