/*
 * Stand-in for the outside library HousePost (not to be had here): a browsing session that
 * downloads pages over HTTP through .NET's web request classes, with one cookie container and the
 * default proxy, and remembers the address and response of the last request.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

#pragma warning disable SYSLIB0014 // WebRequest is what the callers' HttpWebResponse comes from.

namespace HousePost
{
    public class BrowseModel
    {
        /// <summary>
        /// Whether redirects are followed; when off, a 3xx reply is returned as it is.
        /// </summary>
        public bool Redirect = true;
        public HttpWebResponse Response;
    }

    public class HousePostData
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        public Encoding Encoding = Encoding.UTF8;
        public BrowseModel BrowseModel = new BrowseModel();

        /// <summary>
        /// The page the last request reached; with Redirect off, where its 3xx reply points.
        /// </summary>
        public string Url { get; private set; }

        public string DownloadString(string url)
        {
            return DownloadString(url, null);
        }

        public string DownloadString(string url, string referer)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = _cookies;
            request.AllowAutoRedirect = BrowseModel.Redirect;
            request.Referer = referer;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse reply && (int)reply.StatusCode / 100 == 3)
            {
                response = reply;
            }
            BrowseModel.Response = response;
            var location = response.Headers["Location"];
            Url = location != null ? new Uri(response.ResponseUri, location).AbsoluteUri : response.ResponseUri.OriginalString;
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Reads the cookies of a Set-Cookie header as the host would take them.
        /// </summary>
        public CookieCollection GetCookiesFromReponseHead(string setCookieHeader, string host)
        {
            var container = new CookieContainer();
            var uri = new Uri("http://" + host);
            if (!string.IsNullOrEmpty(setCookieHeader))
            {
                container.SetCookies(uri, setCookieHeader);
            }
            return container.GetCookies(uri);
        }

        public Cookie FindCookie(string url, string name)
        {
            return _cookies.GetCookies(new Uri(url))[name];
        }

        public void SetCookie(Cookie cookie)
        {
            _cookies.Add(cookie);
        }
    }
}
