//define:webserver
/// <summary>
/// A transmitter prepares the POST traffic for a web server
/// </summary>
public class Transmitter {
	/// <summary>
	/// Base handler for registered paths. Overrides must write a complete response themselves; this
	/// one sends nothing.
	/// </summary>
	public Transmitter() {
	}

	/// <summary>
	/// Handle the specified request and fileName.
	/// </summary>
	/// <param name="request">Request.</param>
	/// <param name="fileName">File name.</param>
	public virtual void Handle(Http request, string fileName) {
		SimpleThreadPool.Log("Abstract Transmitter::Handle() call");
	}
}
//enddefinition:webserver
