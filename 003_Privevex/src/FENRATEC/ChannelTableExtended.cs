using System.IO;
using System.Runtime.CompilerServices;

namespace FENRATEC
{
    internal struct ChannelTableExtended
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ChannelTableExtended(BinaryReader reader)
        {
            // Runs before any byte is read, so a failing check leaves the stream where it was.
            ChannelTableExtended.RunCheck();
            this.Header = new RecordHeader(reader);
            this.Entries = new ChannelTableEntry[192];
            // This layout holds 192 entries, eight times the 24 of the other tables, and the count
            // is fixed rather than read from the stream.
            for (int i = 0; i < 192; i++)
            {
                this.Entries[i] = new ChannelTableEntry(reader);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RunCheck()
        {
            ProtectionRuntime.StartHook.Run();
        }

        public RecordHeader Header;

        public ChannelTableEntry[] Entries;
    }
}
