namespace FENRATEC
{
	/// <summary>
	/// Layout of the record header: 34 consecutive little-endian 16-bit fields, 68 bytes in all.
	/// Fields are read in declaration order, so reordering, adding or removing a field shifts every
	/// later value in the stream.
	/// </summary>
	internal struct RecordHeader
	{
		public HeaderKind Kind1;

		public HeaderKind Kind2;

		public short Value1;

		public short Value2;

		public short Value3;

		public short Value4;

		public HeaderOption Option1;

		public HeaderOption Option2;

		public HeaderSetting Setting1;

		public HeaderSetting Setting2;

		public HeaderSelection Selection1;

		public HeaderSelection Selection2;

		public short Value5;

		public short Value6;

		public short Value7;

		public short Value8;

		public short Value9;

		public short Value10;

		public short Value11;

		public short Value12;

		public short Value13;

		public short Value14;

		public short Value15;

		public short Value16;

		public short Value17;

		public short Value18;

		public HeaderCategory Category1;

		public HeaderCategory Category2;

		public HeaderVariant Variant1;

		public HeaderVariant Variant2;

		public HeaderMode Mode1;

		public HeaderMode Mode2;

		public HeaderFormat Format1;

		public HeaderFormat Format2;

		/// <summary>
		/// If the stream ends early, BinaryReader throws EndOfStreamException and the stream stays
		/// advanced past the fields already read.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal RecordHeader(global::System.IO.BinaryReader reader)
		{
			RecordHeader.Initialize();
			// The enum casts do no range check, so any 16-bit value read from the stream is stored
			// as-is, even if it matches no named member.
			this.Kind1 = (HeaderKind)RecordHeader.ReadShort(reader);
			this.Kind2 = (HeaderKind)RecordHeader.ReadShort(reader);
			this.Value1 = RecordHeader.ReadShort(reader);
			this.Value2 = RecordHeader.ReadShort(reader);
			this.Value3 = RecordHeader.ReadShort(reader);
			this.Value4 = RecordHeader.ReadShort(reader);
			this.Option1 = (HeaderOption)RecordHeader.ReadShort(reader);
			this.Option2 = (HeaderOption)RecordHeader.ReadShort(reader);
			this.Setting1 = (HeaderSetting)RecordHeader.ReadShort(reader);
			this.Setting2 = (HeaderSetting)RecordHeader.ReadShort(reader);
			this.Selection1 = (HeaderSelection)RecordHeader.ReadShort(reader);
			this.Selection2 = (HeaderSelection)RecordHeader.ReadShort(reader);
			this.Value5 = RecordHeader.ReadShort(reader);
			this.Value6 = RecordHeader.ReadShort(reader);
			this.Value7 = RecordHeader.ReadShort(reader);
			this.Value8 = RecordHeader.ReadShort(reader);
			this.Value9 = RecordHeader.ReadShort(reader);
			this.Value10 = RecordHeader.ReadShort(reader);
			this.Value11 = RecordHeader.ReadShort(reader);
			this.Value12 = RecordHeader.ReadShort(reader);
			this.Value13 = RecordHeader.ReadShort(reader);
			this.Value14 = RecordHeader.ReadShort(reader);
			this.Value15 = RecordHeader.ReadShort(reader);
			this.Value16 = RecordHeader.ReadShort(reader);
			this.Value17 = RecordHeader.ReadShort(reader);
			this.Value18 = RecordHeader.ReadShort(reader);
			this.Category1 = (HeaderCategory)RecordHeader.ReadShort(reader);
			this.Category2 = (HeaderCategory)RecordHeader.ReadShort(reader);
			this.Variant1 = (HeaderVariant)RecordHeader.ReadShort(reader);
			this.Variant2 = (HeaderVariant)RecordHeader.ReadShort(reader);
			this.Mode1 = (HeaderMode)RecordHeader.ReadShort(reader);
			this.Mode2 = (HeaderMode)RecordHeader.ReadShort(reader);
			this.Format1 = (HeaderFormat)RecordHeader.ReadShort(reader);
			this.Format2 = (HeaderFormat)RecordHeader.ReadShort(reader);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
			ProtectionRuntime.StartHook.Run();
		}

		/// <summary>
		/// The cast throws InvalidCastException if the argument is not a BinaryReader.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static short ReadShort(object reader)
		{
			return ((global::System.IO.BinaryReader)reader).ReadInt16();
		}
	}
}
