namespace FENRATEC
{
	/// <summary>
	/// One 10-byte entry: four little-endian 16-bit values followed by a 16-bit kind code.
	/// </summary>
	internal struct RecordEntry
	{
		public short Value1;

		public short Value2;

		public short Value3;

		public short Value4;

		public EntryKind Kind;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal RecordEntry(global::System.IO.BinaryReader reader)
		{
			RecordEntry.Initialize();
			this.Value1 = RecordEntry.ReadShort(reader);
			this.Value2 = RecordEntry.ReadShort(reader);
			this.Value3 = RecordEntry.ReadShort(reader);
			this.Value4 = RecordEntry.ReadShort(reader);
			// The kind is read unsigned and reinterpreted as signed before the enum cast, so raw
			// 0xFFFF becomes -1. No range check is made.
			this.Kind = (EntryKind)(short)RecordEntry.ReadUShort(reader);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
			ProtectionRuntime.StartHook.Run();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static short ReadShort(object reader)
		{
			return ((global::System.IO.BinaryReader)reader).ReadInt16();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static ushort ReadUShort(object reader)
		{
			return ((global::System.IO.BinaryReader)reader).ReadUInt16();
		}
	}
}
