namespace FENRATEC
{
	/// <summary>
	/// Layout of the record header: 34 consecutive little-endian 16-bit fields, 68 bytes in all.
	/// Fields are read in declaration order, so reordering, adding or removing a field shifts every
	/// later value in the stream.
	/// </summary>
	internal struct RecordHeader
	{
		public JBKICKKJPBAJPPCBOEEGHHGKOFGMBLHECLMM Kind1;

		public JBKICKKJPBAJPPCBOEEGHHGKOFGMBLHECLMM Kind2;

		public short Value1;

		public short Value2;

		public short Value3;

		public short Value4;

		public IDDHJCDMKDBOMCELLDEPIIDMHBEEEMNKOFFO Option1;

		public IDDHJCDMKDBOMCELLDEPIIDMHBEEEMNKOFFO Option2;

		public CKGDMMPEDHIOICJDPIMMLENCMHKJKFHOJBAC Setting1;

		public CKGDMMPEDHIOICJDPIMMLENCMHKJKFHOJBAC Setting2;

		public MBFLNFFMOGHFAGDDEPGEPJMBAHNFLMHAFMPA Selection1;

		public MBFLNFFMOGHFAGDDEPGEPJMBAHNFLMHAFMPA Selection2;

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

		public LPELCOHNAJFDKEJJOGFOHAHJAPKNODCFCGNJ Category1;

		public LPELCOHNAJFDKEJJOGFOHAHJAPKNODCFCGNJ Category2;

		public KCEGHNACLHMMCGEBFHJBMEPGNOHKLBCIIBKA Variant1;

		public KCEGHNACLHMMCGEBFHJBMEPGNOHKLBCIIBKA Variant2;

		public LHLAFDCMGEHAAKILFMPCBOHLINAHIOJAPPDM Mode1;

		public LHLAFDCMGEHAAKILFMPCBOHLINAHIOJAPPDM Mode2;

		public MAFCAFHIPHBBDHEOHNCBJFOGPAAJHNPJFCDF Format1;

		public MAFCAFHIPHBBDHEOHNCBJFOGPAAJHNPJFCDF Format2;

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
			this.Kind1 = (JBKICKKJPBAJPPCBOEEGHHGKOFGMBLHECLMM)RecordHeader.ReadShort(reader);
			this.Kind2 = (JBKICKKJPBAJPPCBOEEGHHGKOFGMBLHECLMM)RecordHeader.ReadShort(reader);
			this.Value1 = RecordHeader.ReadShort(reader);
			this.Value2 = RecordHeader.ReadShort(reader);
			this.Value3 = RecordHeader.ReadShort(reader);
			this.Value4 = RecordHeader.ReadShort(reader);
			this.Option1 = (IDDHJCDMKDBOMCELLDEPIIDMHBEEEMNKOFFO)RecordHeader.ReadShort(reader);
			this.Option2 = (IDDHJCDMKDBOMCELLDEPIIDMHBEEEMNKOFFO)RecordHeader.ReadShort(reader);
			this.Setting1 = (CKGDMMPEDHIOICJDPIMMLENCMHKJKFHOJBAC)RecordHeader.ReadShort(reader);
			this.Setting2 = (CKGDMMPEDHIOICJDPIMMLENCMHKJKFHOJBAC)RecordHeader.ReadShort(reader);
			this.Selection1 = (MBFLNFFMOGHFAGDDEPGEPJMBAHNFLMHAFMPA)RecordHeader.ReadShort(reader);
			this.Selection2 = (MBFLNFFMOGHFAGDDEPGEPJMBAHNFLMHAFMPA)RecordHeader.ReadShort(reader);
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
			this.Category1 = (LPELCOHNAJFDKEJJOGFOHAHJAPKNODCFCGNJ)RecordHeader.ReadShort(reader);
			this.Category2 = (LPELCOHNAJFDKEJJOGFOHAHJAPKNODCFCGNJ)RecordHeader.ReadShort(reader);
			this.Variant1 = (KCEGHNACLHMMCGEBFHJBMEPGNOHKLBCIIBKA)RecordHeader.ReadShort(reader);
			this.Variant2 = (KCEGHNACLHMMCGEBFHJBMEPGNOHKLBCIIBKA)RecordHeader.ReadShort(reader);
			this.Mode1 = (LHLAFDCMGEHAAKILFMPCBOHLINAHIOJAPPDM)RecordHeader.ReadShort(reader);
			this.Mode2 = (LHLAFDCMGEHAAKILFMPCBOHLINAHIOJAPPDM)RecordHeader.ReadShort(reader);
			this.Format1 = (MAFCAFHIPHBBDHEOHNCBJFOGPAAJHNPJFCDF)RecordHeader.ReadShort(reader);
			this.Format2 = (MAFCAFHIPHBBDHEOHNCBJFOGPAAJHNPJFCDF)RecordHeader.ReadShort(reader);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
			LKMJCALAIHLDFAKKONKPOLKMCJLNPEMAFFIC.ENHFBPMCIEDGKKINDENIMFGMOAAEPHHNOPAJ.FCKCFAJDJEMKBNGNGMHEIMKLKAABJMJCGFPC();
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
