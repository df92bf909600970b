/*
 * Stores recycle records in a SQLite table named RecycleDal and maps its rows to RecycleFile
 * objects. Each row has an ID, current and original names, a timestamp and two checksum columns.
 * The constructor opens the database through the DbHelp held in _sqliteHelper and builds the full
 * schema when the file did not exist. It then always runs the version upgrade, so older files gain
 * their missing columns and indexes. Every query is composed as SQL text: text values pass through
 * EscapeSql, which doubles single quotes, while ID lists, field names, where clauses and sort
 * columns go in as given.
 */
using RaldaZa.Framework.FileRecycle.Common;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.Common;
using System;

namespace RaldaZa.Framework.FileRecycle.Dal
{
    /// <summary>
    /// 数据访问类:RecycleDal
    /// </summary>
    internal class RecycleDal
    {
        /// <summary>
        /// Created once in the constructor; every database call in this class goes through it.
        /// </summary>
        private readonly DbHelp _sqliteHelper;
        /// <summary>
        /// Schema version written into a new file, and the target that UpdateVer raises older files
        /// to.
        /// </summary>
        const int DbVer = 2;
        public int GetVer()
        {
            // Any failure, including a database with no Ver table, yields 0, which UpdateVer
            // treats as the oldest layout.
            try
            {
                object obj = _sqliteHelper.ExecuteScalar("select Ver from Ver");
                if (obj == null || obj is DBNull)
                {
                    return 0;
                }
                int v;
                // A stored value that is not an integer also counts as version 0.
                return int.TryParse(obj.ToString(), out v) ? v : 0;
            }
            catch
            {
                return 0;
            }
        }
        public RecycleDal(string path, string pwd)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("数据文件路径为空");
            }
            // Checked before DbHelp is built, so the flag records whether the file existed before
            // this constructor ran.
            var isNewDb = !System.IO.File.Exists(path);
            _sqliteHelper = new DbHelp(DbProviderType.SqLite, DbHelpUtil.GetSqliteConnectionString(path, pwd));
            if (isNewDb)
            {
                // A new file gets the current layout, both checksum columns included, and a Ver
                // row already at DbVer, so the UpdateVer call below finds nothing to do.
                _sqliteHelper.ExecuteNonQuery(@"CREATE TABLE [RecycleDal] (
                                            [ID] int, 
                                            [Name] text, 
                                            [OriginalName] text, 
                                            [DT] DATETIME, 
                                            [Crc] text, 
                                            [Crc2] text, 
                                            CONSTRAINT [] PRIMARY KEY ([ID]));");
                _sqliteHelper.ExecuteNonQuery(@"CREATE INDEX [Crc] ON [RecycleDal] ([Crc])");
                _sqliteHelper.ExecuteNonQuery(@"CREATE INDEX [Crc2] ON [RecycleDal] ([Crc2])");
                _sqliteHelper.ExecuteNonQuery(@"CREATE INDEX [OriginalName] ON [RecycleDal] ([OriginalName])");

                _sqliteHelper.ExecuteNonQuery(@"CREATE TABLE [Ver] ([Ver] int)");
                _sqliteHelper.ExecuteNonQuery(string.Format("insert into ver(ver) values({0})", DbVer));

            }
            // Runs for existing files too; this is where files written under an older layout are
            // brought up to DbVer.
            UpdateVer();
        }

        private void UpdateVer()
        {

            // Steps are cumulative: a file at version 0 runs both blocks, and one at version 1
            // runs only the second. Example: a file whose Ver holds 1 gets the Crc2 column and
            // index, then Ver is set to 2.
            var v = GetVer();
            if (v < DbVer)
            {
                if (v < 1)
                {
                    // Version 0 means the Ver table was absent, so it is created here with value
                    // 1, and the Crc column is added along with the Crc and OriginalName indexes.
                    _sqliteHelper.ExecuteNonQuery(@"CREATE TABLE [Ver] ([Ver] int)");
                    _sqliteHelper.ExecuteNonQuery(string.Format("insert into ver(ver) values({0})", 1));
                    _sqliteHelper.ExecuteNonQuery(@"alter table recycledal add column Crc text");
                    _sqliteHelper.ExecuteNonQuery(@"CREATE INDEX [Crc] ON [RecycleDal] ([Crc])");
                    _sqliteHelper.ExecuteNonQuery(@"CREATE INDEX [OriginalName] ON [RecycleDal] ([OriginalName])");
                }
                if (v < 2)
                {
                    _sqliteHelper.ExecuteNonQuery(@"alter table recycledal add column Crc2 text");
                    _sqliteHelper.ExecuteNonQuery(@"CREATE INDEX [Crc2] ON [RecycleDal] ([Crc2])");
                }
                // Written after all steps, so the stored version reaches DbVer only once every
                // earlier statement has run.
                _sqliteHelper.ExecuteNonQuery(string.Format("update ver set ver={0}", DbVer));
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; null stays
        /// null, and string.Format or concatenation then render it as an empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取字段最大值
        /// </summary>
        public int GetMaxField(string FieldName)
        {
            // Returns one more than the current maximum, which is the next free value: IDs 3 and 7
            // give 8. FieldName is pasted into the SQL unchanged.
            string strsql = "select max(" + FieldName + ")+1 from RecycleDal ";
            object obj = _sqliteHelper.ExecuteScalar(strsql);
            // MAX over an empty table is NULL, so the first value handed out is 1.
            if (obj == null || obj is DBNull)
            {
                return 1;
            }
            else
            {
                return int.Parse(obj.ToString());
            }
        }

        public string GetNameByCrc(string crc)
        {
            // ExecuteScalar yields the Name of the first matching row; no match or a NULL Name
            // gives null.
            var sql = string.Format("select Name from RecycleDal where crc='{0}'", EscapeSql(crc));
            var obj = _sqliteHelper.ExecuteScalar(sql);
            return obj == null || obj is DBNull ? null : obj.ToString();

        }
        public string GetNameByCrc2(string crc)
        {
            // Same lookup against the second checksum column.
            var sql = string.Format("select Name from RecycleDal where crc2='{0}'", EscapeSql(crc));
            var obj = _sqliteHelper.ExecuteScalar(sql);
            return obj == null || obj is DBNull ? null : obj.ToString();

        }

        /// <summary>
        /// 获取ID最大值
        /// </summary>
        public int GetMaxId()
        {
            return GetMaxField("ID");
        }
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public bool Insert(RecycleFile model)
        {
            // The row count from ExecuteNonQuery decides the result; a statement that inserts
            // nothing returns false.
            string strSql = GenergalInsertSql(model);
            int rows = _sqliteHelper.ExecuteNonQuery(strSql);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool Exists(RecycleFile model)
        {
            // A record counts as present only when both original name and Crc match; a null Crc is
            // rendered as '' and so matches empty-text Crc values, not NULL ones.
            var strsql = string.Format("select ID from RecycleDal where OriginalName='{0}' and Crc='{1}'",
                EscapeSql(model.OriginalName), EscapeSql(model.Crc));
            object obj = _sqliteHelper.ExecuteScalar(strsql);
            return (obj != null && !(obj is DBNull));
        }

        /// <summary>
        /// Builds a set from any sequence; repeated elements are kept once.
        /// </summary>
        public static HashSet<T> ToHashSet<T>(IEnumerable<T> enumerable)
        {
            var set = new HashSet<T>();
            foreach (var i in enumerable)
            {
                if (!set.Contains(i)) set.Add(i);
            }
            return set;
        }
        public HashSet<string> GetRepNameCountMore2()
        {
            // Selects names shared by more than one row; GROUP BY already makes each name appear
            // once.
            string strsql = "SELECT distinct Name FROM RecycleDal group by name having count(*)>1";
            using (DbDataReader reader = _sqliteHelper.ExecuteReader(strsql))
            {
                if (reader != null)
                {
                    var names = reader.ToStrList();
                    return ToHashSet(names);
                }
            }
            // Reached when ExecuteReader returns null, so callers must tell a null result apart
            // from an empty set.
            return null;
        }
        /// <summary>
        /// 生成插入语句
        /// </summary>
        public string GenergalInsertSql(RecycleFile model)
        {

            StringBuilder strSql = new StringBuilder();
            string fieldSql = string.Empty;
            string valueSql = string.Empty;
            strSql.Append("insert into RecycleDal(");
            // ID is always written, quoted as text; SQLite's integer affinity on the ID column
            // stores it as a number.
            fieldSql += "ID,";
            valueSql += "'" + model.ID.ToString() + "',";
            // Optional columns are listed only when their value is non-null and non-empty, so
            // missing ones stay NULL in the row.
            if (!string.IsNullOrEmpty(model.OriginalName))
            {
                fieldSql += "OriginalName,";
                valueSql += "'" + EscapeSql(model.OriginalName) + "',";
            }
            if (!string.IsNullOrEmpty(model.Name))
            {
                fieldSql += "Name,";
                valueSql += "'" + EscapeSql(model.Name) + "',";
            }
            if (!string.IsNullOrEmpty(model.Crc))
            {
                fieldSql += "Crc,";
                valueSql += "'" + EscapeSql(model.Crc) + "',";
            }
            if (!string.IsNullOrEmpty(model.Crc2))
            {
                fieldSql += "Crc2,";
                valueSql += "'" + EscapeSql(model.Crc2) + "',";
            }
            fieldSql += "DT,";
            // The timestamp comes from SQLite's datetime('now') at insert time, not from model.DT.
            valueSql += "datetime('now'),";
            // Each fragment ends with a comma, trimmed here. Example: ID 5, OriginalName a.txt,
            // Name x and no checksums give insert into RecycleDal(ID,OriginalName,Name,DT) values
            // ('5','a.txt','x',datetime('now')).
            strSql.Append(fieldSql.TrimEnd(','));
            strSql.Append(")");
            strSql.Append(" values (");
            strSql.Append(valueSql.TrimEnd(','));
            strSql.Append(")");

            return strSql.ToString();
        }
        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(RecycleFile model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update RecycleDal set ");
            // Only the two name columns change; checksums and DT keep their stored values, and a
            // null name is written as an empty string.
            strSql.Append("OriginalName='" + EscapeSql(model.OriginalName) + "',");
            strSql.Append("Name='" + EscapeSql(model.Name) + "'");
            strSql.Append(string.Format(" where ID={0}", model.ID));
            int rows = _sqliteHelper.ExecuteNonQuery(strSql.ToString());
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool DeleteAll()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from RecycleDal ");
            // Returns false when the table was already empty, since no rows were affected.
            int rows = _sqliteHelper.ExecuteNonQuery(strSql.ToString());
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(int ID)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from RecycleDal ");
            // True only if a row with that ID existed.
            strSql.Append(string.Format(" where ID={0} ", ID));
            int rows = _sqliteHelper.ExecuteNonQuery(strSql.ToString());
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 批量删除数据
        /// </summary>
        public bool Delete(string IDlist)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from RecycleDal ");
            // IDlist is a comma-separated list such as 1,2,3, inserted verbatim; the result is
            // true when at least one listed ID matched.
            strSql.Append(" where ID in (" + IDlist + ")  ");
            int rows = _sqliteHelper.ExecuteNonQuery(strSql.ToString());
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public RecycleFile GetModel(int ID)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * from RecycleDal ");
            strSql.Append(" where ID=" + ID.ToString());
            // Only the first row is mapped, and the reader is disposed when the method returns; an
            // unknown ID gives null.
            using (IDataReader dataReader = _sqliteHelper.ExecuteReader(strSql.ToString()))
            {
                if (dataReader != null && dataReader.Read())
                {
                    return DataRowToModel(dataReader);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public RecycleFile DataRowToModel(DataRow row)
        {
            // A null row yields an empty RecycleFile rather than null.
            RecycleFile model = new RecycleFile();
            if (row != null)
            {
                // A DBNull ID converts to an empty string and is skipped, leaving ID at 0.
                if (row["ID"] != null && row["ID"].ToString() != "")
                {
                    model.ID = row.Field<int>("ID");
                }
                if (row["OriginalName"] != null)
                {
                    model.OriginalName = row["OriginalName"].ToString();
                }
                if (row["Name"] != null)
                {
                    model.Name = row["Name"].ToString();
                }
                if (row["DT"] != null)
                {
                    model.DT = row.Field<DateTime>("DT");
                }
            }
            // Crc and Crc2 are not copied, so they stay null on the returned object.
            return model;
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public RecycleFile DataRowToModel(IDataReader dataReader)
        {
            // Maps the row the reader is currently on, so the caller must have called Read first.
            RecycleFile model = new RecycleFile();
            if (dataReader != null)
            {
                // Reads the four non-checksum columns by name; Crc and Crc2 stay null, as in the
                // DataRow overload.
                model.ID = dataReader.FieldAs<int>("id");
                model.OriginalName = dataReader.FieldAs<string>("OriginalName");
                model.Name = dataReader.FieldAs<string>("Name");
                model.DT = dataReader.FieldAs<DateTime>("DT");
            }
            return model;
        }
        /// <summary>
        /// 获得数据列表
        /// </summary>
        public IDataReader GetList(string strWhere, string order = "", bool isAsc = true)
        {
            // strWhere and order are appended verbatim as SQL; a null, empty or whitespace-only
            // value drops that clause.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * FROM RecycleDal");
            if (!string.IsNullOrEmpty(strWhere) && !string.IsNullOrEmpty(strWhere.Trim()))
            {
                strSql.Append(" where " + strWhere);
            }
            if (!string.IsNullOrEmpty(order) && !string.IsNullOrEmpty(order.Trim()))
            {
                // isAsc matters only when a sort column is given; false adds DESC.
                strSql.Append(" order by " + order + (isAsc ? "" : " DESC"));
            }
            // The open reader is returned to the caller, who must dispose it.
            return _sqliteHelper.ExecuteReader(strSql.ToString());
        }
        /// <summary>
        /// 获得数据列表
        /// </summary>
        public IDataReader GetOriNamesListDistinct(string strWhere)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select distinct OriginalName FROM RecycleDal");
            if (!string.IsNullOrEmpty(strWhere) && !string.IsNullOrEmpty(strWhere.Trim()))
            {
                strSql.Append(" where " + strWhere);
            }
            // Yields one column with each original name once; the caller owns and disposes the
            // reader.
            return _sqliteHelper.ExecuteReader(strSql.ToString());
        }

    }
}
