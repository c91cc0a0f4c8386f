/*
 * Reads and writes SQLite database files kept in one folder, where each database is named by a
 * bare name that becomes a .db file in that folder. Every public call opens its own connection
 * through Open, does one piece of work and disposes the connection before returning. Open asks
 * Util whether the file is encrypted and builds the connection string to match. CreateNewTable
 * reads a table's stored CREATE statement from one database and runs it in another through PlayDB.
 * The user and licence inserts both go through Insert, which always writes to the database named
 * mdb.
 */
using System.Data;
using System.Data.SQLite;
using System.IO;
using CSHARPSQLITE;

namespace PATCHTEST004
{
    public class DataControl
    {
        /// <summary>
        /// Folder that every database name is resolved against; it is set once, in the constructor.
        /// </summary>
        private string _path;

        public DataControl(string path)
        {
            _path = path;
        }

        public string SelectDB(string name)
        {
            // Path.Combine joins with the platform separator, so folder /tmp/x and name mdb give
            // /tmp/x/mdb.db.
            return Path.Combine(_path, name + ".db");
        }

        // name은 데이터베이스 이름이나 SelectDB가 돌려준 경로
        private SQLiteConnection Open(string name)
        {
            // A name that already ends in .db is used unchanged, so a path returned by SelectDB
            // can be passed back in without a second extension being added.
            string path = name.EndsWith(".db") ? name : SelectDB(name);
            Util ut = new Util();
            // Encryption is judged from the file header before opening, so only an encrypted file
            // gets a password in its connection string. The caller owns the open connection and
            // must dispose it.
            SQLiteConnection con = new SQLiteConnection(ut.GetConnectValue(path, ut.GetDatabaseEncryptState(path)));
            con.Open();
            return con;
        }

        // table은 테이블 이름이나 SELECT 문
        public DataTable GetData(string table, string name)
        {
            // Only text starting with exactly "SELECT " (upper case, one space) runs as given;
            // anything else is taken as a table name and wrapped in SELECT *.
            string sql = table.StartsWith("SELECT ") ? table : "SELECT * FROM " + table;
            DataTable dt = new DataTable();
            using (SQLiteConnection con = Open(name))
            using (SQLiteDataAdapter da = new SQLiteDataAdapter(sql, con))
            {
                da.Fill(dt);
            }
            return dt;
        }

        public bool chktable(string table, string name)
        {
            using (SQLiteConnection con = Open(name))
            using (SQLiteCommand com = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name", con))
            {
                com.Parameters.AddWithValue("@name", table);
                // SQLite returns COUNT(*) as a 64-bit integer, hence the long cast; the table name
                // travels as a parameter.
                return (long)com.ExecuteScalar() > 0;
            }
        }

        public void CreateNewTable(string table, string from, string to)
        {
            string sql;
            using (SQLiteConnection con = Open(from))
            using (SQLiteCommand com = new SQLiteCommand("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @name", con))
            {
                com.Parameters.AddWithValue("@name", table);
                // sqlite_master.sql holds the CREATE TABLE text as SQLite stored it; this
                // connection closes before the text is replayed on the target database.
                sql = (string)com.ExecuteScalar();
            }
            PlayDB(sql, to);
        }

        public void PlayDB(string sql, string name)
        {
            using (SQLiteConnection con = Open(name))
            using (SQLiteCommand com = new SQLiteCommand(sql, con))
            {
                com.ExecuteNonQuery();
            }
        }

        public void InsertUser(string CM_CD, string RSPNB_NO, string DF_LC_ISSU_CNT, string DF_ERP_LIN, string USER_NM, string USER_IDNO, string DEPT_CD, string NW_GRP_CD, string JOB_CTGRY_CD, string EXPRN_TM, string LINK_SECD, string LINK2_SECD)
        {
            // Insert pairs columns and values by position, so this column list must stay in the
            // same order as the arguments.
            Insert("TB_MSUSER", "CM_CD, RSPNB_NO, DF_LC_ISSU_CNT, DF_ERP_LIN, USER_NM, USER_IDNO, DEPT_CD, NW_GRP_CD, JOB_CTGRY_CD, EXPRN_TM, LINK_SECD, LINK2_SECD",
                CM_CD, RSPNB_NO, DF_LC_ISSU_CNT, DF_ERP_LIN, USER_NM, USER_IDNO, DEPT_CD, NW_GRP_CD, JOB_CTGRY_CD, EXPRN_TM, LINK_SECD, LINK2_SECD);
        }

        public void InsertLcns(string UD_CD, string CM_CD, string LICENSE_CD, string ISS_DT, string ISS_VALD_DT)
        {
            Insert("TB_MSLCNSISSU", "UD_CD, CM_CD, LICENSE_CD, ISS_DT, ISS_VALD_DT", UD_CD, CM_CD, LICENSE_CD, ISS_DT, ISS_VALD_DT);
        }

        // 값은 @p0, @p1 ... 파라미터로 넘김
        private void Insert(string table, string columns, params string[] values)
        {
            // Each value gets a positional name: three values give @p0, @p1, @p2 and VALUES (@p0,
            // @p1, @p2). Only the values are parameters; table and column text go into the SQL as
            // given.
            string[] names = new string[values.Length];
            using (SQLiteConnection con = Open("mdb"))
            using (SQLiteCommand com = new SQLiteCommand(con))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    names[i] = "@p" + i;
                    com.Parameters.AddWithValue(names[i], values[i]);
                }
                com.CommandText = string.Format("INSERT INTO {0}({1}) VALUES ({2})", table, columns, string.Join(", ", names));
                com.ExecuteNonQuery();
            }
        }
    }
}
