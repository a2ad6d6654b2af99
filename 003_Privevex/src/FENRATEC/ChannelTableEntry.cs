using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of ChannelTableA, ChannelTableB, ChannelTableC and ChannelTableExtended.
	/// Its byte layout is not known, so reading one throws NotSupportedException before any byte
	/// is consumed.
	/// </summary>
	internal struct ChannelTableEntry
	{
		internal ChannelTableEntry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
