/*
 * Builds an HTML log of reader failures seen during an import. RecordException skips URIs already
 * logged, reads the failed web response through GetResponseWhenReaderExceptionOccurred, formats it
 * with FormatMessage and appends it to the caller's log string, which is capped in length. The
 * page body is stripped of scripts and tags by CleanTags and placed in a hidden block that a "More
 * Info" link toggles.
 */
using Zallavio.SearchEngine.Documents;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Zallavio.SearchEngine.Admin
{
    public class ExceptionMessage
    {

        /// <summary>
        /// Log is passed by ref so the caller receives the grown string; the list holds Uri objects
        /// and is kept by the caller across calls to suppress repeats.
        /// </summary>
        public static void RecordException(ReaderExceptionOccurredEventArgs e, ref String Log, ArrayList UriAddedToReaderExceptionList)
        {
            bool alreadyLogged = false;
            // Comparison uses AbsoluteUri, so two Uri instances with the same absolute form count
            // as one.
            foreach (Uri loggedUri in UriAddedToReaderExceptionList)
            {
                if (loggedUri.AbsoluteUri == e.Uri.AbsoluteUri)
                {
                    alreadyLogged = true;
                    break;
                }
            }

            if (!alreadyLogged)
            {
                StringBuilder sb = new StringBuilder(Log);
                String[] response = ExceptionMessage.GetResponseWhenReaderExceptionOccurred(e.WebException);

                ExceptionMessage.FormatMessage(sb, response, e);
                // Only the first 50000 characters are kept, so once the log reaches that length
                // new entries are cut off, though their URI is still recorded as logged.
                if (sb.Length > 50000)
                {
                    Log = sb.ToString(0, 50000);
                }
                else
                {
                    Log = sb.ToString();
                }
                UriAddedToReaderExceptionList.Add(e.Uri);
            }
        }

        public static void FormatMessage(StringBuilder sb, String[] s, ReaderExceptionOccurredEventArgs e)
        {
            //divName is used to allow toggling on/off of trace (page source) beginning at syntax <body
            Random r = new Random();
            // s[0] is the response body and s[1] the status code text; s[1] stays null when there
            // was no response, and appending null adds nothing.
            string trace = CleanTags(s[0]);
            // Random number used as the element id so each entry's toggle link targets its own
            // hidden block.
            string divName = r.Next(999999999).ToString();
            sb.Append("<br><b>URI:</b>&nbsp;<a target='ddd' href='" + HttpUtility.HtmlEncode(e.Uri.AbsoluteUri) + "'>");
            sb.Append(HttpUtility.HtmlEncode(e.Uri.ToString()));
            sb.Append("</a><BR><BR>");
            sb.Append("<b>Error description:</b>&nbsp;");

            sb.Append(s[1]);
            sb.Append("<br /><a href='#stayhere' onclick='if(document.getElementById(\"" + divName +
                "\").style.display==\"block\")document.getElementById(\"" + divName +
                "\").style.display=\"none\";else document.getElementById(\"" + divName +
                "\").style.display=\"block\"'>More Info:</a><div id='" + divName +
                "' style='display:none;'>");
            sb.Append("<br />");
            sb.Append("<b>Body:</b>&nbsp;");
            sb.Append(trace);
            sb.Append("<BR><BR>");
            sb.Append("<BR><BR><BR><BR>");
            sb.Append("</div>");
            sb.Append("<hr>");
        }

        private static String CleanTags(String s)
        {
            StringBuilder sb = new StringBuilder(s);
            Regex r = new Regex("<script.*?</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            MatchCollection m = r.Matches(sb.ToString());
            // Matches are removed from last to first so removing one never shifts the index of a
            // match still to be removed.
            for (int i = (m.Count - 1); i >= 0; i--)
            {
                Match n = m[i];
                sb.Remove(n.Index, n.Length);
            }
            r = new Regex("<[^>]*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            m = r.Matches(sb.ToString());
            for (int i = (m.Count - 1); i >= 0; i--)
            {
                Match n = m[i];
                sb.Remove(n.Index, n.Length);
            }
            return sb.ToString();
        }

        public static String[] GetResponseWhenReaderExceptionOccurred(System.Net.WebException webEx)
        {
            String[] response = new String[2];

            try
            {
                if (webEx != null && webEx.Response != null)
                {
                    Stream receiveStream = webEx.Response.GetResponseStream();
                    StreamReader readStream = new StreamReader(receiveStream);
                    try
                    {
                        response[0] = readStream.ReadToEnd();
                        // The cast assumes an HTTP response; any failure reading or casting is
                        // caught below and replaces the body with a fixed message.
                        response[1] = ((System.Net.HttpWebResponse)(webEx.Response)).StatusCode.ToString();
                    }
                    finally
                    {
                        readStream.Close();
                    }

                    //trim the stack trace in response stream to the end of the page source, given that
                    //the web service will have inserted the stack trace at the end of the page source.
                    int startIndex;
                    int endIndex = -1;

                    // Keeps the text from the encoded "&lt;body" marker to seven characters past
                    // the following "&lt;/body" marker; with the markers at 100 and 500,
                    // Substring(100, 407) keeps indices 100 to 506. If either marker is missing
                    // the whole text is kept.
                    startIndex = response[0].IndexOf("&lt;body");
                    if (startIndex >= 0)
                    {
                        endIndex = response[0].IndexOf("&lt;/body", startIndex + 8);
                    }
                    if (startIndex >= 0 && endIndex >= 0)
                    {
                        response[0] = response[0].Substring(startIndex, endIndex + 7 - startIndex);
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
