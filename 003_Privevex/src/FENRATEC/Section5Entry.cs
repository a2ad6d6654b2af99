using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of section 5 of DataRecord. Nothing in the files fixes its byte layout (no comment gives its size
	/// or fields, and no readable struct is tied to it), so none is invented: reading one throws
	/// NotSupportedException before any byte is consumed.
	/// </summary>
	internal struct Section5Entry
	{
		internal Section5Entry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
