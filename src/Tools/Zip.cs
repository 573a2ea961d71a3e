using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Assets.Plugins.Scripts.Tools
{
    public class Zip
    {
        /// <summary>
        /// Extracts every entry of zip under dir, calling progress(total, done) after each, then
        /// complete with the files' names relative to dir.
        /// </summary>
        public static void UnZip(string zip, string dir, Action<long, long> progress, Action<List<string>> complete)
        {
            List<string> files = new List<string>();
            using (ZipArchive archive = new ZipArchive(File.OpenRead(zip)))
            {
                long total = archive.Entries.Count;
                long done = 0;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(dir, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (entry.Name != string.Empty)
                    {
                        using (Stream input = entry.Open())
                        using (FileStream output = File.Create(path))
                        {
                            input.CopyTo(output);
                        }
                        files.Add(entry.FullName);
                    }
                    progress(total, ++done);
                }
            }
            complete(files);
        }
    }
}
