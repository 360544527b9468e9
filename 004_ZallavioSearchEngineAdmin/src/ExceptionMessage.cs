/*
 * Builds an HTML log of failed fetches. RecordException skips a URI already in the caller's list.
 * Otherwise it reads the error response's body and status, formats them into an entry appended to
 * the log, caps the log's length and remembers the URI. Formatting strips script blocks and tags
 * from the body, HTML-encodes it and places it in a hidden div that a "More Info" link toggles.
 */
using System;
using Zallavio.SearchEngine.Crawl;
using Zallavio.SearchEngine.Documents;
using System.Collections;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;

namespace Zallavio.SearchEngine.Admin
{	
	
	/// <summary>
	/// Used to record error messages to a string
	/// </summary>
	public class ExceptionMessage
	{
	
		public static void RecordException(
			ReaderExceptionOccurredEventArgs e,
			ref string Log,
			ArrayList UriAddedToReaderExceptionList)
		{
			bool found = false;
			// Matching on AbsoluteUri means each address is logged only once per list.
			foreach(Uri u in UriAddedToReaderExceptionList)
			{	
				if (u.AbsoluteUri == e.Uri.AbsoluteUri)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				StringBuilder sb = new StringBuilder(Log);
				string[] response = GetResponseWhenReaderExceptionOccurred(e.WebException);
				FormatMessage(sb,response,e);
				// Keeps the first 50000 characters; because entries are appended, text added after
				// the log reaches the cap is cut off.
				if (sb.Length > 50000)
				{
					Log = sb.ToString(0,50000);
				} 
				else 
				{
					Log = sb.ToString();	
				}
				UriAddedToReaderExceptionList.Add(e.Uri);
			}
		}


		public static void FormatMessage(
			StringBuilder sb, 
			string[] s, 
			ReaderExceptionOccurredEventArgs e)
		{		
			Random myRandom = new Random();
			string body = HtmlEncode(CleanTags(s[0]));
			// The random number becomes the div id, pairing the toggle link with its hidden
			// section.
			string display = myRandom.Next(999999999).ToString();
			sb.Append(@"<br><b>URI:</b>&nbsp;<a target='ddd' href='" + HtmlEncode(e.Uri.AbsoluteUri) + "'>");
			sb.Append(HtmlEncode(e.Uri.ToString()));
			sb.Append(@"</a><BR><BR>");
			sb.Append(@"<b>Error description:</b>&nbsp;");
			sb.Append(HtmlEncode(s[1]));
			sb.Append("<br /><a href='#stayhere' onclick='if(document.getElementById(\"" + display + "\").style.display==\"block\")document.getElementById(\"" + display + "\").style.display=\"none\";else document.getElementById(\"" + display + "\").style.display=\"block\"'>More Info:</a><div id='"+ display + "' style='display:none;'>");
			sb.Append(@"<br />");
			sb.Append(@"<b>Body:</b>&nbsp;");
			sb.Append(body);
			sb.Append(@"<BR><BR>");
			sb.Append(@"<BR><BR><BR><BR>");
			sb.Append("</div>");
			sb.Append(@"<hr>");
		}

		/// <summary>
		/// Ampersands are replaced first so the entities added by the later replacements are not
		/// escaped again.
		/// </summary>
		private static string HtmlEncode(string s)
		{
			if (s == null)
				return null;
			return s.Replace("&", "&amp;")
				.Replace("<", "&lt;")
				.Replace(">", "&gt;")
				.Replace("\"", "&quot;")
				.Replace("'", "&#39;");
		}

		/// <summary>
		/// removes some unwanted tags from a html page,
		/// to make it more displayable in the user's
		/// Log of exceptions
		/// </summary>
		/// <param name="s">All HTML received from request</param>
		/// <returns>HTML with some unwanted tags removed</returns>
		private static string CleanTags(string s)
		{
			StringBuilder sb = new StringBuilder(s);
			
			Regex rx = new Regex(@"<script.*?</script>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			MatchCollection mc = rx.Matches(sb.ToString());
			// Removes matches from last to first so the earlier match indexes stay valid while the
			// builder shrinks.
			for(int i = mc.Count-1;i >= 0;i--)
			{
				Match m = mc[i];
				sb.Remove(m.Index,m.Length);
			}

			string pattern = "<[^>]*>";

			// Instantiate the regular expression object.
			Regex r = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);


			// Match the regular expression pattern against a text string.
			mc = r.Matches(sb.ToString());
			for(int i = mc.Count-1;i >= 0;i--)
			{
				Match m = mc[i];
				sb.Remove(m.Index,m.Length);
			}
			return sb.ToString();
		}
		
		public static string[] GetResponseWhenReaderExceptionOccurred(WebException webEx)
		{
			// Index 0 holds the body text and index 1 holds the HTTP status name.
			string[] s = new string[2];
			try 
			{
				if (webEx != null && webEx.Response != null)
				{
					Stream response = webEx.Response.GetResponseStream();
					StreamReader responseReader = new StreamReader( response );
					try
					{
						s[0] = responseReader.ReadToEnd();
						s[1] = ((HttpWebResponse)webEx.Response).StatusCode.ToString();
						int pos1 = -1, pos2 = -1;
						// Keeps only the span from "<body" through the end of "</body>" (7
						// characters) when both are found in order. For example, "<body" at 10 and
						// "</body>" at 50 gives Substring(10, 47).
						pos1 = s[0].IndexOf("<body");
						if (pos1 >= 0)
						{
							pos2 = s[0].IndexOf("</body>");
						}

						if (pos1 >= 0 && pos2 >= pos1)
							s[0] = s[0].Substring(pos1,pos2+7-pos1);
					}
					finally
					{
						responseReader.Close();
					}
				}
				else 
				{
					s[0] = "No response from server";
				}
			} 
			catch (System.Exception)
			{
				s[0] = "Web Response can't be read";
			}

			return s;
		}
	}
}
