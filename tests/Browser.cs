/*
 * Each instance holds one HttpClient with its own cookie container, so a session begun by LogIn
 * carries over to later Get and Post calls. Post rebuilds a page's form from the hidden inputs in
 * the HTML of an earlier response, then appends the given fields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace NetUFO.Tests
{
	/// <summary>
	/// Opens the site's pages and posts their forms as a browser does, with the page's hidden
	/// fields (view state, event validation) and the cookies of the session.
	/// </summary>
	public class Browser
	{
		public static readonly string SITE = Environment.GetEnvironmentVariable("NETUFO_URL") ?? "http://127.0.0.1:8080/";

		private readonly HttpClient m_client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

		public string Get(string strUrl)
		{
			return Read(m_client.GetAsync(SITE + strUrl).Result);
		}

		public string Post(string strUrl, string strPage, params string[] aFields)
		{
			List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
			// The pattern matches only inputs whose attributes come in the order type, name, id,
			// value with double quotes; hidden inputs written another way are not posted.
			foreach(Match m in Regex.Matches(strPage, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				form.Add(new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value));
			// aFields holds name and value pairs in turn, so its length must be even.
			for(int i = 0; i < aFields.Length; i += 2)
				form.Add(new KeyValuePair<string, string>(aFields[i], aFields[i + 1]));
			return Read(m_client.PostAsync(SITE + strUrl, new FormUrlEncodedContent(form)).Result);
		}

		public string LogIn(string strCodeName, string strPassword)
		{
			return Post("login.aspx", Get("login.aspx"), "txtAgentCodeName", strCodeName, "txtPassword", strPassword, "btnSubmit", "Login");
		}

		private static string Read(HttpResponseMessage response)
		{
			return WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
		}
	}
}
