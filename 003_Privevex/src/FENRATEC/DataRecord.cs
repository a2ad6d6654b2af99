/*
 * Decodes one fixed-layout binary record from a BinaryReader into thirteen arrays of entries. The
 * constructor reads the sections in declaration order with hard-coded counts and no length
 * prefixes, so the reader position after each entry is where the next entry starts. The startup
 * hook runs before any bytes are read, and DataRecordParser supplies the reader built over a byte
 * array.
 */
namespace FENRATEC
{
    using System.IO;
    using System.Runtime.CompilerServices;

    internal struct DataRecord
    {
        public Section1Entry[] Section1;
        public Section2Entry[] Section2;
        public Section3Entry[] Section3;
        public Section4Entry[] Section4;
        public Section5Entry[] Section5;
        public Section6Entry[] Section6;
        public Section7Entry[] Section7;
        public Section8Entry[] Section8;
        public Section9Entry[] Section9;
        public Section10Entry[] Section10;
        public Section11Entry[] Section11;
        public Section12Entry[] Section12;
        /// <summary>
        /// Unlike the other sections, the last section holds EntryRecord values, each a header
        /// followed by one item.
        /// </summary>
        public EntryRecord[] Section13;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DataRecord(BinaryReader reader)
        {
            // The hook is called before the first read, so it runs even if reading then fails.
            InvokeRuntimeHook();

            // Section counts are fixed: three sections of 6, two of 1, four of 2 and four of 12,
            // for 76 entries in all (18 + 2 + 8 + 48), and changing any count or reordering these
            // blocks shifts every later read.
            this.Section1 = new Section1Entry[6];
            for (int i = 0; i < 6; i++)
            {
                this.Section1[i] = new Section1Entry(reader);
            }

            this.Section2 = new Section2Entry[6];
            for (int i = 0; i < 6; i++)
            {
                this.Section2[i] = new Section2Entry(reader);
            }

            this.Section3 = new Section3Entry[6];
            for (int i = 0; i < 6; i++)
            {
                this.Section3[i] = new Section3Entry(reader);
            }

            this.Section4 = new Section4Entry[1];
            this.Section4[0] = new Section4Entry(reader);

            this.Section5 = new Section5Entry[1];
            this.Section5[0] = new Section5Entry(reader);

            this.Section6 = new Section6Entry[2];
            for (int i = 0; i < 2; i++)
            {
                this.Section6[i] = new Section6Entry(reader);
            }

            this.Section7 = new Section7Entry[2];
            for (int i = 0; i < 2; i++)
            {
                this.Section7[i] = new Section7Entry(reader);
            }

            this.Section8 = new Section8Entry[2];
            for (int i = 0; i < 2; i++)
            {
                this.Section8[i] = new Section8Entry(reader);
            }

            this.Section9 = new Section9Entry[2];
            for (int i = 0; i < 2; i++)
            {
                this.Section9[i] = new Section9Entry(reader);
            }

            this.Section10 = new Section10Entry[12];
            for (int i = 0; i < 12; i++)
            {
                this.Section10[i] = new Section10Entry(reader);
            }

            this.Section11 = new Section11Entry[12];
            for (int i = 0; i < 12; i++)
            {
                this.Section11[i] = new Section11Entry(reader);
            }

            this.Section12 = new Section12Entry[12];
            for (int i = 0; i < 12; i++)
            {
                this.Section12[i] = new Section12Entry(reader);
            }

            // Each EntryRecord reads its own header and item before the next record starts, so the
            // 12 records are read interleaved rather than all headers first.
            this.Section13 = new EntryRecord[12];
            for (int i = 0; i < 12; i++)
            {
                this.Section13[i] = new EntryRecord(reader);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvokeRuntimeHook()
        {
            ProtectionRuntime.StartHook.Run();
        }
    }
}
