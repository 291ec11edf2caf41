// Stand-in for OAuth.OAuthBase: OAuth 1.0 request signing with HMAC-SHA1 (RFC 5849).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace OAuth
{
	public class OAuthBase
	{
		/// <summary>Seconds since 1970-01-01 UTC.</summary>
		public virtual string GenerateTimeStamp()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>A fresh random value, hex digits only so it needs no escaping in a header.</summary>
		public virtual string GenerateNonce()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
		}

		/// <summary>
		/// Signs a request: the parameters are the URL's query parameters plus oauth_consumer_key,
		/// oauth_nonce, oauth_signature_method (HMAC-SHA1), oauth_timestamp, oauth_version (1.0)
		/// and oauth_token when token is not empty. Returns the base64 signature; normalizedUrl is
		/// scheme://host[:port]/path and normalizedRequestParameters the sorted, encoded parameters.
		/// </summary>
		public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret,
			string httpMethod, string timeStamp, string nonce, out string normalizedUrl, out string normalizedRequestParameters)
		{
			List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
			string query = url.Query;
			if (query.StartsWith("?"))
				query = query.Substring(1);
			foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				parameters.Add(new KeyValuePair<string, string>(FormDecode(name), FormDecode(value)));
			}
			parameters.Add(new KeyValuePair<string, string>("oauth_consumer_key", consumerKey));
			parameters.Add(new KeyValuePair<string, string>("oauth_nonce", nonce));
			parameters.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
			parameters.Add(new KeyValuePair<string, string>("oauth_timestamp", timeStamp));
			parameters.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));
			if (!string.IsNullOrEmpty(token))
				parameters.Add(new KeyValuePair<string, string>("oauth_token", token));

			// Sorted by encoded name, then encoded value, by byte order.
			List<KeyValuePair<string, string>> encoded = parameters.ConvertAll(p => new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value)));
			encoded.Sort((a, b) =>
			{
				int byName = string.CompareOrdinal(a.Key, b.Key);
				return byName != 0 ? byName : string.CompareOrdinal(a.Value, b.Value);
			});
			StringBuilder paramText = new StringBuilder();
			foreach (KeyValuePair<string, string> p in encoded)
			{
				if (paramText.Length > 0)
					paramText.Append('&');
				paramText.Append(p.Key).Append('=').Append(p.Value);
			}
			normalizedRequestParameters = paramText.ToString();

			string scheme = url.Scheme.ToLowerInvariant();
			string host = url.Host.ToLowerInvariant();
			bool defaultPort = (scheme == "http" && url.Port == 80) || (scheme == "https" && url.Port == 443);
			normalizedUrl = scheme + "://" + host + (defaultPort ? string.Empty : ":" + url.Port) + url.AbsolutePath;

			string baseString = httpMethod.ToUpperInvariant() + "&" + Encode(normalizedUrl) + "&" + Encode(normalizedRequestParameters);
			string key = Encode(consumerSecret) + "&" + Encode(tokenSecret);
			using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
		}

		/// <summary>RFC 3986 percent-encoding of the UTF-8 bytes: only A-Z a-z 0-9 - . _ ~ stay as they are.</summary>
		private static string Encode(string value)
		{
			if (string.IsNullOrEmpty(value))
				return string.Empty;
			StringBuilder result = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(value))
			{
				char c = (char)b;
				if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
					result.Append(c);
				else
					result.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
			}
			return result.ToString();
		}

		private static string FormDecode(string value)
		{
			return Uri.UnescapeDataString(value.Replace('+', ' '));
		}
	}
}
