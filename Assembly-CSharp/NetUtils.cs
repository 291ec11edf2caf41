/*
 * Static helpers for the local web server and for outgoing HTTP: query and URL parsing, size
 * formatting, an in-place RC4 cipher with Base64 wrappers, and layered request builders.
 * JSONRequest and FormRequest build a body and add Content-Type. RESTRequest adds Accept and
 * parses the reply, and TextRequest adds Content-Length and calls Http.Request. Every header goes
 * through AddHeader, so the head passed in must already end with the blank line. RESTRequest then
 * reads the reply from that same Http object's headers and responseData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Text;
using System.Security.Cryptography.X509Certificates;

using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Net.Security;
using System.Net.Sockets;

public static class NetUtils {

    //define:webserver
    public const int CHUNKSIZE = 65536; //have to pick these here, too

    /// <summary>
    /// MultipartBuilder.Write sends part bodies in chunks of this size, while the text helpers pass
    /// CHUNKSIZE.
    /// </summary>
    public const int LUMPSIZE = 16384;

    public static bool STATUSCODES_ONLY = false;

    //define:multiplayer
    public static string LocalIPAddress() {
        // The all-zero address maps to null, which WebServer.StartServer treats as having no
        // network.
        string ip = Network.player.ipAddress;
        if (ip == "0.0.0.0") {
            return null;
        }
        return ip;
    }
    //enddefinition:multiplayer

    public static Dictionary<string, string> ParseURLParameters(string paramString) {
        //trim off any leading ?x=
        string[] pp = paramString.Split(new char[] { '?' });
        // Only the text after a single '?' is kept, so "p?a=1" becomes "a=1". With no '?', or with
        // several, the string is used whole.
        paramString = (pp.Length == 2 ? pp[1] : paramString);

        Dictionary<string, string> dict = new Dictionary<string, string>();
        string[] strs = paramString.Split(new char[] { '&' });
        foreach (string param in strs) {
            // Values are not URL-decoded. A value holding '=' splits into three pieces and is
            // logged as malformed, and for a repeated key the first value wins.
            string[] keyValue = param.Split(new char[] { '=' });
            if (keyValue.Length != 2)
                Debug.Log("Malformed parameter: " + param);
            else if (dict.ContainsKey(keyValue[0]))
                Debug.Log("Multiple entries with key: " + keyValue[0]);
            else
                dict.Add(keyValue[0], keyValue[1]);
        }

        return dict;
    }


    /// <summary>
    /// RC4 stream cipher, applied in place to data.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="data"></param>
    public static void rc4(byte[] key, byte[] data) {

        Int32 x = 0;
        Int32 y = 0;
        byte[] box = new byte[256];
        int i;
        for (i = 0; i < 256; i++) {
            box[i] = (byte)i;
        }
        byte kt = 0;
        // Key schedule: each slot of the identity permutation is swapped with one picked by the
        // running sum of slot values and key bytes, cycling through the key. A zero-length key
        // divides by zero at key.Length.
        for (i = 0; i < 256; i++) {
            kt = key[i % key.Length];
            x = (x + (Int32)box[i] + kt) % 256;
            y = (Int32)box[i];
            box[i] = box[x];
            box[x] = (byte)y;
        }

        i = 0;
        x = 0;
        // Each data byte is XORed with the next keystream byte, so running rc4 again with the same
        // key restores the input. Empty data is left unchanged.
        for (Int32 z = 0; z < data.Length; z++) {
            i = (i + 1) % 256;
            x = (x + (Int32)box[i]) % 256;
            y = (Int32)box[i];
            box[i] = box[x];
            box[x] = (byte)y;
            kt = data[z];
            byte cipher = (byte)(kt ^ box[(box[i] + box[x]) % 256]);
            data[z] = cipher;
        }

    }


    //rc4Decrypt(rc4Encrypt(data))==data
    public static string rc4Encrypt(string key, string s) {
        // The cipher bytes are Base64-encoded so they can travel as text; rc4Decrypt undoes the
        // two steps in reverse order.
        byte[] buf = Encoding.UTF8.GetBytes(s);
        rc4(Encoding.UTF8.GetBytes(key), buf);
        return Convert.ToBase64String(buf);
    }

    public static string rc4Decrypt(string key, string s) {
        byte[] buf = Convert.FromBase64String(s);
        rc4(Encoding.UTF8.GetBytes(key), buf);
        return Encoding.UTF8.GetString(buf, 0, buf.Length);
    }

    /// <summary>
    /// Takes data and either encrypts or unencrypts it with rc4 using a generated key.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="on">data is encrypted if on is true</param>
    public static string Muddle(string data, bool on) {
        // The key is built from a fixed seed: seven rounds of seed*(seed+3) % Int32.MaxValue under
        // C#'s default unchecked arithmetic, with each result appended in decimal, minus sign
        // included. The key is the same on every call, so Muddle(Muddle(s, true), false) gives
        // back s.
        int seed = -1584232036;
        string key = string.Empty;
        for (int i = 0; i < 7; ++i) {
            seed = ((seed * (seed + 3))) % Int32.MaxValue;
            key += seed;
        }

        try {
            string muddled = on ? rc4Encrypt(key, data) : rc4Decrypt(key, data);
            return muddled;
        }
        catch (Exception e) {
            SimpleThreadPool.Log(e.ToString());
            return string.Empty;
        }
    }

    public static string FormatBytes(int bytes) {
        const int KILOBYTE = 1024;
        const int MEGABYTE = 1048576;
        const int GIGABYTE = 1073741824;

        // Uses 1024-based thresholds and one decimal in the current culture's N1 format. For
        // example, 1536 gives 1.5 KB and 3145728 gives 3.0 MB. Negative counts land in the KB
        // branch.
        if (bytes < MEGABYTE)
            return (bytes * 1.0f / KILOBYTE).ToString("N1") + " KB"; //below a megabyte, show in kB
        else if (bytes < GIGABYTE)
            return (bytes * 1.0f / MEGABYTE).ToString("N1") + " MB"; //below a gigabyte, show in MB
        else
            return (bytes * 1.0f / GIGABYTE).ToString("N1") + " GB";
    }

    //Accepts a certificate only when it passed validation without policy errors.
    public static bool IgnoreCerts(System.Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
        // The signature matches RemoteCertificateValidationCallback, so this method can serve as
        // an SslStream certificate validator.
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    public static string AddHeader(string head, string header) {
        // The header is inserted before the last two characters, so head must end in "\r\n\r\n".
        // For example, "GET / HTTP/1.1\r\n\r\n" with "Accept: x" becomes "GET /
        // HTTP/1.1\r\nAccept: x\r\n\r\n", and each later header follows the earlier ones. A head
        // shorter than two characters throws.
        return head.Insert(head.Length - 2, header + "\r\n");
    }

    public static string[] ParseURL(string url) {
        string[] parts = new string[3];

        // Returns scheme, host and path. The scheme is the text before the first "//", colon
        // included, or "http" when there is no "//".
        int n = url.IndexOf("//");
        if (n == -1) parts[0] = "http";
        else {
            parts[0] = url.Substring(0, n);
            url = url.Substring(n + 2);
        }

        n = url.IndexOf("/");
        if (n == -1) {
            parts[1] = url;
            parts[2] = "/";
        }
        else {
            parts[1] = url.Substring(0, n);
            parts[2] = "/" + url.Substring(n + 1).Trim();
        }

        return parts;
    }

    public static void SendTextMessage(Http http, string head, string body) {
        if (body != null) {
            // Content-Length counts UTF-8 bytes, so "é" adds 2. A null body is framed as length 0
            // with no data.
            byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
            http.SendMessage(AddHeader(head, "Content-Length: " + bodyBytes.Length), bodyBytes, NetUtils.CHUNKSIZE);
        }
        else http.SendMessage(AddHeader(head, "Content-Length: 0"), null, NetUtils.CHUNKSIZE);
    }

    /// <summary>
    /// Text the request.
    /// Returns null on failure.
    /// </summary>
    public static byte[] TextRequest(Http http, string head, string body, int maxLen) {
        if (body != null) {
            byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
            return http.Request(AddHeader(head, "Content-Length: " + bodyBytes.Length), bodyBytes, NetUtils.CHUNKSIZE, maxLen);
        }
        else return http.Request(AddHeader(head, "Content-Length: 0"), null, NetUtils.CHUNKSIZE, maxLen);
    }

    /// <summary>
    /// REST API request
    /// </summary>
    /// <returns>
    /// The parsed reply attributes, or null as an indication of an unrecoverable error.
    /// </returns>
    /// <param name='http'>Http object to use for the data transfer.</param>
    /// <param name='head'>The HTTP head to send.</param>
    /// <param name='body'>The body to send.</param>
    /// <param name='maxLen'>Max length.</param>
    public static Dictionary<string, object> RESTRequest(Http http, string head, string body, int maxLen) {
        return RESTRequest(http, head, body, maxLen, null);
    }

    public static Dictionary<string, object> RESTRequest(Http http, string head, int maxLen) {
        return RESTRequest(http, head, null, maxLen, null);
    }

    private static bool ParseJSON(string replyString, ref List<MiniJSON.Json.EntryInfo> kio, ref Dictionary<string, object> attribs) {
        if (kio != null)
            kio.Clear();
        attribs = new Dictionary<string, object>();

        // A top-level array is wrapped under the key "array", so "[1,2]" parses to a dictionary
        // holding the list. Leading whitespace defeats this check.
        if (replyString.StartsWith("["))
            replyString = "{ \"array\" : " + replyString + " }"; //must be an object not an array 

        try {
            // JSON that is not an object makes the as cast yield null, which the return below
            // reports as failure.
            attribs = MiniJSON.Json.Deserialize(replyString, kio) as Dictionary<string, object>;
        }
        catch (Exception e) {
            SimpleThreadPool.Log("Exception while parsing JSON: " + e);
            return false;
        }

        return (attribs != null);
    }

    private static bool ParseURLEncoded(string replyString, ref Dictionary<string, object> attribs) {
        attribs = new Dictionary<string, object>();

        // One pair without exactly one '=' fails the whole reply, so an empty reply fails too.
        // Repeated keys keep the last value, and values stay URL-encoded.
        string[] pairs = replyString.Split(new char[] { '&' });
        foreach (string pair in pairs) {
            string[] kvp = pair.Split(new char[] { '=' });
            if (kvp.Length == 2)
                attribs[kvp[0]] = kvp[1];
            else {
                SimpleThreadPool.Log("Malformed pair in URLEncoded attribute string: " + pair + ".");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// REST API request; JSON entry info is collected in kio if it is non-null.
    /// </summary>
    public static Dictionary<string, object> RESTRequest(Http http, string head, string body, int maxLen, List<MiniJSON.Json.EntryInfo> kio) {
        // Accept is inserted before TextRequest adds Content-Length. A null from TextRequest means
        // the request failed and is passed on as null.
        if (TextRequest(http, AddHeader(head, "Accept: application/x-www-form-urlencoded,application/json"), body, maxLen) != null) {
            string replyString;
            if (http.headers.ContainsKey("content-type") &&
                http.headers["content-type"].ToLower().IndexOf("charset=utf-8") != -1)
                replyString = Encoding.UTF8.GetString(http.responseData, 0, http.responseData.Length);
            else replyString = Encoding.UTF8.GetString(http.responseData, 0, http.responseData.Length);

            SimpleThreadPool.Log("raw response:\r\n" + replyString);

            Dictionary<string, object> replyAttrs = null;
            string replyType = string.Empty;

            // The parser is chosen by Content-Type prefix. With no header, JSON is tried and then
            // URL-encoded, and null is returned if both fail. Form or JSON types throw on a failed
            // parse, text/html yields null, and any other type throws.
            if (!http.headers.TryGetValue("content-type", out replyType)) {
                if (!ParseJSON(replyString, ref kio, ref replyAttrs)) {
                    if (!ParseURLEncoded(replyString, ref replyAttrs)) {
                        SimpleThreadPool.Log("Failed to parse reply (tried JSON and URL): " + replyString);
                        return null;
                    }
                }
            }
            else if (replyType.StartsWith("application/x-www-form-urlencoded")) {
                /* Parse form-encoded reply */
                if (!ParseURLEncoded(replyString, ref replyAttrs))
                    throw new Exception("Failed to parse URLEncoded reply: " + replyString);
            }
            else if (replyType.StartsWith("application/json") ||
                replyType.StartsWith("text/json")) {
                /* Parse JSON reply */
                if (!ParseJSON(replyString, ref kio, ref replyAttrs))
                    throw new Exception("Failed to parse " + replyType + " reply: " + replyString);
            }
            else if (replyType.StartsWith("text/html")) {
                return null;
            }
            else throw new Exception("Return value of unexpected type: \"" + replyType + "\"");

            return replyAttrs;

        }
        else return null;
    }

    public static Dictionary<string, object> FormRequest(Http http, string head, IDictionary param, int maxLen) {
        string body = string.Empty;

        foreach (object key in param.Keys) {
            // Keys and values are URL-encoded. A non-string key or value adds an empty string
            // through the 'as' cast.
            if (body != String.Empty) body += "&" + WWW.EscapeURL(key as string) + "=" + WWW.EscapeURL(param[key] as string);
            else body += WWW.EscapeURL(key as string) + "=" + WWW.EscapeURL(param[key] as string);
        }
        string head2 = AddHeader(head, "Content-Type: application/x-www-form-urlencoded");
        return RESTRequest(http, head2, body, maxLen);
    }

    public static Dictionary<string, object> JSONRequest(Http http, string head, IDictionary parameters, int maxLen) {
        return JSONRequest(http, head, parameters, maxLen, null);
    }

    public static Dictionary<string, object> JSONRequest(Http http, string head, int maxLen) {
        return JSONRequest(http, head, (IDictionary)null, maxLen, null);
    }
    public static Dictionary<string, object> JSONRequest(Http http, string head, IDictionary parameters, int maxLen, List<MiniJSON.Json.EntryInfo> kio) {
        // Null parameters send no body, which TextRequest frames as Content-Length 0.
        string head2 = AddHeader(head, "Content-Type: application/json");

        return RESTRequest(http, head2, parameters != null ? MiniJSON.Json.Serialize(parameters) : null, maxLen, kio);
    }
    //enddefinition:webserver
}
