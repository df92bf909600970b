/*
 * Turns a DbProviderType into an ADO.NET DbProviderFactory by its provider invariant name, and
 * builds SQLite connection strings. Factory lookup goes through DbProviderFactories, so the named
 * provider must be registered, or GetFactory throws.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace RaldaZa.Framework.FileRecycle.Common
{
    internal static class DbHelpUtil
    {
        internal static DbProviderFactory GetDbProviderFactory(string providername)
        {
            return DbProviderFactories.GetFactory(providername);
        }

        /// <summary>
        /// SqlServer2000, SqlServer and any value without its own case all resolve to
        /// System.Data.SqlClient. Only Oracle, OleDb and SqLite select a different provider.
        /// </summary>
        internal static DbProviderFactory GetDbProviderFactory(this DbProviderType dbProviderType)
        {
            DbProviderFactory factory = null;
            switch (dbProviderType)
            {
                case DbProviderType.SqlServer2000:
                    {
                        factory = GetDbProviderFactory("System.Data.SqlClient");
                        break;
                    }
                case DbProviderType.SqlServer:
                    {
                        factory = GetDbProviderFactory("System.Data.SqlClient");
                        break;
                    }
                case DbProviderType.Oracle:
                    {
                        factory = GetDbProviderFactory("System.Data.OracleClient");
                        break;
                    }
                case DbProviderType.OleDb:
                    {
                        factory = GetDbProviderFactory("System.Data.OleDb");
                        break;
                    }
                case DbProviderType.SqLite:
                    {
                        factory = GetDbProviderFactory("System.Data.SQLite");
                        break;
                    }
                default:
                    {
                        factory = GetDbProviderFactory("System.Data.SqlClient");
                        break;
                    }
            }
            return factory;
        }

        /// <summary>
        /// dbPath is appended straight after the |DataDirectory| token, which ADO.NET replaces with
        /// the application's data directory. For example, "recycle.db" with no password gives "Data
        /// Source=|DataDirectory|recycle.db;Version=3;Password=".
        /// </summary>
        internal static string GetSqliteConnectionString(string dbPath, string pwd = "")
        {
            return "Data Source=|DataDirectory|" + dbPath + ";Version=3;Password=" + pwd;
        }
    }
}
