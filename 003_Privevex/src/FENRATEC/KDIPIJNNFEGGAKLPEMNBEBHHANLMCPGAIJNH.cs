using System;
using System.IO;

namespace FENRATEC
{
	/// <summary>
	/// Entry of section 10 of DataRecord. Nothing in the files fixes its byte layout (no comment gives its size
	/// or fields, and no readable struct is tied to it), so none is invented: reading one throws
	/// NotSupportedException before any byte is consumed.
	/// </summary>
	internal struct KDIPIJNNFEGGAKLPEMNBEBHHANLMCPGAIJNH
	{
		internal KDIPIJNNFEGGAKLPEMNBEBHHANLMCPGAIJNH(BinaryReader reader)
		{
			throw new NotSupportedException();
		}
	}
}
