/*
 * Turns a failed web read into an HTML entry for an error log.
 * GetResponseWhenReaderExceptionOccurred reads the body and status code of the response carried by
 * a WebException into a two-item array, trimming the body to the body element. FormatMessage takes
 * that array and appends the URI, the description from index 1, and a hidden div, toggled by a
 * More Info link, holding the index 0 text with scripts and tags stripped and then HTML-encoded.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Zallavio.SearchEngine.Documents;
using System.Collections.Generic;

namespace Zallavio.SearchEngine.Admin
{
    public class ExceptionMessage
    {

        public static void FormatMessage(StringBuilder sb, string[] s, ReaderExceptionOccurredEventArgs e)
        {
            Random rd = new Random();
            string responseStr = HttpUtility.HtmlEncode(CleanTags(s[0]));
            // A random number below 999999999 serves as the id that ties the More Info link to its
            // own div.
            string uniqueNumber = rd.Next(999999999).ToString();

            sb.Append(@"<br><b>URI:</b>&nbsp;");
            sb.Append(@"<a target='ddd' href='" + HttpUtility.HtmlEncode(e.Uri.AbsoluteUri) + "'>");
            sb.Append(HttpUtility.HtmlEncode(e.Uri.ToString()));
            sb.Append("</a><BR><BR>");
            sb.Append(@"<b>Error description:</b>&nbsp;");
            sb.Append(s[1]);
            sb.Append("<br />");
            sb.Append("<a href='#stayhere' onclick='if(document.getElementById(\"" + uniqueNumber + "\").style.display==\"block\")document.getElementById(\"" + uniqueNumber + "\").style.display=\"none\";else document.getElementById(\"" + uniqueNumber + "\").style.display=\"block\"'>More Info:</a><div id='" + uniqueNumber + "' style='display:none;'>");
            sb.Append(@"<br />");
            sb.Append(@"<b>Body:</b>&nbsp;");
            sb.Append(responseStr);
            sb.Append("<BR><BR>");
            sb.Append("<BR><BR><BR><BR>");
            sb.Append("</div>");
            sb.Append("<hr>");
        }

        private static string CleanTags(string s)
        {
            // Removes every script element with its content, then every remaining tag; for
            // example, <p>Hi<script>x</script></p> becomes Hi.
            StringBuilder response = new StringBuilder(s);

            Regex scriptRegex = new Regex("<script.*?</script>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection matches = scriptRegex.Matches(response.ToString());
            // Matches are removed from last to first so the indexes of earlier matches stay valid
            // while the builder shrinks.
            for (int i = matches.Count - 1; i >= 0; --i)
            {
                Match match = matches[i];
                response.Remove(match.Index, match.Length);
            }

            Regex tagsRegex = new Regex("<[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            matches = tagsRegex.Matches(response.ToString());
            for (int i = matches.Count - 1; i >= 0; --i)
            {
                Match match = matches[i];
                response.Remove(match.Index, match.Length);
            }
            return response.ToString();
        }

        /// <summary>
        /// Get the response from the server when triggering the specified exception and convert it to strings
        /// </summary>
        /// <param name="webEx">The exception</param>
        /// <returns>a string array with response.BodyString in index 0 and Response.StatusCode in index 1</returns>
        public static string[] GetResponseWhenReaderExceptionOccurred(WebException webEx)
        {
            string[] response = new string[2];

            try
            {
                if (webEx != null && webEx.Response != null)
                {
                    Stream resStream = webEx.Response.GetResponseStream();

                    StreamReader reader = new StreamReader(resStream);
                    try
                    {
                        response[0] = reader.ReadToEnd();
                        // Index 1 is set only when a response exists and stays null otherwise; a
                        // response that is not an HttpWebResponse makes this cast throw, and the
                        // catch then replaces index 0.
                        response[1] = ((HttpWebResponse)webEx.Response).StatusCode.ToString();
                        
                        int endBody = -1;
                        // The search is case-sensitive. For <html><body>x</body></html> the start
                        // is 6 and the end is 13, so the kept length is 13 + 7 - 6 = 14, giving
                        // <body>x</body>; 7 is the length of </body>. Unless both tags are found
                        // in order, the whole text is kept.
                        int startBody = response[0].IndexOf("<body");
                        if (startBody >= 0)
                        {
                            endBody = response[0].IndexOf("</body>");
                        }
                        if (startBody >= 0 && endBody >= startBody)
                            response[0] = response[0].Substring(startBody, endBody + 7 - startBody);
                    }
                    finally
                    {
                        // Closes the reader even when reading or the cast throws.
                        reader.Close();
                    }
                }
                else
                {
                    response[0] = "No response from server";
                }
            }
            catch (Exception)
            {
                response[0] = "Web Response can't be read";
            }

            return response;
        }

    }
}
