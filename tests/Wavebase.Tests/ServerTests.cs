/*
 * Drives DataLayer against live MySQL and PostgreSQL servers. Each run creates a uniquely named
 * database and a table, checks through raw SQL from Servers that the table's key and NOT NULL
 * rules hold, then removes the table. A finally block drops the database however the test ends. A
 * second test checks the message that a wrong password raises.
 */
using System;
using Xunit;

namespace Wavebase.Tests
{
    /// <summary>
    /// Wavebase's DataLayer against the MariaDB and PostgreSQL servers that .ci/run starts.
    /// </summary>
    public class ServerTests
    {
        [Theory]
        [InlineData("MySQL")]
        [InlineData("PostgreSQL")]
        public void DataLayer_CreatesDatabaseAndTableThenRemovesTable(string provider)
        {
            // Eight hex digits of a new GUID, so repeated or aborted runs do not meet an existing
            // database.
            string database = "wbt_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DataLayer data = new DataLayer();
            data.SetProvider(provider);
            try
            {
                Assert.True(data.ServerConnect(Servers.Host, "SQL", Servers.User, Servers.Password, Servers.Port(provider), ""));
                Assert.False(data.DoesDatabaseExist(database));
                Assert.True(data.CreateDatabase(database));
                Assert.Contains(database, data.GetDatabaseList());
                Assert.True(data.DoesDatabaseExist(database));

                Assert.True(data.ServerConnectDB(Servers.Host, "SQL", Servers.User, Servers.Password, Servers.Port(provider), database, ""));
                Assert.False(data.DoesTableExist("Readings"));
                Assert.True(data.CreateTable("Readings", Servers.Columns("id,integer,0,No,Yes,Yes", "Volt-A,float,0,Yes,No,Yes", "Name,Varchar,20,Yes,No,Yes")));
                Assert.True(data.DoesTableExist("Readings"));
                // The key and NOT NULL that CreateTable wrote hold on the server; q is the provider's identifier quote.
                string q = provider == "MySQL" ? "`" : "\"";
                // The insert names the column Volt_A, so the test expects CreateTable to have
                // stored Volt-A under that name.
                Servers.Execute(provider, database, string.Format("INSERT INTO {0}Readings{0} (id, {0}Volt_A{0}, {0}Name{0}) VALUES (1, 2.5, 'twenty characters..')", q));
                // Repeats id 1, which the key on id must reject.
                Assert.ThrowsAny<Exception>(() => Servers.Execute(provider, database, string.Format("INSERT INTO {0}Readings{0} (id) VALUES (1)", q)));
                // Leaves id out, so the NOT NULL on id must reject the row.
                Assert.ThrowsAny<Exception>(() => Servers.Execute(provider, database, string.Format("INSERT INTO {0}Readings{0} ({0}Name{0}) VALUES ('x')", q)));

                Assert.True(data.RemoveSQLTable("Readings"));
                Assert.False(data.DoesTableExist("Readings"));
                data.ServerDisconnect();
                // With the connection closed, CreateDatabase is expected to report failure rather
                // than act.
                Assert.False(data.CreateDatabase(database + "_x"));
            }
            finally
            {
                // PostgreSQL needs a database to connect to and cannot drop the one it is on, so
                // it connects to the database named after the user. WITH (FORCE) ends any sessions
                // still attached.
                Servers.Execute(provider, provider == "MySQL" ? "" : Servers.User,
                    "DROP DATABASE IF EXISTS " + database + (provider == "MySQL" ? "" : " WITH (FORCE)"));
            }
        }

        [Fact]
        public void ServerConnect_WithWrongPasswordThrowsNamingServer()
        {
            string provider = "PostgreSQL";
            DataLayer data = new DataLayer();
            data.SetProvider(provider);
            Exception error = Assert.ThrowsAny<Exception>(() =>
                data.ServerConnect(Servers.Host, "SQL", Servers.User, "wrong" + Servers.Password, Servers.Port(provider), ""));
            Assert.StartsWith("Exception detected while attempting to connect to " + Servers.Host, error.Message);
        }
    }
}
