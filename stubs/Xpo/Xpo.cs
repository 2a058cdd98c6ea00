// Stand-in for DevExpress XPO (DevExpress.Xpo, .Metadata, .DB), which no registry serves: only the
// members the code calls. A session (a new one, or the default) runs raw SQL through the ADO.NET
// factory registered as System.Data.SqlClient and fills one object per row, matching each column
// to the persistent member of the same name, case aside, or, where no member has its name, to the
// member at its place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public class Session
    {
        public static Session DefaultSession { get; } = new Session();

        DbConnection connection;

        public string ConnectionString { get; set; }

        public bool IsConnected => connection != null && connection.State == System.Data.ConnectionState.Open;

        public void Connect()
        {
            if (IsConnected) return;
            var opened = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection();
            opened.ConnectionString = ConnectionString;
            try
            {
                opened.Open();
            }
            catch
            {
                opened.Dispose();
                throw;
            }
            connection = opened;
        }

        public void Disconnect()
        {
            connection?.Dispose();
            connection = null;
        }

        public XPClassInfo GetClassInfo<T>() => new XPClassInfo(typeof(T));

        public ICollection GetObjectsFromQuery(XPClassInfo classInfo, string sql)
        {
            var objects = new List<object>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = classInfo.CreateObject(this);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var member = classInfo.FindMember(reader.GetName(i), i);
                            var value = reader.GetValue(i);
                            if (member != null && !(value is DBNull))
                                member.SetValue(item, ToMemberType(value, member.PropertyType));
                        }
                        objects.Add(item);
                    }
                }
            }
            return objects;
        }

        static object ToMemberType(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(Guid)) return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public class XPLiteObject
    {
        public XPLiteObject() { }
        /// <summary>
        /// The session is ignored here, unlike in XPO's XPLiteObject, which keeps it as the
        /// object's Session.
        /// </summary>
        public XPLiteObject(Session session) { }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public class NonPersistentAttribute : Attribute { }

    /// <summary>
    /// Takes no arguments and has no effect here. XPO's KeyAttribute also takes an AutoGenerate
    /// flag and marks the class's key member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class KeyAttribute : Attribute { }
}

namespace DevExpress.Xpo.Metadata
{
    public class XPClassInfo
    {
        readonly Type classType;
        readonly List<PropertyInfo> members;

        internal XPClassInfo(Type classType)
        {
            this.classType = classType;
            // Persistent members, in their declared order: the public settable properties not marked [NonPersistent].
            members = classType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && !p.IsDefined(typeof(NonPersistentAttribute), true))
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First()).ToList();
        }

        internal PropertyInfo FindMember(string column, int place) =>
            members.FirstOrDefault(p => string.Equals(p.Name, column, StringComparison.OrdinalIgnoreCase))
            ?? (place < members.Count ? members[place] : null);

        internal object CreateObject(Session session) =>
            classType.GetConstructor(new[] { typeof(Session) }) != null
                ? Activator.CreateInstance(classType, session)
                : Activator.CreateInstance(classType);
    }
}

namespace DevExpress.Xpo.DB
{
    public class MSSqlConnectionProvider
    {
        public static string GetConnectionString(string server, string userId, string password, string database) =>
            new DbConnectionStringBuilder
            {
                ["data source"] = server,
                ["user id"] = userId,
                ["password"] = password,
                ["initial catalog"] = database,
            }.ConnectionString;
    }
}
