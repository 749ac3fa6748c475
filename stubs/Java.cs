// Stand-in for Xamarin.Android's Java.Util.Zip and Java.Lang bindings, on System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace Java.Util.Zip
{
    public class ZipEntry
    {
        /// <summary>
        /// A null name is kept here, where Java's ZipEntry constructor throws.
        /// </summary>
        public ZipEntry(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Writes a zip archive into a stream; the stream stays open.</summary>
    public class ZipOutputStream : IDisposable
    {
        ZipArchive archive;
        Stream entry;

        public ZipOutputStream(Stream stream) { archive = new ZipArchive(stream, ZipArchiveMode.Create, true); }

        public void PutNextEntry(ZipEntry e)
        {
            entry?.Dispose();
            // A repeated name is written again here, where Java's ZipOutputStream throws a
            // ZipException for a duplicate entry.
            entry = archive.CreateEntry(e.Name).Open();
        }

        public void Write(byte[] buffer, int offset, int count) => entry.Write(buffer, offset, count);

        public void Finish()
        {
            entry?.Dispose();
            entry = null;
            archive?.Dispose();
            archive = null;
        }

        public void Dispose() => Finish();
    }

    /// <summary>Reads the entries of a zip archive from a stream, one byte at a time.</summary>
    public class ZipInputStream : IDisposable
    {
        readonly ZipArchive archive;
        int next;
        Stream entry;

        public ZipInputStream(Stream stream) { archive = new ZipArchive(stream, ZipArchiveMode.Read, true); }

        public ZipEntry NextEntry
        {
            get
            {
                entry?.Dispose();
                entry = null;
                if (next >= archive.Entries.Count) return null;
                var e = archive.Entries[next++];
                entry = e.Open();
                return new ZipEntry(e.FullName);
            }
        }

        public int Read() => entry == null ? -1 : entry.ReadByte();

        public void Dispose() { entry?.Dispose(); archive.Dispose(); }
    }
}

namespace Java.Lang
{
    public static class Character
    {
        public static char ToUpperCase(char c) => char.ToUpperInvariant(c);
    }
}
