/*
 * Serves HTTP in-process: a background thread accepts one request at a time, records its path,
 * waits on Open, checks basic auth, then answers from Pages. Tests fill Pages, set User and
 * Password, and reset Open to hold requests. While one request is held, later ones stay queued in
 * the listener. Dispose sets Open so that a held request can finish, then closes the listener, and
 * that ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace Zallavio.Tests
{
    /// <summary>
    /// Serves the pages it is given on 127.0.0.1 from this process. A page set to null answers
    /// 500; with a user set, every page asks for that basic-auth user. While Open is reset,
    /// requests wait (after they are listed in Requested).
    /// </summary>
    sealed class TestWebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Keys are the path plus query, without the leading slash, for example "site/a.html?q=1".
        /// </summary>
        public readonly Dictionary<string, string> Pages = new Dictionary<string, string>();
        /// <summary>
        /// The serve thread appends under a lock on this list, so readers should take the same
        /// lock.
        /// </summary>
        public readonly List<string> Requested = new List<string>();
        public readonly ManualResetEvent Open = new ManualResetEvent(true);
        public readonly int Port = Repo.FreePort();
        public string User, Password;

        public TestWebServer()
        {
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            // Background thread, so it never keeps the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url(string path) => "http://127.0.0.1:" + Port + "/" + path;

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is closed, and that ends the loop.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string path = context.Request.Url.PathAndQuery.TrimStart('/');
                lock (Requested) Requested.Add(path);
                // The path is listed before this wait, so a test can see a request that is still
                // held.
                Open.WaitOne();
                // With User "u" and Password "p", the expected header is "Basic dTpw".
                string expected = User == null ? null : "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(User + ":" + Password));
                string page;
                // Auth is checked before the lookup, so without credentials even a missing page
                // answers 401.
                if (expected != null && context.Request.Headers["Authorization"] != expected)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                    page = "login";
                }
                else if (!Pages.TryGetValue(path, out page))
                {
                    context.Response.StatusCode = 404;
                    page = "not here";
                }
                else if (page == null)
                {
                    context.Response.StatusCode = 500;
                    page = "broken";
                }
                // A found page keeps the default status of 200.
                byte[] body = Encoding.UTF8.GetBytes(page);
                // The test is made on the path including its query, so "notes.txt?x" is sent as
                // HTML.
                context.Response.ContentType = path.EndsWith(".txt") ? "text/plain" : "text/html; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Released first so that a handler waiting on Open can finish its response.
            Open.Set();
            listener.Close();
        }
    }
}
