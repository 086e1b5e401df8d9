using System.Text.RegularExpressions;

namespace DentalDB
{
    /// <summary>
    /// Connection settings of the database (settings file element <c>SQLSettings</c>); the session
    /// factory of <see cref="DataAccess.HibernateUtil"/> is built from them.
    /// </summary>
    public class SQLSettings
    {
        /// <summary>
        /// File name of the SQLite database (and of its template under <c>AppDir\db</c>).
        /// </summary>
        public static string DefaultDBFileName
        {
            get { return "DentalDB_V4_default.sqlite"; }
        }

        public string SQLDialect { get; set; }

        public string DriverClass { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// The file named by the connection string's <c>Data Source</c>, or null when it names none.
        /// </summary>
        public string DataSourceString
        {
            get
            {
                Match match = Regex.Match(ConnectionString ?? "", @"Data Source=([^;]+)", RegexOptions.IgnoreCase);
                return match.Success ? match.Groups[1].Value.Trim() : null;
            }
        }

        /// <summary>
        /// SQLite settings for the file <see cref="DefaultDBFileName"/> in the given folder.
        /// </summary>
        public static SQLSettings CreateDefaultSettings(string directory)
        {
            string file = directory.TrimEnd('\\', '/') + @"\" + DefaultDBFileName;
            return new SQLSettings
            {
                SQLDialect = "NHibernate.Dialect.SQLiteDialect",
                DriverClass = "NHibernate.Driver.SQLite20Driver",
                ConnectionString = "Data Source=" + file + ";"
            };
        }

        public bool IsValidSettings()
        {
            return !string.IsNullOrEmpty(SQLDialect) && !string.IsNullOrEmpty(DriverClass) && !string.IsNullOrEmpty(ConnectionString);
        }
    }
}
