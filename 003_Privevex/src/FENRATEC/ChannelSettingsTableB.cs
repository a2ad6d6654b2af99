using System.IO;
using System.Runtime.CompilerServices;

namespace FENRATEC
{
    internal struct ChannelSettingsTableB
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ChannelSettingsTableB(BinaryReader reader)
        {
            // Runs before the header is read, so a failing check consumes nothing.
            ChannelSettingsTableB.RunCheck();
            this.Header = new RecordHeader(reader);
            this.Entries = new ChannelSettingsB[24];
            // 24 entries of 12 bytes each follow the header, which is 288 bytes after the header.
            for (int i = 0; i < 24; i++)
            {
                this.Entries[i] = new ChannelSettingsB(reader);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RunCheck()
        {
            ProtectionRuntime.StartHook.Run();
        }

        public RecordHeader Header;

        public ChannelSettingsB[] Entries;
    }
}
