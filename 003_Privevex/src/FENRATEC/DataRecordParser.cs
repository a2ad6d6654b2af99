/*
 * Turns a byte array into a DataRecord by wrapping it in a MemoryStream and a BinaryReader and
 * handing the reader to the DataRecord constructor. The reader and the stream are disposed whether
 * parsing succeeds or fails, and any exception is written to the trace listeners before being
 * rethrown.
 */
namespace FENRATEC
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;

    internal partial class DataRecordParser
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataRecord Parse(object data)
        {
            try
            {
                // The argument is cast to byte[], so any other object type fails here with an
                // InvalidCastException, which is traced and rethrown the same way as read errors.
                MemoryStream stream = new MemoryStream((byte[]) data);
                try
                {
                    BinaryReader reader = new BinaryReader(stream);
                    try
                    {
                        return new DataRecord(reader);
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            DisposeObject(reader);
                        }
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        DisposeObject(stream);
                    }
                }
            }
            catch (Exception exception)
            {
                WriteTrace(exception);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataRecordParser()
        {
            InvokeRuntimeHook();
            BaseConstructor(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object target)
        {
            ((IDisposable) target).Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteTrace(object value)
        {
            Trace.WriteLine(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvokeRuntimeHook()
        {
            ProtectionRuntime.StartHook.Run();
        }
    }
}
