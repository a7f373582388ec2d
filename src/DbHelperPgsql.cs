/*
 * Runs SQL against PostgreSQL through Npgsql, opening a new connection from one shared static
 * connection string on each call. ChangeConnectionString swaps that string for the whole process,
 * so every later call, from any caller, goes to the new database. The scalar and non-query methods
 * close their connection before returning. ExecuteReader hands its open connection to the returned
 * reader, so the caller must dispose the reader.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace MimeNia.DBHelper
{
    public static class DbHelperPgsql
    {
        /// <summary>
        /// Default target, used until ChangeConnectionString is called.
        /// </summary>
        private static string connectionString = "Server=127.0.0.1;Port=5432;User ID=appowner;Password=PASSWORD_PLACEHOLDER;Database=mimenia;";

        public static string ConnectionString
        {
            get { return connectionString; }
        }

        public static void ChangeConnectionString(string connectionString)
        {
            DbHelperPgsql.connectionString = connectionString;
        }

        /// <summary>
        /// Returns a command on an already opened connection, and the caller then owns that
        /// connection; each public method below disposes it or passes it on.
        /// </summary>
        private static NpgsqlCommand CreateCommand(string sql, CommandType type)
        {
            NpgsqlConnection connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return new NpgsqlCommand(sql, connection) { CommandType = type };
        }

        public static object ExecuteScalar(string sql, CommandType type)
        {
            using (NpgsqlCommand command = CreateCommand(sql, type))
            using (command.Connection)
                return command.ExecuteScalar();
        }

        public static int ExecuteNonQuery(string sql, CommandType type)
        {
            using (NpgsqlCommand command = CreateCommand(sql, type))
            using (command.Connection)
                return command.ExecuteNonQuery();
        }

        public static int ExecuteNonQuery(List<string> sqls, CommandType type)
        {
            // No text is given here because each statement is set on this one command in the loop.
            using (NpgsqlCommand command = CreateCommand(null, type))
            using (command.Connection)
            using (NpgsqlTransaction transaction = command.Connection.BeginTransaction())
            {
                // Sums the affected-row counts, so statements touching 1 and 3 rows return 4, and
                // an empty list commits nothing and returns 0.
                int count = 0;
                foreach (string sql in sqls)
                {
                    command.CommandText = sql;
                    count += command.ExecuteNonQuery();
                }
                // This is reached only if every statement succeeds; otherwise the transaction is
                // disposed uncommitted and none of the batch is kept.
                transaction.Commit();
                return count;
            }
        }

        public static DbDataReader ExecuteReader(string sql, CommandType type)
        {
            // CloseConnection ties the connection's lifetime to the reader.
            return CreateCommand(sql, type).ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
