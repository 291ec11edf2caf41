/*
 * Builds a multipart body as a list of header and data byte pairs. Each Add call frames one part
 * behind the random boundary. End appends the closing delimiter and returns the byte total for
 * Content-Length. Write then streams every pair through an Http object. End must run before Write,
 * or the terminator is never sent.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class MultipartBuilder {
	string boundary;
	int totalBytes = 0;
	List<KeyValuePair<byte[],byte[]>> parts = new List<KeyValuePair<byte[],byte[]>>();

	public MultipartBuilder() {
		System.Random r = new System.Random();
		// The boundary is three non-negative random ints joined as decimal digits.
		boundary = "" + r.Next() + r.Next() + r.Next();
	}

	public string Boundary {
		get { return boundary; }
	}

	public void AddForm(string name, string value) {
		AddPart("Content-Disposition: form-data; name=\"" + name + "\"", Encoding.UTF8.GetBytes(value));
	}

	public void AddFile(string name, string fileName, string contentType, byte[] data) {
		AddPart("Content-Disposition: form-data; name=\"" + name + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + contentType, data);
	}

	public void AddAttachment(string fileName, byte[] data) {
		AddPart("Content-Disposition: attachment; filename=\"" + fileName + "\"", data);
	}

	public void AddRelated(string contentType, byte[] data) {
		AddPart("Content-Type: " + contentType, data);
	}

	public void AddPart(string headerStr, byte[] data) {
		string part = "--" + boundary + "\r\n";
		// Parts after the first begin with CRLF, so the line break before each delimiter belongs
		// to the delimiter rather than to the previous part's data.
		if (parts.Count > 0) part = "\r\n" + part;
		byte[] header = Encoding.UTF8.GetBytes(part + headerStr + "\r\n\r\n");
		parts.Add(new KeyValuePair<byte[],byte[]>(header, data));
		totalBytes += header.Length;
		totalBytes += data.Length;
	}

	public int End() {
		byte[] header = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--");
		parts.Add(new KeyValuePair<byte[],byte[]>(header, null));
		totalBytes += header.Length;
		return totalBytes;
	}

	public int TotalBytes() {
		return totalBytes;
	}

	public void Write(Http http) {
		for (int i = 0; i < parts.Count; i++) {
			KeyValuePair<byte[],byte[]> kvp = parts[i];
			byte[] header = kvp.Key;
			byte[] data = kvp.Value;
			http.SendData(header);
			if (data != null) {
				// Bodies go out in LUMPSIZE chunks; the terminator's null data is skipped.
				http.SendData(data, NetUtils.LUMPSIZE);
			}
		}
	}
}
