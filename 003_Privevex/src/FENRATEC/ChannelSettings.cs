using System.IO;
using System.Runtime.CompilerServices;

namespace FENRATEC
{
    internal struct ChannelSettings
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ChannelSettings(BinaryReader reader)
        {
            // Runs before any field is read, so a failing check consumes no bytes.
            ChannelSettings.RunCheck();
            // Field order matches the byte layout: five signed 16-bit values, then the mode, 12
            // bytes in all. A short stream throws EndOfStreamException partway through.
            this.Value1 = ChannelSettings.ReadInt16(reader);
            this.Value2 = ChannelSettings.ReadInt16(reader);
            this.Value3 = ChannelSettings.ReadInt16(reader);
            this.Value4 = ChannelSettings.ReadInt16(reader);
            this.Value5 = ChannelSettings.ReadInt16(reader);
            // The raw word is read unsigned and then cast to short, so 0xFFFF becomes -1 before it
            // turns into the enum. Values outside the enum are kept as they are.
            this.Mode = (EntryKind)(short)ChannelSettings.ReadUInt16(reader);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RunCheck()
        {
            ProtectionRuntime.StartHook.Run();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static short ReadInt16(object reader)
        {
            return ((BinaryReader)reader).ReadInt16();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ushort ReadUInt16(object reader)
        {
            return ((BinaryReader)reader).ReadUInt16();
        }

        public short Value1;

        public short Value2;

        public short Value3;

        public short Value4;

        public short Value5;

        public EntryKind Mode;
    }
}
