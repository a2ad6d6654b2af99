using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of ChannelTableA, ChannelTableB, ChannelTableC and ChannelTableExtended. Nothing in the files fixes its byte layout: no comment gives its size
	/// or fields, and RecordEntry only has the same place in a like-shaped table (Record), which does
	/// not tie the two. So none is invented: reading one throws
	/// NotSupportedException before any byte is consumed.
	/// </summary>
	internal struct ChannelTableEntry
	{
		internal ChannelTableEntry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
