/*
 * Tests LocalSqlServerBrowser on a machine where no SQL Server services can be listed. It also
 * tests how service names are parsed into instance names, through a subclass that exposes the
 * protected GetInstanceNameFromServiceName. The default instance service gives an empty name, an
 * MSSQL$ prefix gives the text after it, and any other service gives no instance.
 */
using cyviRix.Framework.NeoWrapper;
using Xunit;

namespace Framework.Tests
{
    public class DataBoundaryTests
    {
        [Fact]
        public void J43_LocalSqlServerBrowser_stops_at_the_windows_services_api()
        {
            using (var browser = new LocalSqlServerBrowser())
            {
                // no service control manager here: the error is recorded in place of the instances
                Assert.NotNull(browser.Document.SelectSingleNode("/sqlserver/error"));
                Assert.False(browser.IsSqlInstalled);
                Assert.Null(browser.FirstSqlInstance);
            }
        }

        class Browser : LocalSqlServerBrowser
        {
            /// <summary>
            /// Returns null when the parser rejects the service name.
            /// </summary>
            public string Instance(string serviceName) => GetInstanceNameFromServiceName(serviceName, out var name) ? name : null;
        }

        [Fact]
        public void J43_instance_names_from_sql_server_service_names()
        {
            using (var browser = new Browser())
            {
                Assert.Equal("", browser.Instance("MSSQLSERVER"));
                Assert.Equal("SQLEXPRESS", browser.Instance("MSSQL$SQLEXPRESS"));
                Assert.Null(browser.Instance("MSSQLFDLauncher"));
            }
        }
    }
}
