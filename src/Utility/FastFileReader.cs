using System;
using System.IO;

namespace Cricket.Utility
{
	/// <summary>
	/// The text reader the data tables, saves and configs are read with: ReadLine for one value
	/// per line, Read and Peek for single characters, EndOfStream, Close. A path names a file on
	/// disk (saves and rosters in the write folder); packaged assets are opened first with
	/// Game.Asset and handed over as a stream. Text is UTF-8, as the game's StreamWriters write
	/// it, and both "\n" and "\r\n" end a line.
	/// </summary>
	public class FastFileReader : StreamReader
	{
		public FastFileReader(string path) : base(path)
		{
		}

		public FastFileReader(Stream stream) : base(stream)
		{
		}
	}
}
