/*
 * Implements a small blocking HTTP/1.x client over a TcpClient stream, and the subclass adds TLS.
 * A caller connects with Connect or SSLConnect, sends a raw header string and an optional body
 * with SendMessage, then calls Receive. Receive parses the status line and headers and reads the
 * body by content-length, by chunked encoding, or up to maxLen. The Request overloads chain these
 * steps and return responseData. The byte counters and the cancel flag are shared by all these
 * calls and are cleared by ResetProtocol. Failures surface as thrown exceptions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography.X509Certificates;

public class Http
{

    /// <summary>
    /// The underlying socket; Close closes it and sets it to null.
    /// </summary>
    [NonSerialized]
    public TcpClient connection;
    /// <summary>
    /// Both fields hold the same stream object: either the raw network stream or the SslStream that
    /// wraps it.
    /// </summary>
    public Stream instream, outstream;
    public bool autoClose = true;
    /// <summary>
    /// requestBytes counts body bytes written since the last request reset; this class only
    /// initialises the goal to -1.
    /// </summary>
    public int requestBytes, requestBytesGoal = -1;
    public int responseBytes, responseBytesGoal = -1;
    /// <summary>
    /// Receive sizes this buffer to maxLen or content-length before reading and trims it to
    /// responseBytes afterwards; it is null when no body bytes arrived.
    /// </summary>
    public byte[] responseData;
    public int statusCode;
    public string statusLine;
    public Dictionary<string, string> headers;
    /// <summary>
    /// Checked after every written lump and every read, so setting it makes the running send or
    /// receive throw; ResetProtocol clears it.
    /// </summary>
    public bool cancel;
    public bool doDots = true;
    /// <summary>
    /// Dump logs this buffer and ClearDump empties it; no method of this class appends to it.
    /// </summary>
    private string collector = String.Empty;
    public Exception exception;
    public string userMsg;

    public Http()
    {
    }

    /// <summary>
    /// Wraps an already connected client and uses its network stream for both directions.
    /// </summary>
    public Http(TcpClient s, int timeout)
    {
        connection = s;
        instream = outstream = connection.GetStream();
    }

    public Http(string host, int port, int timeout)
    {
        Connect(host, port, timeout);
    }

    /// <summary>
    /// Connects and sends at once in NetUtils.LUMPSIZE lumps, leaving the response unread on the
    /// stream.
    /// </summary>
    public Http(string host, int port, int timeout, string head, byte[] data)
    {
        SendMessage(host, port, timeout, head, data, NetUtils.LUMPSIZE);
    }

    /// <summary>
    /// Connects, sends and receives in one step; the body ends up in responseData.
    /// </summary>
    public Http(string host, int port, int timeout, string head, byte[] data, int maxLen)
    {
        Request(host, port, timeout, head, data, NetUtils.LUMPSIZE, maxLen);
    }

    /// <summary>
    /// Nothing is appended to head, so it must already end with the blank line that closes HTTP
    /// headers; the header bytes are UTF-8 and are not counted in requestBytes.
    /// </summary>
    public void SendMessage(string head, byte[] data, int lumpSize)
    {
        SimpleThreadPool.Log("Raw header:\r\n" + head);

        // Clears requestBytes, cancel, status and headers but keeps responseBytes.
        ResetProtocol(true, false);

        // requestBytes counts the body alone, the bytes the uploaders' progress goals measure.
        byte[] chars = System.Text.Encoding.UTF8.GetBytes(head);
        outstream.Write(chars, 0, chars.Length);
        if (data != null)
        {
            // A lumpSize of -1 or less sends the body in a single write.
            SendData(data, lumpSize);
        }
        outstream.Flush();
    }

    public void SendMessage(string head, byte[] data)
    {
        SendMessage(head, data, -1);
    }

    public void SendMessage(string msg, int lumpSize)
    {
        SendMessage(msg, null, lumpSize);
    }

    public void SendMessage(string msg)
    {
        SendMessage(msg, null, -1);
    }

    public void SendMessage(string host, int port, int timeout, string head, byte[] data, int lumpSize)
    {
        // Connect throws on failure, so the send below only runs when a stream was set up.
        Connect(host, port, timeout);
        if (outstream != null)
        {
            SendMessage(head, data, lumpSize);
        }
    }
    public void SendMessage(string host, int port, int timeout, string head)
    {
        SendMessage(host, port, timeout, head, null, NetUtils.CHUNKSIZE);
    }

    /// <summary>
    /// A blocking round trip on an open connection: it sends, then reads at most maxLen body bytes
    /// in reads of NetUtils.CHUNKSIZE.
    /// </summary>
    public byte[] Request(string head, byte[] data, int lumpSize, int maxLen)
    {
        SendMessage(head, data, lumpSize);
        Receive(maxLen, NetUtils.CHUNKSIZE);
        return responseData;
    }

    public byte[] Request(string head, int maxLen)
    {
        return Request(head, null, NetUtils.CHUNKSIZE, maxLen);
    }

    public byte[] Request(string host, int port, int timeout, string head, byte[] data, int lumpSize, int maxLen)
    {
        SendMessage(host, port, timeout, head, data, lumpSize);
        Receive(maxLen, NetUtils.CHUNKSIZE);
        return responseData;
    }

    public byte[] Request(string host, int port, int timeout, string head, int maxLen)
    {
        return Request(host, port, timeout, head, null, NetUtils.CHUNKSIZE, maxLen);
    }

    /// <summary>
    /// Closes any previous connection and clears all counters first. timeout is in milliseconds and
    /// also becomes the socket's send and receive timeout. If ConnectAsync has not finished within
    /// timeout, GetStream throws because the socket is not connected; that exception, like any
    /// other, is logged, the connection is closed and the exception is rethrown.
    /// </summary>
    public virtual Http Connect(string host, int port, int timeout)
    {
        Reset();
        try
        {
            SimpleThreadPool.Log("Connecting to " + host + ":" + port);
            connection = new TcpClient { ReceiveTimeout = timeout, SendTimeout = timeout };
            connection.ConnectAsync(host, port).Wait(timeout);
            instream = outstream = connection.GetStream();
        }
        catch (Exception e)
        {
            SimpleThreadPool.Log("Exception connecting: " + e);
            Close();
            throw e;
        }
        return this;
    }

    /// <summary>
    /// Works like Connect, then performs a TLS client handshake that validates the server
    /// certificate against host.
    /// </summary>
    public Http SSLConnect(string host, int port, int timeout)
    {
        Reset();
        try
        {
            SimpleThreadPool.Log("SSLConnecting to " + host + ":" + port);
            connection = new TcpClient { ReceiveTimeout = timeout, SendTimeout = timeout };
            connection.ConnectAsync(host, port).Wait(timeout);
            // The second argument keeps the inner network stream open when the SslStream closes,
            // which leaves the socket to connection.Close in Close.
            SslStream sslStream = new SslStream(connection.GetStream(), true);
            sslStream.AuthenticateAsClient(host);
            instream = outstream = sslStream;
        }
        catch (Exception e)
        {
            SimpleThreadPool.Log("Exception SSL connecting: " + e);
            Close();
            throw e;
        }
        return this;
    }

    /// <summary>
    /// A single write with no flush; the full length is added to requestBytes.
    /// </summary>
    public Http SendData(byte[] data)
    {
        outstream.Write(data, 0, data.Length);
        requestBytes += data.Length;
        return this;
    }

    /// <summary>
    /// Writes in lumps of lumpSize and flushes after each one, so requestBytes grows as each lump
    /// leaves, and checks cancel between lumps. Example: 10000 bytes with lumpSize 4096 go out as
    /// 4096, 4096 and 1808.
    /// </summary>
    public Http SendData(byte[] data, int lumpSize)
    {
        if (lumpSize <= 0)
        {
            return SendData(data);
        }

        int pos = 0;
        // Clamping to the data length makes an empty array do one zero-length write and then stop,
        // since pos 0 is not below length 0.
        lumpSize = Mathf.Min(data.Length, lumpSize);

        do
        {
            int lump = Mathf.Min(lumpSize, data.Length - pos);
            outstream.Write(data, pos, lump);
            outstream.Flush();
            pos += lump;
            requestBytes += lump;
            if (cancel)
            {
                throw new Exception("Network operation cancelled by request");
            }
        }
        while (pos < data.Length);

        return this;
    }

    /// <summary>
    /// Writes one HTTP/1.1 chunked-encoding frame: a hex size line, the data, then CRLF. A null
    /// data writes the closing zero chunk and blank line instead. Example: 300 bytes give the size
    /// line "12C;" followed by CRLF.
    /// </summary>
    public Http SendDataChunk(byte[] data, int lumpSize)
    {
        if (data != null)
        {
            byte[] sizeLine = System.Text.Encoding.UTF8.GetBytes(
                String.Format("{0:X}", data.Length) + ";" + "\r\n");
            outstream.Write(sizeLine, 0, sizeLine.Length);
            requestBytes += data.Length;
            SendData(data, lumpSize);
            outstream.Write(System.Text.Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            requestBytes += 2;
        }
        else
        { /* last chunk */
            byte[] lastChunk = System.Text.Encoding.UTF8.GetBytes("0" + "\r\n" + "\r\n");
            outstream.Write(lastChunk, 0, lastChunk.Length);
            requestBytes += lastChunk.Length;
        }
        return this;
    }

    public Http SendDataChunk(byte[] data)
    {
        return SendDataChunk(data, -1);
    }

    public void Dump()
    {
        if (collector != String.Empty)
        {
            SimpleThreadPool.Log(collector);
        }

        collector = String.Empty;
    }
    public void ClearDump()
    {
        collector = String.Empty;
    }
    /// <summary>
    /// Reads the status line and headers, then the body. A transfer-encoding header other than
    /// "chunked" is rejected; "chunked" is read chunk by chunk. Without it, exactly content-length
    /// bytes are read, or up to maxLen when no length is sent. Returns the number of body bytes.
    /// </summary>
    public int Receive(int maxLen, int chunkSize)
    {
        ReceiveHeaders();

        int len = 0;
        // A missing content-length leaves len at 0; a value that does not parse throws.
        if (headers.ContainsKey("content-length") && !Int32.TryParse(headers["content-length"], out len))
        {
            throw new Exception("Invalid HTTP content-length: " + headers["content-length"]);
        }

        SimpleThreadPool.Log("Received response, status: " + statusCode);

        if (headers.ContainsKey("transfer-encoding"))
        {
            if (headers["transfer-encoding"] != "chunked")
            {
                throw new Exception("Unsupported transfer-encoding: "
                    + headers["transfer-encoding"]);
            }

            ReceiveChunked(maxLen, chunkSize);
        }
        else
        {
            if (headers.ContainsKey("content-length"))
            {
                // Example: maxLen 1000 with content-length 250 reads 250 bytes; content-length
                // 2000 throws before any body byte is read.
                if (len > maxLen)
                {
                    throw new Exception("content-length too large (max "
                        + maxLen + ")");
                }
                else
                {
                    maxLen = len;
                }
            }

            // A maxLen of 0, for example from "content-length: 0", skips reading, and responseData
            // stays null from ReceiveHeaders' reset.
            if (maxLen > 0)
            {
                responseData = new byte[maxLen];
                ReceiveData(maxLen, chunkSize);
                // Trims the buffer to what arrived, because ReceiveData stops early when the
                // stream ends.
                Array.Resize(ref responseData, responseBytes);
            }
        }

        if (responseBytes == 0)
        {
            responseData = null;
        }

        // ReadHeaders lower-cased the keys, and the value is lower-cased here, so "Connection:
        // Close" also matches.
        if (autoClose && headers.ContainsKey("connection")
            && headers["connection"].ToLower() == "close")
        {
            Close();
        }

        return responseBytes;
    }

    /// <summary>
    /// Reads size lines and chunk bodies into one buffer of maxLen bytes and stops at the zero
    /// chunk or at an empty size line. It then trims responseData to responseBytes. Example: the
    /// size line "1a;ext" gives a chunk length of 26 from the hex text before the semicolon.
    /// </summary>
    void ReceiveChunked(int maxLen, int chunkSize)
    {
        responseData = new byte[maxLen];

        while (true)
        {
            string sizeLine = ReadLine();
            if (sizeLine == String.Empty)
            {
                break;
            }

            string[] sizeParts = sizeLine.Split(new char[] { ';' });
            if (sizeParts.Length == 0)
            {
                throw new Exception("Invalid chunked length line: " + sizeLine);
            }

            int chunkLen = 0;
            try
            {
                chunkLen = Convert.ToInt32(sizeParts[0], 16);
            }
            catch (Exception)
            {
                throw new Exception("Invalid chunked length value: " + sizeParts[0]);
            }

            if (chunkLen == 0)
            {
                // After the zero-size chunk, trailing headers are merged into the response headers.
                Dictionary<string, string> mainHeaders = headers;
                // ReadHeaders replaces headers with a new dictionary, so the original is kept in
                // mainHeaders and the trailers are copied over it; a trailer overrides a header
                // with the same key.
                ReadHeaders();
                foreach (KeyValuePair<string, string> trailer in headers)
                {
                    mainHeaders[trailer.Key] = trailer.Value;
                }
                headers = mainHeaders;
                break;
            }

            // Rejects the chunk before reading it if the total would pass maxLen, since the buffer
            // holds only maxLen bytes.
            if (chunkLen + responseBytes > maxLen)
            {
                throw new Exception("Chunked response too large (max " + maxLen + ")");
            }

            int rcvd = ReceiveData(chunkLen, chunkSize);
            if (rcvd != chunkLen)
            {
                throw new Exception("Expected " + chunkLen + " chunk bytes, got " + rcvd);
            }

            // Each chunk body must be followed by CR and LF, bytes 13 and 10.
            int cr = instream.ReadByte();
            int lf = instream.ReadByte();
            if (cr != 13 || lf != 10)
            {
                throw new Exception("Chunk not terminated with a CRLF");
            }
        }

        Array.Resize(ref responseData, responseBytes);
    }

    /// <summary>
    /// Clears the response state but keeps requestBytes. A line such as "HTTP/1.1 404 Not Found"
    /// gives statusCode 404 and statusLine "Not Found". The headers are read after that.
    /// </summary>
    public int ReceiveHeaders()
    {
        ResetProtocol(false, true);

        string statusLine = ReadLine();
        string[] words = ParseHeadline(statusLine, new string[]{
            "HTTP/1.0", "HTTP/1.1", "HTTP/1.2"
        });

        if (!Int32.TryParse(words[1], out statusCode))
        {
            throw new Exception("Invalid HTTP response code: " + words[1]);
        }

        // Rejoins the words after the code with single spaces.
        this.statusLine = String.Empty;
        for (int i = 2; i < words.Length; i++)
        {
            this.statusLine += words[i] + (i == words.Length - 1 ? String.Empty : " ");
        }

        ReadHeaders();

        return statusCode;
    }

    /// <summary>
    /// Splits on single spaces and needs at least two words, the first of which must be in
    /// firstWords; it returns every word, so a double space yields an empty word.
    /// </summary>
    public static string[] ParseHeadline(string line, string[] firstWords)
    {
        string[] words = line.Split(new char[] { ' ' });
        if (words.Length < 2)
        {
            throw new Exception("Invalid HTTP headline: " + line);
        }

        int i;
        for (i = 0; i < firstWords.Length; i++)
        {
            if (words[0] == firstWords[i])
            {
                break;
            }
        }
        if (i == firstWords.Length)
        {
            throw new Exception("Invalid headline start: " + line);
        }

        return words;
    }

    /// <summary>
    /// Reads byte by byte until CRLF and returns the line without it. Each byte becomes one char,
    /// so multi-byte UTF-8 comes out as separate characters, and a lone LF stays inside the line.
    /// At end of stream the partial line is logged and returned, so a closed stream also gives an
    /// empty string.
    /// </summary>
    public string ReadLine()
    {
        string buf = String.Empty;
        int cur = instream.ReadByte(), prev = 0;

        while (cur != -1)
        {
            if (cur == (int)'\n' && prev == (int)'\r')
            {
                // buf already holds the CR, so its last character is dropped.
                return buf.Substring(0, buf.Length - 1);
            }
            buf += Convert.ToChar(cur);
            prev = cur;
            cur = instream.ReadByte();
        }

        SimpleThreadPool.Log("Unexpected end of stream before line finished: " + buf);
        return buf;
    }

    /// <summary>
    /// Reads lines into a new dictionary until an empty line. Keys are trimmed and lower-cased and
    /// values are trimmed. A repeated header keeps only its last value.
    /// </summary>
    public void ReadHeaders()
    {
        headers = new Dictionary<string, string>();

        string line = ReadLine();
        string key = String.Empty;

        while (line != String.Empty)
        {
            // A folded line, one starting with a space or tab, is trimmed and appended to the
            // previous key's value with no separator.
            if (line.StartsWith(" ") || line.StartsWith("\t"))
            { /* Continuation */
                headers[key] = headers[key] + line.Trim();
            }
            else
            {
                int colon = line.IndexOf(":");
                if (colon == -1)
                {
                    SimpleThreadPool.Log("Warning: invalid HTTP header line: " + line);
                }
                else
                {
                    key = line.Substring(0, colon).Trim().ToLower();
                    headers[key] = line.Substring(colon + 1).Trim();
                }
            }

            line = ReadLine();
        }
    }

    /// <summary>
    /// Reads up to maxLen bytes into responseData, starting at responseBytes, with at most
    /// chunkSize bytes per Read. It stops early when Read returns 0 at end of stream. The caller
    /// must size responseData so that responseBytes plus maxLen fits. Example: maxLen 10000 with
    /// chunkSize 4096 requests 4096, 4096, then 1808.
    /// </summary>
    public int ReceiveData(int maxLen, int chunkSize)
    {
        int rcvd = 0;

        while (true)
        {
            int chunk = Mathf.Min(chunkSize, maxLen - rcvd);
            if (chunk == 0)
            {
                break;
            }

            int current = instream.Read(responseData, responseBytes, chunk);
            responseBytes += current;
            rcvd += current;

            if (cancel)
            {
                throw new Exception("Network operation cancelled by request");
            }

            if (current == 0)
            {
                break;
            }
        }

        return rcvd;
    }

    /// <summary>
    /// Returns def when an exception is stored or no status was received. Otherwise it returns pre,
    /// the code, the reason phrase unless NetUtils.STATUSCODES_ONLY is set, and post. Example: pre
    /// "Error ", post "." and a 404 give "Error 404 Not Found.".
    /// </summary>
    public string Status(string pre, string post, string def)
    {
        if (exception != null)
        {
            return def;
        }
        else if (statusLine != null && !NetUtils.STATUSCODES_ONLY)
        {
            return pre + statusCode + " " + statusLine + post;
        }
        else if (statusCode == -1)
        {
            return def;
        }
        else
        {
            return pre + statusCode + post;
        }
    }

    public void Flush()
    {
        outstream.Flush();
    }

    public void Reset()
    {
        Close();
        ResetProtocol(true, true);
    }

    public void Close()
    {
        if (instream != null)
        {
            instream.Close();
        }

        if (outstream != null)
        {
            outstream.Close();
        }

        instream = outstream = null;

        if (connection != null)
        {
            connection.Close();
        }

        connection = null;
    }

    /// <summary>
    /// req and resp choose which byte counter to zero; every call clears cancel, responseData, the
    /// status, the headers and the exception.
    /// </summary>
    public void ResetProtocol(bool req, bool resp)
    {
        cancel = false;

        if (req)
        {
            requestBytes = 0;
        }
        if (resp)
        {
            responseBytes = 0;
        }
        responseData = null;
        statusCode = -1;
        statusLine = null;
        headers = null;
        exception = null;
    }
}

/// <summary>
/// Every connection path uses TLS because Connect is overridden to call SSLConnect, so the
/// inherited SendMessage and Request overloads that take a host are encrypted as well.
/// </summary>
public class Https : Http
{
    public Https()
    {
    }

    public Https(string host, int port, int timeout)
    {
        SSLConnect(host, port, timeout);
    }

    public Https(string host, int port, int timeout, string head, byte[] data)
    {
        SendMessage(host, port, timeout, head, data, NetUtils.LUMPSIZE);
    }

    public Https(string host, int port, int timeout, string head, byte[] data, int maxLen)
    {
        Request(host, port, timeout, head, data, NetUtils.LUMPSIZE, maxLen);
    }

    public override Http Connect(string host, int port, int timeout)
    {
        return SSLConnect(host, port, timeout);
    }
}
