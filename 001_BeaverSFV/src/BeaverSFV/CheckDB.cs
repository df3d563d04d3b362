/*
 * Keeps a local Firebird database of SFV files that have already passed verification, so later
 * runs can skip them. The first connection request in a process creates the database file and its
 * folder if they are missing, then runs the BeaverSFV.sql schema script. After that every
 * connection reuses the same path. CheckExistance and AddFile each open a short-lived connection,
 * call a stored procedure and ignore database errors.
 */
using System;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using System.Data;
using System.IO;

namespace BrileRex.Applications.BeaverSFV
{
    static class CheckDB
    {
        /// <summary>
        /// Set only after CreateDatabase returns, so later connections skip the file check.
        /// CreateDatabase either returns true or throws, so a failed creation leaves this false and
        /// the next connection tries again.
        /// </summary>
        private static bool _checkedDatabase = false;
        /// <summary>
        /// The database sits under the user's local application data folder. Creation and every
        /// later connection share this one string. Pooling is off, so disposing each connection
        /// closes it fully.
        /// </summary>
        private static string _connectionString = "ServerType=1;User=SYSDBA;Password=masterkey;Dialect=3;Database=" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\CrazyBeaver Software\BeaverSFV\BeaverSFV.fdb" + ";Pooling=false";

        private static FbConnection GetConnection()
        {
            if (!_checkedDatabase)
            {
                _checkedDatabase = CreateDatabase();
            }

            FbConnection cn = new FbConnection(_connectionString);
            cn.Open();
            return cn;
        }

        private static bool CreateDatabase()
        {
            // Reads the Database entry back out of the connection string, so the existence check
            // looks at the same path the connections open.
            string database = new FbConnectionStringBuilder(_connectionString).Database;
            if (!File.Exists(database))
            {
                // Needed on a first run, when the application data subfolder does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(database));
                FbConnection.CreateDatabase(_connectionString);
                using (FbConnection cn = new FbConnection(_connectionString))
                {
                    cn.Open();
                    // The relative path resolves against the current directory, which Main sets to
                    // the executable's folder before the worker thread starts.
                    FbScript script = new FbScript(File.ReadAllText("BeaverSFV.sql"));
                    script.Parse();
                    FbBatchExecution batch = new FbBatchExecution(cn);
                    batch.AppendSqlStatements(script);
                    batch.Execute();
                }
            }
            return true;
        }

        public static bool CheckExistance(string SFVFile)
        {
            using (FbConnection cn = GetConnection())
            {
                FbCommand cmd = new FbCommand("SPCHECKFORFILE", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // The name is sent wrapped in single quotes. AddFile stores it the same way, so
                // the two calls must keep matching formats or lookups will miss.
                cmd.Parameters.AddWithValue("NAME", "'" + SFVFile + "'");
                try
                {

                    FbDataReader rdr = cmd.ExecuteReader();
                    // A row whose first column is anything but "0" counts as already checked. No
                    // row, a "0", or an exception while reading all return false, so the file is
                    // verified again.
                    if (rdr.Read() && rdr[0].ToString() != "0")
                    {
                        rdr.Close();
                        return true;
                    }
                    else
                    {
                        rdr.Close();
                        return false;
                    }
                }
                catch
                {
                }
                return false;
            }
        }

        public static void AddFile(string SFVFile)
        {
            using (FbConnection cn = GetConnection())
            {
                FbCommand cmd = new FbCommand("SPINSERTCHECKEDFILE", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("NAME", "'" + SFVFile + "'");
                try
                {
                    // If recording fails it is ignored; the SFV file is simply checked again on
                    // the next run.
                    cmd.ExecuteNonQuery();
                }
                catch { }
            }
        }
    }
}
