/*
 * Stores records of recycled files in a SQLite table named RecycleDal through SqLiteDbHelper, and
 * keeps a Ver table so that older database files are brought up to the current schema. The
 * constructor must run first: it creates the schema for a new file, then UpdateVer migrates an
 * existing file to DbVer. GenergalInsertSql builds insert statements as literal SQL for both
 * Insert overloads, while Update, Delete by ID and GetModel use parameters. Lookups by Crc, Crc2
 * and OriginalName either map rows back to RecycleFile through DataRowToModel or return open
 * readers.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using RaldaZa.Framework.Extension;

namespace RaldaZa.Framework.FileRecycle
{
    public class RecycleDal
    {
        /// <summary>
        /// Schema version written to the Ver table for new files, and the version UpdateVer
        /// migrates older files up to.
        /// </summary>
        const int DbVer = 2;

        private readonly SqLiteDbHelper _sqliteHelper;

        public RecycleDal(string path, string pwd)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("数据文件路径为空");
            }

            // Existence is recorded before the helper is created, so the flag shows whether the
            // file was there beforehand; the full schema is created only when it was not.
            bool NewFile = !File.Exists(path);
            _sqliteHelper = new SqLiteDbHelper(path, pwd);

            if (NewFile)
            {
                // A new file gets every column and index at once, and its Ver row already holds
                // DbVer, so the UpdateVer call below finds nothing to migrate.
                _sqliteHelper.ExecuteNonQuery(@"CREATE TABLE [RecycleDal] (
                                            [ID] int, 
                                            [Name] text, 
                                            [OriginalName] text, 
                                            [DT] DATETIME, 
                                            [Crc] text, 
                                            [Crc2] text, 
                                            CONSTRAINT [] PRIMARY KEY ([ID]));");
                _sqliteHelper.ExecuteNonQuery("CREATE INDEX [Crc] ON [RecycleDal] ([Crc])");
                _sqliteHelper.ExecuteNonQuery("CREATE INDEX [Crc2] ON [RecycleDal] ([Crc2])");
                _sqliteHelper.ExecuteNonQuery("CREATE INDEX [OriginalName] ON [RecycleDal] ([OriginalName])");

                _sqliteHelper.ExecuteNonQuery("CREATE TABLE [Ver] ([Ver] int)");
                _sqliteHelper.ExecuteNonQuery(string.Format("insert into ver(ver) values({0})", DbVer));
            }

            UpdateVer();
        }

        private void UpdateVer()
        {
            // Each step runs only when the stored version is below it, in order: a version-0 file
            // gets the Ver table, the Crc column and the Crc and OriginalName indexes, then the
            // Crc2 step; a version-1 file gets only the Crc2 step. The last statement writes DbVer
            // into the Ver row.
            var dbver = GetVer();
            if (dbver < DbVer)
            {
                if (dbver < 1)
                {
                    //升级数据库
                    _sqliteHelper.ExecuteNonQuery("CREATE TABLE [Ver] ([Ver] int)");
                    // Version 1 is inserted first so that the Ver table has a row for the final
                    // update to change.
                    _sqliteHelper.ExecuteNonQuery(string.Format("insert into ver(ver) values({0})", 1));

                    _sqliteHelper.ExecuteNonQuery("alter table recycledal add column Crc text");
                    _sqliteHelper.ExecuteNonQuery("CREATE INDEX [Crc] ON [RecycleDal] ([Crc])");
                    _sqliteHelper.ExecuteNonQuery("CREATE INDEX [OriginalName] ON [RecycleDal] ([OriginalName])");

                }

                if (dbver < 2)
                {
                    _sqliteHelper.ExecuteNonQuery("alter table recycledal add column Crc2 text");
                    _sqliteHelper.ExecuteNonQuery("CREATE INDEX [Crc2] ON [RecycleDal] ([Crc2])");
                }

                _sqliteHelper.ExecuteNonQuery(string.Format("update ver set ver={0}", DbVer));
            }
        }

        public int GetVer()
        {
            // Any failure, such as the Ver table being absent in an old file, is read as version
            // 0, and so are a null, DBNull or non-numeric value.
            try
            {
                var verobj = _sqliteHelper.ExecuteScalar("select Ver from Ver");
                if (verobj == null || verobj is DBNull)
                {
                    return 0;
                }
                var currVer = 0;
                return int.TryParse(verobj.ToString(), out currVer) ? currVer : 0;
            }
            catch
            {
                return 0;
            }
        }

        public int GetMaxField(string FieldName)
        {
            // Returns one more than the column's maximum, e.g. 8 when the largest ID is 7; on an
            // empty table max is NULL, NULL+1 is NULL, and 1 is returned. FieldName goes into the
            // SQL text as given, so it must be a column name.
            string strsql = "select max(" + FieldName + ")+1 from RecycleDal ";
            object obj = _sqliteHelper.ExecuteScalar(strsql);
            if (obj == null || obj is DBNull)
            {
                return 1;
            }
            else
                return int.Parse(obj.ToString());
        }

        public string GetNameByCrc(string crc)
        {
            // Single quotes are doubled, and null is searched as an empty string; when several
            // rows share the value, the Name in the scalar result is returned, and null when none
            // match.
            string strsql = string.Format("select Name from RecycleDal where crc='{0}'", (crc ?? string.Empty).Replace("'", "''"));
            object obj = _sqliteHelper.ExecuteScalar(strsql);
            if (null != obj && !(obj is DBNull))
            {
                return obj.ToString();
            }
            return null;
        }

        public string GetNameByCrc2(string crc)
        {
            // Same lookup as GetNameByCrc, against the Crc2 column.
            string strsql = string.Format("select Name from RecycleDal where crc2='{0}'", (crc ?? string.Empty).Replace("'", "''"));
            object obj = _sqliteHelper.ExecuteScalar(strsql);
            if (null != obj && !(obj is DBNull))
            {
                return obj.ToString();
            }
            return null;
        }

        public int GetMaxId()
        {
            return GetMaxField("ID");
        }

        /// <summary>
        /// 写入文件对象
        /// </summary>
        /// <param name="model"></param>
        public bool Insert(RecycleFile model)
        {
            string strsql = GenergalInsertSql(model);
            int rows = _sqliteHelper.ExecuteNonQuery(strsql);
            return rows > 0;
        }

        /// <summary>
        /// 判断该文件是否存在
        /// </summary>
        /// <param name="model"></param>
        public bool Exists(RecycleFile model)
        {
            // A file counts as present only when one row matches both OriginalName and Crc;
            // OriginalName goes through RecycleDalUtils.ReplaceSQLChar, and Crc has its quotes
            // doubled.
            string strsql = string.Format(@"select ID from RecycleDal where OriginalName='{0}' and Crc='{1}'",
                RecycleDalUtils.ReplaceSQLChar(model.OriginalName), (model.Crc ?? string.Empty).Replace("'", "''"));
            object obj = _sqliteHelper.ExecuteScalar(strsql);
            if (null != obj && !(obj is DBNull))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取重复出现的文件名
        /// </summary>
        public HashSet<string> GetRepNameCountMore2()
        {
            // Names stored more than once; null is returned if the helper gives no reader, and the
            // reader is disposed before returning.
            string strsql = "SELECT distinct Name FROM RecycleDal group by name having count(*)>1";
            using (SQLiteDataReader reader = _sqliteHelper.ExecuteReader(strsql))
            {
                if (null != reader)
                {
                    var fz = reader.ToStrList();
                    return fz.ToHashSet();
                }
            }
            return null;
        }

        public string GenergalInsertSql(RecycleFile model)
        {
            StringBuilder strSql = new StringBuilder();
            string FieldSql = string.Empty;
            string ValueSql = string.Empty;

            strSql.Append("insert into RecycleDal(");
            FieldSql += "ID,";
            // ID is always written, quoted as text, and DT always gets SQLite's datetime('now'),
            // which is UTC.
            ValueSql += "'" + model.ID.ToString() + "',";
            // A column whose value is null or empty is left out, so it stays NULL in the row.
            if (!string.IsNullOrEmpty(model.OriginalName))
            {
                FieldSql += "OriginalName,";
                ValueSql += "'" + RecycleDalUtils.ReplaceSQLChar(model.OriginalName) + "',";
            }
            if (!string.IsNullOrEmpty(model.Name))
            {
                FieldSql += "Name,";
                ValueSql += "'" + model.Name.Replace("'", "''") + "',";
            }
            if (!string.IsNullOrEmpty(model.Crc))
            {
                FieldSql += "Crc,";
                ValueSql += "'" + model.Crc.Replace("'", "''") + "',";
            }
            if (!string.IsNullOrEmpty(model.Crc2))
            {
                FieldSql += "Crc2,";
                ValueSql += "'" + model.Crc2.Replace("'", "''") + "',";
            }
            FieldSql += "DT,";
            ValueSql += "datetime('now'),";

            // Each part ends with a comma, which is trimmed here: ID 5 and Name O'Brien give
            // insert into RecycleDal(ID,Name,DT) values ('5','O''Brien',datetime('now')).
            strSql.Append(FieldSql.TrimEnd(','));
            strSql.Append(")");
            strSql.Append(" values (");
            strSql.Append(ValueSql.TrimEnd(','));
            strSql.Append(")");
            return strSql.ToString();
        }

        /// <summary>
        /// 批量写入
        /// </summary>
        /// <param name="list"></param>
        public bool Insert(List<RecycleFile> list)
        {
            //批量更新
            ArrayList SQLStringList = new ArrayList();
            // Builds one insert statement per model and passes them to the helper's list overload
            // as a batch; the result is true when the helper reports more than zero affected rows.
            for (int n = 0; n < list.Count; n++)
            {
                RecycleFile model = list[n];
                SQLStringList.Add(GenergalInsertSql(model));
            }
            int rows = _sqliteHelper.ExecuteNonQuery(SQLStringList, null);
            return rows > 0;
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(RecycleFile model)
        {
            // Only OriginalName and Name change, and Crc, Crc2 and DT keep their stored values;
            // the result is false when no row has the ID.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update RecycleDal set ");
            strSql.Append("OriginalName=@OriginalName,");
            strSql.Append("Name=@Name");
            strSql.Append(" where ID=@ID");
            IDataParameter[] parameters = {
					new SQLiteParameter("@OriginalName", DbType.String),
					new SQLiteParameter("@Name", DbType.String),
					new SQLiteParameter("@ID", DbType.Int32,8)};
            parameters[0].Value = model.OriginalName;
            parameters[1].Value = model.Name;
            parameters[2].Value = model.ID;

            int rows = _sqliteHelper.ExecuteNonQuery(strSql.ToString(), parameters);
            return rows > 0;
        }

        public bool DeleteAll()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from RecycleDal ");
            // Returns false when the table was already empty, since no rows were affected.
            int rows = _sqliteHelper.ExecuteNonQuery(strSql.ToString(), null);
            return rows > 0;
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(int ID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from RecycleDal ");
            strSql.Append(" where ID=@ID ");
            IDataParameter[] parameters = {
					new SQLiteParameter("@ID", DbType.Int32,8)};
            parameters[0].Value = ID;

            int rows = _sqliteHelper.ExecuteNonQuery(strSql.ToString(), parameters);
            return rows > 0;
        }

        public bool Delete(string IDlist)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from RecycleDal ");
            // IDlist goes into the IN clause as given and must be a comma-separated list of
            // numbers, such as 3,5,9.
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
            strSql.Append(" where ID=@ID ");
            SQLiteParameter[] parameters = {
					new SQLiteParameter("@ID", DbType.Int32,8)			};
            parameters[0].Value = ID;

            using (DataTable dt = _sqliteHelper.ExecuteDataTable(strSql.ToString(), parameters))
            {
                // Only the first matching row is mapped; the result is null when the ID is absent.
                return dt.Rows.Count > 0 ? DataRowToModel(dt.Rows[0]) : null;
            }
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public RecycleFile DataRowToModel(DataRow row)
        {
            // Maps ID, OriginalName, Name and DT only, and leaves Crc and Crc2 null; a null row
            // yields an empty model.
            RecycleFile model = new RecycleFile();
            if (row != null)
            {
                // A NULL ID comes back as DBNull, whose ToString is empty, so ID stays 0.
                if (row["ID"] != null && row["ID"].ToString() != "")
                {
                    model.ID = row.Field<int>("ID");

                }
                // The row holds DBNull rather than null for SQL NULL, so this check passes and a
                // NULL name becomes an empty string.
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
            return model;
        }


        /// <summary>
        /// 获得数据列表
        /// </summary>
        public IDataReader GetList(string strWhere, string order = "", bool isAsc = true)
        {
            // strWhere and order are appended as raw SQL, and whitespace-only values are skipped;
            // isAsc matters only when an order is given. The returned reader is open, and the
            // caller must dispose it.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select * FROM RecycleDal");
            if (!string.IsNullOrEmpty(strWhere) && !string.IsNullOrEmpty(strWhere.Trim()))
            {
                strSql.Append(" where " + strWhere);
            }
            if (!string.IsNullOrEmpty(order) && !string.IsNullOrEmpty(order.Trim()))
            {
                strSql.Append(" order by " + order + (isAsc ? "" : " DESC"));
            }

            return _sqliteHelper.ExecuteReader(strSql.ToString());
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public IDataReader GetOriNamesListDistinct(string strWhere)
        {
            // Returns distinct OriginalName values under the same optional raw where clause; the
            // caller disposes the reader.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select distinct OriginalName FROM RecycleDal");
            if (!string.IsNullOrEmpty(strWhere) && !string.IsNullOrEmpty(strWhere.Trim()))
            {
                strSql.Append(" where " + strWhere);
            }
            return _sqliteHelper.ExecuteReader(strSql.ToString());
        }

    }
}
