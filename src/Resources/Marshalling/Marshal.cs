using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Cricket.Resources.Marshalling
{
	/// <summary>
	/// Turns a [Serializable] object into a string and back, e.g. to clone a player description.
	/// The object's type travels inside the string, so Deserialize needs only its name for the
	/// caller's record.
	/// </summary>
	public static class Marshal
	{
		public static string Serialize(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, value);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		public static object Deserialize(string data, string type)
		{
			using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
			{
				return new BinaryFormatter().Deserialize(stream);
			}
		}
	}
}
