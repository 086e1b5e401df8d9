/*
 * Points the program's database settings at an SQLite file in the test files folder through the
 * Mono driver, then checks that NHibernate initialized; xUnit shares one instance across the
 * "Database" collection.
 */
using System.IO;
using DentalDB.DataAccess;
using Xunit;

namespace DentalDB.Tests
{
    /// <summary>
    /// A fresh SQLite file for the database tests, set through the program's own settings.
    /// </summary>
    public class TestDatabase
    {
        public TestDatabase()
        {
            // The driver is named by its assembly-qualified name because it lives in this test
            // assembly.
            Config.ApplicationSettings.SQLSettings = new SQLSettings
            {
                SQLDialect = "NHibernate.Dialect.SQLiteDialect",
                DriverClass = typeof(MonoSqliteDriver).AssemblyQualifiedName,
                ConnectionString = "Data Source=" + Path.Combine(TestFiles.Folder(), SQLSettings.DefaultDBFileName) + ";"
            };
            // On failure, the assertion message carries NHibernate's last error.
            Assert.True(HibernateUtil.Instance.IsInitialized, HibernateUtil.Instance.LastError);
        }
    }

    /// <summary>
    /// Tests marked [Collection("Database")] share one TestDatabase, built once before the first of
    /// them runs.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<TestDatabase>
    {
    }
}
