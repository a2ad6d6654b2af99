using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of section 6 of DataRecord.
	/// Its byte layout is not known, so reading one throws NotSupportedException before any byte
	/// is consumed.
	/// </summary>
	internal struct Section6Entry
	{
		internal Section6Entry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
