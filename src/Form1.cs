/*
 * Runs a one-shot table and data patch while the form is being constructed, then closes the form
 * as soon as it loads. The constructor first refills the user and license tables of the "mdb"
 * database with fields decrypted from License.lic. It then walks the rows of TB_MSPATCH. An "A"
 * row copies a table that the "to" database lacks out of "from". A "U" row parks the "to" data in
 * "from", drops and recreates the table in "to", copies the rows back and empties the "from" copy.
 * Every copy goes through InsertData, which builds plain SQL text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Windows.Forms;
using System.IO;
using CSHARPSQLITE;
using System.Data.SQLite;


namespace PATCHTEST004
{
    public partial class Form1 : Form
    {
        License _biz;
        DataControl _dc;         
        /// <summary>
        /// These strings are the database keys handed to DataControl calls to choose which database
        /// each call reads or writes.
        /// </summary>
        private string _from = "from";
        private string _to = "to";
        
        private string _mdb = "mdb";

        public Form1()
        {

            InitializeComponent();
            _biz = new License();        
            _dc = new DataControl(Application.StartupPath);
            // The whole patch runs here, before Application.Run shows the form.
            RunPatch();
         
        }

        public void RunPatch()
        {
            // License and user data are reloaded before any patch table is touched.
            insertuser();
            DataTable dtResult = _dc.GetData("TB_MSPATCH", _mdb);
            foreach (DataRow dr in dtResult.Rows)
            {
                // Rows whose AU_FG is neither "A" nor "U" are skipped.
                if (dr["AU_FG"].ToString() == "A")
                {
                    string tableName = dr["DF_NM"].ToString();
                    // An "A" table is created and filled only when the "to" database lacks it, so
                    // a rerun does not copy the same rows twice.
                    if (!_dc.chktable(tableName, _to)) 
                    {
                        _dc.CreateNewTable(tableName, _from, _to);  
                        InsertData(tableName, _dc.GetData(tableName, _from), _to);
                    }                    
                }
                else if (dr["AU_FG"].ToString() == "U")
                {
                    string tableName = dr["DF_NM"].ToString();
                    // For "U" the order matters. The current "to" rows are saved into "from"
                    // before the drop. The table is then recreated from the "from" definition and
                    // refilled with every row then in "from". Last, the "from" table is emptied.
                    InsertData(tableName, _dc.GetData(tableName, _to), _from);
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(string.Format("DROP TABLE {0}", tableName));                     
                    _dc.PlayDB(sb.ToString(), _to);

                    _dc.CreateNewTable(tableName, _from, _to);
                    InsertData(tableName, _dc.GetData(tableName, _from), _to);
                    // Clearing the builder keeps the DROP text out of the DELETE statement built
                    // next.
                    sb.Clear();

                    sb.AppendLine(string.Format("Delete From {0}", tableName));
                    _dc.PlayDB(sb.ToString(), _from);
                    sb.Clear();
                }
            }                   
        }
        
         public void insertuser() // 라이센스
        {
            string strConnection;
            // The file is read as UTF-16 text, and an empty file returns before either table is
            // cleared.
            string path = Application.StartupPath + "\\License.lic"; 
            strConnection = System.IO.File.ReadAllText(path, Encoding.Unicode);

            if (strConnection.Length == 0) return;
            
            //라이센스 텍스트 읽어와서
            string[] licencecontext = strConnection.Split(new char[] { '|', '#' });        
            // Fields 2 to 17 of the text split on '|' and '#' are each decrypted with the same
            // hashed key. Fields 0 and 1 are not read, and fewer than 18 fields throws
            // IndexOutOfRangeException.
            string UD_CD = _biz.TriangleAESDecrypt256(licencecontext[2], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));            
            string CM_CD = _biz.TriangleAESDecrypt256(licencecontext[3], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string LICENSE_CD = _biz.TriangleAESDecrypt256(licencecontext[4], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string ISS_DT = _biz.TriangleAESDecrypt256(licencecontext[5], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string ISS_VALD_DT = _biz.TriangleAESDecrypt256(licencecontext[6], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string RSPNB_NO = _biz.TriangleAESDecrypt256(licencecontext[7], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string DF_LC_ISSU_CNT = _biz.TriangleAESDecrypt256(licencecontext[8], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string DF_ERP_LIN = _biz.TriangleAESDecrypt256(licencecontext[9], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string USER_NM = _biz.TriangleAESDecrypt256(licencecontext[10], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string USER_IDNO = _biz.TriangleAESDecrypt256(licencecontext[11], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string DEPT_CD = _biz.TriangleAESDecrypt256(licencecontext[12], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string NW_GRP_CD = _biz.TriangleAESDecrypt256(licencecontext[13], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string JOB_CTGRY_CD = _biz.TriangleAESDecrypt256(licencecontext[14], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string EXPRN_TM = _biz.TriangleAESDecrypt256(licencecontext[15], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string LINK_SECD = _biz.TriangleAESDecrypt256(licencecontext[16], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
            string LINK2_SECD = _biz.TriangleAESDecrypt256(licencecontext[17], _biz.GetMD5Hash("LICENSE_KEY_PLACEHOLDER"));
                      
            string DB = string.Empty;

            Util ut = new Util();

            // The encryption state of the "mdb" database decides how Util builds the connection
            // string.
            DatabaseCryptState cryptstate = ut.GetDatabaseEncryptState(_dc.SelectDB("mdb")); 
            DB = ut.GetConnectValue(_dc.SelectDB("mdb"), cryptstate);  


            using (SQLiteConnection con = new SQLiteConnection(DB))
            {
                con.Open();
                // Both tables are emptied on one connection before the inserts below, so rows from
                // an earlier license are removed first.
                SQLiteCommand com = new SQLiteCommand(DelSql(), con);
                com.ExecuteNonQuery();

                 com = new SQLiteCommand(DelSql2(), con);
                com.ExecuteNonQuery();



            } 
            

            _dc.InsertUser(CM_CD, RSPNB_NO, DF_LC_ISSU_CNT, DF_ERP_LIN, USER_NM, USER_IDNO, DEPT_CD, NW_GRP_CD, JOB_CTGRY_CD, EXPRN_TM, LINK_SECD, LINK2_SECD);
            _dc.InsertLcns(UD_CD, CM_CD, LICENSE_CD, ISS_DT, ISS_VALD_DT);
        
        }
        

        public DataTable GetList(string sNowVer)
        {
            string strSQL = "SELECT * FROM TB_MSPATCH";
            // Reads TB_MSPATCH through the file that SelectDB returns for the "from" key.
            string filename = _dc.SelectDB("from");
            return _dc.GetData(strSQL, filename);
        }
      
        public string GetNowVer()
        {
            // Only the first line of this fixed path is read, using the system default encoding.
            // Field 7 is decrypted with the key hashed twice, not once as in insertuser.
            string path = "C:\\a\\License.lic";
            string[] strConnection = System.IO.File.ReadAllLines(path, Encoding.Default);

            //라이센스 텍스트 읽어와서            
            string[] licencecontext = strConnection[0].Split(new char[] { '|', '#' });
            string RSPNB_NO = _biz.TriangleAESDecrypt256(licencecontext[7], _biz.GetMD5Hash(_biz.GetMD5Hash("LICENSE_PASSPHRASE_PLACEHOLDER")));
            return RSPNB_NO;
        }
        
        /// <summary>
        /// Builds one INSERT statement per row from the columns of dt and sends all of them to
        /// PlayDB as a single batch.
        /// </summary>
        public void InsertData(string tableName, DataTable dt, string fromto)
        {
            string sSQL = string.Empty;
            string sINSERT = "INSERT INTO " + tableName + "(";
            foreach (DataColumn dc in dt.Columns)
            {
                
                sINSERT += dc.ColumnName + ", ";
            }
            // This trims the trailing ", " left by the loop, so "INSERT INTO T(A, B, " becomes
            // "INSERT INTO T(A, B ) VALUES (".
            sINSERT = sINSERT.Substring(0, sINSERT.Length - 2) + " ) VALUES (";

            string sVALUES = string.Empty;

            foreach (DataRow dr in dt.Rows)
            {
                sVALUES = sINSERT;                

                foreach (DataColumn dc in dt.Columns)
                {
                    if (dc.DataType.Name == "DateTime")
                    {
                        // An empty date stays NULL; otherwise only the date part is kept, year first.
                        if (dr[dc.ColumnName].ToString().Length <= 0)
                        {
                            sVALUES += "NULL, ";
                        }
                        else
                            sVALUES += "DATETIME('" + ((DateTime)dr[dc.ColumnName]).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "'), ";
                    }
                    else if (dc.DataType.Name != "String")
                    {
                        // Empty non-string, non-date values are written back into the row as 0, so
                        // the caller's DataTable changes too. For example, a DBNull in an Int32
                        // column is sent as 0.
                        if (dr[dc.ColumnName].ToString().Length <= 0)
                        {
                            dr[dc.ColumnName] = 0;
                        }
                        sVALUES += dr[dc.ColumnName] + ", ";
                    }
                    else
                        sVALUES += "'" + dr[dc.ColumnName].ToString().Replace("'", "''") + "', ";
                }
                // Each row ends as "...) ;". An empty table leaves sSQL empty, and PlayDB receives
                // an empty string.
                sVALUES = sVALUES.Substring(0, sVALUES.Length - 2) + ") ";
                sSQL += sVALUES + ";";
            }
            _dc.PlayDB(sSQL, fromto);

        }
        
        /// <summary>
        /// DelSql and DelSql2 each return one DELETE statement, clearing the user table and the
        /// license-issue table in turn.
        /// </summary>
        public string DelSql()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("DELETE FROM TB_MSUSER");
            
            return sb.ToString();
        }

        public string DelSql2()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("DELETE FROM TB_MSLCNSISSU");

            return sb.ToString();
        }
        private void Form1_Load(object sender, EventArgs e)
        {                        
            // Closing on Load ends Application.Run, so the program exits once the patch in the
            // constructor is done.
            Close();
        }
    }
}
