/*
 * Finds SQL Server instances whose Windows services are running on this machine, records them in
 * an XML document, then checks on a background thread whether each one answers. The constructor
 * scans services whose names start with MSSQL and maps each to a data source through
 * GetInstanceNameFromServiceName. It adds one instance element per running service with status
 * Unknown, then starts a worker running CheckSqlInstance, which sets status, version and edition
 * and raises Updated after each check. The public getters and the worker share the document
 * through _lockObject, and Dispose only sets a flag the worker reads between instances.
 */
using System;
using System.Data.SqlClient;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using System.Xml;
using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework.NeoWrapper
{
    public class LocalSqlServerBrowser : IDisposable
    {
        public LocalSqlServerBrowser()
        {
            _lockObject = new Object();
          
            document = new XmlDocument();
            document.LoadXml("<sqlserver />");

            try
            {
                ServiceController[] services = ServiceController.GetServices();
                
                foreach (ServiceController service in services)
                {
                    // Only running services whose names begin with MSSQL and yield an instance
                    // name get an element; stopped services leave no trace in the document.
                    if (service != null &&
                        service.ServiceName.StartsWith("MSSQL"))
                    {
                        string name;
                        if (GetInstanceNameFromServiceName(service.ServiceName, out name))
                        {
                            if (service.Status == ServiceControllerStatus.Running)
                            {
                                /* Update the entry in our SQL instance XML document to show that
                                 * the service is running.  */


                                string serverInstance;
                                // An empty name marks the default instance, so MSSQLSERVER gives
                                // (local) while MSSQL$SQLEXPRESS gives .\SQLEXPRESS; the same
                                // string is stored as name and serverName and later used as the
                                // connection's Data Source.
                                if (!String.IsNullOrEmpty(name))
                                {
                                    serverInstance = ".\\" + name;
                                }
                                else
                                {
                                    serverInstance = "(local)";
                                }

                                lock (_lockObject)
                                {
                                    XmlElement element = document.CreateElement("instance");
                                    document.DocumentElement.AppendChild(element);
                                    element.SetAttribute("name", serverInstance);
                                    element.SetAttribute("serverName",
                                                         serverInstance);
                                    element.SetAttribute("status",
                                                         "Unknown");                                    
                                }
                            }
                        }
                    }
                }

                // Start a thread to determine whether the SQL instance is accessible
                Thread worker = new Thread(CheckSqlInstance);
                // The worker starts only after every element is appended, so it iterates the
                // complete list; each unreachable instance can block it for up to the two-second
                // connection timeout, which is why the loop runs off the constructing thread.
                worker.Priority = ThreadPriority.BelowNormal;
                worker.Start();

            }
            catch (Exception ex)
            {
                // Reached when listing or inspecting services fails; the document is rebuilt with
                // one escaped error element and no instance elements, so IsSqlInstalled then
                // returns false.
                document.LoadXml("<sqlserver>" +
                                  "<error>" +
                                  SecurityElement.Escape(ErrorMessage.FullErrorMessage(ex)) +
                                  "</error>" +
                                  "</sqlserver>");
            }
        }

        /// <summary>
        /// Returns true with an empty string for MSSQLSERVER in any letter case, true with the text
        /// after the first dollar sign otherwise, and false with null for null, empty or
        /// dollar-free names; MSSQL$A yields A, and MSSQL$ yields an empty string, which the
        /// constructor treats as (local).
        /// </summary>
        protected bool GetInstanceNameFromServiceName(string serviceName,
                                                      out string instanceName)
        {
            if (String.IsNullOrEmpty(serviceName))
            {
                instanceName = null;
                return false;
            }

            /* if the service name is "MSSQLSERVER", then the server is running the
             * default instance, which is specified as (local) */
            if (String.Equals(serviceName,
                              "MSSQLSERVER",
                              StringComparison.OrdinalIgnoreCase))
            {
                instanceName = String.Empty;
                return true;
            }

            /* MSSQL services have a dollar sign followed by the Instance Name in their
                 * name. */
            int index = serviceName.IndexOf('$');
            if (index == -1)
            {
                instanceName = null;
                return false;
            }

            instanceName = serviceName.Substring(index + 1);
            return true;
        }


        /// <summary>
        /// Each read builds a deep copy under the lock, so callers can read or change it without
        /// seeing the worker's updates half done.
        /// </summary>
        public XmlDocument Document
        {
            get
            {
                lock (_lockObject)
                {
                    XmlDocument clone = new XmlDocument();
                    clone.AppendChild(clone.ImportNode(document.DocumentElement, true));
                    return clone;
                }
            }
        }


        public bool IsSqlInstalled
        {
            get
            {
                lock (_lockObject)
                {
                    return document.SelectSingleNode("//sqlserver/instance") != null;
                }
            }
        }

        /// <summary>
        /// Returns the name of the first instance in service enumeration order, or null when none
        /// was found; status is not checked, so the instance may be unreachable.
        /// </summary>
        public string FirstSqlInstance
        {
            get
            {
                lock (_lockObject)
                {
                    var instance = document.SelectSingleNode("//sqlserver/instance") as XmlElement;
                    if (instance == null)
                    {
                        return null;
                    }
                    return instance.GetAttribute("name");
                }
            }
        }

        /// <summary>
        /// To get the updated xml that specifies the SQL instances which
        /// are currently responding, read Document after this event is
        /// raised.
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// Called from CheckSqlInstance on the worker thread after the lock is released, so
        /// handlers can read Document without blocking on _lockObject.
        /// </summary>
        protected virtual void OnUpdated()
        {
            if (Updated != null)
            {
                Updated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Trys to contact each SQL instance which is sspecified in our
        /// xml document.  If the SQL instance is contactable, that instance's
        /// status attribute is set to "Started".  If not, the status attribute
        /// is set to "Stopped."
        /// </summary>
        protected void CheckSqlInstance()
        {
            // Instances are checked one at a time in document order, using Windows authentication
            // against master; disposal is tested before each connection, so a check already under
            // way still finishes.
            foreach (XmlElement instance in document.SelectNodes(
                                                "//sqlserver/instance"))
            {
                string serverInstance = instance.GetAttribute("name");

                if (disposed)
                    return;
                
                try
                {
                    using (SqlConnection conn = new SqlConnection(
                                                    String.Format(
                                                        "Data Source={0};" +
                                                        "Initial Catalog=master;" +
                                                        "Integrated Security=SSPI;" +
                                                        "Connection Timeout=2",
                                                        serverInstance)))
                    {
                        conn.Open();

                        using (SqlCommand cmd =
                                new SqlCommand(
                                    "SELECT " +
                                    "SERVERPROPERTY('productversion'), " +
                                    "SERVERPROPERTY('edition')"))
                        {
                            cmd.Connection = conn;

                            using (SqlDataReader reader =
                                cmd.ExecuteReader())
                            {
                                // If the query returns no row, the element keeps status Unknown
                                // and no event is raised.
                                if (reader.Read())
                                {
                                    // All three attributes are written under one lock, so a
                                    // Document copy sees either none or all of them.
                                    lock (_lockObject)
                                    {
                                        instance.SetAttribute("version",
                                                              reader.GetString(
                                                                  0));
                                        instance.SetAttribute("edition",
                                                              reader.GetString(
                                                                  1));
                                        instance.SetAttribute("status",
                                                          "Started");  
                                    }

                                    OnUpdated();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, from a connection timeout to a query error, marks the element
                    // Stopped and keeps the message in an exception attribute; the remaining
                    // instances are still checked.
                    lock (_lockObject)
                    {                        
                        instance.SetAttribute("exception",
                                              ex.Message);
                        instance.SetAttribute("status",
                                                 "Stopped");
                    }
                    OnUpdated();
                } 
            }
        }


        /// <summary>
        /// _lockObject guards document between the worker and the getters; disposed is written by
        /// Dispose and read only by the worker.
        /// </summary>
        private Object _lockObject;
        protected XmlDocument document;
        protected bool disposed = false;

        public void Dispose()
        {
            disposed = true;
        }
    }
}
