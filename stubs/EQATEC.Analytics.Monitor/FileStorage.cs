// Stand-in for the outside EQATEC analytics monitor's storage: one text file, <name>.log, in the
// folder it is given, that records what the monitor would have sent.
using System.IO;

namespace EQATEC.Analytics.Monitor {
	class FileStorage : IStorage {
		readonly string FilePath;

		public FileStorage(string path, string name) {
			FilePath = Path.Combine(path, name + ".log");
		}

		public void Append(string line) {
			lock ( typeof(FileStorage) ) {
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				if ( !File.Exists(FilePath) ) File.WriteAllText(FilePath, "# Stand-in for the EQATEC analytics monitor: what would have been sent to the analytics service\n");
				File.AppendAllText(FilePath, line + "\n");
			}
		}
	}
}
