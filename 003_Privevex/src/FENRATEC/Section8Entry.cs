using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of section 8 of DataRecord.
	/// Its byte layout is not known, so reading one throws NotSupportedException before any byte
	/// is consumed.
	/// </summary>
	internal struct Section8Entry
	{
		internal Section8Entry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
