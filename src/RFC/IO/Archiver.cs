using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace RFC.IO
{
    /// <summary>
    /// A project file: one SQLite database that holds named entries (byte streams, in the table
    /// <see cref="FILES_TABLE"/>) and the relational tables reached through <see cref="database"/>.
    /// </summary>
    public class Archiver : IDisposable
    {
        /// <summary>
        /// The table of the named entries: key (text, primary key) and data (blob).
        /// </summary>
        public const string FILES_TABLE = "archive_files";

        private readonly SqliteConnection _connection;
        private SqliteTransaction _transaction;
        private readonly Database _database;

        private Archiver(string path, SqliteOpenMode mode)
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = mode,
                Pooling = false,
            };
            _connection = new SqliteConnection(builder.ToString());
            _connection.Open();
            _database = new Database(_connection, () => _transaction);
        }

        /// <summary>
        /// Opens the project file at <paramref name="path"/> (read-write where the file allows it).
        /// </summary>
        public static Archiver open_at(string path)
        {
            return new Archiver(path, SqliteOpenMode.ReadWrite);
        }

        /// <summary>
        /// The file's relational tables; commands join the transaction in progress.
        /// </summary>
        public Database database => _database;

        #region Entries

        /// <summary>
        /// True if the entry <paramref name="key"/> exists.
        /// </summary>
        public bool file_exists(string key)
        {
            if (!_database.table_exists(FILES_TABLE))
                return false;
            using (SqliteCommand command = _command($"SELECT COUNT(*) FROM {FILES_TABLE} WHERE key = $key"))
            {
                command.Parameters.AddWithValue("$key", key);
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// The entry's bytes as a readable, seekable stream at position 0; null if there is no such entry.
        /// </summary>
        public Stream deserialize(string key)
        {
            byte[] bytes = _read_entry(key);
            return bytes == null ? null : new MemoryStream(bytes, false);
        }

        /// <summary>
        /// A writable stream whose bytes replace the entry <paramref name="key"/> (created if missing)
        /// when the stream is disposed.
        /// </summary>
        public Stream serialize_overwrite(string key)
        {
            return new EntryWriteStream(this, key);
        }

        /// <summary>
        /// Stores the file <paramref name="source_path"/> as the entry <paramref name="key"/>, replacing
        /// any entry of that key.
        /// </summary>
        public void create_file_from_file(string key, string source_path)
        {
            _write_entry(key, File.ReadAllBytes(source_path));
        }

        /// <summary>
        /// Writes the entry <paramref name="key"/> to the file <paramref name="destination_path"/>
        /// (overwritten); throws <see cref="FileNotFoundException"/> if there is no such entry.
        /// </summary>
        public void extract_file(string key, string destination_path)
        {
            byte[] bytes = _read_entry(key);
            if (bytes == null)
                throw new FileNotFoundException($"The archive has no entry '{key}'.", key);
            File.WriteAllBytes(destination_path, bytes);
        }

        /// <summary>
        /// Deletes the entry <paramref name="key"/> if it exists.
        /// </summary>
        public void remove_file(string key)
        {
            if (!_database.table_exists(FILES_TABLE))
                return;
            using (SqliteCommand command = _command($"DELETE FROM {FILES_TABLE} WHERE key = $key"))
            {
                command.Parameters.AddWithValue("$key", key);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The keys of the entries. <c>archive.files -= keys</c> deletes those entries.
        /// </summary>
        public FileSet files
        {
            get => new FileSet(this);
            set { }
        }

        /// <summary>
        /// The entries of an archive, by key.
        /// </summary>
        public sealed class FileSet : IEnumerable<string>
        {
            private readonly Archiver _archive;

            internal FileSet(Archiver archive)
            {
                _archive = archive;
            }

            /// <summary>
            /// Deletes the entries <paramref name="keys"/> from the archive (missing ones are skipped).
            /// </summary>
            public static FileSet operator -(FileSet files, IEnumerable<string> keys)
            {
                foreach (string key in keys)
                    files._archive.remove_file(key);
                return files;
            }

            /// <summary>
            /// Deletes the entry <paramref name="key"/> from the archive.
            /// </summary>
            public static FileSet operator -(FileSet files, string key)
            {
                files._archive.remove_file(key);
                return files;
            }

            /// <summary>
            /// The keys of the archive's entries, in key order.
            /// </summary>
            public IEnumerator<string> GetEnumerator()
            {
                var keys = new List<string>();
                if (_archive._database.table_exists(FILES_TABLE))
                {
                    using (SqliteCommand command = _archive._command($"SELECT key FROM {FILES_TABLE} ORDER BY key"))
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            keys.Add(reader.GetString(0));
                    }
                }
                return keys.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private sealed class EntryWriteStream : MemoryStream
        {
            private readonly Archiver _archive;
            private readonly string _key;
            private bool _written;

            public EntryWriteStream(Archiver archive, string key)
            {
                _archive = archive;
                _key = key;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && !_written)
                {
                    _written = true;
                    _archive._write_entry(_key, ToArray());
                }
                base.Dispose(disposing);
            }
        }

        private byte[] _read_entry(string key)
        {
            if (!_database.table_exists(FILES_TABLE))
                return null;
            using (SqliteCommand command = _command($"SELECT data FROM {FILES_TABLE} WHERE key = $key"))
            {
                command.Parameters.AddWithValue("$key", key);
                object data = command.ExecuteScalar();
                if (data == null || data is DBNull)
                    return null;
                return (byte[])data;
            }
        }

        private void _write_entry(string key, byte[] bytes)
        {
            using (SqliteCommand create = _command($"CREATE TABLE IF NOT EXISTS {FILES_TABLE} (key TEXT PRIMARY KEY, data BLOB NOT NULL)"))
                create.ExecuteNonQuery();
            using (SqliteCommand command = _command($"INSERT OR REPLACE INTO {FILES_TABLE} (key, data) VALUES ($key, $data)"))
            {
                command.Parameters.AddWithValue("$key", key);
                command.Parameters.Add("$data", SqliteType.Blob).Value = bytes;
                command.ExecuteNonQuery();
            }
        }

        private SqliteCommand _command(string sql)
        {
            SqliteCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;
            return command;
        }

        #endregion

        #region Transaction

        /// <summary>
        /// Writes the project file at <paramref name="path"/> in one transaction: a copy of the existing
        /// file is made first (failure: <see cref="ArchiverBackupException"/>, nothing written), then
        /// <paramref name="body"/> runs on the open archive and the transaction commits. If the body or the
        /// commit fails, the transaction is rolled back and the file is restored from the copy (a file that
        /// did not exist before is removed). A database failure is rethrown as
        /// <see cref="ArchiverWriteException"/>; any other exception of the body is rethrown as it is.
        /// The copy is deleted afterwards.
        /// </summary>
        public static void save_transaction_with_backup(string path, Action<Archiver> body)
        {
            string full_path = Path.GetFullPath(path);
            bool existed = File.Exists(full_path);
            string backup_path = null;
            if (existed)
            {
                try
                {
                    backup_path = full_path + ".backup";
                    File.Copy(full_path, backup_path, true);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    throw new ArchiverBackupException(e.Message, e);
                }
                if (!Database.is_valid_database(full_path))
                {
                    // Not a database (e.g. a legacy zip): it is replaced, the backup keeps the old bytes.
                    try
                    {
                        File.Delete(full_path);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        throw new ArchiverWriteException(e.Message, e);
                    }
                }
            }

            bool committed = false;
            try
            {
                using (var archive = new Archiver(full_path, SqliteOpenMode.ReadWriteCreate))
                {
                    archive._transaction = archive._connection.BeginTransaction();
                    try
                    {
                        body(archive);
                        archive._transaction.Commit();
                        committed = true;
                    }
                    finally
                    {
                        if (!committed)
                            archive._transaction.Rollback();
                        archive._transaction.Dispose();
                        archive._transaction = null;
                    }
                }
            }
            catch (SqliteException e)
            {
                _restore(full_path, backup_path, existed);
                throw new ArchiverWriteException(e.Message, e);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                _restore(full_path, backup_path, existed);
                throw new ArchiverWriteException(e.Message, e);
            }
            catch
            {
                _restore(full_path, backup_path, existed);
                throw;
            }

            if (backup_path != null)
                File.Delete(backup_path);
        }

        private static void _restore(string path, string backup_path, bool existed)
        {
            try
            {
                if (existed && backup_path != null)
                {
                    File.Copy(backup_path, path, true);
                    File.Delete(backup_path);
                }
                else if (!existed && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // The backup stays beside the file for the user.
            }
        }

        #endregion

        /// <summary>
        /// Closes the file.
        /// </summary>
        public void Dispose()
        {
            _transaction?.Dispose();
            _transaction = null;
            _connection.Dispose();
        }
    }

    /// <summary>
    /// Thrown when the copy of a project file made before a save cannot be written; nothing was saved.
    /// </summary>
    public class ArchiverBackupException : Exception
    {
        /// <summary>
        /// An exception with the cause's message.
        /// </summary>
        public ArchiverBackupException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown when a project file cannot be written; the file was restored to what it held before.
    /// </summary>
    public class ArchiverWriteException : Exception
    {
        /// <summary>
        /// An exception with the cause's message.
        /// </summary>
        public ArchiverWriteException(string message, Exception inner = null) : base(message, inner) { }
    }
}
