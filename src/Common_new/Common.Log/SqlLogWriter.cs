/*
 * Stores each message as one row in a SQLite Log table, opening a new connection from
 * LogHelper.LogSqlConnection for every message and creating the table if it is absent.
 */
using System;
using Microsoft.Data.Sqlite;
namespace Common.Log
{
    public class SqlLogWriter : ILogWriter
    {
        public void WriteLogInfo(MsgInfo msg)
        {
            using (SqliteConnection connection = new SqliteConnection(LogHelper.LogSqlConnection))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // Both statements run from one command text; the CREATE does nothing once the
                // table exists, and the values are bound as parameters rather than spliced into
                // the SQL.
                command.CommandText = "CREATE TABLE IF NOT EXISTS Log (Caption TEXT, Content TEXT, ErrLevel TEXT, AddTime TEXT, FileNamePath TEXT);"
                    + "INSERT INTO Log (Caption, Content, ErrLevel, AddTime, FileNamePath) VALUES (@Caption, @Content, @ErrLevel, @AddTime, @FileNamePath);";
                // A null Caption or Content is stored as SQL NULL; the two enums are stored by
                // name.
                command.Parameters.AddWithValue("@Caption", (object)msg.Caption ?? DBNull.Value);
                command.Parameters.AddWithValue("@Content", (object)msg.Content ?? DBNull.Value);
                command.Parameters.AddWithValue("@ErrLevel", msg.ErrLevel.ToString());
                command.Parameters.AddWithValue("@AddTime", msg.AddTime);
                command.Parameters.AddWithValue("@FileNamePath", msg.FileNamePath.ToString());
                command.ExecuteNonQuery();
            }
        }
    }
}
