namespace FENRATEC
{
	/// <summary>
	/// A full record is 308 bytes: a 68-byte header plus 24 entries of 10 bytes each.
	/// </summary>
	internal struct Record
	{
		public RecordHeader Header;

		public RecordEntry[] Entries;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal Record(global::System.IO.BinaryReader reader)
		{
			Record.Initialize();
			this.Header = new RecordHeader(reader);
			// The count is fixed at 24 and is never read from the stream.
			this.Entries = new RecordEntry[24];
			// A short stream throws partway through, leaving this record unassigned.
			for (int i = 0; i < 24; i++)
			{
				this.Entries[i] = new RecordEntry(reader);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
			ProtectionRuntime.StartHook.Run();
		}
	}
}
