/*
 * Static helpers run MySQL statements through MySqlConnector, opening a fresh connection from a
 * static connection string for each call and disposing it before the call returns. ExecuteAdmin
 * uses admindb and every other method uses oradb, so the needed string must be assigned before
 * first use. Any exception is caught and written through LOG.Write with its type and message, then
 * turned into false or null, so callers must check return values rather than catch exceptions. The
 * overloads that take a MySqlCommand let the caller set CommandText and parameters; the helper
 * then attaches its own connection and forces CommandType.Text.
 */
using System;
using System.Data;
using MySqlConnector;

namespace WelraRex
{
	public class DBConnection
        {
                private static object LOCK = new object();
                #region database
                /// <summary>
                /// Connection string read only by ExecuteAdmin; it starts empty, so opening a
                /// connection fails and is logged until a real value is assigned.
                /// </summary>
                public static string admindb = string.Empty;
                /// <summary>
                /// Connection string read by every method except ExecuteAdmin, including getSysDate
                /// through ExecuteQueryR1.
                /// </summary>
                public static string oradb = string.Empty;
                public static string msdb = string.Empty;
                #endregion

                /// <summary>
                /// Runs the SQL text as given in autocommit mode. Returns true once execution
                /// finishes without an exception, even if no rows were affected, and false after
                /// logging any failure in opening or executing.
                /// </summary>
                public static bool ExecuteNonQuery(string SQL)
                {
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(oradb))
                                {
                                        conn.Open();
                                        using (MySqlCommand cmd = new MySqlCommand())
                                        {
                                                cmd.Connection = conn;
                                                cmd.CommandText = SQL;
                                                cmd.CommandType = CommandType.Text;
                                                // The affected-row count returned here is discarded,
                                                // so callers cannot tell an update that matched
                                                // nothing from one that changed rows.
                                                cmd.ExecuteNonQuery();
                                        }
                                }
                                return true;
                        }
                        catch (Exception ex)
                        {
                                LOG.Write("ExecuteNonQuery(string SQL) 오류: " + ex.GetType().ToString() + ex.Message);
                                return false;
                        }
                }

                /// <summary>
                /// Same as ExecuteNonQuery(string), but wraps the statement in an explicit
                /// transaction, so a multi-statement batch that fails partway has its earlier
                /// changes rolled back instead of kept.
                /// </summary>
                public static bool ExecuteNonQueryTRAN(string SQL)
                {
                        // Stays false unless Commit succeeds, so every failure path returns false
                        // without a separate return statement.
                        bool ret = false;
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(oradb))
                                {
                                        conn.Open();
                                        // The transaction must be started before the command is
                                        // given it, and Commit is reached only if ExecuteNonQuery
                                        // did not throw.
                                        MySqlTransaction tran = conn.BeginTransaction();
                                        using (MySqlCommand cmd = new MySqlCommand())
                                        {
                                                try
                                                {
                                                        cmd.Connection = conn;
                                                        cmd.CommandText = SQL;
                                                        cmd.CommandType = CommandType.Text;
                                                        cmd.Transaction = tran;
                                                        cmd.ExecuteNonQuery();
                                                        tran.Commit();
                                                        ret = true;
                                                }
                                                catch (Exception ex)
                                                {
                                                        // Undoes the uncommitted work; if Rollback itself
                                                        // throws, that exception escapes to the outer catch,
                                                        // which logs a second message and still returns
                                                        // false.
                                                        tran.Rollback();
                                                        LOG.Write("ExecuteNonQueryTRAN(string SQL) 오류: " + ex.GetType().ToString() + ex.Message);
                                                }
                                        }
                                }
                        }
                        catch (Exception ex)
                        {
                                // Catches failures outside the inner try, such as Open or
                                // BeginTransaction throwing, so those are logged once.
                                LOG.Write("ExecuteNonQueryTRAN(string SQL) 오류: " + ex.GetType().ToString() + ex.Message);
                        }
                        return ret;
                }

                /// <summary>
                /// The caller owns cmd and its parameters; this helper overwrites cmd.Connection
                /// and forces CommandType.Text, so a command set up as a stored procedure is run as
                /// text. The command is not disposed here, and afterwards its Connection points at
                /// the disposed connection until the next helper call reassigns it.
                /// </summary>
                public static bool ExecuteNonQuery(MySqlCommand cmd)
                {
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(oradb))
                                {
                                        conn.Open();
                                        cmd.Connection = conn;
                                        cmd.CommandType = CommandType.Text;
                                        cmd.ExecuteNonQuery();
                                }
                                return true;
                        }
                        catch (Exception ex)
                        {
                                LOG.Write("ExecuteNonQuery(MySqlCommand cmd) 오류: " + ex.GetType().ToString() + ex.Message);
                                return false;
                        }
                }

                /// <summary>
                /// Transactional form of ExecuteNonQuery(MySqlCommand): the command is enlisted in
                /// a new transaction, committed on success and rolled back on failure. Returns true
                /// only after a successful Commit.
                /// </summary>
                public static bool ExecuteNonQueryTRAN(MySqlCommand cmd)
                {
                        bool ret = false;
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(oradb))
                                {
                                        conn.Open();
                                        // Any existing cmd.Transaction is replaced by this one,
                                        // which belongs to the new connection.
                                        MySqlTransaction tran = conn.BeginTransaction();
                                        try
                                        {
                                                cmd.Connection = conn;
                                                cmd.CommandType = CommandType.Text;
                                                cmd.Transaction = tran;
                                                cmd.ExecuteNonQuery();
                                                tran.Commit();
                                                ret = true;
                                        }
                                        catch (Exception ex)
                                        {
                                                // A throwing Rollback falls through to the outer
                                                // catch; either way ret remains false.
                                                tran.Rollback();
                                                LOG.Write("ExecuteNonQueryTRAN(MySqlCommand cmd) 오류: " + ex.GetType().ToString() + ex.Message);
                                        }
                                }
                        }
                        catch (Exception ex)
                        {
                                LOG.Write("ExecuteNonQueryTRAN(MySqlCommand cmd) 오류: " + ex.GetType().ToString() + ex.Message);
                        }
                        return ret;
                }

                /// <summary>
                /// Loads the full result of the SQL text into a new DataTable. A query returning no
                /// rows gives an empty table with its columns, while any failure gives null, so
                /// callers must test for null before reading Rows.
                /// </summary>
                public static DataTable ExecuteQuery(string SQL)
                {
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(oradb))
                                {
                                        conn.Open();
                                        using (MySqlCommand cmd = new MySqlCommand())
                                        {
                                                cmd.Connection = conn;
                                                cmd.CommandText = SQL;
                                                cmd.CommandType = CommandType.Text;
                                                DataTable dt = new DataTable();
                                                using (MySqlDataAdapter ada = new MySqlDataAdapter())
                                                {
                                                        ada.SelectCommand = cmd;
                                                        // Fill reads every row into memory before the
                                                        // connection closes, so large results are held
                                                        // entirely by the returned table.
                                                        ada.Fill(dt);
                                                }
                                                // Returning inside the using blocks still disposes
                                                // the command and connection; the table is detached
                                                // from both.
                                                return dt;
                                        }
                                }
                        }
                        catch (Exception ex)
                        {
                                LOG.Write("ExecuteQuery(string SQL) 오류: " + ex.GetType().ToString() + ex.Message);
                                return null;
                        }
                }

                /// <summary>
                /// Same as ExecuteQuery(string) but with a caller-built command, so parameters set
                /// on cmd are sent; the command itself is left undisposed for the caller.
                /// </summary>
                public static DataTable ExecuteQuery(MySqlCommand cmd)
                {
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(oradb))
                                {
                                        conn.Open();
                                        cmd.Connection = conn;
                                        cmd.CommandType = CommandType.Text;
                                        DataTable dt = new DataTable();
                                        using (MySqlDataAdapter ada = new MySqlDataAdapter())
                                        {
                                                ada.SelectCommand = cmd;
                                                ada.Fill(dt);
                                        }
                                        return dt;
                                }
                        }
                        catch (Exception ex)
                        {
                                LOG.Write("ExecuteQuery(MySqlCommand cmd) 오류: " + ex.GetType().ToString() + ex.Message);
                                return null;
                        }

                }

                /// <summary>
                /// Returns the RVAL1 column of the first row as a string, so the query must alias
                /// its result column RVAL1. Results are three-way: the value, string.Empty when
                /// there is no row, or null on any error, including a missing RVAL1 column.
                /// </summary>
                public static string ExecuteQueryR1(string SQL)
                {
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(oradb))
                                {
                                        conn.Open();
                                        using (MySqlCommand cmd = new MySqlCommand())
                                        {
                                                cmd.Connection = conn;
                                                cmd.CommandText = SQL;
                                                cmd.CommandType = CommandType.Text;
                                                using (MySqlDataReader reader = cmd.ExecuteReader())
                                                {
                                                        // Only the first row is read; further rows are
                                                        // ignored. Read is needed to move the reader onto
                                                        // that row before indexing.
                                                        if (reader.HasRows)
                                                        {
                                                                reader.Read();
                                                                // A NULL column value comes back as DBNull, whose
                                                                // ToString gives an empty string, so an empty result
                                                                // can mean no row or a NULL value.
                                                                return reader["RVAL1"].ToString();
                                                        }
                                                        else
                                                        {
                                                                return string.Empty;
                                                        }
                                                }
                                        }
                                }
                        }
                        catch (Exception ex)
                        {
                                LOG.Write("ExecuteQueryR1(string SQL) 오류: " + ex.GetType().ToString() + ex.Message);
                                return null;
                        }
                }

                /// <summary>
                /// Parameterised form of ExecuteQueryR1 with the same RVAL1 rule and the same
                /// value, empty, or null results.
                /// </summary>
                public static string ExecuteQueryR1(MySqlCommand cmd)
                {
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(oradb))
                                {
                                        conn.Open();
                                        cmd.Connection = conn;
                                        cmd.CommandType = CommandType.Text;
                                        using (MySqlDataReader reader = cmd.ExecuteReader())
                                        {
                                                if (reader.HasRows)
                                                {
                                                        reader.Read();
                                                        return reader["RVAL1"].ToString();
                                                }
                                                else
                                                {
                                                        return string.Empty;
                                                }
                                        }
                                }
                        }
                        catch (Exception ex)
                        {
                                LOG.Write("ExecuteQueryR1(MySqlCommand cmd) 오류: " + ex.GetType().ToString() + ex.Message);
                                return null;
                        }
                }

                /// <summary>
                /// Reads ncnt columns named RVAL1 through RVALn from the first row into an array,
                /// in column-number order. For ncnt = 3 the query must return RVAL1, RVAL2 and
                /// RVAL3, which land in ret[0], ret[1] and ret[2].
                /// </summary>
                public static string[] ExecuteQueryRN(MySqlCommand cmd, int ncnt)
                {
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(oradb))
                                {
                                        conn.Open();
                                        cmd.Connection = conn;
                                        cmd.CommandType = CommandType.Text;
                                        using (MySqlDataReader reader = cmd.ExecuteReader())
                                        {
                                                // The array is sized before the row check; a
                                                // negative ncnt makes this allocation throw, which
                                                // the catch turns into null. With ncnt = 0 and a row
                                                // present, an empty array is returned.
                                                string[] ret = new string[ncnt];
                                                if (reader.HasRows)
                                                {
                                                        reader.Read();
                                                        for (int i = 0; i < ncnt; i++)
                                                        {
                                                                // The index is shifted by one because the column
                                                                // names start at 1; a NULL value becomes an empty
                                                                // string as in ExecuteQueryR1.
                                                                ret[i] = reader[string.Format("RVAL{0}", i + 1)].ToString();
                                                        }
                                                        return ret;
                                                }
                                                else
                                                {
                                                        // No row returns null, the same value as an error,
                                                        // so callers cannot tell the two apart from the
                                                        // result alone.
                                                        return null;
                                                }
                                        }
                                }
                        }
                        catch (Exception ex)
                        {
                                LOG.Write("ExecuteQueryRN(MySqlCommand cmd, int ncnt) 오류: " + ex.GetType().ToString() + ex.Message);
                                return null;
                        }
                }

                public static string getSysDate()
                {
                        // Formats the database server's current time, not the local clock, as a
                        // 14-digit string from four-digit year down to seconds, aliased RVAL1 so
                        // ExecuteQueryR1 can read it.
                        string SQL = " SELECT DATE_FORMAT(SYSDATE(),'%Y%m%d%H%i%s') AS RVAL1 FROM DUAL ";
                        // Inherits ExecuteQueryR1's results, so a connection failure yields null
                        // rather than a time string.
                        return ExecuteQueryR1(SQL);
                }

                //ADMIN DB
                public static bool ExecuteAdmin(string SQL)
                {
                        // Same pattern as ExecuteNonQuery(string), but against admindb; true after
                        // execution without an exception, false after logging any failure.
                        try
                        {
                                using (MySqlConnection conn = new MySqlConnection(admindb))
                                {
                                        conn.Open();
                                        using (MySqlCommand cmd = new MySqlCommand())
                                        {
                                                cmd.Connection = conn;
                                                cmd.CommandText = SQL;
                                                cmd.CommandType = CommandType.Text;
                                                cmd.ExecuteNonQuery();
                                        }
                                }
                                return true;
                        }
                        catch (Exception ex)
                        {
                                LOG.Write("ExecuteAdmin(string SQL) 오류: " + ex.GetType().ToString() + ex.Message);
                                return false;
                        }
                }
        }
}
