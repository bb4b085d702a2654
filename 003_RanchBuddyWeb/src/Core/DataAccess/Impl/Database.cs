using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Mono.Data.Sqlite;

namespace RanchBuddy.Core.DataAccess.Impl
{
    /// <summary>
    /// The site's SQLite database, named by the "RanchBuddy" connection string of Web.config. Its
    /// schema and seed rows are App_Data/RanchBuddy.sql.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Opens a connection to the database.
        /// </summary>
        public static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["RanchBuddy"].ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a query whose values are the parameters @p0, @p1 ... and maps each row it returns.
        /// </summary>
        public static List<T> Query<T>(string sql, Func<IDataRecord, T> map, params object[] values)
        {
            List<T> result = new List<T>();
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                using (IDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        result.Add(map(reader));
            }
            return result;
        }

        /// <summary>
        /// Runs a statement whose values are the parameters @p0, @p1 ... and gives the number of rows
        /// it changed.
        /// </summary>
        public static int Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                return command.ExecuteNonQuery();
            }
        }
    }
}
