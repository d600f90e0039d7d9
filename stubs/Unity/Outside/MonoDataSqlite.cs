// Stand-in for Mono.Data.Sqlite (Unity's SQLite provider), handing the work to Microsoft.Data.Sqlite.
// Only what DBManager uses: the connection string "URI=file:<path>" opens that file, and parameters named
// without '@' bind to the SQL's @Name placeholders.
using System;
using Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection(string connectionString) : base(ToMicrosoft(connectionString))
        {
        }

        // Mono's "URI=file:<path>" becomes "Data Source=<path>". Pooling is off as under Mono, so Close
        // releases the file.
        private static string ToMicrosoft(string connectionString)
        {
            const string uri = "URI=file:";
            string path = connectionString.StartsWith(uri, StringComparison.OrdinalIgnoreCase)
                ? connectionString.Substring(uri.Length)
                : new SqliteConnectionStringBuilder(connectionString).DataSource;
            return new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString();
        }

        public new SqliteCommand CreateCommand()
        {
            return new SqliteCommand { Connection = this };
        }
    }

    public class SqliteCommand : Microsoft.Data.Sqlite.SqliteCommand
    {
        public new SqliteDataReader ExecuteReader()
        {
            return new SqliteDataReader(base.ExecuteReader());
        }
    }

    // Microsoft.Data.Sqlite binds a name without a prefix to @Name (or $Name, :Name), as Mono does.
    public class SqliteParameter : Microsoft.Data.Sqlite.SqliteParameter
    {
    }

    public class SqliteDataReader : IDisposable
    {
        private readonly Microsoft.Data.Sqlite.SqliteDataReader reader;

        internal SqliteDataReader(Microsoft.Data.Sqlite.SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public int GetValues(object[] values)
        {
            return reader.GetValues(values);
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
