// Stand-in for the Carpa framework's data classes: hash rows, row lists and the database helper,
// here working on MariaDB through MySqlConnector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace Carpa.Web.Script
{
    public interface IHashObject : IDictionary<string, object>
    {
        new object this[string key] { get; set; }
        T GetValue<T>(string key);
    }

    public interface IHashObjectList : IList<IHashObject>
    {
    }

    /// <summary>A row: keys are case-insensitive and a missing key reads as null.</summary>
    [Serializable]
    public class HashObject : Dictionary<string, object>, IHashObject, IDictionary<string, object>
    {
        public HashObject() : base(StringComparer.OrdinalIgnoreCase) { }

        public HashObject(IDictionary<string, object> values) : this()
        {
            foreach (var pair in values)
                this[pair.Key] = pair.Value;
        }

        public HashObject(string[] keys, object[] values) : this()
        {
            for (int i = 0; i < keys.Length; i++)
                this[keys[i]] = values[i];
        }

        protected HashObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        public new object this[string key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        object IDictionary<string, object>.this[string key]
        {
            get { return this[key]; }
            set { this[key] = value; }
        }

        public T GetValue<T>(string key)
        {
            object value = this[key];
            if (value == null || value == DBNull.Value)
                return default(T);
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }

    [Serializable]
    public class HashObjectList : List<IHashObject>, IHashObjectList
    {
    }

    /// <summary>Runs SQL on MariaDB with named parameters that are cleared after each command.</summary>
    public class DbHelper : IDisposable
    {
        static readonly object cuidLock = new object();
        static ulong lastCuid;

        readonly MySqlConnection connection;
        MySqlTransaction transaction;
        readonly List<MySqlParameter> parameters = new List<MySqlParameter>();

        public DbHelper(string connectionString, bool open)
        {
            connection = new MySqlConnection(connectionString);
            connection.Open();
        }

        /// <summary>0 for null, DBNull and ""; otherwise the value as an id.</summary>
        public static ulong ParseCuid(object value)
        {
            if (value == null || value == DBNull.Value)
                return 0;
            string text = value.ToString().Trim();
            return text == "" ? 0 : Convert.ToUInt64(text);
        }

        /// <summary>A new unique id, below 2^53 so that JSON readers keep it exact.</summary>
        public static ulong NewCuid()
        {
            lock (cuidLock)
            {
                ulong id = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000;
                if (id <= lastCuid)
                    id = lastCuid + 1;
                lastCuid = id;
                return id;
            }
        }

        public void AddParameter(string name, object value)
        {
            if (!name.StartsWith("@"))
                name = "@" + name;
            parameters.RemoveAll(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase));
            parameters.Add(new MySqlParameter(name, value ?? DBNull.Value));
        }

        MySqlCommand CreateCommand(string sql)
        {
            MySqlCommand command = new MySqlCommand(sql, connection, transaction);
            command.Parameters.AddRange(parameters.ToArray());
            parameters.Clear();
            return command;
        }

        public IHashObjectList Select(string sql)
        {
            HashObjectList list = new HashObjectList();
            using (MySqlCommand command = CreateCommand(sql))
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    HashObject row = new HashObject();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.GetValue(i);
                    list.Add(row);
                }
            }
            return list;
        }

        public IHashObject SelectFirstRow(string sql)
        {
            IHashObjectList list = Select(sql);
            return list.Count == 0 ? null : list[0];
        }

        public IHashObject SelectSingleRow(string sql)
        {
            return SelectFirstRow(sql);
        }

        public object ExecuteScalerSQL(string sql)
        {
            using (MySqlCommand command = CreateCommand(sql))
            {
                object value = command.ExecuteScalar();
                return value ?? DBNull.Value;
            }
        }

        public int ExecuteIntSQL(string sql)
        {
            object value = ExecuteScalerSQL(sql);
            return value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public int ExecuteNonQuerySQL(string sql)
        {
            using (MySqlCommand command = CreateCommand(sql))
                return command.ExecuteNonQuery();
        }

        /// <summary>The rows as a table whose columns take any value of their type, of any length.</summary>
        public DataTable ExecuteSQL(string sql)
        {
            DataTable table = new DataTable();
            using (MySqlCommand command = CreateCommand(sql))
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        public void Insert(string table, IDictionary<string, object> data)
        {
            Insert(table, new List<string>(data.Keys).ToArray(), data);
        }

        /// <summary>Inserts the given fields of data; a field that data lacks is left out.</summary>
        public void Insert(string table, string[] fields, IDictionary<string, object> data)
        {
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            foreach (string field in fields)
            {
                if (!data.ContainsKey(field))
                    continue;
                names.Add("`" + field + "`");
                values.Add("@p" + values.Count);
                AddParameter("@p" + (values.Count - 1), data[field]);
            }
            ExecuteNonQuerySQL(string.Format("insert into `{0}` ({1}) values ({2})", table, string.Join(",", names), string.Join(",", values)));
        }

        /// <summary>Sets every other field of data on the rows whose keyField equals data's.</summary>
        public int Update(string table, string keyField, IDictionary<string, object> data)
        {
            List<string> sets = new List<string>();
            foreach (KeyValuePair<string, object> pair in data)
            {
                if (string.Equals(pair.Key, keyField, StringComparison.OrdinalIgnoreCase))
                    continue;
                sets.Add(string.Format("`{0}`=@p{1}", pair.Key, sets.Count));
                AddParameter("@p" + (sets.Count - 1), pair.Value);
            }
            AddParameter("@key", data[keyField]);
            return ExecuteNonQuerySQL(string.Format("update `{0}` set {1} where `{2}`=@key", table, string.Join(",", sets), keyField));
        }

        public int Delete(string table, string keyField, object keyValue)
        {
            AddParameter("@key", keyValue);
            return ExecuteNonQuerySQL(string.Format("delete from `{0}` where `{1}`=@key", table, keyField));
        }

        public void BeginTransaction()
        {
            transaction = connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            transaction.Commit();
            transaction = null;
        }

        public void RollbackTransaction()
        {
            if (transaction != null)
                transaction.Rollback();
            transaction = null;
        }

        public void Dispose()
        {
            if (transaction != null)
                transaction.Dispose();
            connection.Dispose();
        }
    }
}
