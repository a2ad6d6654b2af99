using System.IO;
using System.Runtime.CompilerServices;

namespace FENRATEC
{
    internal struct ChannelTableC
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ChannelTableC(BinaryReader reader)
        {
            // Runs before any byte is read, so if the check throws, the reader's position is left
            // unchanged.
            ChannelTableC.RunCheck();
            this.Header = new RecordHeader(reader);
            this.Entries = new ChannelTableEntry[24];
            // Entries follow the header back to back with no count field, so the stream must hold
            // exactly 24 of them.
            for (int i = 0; i < 24; i++)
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
