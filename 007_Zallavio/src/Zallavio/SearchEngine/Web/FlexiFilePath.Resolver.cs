namespace Zallavio.SearchEngine.Web
{
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.FileProviders;
    using System.Web;
    using System.Web.UI;

    /// <summary>
    /// The web app's half of FlexiFilePath: "~/" paths resolve against the physical root of the
    /// web application that the current page or request belongs to.
    /// </summary>
    public partial class FlexiFilePath
    {
        public enum PathMode
        {
            flexiPath,
            filePath
        }

        public FlexiFilePath(string flexiPath, Page resolver)
            : this(flexiPath, resolver.Request)
        {
        }

        public FlexiFilePath(string flexiPath, HttpRequest resolver)
            : this(flexiPath, new WebApplicationRoot())
        {
            UpdateResolver(resolver);
        }

        public void UpdateResolver(Page resolver)
        {
            UpdateResolver(resolver.Request);
        }

        public void UpdateResolver(HttpRequest resolver)
        {
            WebApplicationRoot root = _hostingEnvironment as WebApplicationRoot;
            if (root != null)
                root.WebRootPath = resolver.PhysicalApplicationPath;
        }

        /// <summary>
        /// The hosting environment of a System.Web application: only its web root is known.
        /// </summary>
        private class WebApplicationRoot : IHostingEnvironment
        {
            public string EnvironmentName { get; set; }
            public string ApplicationName { get; set; }
            public string WebRootPath { get; set; }
            public IFileProvider WebRootFileProvider { get; set; }
            public string ContentRootPath { get; set; }
            public IFileProvider ContentRootFileProvider { get; set; }
        }
    }
}
