/*
 * Answers a web request for one plate by zipping all its entries and extra files in memory, then
 * sending the zip as an attachment, or a 503 page if an entry cancels its data.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Serves one plate from the local web server as a zip download, built on each request.
/// </summary>
public class ArchiveDownloadHandler : Transmitter
{
	private ArchiveEntry[] entries;
	private Dictionary<string, byte[]> extraFiles;

	public ArchiveDownloadHandler(ArchiveEntry[] entries, Dictionary<string, byte[]> extraFiles)
	{
		this.entries = entries;
		this.extraFiles = extraFiles;
	}

	public override void Handle(Http request, string fileName)
	{
		// This blocks until every entry has built its data, and null means one of them was
		// cancelled.
		byte[] archive = new ArchiveStreamer(entries, extraFiles).GetArchive();
		if (archive == null)
		{
			byte[] msg = Encoding.UTF8.GetBytes("<HTML><BODY><h1>" + fileName + " was cancelled</h1></BODY></HTML>");
			request.SendMessage("HTTP/1.1 503 Cancelled\r\nContent-Type: text/html\r\nContent-Length: " + msg.Length + "\r\nconnection: close\r\n\r\n", msg);
			return;
		}
		SimpleThreadPool.Log("Sending " + fileName + ", " + archive.Length + " bytes");
		// The whole zip is in memory, so Content-Length is exact, and the body goes out in
		// LUMPSIZE chunks.
		request.SendMessage("HTTP/1.1 200 OK\r\n" +
			"Content-Type: application/zip\r\n" +
			"Content-Disposition: attachment; filename=\"" + fileName + "\"\r\n" +
			"Content-Length: " + archive.Length + "\r\n" +
			"connection: close\r\n\r\n", archive, NetUtils.LUMPSIZE);
	}
}
