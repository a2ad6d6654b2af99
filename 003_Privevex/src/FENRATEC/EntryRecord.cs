/*
 * Reads one entry from a BinaryReader, running the startup hook first and then reading a
 * RecordHeader followed by an array of exactly one EntryRecordItem.
 */
namespace FENRATEC
{
    using System.IO;
    using System.Runtime.CompilerServices;

    internal struct EntryRecord
    {
        public RecordHeader Header;
        public EntryRecordItem[] Items;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal EntryRecord(BinaryReader reader)
        {
            InvokeRuntimeHook();
            this.Header = new RecordHeader(reader);
            this.Items = new EntryRecordItem[1];
            // The loop runs once, so the header and the single item are read back to back from the
            // same reader.
            for (int i = 0; i < 1; i++)
            {
                this.Items[i] = new EntryRecordItem(reader);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvokeRuntimeHook()
        {
            ProtectionRuntime.StartHook.Run();
        }
    }
}
