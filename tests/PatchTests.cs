/*
 * Tests the patch program end to end, along with its helper classes. Most tests build a fresh
 * temporary folder holding the executable, the SQLite library and a seeded mdb.db. They then write
 * extra databases named from and to, run the program under mono and inspect the results over plain
 * connections. Other tests create a Form1 without running its constructor, so single methods can
 * be called, or they call DataControl and Util directly. Exit codes and standard error show
 * whether a run failed and where.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using CSHARPSQLITE;
using PATCHTEST004;
using Xunit;

public class PatchTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    // 어느 키로도 복호화되지 않는 필드 (패딩 오류)
    static readonly string Bad = Convert.ToBase64String(new byte[16]);

    // 프로그램 파일과 mdb.db, 빈 License.lic 가 있는 새 폴더
    static string NewDir()
    {
        // A GUID-named folder keeps tests from sharing files; the folders are not deleted
        // afterwards.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        foreach (string f in new[] { "PATCHTEST004.exe", "System.Data.SQLite.dll", "System.Data.SQLite.dll.config" })
        {
            File.Copy(Path.Combine(Bin, f), Path.Combine(dir, f));
        }
        // The schema comes from mdb.sql in the build output, plus one TB_MSUSER row 'old'; later
        // tests check that row to see whether user data was deleted.
        Q(dir, "mdb", File.ReadAllText(Path.Combine(Bin, "mdb.sql")) + "INSERT INTO TB_MSUSER(CM_CD) VALUES ('old');");
        File.WriteAllText(Path.Combine(dir, "License.lic"), "");
        return dir;
    }

    static DataTable Q(string dir, string db, string sql)
    {
        DataTable dt = new DataTable();
        // Opened without a password, because every database these tests create is stored
        // unencrypted.
        using (SQLiteConnection con = new SQLiteConnection("Data Source=" + Path.Combine(dir, db + ".db")))
        using (SQLiteDataAdapter da = new SQLiteDataAdapter(sql, con))
        {
            da.Fill(dt);
        }
        return dt;
    }

    static string Run(string dir, int exitCode)
    {
        // The working directory is the test folder, so relative database and licence paths resolve
        // there.
        ProcessStartInfo psi = new ProcessStartInfo("mono", "PATCHTEST004.exe") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
        psi.EnvironmentVariables["LANG"] = "ko_KR.UTF-8";
        // MONO_IOMAP=all makes mono accept Windows-style paths and file names in any letter case.
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process p = Process.Start(psi))
        {
            // Standard error is read to the end before WaitForExit, so a full pipe cannot block
            // the child process.
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(exitCode == p.ExitCode, err);
            return err;
        }
    }

    // 생성자가 만드는 것처럼 _dc, _biz 를 테스트 폴더로 둔 Form1 (RunPatch 없이)
    static Form1 NewForm(string dir)
    {
        // GetUninitializedObject skips the constructor, and SuppressFinalize keeps the finalizer
        // off this half-built object; only the two fields set below hold values.
        Form1 form = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
        GC.SuppressFinalize(form);
        typeof(Form1).GetField("_dc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, new DataControl(dir));
        typeof(Form1).GetField("_biz", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, new License());
        return form;
    }

    [Fact]
    public void Start_AddsMissingTables()
    {
        string dir = NewDir();
        // All three tables are flagged 'A': one exists only in from, one is empty, and one already
        // exists in to.
        Q(dir, "mdb", "INSERT INTO TB_MSPATCH VALUES ('T_NEW', 'A'), ('T_EMPTY', 'A'), ('T_OLD', 'A');");
        Q(dir, "from", "CREATE TABLE T_NEW (ID INTEGER, NM TEXT, DT DATETIME); INSERT INTO T_NEW VALUES (1, 'it''s', '2024-03-05 13:14:15'), (2, 'x', NULL);"
            + "CREATE TABLE T_EMPTY (A TEXT); CREATE TABLE T_OLD (A TEXT, B TEXT); INSERT INTO T_OLD VALUES ('f', 'f');");
        Q(dir, "to", "CREATE TABLE T_OLD (A TEXT); INSERT INTO T_OLD VALUES ('t');");
        Run(dir, 0);
        DataTable rows = Q(dir, "to", "SELECT ID, NM, CAST(DT AS TEXT) FROM T_NEW ORDER BY ID");
        // The row copied into to comes back with its time of day reset to midnight, and the quote
        // inside the text is kept.
        Assert.Equal(new object[] { 1L, "it's", "2024-03-05 00:00:00" }, rows.Rows[0].ItemArray);
        Assert.Equal(new object[] { 2L, "x", DBNull.Value }, rows.Rows[1].ItemArray);
        Assert.Empty(Q(dir, "to", "SELECT * FROM T_EMPTY").Rows);
        DataTable old = Q(dir, "to", "SELECT * FROM T_OLD");
        // The existing T_OLD in to keeps its single column and row; its schema and data from from
        // are not applied.
        Assert.Equal("t", old.Rows.Cast<DataRow>().Single()[0]);
        Assert.Single(old.Columns);
        Assert.Equal("old", Q(dir, "mdb", "SELECT CM_CD FROM TB_MSUSER").Rows[0][0]);
    }

    [Fact]
    public void Start_RebuildsUTables_SkipsOtherFlags()
    {
        string dir = NewDir();
        // 'U' asks for a rebuild, while 'X' is neither created nor copied into to.
        Q(dir, "mdb", "INSERT INTO TB_MSPATCH VALUES ('T_UPD', 'U'), ('T_SKIP', 'X');");
        Q(dir, "from", "CREATE TABLE T_UPD (ID INTEGER, NM TEXT, EXTRA TEXT DEFAULT 'new'); CREATE TABLE T_SKIP (A TEXT);");
        Q(dir, "to", "CREATE TABLE T_UPD (ID INTEGER, NM TEXT); INSERT INTO T_UPD VALUES (1, 'to');");
        Run(dir, 0);
        DataRow row = Q(dir, "to", "SELECT * FROM T_UPD").Rows.Cast<DataRow>().Single();
        // The rebuilt T_UPD keeps to's row and fills the new EXTRA column with its default, and
        // from's T_UPD ends up empty.
        Assert.Equal(new object[] { 1L, "to", "new" }, row.ItemArray);
        Assert.Empty(Q(dir, "from", "SELECT * FROM T_UPD").Rows);
        Assert.Empty(Q(dir, "to", "SELECT * FROM sqlite_master WHERE name = 'T_SKIP'").Rows);
    }

    [Theory]
    [InlineData(2, "IndexOutOfRangeException")]
    [InlineData(18, "CryptographicException")]
    public void Licence_FailingFile_StopsBeforeDelete(int fields, string error)
    {
        string dir = NewDir();
        // Two fields are too few and end in an index error; eighteen fields pass that stage but
        // fail to decrypt. The file is written in UTF-16.
        File.WriteAllText(Path.Combine(dir, "License.lic"), string.Join("|", Enumerable.Repeat(Bad, fields)), Encoding.Unicode);
        Assert.Contains(error, Run(dir, 1));
        // The 'old' user row survives either failure, which shows that the run stops before
        // anything in mdb is deleted.
        Assert.Equal("old", Q(dir, "mdb", "SELECT CM_CD FROM TB_MSUSER").Rows[0][0]);
    }

    [Fact]
    public void Storing_ReplacesUserAndLicenceRows()
    {
        string dir = NewDir();
        Q(dir, "mdb", "INSERT INTO TB_MSLCNSISSU(UD_CD) VALUES ('old');");
        Form1 form = NewForm(dir);
        // DelSql and DelSql2 run together as one script to clear both tables, so each insert after
        // them leaves exactly one row.
        Q(dir, "mdb", form.DelSql() + ";" + form.DelSql2());
        DataControl dc = new DataControl(dir);
        dc.InsertUser("c", "r", "1", "e", "n", "i", "d", "g", "j", "t", "l", "l2");
        dc.InsertLcns("u", "c", "k", "2024", "2025");
        Assert.Equal(new object[] { "c", "r", "1", "e", "n", "i", "d", "g", "j", "t", "l", "l2" }, Q(dir, "mdb", "SELECT * FROM TB_MSUSER").Rows.Cast<DataRow>().Single().ItemArray);
        Assert.Equal(new object[] { "u", "c", "k", "2024", "2025" }, Q(dir, "mdb", "SELECT * FROM TB_MSLCNSISSU").Rows.Cast<DataRow>().Single().ItemArray);
    }

    [Fact]
    public void GetList_ReadsPatchRowsOfFrom()
    {
        string dir = NewDir();
        Q(dir, "from", "CREATE TABLE TB_MSPATCH (DF_NM TEXT, AU_FG TEXT); INSERT INTO TB_MSPATCH VALUES ('T1', 'U');");
        // An empty argument still returns the TB_MSPATCH row of the from database.
        Assert.Equal(new object[] { "T1", "U" }, NewForm(dir).GetList("").Rows.Cast<DataRow>().Single().ItemArray);
    }

    [Fact]
    public void GetNowVer_FailsOnLicenceThatDoesNotDecrypt()
    {
        Directory.CreateDirectory("C:\\a");
        // Eight undecryptable fields are written to the fixed folder that this test expects
        // GetNowVer to read.
        File.WriteAllText("C:\\a\\License.lic", string.Join("|", Enumerable.Repeat(Bad, 8)));
        Assert.Throws<CryptographicException>(() => NewForm(Bin).GetNowVer());
    }

    [Fact]
    public void Util_NonSqliteFile_IsEncryptedWithPassword()
    {
        // GetTempFileName creates an empty file, which is then overwritten with text that is not a
        // SQLite header.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "not a database");
        Util ut = new Util();
        Assert.Equal(DatabaseCryptState.Encrypted, ut.GetDatabaseEncryptState(path));
        Assert.Contains("Password=", ut.GetConnectValue(path, DatabaseCryptState.Encrypted));
    }
}
