/*
 * Keeps a user name and password, fixed at construction, and hands them to the network classes as
 * a NetworkCredential, with or without a domain.
 */
using System;
using System.Net;

namespace Zallavio.SearchEngine.Utils
{
    /// <summary>
    /// User name and password for a protected site.
    /// </summary>
    [Serializable]
    public class ResourceCredentials
    {
        private readonly string username;
        private readonly string password;

        public ResourceCredentials(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        internal NetworkCredential ToNetworkCredential(string domain)
        {
            // A null domain picks the two-argument constructor, so the credential carries no
            // domain.
            return domain == null ? new NetworkCredential(username, password) : new NetworkCredential(username, password, domain);
        }
    }
}
