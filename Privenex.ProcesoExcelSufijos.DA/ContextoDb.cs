/*
 * Runs every Dapper query and command on one SQL Server connection opened in the constructor,
 * always inside a transaction begun there, so nothing is saved until GuardarCambios commits. After
 * each commit a fresh transaction starts, so work can continue on the same context, and disposing
 * it without committing discards pending changes. Callers create the context, run their reads and
 * writes, call GuardarCambios, then Dispose it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using GridReader = Dapper.SqlMapper.GridReader;

namespace Privenex.ProcesoExcelSufijos.DA
{
    public class ContextoDb : IDisposable
    {
        private readonly SqlConnection connection;
        private SqlTransaction transaction;
        private bool disposedValue;

        public ContextoDb(string connectionString)
        {
            connection = new SqlConnection(connectionString);
            connection.Open();
            transaction = connection.BeginTransaction();
        }

        /// <summary>
        /// With buffered set to false the open reader holds the connection until enumeration ends,
        /// so no other command can run on this context meanwhile unless the connection string
        /// enables multiple active result sets.
        /// </summary>
        public IEnumerable<dynamic> Query(string sql, object param = null, bool buffered = true, int? commandTimeout = default, CommandType? commandType = default) =>
            connection.Query(sql, param, transaction, buffered, commandTimeout, commandType);

        public IEnumerable<T> Query<T>(string sql, object param = null, bool buffered = true, int? commandTimeout = default, CommandType? commandType = default) =>
            connection.Query<T>(sql, param, transaction, buffered, commandTimeout, commandType);

        public T QueryFirst<T>(string sql, object param = null, bool buffered = true, int? commandTimeout = default, CommandType? commandType = default) =>
            connection.QueryFirst<T>(sql, param, transaction, commandTimeout, commandType);

        public object QueryFirstOrDefault(string sql, object param = null, bool buffered = true, int? commandTimeout = default, CommandType? commandType = default) =>
            connection.QueryFirstOrDefault(sql, param, transaction, commandTimeout, commandType);

        public T QueryFirstOrDefault<T>(string sql, object param = null, bool buffered = true, int? commandTimeout = default, CommandType? commandType = default) =>
            connection.QueryFirstOrDefault<T>(sql, param, transaction, commandTimeout, commandType);

        /// <summary>
        /// Read every result set from the GridReader and dispose it before issuing another command
        /// on this context.
        /// </summary>
        public GridReader QueryMultiple(string sql, object param = null, int? commandTimeout = default, CommandType? commandType = default) =>
            connection.QueryMultiple(sql, param, transaction, commandTimeout, commandType);

        public int Execute(string sql, object param = null, int? commandTimeout = default, CommandType? commandType = default) =>
            connection.Execute(sql, param, transaction, commandTimeout, commandType);

        public void GuardarCambios()
        {
            try
            {
                transaction.Commit();
            }
            catch
            {
                // After a failed commit the transaction is no longer usable. Discard it, which
                // does not throw, and create a new one while the connection is still open, so
                // later calls on this context work and the commit error is the one thrown.
                transaction.Dispose();
                if (connection.State == ConnectionState.Open)
                    transaction = connection.BeginTransaction();
                throw;
            }
            // After a successful commit the old transaction is finished; starting a new one keeps
            // later calls transactional.
            transaction.Dispose();
            transaction = connection.BeginTransaction();
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The transaction is disposed before the connection; if it was not committed,
                    // its changes are rolled back.
                    transaction.Dispose();
                    connection.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
