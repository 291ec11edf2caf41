using System.IO;

namespace LiquidEngine.Tools
{
	/// <summary>
	/// An in-memory stream for built geometry; ToArray still returns the bytes after Close.
	/// </summary>
	public class MemoryTributary : MemoryStream
	{
	}
}
