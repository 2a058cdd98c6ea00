// Part of the SQL Server stand-in: the parameters of a command. The code hands Entity Framework's
// Database.SqlQuery System.Data.SqlClient.SqlParameter objects, as SQL Server's provider takes them;
// each parameter of another provider is carried over to SQLite's here, by name and value.
using System;
using System.Collections;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public sealed class SqlServerParameterCollection : DbParameterCollection
    {
        private readonly SqliteParameterCollection inner;

        internal SqlServerParameterCollection(SqliteParameterCollection inner) => this.inner = inner;

        /// <summary>
        /// Copies only the name and the value, and a null value becomes DBNull.Value. SqlClient
        /// would keep type, size and direction, and it rejects a null value as a parameter not
        /// supplied. Because a copy is stored, Contains, IndexOf and Remove given the original
        /// object miss it.
        /// </summary>
        private static SqliteParameter Own(object value) =>
            value as SqliteParameter ?? new SqliteParameter(((DbParameter)value).ParameterName, ((DbParameter)value).Value ?? DBNull.Value);

        public override int Count => inner.Count;
        public override object SyncRoot => ((ICollection)inner).SyncRoot;
        public override int Add(object value) => inner.Add((object)Own(value));
        public override void AddRange(Array values) => inner.AddRange(values.Cast<object>().Select(Own).ToArray());
        public override void Clear() => inner.Clear();
        public override bool Contains(object value) => inner.Contains(value);
        public override bool Contains(string value) => inner.Contains(value);
        public override void CopyTo(Array array, int index) => inner.CopyTo(array, index);
        public override IEnumerator GetEnumerator() => inner.GetEnumerator();
        public override int IndexOf(object value) => inner.IndexOf(value);
        public override int IndexOf(string parameterName) => inner.IndexOf(parameterName);
        public override void Insert(int index, object value) => inner.Insert(index, Own(value));
        public override void Remove(object value) => inner.Remove(value);
        public override void RemoveAt(int index) => inner.RemoveAt(index);
        public override void RemoveAt(string parameterName) => inner.RemoveAt(parameterName);
        protected override DbParameter GetParameter(int index) => inner[index];
        protected override DbParameter GetParameter(string parameterName) => inner[parameterName];
        protected override void SetParameter(int index, DbParameter value) => inner[index] = Own(value);
        protected override void SetParameter(string parameterName, DbParameter value) => inner[parameterName] = Own(value);
    }
}
