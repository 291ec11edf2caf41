/*
 * Base class for a named archive entry with a settable part name and a done flag; its data
 * accessors throw unless a subclass overrides them.
 */
using System;
using System.Text;
using System.Collections;
using UnityEngine;

public class ArchiveEntry
{
	public string entryName;
	public string PartName { get; set; }
	public bool done;

	virtual public bool HasDispMap {
		get {
			throw new NotImplementedException("HasDispMap is not implemented");
		}
	}

	public ArchiveEntry(string entryName)
	{
		this.entryName = entryName;
	}

	virtual public byte[] GetData()
	{
		throw new UnityException("Abstract ArchiveStreamer::GetData() call");
	}

	virtual public IEnumerator GetDataCoroutine(StringBuilder sb)
	{
		throw new UnityException("Abstract ArchiveStreamer::GetDataCoroutine() call");
	}
}
