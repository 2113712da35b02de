/*
 * Starts a TDS server loaded with the library's schema and the report data, then writes a
 * configuration file naming its connection string. It also hands tests users whose connections all
 * point at that server. xUnit builds one instance for every class in the "library" collection and
 * disposes it after they finish.
 */
using System;
using System.IO;
using ImsPosLibraryCore.Models;
using SqlServerStandIn;
using Xunit;

namespace Reporting.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a free loopback port with the library's schema and the tests'
    /// data; the library's connection-string setting points at it through the configuration file.
    /// </summary>
    public sealed class LibraryDatabase : IDisposable
    {
        readonly TdsServer server;

        public string ConnectionString { get; }

        public LibraryDatabase()
        {
            server = TdsServer.Start(0, "sql/schema.sql", "Data/reports.sql");
            ConnectionString = "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=ERP;User ID=sa;Password=test";
            // The port is part of the file name, so fixtures running at the same time write
            // separate files.
            string config = Path.Combine(Path.GetTempPath(), "reporting-tests-" + server.Port + ".config");
            File.WriteAllText(config, "<configuration><connectionStrings><add name=\"ReportLibrary.Properties.Settings.AdventureWorks\" connectionString=\"" + ConnectionString + "\" /></connectionStrings></configuration>");
            // The file is written first because this setting only names its path. Report code that
            // reads the named connection string through configuration then reaches this server.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", config);
        }

        /// <summary>
        /// Every connection string points at the same server. SalesHierarchyName "REGION" is what
        /// central organisations get scoped by in the criteria string.
        /// </summary>
        public ConnectingUser User(string orgType = "BRANCH")
        {
            return new ConnectingUser
            {
                Conn = ConnectionString,
                databasename = "ERP",
                MasterDBConnectionString = ConnectionString,
                userConnectionString = ConnectionString,
                userProfile = new UserProfile { CompanyInfo = new CompanyInfo { ORG_TYPE = orgType }, SalesHierarchyName = "REGION" }
            };
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    [CollectionDefinition("library")]
    public class LibraryCollection : ICollectionFixture<LibraryDatabase>
    {
    }
}
