// Stand-in for the Flynet Viewer server's macro API (Flynet.SCWebControls.DebugLogs), written from this macro's calls.
using System.Collections.Generic;
using System.IO;

namespace Flynet.SCWebControls
{
    public static class DebugLogs
    {
        // One string[] a non-blank line: the name and the value, split at the first separator ('=' when none is given);
        // a line starting with '#' comes back as it is.
        public static List<string[]> ReadConfigFile(string fileName, char[] separators)
        {
            var lines = new List<string[]>();
            foreach (string raw in File.ReadAllLines(fileName))
            {
                string line = raw.Trim();
                if (line.Length == 0) continue;
                if (line.StartsWith("#")) { lines.Add(new[] { line }); continue; }
                string[] parts = line.Split(separators ?? new[] { '=' }, 2);
                for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim();
                lines.Add(parts);
            }
            return lines;
        }
    }
}
