using System;
using System.IO;

namespace Resources.Logs
{
	/// <summary>
	/// Message levels; the game also passes them as plain numbers (0 for information, 2 for
	/// errors).
	/// </summary>
	public enum LOG_TYPE
	{
		INFO = 0,
		WARNING = 1,
		ERROR = 2,
		USER_ERROR = 3,
		DEBUG = 4
	}

	/// <summary>
	/// Appends time-stamped messages to log.txt in the write folder. The file is opened on the
	/// first message and stays open until Close; messages may come from any thread.
	/// </summary>
	public class LogManager
	{
		private static LogManager instance;
		private StreamWriter writer;

		public static LogManager Instance
		{
			get
			{
				if (instance == null)
					instance = new LogManager();
				return instance;
			}
		}

		public void AddMessage(LOG_TYPE type, string message)
		{
			lock (this)
			{
				if (writer == null)
				{
					writer = new StreamWriter(Cricket.Main.Game.WriteFolder + "log.txt", true);
					writer.AutoFlush = true;
				}
				writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + message);
			}
		}

		public void AddMessage(int type, string message)
		{
			AddMessage((LOG_TYPE)type, message);
		}

		public void AddException(Exception e)
		{
			AddMessage(LOG_TYPE.ERROR, e.ToString());
		}

		public void Close()
		{
			lock (this)
			{
				if (writer != null)
					writer.Close();
				writer = null;
			}
		}

		/// <summary>
		/// Writes the exception in full to its own time-stamped file in the write folder, for a
		/// failure that ends the process.
		/// </summary>
		public static void GenerateExceptionReport(Exception e)
		{
			File.WriteAllText(Cricket.Main.Game.WriteFolder + "crash_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt", e.ToString());
		}
	}
}
