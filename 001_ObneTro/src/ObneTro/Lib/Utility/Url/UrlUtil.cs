namespace ObneTro.Lib.Utility.Url
{
	using UnityEngine;

	using System.Text.RegularExpressions;
	using System.Collections.Generic;
	using System;


	public static class UrlUtil
	{


		/// <summary>
		/// Returns a dictionary containing all Url paramaters for the given keys.
		/// </summary>
		/// <param name="url">Url string</param>
		/// <param name="keys">Parameter keys</param>
		/// <returns>Dictionary of key Parameters and matching values</returns>
		public static Dictionary<string, string> GetParameter(string url, List<string> keys)
		{
			Dictionary<string, string> parameters = GetParameter(url);
			Dictionary<string, string> finalParams = new Dictionary<string, string>(parameters);

			// Walks the original and removes from the copy, because a Dictionary cannot change
			// while it is enumerated.
			foreach (string parameterKey in parameters.Keys)
			{
				if (!keys.Contains(parameterKey))
				{
					finalParams.Remove(parameterKey);
				}
			}
			return finalParams;
		}

		/// <summary>
		/// Returns a dictionary containing all Url paramaters.
		/// </summary>
		/// <param name="url">Url string</param>
		/// <returns>Dictionary of key Parameters and matching values</returns>
		public static Dictionary<string, string> GetParameter(string url)
		{
			// Takes name=value pairs after '?' or '&'; a value ends at '&', '=' or '#', and a name
			// without '=' is skipped. Example: "x?a=1&b=%20&c" gives a = "1" and b = " ".
			MatchCollection matches = Regex.Matches(url, @"[\?&](([^&=]+)=([^&=#]*))",
					RegexOptions.Compiled);

			Dictionary<string, string> paramaters = new Dictionary<string, string>(matches.Count);

			foreach (Match m in matches)
			{
				// A repeated name keeps its last value.
				paramaters[Uri.UnescapeDataString(m.Groups[2].Value)] =
				   Uri.UnescapeDataString(m.Groups[3].Value);
			}
			return paramaters;
		}



		

		/// <summary>
		/// Returns the value of an url parameter specified by key
		/// </summary>
		/// <param name="url">Url as string</param>
		/// <param name="key">Name of the url paramter</param>
		/// <returns>The url parameter value</returns>
		public static string GetParameterValue(string url, string key)
		{
			// Missing key gives null; "a=" gives "".
			Dictionary<string, string> parameter = GetParameter(url);
			if (parameter.ContainsKey(key))
			{
				return parameter[key];
			}
			return null;
		}

		public static System.Boolean IsValidUrl(string url, UriKind uriKind)
		{
			Uri result;
			return Uri.TryCreate(url, uriKind, out result);
		}
	}
}
