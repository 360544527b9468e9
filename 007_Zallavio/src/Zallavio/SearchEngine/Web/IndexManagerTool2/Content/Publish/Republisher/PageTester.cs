/*
 * Checks that a test page can be fetched, sending basic-auth credentials from the app settings
 * when they are configured.
 */
using System;
using System.Net;

namespace Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher
{
    /// <summary>
    /// Runs a test page and checks it isn't failing
    /// </summary>
    public class PageTester
    {
        private Logger _logger;
        

        public PageTester(Logger logger)
        {
            this._logger = logger;
        }


        public bool RunTest(string url)
        {
            using (var webClient = new WebClient())
            {
                if (System.Configuration.ConfigurationManager.AppSettings["BasicAuthentication"] != null)
                {
                    var ba = System.Configuration.ConfigurationManager.AppSettings["BasicAuthentication"].Split(' ');
                    webClient.Credentials = new NetworkCredential(ba[0], ba[1]);
                }
                // Only UriFormatException and WebException become false; any other exception
                // reaches the caller.
                try
                {
                    // Success means only that the response stream opened; the body is not read.
                    // WebClient raises WebException for error status codes, so those return false.
                    webClient.OpenRead(url).Close();
                }
                catch (UriFormatException e)
                {
                    this._logger.Log("UriFormatException " + e.ToString());
                    return false;
                }catch(WebException e)
                {
                    this._logger.Log("HttpException " + e.ToString());
                    return false;
                }
            }
            return true;
        }
    }
}
