/*
 * Checks that a URL can be opened, using the same space-separated credentials setting as the
 * indexer, and logs the exception when it cannot.
 */
using System;
using System.Configuration;
using System.Net;

namespace Reindexer
{
    public class PageTester
    {
        private Logger logger;
        
        public PageTester(Logger logger)
        {
            this.logger = logger;
        }
        
        public bool RunTest(string url)
        {
            // Create a WebClient to test search page
            using (WebClient client = new WebClient())
            {
                if (ConfigurationManager.AppSettings["WindowsAuthenticationCredentials"] != null)
                {
                    string[] details = ConfigurationManager.AppSettings["WindowsAuthenticationCredentials"].Split(' ');

                    client.Credentials = new NetworkCredential(details[0], details[1]);
                }
                
                try
                {
                    // Only a WebException, which includes error status responses, counts as
                    // failure. Other exception types reach the caller. The returned stream is not
                    // read.
                    client.OpenRead(url);
                }
                catch (WebException e)
                {
                    logger.Log("RunTest failed with " + e.ToString());
                    return false;
                }
                return true;
            }
        }
    }
}
