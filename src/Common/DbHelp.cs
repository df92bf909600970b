using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Runtime.InteropServices;

namespace RaldaZa.Framework.FileRecycle.Common
{
    /// <summary>
    /// Runs one SQL statement per call on a connection of its own, opened for that call and closed
    /// when it is done; a reader closes its connection when it is disposed.
    /// </summary>
    internal class DbHelp
    {
        private readonly DbProviderFactory _factory;
        private readonly string _connectionString;

        static DbHelp()
        {
            // The connection string always carries Password=, so the native SQLite must implement
            // sqlite3_key: SQLite3 Multiple Ciphers stands in for the plain e_sqlite3.
            NativeLibrary.SetDllImportResolver(typeof(SQLiteConnection).Assembly,
                (name, assembly, searchPath) => name == "e_sqlite3"
                    ? NativeLibrary.Load("sqlite3mc", assembly, searchPath)
                    : IntPtr.Zero);
            // On .NET, GetFactory finds only registered providers, where .NET Framework read them
            // from configuration.
            DbProviderFactories.RegisterFactory("System.Data.SQLite", SQLiteFactory.Instance);
        }

        public DbHelp(DbProviderType dbProviderType, string connectionString)
        {
            _factory = dbProviderType.GetDbProviderFactory();
            _connectionString = connectionString;
        }

        private DbCommand CreateCommand(string sql)
        {
            var connection = _factory.CreateConnection();
            connection.ConnectionString = _connectionString;
            connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = sql;
            return command;
        }

        public int ExecuteNonQuery(string sql)
        {
            using (var command = CreateCommand(sql))
            using (command.Connection)
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(string sql)
        {
            using (var command = CreateCommand(sql))
            using (command.Connection)
            {
                return command.ExecuteScalar();
            }
        }

        public DbDataReader ExecuteReader(string sql)
        {
            return CreateCommand(sql).ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
