/*
 * Opens a writer for an output file without overwriting an existing one.
 */
using System.IO;

namespace Microscopic_Traffic_Simulator___Model.Utilities
{
    internal class FileDataStore
    {
        private string path;

        internal FileDataStore(string path)
        {
            this.path = path;
        }

        internal StreamWriter GetStreamWriter()
        {
            var finalPath = path;
            if (File.Exists(finalPath))
            {
                // Tries name_1, name_2 and so on, always built from the original path: if out.txt
                // and out_1.txt exist, the writer opens out_2.txt.
                int found = 1;
                do
                {
                    var filename = Path.GetFileNameWithoutExtension(path);
                    filename += "_" + found;
                    finalPath = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, filename + Path.GetExtension(path));
                    found++;
                } while (File.Exists(finalPath));
            }
            return new StreamWriter(finalPath);
        }
    }
}
