// Replacement of the vendor's command channel: a memory-mapped file in the temp folder (byte 0 = in-progress flag, then int32 length and the UTF-8 result).
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using dorrono.Base;

namespace dorronoLibrary.dorrono.Base
{
    public interface IMMFCommandInterface
    {
        bool acadCommandInProgress { get; set; }

        string acadCommandResult { get; set; }
    }

    public class MMFCommandInterface : IMMFCommandInterface
    {
        private const long Capacity = 65536;
        private const int FlagOffset = 0;
        private const int LengthOffset = 1;
        private const int ResultOffset = 5;
        private static readonly object _lock = new object();

        private static string FilePath
        {
            get { return Path.Combine(Path.GetTempPath(), "dorronoMMFCommandInterface.mmf"); }
        }

        public MMFCommandInterface()
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "MMFCommandInterface on " + FilePath);
        }

        public bool acadCommandInProgress
        {
            get { return Access(view => view.ReadByte(FlagOffset) != 0); }
            set { Access(view => { view.Write(FlagOffset, (byte)(value ? 1 : 0)); return true; }); }
        }

        public string acadCommandResult
        {
            get
            {
                return Access(view =>
                {
                    int length = view.ReadInt32(LengthOffset);
                    if (length < 0 || length > Capacity - ResultOffset)
                    {
                        dorronoLogging.Log(CoderE.General, SeverityE.Error, "MMFCommandInterface: invalid result length " + length);
                        return "";
                    }
                    byte[] bytes = new byte[length];
                    view.ReadArray(ResultOffset, bytes, 0, length);
                    return Encoding.UTF8.GetString(bytes);
                });
            }
            set
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
                if (bytes.Length > Capacity - ResultOffset)
                {
                    throw new ArgumentException("MMFCommandInterface: the result is longer than " + (Capacity - ResultOffset) + " bytes");
                }
                Access(view =>
                {
                    view.WriteArray(ResultOffset, bytes, 0, bytes.Length);
                    view.Write(LengthOffset, bytes.Length);
                    return true;
                });
            }
        }

        private static T Access<T>(Func<MemoryMappedViewAccessor, T> action)
        {
            lock (_lock)
            {
                using (MemoryMappedFile map = MemoryMappedFile.CreateFromFile(FilePath, FileMode.OpenOrCreate, null, Capacity))
                using (MemoryMappedViewAccessor view = map.CreateViewAccessor())
                {
                    return action(view);
                }
            }
        }
    }
}
