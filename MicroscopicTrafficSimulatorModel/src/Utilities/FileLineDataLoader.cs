/*
 * Reads a text file lazily, yielding each line split on whitespace.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Microscopic_Traffic_Simulator___Model.Utilities
{
    internal class FileLineDataLoader
    {
        private string path;

        internal FileLineDataLoader(string path)
        {
            this.path = path;
        }

        internal IEnumerable<string[]> GetLinesWithData()
        {
            using (var reader = new StreamReader(path))
            {
                string line;
                string[] data;

                // Stops at end of file or at the first empty line, and the file stays open until
                // enumeration ends or is disposed.
                while (!String.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    data = line.Split();
                    yield return data;
                }
            }
        }
    }
}
