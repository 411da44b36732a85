using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Data.SqlTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Threading;

namespace EvriRen.Modules.LanraVexNews
{
	public static partial class StringHelpers
	{
		#region replace wildcards
		public static string ReplaceFirst(string text, string search, string replace)
		{
			// IndexOf(string) compares with the current culture. An empty search matches at 0 and
			// inserts replace at the front.
			int pos = text.IndexOf(search);
			if (pos < 0)
			{
				return text;
			}

			return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
		}

		public static string HTMLReplaceLessGreater(string text)
		{
			text = text.Replace("<", "&lt;");
			text = text.Replace(">", "&gt;");
			return text;
		}
		#endregion

		#region Encryption/Decryption


		public static byte[] Encryption(string PlainText, string key)
		{
			TripleDES des = CreateDES(key);
			ICryptoTransform ct = des.CreateEncryptor();
			byte[] input = Encoding.Unicode.GetBytes(PlainText);
			// This returns raw bytes, but Decryption expects Base64 text. Callers must
			// Base64-encode this output before passing it back.
			return ct.TransformFinalBlock(input, 0, input.Length);
		}

		public static string Decryption(string CypherText, string key)
		{
			byte[] b = Convert.FromBase64String(CypherText);
			TripleDES des = CreateDES(key);
			ICryptoTransform ct = des.CreateDecryptor();
			byte[] output = ct.TransformFinalBlock(b, 0, b.Length);
			return Encoding.Unicode.GetString(output);
		}

		private static TripleDES CreateDES(string key)
		{
			MD5 md5 = new MD5CryptoServiceProvider();
			TripleDES des = new TripleDESCryptoServiceProvider();
			// The key is the 16-byte MD5 of the key text in UTF-16. The same text always gives the
			// same key.
			des.Key = md5.ComputeHash(Encoding.Unicode.GetBytes(key));
			des.IV = new byte[des.BlockSize / 8];
			return des;
		} 
		#endregion

		#region Hash Functions

		public static byte[] MailHash(string inputString)
		{
			using (MD5 md5 = MD5.Create())
			{
				return md5.ComputeHash(Encoding.UTF8.GetBytes(inputString));
			}
		}

		public static string GetMd5Hash(string input)
		{
			// Create a new Stringbuilder to collect the bytes
			// and create a string.
			StringBuilder sBuilder = new StringBuilder();

			// A fixed suffix is appended before hashing. The result is 32 lowercase hex
			// characters.
			using (MD5 md5Hash = MD5.Create())
			{
				// Convert the input string to a byte array and compute the hash.
				byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input + "2Ce10r8qJ7I&2Ce10r8qJ7I!2Ce10r8qJ7I#2Ce10r8qJ7I$2Ce10r8qJ7I%2Ce10r8qJ7I@2Ce10r8qJ7I@2Ce10r8qJ7I(2Ce10r8qJ7I)"));

				// Loop through each byte of the hashed data 
				// and format each one as a hexadecimal string.
				for (int i = 0; i < data.Length; i++)
				{
					sBuilder.Append(data[i].ToString("x2"));
				}
			}

			// Return the hexadecimal string.
			return sBuilder.ToString();
		}

        public static bool IsValidEmail(string emailAddress)
        {
            Regex regex = new Regex(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$", RegexOptions.IgnoreCase);
            return regex.IsMatch(emailAddress);
        }

		public static bool VerifyMd5Hash(string input, string hash)
		{
			// Hash the input.
			string hashOfInput = GetMd5Hash(input + "2Ce10r8qJ7I&2Ce10r8qJ7I!2Ce10r8qJ7I#2Ce10r8qJ7I$2Ce10r8qJ7I%2Ce10r8qJ7I@2Ce10r8qJ7I@2Ce10r8qJ7I(2Ce10r8qJ7I)");            

			// Create a StringComparer an compare the hashes.
			StringComparer comparer = StringComparer.OrdinalIgnoreCase;

			// The comparison ignores case, so uppercase hex also matches.
			if (comparer.Compare(hashOfInput, hash) == 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion

		#region Strip Special Characters

		/// <summary>
		/// Strips out HTML and returns just plan text.
		/// </summary>
		/// <param name="origStr">Original String</param>
		/// <returns>Stripped string.</returns>
		public static string StripSpecialString(string origStr)
		{
			return origStr.Replace(System.Environment.NewLine, String.Empty)
						  .Replace(":", "")
						  .Replace("–", "")
						  .Replace("’", "")
						  .Replace("~", "")
						  .Replace("'", String.Empty)
						  .Replace("&", "")
						  .Replace("\"", "")
						  .Replace("?", "")
						  .Replace(">", "")
						  .Replace("<", "")
						  .Replace("(", "")
						  .Replace(")", "")
						  .Replace("#", "")
						  .Replace(";", "")
						  .Replace("/", "")
						  .Replace("]", "");
		}

		public static string BooleanToString(bool InValue)
		{
			if (InValue == false)
				return "no";
			else
				return "yes";
		}
		#endregion

		#region Strip Special Characters For QueryString

		/// <summary>
		/// Cleans the name for URL query.
		/// </summary>
		/// <param name="origStr">The orig STR.</param>
		/// <returns></returns>
		public static string CleanNameForURLQuery(string origStr)
		{
			origStr = origStr.Replace(" ", "-")
						    .Replace("@", "")
							.Replace("[", "")
							.Replace("%", "")
							.Replace(System.Environment.NewLine, "")
							.Replace(":", "")
						    .Replace("–", "")
						    .Replace("’", "")
						    .Replace("~", "")
							.Replace("'", String.Empty)
							.Replace("&nbsp;", "")
							.Replace("&", "")
							.Replace("\"", "")
							.Replace("?", "")
							.Replace(">", "")
							.Replace("<", "")
							.Replace("(", "")
							.Replace(")", "")
							.Replace("#", "")
							.Replace(";", "")
							.Replace("/", "")
						    .Replace("]", "")
						    .Replace(",", "");

			// Spaces became hyphens before the removals, so removed characters can leave runs of
			// hyphens. Example: "a & b" becomes "a---b" and then "a-b".
			while (origStr.Contains("--"))
				origStr = origStr.Replace("--", "-");

			return origStr;
		}

		#endregion

		#region Remove Bad Characters

		public static string ReplaceChars(string strToClean)
		{
			strToClean = strToClean.Trim();
			strToClean = strToClean.Replace(" ", "-");
			strToClean = strToClean.Replace(":", "");
			// Entity forms are removed here, ahead of the "&" and ";" removals that would
			// otherwise split them.
			strToClean = strToClean.Replace("&quot;", "");
			strToClean = strToClean.Replace("%", "");
			strToClean = strToClean.Replace("'", "");
			strToClean = strToClean.Replace("~", "");
			strToClean = strToClean.Replace("&#39;", "");
			strToClean = strToClean.Replace("&", "");
			strToClean = strToClean.Replace("[", "");
			strToClean = strToClean.Replace("\"", "");
			strToClean = strToClean.Replace("?", "");
			strToClean = strToClean.Replace(@"\", "");
			strToClean = strToClean.Replace("–", "");
			strToClean = strToClean.Replace("#", "");
			strToClean = strToClean.Replace(";", "");
			strToClean = strToClean.Replace("(", "");
			strToClean = strToClean.Replace(")", "");
			strToClean = strToClean.Replace("/", "");
			strToClean = strToClean.Replace("]", "");
			strToClean = strToClean.Replace("&nbsp;", "");
			strToClean = strToClean.Replace("&amp;", "");
			strToClean = strToClean.Replace(",", "");
			strToClean = strToClean.Replace(" ", "-");
			strToClean = strToClean.Replace(System.Environment.NewLine, "");
			strToClean = strToClean.Replace("@", "");
			strToClean = strToClean.Replace("-amp", "");
			strToClean = strToClean.Replace("’", "");
			strToClean = strToClean.Replace("<", "");
			strToClean = strToClean.Replace(">", "");

			return strToClean;
		}
		#endregion

		#region "html encode"

		public static string DecodeAndCleanHtml(string htmlToClean)
		{
			// Decoding comes first, so encoded tags are stripped as well. Without
			// RegexOptions.Singleline, "." does not match a line break, so a tag that spans lines
			// is kept.
			return Regex.Replace(HttpUtility.HtmlDecode(htmlToClean), "<.*?>", string.Empty); // Strips all HTML code from text by using Regex
		}

		public static string RemoveHTML(string html)
		{
			return Regex.Replace(html, "<.*?>", string.Empty);
		} 
		#endregion

		/// <summary>
		/// Escape characters that have special meaning in JavaScript: '\' characters, '"' characters, and '\r'/'\n' characters
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static string EscapeJavaScriptString(string s)
		{
			if (string.IsNullOrEmpty(s))
				return string.Empty;

			// Backslashes are doubled first so that the backslashes added by later steps are not
			// doubled again. Every line break, "\r\n" or a bare "\n", becomes the escape text
			// \r\n, and any leftover carriage return is dropped. Null or empty input gives an
			// empty string.
			return s.Replace(@"\", @"\\")
					.Replace(System.Environment.NewLine, @"\r\n")
					.Replace("\n", @"\r\n")
					.Replace("\r", "")
					.Replace("&", "&amp;")
					.Replace("\"", "\\\"");
		}

		public static string HtmlDecodeAndCleanStyleTag(string htmlToClean)
		{
			// Decoding happens first so that an entity-encoded style block is also found and
			// removed.
			htmlToClean = HttpUtility.HtmlDecode(htmlToClean);

			int iBegin = htmlToClean.IndexOf("<style");
			if (iBegin != -1)
			{
				int iEnd = htmlToClean.IndexOf("</style>", iBegin);
				if (iEnd != -1)
				{
					// The 8 is the length of "</style>", so the closing tag is removed too. Only
					// the first style block is removed.
					htmlToClean = htmlToClean.Remove(iBegin, iEnd + 8 - iBegin);
				}
			}
			return htmlToClean;
		}

		/// <summary>
		/// Cuts a string at the specified length. string +'..' is returned
		/// </summary>
		/// <param name="stringShrink">The string to shrink.</param>
		///<param name="lenghtCut">The specified lenght.</param>
		/// <returns>Truncated string</returns>
		public static string StringCut(string stringShrink, int lenghtCut)
		{
			if (lenghtCut < 1)
			{
				return string.Empty;
			}
			//remove html tags before cutting it!
			stringShrink = Regex.Replace(stringShrink, "<.*?>", string.Empty);

			// Substring
			if (lenghtCut > 4)
			{
				// remove 3 for the '...'
				lenghtCut = lenghtCut - 3;
			}
			// A string that already fits is returned without "..." but with its tags removed.
			if (stringShrink.Length > lenghtCut)
			{
				//cut the string to allowed maximum charakter lentgh
				stringShrink = stringShrink.Substring(0, lenghtCut);
				//check for whitespace
				if (stringShrink.EndsWith(" "))
				{
					// TrimEnd(null) removes all trailing whitespace, not only the space character.
					stringShrink = stringShrink.TrimEnd(null) + "...";
				}
				else
				{
					if (stringShrink.Contains(" "))
					{
						// cut last word
						stringShrink = stringShrink.Substring(0, stringShrink.LastIndexOf(" ")) + "...";
					}
					else
					{
						//word is longer than cut, dont' touch!
						stringShrink = stringShrink + "...";
					}

				}
			}
			return stringShrink;
		}

		public static List<string> Getlocation(string PointData)
		{
			List<string> StrRe = new List<string>();

			if (!string.IsNullOrEmpty(PointData))
			{
				string[] ds = PointData.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (ds.Length > 0)
				{
					string RePoint = string.Empty;
					foreach (string l in ds)
					{
						// Each ';'-separated entry yields the text between its first and second
						// '*'. Example: "a*12.3*b;c*4*d" gives ["12.3", "4"]. An entry with fewer
						// than two '*' makes Substring throw ArgumentOutOfRangeException.
						RePoint = l.Substring(l.IndexOf('*') + 1);
						RePoint = RePoint.Substring(0, RePoint.IndexOf('*'));
						StrRe.Add(RePoint);
					}
					return StrRe;
				}
				else
				{
					return StrRe;
				}
			}
			else
			{
				return StrRe;
			}
		}

		public static string RemoveEmptySpaceStripTabsAndNewlines(string text)
		{
			// Only the space character is removed inside the text. Tabs and line breaks survive
			// except at the ends, where Trim removes them.
			return text.Trim().Replace(" ", "");
		}

		public static string InsertZeroWidthSpaces(string s)
		{
			int j = 1;
			int max = s.Length;

			// insert a zws after every original character.
			for (int i = 1; i < max; i++)
			{
				s = s.Insert(j, "&#8203;");
				// Each inserted "&#8203;" is 7 characters, plus 1 to step over the next original
				// character, so j moves by 8. Example: "abc" becomes "a&#8203;b&#8203;c". Nothing
				// follows the last character, and strings of length 0 or 1 come back unchanged.
				j = j + 8;
			}

			return s;
		}

		public static bool CheckSQLDateTimeRange(DateTime datetime)
		{
			SqlDateTime maxSQLDateTime = SqlDateTime.MaxValue;
			// The range is SqlDateTime's, so values such as DateTime.MinValue return false.
			if (maxSQLDateTime.Value >= datetime)
			{
				SqlDateTime minSQLDateTime = SqlDateTime.MinValue;
				if (minSQLDateTime.Value <= datetime)
					return true;
			}
			return false;
		}
		private static string[] knownTokens = 
		{
			"[CreatedByFirstName]",
			"[CreatedByLastName]",
			"[CreatedByDisplayName]",
			"[View:]",
			"[Edit]"
		};

		public static string RemoveTokensFromArticle(string content)
		{
			foreach (string token in knownTokens)
			{
				// Each occurrence is removed up to and including the first "]" from its start. The
				// loop repeats until the token no longer occurs.
				int i = content.IndexOf(token);
				while (i != -1)
				{
					int j = content.IndexOf("]", i);
					if (j != -1)
					{
						content = content.Remove(i, j - i + 1);
					}
					else
					{
						content = content.Replace(token, string.Empty);
					}

					i = content.IndexOf(token);
				}
			}
			return content;
		}

		public static void RemovePartTokens(string beginTokenToFind, string endTokenToFind, ref string content)
		{
			// The search restarts from the beginning after each removal. It stops at the first
			// begin token that has no end token after it, and any later pairs are left in place.
			int i = content.IndexOf(beginTokenToFind);
			while (i != -1)
			{
				int j = content.IndexOf(endTokenToFind, i + beginTokenToFind.Length);
				if (j == -1)
					break;

				content = content.Remove(i, (j + endTokenToFind.Length) - i);

				i = content.IndexOf(beginTokenToFind);
			}
		}

		public static void RemovePartTokensCaseInsensitive(string beginTokenToFind, string endTokenToFind,
			ref string content)
		{
			int i = content.IndexOf(beginTokenToFind, StringComparison.OrdinalIgnoreCase);
			while (i != -1)
			{
				int j = content.IndexOf(endTokenToFind, i + beginTokenToFind.Length, StringComparison.OrdinalIgnoreCase);
				if (j == -1)
					break;

				content = content.Remove(i, (j + endTokenToFind.Length) - i);

				i = content.IndexOf(beginTokenToFind, StringComparison.OrdinalIgnoreCase);
			}
		}

		public static void RemoveOnlyAsPairTokens(string beginTokenToFind, string endTokenToFind, ref string content)
		{
			int i = content.IndexOf(beginTokenToFind);
			while (i != -1)
			{
				int j = content.IndexOf(endTokenToFind, i + beginTokenToFind.Length);
				if (j == -1)
					break;

				content = content.Remove(i, beginTokenToFind.Length);
				// Removing the begin token shifted everything after it left by its length, so the
				// end token now starts at j minus that length. Example: "[b]x[/b]" with "[b]" and
				// "[/b]" gives j = 4; after the first removal the text is "x[/b]" and the end
				// token sits at 1.
				content = content.Remove(j - beginTokenToFind.Length, endTokenToFind.Length);

				i = content.IndexOf(beginTokenToFind);
			}
		}

		public static void RemoveOnlyAsPairTokensCaseInsensitive(string beginTokenToFind, string endTokenToFind,
			ref string content)
		{
			int i = content.IndexOf(beginTokenToFind, StringComparison.OrdinalIgnoreCase);
			while (i != -1)
			{

				int j = content.IndexOf(endTokenToFind, i + beginTokenToFind.Length, StringComparison.OrdinalIgnoreCase);
				if (j == -1)
					break;

				content = content.Remove(i, beginTokenToFind.Length);
				content = content.Remove(j - beginTokenToFind.Length, endTokenToFind.Length);

				i = content.IndexOf(beginTokenToFind, StringComparison.OrdinalIgnoreCase);
			}
		}

		public static void RemoveSingleToken(string beginTokenToFind, string endTokenToFind, ref string content)
		{
			int i = content.IndexOf(beginTokenToFind);
			while (i != -1)
			{
				int j = content.IndexOf(endTokenToFind, i + beginTokenToFind.Length);
				if (j == -1)
					break;

				content = content.Remove(i, (j + endTokenToFind.Length) - i);

				// Unlike RemovePartTokens, the search continues from the removal point instead of
				// the start.
				i = content.IndexOf(beginTokenToFind, i);
			}
		}

		public static void RemoveOnlyFirstPairOfTokens(string beginTokenToFind, string endTokenToFind, ref string content
			)
		{
			int i = content.IndexOf(beginTokenToFind);
			if (i != -1)
			{
				// Only the first begin token is removed, together with the first end token at or
				// after that position.
				content = content.Remove(i, beginTokenToFind.Length);
				i = content.IndexOf(endTokenToFind, i);
				if (i != -1)
					content = content.Remove(i, endTokenToFind.Length);
			}
		}

		public static void RemoveOnlyTokens(string beginTokenToFind, string endTokenToFind, ref string content)
		{
			content = content.Replace(beginTokenToFind, string.Empty);
			content = content.Replace(endTokenToFind, string.Empty);
		}

		public static bool ContainsTokens(string beginTokenToFind, string endTokenToFind, ref string content)
		{
			int i = content.IndexOf(beginTokenToFind);
			if (i != -1)
			{
				int j = content.IndexOf(endTokenToFind, i);
				if (j != -1)
					return true;
			}
			return false;
		}

		public static void ReplaceTokenWithDateFormat(string beginTokenToFind, string endTokenToFind, ref string content,
			DateTime dateValue)
		{
			int i = content.IndexOf(beginTokenToFind);
			while (i != -1)
			{
				int j = content.IndexOf(endTokenToFind, i + beginTokenToFind.Length);
				if (j == -1)
					break;

				string dateFormat = content.Substring(i, (j + endTokenToFind.Length) - i);
				// The text between the tokens is used as a DateTime format string. Example:
				// "[D:dd]" with begin "[D:" and end "]" becomes the two-digit day. An invalid
				// format throws FormatException. All identical tokens are replaced at once.
				content = content.Replace(dateFormat, dateValue.ToString(content.Substring(
					i + beginTokenToFind.Length, j - (i + beginTokenToFind.Length))));

				i = content.IndexOf(beginTokenToFind);
			}
		}

		/// <summary>
		/// Calculates the MD5hash.
		/// </summary>
		/// <param name="inputString">The input string.</param>
		/// <returns></returns>
		public static string CalculateMD5hash(string inputString)
		{
			MD5 md5 = MD5.Create();
			// ASCII encoding turns every non-ASCII character into '?'. The result is uppercase hex
			// with no suffix, so it is not interchangeable with GetMd5Hash.
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(inputString);
			byte[] hash = md5.ComputeHash(inputBytes);

			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Get lightbox size
		/// </summary>
		/// <param name="Code">html code from html file</param>
		/// <returns>border sizes source</returns>
		public static string GetLightBoxSize(string Code)
		{
			string LightBoxBoarder = "focus: 'false', autoScale: 'true'";
			if (Code.Contains("fancybox"))
			{
				// The offset 12 skips `data-width="` (10 characters for the name plus `="`), and
				// 13 below skips `data-height="`. Both values must be double-quoted right after
				// the attribute name. Example: `data-width="640" data-height="480"` gives "width:
				// '640', height: '480'".
				Code = Code.Substring(Code.IndexOf("data-width") + 12);
				string width = Code.Substring(0, Code.IndexOf('"'));
				Code = Code.Substring(Code.IndexOf("data-height") + 13);
				string height = Code.Substring(0, Code.IndexOf('"'));
				LightBoxBoarder = "width: '" + width + "', height: '" + height + "'";

			}
			else if (Code.Contains("colorbox"))
			{
				Code = Code.Substring(Code.IndexOf("data-width") + 12);
				string width = Code.Substring(0, Code.IndexOf('"'));
				Code = Code.Substring(Code.IndexOf("data-height") + 13);
				string height = Code.Substring(0, Code.IndexOf('"'));
				LightBoxBoarder = "width: '" + width + "', height: '" + height + "'";
			}
			return LightBoxBoarder;
		}

		public static string VideoIdFromUrl(string source, string url)
		{
			Match match = null;
			string VideoID = "";

			switch (source)
			{
				case "vimeo":
					match = System.Text.RegularExpressions.Regex.Match(url, @"(https?:\/\/)?(www\.)?(player\.)?vimeo\.com\/([a-z]*\/)*([0-9]{6,11})[?]?.*");
					if (match.Success)
						if (match.Groups.Count == 6)
							VideoID = match.Groups[5].Value;
					break;
				case "youtube":
					// This first pattern refuses matches that sit inside an anchor's attribute or
					// text. The fallback below accepts them. In both, group 1 is the 11-character
					// id.
					match = System.Text.RegularExpressions.Regex.Match(url, @"(?:https?:\/\/)?(?:[0-9A-Z-]+\.)?(?:youtu\.be\/|youtube.com\S*[^\w\-\s])([\w\-]{11})(?=[^\w\-]|$)(?![?=&+%\w.-]*(?:['""][^<>]*>|<\/a>))[?=&+%\w.-]*");
					if (!match.Success)
						match = System.Text.RegularExpressions.Regex.Match(url, @"(?:https?:\/\/)?(?:[0-9A-Z-]+\.)?(?:youtu\.be\/|youtube.com\S*[^\w\-\s])([\w\-]{11})[?=&+%\w.-]*");
					if (match.Success)
						VideoID = match.Groups[1].Value;
					break;
				case "azure":
					if (url.Contains("azure") && url.Contains("Stream?VideoId="))
					{
						// Everything after "Stream?VideoId=" is returned, including any further
						// query parameters.
						VideoID = url.Substring(url.IndexOf("Stream?VideoId=") + "Stream?VideoId=".Length);
					}
					break;

			}
			// An unknown source, or a URL that does not match, gives an empty string.
			return VideoID;
		}

		public static string GetEmbedVideoSource(string source)
		{
			// Any source starting with "azure", in any case, maps to the "azure" case of
			// VideoIdFromUrl. Other sources are lowercased with the current culture.
			if (source.ToLowerInvariant().StartsWith("azure"))
			{
				return "azure";
			}
			else
			{
				return source.ToLower();
			}
		}

		#region static template token replacements

		/// <summary>
		/// Replaces all Static tokens with the localization value.
		/// </summary>
		/// <param name="template"></param>
		/// <param name="localizationFileLocation"></param>
		/// <returns>
		/// template text where static localization tokens has been replaced with the localization value
		/// </returns>
		public static string TemplateReplaceStaticLocalizations(string template, string localizationFileLocation)
		{
			if (string.IsNullOrEmpty(template)) return string.Empty;

			string beginToken = "[Static:Localization:";
			string endToken = "]";
			int i = template.IndexOf(beginToken);
			while (i != -1)
			{
				int j = template.IndexOf(endToken, i);
				if (j == -1)
					break;

				string resourceKey = template.Substring(i + beginToken.Length, (j - (i + beginToken.Length)));
				// Every copy of the same token is replaced at once. The resource key is the text
				// between the begin token and the first "]" after it.
				template = template.Replace(beginToken + resourceKey + endToken, DotNetNuke.Services.Localization.Localization.GetString(resourceKey, localizationFileLocation));

				// Everything before i has already been searched, so the search resumes at i.
				i = template.IndexOf(beginToken, i);
			}

			return template;
		}

		/// <summary>
		/// Replaces all Static tokens with the localization value.
		/// </summary>
		/// <param name="template"></param>
		/// <param name="localizationFileLocation"></param>
		/// <returns>
		/// template text where static localization tokens has been replaced with the localization value
		/// </returns>
		/// <remarks>Overload function using ref to template.</remarks>
		public static void TemplateReplaceStaticLocalizations(ref string template, string localizationFileLocation)
		{
			if (string.IsNullOrEmpty(template)) return;

			string beginToken = "[Static:Localization:";
			string endToken = "]";
			int i = template.IndexOf(beginToken);
			while (i != -1)
			{
				int j = template.IndexOf(endToken, i);
				if (j == -1)
					break;

				string resourceKey = template.Substring(i + beginToken.Length, (j - (i + beginToken.Length)));
				template = template.Replace(beginToken + resourceKey + endToken, DotNetNuke.Services.Localization.Localization.GetString(resourceKey, localizationFileLocation));

				i = template.IndexOf(beginToken, i);
			}
		}

		/// <summary>
		/// Templates the replace custom tokens.
		/// </summary>
		/// <param name="template">The template.</param>
		/// <param name="PortalID">The portal ID.</param>
		public static void TemplateReplaceCustomTokens(ref string template, int PortalID)
		{
			if (string.IsNullOrEmpty(template)) return;

			string beginToken = "[Custom:";
			string endToken = "]";
			int i = template.IndexOf(beginToken);
			while (i != -1)
			{
				int j = template.IndexOf(endToken, i);
				if (j == -1)
					break;

				string resourceKey = template.Substring(i + beginToken.Length, (j - (i + beginToken.Length)));
				template = template.Replace(beginToken + resourceKey + endToken, HttpUtility.HtmlDecode(DataAccess.SelectTokenContent(resourceKey, PortalID)));
				i = template.IndexOf(beginToken, i);
			}
		}

		/// <summary>
		/// Templates the replace system tokens.
		/// </summary>
		/// <param name="template">The template.</param>
		public static void TemplateReplaceSystemTokens(ref string template)
		{
			if (string.IsNullOrEmpty(template)) return;

			string beginToken = "[System:";
			string endToken = "]";
			int i = template.IndexOf(beginToken);
			while (i != -1)
			{
				int j = template.IndexOf(endToken, i);
				if (j == -1)
					break;

				string resourceKey = template.Substring(i + beginToken.Length, (j - (i + beginToken.Length)));
				template = template.Replace(beginToken + resourceKey + endToken, HttpUtility.HtmlDecode(DataAccess.SelectSystemTokenContent(resourceKey)));
				i = template.IndexOf(beginToken, i);
			}
		}

		public static DateTime ConvertFromUTCAndRemoveDST(DateTime dateTime, TimeZoneInfo timeZone)
		{
			// dateTime must not have Kind Local; Unspecified is treated as UTC.
			return TimeZoneInfo.ConvertTimeFromUtc(dateTime, timeZone);
		}

		/// <summary>
		/// Return the file size in a human-readable form.
		/// </summary>
		/// <param name="FileSize">The file size.</param>
		/// <returns></returns>
		public static string HumanReadableFileSize(double FileSize)
		{
			string[] sizes = { "B", "KB", "MB", "GB" };
			int order = 0;
			// The unit stops at GB. Example: 1536 gives "1.5 KB", and 2 TB stays "2048 GB". The
			// "0.##" format shows up to two decimals with the current culture's separator.
			while (FileSize >= 1024 && order + 1 < sizes.Length)
			{
				order++;
				FileSize = FileSize / 1024;
			}

			return String.Format("{0:0.##} {1}", FileSize, sizes[order]);
		}
		#endregion

		/// <summary>
		/// Determines whether [is version733 or greater].
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if [is version733 or greater]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsVersion733OrGreater()
		{
			System.Version DnnVersion = Assembly.GetAssembly(typeof(DotNetNuke.Common.Globals)).GetName().Version;

			if (DnnVersion != null)
			{
				// This is true for 7.3.3 and later, 7.4 and later, and 8 or above. Example: 7.3.2
				// returns false.
				if (DnnVersion.Major >= 8
					|| (DnnVersion.Major == 7 && (DnnVersion.Minor >= 4 || (DnnVersion.Minor == 3 && DnnVersion.Build >= 3)))
					)
				{

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the culture info.
		/// </summary>
		/// <param name="currencyKey">The currency key.</param>
		/// <returns></returns>
		public static CultureInfo GetCultureInfo(string currencyKey)
		{
			if (string.IsNullOrEmpty(currencyKey))
			{
				return Thread.CurrentThread.CurrentCulture;
			}
			else
			{
				CultureInfo cultureInfo2Return = null;
				try
				{
					CultureInfo[] allCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

					var cultures = allCultures.Select(c => new { c, r = new RegionInfo(c.Name) });

					// The result is the first specific culture whose region uses the ISO currency
					// code, compared case-insensitively. Example: "EUR" matches many cultures, and
					// enumeration order decides which one is returned.
					var filteredCulture = cultures.Where(c => c.r != null && String.Equals(c.r.ISOCurrencySymbol, currencyKey, StringComparison.OrdinalIgnoreCase));

					cultureInfo2Return = filteredCulture.Select(c => c.c).FirstOrDefault();
				}
				catch
				{
				}
				// Any failure while building RegionInfo, or no match, falls back to the current
				// thread culture.
				return cultureInfo2Return ?? Thread.CurrentThread.CurrentCulture;
			}
		}

		/// <summary>
		/// Removes characters that are not valid in XML.
		/// </summary>
		/// <param name="inputText">The input text.</param>
		/// <returns></returns>
		public static string CleanInvalidHexadecimalChars(string inputText)
		{
			StringBuilder validText = new StringBuilder();
			for (int i = 0; i < inputText.Length; i++)
			{
				char character = inputText[i];
				// This checks one UTF-16 unit at a time, and XmlConvert.IsXmlChar rejects
				// surrogate halves. Characters outside the Basic Multilingual Plane, such as most
				// emoji, are therefore dropped.
				if (XmlConvert.IsXmlChar(character))
				{
					validText.Append(character);
				}
			}
			return validText.ToString();
		}

		/// <summary>
		/// Parses a numeric string into a defined enum value.
		/// </summary>
		/// <typeparam name="T">The enum type.</typeparam>
		/// <param name="value">The numeric value as string.</param>
		/// <param name="result">The parsed enum value.</param>
		/// <returns></returns>
		public static bool TryParseEnum<T>(string value, out T result) where T : struct
		{
			if (string.IsNullOrEmpty(value))
			{
				result = default(T);
				return false;
			}

			int intValue;
			if (!Int32.TryParse(value, out intValue))
			{
				result = default(T);
				return false;
			}

			Type enumType = typeof(T);
			// Only numeric text is accepted, so enum names are rejected. IsDefined receives an
			// int, so T needs an int underlying type. A flags combination that is not itself a
			// defined member returns false.
			if (!Enum.IsDefined(enumType, intValue))
			{
				result = default(T);
				return false;
			}

			result = (T)Enum.Parse(enumType, value);
			return true;
		}

		#region GlobalHelpers

		private static List<string> xssAttackList = new List<string>() { "<script>", "<", ">", 
            "&lt;", "&gt;", "document.cookie", "javascript:"};

		/// <summary>
		/// Cleans the invalid file name characters.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static string RemoveInvalidFileNameCharacters(this string value)
		{
			// The value is trimmed and then every invalid file name character is removed. Example:
			// on Windows "a?b.txt" becomes "ab.txt".
			return String.Join(String.Empty, value.Trim().Split(Path.GetInvalidFileNameChars()));
		}

		/// <summary>
		/// Gets the available file name.
		/// </summary>
		/// <param name="Extension">Extension.</param>
		/// <param name="FileName">Name of the file.</param>
		/// <param name="FullPath">The full path.</param>
		/// <returns></returns>
		public static string GetAvailableFileName(string FullPath, string FileName, string Extension)
		{
			int CopyIndex = 1;

			// FullPath is concatenated directly, so it must end with a separator, and Extension
			// must carry its own dot. Candidates are tried in order: "name.ext", "name1.ext",
			// "name2.ext" and so on.
			string AvailableFileName = FileName + Extension;

			//if the file exists, iterate until we find a filename that does not exist.
			while (File.Exists(FullPath + AvailableFileName))
			{
				AvailableFileName = FileName + CopyIndex.ToString() + Extension;
				CopyIndex++;
			}
			return AvailableFileName;
		}

		public static string CompressEmptySpace(string inputString)
		{
			// Any run of whitespace, line breaks included, becomes a single space. Example: "a
			// \r\n\tb" becomes "a b".
			Regex regex = new Regex("(\\s)+", RegexOptions.None);
			inputString = regex.Replace(inputString, " ");
			return inputString;
		}

		/// <summary>
		/// CaseInsensitive String:Contains Extension.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="value">The value.</param>
		/// <param name="comp">The comp.</param>
		/// <returns></returns>
		public static bool Contains(this string source, string value, StringComparison comp)
		{
			return source.IndexOf(value, comp) != -1;
		}

		/// <summary>
		/// Cleans the CSS name of the class.
		/// </summary>
		/// <param name="Value">The value.</param>
		/// <returns></returns>
		public static string CleanCssClassName(this string Value)
		{
			// Without IgnoreCase, uppercase letters are replaced by spaces as well.
			return System.Text.RegularExpressions.Regex.Replace(Value, @"[^a-z0-9-\s]", " ");
		}

		/// <summary>
		/// Converts the string variant of a number into an Int that can be used in a post PrimaryKey and ForeignKeyIDs with a valid range of 1 to Int32.MaxValue. Returns false for results outside of that range
		/// </summary>
		/// <param name="Number">a string variant of an integer</param>
		/// <param name="Result">Out Int value</param>
		/// <returns>Returns false for results outside the range 1 to Int32.MaxValue</returns>
		public static bool ConvertToIntSql(string Number, out int Result)
		{
			if (Int32.TryParse(Number, out Result))
			{
				// A parse failure leaves Result at 0 as well, so callers can rely on 0 whenever
				// this returns false.
				if (Result < 1 || Result > Int32.MaxValue)
				{
					Result = 0;
					return false;
				}
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Converts the string variant of a number into an Int that can be used in a post with a valid range of Int32.MinValue to Int32.MaxValue. Returns false for results outside of that range
		/// </summary>
		/// <param name="Number">a string variant of an integer</param>
		/// <param name="Result">Out Int value</param>
		/// <returns>Returns false for results outside the range Int32.MinValue to Int32.MaxValue</returns>
		public static bool TryParseIntSql(this string number, out int result)
		{
			if (Int32.TryParse(number, out result))
			{
				if (result < Int32.MinValue || result > Int32.MaxValue)
				{
					result = 0;
					return false;
				}
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// TryParseIntSql(this string number, out int result)
		/// </summary>
		/// <param name="number"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public static bool TryParseIntPrimaryKeySql(this string number, out int result)
		{
			if (Int32.TryParse(number, out result))
			{
				if (result < 1 || result > Int32.MaxValue)
				{
					result = 0;
					return false;
				}
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Checks the int PK SQL.
		/// </summary>
		/// <param name="Number">The number.</param>
		/// <param name="Result">The result.</param>
		/// <returns></returns>
		public static bool CheckIntPKSql(int Number, out int Result)
		{
			if (Number < 1 || Number > Int32.MaxValue)
			{
				Result = 0;
				return false;
			}
			Result = Number;
			return true;
		}

		/// <summary>
		/// These are the limits for GetSearchConditionPhrase: the total escaped text of all terms,
		/// and each single term.
		/// </summary>
		public static int spSearchTermLength = 2048;
		public static int columnTextLength = 200;
		public static bool CheckSearchTermLenght(string term)
		{
			// The escaped length must be strictly below columnTextLength. Escaping can lengthen a
			// term, so "'" counts as two characters here.
			return StringHelpers.SqlSearchTermEscape(term).Length < StringHelpers.columnTextLength;
		}

		/// <summary>
		/// SQLs the search term escape.
		/// </summary>
		/// <param name="term">The term.</param>
		/// <returns></returns>
		public static string SqlSearchTermEscape(string term)
		{
			// "'" is doubled; "<" and ">" get a leading double quote, and "/" is wrapped in double
			// quotes. Example: "a/b's" becomes `a"/"b''s`.
			return term.Replace("<", "\"<")
						.Replace("'", "''")
						.Replace(">", "\">")
						.Replace("/", "\"/\"");
		}

		/// <summary>
		/// Gets the search condition phrase.
		/// </summary>
		/// <param name="SearchTerm">The search term. Please ensure not null or whitespace</param>
		/// <returns></returns>
		public static List<string> GetSearchConditionPhrase(string SearchTerm)
		{
			List<string> ListContainsText = new List<string>();
			string ContainsText = string.Empty;

			#region Pharse
			string RemovePhrase;
			// Quoted phrases are taken out first, and the rest is split on spaces below. A quote
			// without a partner is simply deleted. Example: `"red car" blue red` gives ["red car",
			// "blue", "red"].
			while (SearchTerm.Contains("\""))
			{
				RemovePhrase = SearchTerm.Substring(SearchTerm.IndexOf("\"") + 1);
				if (RemovePhrase.Contains("\""))
				{
					RemovePhrase = RemovePhrase.Substring(0, RemovePhrase.IndexOf("\""));
					// Replace removes every copy of the same quoted phrase, so a repeated phrase
					// is handled once.
					SearchTerm = SearchTerm.Replace("\"" + RemovePhrase + "\"", "");

					RemovePhrase = RemovePhrase.Trim();

					if (!string.IsNullOrEmpty(RemovePhrase) && !ListContainsText.Contains(RemovePhrase)
						&& CheckSearchTermLenght(RemovePhrase))
					{
						ContainsText += " " + StringHelpers.SqlSearchTermEscape(RemovePhrase);
						// The term whose escaped text pushes the total past spSearchTermLength is
						// not added, and the loop stops.
						if (ContainsText.Length > StringHelpers.spSearchTermLength)
							break;
						ListContainsText.Add(RemovePhrase);
					}
				}
				else
				{
					SearchTerm = SearchTerm.Replace("\"", "");
				}
			}
			#endregion

			#region others            
			string[] arraySearchTerm = SearchTerm.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			if (arraySearchTerm.Length > 0)
			{
				// Once the phrase pass has already exceeded the limit, no single words are added.
				if (ContainsText.Length < StringHelpers.spSearchTermLength)
				{

					string temp;
					foreach (string term in arraySearchTerm)
					{
						temp = term.Trim();
						if (!string.IsNullOrEmpty(temp) && !ListContainsText.Contains(temp)
							&& CheckSearchTermLenght(temp))
						{
							ContainsText += " " + StringHelpers.SqlSearchTermEscape(term);
							if (ContainsText.Length > StringHelpers.spSearchTermLength)
								break;

							ListContainsText.Add(temp);
						}
					}
				}
			}
			#endregion

			return ListContainsText;
		}

		/// <summary>
		/// Exact Phrase With multiple words
		/// </summary>
		/// <param name="searchTerm"></param>
		/// <returns></returns>
		public static string GetSearchQuotationConditionPhrase(string searchTerm)
		{
			// Input containing any double quote is left to the phrase parsing, and this returns
			// empty. At least two words are required.
			if (searchTerm.Contains('"'))
				return string.Empty;
			if (searchTerm.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Count() > 1)
			{
				if (searchTerm.Length > StringHelpers.columnTextLength)
					searchTerm = searchTerm.Substring(0, StringHelpers.columnTextLength);

				if (CheckSearchTermLenght(searchTerm))
					return searchTerm.Trim();
			}
			return string.Empty;
		}

		public static int CountSubstring(this string text, string value)
		{
			int s = 0;
			int i = text.IndexOf(value);
			while (i != -1)
			{
				// Matches do not overlap. Example: "aaaa" with "aa" counts 2.
				i = text.IndexOf(value, i + value.Length);
				s++;
			}
			return s;
		}

		public static string Test_ReplaceNewLineWithParagraph()
		{
			string[] tests = new string[]
			{
				"",
				"aaa",
				"<p>1</p>",
				"<p>1</p>" + System.Environment.NewLine,
				System.Environment.NewLine + "<p>1</p>",
				System.Environment.NewLine + "<p>1</p>" + System.Environment.NewLine,
				System.Environment.NewLine + System.Environment.NewLine + "<p>1</p>" + System.Environment.NewLine + System.Environment.NewLine,
				System.Environment.NewLine + "<p>1</p>" + System.Environment.NewLine + "<p>2</p>" + System.Environment.NewLine,
				System.Environment.NewLine + "<p>1</p>" + System.Environment.NewLine + System.Environment.NewLine + "<p>1</p>" + System.Environment.NewLine + "<p>2</p>" + System.Environment.NewLine,
			};

			StringBuilder testResult = new StringBuilder();

			foreach (string test in tests)
			{
				// Inputs are encoded first and the results decoded, matching the encoded tags the
				// conversion works with. The results are concatenated for inspection and nothing
				// is asserted.
				testResult.Append(HttpUtility.HtmlDecode(ReplaceNewLineWithParagraph(HttpUtility.HtmlEncode(test))));
			}

			return testResult.ToString();
		}

		public static string Test_ReplaceParagraphWithNewLine()
		{
			string[] tests = new string[]
			{
				"",
				"aaa",
				"<p>1</p>",
				"<p>a</p>"+System.Environment.NewLine+"<p>b</p>"+System.Environment.NewLine+"<p>c</p>",
				System.Environment.NewLine + "aaa"+System.Environment.NewLine,
				System.Environment.NewLine + System.Environment.NewLine + "aaa" + System.Environment.NewLine + System.Environment.NewLine,
				"aaa" + System.Environment.NewLine + System.Environment.NewLine+"bbb"+ System.Environment.NewLine + System.Environment.NewLine + "ccc" + System.Environment.NewLine + System.Environment.NewLine,
				"aaa" + "<p>bbbb</p><p>ccc</p>",
				"<p>bbbb</p><p>ccc</p>" + "ddddd",
				"aaa" + "<p>bbbb</p><p>ccc</p>"+"ddddd"
			};

			StringBuilder testResult = new StringBuilder();
			foreach (string test in tests)
			{
				testResult.Append(HttpUtility.HtmlDecode(ReplaceParagraphWithNewLine(HttpUtility.HtmlEncode(test))));
			}

			return testResult.ToString();
		}

		/// <summary>
		/// Changes the new line r n p tags.
		///   Use to change a paragraph split field line input. ie. Life with the \r\n\r\n Dogs
		///   To a paragraph field ie. <p>Life with the</p><br><p>Dogs</p>. Returns empty on empty or null input.
		/// </summary>
		/// <param name="Text">The text.</param>
		/// <returns>Return a string with <p> tags instead of new lines</returns>
		public static string ReplaceNewLineWithParagraph(string Text)
		{
			Text = Text.Trim();
			if (string.IsNullOrEmpty(Text))
				return string.Empty;

			int iLineBreakIndex = Text.IndexOf(System.Environment.NewLine); //uses \r\n
			// The tags are HTML-encoded ("&lt;p&gt;"). Input and output are both expected to be
			// HTML-encoded text, which is how the Test_ methods call this.
			string encPTagStart = HttpUtility.HtmlEncode("<p>");
			string encPTagEnd = HttpUtility.HtmlEncode("</p>");

			if (iLineBreakIndex != -1) // escape not required
			{
				int iStart = 0;
				System.Text.StringBuilder sbReplacedPara = new System.Text.StringBuilder();
				while (iLineBreakIndex != -1)
				{
					// Each segment between line breaks is trimmed, and empty ones are dropped.
					// Blank lines therefore never produce empty paragraphs. Example: "a\r\n\r\nb"
					// becomes encoded "<p>a</p><p>b</p>".
					string mData = Text.Substring(iStart, iLineBreakIndex - iStart).Trim();
					if (!string.IsNullOrEmpty(mData))
					{
						sbReplacedPara.Append(encPTagStart + mData + encPTagEnd);
					}

					iStart = iLineBreakIndex + System.Environment.NewLine.Length;

					int iLineBreaks = Text.IndexOf(System.Environment.NewLine, iStart);
					if (iLineBreaks == -1) // escape not required
					{
						iLineBreakIndex = -1;

						string mLastData = Text.Substring(iStart).Trim();
						if (!string.IsNullOrEmpty(mLastData))
						{
							sbReplacedPara.Append(encPTagStart + mLastData + encPTagEnd);
						}
					}
					else
					{
						iLineBreakIndex = iLineBreaks;
					}
				}
				return sbReplacedPara.ToString();
			}
			// Text with no line break becomes a single paragraph.
			return encPTagStart + Text + encPTagEnd;
		}

		/// <summary>
		/// Changes the p tags to new line r n.  Use to change a paragraph split rich text to a paragraph split text input field.
		/// </summary>
		/// <param name="Text">The text.</param>
		/// <returns></returns>
		public static string ReplaceParagraphWithNewLine(string Text)
		{
			Text = Text.Trim();
			if (string.IsNullOrEmpty(Text))
				return string.Empty;

			string encPTagStart = HttpUtility.HtmlEncode("<p>");
			// This searches for the encoded tag, so the input must be HTML-encoded. Text without
			// an encoded <p> is returned trimmed but otherwise unchanged.
			int iStartTagIndex = Text.IndexOf(encPTagStart);

			if (iStartTagIndex != -1) // escape not required
			{
				string encPTagEnd = HttpUtility.HtmlEncode("</p>");
				System.Text.StringBuilder sbReplacedPara = new System.Text.StringBuilder();

				if (iStartTagIndex != 0)
				{
					// Text before the first paragraph is kept on its own line.
					sbReplacedPara.Append(Text.Substring(0, iStartTagIndex) + System.Environment.NewLine);
				}

				while (iStartTagIndex != -1)
				{
					int iEndTagIndex = Text.IndexOf(encPTagEnd, iStartTagIndex + encPTagStart.Length);
					if (iEndTagIndex != -1) // escape not required
					{
						sbReplacedPara.Append(Text.Substring(iStartTagIndex + encPTagStart.Length, iEndTagIndex - (iStartTagIndex + encPTagStart.Length)) + System.Environment.NewLine);
						iStartTagIndex = Text.IndexOf(encPTagStart, iEndTagIndex + encPTagEnd.Length);
						// <p>string</p>|| || <p>string</p>||end 
						if (iStartTagIndex == -1)
						{
							// <p>string</p>||end
							string mLastData = Text.Substring(iEndTagIndex + encPTagEnd.Length);
							if (!string.IsNullOrEmpty(mLastData))
							{
								sbReplacedPara.Append(mLastData);
							}
						}
						else
						{
							// <p>string</p>||<p>string</p>||<p>string
							if (iEndTagIndex + encPTagEnd.Length != iStartTagIndex)
							{
								//if there exists char between two p tag then append them back
								string mCharBetweenTwoParaTag = Text.Substring(iEndTagIndex + encPTagEnd.Length, iStartTagIndex - (iEndTagIndex + encPTagEnd.Length));
								if (!string.IsNullOrEmpty(mCharBetweenTwoParaTag))
								{
									sbReplacedPara.Append(mCharBetweenTwoParaTag + System.Environment.NewLine);
								}
							}
						}
					}
					else
					{
						//<p>string||</p> missing
						string mRemainder = Text.Substring(iStartTagIndex);
						if (!string.IsNullOrEmpty(mRemainder))
						{
							sbReplacedPara.Append(mRemainder);
						}
						iStartTagIndex = -1;
					}
				}
				// The final Trim drops the line break that follows the last paragraph.
				return sbReplacedPara.ToString().Trim();
			}
			else
			{
				return Text;
			}
		}

		/// <summary>
		/// Converts a List of ints to a delimited string.
		/// </summary>
		/// <param name="intList">List of ints</param>
		/// <param name="charDelimiter">Delimiter to seperate values e.g ';'</param>
		/// <returns>Returns a string split by delimiter</returns>
		public static string ToString(this List<int> intList, char charDelimiter)
		{
			if (IsNullOrEmpty(intList))
				return null;

			string strResult = string.Empty;

			foreach (int intValue in intList)
			{
				strResult += intValue.ToString() + charDelimiter;
			}

			// This drops the trailing delimiter. Example: [1, 2] with ';' gives "1;2". A null or
			// empty list gives null.
			strResult = strResult.Remove(strResult.Length - 1, 1);
			return strResult;
		}
		/// <summary>
		/// Converts a List of string to a delimited string.
		/// </summary>
		/// <param name="stringList">List of string</param>
		/// <param name="charDelimiter">Delimiter to seperate values e.g ';'</param>
		/// <returns> returns null if the list is null or empty </returns>
		public static string ToString(this List<string> stringList, char charDelimiter)
		{
			if (IsNullOrEmpty(stringList))
				return null;

			string strResult = string.Empty;

			foreach (string strValue in stringList)
			{
				strResult += strValue + charDelimiter;
			}

			strResult = strResult.Remove(strResult.Length - 1, 1);
			return strResult;
		}

		/// <summary>
		/// Determines whether the specified List is null or empty.
		/// </summary>
		/// <param name="intList">The int list.</param>
		/// <returns>
		///     <c>true</c> if the specified int list is null or empty; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNullOrEmpty(this List<int> intList)
		{
			if (intList == null)
				return true;

			if (intList.Count == 0)
				return true;

			return false;
		}
		/// <summary>
		/// Determines whether the specified list is null or empty.
		/// </summary>
		/// <param name="stringList">The string list.</param>
		/// <returns>
		///     <c>true</c> if the specified string list is null or empty; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNullOrEmpty(this List<string> stringList)
		{
			if (stringList == null)
				return true;

			if (stringList.Count == 0)
				return true;

			return false;
		}

		/// <summary>
		/// Converts a delimited string to a List of ints.
		/// </summary>
		/// <param name="strList">Delimited string containing ints</param>
		/// <param name="charDelimiter">Delimiter to split string e.g ';'</param>
		/// <returns>Returns a List of ints</returns>
		public static List<int> ToList(this string strList, char charDelimiter)
		{
			List<int> intList = new List<int>();

			if (string.IsNullOrEmpty(strList))
				return intList;

			string[] stringSplit = strList.Split(charDelimiter.ToString().ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			int id;
			foreach (string value in stringSplit)
			{
				// Unparseable entries are skipped and duplicates are kept once, in first-seen
				// order. Example: "3;x;3;5" gives [3, 5].
				if (Int32.TryParse(value, out id) && !intList.Contains(id))
					intList.Add(id);
			}

			return intList;
		}
		/// <summary>
		/// Converts a delimited string to a List of strings.
		/// </summary>
		/// <param name="strList">Delimited string containing strings</param>
		/// <param name="charDelimiter">Delimiter to split string e.g ';'</param>
		/// <returns>Returns a List of strings</returns>
		public static List<string> ToStringList(this string strList, char charDelimiter)
		{
			List<string> stringList = new List<string>();

			if (string.IsNullOrEmpty(strList))
				return stringList;

			string[] stringSplit = strList.Split(charDelimiter.ToString().ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			foreach (string value in stringSplit)
			{
				// Entries are trimmed before the duplicate check, so " a" and "a" count as the
				// same entry.
				if (!stringList.Contains(value.Trim()))
					stringList.Add(value.Trim());
			}

			return stringList;
		}

		/// <summary>
		/// Replaces the characters.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="diReplaceCharacters">The di replace characters.</param>
		/// <returns></returns>
		public static string ReplaceCharacters(this string value, Dictionary<string, string> diReplaceCharacters)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			// Replacements run in dictionary order, so later keys see the output of earlier ones.
			foreach (KeyValuePair<string, string> kvpReplaceCharacter in diReplaceCharacters)
			{
				if (value.Contains(kvpReplaceCharacter.Key))
				{
					value = value.Replace(kvpReplaceCharacter.Key, kvpReplaceCharacter.Value);
				}
			}

			return value;
		}

		/// <summary>
		/// Gets the distinct int.
		/// </summary>
		/// <param name="values">The values.</param>
		/// <returns></returns>
		public static string GetDistinctInt(this string[] values)
		{
			if (values.Length == 0)
			{
				return string.Empty;
			}

			List<int> intValues = new List<int>();
			string result = string.Empty;
			int outInt;
			foreach (string value in values)
			{
				// TryParse accepts surrounding whitespace and leading zeros, so "07" and "7" count
				// as one value. The text of the first one is kept. Example: {"07", "7", "x", "3"}
				// gives "07,3".
				if (Int32.TryParse(value, out outInt))
				{
					if (!intValues.Contains(outInt))
					{
						intValues.Add(outInt);
						result += value + ",";
					}
				}
			}

			if (result.Length > 0)
			{
				result = result.Remove(result.Length - 1, 1);
			}

			return result;
		}

		/// <summary>
		/// Gets the value between via colon. String do not contains any colon.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="fromText">From text.</param>
		/// <returns></returns>
		public static string GetValueBetweenColon(this string text, string fromText)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}

			// The value ends at the next ":" or, only when no ":" follows anywhere, at the next
			// "]". Example: "[NDrive:Gallery:1:Dir:File.jpg]" with fromText "Gallery:" gives "1".
			int i = text.IndexOf(fromText);
			if (i != -1)
			{
				int j = text.IndexOf(":", i + fromText.Length);
				if (j != -1)
				{
					return text.Substring(i + fromText.Length, j - (i + fromText.Length));
				}
				else
				{
					j = text.IndexOf("]", i + fromText.Length); //[NDrive:Gallery:1:MyDirectory:MyFile.jpg]
					if (j != -1)
					{
						return text.Substring(i + fromText.Length, j - (i + fromText.Length));
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets the valid token.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="prefixToken">The prefix token.</param>
		/// <param name="token">The token.</param>
		/// <returns></returns>
		public static bool GetValidToken(this string text, string prefixToken, out string token)
		{
			if (string.IsNullOrEmpty(text))
			{
				token = string.Empty;
				return false;
			}

			int i = text.IndexOf(prefixToken);
			if (i != -1)
			{
				int j = text.IndexOf("]", i + prefixToken.Length);
				if (j != -1)
				{
					// The token includes the prefix and the closing "]".
					token = text.Substring(i, j - i + 1);
					return true;
				}
				else
				{
					token = string.Empty;
					return false;
				}
			}
			token = string.Empty;
			return false;
		}

		/// <summary>
		/// Determines if string contains potential XSS attack string. 
		/// </summary>
		/// <param name="stringToTest"></param>
		/// <returns>Returns true if string contains XSS attack substring</returns>
		public static bool IsXSSAttack(this string stringToTest)
		{
			// The input is lowercased so that "JavaScript:" also matches. Any single "<" or ">" on
			// its own is enough to return true.
			return xssAttackList.Any(s => stringToTest.ToLowerInvariant().Contains(s));
		}

		/// <summary>
		/// Ensures an passes in value no matter what is not empty or null, by casting strings to DBnull.value if empty.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static object ValueOrDBnull(this string value)
		{
			// An empty string maps to DBNull too, not only null.
			if (string.IsNullOrEmpty(value))
				return System.DBNull.Value;

			return value;
		}

		/// <summary>
		/// Ensures an passes in value no matter what is not empty or null, by casting the value to DBnull.value if empty.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static object ValueOrDBnull(this int? value)
		{
			if (value.HasValue)
				return value.Value;

			return System.DBNull.Value;
		}

		/// <summary>
		/// Determines whether the specified string can be parsed as an integer.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		///     <c>true</c> if the specified value is a valid integer; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsValidInteger(this string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;
			int reval = 0;

			return Int32.TryParse(value, out reval);

		}

		/// <summary>
		/// Determines whether the string represents an integer that is not less then 1 or greater then Int.MaxValue.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		///     <c>true</c> if the specified value is valid foreign key; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsValidSqlPrimaryKey(this string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;
			int parsedId;
			return StringHelpers.TryParseIntPrimaryKeySql(value, out parsedId);
		}

		/// <summary>
		/// Determines whether the string has quotation marks (") at beginning and ending.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>
		///     <c>true</c> if the specified string has quotation marks; otherwise, <c>false</c>.
		/// </returns>
		public static bool HasQuotationMarks(this string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;
			return text.StartsWith("\"") && text.EndsWith("\"");
		}

		/// <summary>
		/// Removes the quotation marks.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="result">The result.</param>
		/// <returns></returns>
		public static bool RemoveQuotationMarks(this string text, out string result)
		{
			if (HasQuotationMarks(text))
			{
				result = text.Substring(1, text.Length - 2);
				return true;
			}
			else
			{
				result = null;
				return false;
			}
		}

		/// <summary>
		/// Removes the quotation marks.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns></returns>
		public static string RemoveQuotationMarks(this string text)
		{
			if (HasQuotationMarks(text))
			{
				return text.Substring(1, text.Length - 2);
			}
			else
			{
				return text;
			}
		}


		/// <summary>
		/// Removes the HTML.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns></returns>
		public static string GetSearchableText(this string text)
		{
			if (string.IsNullOrEmpty(text))
				return string.Empty;
			// Tags are removed and the text trimmed before entities become spaces. Example:
			// "<b>a&amp;b</b>" gives "a b".
			return Regex.Replace(Regex.Replace(text, "<.*?>", string.Empty).Trim(), "&.*?;", " ");
		}

		/// <summary>
		/// Encodes the HTML.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns></returns>
		public static string EncodeHtml(string text)
		{
			try
			{
				text = HttpUtility.HtmlEncode(text);
			}
			catch (Exception)
			{
				text = text.Replace("<", "&lt;");
			}
			return text;
		}

		#endregion
	}
}
