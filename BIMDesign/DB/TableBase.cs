// Row and data access of one table: the public fields of T are the columns, typeof(T).Name the table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using milavan.BIMDesign.Core;
using MySqlConnector;

namespace milavan.BIMDesign.DB
{
    public abstract class TableBase<T> where T : TableBase<T>, new()
    {
        static readonly FieldInfo[] Columns = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);
        static string Table => typeof(T).Name;
        static string Key => Table + "_code";

        /// <summary>The value of a column of this row.</summary>
        internal object this[string column]
        {
            get => typeof(T).GetField(column).GetValue(this);
            set => typeof(T).GetField(column).SetValue(this, value);
        }

        internal string Code { get => (string)this[Key]; set => this[Key] = value; }

        /// <summary>Rows matching a where-text whose values are parameters @p0, @p1...</summary>
        internal static List<T> Where(string where, params object[] values)
        {
            using var c = Open();
            var ds = new DataSet();
            new MySqlDataAdapter(Command(c, $"select * from {Table} where {where}", values)).Fill(ds);
            return GetList(ds);
        }

        internal static MySqlConnection Open()
        {
            var c = new MySqlConnection(EBDSystem.Instance.ConnectionString);
            c.Open();
            return c;
        }

        static MySqlCommand Command(MySqlConnection c, string sql, params object[] values)
        {
            var cmd = new MySqlCommand(sql, c);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        public bool Exists(string code)
        {
            using var c = Open();
            return Convert.ToInt64(Command(c, $"select count(*) from {Table} where {Key} = @p0", code).ExecuteScalar()) > 0;
        }

        /// <summary>Fills this object from the row with that code (leaves it as is when there is none).</summary>
        public void GetModel(string code)
        {
            using var c = Open();
            var ds = new DataSet();
            new MySqlDataAdapter(Command(c, $"select * from {Table} where {Key} = @p0", code)).Fill(ds);
            if (ds.Tables[0].Rows.Count > 0) Fill((T)this, ds.Tables[0].Rows[0]);
        }

        /// <summary>Inserts this row; the number of rows added, 0 on failure.</summary>
        public int Add()
        {
            try
            {
                using var c = Open();
                string names = string.Join(",", Columns.Select(f => $"`{f.Name}`"));
                string ps = string.Join(",", Columns.Select((f, i) => "@p" + i));
                return Command(c, $"insert into {Table} ({names}) values ({ps})", Columns.Select(f => f.GetValue(this)).ToArray()).ExecuteNonQuery();
            }
            catch (MySqlException) { return 0; }
        }

        public bool Delete(string code)
        {
            using var c = Open();
            return Command(c, $"delete from {Table} where {Key} = @p0", code).ExecuteNonQuery() > 0;
        }

        /// <summary>select * from the table, with "where" and the given text appended as it is (no where when empty).</summary>
        public DataSet GetList(string strWhere)
        {
            using var c = Open();
            var ds = new DataSet();
            string sql = $"select * from {Table}" + (string.IsNullOrWhiteSpace(strWhere) ? "" : " where " + strWhere);
            new MySqlDataAdapter(sql, c).Fill(ds);
            return ds;
        }

        /// <summary>The rows of the first table as objects; an empty list for a null or empty set.</summary>
        public static List<T> GetList(DataSet ds)
        {
            var list = new List<T>();
            if (ds == null || ds.Tables.Count == 0) return list;
            foreach (DataRow r in ds.Tables[0].Rows)
            {
                var t = new T();
                Fill(t, r);
                list.Add(t);
            }
            return list;
        }

        static void Fill(T t, DataRow r)
        {
            foreach (var f in Columns)
            {
                object v = r[f.Name];
                Type type = Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType;
                f.SetValue(t, v == DBNull.Value ? null : Convert.ChangeType(v, type));
            }
        }
    }
}
