/*
 * Tests RecycleDal against SQLite files in the working directory, each deleted first so every test
 * starts from an empty database. The tests cover schema creation and upgrade, insert, update and
 * delete, lookups by ID and checksum, reading lists from readers, and encryption by password. Old
 * schemas are built by hand through DbHelp, and RecycleDal must then raise them to version 2.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace RaldaZa.Framework.FileRecycle.Tests
{
    using RaldaZa.Framework.FileRecycle.Common;
    using RaldaZa.Framework.FileRecycle.Dal;

    public class RecycleDalTests
    {
        public RecycleDalTests()
        {
            // The host's part: |DataDirectory| and RecycleDal's new-file check both mean the
            // working directory.
            AppDomain.CurrentDomain.SetData("DataDirectory", Directory.GetCurrentDirectory());
        }

        /// <summary>
        /// Removes a leftover file from an earlier run, so the RecycleDal that opens the name must
        /// create it anew.
        /// </summary>
        private static string NewFile(string name)
        {
            File.Delete(name);
            return name;
        }

        private static RecycleFile Record(int id, string originalName, string name, string crc = null)
        {
            return new RecycleFile { ID = id, OriginalName = originalName, Name = name, Crc = crc };
        }

        /// <summary>
        /// Has fewer properties than the table has columns and makes ID a long?, so ToList must
        /// skip unmatched columns and convert to a nullable type.
        /// </summary>
        private class WideRecord
        {
            public long? ID { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// A new file is created straight at version 2, with the Crc2 column already present.
        /// </summary>
        [Fact]
        public void NewDatabaseGetsCurrentSchema()
        {
            var path = NewFile("new.db");
            var dal = new RecycleDal(path, "");
            Assert.True(File.Exists(path));
            Assert.Equal(2, dal.GetVer());
            Assert.True(dal.Insert(new RecycleFile { ID = 1, Name = "a", Crc = "c1", Crc2 = "d1" }));
            Assert.Equal("a", dal.GetNameByCrc2("d1"));
            // Reopening a current file runs no upgrade step.
            Assert.Equal(2, new RecycleDal(path, "").GetVer());
            // An empty file name is refused in the constructor.
            Assert.Throws<ArgumentNullException>(() => new RecycleDal("", ""));
        }

        /// <summary>
        /// A version 0 file has no Crc column and no Ver table; a version 1 file has Crc and Ver
        /// set to 1. Both must end at version 2 and take Crc and Crc2.
        /// </summary>
        [Fact]
        public void OldFilesAreUpgraded()
        {
            var v0 = NewFile("v0.db");
            new DbHelp(DbProviderType.SqLite, DbHelpUtil.GetSqliteConnectionString(v0))
                .ExecuteNonQuery("CREATE TABLE [RecycleDal] ([ID] int, [Name] text, [OriginalName] text, [DT] DATETIME)");
            var dal = new RecycleDal(v0, "");
            Assert.Equal(2, dal.GetVer());
            Assert.True(dal.Insert(new RecycleFile { ID = 1, Name = "a", Crc = "c1", Crc2 = "d1" }));
            Assert.Equal("a", dal.GetNameByCrc("c1"));
            Assert.Equal("a", dal.GetNameByCrc2("d1"));

            var v1 = NewFile("v1.db");
            var db = new DbHelp(DbProviderType.SqLite, DbHelpUtil.GetSqliteConnectionString(v1));
            db.ExecuteNonQuery("CREATE TABLE [RecycleDal] ([ID] int, [Name] text, [OriginalName] text, [DT] DATETIME, [Crc] text)");
            db.ExecuteNonQuery("CREATE TABLE [Ver] ([Ver] int)");
            db.ExecuteNonQuery("insert into ver(ver) values(1)");
            Assert.Equal(2, new RecycleDal(v1, "").GetVer());
        }

        [Fact]
        public void RecordIsReadBack()
        {
            var dal = new RecycleDal(NewFile("record.db"), "");
            // GetMaxId is the largest ID plus one: 1 when empty, then 8 after ID 7, not the row
            // count plus one.
            Assert.Equal(1, dal.GetMaxId());
            // The apostrophe in the path checks that quotes in values survive the round trip.
            Assert.True(dal.Insert(Record(7, "/home/o'neil/a.txt", "a.txt")));
            Assert.Equal(8, dal.GetMaxId());

            var model = dal.GetModel(7);
            Assert.Equal(7, model.ID);
            Assert.Equal("/home/o'neil/a.txt", model.OriginalName);
            Assert.Equal("a.txt", model.Name);
            // DT is filled at insert time and must read back within a minute of the current UTC
            // time.
            Assert.InRange(model.DT, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Null(dal.GetModel(8));
        }

        [Fact]
        public void LooksUpByChecksum()
        {
            var dal = new RecycleDal(NewFile("crc.db"), "");
            var file = new RecycleFile { ID = 1, OriginalName = "/x/it's", Name = "1.txt", Crc = "c1", Crc2 = "d1" };
            dal.Insert(file);
            Assert.Equal("1.txt", dal.GetNameByCrc("c1"));
            Assert.Equal("1.txt", dal.GetNameByCrc2("d1"));
            Assert.Null(dal.GetNameByCrc("c2"));
            Assert.Null(dal.GetNameByCrc2("d2"));
            Assert.True(dal.Exists(file));
            file.Crc = "c2";
            // Exists turns false once only the checksum changes, so the checksum is part of the
            // match.
            Assert.False(dal.Exists(file));
        }

        [Fact]
        public void UpdateChangesNames()
        {
            var dal = new RecycleDal(NewFile("update.db"), "");
            dal.Insert(Record(1, "/x/a", "a"));
            Assert.True(dal.Update(Record(1, "/y/it's", "b")));
            var model = dal.GetModel(1);
            Assert.Equal("/y/it's", model.OriginalName);
            Assert.Equal("b", model.Name);
            // Updating an ID with no row reports false.
            Assert.False(dal.Update(Record(2, "/x/a", "a")));
        }

        [Fact]
        public void DeleteRemovesRows()
        {
            var dal = new RecycleDal(NewFile("delete.db"), "");
            for (var id = 1; id <= 4; id++)
            {
                dal.Insert(Record(id, "/x/" + id, id.ToString()));
            }
            Assert.True(dal.Delete(1));
            // A string argument deletes a comma-separated list of IDs.
            Assert.True(dal.Delete("2,3"));
            Assert.Null(dal.GetModel(2));
            Assert.NotNull(dal.GetModel(4));
            Assert.True(dal.DeleteAll());
            Assert.Null(dal.GetModel(4));
            // Deleting from an already empty table reports false, so the result tells whether any
            // rows went.
            Assert.False(dal.DeleteAll());
        }

        [Fact]
        public void ListsAreReadFromReaders()
        {
            var dal = new RecycleDal(NewFile("list.db"), "");
            dal.Insert(Record(1, "/x/a", "a", "c1"));
            dal.Insert(Record(2, "/x/a", "b"));
            dal.Insert(Record(3, "/x/c", "c"));

            // Ordering by ID with false gives descending order, hence 3 then 2.
            using (var reader = dal.GetList("ID > 1", "ID", false))
            {
                var files = reader.ToList<RecycleFile>();
                Assert.Equal(new[] { 3, 2 }, files.Select(f => f.ID));
                Assert.Equal("/x/c", files[0].OriginalName);
                Assert.Equal("c", files[0].Name);
                Assert.NotEqual(default(DateTime), files[0].DT);
            }
            using (var reader = dal.GetOriNamesListDistinct(null))
            {
                // Two rows share /x/a but it appears once; the order is not fixed, so the names
                // are sorted before the compare.
                Assert.Equal(new[] { "/x/a", "/x/c" }, reader.ToStrList().OrderBy(n => n));
            }
            var table = new DataTable();
            using (var reader = dal.GetList("ID = 1"))
            {
                table.Load(reader);
            }
            // DataRowToModel must give the same values as ToList when the row comes from a
            // DataTable filled by the reader.
            var model = dal.DataRowToModel(table.Rows[0]);
            Assert.Equal(1, model.ID);
            Assert.Equal("/x/a", model.OriginalName);
            Assert.Equal("a", model.Name);
            Assert.NotEqual(default(DateTime), model.DT);
            using (var reader = dal.GetList("Crc = 'c1'"))
            {
                var wide = Assert.Single(reader.ToList<WideRecord>());
                Assert.Equal(1L, wide.ID);
                Assert.Equal("a", wide.Name);
            }
        }

        [Fact]
        public void RepeatedNamesAreFound()
        {
            var dal = new RecycleDal(NewFile("names.db"), "");
            dal.Insert(Record(1, "/x/a", "a"));
            dal.Insert(Record(2, "/y/a", "a"));
            dal.Insert(Record(3, "/x/b", "b"));
            // The name b occurs once and is left out; a occurs twice and is listed.
            Assert.Equal(new[] { "a" }, dal.GetRepNameCountMore2());
        }

        [Fact]
        public void PasswordEncryptsFile()
        {
            var path = NewFile("secret.db");
            new RecycleDal(path, "secret").Insert(Record(1, "/x/a", "a"));
            Assert.Equal("a", new RecycleDal(path, "secret").GetModel(1).Name);
            // A plain SQLite file starts with the 15 characters SQLite format 3, so any other
            // header shows the file was encrypted.
            var head = new byte[15];
            using (var stream = File.OpenRead(path))
            {
                stream.ReadExactly(head);
            }
            Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(head));
            // A wrong password already fails in the constructor, as soon as the file is first
            // read.
            var error = Assert.ThrowsAny<System.Data.Common.DbException>(() => new RecycleDal(path, "wrong"));
            Assert.Contains("not a database", error.Message);
        }
    }
}
