using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of section 11 of DataRecord.
	/// Its byte layout is not known, so reading one throws NotSupportedException before any byte
	/// is consumed.
	/// </summary>
	internal struct Section11Entry
	{
		internal Section11Entry(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
