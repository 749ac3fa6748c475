using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace GameEngine.Database
{
	/// <summary>
	/// Named SQLite connections (the game opens "main" on cricket.db in the write folder). Queries
	/// give rows of column values, with SQL NULL as null. With caching on for a connection, the
	/// rows of each query text are kept and given again until the next command changes the data.
	/// A failing command throws; a failing query is logged and gives null.
	/// </summary>
	public class DatabaseManager
	{
		private static DatabaseManager instance;

		private const int SQLITE_DBCONFIG_DQS_DML = 1013;
		private const int SQLITE_DBCONFIG_DQS_DDL = 1014;

		private class Connection
		{
			public SqliteConnection Sqlite;
			public bool Caching;
			public Dictionary<string, List<List<object>>> Cache = new Dictionary<string, List<List<object>>>();
		}

		private Dictionary<string, Connection> connections = new Dictionary<string, Connection>();

		public static DatabaseManager Instance
		{
			get
			{
				if (instance == null)
					instance = new DatabaseManager();
				return instance;
			}
		}

		/// <summary>
		/// Opens the database file under name. With create set a missing file is created; with
		/// readOnly set nothing can be written; pooling keeps the native connection for reuse.
		/// </summary>
		public void OpenConnection(string name, string filename, bool create, bool caching, bool readOnly, bool pooling)
		{
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
			builder.DataSource = filename;
			builder.Mode = readOnly ? SqliteOpenMode.ReadOnly : (create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite);
			builder.Pooling = pooling;

			Connection connection = new Connection();
			connection.Sqlite = new SqliteConnection(builder.ToString());
			connection.Sqlite.Open();
			// The game's SQL quotes its text values with double quotes. The bundled SQLite
			// reads those as column names unless double-quoted strings are turned back on.
			SQLitePCL.raw.sqlite3_db_config(connection.Sqlite.Handle, SQLITE_DBCONFIG_DQS_DML, 1, out _);
			SQLitePCL.raw.sqlite3_db_config(connection.Sqlite.Handle, SQLITE_DBCONFIG_DQS_DDL, 1, out _);
			connection.Caching = caching;
			lock (connections)
			{
				if (connections.ContainsKey(name))
					connections[name].Sqlite.Close();
				connections[name] = connection;
			}
		}

		private Connection Get(string name)
		{
			lock (connections)
			{
				return connections[name];
			}
		}

		public bool GetCaching(string name)
		{
			return Get(name).Caching;
		}

		public void SetCaching(string name, bool caching)
		{
			Get(name).Caching = caching;
		}

		public void ExecuteCommand(string name, string sql)
		{
			Connection connection = Get(name);
			lock (connection)
			{
				using (SqliteCommand command = connection.Sqlite.CreateCommand())
				{
					command.CommandText = sql;
					command.ExecuteNonQuery();
				}
				connection.Cache.Clear();
			}
		}

		public List<List<object>> ExecuteQuery(string name, string sql)
		{
			Connection connection = Get(name);
			lock (connection)
			{
				List<List<object>> rows;
				if (connection.Caching && connection.Cache.TryGetValue(sql, out rows))
					return rows;
				try
				{
					rows = new List<List<object>>();
					using (SqliteCommand command = connection.Sqlite.CreateCommand())
					{
						command.CommandText = sql;
						using (SqliteDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								List<object> row = new List<object>();
								for (int i = 0; i < reader.FieldCount; i++)
									row.Add(reader.IsDBNull(i) ? null : reader.GetValue(i));
								rows.Add(row);
							}
						}
					}
				}
				catch (SqliteException e)
				{
					global::Resources.Logs.LogManager.Instance.AddException(e);
					return null;
				}
				if (connection.Caching)
					connection.Cache[sql] = rows;
				return rows;
			}
		}

		/// <summary>
		/// The first column of the first row as text, or null when there is no row or it is NULL.
		/// </summary>
		public string ExecuteScalar(string name, string sql)
		{
			Connection connection = Get(name);
			lock (connection)
			{
				using (SqliteCommand command = connection.Sqlite.CreateCommand())
				{
					command.CommandText = sql;
					object value = command.ExecuteScalar();
					return value == null || value is DBNull ? null : value.ToString();
				}
			}
		}

		public bool DoesTableExist(string name, string table)
		{
			Connection connection = Get(name);
			lock (connection)
			{
				using (SqliteCommand command = connection.Sqlite.CreateCommand())
				{
					command.CommandText = "select count(*) from sqlite_master where type = 'table' and name = $table";
					command.Parameters.AddWithValue("$table", table);
					return Convert.ToInt64(command.ExecuteScalar()) > 0;
				}
			}
		}

		/// <summary>
		/// Creates the table with an integer key column that numbers the rows by itself (an insert
		/// of NULL there takes the next number), followed by the given columns and types.
		/// </summary>
		public void CreateTable(string name, string table, string key, string[] columns, string[] types)
		{
			string sql = "create table " + table + " (" + key + " integer primary key";
			for (int i = 0; i < columns.Length; i++)
				sql += ", " + columns[i] + " " + types[i];
			ExecuteCommand(name, sql + ")");
		}

		/// <summary>
		/// Closes every connection.
		/// </summary>
		public static void Stop()
		{
			if (instance == null)
				return;
			lock (instance.connections)
			{
				foreach (Connection connection in instance.connections.Values)
					connection.Sqlite.Close();
				instance.connections.Clear();
			}
		}
	}
}
