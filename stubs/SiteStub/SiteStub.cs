// Stand-in for the article site that ArticleManager reads; it is not the site. It serves the
// member's profile page, the listing of the member's articles, blogs and tips, and each item's own
// page, rendered from a plain XML data file that is read again on every request. It is reached as
// the site itself through the proxy setting, so requests arrive bearing the site's host name.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SiteStub
{
    /// <summary>
    /// A small HTTP server, run as SiteStub.exe PORT DATAFILE, that renders the site's pages.
    /// </summary>
    public class SiteStub
    {
        HttpListener m_listener = new HttpListener();
        string m_dataFile;

        public SiteStub(int port, string dataFile)
        {
            m_dataFile = dataFile;
            m_listener.Prefixes.Add(string.Format("http://*:{0}/", port));
        }

        static void Main(string[] args)
        {
            new SiteStub(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine(string.Format("Serving {0} on port {1}", args[1], args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;     // the listener was stopped
                }
                Respond(context);
            }
        }

        void Respond(HttpListenerContext context)
        {
            XElement site = XElement.Load(m_dataFile);
            string path = context.Request.Url.AbsolutePath;
            string page;
            switch (path)
            {
                case "/script/Membership/View.aspx":
                    page = ProfilePage(FindMember(site, context.Request.QueryString["mid"]));
                    break;
                case "/script/Articles/MemberArticles.aspx":
                    page = ListingPage(FindMember(site, context.Request.QueryString["amid"]));
                    break;
                default:
                    page = ItemPage(site.Descendants().FirstOrDefault(item => (string)item.Attribute("href") == path));
                    break;
            }

            byte[] body = Encoding.UTF8.GetBytes(page ?? "<html><head><title>Not found</title></head></html>");
            context.Response.StatusCode = (page == null) ? 404 : 200;
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static XElement FindMember(XElement site, string id)
        {
            return site.Elements("member").FirstOrDefault(member => (string)member.Attribute("id") == id);
        }

        static string Text(XElement element, string name)
        {
            return WebUtility.HtmlEncode((string)element.Attribute(name) ?? "");
        }

        static string Number(XElement element, string name)
        {
            return ((int)element.Attribute(name)).ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A member the file lacks gets the page whose title is the site's own generic title.
        /// </summary>
        static string ProfilePage(XElement member)
        {
            if (member == null)
            {
                return "<html><head><title>CodeProject - CodeProject</title></head><body></body></html>";
            }

            StringBuilder page = new StringBuilder();
            page.Append(string.Format("<html><head><title>{0} - Professional Profile - CodeProject</title></head><body>\r\n", Text(member, "name")));
            page.Append("<div id=\"About\"><table class=\"member-rep-list\">\r\n");
            foreach (XElement reputation in member.Elements("reputation"))
            {
                page.Append(string.Format("<tr><td><a href=\"#{0}\">{0}</a></td><td><b>{1}</b></td></tr>\r\n",
                    Text(reputation, "category"), Number(reputation, "points")));
            }
            page.Append("</table></div></body></html>");
            return page.ToString();
        }

        static string ListingPage(XElement member)
        {
            if (member == null)
            {
                return null;
            }

            StringBuilder page = new StringBuilder("<html><head><title>Member articles</title></head><body>\r\n");
            foreach (string[] group in new[] { new[] { "article", "AR" }, new[] { "blog", "BR" }, new[] { "tip", "TR" } })
            {
                int number = 0;
                foreach (XElement item in member.Elements(group[0]))
                {
                    page.Append(string.Format("<span id=\"ctl00_MC_{0}_ctl{1:00}_CAR_MainArticleSpan\">\r\n", group[1], number++));
                    page.Append(string.Format("<div class=\"title\"><a href=\"{0}\">{1}</a></div>\r\n", Text(item, "href"), Text(item, "title")));
                    page.Append(string.Format("<div class=\"type\">{0}</div>", group[0]));
                    page.Append(string.Format("<div class=\"stats\">Posted: {0}\tUpdated: {1}\tViews: {2}\tRating: {3}/5\tVotes: {4}\tPopularity: {5}</div>\r\n",
                        Text(item, "posted"), Text(item, "updated"), Number(item, "views"), Text(item, "rating"), Text(item, "votes"), Text(item, "popularity")));
                    page.Append(string.Format("<div class=\"license\">License: {0}\tBookmarked: {1}\tDownloaded: {2}</div>\r\n",
                        Text(item, "license"), Number(item, "bookmarked"), Number(item, "downloaded")));
                    page.Append(string.Format("<div class=\"description\">{0}</div>\r\n</span>\r\n", Text(item, "description")));
                }
            }
            page.Append("</body></html>");
            return page.ToString();
        }

        /// <summary>
        /// Articles and blogs show the posted date in the title area; tips show it after a bold
        /// "Posted", with the year written as 'yy. An item with no posted date shows none.
        /// </summary>
        static string ItemPage(XElement item)
        {
            if (item == null)
            {
                return null;
            }

            string posted = Text(item, "posted");
            if (item.Name == "tip")
            {
                DateTime date;
                if (DateTime.TryParse(posted, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    posted = date.ToString("dd MMM \\'yy", CultureInfo.InvariantCulture);
                }
                return string.Format("<html><head><title>{0}</title></head><body>\r\n<div class=\"info\"><strong>Posted</strong> {1}</div>\r\n</body></html>",
                    Text(item, "title"), posted);
            }
            return string.Format("<html><head><title>{0}</title></head><body>\r\n<div id=\"ctl00_TitleArea_InfoArea\">First Posted&nbsp;{1}\r\nViews: {2}</div>\r\n</body></html>",
                Text(item, "title"), posted, Number(item, "views"));
        }
    }
}
