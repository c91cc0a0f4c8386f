/*
 * Decides from a file's first 16 bytes whether a SQLite database is stored plainly or encrypted,
 * and builds the matching System.Data.SQLite connection string, adding the password only for the
 * encrypted case.
 */
using System.IO;
using System.Text;

namespace CSHARPSQLITE
{
    public enum DatabaseCryptState
    {
        Decrypted,
        Encrypted
    }

    public class Util
    {
        // 암호화된 데이터베이스의 비밀번호
        private const string DB_PASSWORD = "DATABASE_PASSWORD_PLACEHOLDER";

        public DatabaseCryptState GetDatabaseEncryptState(string path)
        {
            // 파일이 없거나 비었거나 SQLite 헤더로 시작하면 평문
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                return DatabaseCryptState.Decrypted;
            }
            byte[] header = new byte[16];
            using (FileStream fs = File.OpenRead(path))
            {
                // A file shorter than 16 bytes leaves the rest of the buffer zero, so it cannot
                // match the signature and is reported Encrypted.
                fs.Read(header, 0, header.Length);
            }
            // A plain SQLite file begins with this 16-byte signature, including the trailing NUL;
            // any other start, such as the text "not a database", counts as encrypted.
            return Encoding.ASCII.GetString(header) == "SQLite format 3\0" ? DatabaseCryptState.Decrypted : DatabaseCryptState.Encrypted;
        }

        public string GetConnectValue(string path, DatabaseCryptState state)
        {
            // The path goes in as given; the caller decides which state applies.
            string value = "Data Source=" + path;
            if (state == DatabaseCryptState.Encrypted)
            {
                value += ";Password=" + DB_PASSWORD;
            }
            return value;
        }
    }
}
