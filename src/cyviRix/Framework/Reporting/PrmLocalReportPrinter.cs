/*
 * Wraps a Report Viewer local report so that one object loads a layout and its sub-report layouts,
 * gathers data for every query, sets report parameters, and then previews, prints or exports the
 * result. Initialize must run first. GetReportData then fills the data sources and parameters from
 * the caller's name/value collection. Export renders pages into in-memory streams, which PrintPage
 * draws one at a time through a PrintDocument. Viewer callbacks for sub-reports, drill-throughs,
 * exports and errors are routed back into the same data path. The page streams, page index,
 * offsets, landscape flag and input parameters are state shared across calls, and every completed
 * print or export writes an audit entry.
 */
#pragma warning disable 1591
using cyviRix.Framework.Context;
using cyviRix.Framework.Util;
using Neo.Core;
using Neo.Database;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Service;
using Microsoft.Reporting.WinForms;
using Neodynamic.WinControls.BarcodeProfessional;
using log4net;
using Framework.Activation;
using System.Linq;


namespace cyviRix.Framework.Reporting
{
	/// <summary>
	/// Holds one ReportViewer and the state of a single report run. Dispose releases the viewer,
	/// its event subscriptions and the rendered page streams.
	/// </summary>
	public class PrmLocalReportPrinter : IDisposable
	{
		/// <summary>
		/// These values are compared with the provider's integer Modifier. They choose the data
		/// path in GetReportData and the render and draw path in Export and PrintPage.
		/// </summary>
		public enum ModifierTypes
		{
			NotSet = 0,
			Xml = 1,
			PrePrinted = 2,
			XmlCorepoint = 3,
			MUII = 4,
			Compound = 5
		}

		/// <summary>
		/// Default printer displays the print dialog box before printing.
		/// </summary>
		public PrmLocalReportPrinter()
			: this(true)
		{
		}

		// constant variables
		private readonly string QueryType_Text = "TEXT";

		/// <summary>
		/// Create report printer
		/// </summary>
		/// <param name="displayPrintDialog">Display print dialog box or not</param>
		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
		public PrmLocalReportPrinter(bool displayPrintDialog)
		{
			// This constructor creates its own viewer. The other constructor takes a caller's
			// viewer, and Dispose disposes that one as well.
			reportViewer = new ReportViewer();

			// Both constructors finish here, so the event wiring is the same whether or not the
			// viewer was supplied.
			Init(displayPrintDialog);
		}

		public PrmLocalReportPrinter(ReportViewer rViewer, bool displayPrintDialog)
		{
			reportViewer = rViewer;

			Init(displayPrintDialog);
		}

		private void Init(bool displayPrintDialog)
		{
			// A local report leaves hyperlinks and external images off by default, so both are
			// switched on before any layout is loaded.
			reportViewer.LocalReport.EnableHyperlinks = true;
			reportViewer.LocalReport.EnableExternalImages = true;
			// The local report raises this once for each sub-report instance it renders. Without
			// the handler, sub-reports would have no data sources.
			reportViewer.LocalReport.SubreportProcessing += new SubreportProcessingEventHandler(LocalReport_SubreportProcessing);
			reportViewer.Drillthrough += new DrillthroughEventHandler(reportViewer_Drillthrough);
			reportViewer.Hyperlink += new HyperlinkEventHandler(reportViewer_Hyperlink);
			reportViewer.ReportError += new ReportErrorEventHandler(reportViewer_ReportError);
			reportViewer.ReportExport += new ExportEventHandler(reportViewer_ReportExport);

			_displayPrintDialog = displayPrintDialog;
		}

		/// <summary>
		/// Initializes the Report with the Report Definition.
		/// </summary>
		/// <param name="reportDefinitionProvider"></param>
		public void Initialize(IReportDefinitionProvider reportDefinitionProvider)
		{
			// Almost every later method dereferences this provider, so Initialize must come before
			// any fetch, print or export call.
			this.reportDefinitionProvider = reportDefinitionProvider;

			// Load the report definition.
			LoadReportDefinition(reportViewer.LocalReport, reportDefinitionProvider);
			reportViewer.LocalReport.DisplayName = reportDefinitionProvider.Name;
			// This is a snapshot of the parameter definitions, taken before any values are set. It
			// is exposed through ReportParameters.
			reportParameters = reportViewer.LocalReport.GetParameters();
		}

		/// <summary>
		/// Loads the main layout, then each sub-report and one more level of nested sub-reports.
		/// All of them are registered on the same local report under their own keys, so the
		/// renderer can find them by name. Deeper levels are not loaded.
		/// </summary>
		private void LoadReportDefinition(LocalReport localReport, IReportDefinitionProvider reportDefinitionProvider)
		{
			localReport.LoadReportDefinition(new StringReader(reportDefinitionProvider.Rdl));

			var subReports = reportDefinitionProvider.SubReports;
			foreach (string subReport in subReports.Keys)
			{
				try
				{
					// A failure in any sub-report, or in one of its children, stops the loop and
					// is rethrown with that sub-report's key in the message.
					localReport.LoadSubreportDefinition(subReport, new StringReader(subReports[subReport].Rdl));
					var subReports1 = subReports[subReport].SubReports;
					foreach (var subReport1 in subReports1.Keys)
					{
						// Second-level keys are registered directly on the local report, beside
						// the first-level ones, so their names must not collide.
						localReport.LoadSubreportDefinition(subReport1, new StringReader(subReports[subReport].SubReports[subReport1].Rdl));
					}
				}
				catch (Exception ex)
				{
					throw new ApplicationException(
						GetReportExceptionInfo("loading subreport " + subReport, ex), ex);
				}
			}
		}

		/// <summary>
		/// Builds one value for each parameter in the loaded layout, in layout order, guided by the
		/// provider's parameter XML. Each report parameter is looked up as a child of the XML root.
		/// Example: a child &lt;Patient usevalue="true"/&gt; with inputs Patient=A and PatientUid=9
		/// gives the Patient parameter the value "9". Without usevalue it gets "A".
		/// </summary>
		private ReportParameter[] GetReportParameters(string reportParametersXml, NameValueCollection parameters)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(reportParametersXml);
			ReportParameterInfoCollection reportParameters = this.reportViewer.LocalReport.GetParameters();
			ReportParameter[] reportParameterArray = new ReportParameter[reportParameters.Count];
			for (int i = 0; i < reportParameters.Count; i++)
			{
				ReportParameterInfo reportParameter = reportParameters[i];
				String parameterValue = null;
				XmlElement element = doc.SelectSingleNode("*/" + reportParameter.Name) as XmlElement;
				// If the XML does not mention a parameter, its value comes straight from the input
				// key with the same name, or null if that key is absent.
				if (element == null)
				{
					parameterValue = parameters[reportParameter.Name];
				}       
				else
				{
					Boolean useValue = false;
					String elementName = element.Name;
					String useValueString = element.GetAttribute("usevalue");
					if (!String.IsNullOrEmpty(useValueString))
					{
						// Only "true" or "false", in any case, is accepted here; any other
						// attribute text makes Convert throw a FormatException.
						useValue = Convert.ToBoolean(useValueString);
					}

					if (useValue)
					{
						parameterValue = parameters[elementName + "Uid"];
					}
					else 
					{ 
						parameterValue = parameters[elementName];
					}
				}

				// An empty or missing value becomes null for nullable parameters and "" for
				// parameters that allow blanks. Otherwise it is passed on as is, for the report to
				// validate.
				if (String.IsNullOrEmpty(parameterValue))
				{
					if (reportParameter.Nullable)
					{
						parameterValue = null;
					}
					else if (reportParameter.AllowBlank)
					{
						parameterValue = "";
					}
				}

				reportParameterArray[i] = new ReportParameter(reportParameter.Name, parameterValue);
			}

			return reportParameterArray;
		}

		/// <summary>
		/// Check if there is non-null or non-spaces parameter, if not then use parameters that's defined in Rdl.
		/// </summary>
		private void LoadReportParameters(NameValueCollection parameters)
		{
			try
			{
				// Kept for later audit entries and exception messages, and for the Excel export
				// done in CreateAttachmentApproval.
				inputParameters = parameters;

                ReportParameter[] reportParameterArray;

                // When the provider supplies parameter XML, the mapping above is used. Otherwise
                // every layout parameter is matched directly against the input keys.
                if (!string.IsNullOrEmpty(reportDefinitionProvider.ReportParameters))
                {
                    reportParameterArray = GetReportParameters(reportDefinitionProvider.ReportParameters, parameters);
                }
                else
                {
                    List<ReportParameter> reportParameters1 = new List<ReportParameter>();
                    ReportParameterInfoCollection reportParameters = reportViewer.LocalReport.GetParameters();
                    // With an empty input collection no values are built, so SetParameters
                    // receives an empty array and the layout's own defaults stay in effect.
                    if (parameters.Count > 0)
                    {
                        string paramValue;
                        for (int i = 0; i < reportParameters.Count; i++)
                        {
                            ReportParameterInfo reportParameter = reportParameters[i];

                            //Extended Implementation in case parameter key does not match parameter name (Specifically in case of Header and tag REPLACE condition)
                            int exactParameter = -1;
                            int parameterwithUID = -1;
                            // Scans every input key. A key named after the parameter plus "Uid"
                            // takes precedence over the exact name. Example: for parameter
                            // Provider with inputs Provider=B and ProviderUid=7, the value becomes
                            // "7".
                            for (int j = 0; j < parameters.Count; j++)
                            {
                                if (reportParameter.Name == parameters.Keys[j])
                                {
                                    exactParameter = j;
                                }
                                else if (reportParameter.Name + "Uid" == parameters.Keys[j])
                                {
                                    parameterwithUID = j;
                                }
                            }
                            // Starts as an empty string, so a parameter with no matching key gets
                            // the nullable or allow-blank treatment below. If neither applies, it
                            // stays an empty string.
                            paramValue = "";
                            if (parameterwithUID != -1)
                            {
                                paramValue = parameters.Get(parameterwithUID);
                            }
                            else if (exactParameter != -1)
                            {
                                paramValue = parameters.Get(exactParameter);
                            }

                            if (string.IsNullOrEmpty(paramValue))
                            {
                                if (reportParameter.Nullable)
                                {
                                    paramValue = null;
                                }
                                else if (reportParameter.AllowBlank)
                                {
                                    paramValue = "";
                                }
                            }

                            ReportParameter reportParameter1 = new ReportParameter(reportParameter.Name, paramValue);
                            reportParameters1.Add(reportParameter1);
                        }
                    }

                    // SetParameters takes an array, so the list is copied over in layout order.
                    reportParameterArray = new ReportParameter[reportParameters1.Count];
                    for (int i = 0; i < reportParameters1.Count; i++)
                    {
                        reportParameterArray[i] = reportParameters1[i];
                    }
                }
				

				// Load the Report Parameters into the Report.
				reportViewer.LocalReport.SetParameters(reportParameterArray);
			}
			catch (Exception ex)
			{
				// All failures, including SetParameters rejecting a value, are rethrown with the
				// full report context built by GetReportExceptionInfo.
				throw new ApplicationException(GetReportExceptionInfo("loading parameters", ex), ex);
			}            
		}

		/// <summary>
		/// Turns boolean words in a comma-separated value into 0 and 1 before it is sent as a query
		/// parameter. Example: "true,False,5" becomes "1,0,5". Null or empty input gives "". Items
		/// are not trimmed, so " true" is left unchanged.
		/// </summary>
		private string CheckParameters(string parameter)
		{
			if (string.IsNullOrEmpty(parameter))
			{
				return "";
			}
			string[] array = parameter.Split(',');
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].ToLower() == "false")
				{
					array[i] = "0";
				}
				else if (array[i].ToLower() == "true")
				{
					array[i] = "1";
				}
			}
			return string.Join(",", array);
		}

		/// <summary>
		/// Gets the report data and loads it into the Report.
		/// </summary>
		/// <param name="serverContext"></param>
		/// <param name="parameters"></param>
		private void GetReportsData(IContext serverContext, NameValueCollection parameters)
		{
			foreach (ReportQueryInfo reportQuery in reportDefinitionProvider.ReportQueryInfos)
			{
				try
				{
					DataSet dataSet = null;

					if (reportDefinitionProvider.Modifier == (int)ModifierTypes.Xml)
					{
						if (reportQuery.ResultSetName.StartsWith("Attachment"))
						{
							dataSet = GetReportData(reportDefinitionProvider.Context, reportQuery, parameters, reportDefinitionProvider.UseBusinessObject);
						}
						else
						{
							dataSet = reportDefinitionProvider.GetXmlReportData(serverContext, parameters, reportQuery.ResultSetName);
						}
					}
					else
					{
						dataSet = GetReportData(reportDefinitionProvider.Context, reportQuery, parameters, reportDefinitionProvider.UseBusinessObject);
					}

					if (dataSet != null)
					{
						ReformatSpecialColumnData(dataSet);
						AddTableToReport(reportQuery, dataSet, reportDefinitionProvider.UseBusinessObject, reportViewer.LocalReport.DataSources);
					}
				}
				catch (Exception ex)
				{
					throw new ApplicationException(GetReportExceptionInfo("obtaining data with query " + reportQuery.QueryText, ex), ex);
				}
			}
		}

		/// <summary>
		/// Builds a &lt;parameters&gt; document with one child element per input key. Each key must
		/// be a valid XML element name, or CreateElement throws. Keys containing "Date" are parsed
		/// as local date-times and written in UTC as short date plus short time in the current
		/// culture. A null date value is skipped, and unparsable text throws a FormatException.
		/// </summary>
		private static string ParametersToXml(NameValueCollection parameters)
		{
			string ct = "";
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("parameters"));
			foreach (string key in parameters.AllKeys)
			{
				var n = doc.CreateElement(key);
				if (key.Contains("Date"))
				{
					if (parameters[key] == null)
					{
						continue;
					}
					//convert date parameters to UTC
					var dateTimeParameter = DateTime.Parse(parameters[key]);
					var utcDateTime = dateTimeParameter.ToUniversalTime();
					n.InnerText = utcDateTime.ToShortDateString() + " " + utcDateTime.ToShortTimeString();
				}
				else
				{
					n.InnerText = parameters[key];
				}
				doc.DocumentElement.AppendChild(n);
			}
			ct = doc.OuterXml;
			return ct;
		}

		/// <summary>
		/// Gets the report data from the appropriate database.
		/// </summary>
		/// <param name="objectContext"></param>
		/// <param name="reportQuery"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private DataSet GetReportData(
			ObjectContext objectContext,
			ReportQueryInfo reportQuery,
			NameValueCollection parameters,
			bool useBusinessObject)
		{
			// Builds a flat list that alternates parameter name and value. Each query parameter,
			// with "@" removed, is matched against the input keys without regard to case, and the
			// "Uid" form wins. Example: query parameter @PatientId with input patientid=5 gives
			// ["@PatientId", "5"]. With no match the pair is the name followed by null.
			List<string> stringList = new List<string>();
			if (useBusinessObject)
			{
				// In business-object mode the context's DataSet already holds the data. No query
				// is built or run, and AddTableToReport picks the table by name.
				return objectContext.DataSet;
			}
			for (int i = 0; i < reportQuery.QueryParameters.Count; i++)
			{
				string myParamName = reportQuery.QueryParameters.GetKey(i).Replace("@", "");
				int index = -1;
				int index1 = -1;
				for (int j = 0; j < parameters.Count; j++)
				{
					if (string.Compare(parameters.Keys[j], myParamName, true) == 0)
					{
						index = j;
					}
					else if (string.Compare(parameters.Keys[j], myParamName + "Uid", true) == 0)
					{
						index1 = j;
					}
				}
				string str = null;
				if (index1 != -1)
				{
					str = parameters[index1];
				}
				else if (index != -1)
				{
					str = parameters[index];
				}
				if (!string.IsNullOrEmpty(str))
				{
					stringList.Add(reportQuery.QueryParameters.GetKey(i));
					// Boolean words in the value are turned into 0 or 1 before it is sent as a
					// query parameter.
					stringList.Add(CheckParameters(str));
				}
				else
				{
					stringList.Add(reportQuery.QueryParameters.GetKey(i));
					stringList.Add((string)null);
				}
			}
			try
			{
				DataSet dataSet = null;
				// For TEXT queries, user-defined reports that have a ReportUid go through the
				// report data task. Other TEXT queries do not execute the text: only the table
				// name after FROM is used to fetch through the entity map.
				if (string.Compare(reportQuery.QueryType, this.QueryType_Text, true) == 0)
				{
					if (userDefinedReport && reportUid != Guid.Empty)
					{
						dataSet = GetReportDataForUserDefinedReport(reportQuery.QueryText, parameters, stringList);
					}
					else
					{
						FetchSpecification fetchSpecification = new FetchSpecification(ObjectContext.EntityMapFactory.GetMap(GetTableName(reportQuery.QueryText)));
						dataSet = objectContext.DbDataStore.FetchDataSet((IFetchSpecification)fetchSpecification, -1);
					}
				}
				else
				{
					// Any other query type is run as a stored procedure. The timeout starts at
					// 1200 and is replaced by any positive value that GetReportTimeout returns for
					// this procedure name.
					int queryTimeout = 1200;
					IDataStoreCommand dataStoreCommand = new DataStoreCommand("GetReportTimeout");
					dataStoreCommand.CommandType = CommandType.StoredProcedure;
					dataStoreCommand.Parameters.Add((IDataParameter)new DbDataParameter("@Report", (object)reportQuery.QueryText));
					var timeout = (int)objectContext.ExecuteScalar(dataStoreCommand);
					if (timeout > 0)
					{
						queryTimeout = timeout;
						if (logger.IsDebugEnabled)
						{
							logger.Debug("ReportQueryTimeout set to " + timeout.ToString());
						}
					}

					// The alternating name/value list built above is passed as the procedure's
					// parameter array.
					dataSet = objectContext.DbDataStore.FetchDataSet(
						reportQuery.QueryText, queryTimeout, stringList.ToArray());
				}
				return dataSet;
			}
			catch (Exception ex)
			{
				string queryParameters = "";
				for (int i = 0; i < parameters.Count; i += 2)
				{
					if (!string.IsNullOrEmpty(queryParameters))
					{
						queryParameters += ", ";
					}
					queryParameters += parameters[i];
					if (parameters.Count > (i + 1))
					{
						queryParameters += "=" + parameters[i + 1];
					}
				}

				throw new ApplicationException(
					GetReportExceptionInfo("loading the report data using query " + reportQuery.QueryText
					+ " with parameters " + queryParameters, ex), ex);
			}
		}

		/// <summary>
		/// Gets the report data and loads it into the Report.
		/// </summary>
		/// <param name="serverContext"></param>
		/// <param name="parameters"></param>
		private void GetReportData(IContext serverContext, NameValueCollection parameters)
		{
			// The main data path. For each query it picks a source by Modifier, reformats special
			// columns, and adds the first table as a data source. Parameters are loaded only after
			// every query has run, so keys added along the way are visible to them. The caller's
			// collection is changed in place and is also what later audit entries record.
			foreach (ReportQueryInfo reportQuery in reportDefinitionProvider.ReportQueryInfos)
			{               
				DataSet dataSet = null;
				if (reportDefinitionProvider.Modifier == (int)ModifierTypes.Xml)
				{
					if (reportQuery.ResultSetName.StartsWith("Attachment"))
					{
						dataSet = GetReportData(reportDefinitionProvider.Context, reportQuery, parameters, reportDefinitionProvider.UseBusinessObject);
					}
					else
					{
						dataSet = reportDefinitionProvider.GetXmlReportData(serverContext, parameters, reportQuery.ResultSetName);
					}
				}
				else if (reportDefinitionProvider.Modifier == (int)ModifierTypes.XmlCorepoint)
				{
					// The customer number is added before the external call, so it is part of the
					// parameter XML sent there.
					parameters.Set("CustomerNumber", GetCustomerNumber());
					// The external call stages the data and returns the instance GUID that keys
					// it. The GUID is stored in a field so DeleteReportInstance can use it later.
					this.reportInstanceUid = GetCorepointReportData(serverContext, parameters, reportQuery.ResultSetName);
					parameters.Set("ReportInstanceUid", this.reportInstanceUid.ToString());
					// The query reads the staged rows through the ReportInstanceUid parameter. The
					// staged data is deleted only after this fetch returns, and is not deleted if
					// the fetch throws.
					dataSet = GetReportData(reportDefinitionProvider.Context, reportQuery, parameters, reportDefinitionProvider.UseBusinessObject);
					DeleteReportExternalData(this.reportInstanceUid);
				}
				else if (reportDefinitionProvider.Modifier == (int)ModifierTypes.MUII)
				{
					parameters.Set("CustomerNumber", GetCustomerNumber());
					// In this mode no external call is made; a fresh GUID keys the run. The
					// instance itself stays until the public DeleteReportInstance is called.
					this.reportInstanceUid = Guid.NewGuid();
					parameters.Set("ReportInstanceUid", this.reportInstanceUid.ToString());
					dataSet = GetReportData(reportDefinitionProvider.Context, reportQuery, parameters, reportDefinitionProvider.UseBusinessObject);
					DeleteReportExternalData(this.reportInstanceUid);
				}
				else
				{
					dataSet = GetReportData(reportDefinitionProvider.Context, reportQuery, parameters, reportDefinitionProvider.UseBusinessObject);
				}
				if (dataSet != null)
				{
					ReformatSpecialColumnData(dataSet);
					if (reportDefinitionProvider == null)
					{
						throw new ApplicationException("The Report Definition Provider is NULL");
					}
					if (reportViewer.LocalReport == null)
					{
						throw new ApplicationException("The Report Viewer Local Report is NULL");
					}
					AddTableToReport(reportQuery, dataSet, reportDefinitionProvider.UseBusinessObject, reportViewer.LocalReport.DataSources);
				}
			}
			// Runs after all data sources are added, so keys added in the staged modes reach the
			// report parameters.
			LoadReportParameters(parameters);
		}

		/// <summary>
		/// Removes the staged external rows for one run, keyed by the instance GUID passed as a
		/// string.
		/// </summary>
		private void DeleteReportExternalData(Guid reportInstanceUid)
		{
			DbObjectContextCommand command = new DbObjectContextCommand("reportsDeleteExternalData");
			command.AddParameter("@ReportInstanceUid", reportInstanceUid.ToString());
			reportDefinitionProvider.Context.DbDataStore.ExecuteNonQuery(new IDataStoreCommand[] { command });
		}

		private string GetCustomerNumber()
		{
			DbObjectContextCommand command = new DbObjectContextCommand("reportsGetCustomerNumber");
			object obj = reportDefinitionProvider.Context.DbDataStore.ExecuteScalar(command);
			// Any result that is not a string, including a database null, gives "".
			if (obj is string)
			{
				return (string)obj;
			}
			return "";
		}

		public void DeleteReportInstance()
		{
			// Uses the GUID stored by the last XmlCorepoint or MUII run. Before any such run the
			// field is empty and nothing happens.
			DeleteReportInstance(this.reportInstanceUid);
		}

		private void DeleteReportInstance(Guid reportInstanceUid)
		{
			// The delete runs only when an instance GUID exists, a provider is loaded, and its
			// Modifier is MUII.
			if (reportInstanceUid == Guid.Empty)
			{
				return;
			}
			if (reportDefinitionProvider == null)
			{
				return;
			}
			else if (reportDefinitionProvider.Modifier != (int)ModifierTypes.MUII)
			{
				return;
			}
			DbObjectContextCommand command = new DbObjectContextCommand("MIPS_2017_Master_Report_DeleteReportInstance");
			command.AddParameter("@ReportInstanceUid", reportInstanceUid.ToString());
			reportDefinitionProvider.Context.DbDataStore.ExecuteNonQuery(new IDataStoreCommand[] { command });
		}

		private Guid GetCorepointReportData(IContext serverContext, NameValueCollection parameters, string transmissionType)
		{
			// The parameter XML is assigned as InnerText of <contents>, so it travels escaped as
			// text inside the <request> document rather than as child elements.
			string content = ParametersToXml(parameters);
			XmlDocument request = new XmlDocument();
			XmlElement root = request.CreateElement("request");
			request.AppendChild(root);
			XmlElement action = request.CreateElement("action");
            // The action text and the call path below both depend on whether a client runtime
            // context exists.
            action.InnerText = ClientRuntimeContext.CurrentRuntimeContext != null ? "SearchAuditCompressed" : "SearchAuditAsync";
			root.AppendChild(action);
			XmlElement requestId = request.CreateElement("RequestId");
			requestId.InnerText = Guid.NewGuid().ToString();
			root.AppendChild(requestId);
			XmlElement contents = request.CreateElement("contents");
			contents.InnerText = content;
			root.AppendChild(contents);
			Guid result;
            if (ClientRuntimeContext.CurrentRuntimeContext != null)
            {
                // With a client context, the work runs as a sync task through the named class and
                // method. The task receives the transmission type, the request XML and 5.
                result = SyncTaskManagerClient.StartSyncTaskWithMethod<Guid>(
                    PRMServerContext.Current,
                    "cyviRix.FrameworkBO.Util.CorepointUtil",
                    "CallCorepointSyncForReporting",
                    new object[]
                    {
                        transmissionType,
                        request.OuterXml,
                        5
                    });
            }
            else
            {
                // Without a client context, the same helper is created by type name and called
                // directly with the current database.
                var util = TypeResolver.CreateInstance<ICorepointUtil>("cyviRix.FrameworkBO.Util.CorepointUtil");
                result = util.CallCorepointSyncForReportingInterface(
                    PRMServerContext.Current.PrmDatabase,
                    transmissionType,
                    request.OuterXml);
            }
			return result;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reportQueryInfo"></param>
		/// <param name="dataSet"></param>
		/// <param name="useBusinessObject"></param>
		/// <param name="dataSources"></param>
		private void AddTableToReport(ReportQueryInfo reportQueryInfo, DataSet dataSet, bool useBusinessObject, ReportDataSourceCollection dataSources)
		{
			// A data set with no tables adds nothing. In business-object mode, the table whose
			// name equals the query text is used. Otherwise, or when no name matches, only the
			// first table is used and any others are ignored.
			DataSet ds = dataSet;
			if (ds.Tables.Count > 0)
			{
				// for User-Defined Reports, only the Fetched Data should be passed over (since multiple queries can be executed for parameters)
				if (useBusinessObject)
				{
					foreach (DataTable table in ds.Tables)
					{
						if (table.TableName == reportQueryInfo.QueryText)
						{
							dataSources.Add(new ReportDataSource(reportQueryInfo.ResultSetName, table));
							return;
						}
					}
				}
				dataSources.Add(new ReportDataSource(reportQueryInfo.ResultSetName, ds.Tables[0]));
			}
		}

		/// <summary>
		/// Loads the report data into the viewer and refreshes it.
		/// </summary>
		/// <param name="serverContext"></param>
		/// <param name="parameters"></param>
		/// <param name="reportPrinterSettings"></param>
		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
		public void ViewReport(ServerContext serverContext, NameValueCollection parameters, ReportPrintSettings reportPrinterSettings)
		{
			// The fetch adds data sources and sets parameters, and Refresh makes the viewer render
			// them. The unused print settings do not change the preview.
			GetReportData(serverContext, parameters);

			// Refresh the Report Viewer.
			reportViewer.LocalReport.Refresh();
			this.CreateAttachmentApproval();
		}

		/// <summary>
		/// Loads the report data and prints the report.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="serverContext"></param>
		/// <param name="parameters"></param>
		/// <param name="reportPrinterSettings"></param>
		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
		public bool PrintReport(IWin32Window parent, ServerContext serverContext, NameValueCollection parameters, ReportPrintSettings reportPrinterSettings)
		{
			// The fetch must come before Export below, which renders from the loaded data sources.
			GetReportData(serverContext, parameters);

			// Starts from the chosen printer's page settings but forces the printer's default
			// paper size.
			PageSettings pageSettings = new PageSettings(reportPrinterSettings.PrinterSettings);
			if (pageSettings.PaperSize != reportPrinterSettings.PrinterSettings.DefaultPageSettings.PaperSize)
			{
				pageSettings.PaperSize = reportPrinterSettings.PrinterSettings.DefaultPageSettings.PaperSize;
			}
            // Offsets are scaled to whole hundredths, the same units as the page bounds used in
            // PrintPage. Example: 0.25 becomes 25.
            int offsetMultiplier = 100;
            _offsetTop = (int)(reportPrinterSettings.OffsetTop * offsetMultiplier);
            _offsetLeft = (int)(reportPrinterSettings.OffsetLeft * offsetMultiplier);
			// Applies only when the layout height ends in inches, as in "11in". The width and
			// height are floored to hundredths: "8.5in" by "11in" gives 850 by 1100. Either 850
			// wide or 1100 high selects Letter. 1100 by 850 selects Letter in landscape. Any other
			// size becomes a custom paper size. Convert.ToInt16 overflows above 327.67 inches.
			if (reportDefinitionProvider.ReportSize != null && reportDefinitionProvider.ReportSize.HeightString.IndexOf("in") > 0)
			{
				int width = Convert.ToInt16(Math.Floor(Convert.ToDouble(reportDefinitionProvider.ReportSize.WidthString.Replace("in", "")) * 100));
				int height = Convert.ToInt16(Math.Floor(Convert.ToDouble(reportDefinitionProvider.ReportSize.HeightString.Replace("in", "")) * 100));

				if (width == 850 || height == 1100)
				{
					pageSettings.PaperSize.RawKind = (int)PaperKind.Letter;
				}
				else if (width == 1100 && height == 850)
				{
					pageSettings.PaperSize.RawKind = (int)PaperKind.Letter;
					this.landscape = pageSettings.Landscape = true;
				}
				else
				{
					// Printers whose name contains the checked substring keep the printer's paper
					// size instead of a custom one.
					string printername = pageSettings.PrinterSettings.PrinterName.ToLower();
					bool isDymo = printername.Contains("dymo");

					if (!isDymo)
					{
						try
						{
							pageSettings.PaperSize = new PaperSize(reportDefinitionProvider.ReportSize.Name, width, height);
						}
						catch (Exception)
						{
							// If the printer rejects the custom size, Letter at 850 by 1100 is
							// used instead.
							pageSettings.PaperSize = DefaultPaperSize();
						}
					}
				}
			}
			else if (pageSettings.PaperSize == null)
			{
				pageSettings.PaperSize = DefaultPaperSize();
			}

			pageSettings.PrinterSettings = reportPrinterSettings.PrinterSettings;
			// Renders one EMF stream per page at this printer's resolution. Print refuses to print
			// when no streams exist.
			Export("EMF", pageSettings);
            CreateAttachmentApproval();
			// The page index is reset because PrintPage advances it from wherever the previous
			// print left it.
			m_currentPageIndex = 0;
			return Print(parent, pageSettings);
		}

		/// <summary>
		/// Prints the report with the data already loaded.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="reportPrinterSettings"></param>
		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
		public bool PrintReport(IWin32Window parent, ReportPrintSettings reportPrinterSettings)
		{
			// Prints data that is already loaded without fetching again, so it assumes an earlier
			// GetReportData or ViewReport. The paper-size rules match the other overload, except
			// that no printer name is exempt from custom sizes.
			PageSettings pageSettings = new PageSettings(reportPrinterSettings.PrinterSettings);
            int offsetMultiplier = 100;
            _offsetTop = (int)(reportPrinterSettings.OffsetTop * offsetMultiplier);
            _offsetLeft = (int)(reportPrinterSettings.OffsetLeft * offsetMultiplier);

			if (reportDefinitionProvider.ReportSize != null && reportDefinitionProvider.ReportSize.HeightString.IndexOf("in") > 0)
			{
				int width = Convert.ToInt16(Math.Floor(Convert.ToDouble(reportDefinitionProvider.ReportSize.WidthString.Replace("in", "")) * 100));
				int height = Convert.ToInt16(Math.Floor(Convert.ToDouble(reportDefinitionProvider.ReportSize.HeightString.Replace("in", "")) * 100));

				if (width == 850 || height == 1100)
				{
					pageSettings.PaperSize.RawKind = (int)PaperKind.Letter;
				}
				else if (width == 1100 && height == 850)
				{
					pageSettings.PaperSize.RawKind = (int)PaperKind.Letter;
					this.landscape = pageSettings.Landscape = true;
				}
				else
				{
					try
					{
						pageSettings.PaperSize = new PaperSize(reportDefinitionProvider.ReportSize.Name, width, height);
					}
					catch (Exception)
					{
						pageSettings.PaperSize = DefaultPaperSize();
					}
				}
			}
			else if (pageSettings.PaperSize == null)
			{
				pageSettings.PaperSize = DefaultPaperSize();
			}

			pageSettings.PrinterSettings = reportPrinterSettings.PrinterSettings;
			Export("EMF", pageSettings);
			CreateAttachmentApproval();
			m_currentPageIndex = 0;
			return Print(parent, pageSettings);
		}

		#region [Create Attachment Approval]
		/// <summary>
		/// Set by the caller. When true, viewing and printing also store an Excel export of the
		/// report for approval.
		/// </summary>
		private bool createAttachmentMessage = false;
		public bool CreateAttachmentMessage
		{
			get { return this.createAttachmentMessage; }
			set { this.createAttachmentMessage = value; }
		}
		public bool GetCreateAttachmentApproval()
		{
			return CreateAttachmentMessage;
		}
		public void CreateAttachmentApproval()
		{
			if (!GetCreateAttachmentApproval())
			{
				return;
			}
			// ExportReportBytes runs GetReportData again with the stored input parameters, so
			// every query executes a second time. It needs a client runtime context, since the
			// user GUID is read from it.
			byte[] reportContent = ExportReportBytes(ClientRuntimeContext.CurrentRuntimeContext, inputParameters, "EXCEL");
			DbObjectContextCommand command = new DbObjectContextCommand("reportsCreateAttachmentApproval");
			// The report GUID sent here is MyReportUid, not ReportUid.
			command.AddParameter("@ReportUid", myReportUid);
			command.AddParameter("@UserPrmUid", ClientRuntimeContext.CurrentRuntimeContext.CurrentUserGuid);
			command.AddParameter("@ReportContent", reportContent);
			reportDefinitionProvider.Context.DbDataStore.ExecuteNonQuery(new IDataStoreCommand[] { command });
		}
		#endregion [Create Attachment Approval]

		/// <summary>
		/// Export the report as pdf text
		/// </summary>
		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
		public string ExportReport(IContext serverContext, NameValueCollection parameters)
		{
			// Fetches, renders the report to PDF streams, and decodes each stream's bytes as
			// Latin-1 text (one character a byte, so no byte is lost), joined in order.
			GetReportData(serverContext, parameters);
			Export("PDF");
			m_currentPageIndex = 0;
			string result = "";
			foreach (Stream stream in m_streams)
			{
				byte[] streamBytes = new byte[stream.Length];
				stream.Read(streamBytes, 0, (int)stream.Length);
				result += Encoding.GetEncoding(28591).GetString(streamBytes);
			}
			return result;
		}

		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
		public byte[] ExportReportBytes(IContext serverContext, NameValueCollection parameters)
		{
			return ExportReportBytes(serverContext, parameters, "PDF");
		}
		/// <summary>
		/// Export the report into byte array
		/// </summary>
		public byte[] ExportReportBytes(IContext serverContext, NameValueCollection parameters, string exportFormat)
		{
			// Fetches data and renders the whole report in the given format as one byte array. The
			// empty device info leaves renderer defaults in place, and the MIME type, encoding,
			// extension and warnings are discarded.
			GetReportData(serverContext, parameters);
			byte[] bytes;
            string deviceInfo = "";
			string mimeType;
			string encoding;
            string filenameExtension;
			string[] streams;
			Warning[] warnings;
			bytes = reportViewer.LocalReport.Render(exportFormat, deviceInfo, out mimeType, out encoding, out filenameExtension, out streams, out warnings);
			return bytes;
		}

		/// <summary>
		/// Defaults to EMF pages sized to Letter, 850 by 1100 hundredths.
		/// </summary>
		public void Export() { Export("EMF"); }
		public void Export(string format) { Export(format, DefaultPageSettings()); }

		/// <summary>
		/// Export image
		/// </summary>
		/// <param name="format"></param>
		/// <param name="pagesettings"></param>
		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
		public void Export(string format, PageSettings pagesettings)
		{
			int xResolution, yResolution;
			// This device info fixes 300 dpi. The XML built below uses the resolution chosen for
			// the actual printer.
			string deviceInfo = string.Format("<DeviceInfo><OutputFormat>{0}</OutputFormat><PrintDpiX>300</PrintDpiX><PrintDpiY>300</PrintDpiY></DeviceInfo>", format);

			// PrintPage reads this flag to decide which printable dimension counts as width.
			this.landscape = pagesettings.Landscape;

			// A fresh list per render, so pages from an earlier render are not printed.
			// CreateStream adds to this list during Render.
			m_streams = new List<Stream>();
			GetResolution(pagesettings, out xResolution, out yResolution);

			Warning[] warnings;
			StringBuilder sb = new StringBuilder(1024);
			XmlWriter xWriter = XmlWriter.Create(sb);
			xWriter.WriteStartElement("DeviceInfo");
			xWriter.WriteElementString("OutputFormat", format);
			xWriter.WriteElementString("PrintDpiX", xResolution.ToString());
			xWriter.WriteElementString("PrintDpiY", yResolution.ToString());
			xWriter.Close();
			try
			{
				// PDF uses renderer defaults. Layouts whose provider reports logic, and that are
				// not pre-printed, render at the fixed 300 dpi. All others render at the printer's
				// resolution from GetResolution.
				if (format == "PDF")
				{
					reportViewer.LocalReport.Render(format, null, CreateStream, out warnings);
				}
				else if (reportDefinitionProvider.GetReportLogic() && reportDefinitionProvider.Modifier != (int)ModifierTypes.PrePrinted)
				{
					reportViewer.LocalReport.Render("Image", deviceInfo, CreateStream, out warnings);
				}
				else
				{
					reportViewer.LocalReport.Render("Image", sb.ToString(), CreateStream, out warnings);
				}
			}
			catch (Exception ex)
			{
				throw new ApplicationException(GetReportExceptionInfo("rendering report for format " + format, ex), ex);
			}

			foreach (Stream stream in this.m_streams)
			{
				// Each stream is rewound because the renderer leaves it at the end, and both
				// PrintPage and ExportReport read from the start.
				stream.Position = 0;
			}
		}



		//--------------------------------------------------------------------------------
		// Object methods.
		private string GetRenderingExtension(string extension)
		{
			// Maps an export format name to the extension used in the Save dialog filter. For
			// Excel and Word it reads the default value of the CurVer registry key, takes its last
			// two characters as a number, and picks the newer extension when that number exceeds
			// 11. Example: a value ending in "16" gives .xlsx.
			String fileSuffix = null;
			Microsoft.Win32.RegistryKey regClassesRootKey = Microsoft.Win32.Registry.ClassesRoot;
			Microsoft.Win32.RegistryKey regVerKey = null;

			switch (extension)
			{
				case "PDF":
					return ".pdf";

				case "CSV":
					return ".csv";

				case "EXCEL":
				case "EXCELOPENXML":
					fileSuffix = null;
					regVerKey = regClassesRootKey.OpenSubKey("Excel.Application\\CurVer");
					// A missing registry key gives null, and any parse failure gives an empty
					// string. Both leave the filter with no extension.
					if (regVerKey == null)
					{
						return null;
					}
					try
					{
						fileSuffix = ((String)(regVerKey.GetValue(String.Empty.ToUpper())));
						if (fileSuffix != null)
						{
							fileSuffix = fileSuffix.Substring(fileSuffix.Length - 2, 2);

							if (Convert.ToInt32(fileSuffix) > 11)
							{

								return ".xlsx";
							}

							return ".xls";
						}
					}
					catch
					{
						return String.Empty;
					}
					// A null registry value reaches this break and then the
					// NotImplementedException after the switch.
					break;

				case "MHTML":
					return ".mhtml";

				case "IMAGE":
					return ".tif";

				case "XML":
					return ".xml";

				case "WORD":
				case "WORDOPENXML":
					regVerKey = regClassesRootKey.OpenSubKey("Word.Application\\CurVer");
					if (regVerKey == null)
					{
						return null;
					}
					try
					{
						fileSuffix = ((String)(regVerKey.GetValue(String.Empty.ToUpper())));
						if (fileSuffix != null)
						{
							fileSuffix = fileSuffix.Substring(fileSuffix.Length - 2, 2);

							if (Convert.ToInt32(fileSuffix) > 11)
							{
								return ".docx";
							}

							return ".doc";
						}
					}
					catch
					{
						return String.Empty;
					}
					break;

				case "HTML4.0":
					return ".html";

				case "NULL":
					throw new NotImplementedException("Extension not implemented.");

				default:
					throw new NotImplementedException("Extension not implemented.");
			}
			throw new NotImplementedException("Extension not implemented.");
		}

		/// <summary>
		/// Raised only after reportViewer_Drillthrough has loaded the target layout and its data.
		/// </summary>
		public event DrillthroughEventHandler Drillthrough;
		protected void OnDrillthrough(object sender, DrillthroughEventArgs e)
		{
			if (Drillthrough != null)
				Drillthrough(sender, e);
		}
		public event HyperlinkEventHandler Hyperlink;
		protected void OnHyperlink(object sender, HyperlinkEventArgs e)
		{
			if (Hyperlink != null)
				Hyperlink(sender, e);
		}
		Boolean landscape = false;

		/// <summary>
		/// Draws the page at m_currentPageIndex in one of three ways. Pre-printed layouts are drawn
		/// at their exact physical size. Layouts whose provider reports logic are stretched over
		/// the whole page. All others are scaled to fit the printable area.
		/// </summary>
		private void PrintPage(object sender, PrintPageEventArgs e)
		{
			int xResolution, yResolution;
			Metafile pageImage = new Metafile(m_streams[m_currentPageIndex]);

			GetResolution(e.PageSettings, out xResolution, out yResolution);

			if (reportDefinitionProvider.Modifier == (int)ModifierTypes.PrePrinted)
			{
				// The preprinted rdl has 1:1 resolution.
				int width = (pageImage.Size.Width * 100) / xResolution;
				int height = (pageImage.Size.Height * 100) / yResolution;

				Point[] points = new Point[3];
				Point point1 = new Point(_offsetLeft, _offsetTop);
				Point point2 = new Point(width + _offsetLeft, _offsetTop);
				Point point3 = new Point(_offsetLeft, height + _offsetTop);
				points[0] = point1;
				points[1] = point2;
				points[2] = point3;
				// Three points give the upper-left, upper-right and lower-left corners, so the
				// image is drawn at that size, shifted only by the user offsets.
				e.Graphics.DrawImage(pageImage, points);
			}
			else if (reportDefinitionProvider.GetReportLogic())
			{
				Stream stream = m_streams[m_currentPageIndex];

				stream.Position = 0;
                using (Metafile metafile = new System.Drawing.Imaging.Metafile(stream))
                {
                    // Shifting by the hard margins puts the image origin at the paper edge instead
                    // of the printable-area edge. The white fill clears the whole page area before
                    // drawing.
                    Rectangle rect = new Rectangle(e.PageBounds.Left - (int)e.PageSettings.HardMarginX + _offsetLeft, e.PageBounds.Top - (int)e.PageSettings.HardMarginY + _offsetTop, e.PageBounds.Width, e.PageBounds.Height);
                    e.Graphics.FillRectangle(Brushes.White, rect);
                    e.Graphics.DrawImage(metafile, rect);
                }
			}
			else
			{
				// The starting point is half of the page-bound origin, less half the hard margin,
				// plus the user offsets. It is later mapped back through the inverse transform so
				// it lands in device space.
				int pointX = (e.PageBounds.Left - (int)(e.PageSettings.HardMarginX / 2)) / 2 + _offsetLeft;
				int pointY = (e.PageBounds.Top - (int)(e.PageSettings.HardMarginY / 2)) / 2 + _offsetTop;

				float originResolutionX, originResolutionY;
				MetafileHeader loadedHeader = pageImage.GetMetafileHeader();
				originResolutionX = loadedHeader.DpiX;
				originResolutionY = loadedHeader.DpiY;

				// set resolution of rendered page to equal printer/graphics
				e.Graphics.ScaleTransform(originResolutionX / xResolution, originResolutionY / yResolution, System.Drawing.Drawing2D.MatrixOrder.Prepend);

				// set picture size as % of printable area
				PointF pic = new PointF((float)pageImage.Size.Width / xResolution * 100, (float)pageImage.Size.Height / yResolution * 100);
				// Then scales so the page fills the printable area. In landscape the printable
				// height is used as the width. Example: a 2550-unit page at 300 dpi is 850
				// hundredths, so a printable width of 800 gives a factor near 0.94.
				pic.X = (landscape ? (float)Math.Floor(e.PageSettings.PrintableArea.Height) : (float)Math.Floor(e.PageSettings.PrintableArea.Width)) / pic.X;
				pic.Y = (landscape ? (float)Math.Floor(e.PageSettings.PrintableArea.Width) : (float)Math.Floor(e.PageSettings.PrintableArea.Height)) / pic.Y;
				e.Graphics.ScaleTransform(pic.X, pic.Y, System.Drawing.Drawing2D.MatrixOrder.Append);

				Point[] points = { new Point(pointX, pointY) };
				// translate origin of graphics from (0,0) relative to upper left corner of printable area
				//	translation of origin done regardless of portrait or landscape
				System.Drawing.Drawing2D.Matrix trans = e.Graphics.Transform;
				trans.Invert();
				trans.TransformPoints(points);
				e.Graphics.DrawImageUnscaled(pageImage, points[0]);
			}
			m_currentPageIndex++;
			// maxPage is an exclusive upper limit for the zero-based index. Example: printing
			// pages 2 to 3 starts the index at 1 with maxPage 3, so indexes 1 and 2 are printed.
			e.HasMorePages = m_currentPageIndex < maxPage;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pageSettings"></param>
		/// <returns></returns>
		protected bool Print(IWin32Window parent, System.Drawing.Printing.PageSettings pageSettings)
		{
			// Nothing has been rendered, so nothing prints and no audit is written.
			if (m_streams == null || m_streams.Count == 0)
				return false;

			using (PrintDocument printDoc = new PrintDocument())
			{
				printDoc.PrinterSettings = pageSettings.PrinterSettings;
				String selectedPrinterName = pageSettings.PrinterSettings.PrinterName;
				printDoc.DefaultPageSettings = pageSettings;
				printDoc.PrintPage += new PrintPageEventHandler(PrintPage);

				int fromPage;
				if (_displayPrintDialog)
				{
					using (System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog())
					{
						printDialog.Document = printDoc;
						printDialog.AllowSomePages = true;
						printDialog.PrinterSettings.MaximumPage = m_streams.Count;
						printDialog.PrinterSettings.MinimumPage = 1;
						printDialog.PrinterSettings.FromPage = 1;
						printDialog.PrinterSettings.ToPage = m_streams.Count;

						DialogResult result = printDialog.ShowDialog(parent);
						if (result != DialogResult.OK) return false;

						// if printer is changed after export then need re-export
						if (!selectedPrinterName.Equals(printDialog.PrinterSettings.PrinterName))
						{
							// Export replaces m_streams, so the page range below is applied to the
							// newly rendered pages.
							Export("EMF", pageSettings);
						}

						if (printDialog.PrinterSettings.PrintRange == PrintRange.SomePages)
						{
							fromPage = printDialog.PrinterSettings.FromPage;
							// Dialog pages are one-based and the stream index is zero-based, so
							// the start is moved down by one.
							m_currentPageIndex = fromPage - 1;
							maxPage = printDialog.PrinterSettings.ToPage;
						}
						else
						{
							fromPage = 1;
							maxPage = m_streams.Count;
						}
					}
				}
				else
				{
					m_currentPageIndex = 0;
					maxPage = m_streams.Count;
				}


				// Debug printer
				string DebugPrinter = "false";
				// Only the exact value "true" triggers this. It stops before printing with an
				// exception that describes the report and its page settings.
				DebugPrinter = Environment.GetEnvironmentVariable("DebugPrinter");
				if (!string.IsNullOrEmpty(DebugPrinter) && DebugPrinter.Equals("true"))
				{
					throw new ApplicationException("Printing report: " + reportDefinitionProvider.Name + "Printer info (pageSettings): " + pageSettings.ToString());
				}

				// An unknown printer shows a message box and returns false without printing or
				// auditing.
				if (!printDoc.PrinterSettings.IsValid)
				{
					string msg = string.Format("Can't find printer \"{0}\".", printDoc.PrinterSettings.PrinterName);
					MessageBox.Show(msg, "Printing Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}

				printDoc.PrintController = new System.Drawing.Printing.StandardPrintController();
				// Print runs synchronously through PrintPage, so the audit entry is written only
				// after all pages have been sent.
				printDoc.Print();
				Audit(reportDefinitionProvider, inputParameters, "printed", printDoc.PrinterSettings.PrinterName);
			}

			return true;
		}

		private PageSettings DefaultPageSettings()
		{
			PageSettings p = new PageSettings();
			p.PaperSize = DefaultPaperSize();
			return p;
		}
		private PaperSize DefaultPaperSize()
		{
			// Letter size in hundredths of an inch, 8.5 by 11. It is used as the fallback whenever
			// a size cannot be set.
			return new PaperSize("Letter", 850, 1100);
		}

		// routine to provide to the report renderer, in order to
		//  save an image for each page of the report.
		private Stream CreateStream(string name,
		  string Extension, Encoding encoding,
		  string mimeType, bool willSeek)
		{
			// Every stream the renderer asks for is kept in order. For image output this gives one
			// stream per page, and both the dialog page range and PrintPage depend on that count.
			Stream stream = new MemoryStream();
			m_streams.Add(stream);
			return stream;
		}

		/// <summary>
		/// Builds a multi-line message from the area, the report name, the exception message, each
		/// input parameter, each query with its declared parameters, and the current report
		/// parameter values. Null values appear as NULL. All other values are quoted.
		/// </summary>
		public string GetReportExceptionInfo(string area, Exception e)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("An exception occurred while ").Append(area).Append(" ");
			if (reportDefinitionProvider != null)
			{
				sb.Append(reportDefinitionProvider.Name);
			}
			sb.Append("of ").Append(e.Message).Append(".").AppendLine();

			if (inputParameters == null)
			{
				sb.AppendLine("Input parameters: None");
			}
			else
			{
				sb.AppendLine("Input parameters:");
				foreach (string key in inputParameters.Keys)
				{
					sb.AppendFormat("{0} = ", key);

					if (inputParameters[key] == null)
					{
						sb.Append("NULL");
					}
					else
					{
						sb.AppendFormat("'{0}'", inputParameters[key]);
					}
					sb.AppendLine();
				}
			}

			sb.Append("Queries:").AppendLine();
			foreach (ReportQueryInfo query in reportDefinitionProvider.ReportQueryInfos)
			{
				sb.AppendFormat("  {0} ", query.QueryText);
				Boolean first = true;
				foreach (string key in query.QueryParameters.Keys)
				{
					if (!first)
					{
						sb.Append(",");
					}
					else
					{
						first = false;
					}
					if (query.QueryParameters[key] == null)
					{
						sb.AppendFormat("{0}=NULL", key);
					}
					else
					{
						sb.AppendFormat("{0}='{1}'", key, query.QueryParameters[key]);
					}
				}
				sb.AppendLine();
			}

			sb.AppendLine("Report parameters:");
			ReportParameterInfoCollection reportParameters = reportViewer.LocalReport.GetParameters();
			foreach (ReportParameterInfo reportParameter in reportParameters)
			{
				sb.AppendFormat("{0} ({1}): ", reportParameter.Name, reportParameter.DataType.ToString());
				for (int i = 0; i < reportParameter.Values.Count; i++)
				{
					if (i > 0)
					{
						sb.Append(", ");
					}
					if (reportParameter.Values[i] == null)
					{
						sb.Append("NULL");
					}
					else
					{
						sb.AppendFormat("'{0}'", reportParameter.Values[i]);
					}
				}
				sb.AppendLine();
			}

			return sb.ToString();
		}


		protected static readonly ILog logger = Logging.MyClassLogger;
		/// <summary>
		/// Print offsets in hundredths, set by PrintReport and added to every drawing position in
		/// PrintPage.
		/// </summary>
		private int _offsetTop;
		private int _offsetLeft;
		private bool _displayPrintDialog;
		/// <summary>
		/// Zero-based index of the next page for PrintPage to draw.
		/// </summary>
		int m_currentPageIndex;
		private int maxPage;
		/// <summary>
		/// Rendered pages from the last Export, disposed in Dispose.
		/// </summary>
		private IList<Stream> m_streams;
		/// <summary>
		/// The instance GUID of the last XmlCorepoint or MUII run, used by DeleteReportInstance.
		/// </summary>
		Guid reportInstanceUid;

		protected ReportViewer reportViewer;

		protected IReportDefinitionProvider reportDefinitionProvider;

		protected ReportParameterInfoCollection reportParameters;

		protected NameValueCollection inputParameters;

		/// <summary>
		/// The target of the most recent drill-through. SubReport_SubreportProcessing reads it to
		/// find that report's own sub-reports.
		/// </summary>
		private IReportDefinitionProvider drillthroughReport;

		/// <summary>
		/// Report uid.
		/// </summary>
		private Guid reportUid = Guid.Empty;
		private Guid myReportUid = Guid.Empty;

		public Guid ReportUid
		{
			get { return reportUid; }
			set { reportUid = value; }
		}

        public Guid MyReportUid
        {
            get { return myReportUid; }
            set { myReportUid = value; }
        }

		public ReportViewer ReportViewer { get { return reportViewer; } }

		/// <summary>
		/// User defined reports use this flag to load their data, including a parameters data source, through the report data task.
		/// </summary>
		private bool userDefinedReport = false;
		public bool UserDefinedReport
		{
			get { return userDefinedReport; }
			set { userDefinedReport = value; }
		}

		public ReportParameterInfoCollection ReportParameters { get { return reportParameters; } }

		private string GetTableName(string sCommandText)
		{
			// Takes the text after the first " from " up to the next space. Example: "SELECT *
			// FROM dbo.Visits WITH(NOLOCK)" gives "dbo.Visits". With no trailing space, the rest
			// of the text is used.
			int startindexOfTableName = sCommandText.IndexOf(" from ", StringComparison.OrdinalIgnoreCase) + 6;
			string tableName = sCommandText.Substring(startindexOfTableName);
            int index = tableName.IndexOf(" ");

            // There may be a table suffix like "WITH(NOLOCK)" that we don't want.
            if (index > 0)
            {
			    tableName = tableName.Substring(0, index);
            }

			return tableName;
		}

		private DataSet GetReportDataForUserDefinedReport(string spCommandText, NameValueCollection prmParameters, List<string> spParameters)
		{
			DataSet MyDs = null;

			// When clients request this, send NULL and return
			if (spCommandText.ToUpper() == "REPORTPARAMETERS")
				return MyDs;

			// Keep Searching Parameters for PatientAgeRange_XXX in order to extrac XXX from it (XXX are the rest of params like Birthdate -> PatientAgeRange_Birthdate and get rid of _XXX part and Send PatientAgeRange only to Sp as a parameter)
			for (int k = 0; k < prmParameters.Count; k++)
			{
				// When a PatientAgeRange input exists, the name between "PATIENTAGERANGE_" and the
				// next ")" in the query text is found. The value after that name in the flat
				// parameter list is replaced. Example: "...PATIENTAGERANGE_@Birthdate)" puts the
				// PatientAgeRange value after "@Birthdate". The marker search is case-sensitive.
				if (prmParameters.Keys[k].ToUpper() == "PATIENTAGERANGE")
				{
					int startindexPatAgeRange = spCommandText.IndexOf("PATIENTAGERANGE_");
					int index = startindexPatAgeRange + "PATIENTAGERANGE_".Length;
					int endindexPatAgeRange = spCommandText.IndexOf(")", startindexPatAgeRange);
					string PatAgeParam = spCommandText.Substring(index, endindexPatAgeRange - index);
					string PatAgeValue = prmParameters[k];
					for (int z = 0; z < spParameters.Count; z++)
					{
						if (string.Compare(spParameters[z], PatAgeParam, true) == 0)
						{
							spParameters[z + 1] = PatAgeValue;
							break;
						}
					}

					break;
				}
			}

			// Get DATA from BO
			MyDs = SyncTaskManagerClient.StartSyncTaskWithMethod<DataSet>(PRMServerContext.Current,
				"cyviRix.FrameworkBO.Util.DatabaseGetReportData", "GetData",
				this.reportUid, 300, spParameters.ToArray(), prmParameters);
            // A first table named ERROR carries a message in its first cell, which is rethrown.
            // Otherwise a second table named ReportParameters is added directly as the
            // DS_ReportParameters data source, and the caller adds the first table.
            if (MyDs.Tables[0].TableName == "ERROR")
            {
				string message = MyDs.Tables[0].Rows[0][0].ToString();
			throw new Exception(message);
            }
            else
            {
			// If Report Parameters table is set, add it to local report as third datasource
			if (MyDs.Tables.Count == 2 && MyDs.Tables[1].TableName == "ReportParameters")
				{
					this.reportViewer.LocalReport.DataSources.Add(new ReportDataSource("DS_ReportParameters", MyDs.Tables[1]));
			}
			}

			return MyDs;
		}

		/// <summary>
		/// Chooses equal X and Y rendering resolutions for a printer. Printers whose name contains
		/// the checked substring, and settings already at 300 or more on both axes, are returned
		/// unchanged. If one axis is at least 300, the smaller one is raised to match it. Example:
		/// 600 by 0 gives 600 by 600.
		/// </summary>
		private void GetResolution(PageSettings pageSettings,out int XResolution, out int YResolution)
		{
			XResolution = pageSettings.PrinterResolution.X;
			YResolution = pageSettings.PrinterResolution.Y;

			string printerName = pageSettings.PrinterSettings.PrinterName.ToLower();
			if (printerName.Contains("tsp800"))
			{
				return;
			}

			if ((XResolution >= 300) && (YResolution >= 300))
			{
				return;
			}
			if ((XResolution >= 300) && (YResolution < XResolution))
			{
				YResolution = XResolution;
				return;
			}
			if ((YResolution >= 300) && (XResolution < YResolution))
			{
				XResolution = YResolution;
				return;
			}

			// Either resolution is less than 300 and/or one resolution is not equal to the other.
			PrinterResolution MaxPrinterResolution = pageSettings.PrinterSettings.PrinterResolutions
				.OfType<PrinterResolution>()
				.OrderByDescending(r => r.X).ThenByDescending(r => r.Y)
				.First();

			// Choose the largest resolution, one not equal to the other.
			// If still ambiguous, assume match other resolution.
			if (XResolution <= 0 && MaxPrinterResolution.X > 0)
			{
				XResolution = MaxPrinterResolution.X;
			}
			if (YResolution <= 0 && MaxPrinterResolution.Y > 0)
			{
				YResolution = MaxPrinterResolution.Y;
			}
			// Values that are still not positive fall back to 300. Example: 0 by 0 with a highest
			// listed resolution of 600 by 600 gives 600 by 600. If that listed resolution is also
			// not positive, the result is 300 by 300.
			if (XResolution <= 0 && YResolution <= 0)
			{
				XResolution = 300;
			}
			else if (XResolution <= 0 && YResolution >= 300)
			{
				XResolution = YResolution;
			}
			if (YResolution <= 0 && XResolution <= 0)
			{
				YResolution = 300;
			}
			else if (YResolution <= 0 && XResolution >= 300)
			{
				YResolution = XResolution;
			}

			// Force resolutions to be equal.
			if (XResolution != YResolution)
			{
				if (XResolution > YResolution)
					YResolution = XResolution;
				else
					XResolution = YResolution;
			}
		}

		#region SPECIAL COLUMNS PROCESS
		/// <summary>
		/// Looks only at the first table. It fills barcode images when both barcode columns exist,
		/// then turns RTF into plain text in every column whose name ends with "_RemoveRTF". A data
		/// set with no tables throws here.
		/// </summary>
		private void ReformatSpecialColumnData(DataSet Ds)
		{
			if (Ds.Tables[0].Columns.Contains("BarcodeValue") && Ds.Tables[0].Columns.Contains("Barcode"))
			{
				CheckBarcode(Ds);
			}
			for (int p = 0; p < Ds.Tables[0].Columns.Count; p++)
			{
				if (Ds.Tables[0].Columns[p].ColumnName.EndsWith("_RemoveRTF"))
				{
					RemoveRTF(Ds, Ds.Tables[0].Columns[p].ColumnName);
				}
			}
		}
		/// <summary>
		/// For each row, the barcode control is set from the optional per-row columns, and the PNG
		/// bytes of BarcodeValue are written into Barcode, which must accept a byte array. When a
		/// column is missing, the defaults are Code39, extended on, no checksum, bar height 0.4 and
		/// quiet zone 0. Unknown symbology names fall back to Code39.
		/// </summary>
		private void CheckBarcode(DataSet ds)
		{
			if (!ds.Tables[0].Columns.Contains("BarcodeValue") || !ds.Tables[0].Columns.Contains("Barcode"))
			{
				return;
			}
			using (BarcodeProfessional BP = new BarcodeProfessional())
			{
				BarcodeProfessional.LicenseKey = "YOUR_BARCODE_LICENSE_KEY";
				BarcodeProfessional.LicenseOwner = "YOUR_BARCODE_LICENSE_OWNER";

				foreach (DataRow row in ds.Tables[0].Rows)
				{
					if (ds.Tables[0].Columns.Contains("Symbology"))
					{
						switch (row["Symbology"].ToString())
						{
							case "Code11":
								BP.Symbology = Symbology.Code11;
								break;
							case "Code128":
								BP.Symbology = Symbology.Code128;
								break;
							case "Code16k":
								BP.Symbology = Symbology.Code16k;
								break;
							case "Code32":
								BP.Symbology = Symbology.Code32;
								break;
							case "Code39":
								BP.Symbology = Symbology.Code39;
								break;
							case "Code93":
								BP.Symbology = Symbology.Code93;
								break;
							default:
								BP.Symbology = Symbology.Code39;
								break;
						}
					}
					else
					{
						BP.Symbology = Symbology.Code39;
					}
					if (ds.Tables[0].Columns.Contains("Extended"))
					{
						if (Convert.ToBoolean(row["Extended"]))
						{
							BP.Extended = true;
						}
						else
						{
							BP.Extended = false;
						}
					}
					else
					{
						BP.Extended = true;
					}
					if (ds.Tables[0].Columns.Contains("AddChecksum"))
					{
						if (Convert.ToBoolean(row["AddChecksum"]))
						{
							BP.AddChecksum = true;
						}
						else
						{
							BP.AddChecksum = false;
						}
					}
					else
					{
						BP.AddChecksum = false;
					}
					if (ds.Tables[0].Columns.Contains("BarHeight"))
					{
						BP.BarHeight = float.Parse(row["BarHeight"].ToString());
					}
					else
					{
						BP.BarHeight = 0.4f;
					}
					if (ds.Tables[0].Columns.Contains("QuietZoneWidth"))
					{
						BP.QuietZoneWidth = float.Parse(row["QuietZoneWidth"].ToString());
					}
					else
					{
						BP.QuietZoneWidth = 0;
					}
					BP.Code = row["BarcodeValue"].ToString();
					row["Barcode"] = BP.GetBarcodeImage(System.Drawing.Imaging.ImageFormat.Png);
				}
			}
		}
		private void RemoveRTF(DataSet Ds, string ColName)
		{
			string presetstates;
            using (System.Windows.Forms.RichTextBox RTB = new System.Windows.Forms.RichTextBox())
            {
			    foreach (DataRow row in Ds.Tables[0].Rows)
			    {
				    presetstates = row[ColName].ToString();
				    // Only values that start with an RTF header are converted. Other text is left
				    // as is, and the hidden RichTextBox does the parsing.
				    if (presetstates.StartsWith("{\\rtf1"))
				    {
					    RTB.Rtf = row[ColName].ToString();
					    row[ColName] = RTB.Text;
				    }
			    }
			    return;
		}
		}
		#endregion

		#region AUDIT

		/// <summary>
		/// Records a plain print with no destination.
		/// </summary>
		public static void Audit(string reportName, Guid patientUid, string changes)
		{
			Audit(reportName, patientUid, changes, "printed", string.Empty);
		}

		/// <summary>
		/// Builds a &lt;parameters&gt; element with one attribute per input key and reads
		/// PatientUid as a GUID when it is not empty. Any failure, such as text that is not a GUID
		/// or a key that is not a valid attribute name, is logged and not thrown, so a failed audit
		/// never stops a print or export.
		/// </summary>
		public static void Audit(IReportDefinitionProvider reportDefinition, NameValueCollection parameters, string source, string destination)
		{
			try
			{
				Guid patientUid = Guid.Empty;
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateElement("parameters"));
				XmlAttribute attribute = null;
				for (int i = 0; i < parameters.Count; i++)
				{
					if (parameters.AllKeys[i] == "PatientUid")
					{
						if (parameters[i] != string.Empty)
						{
							patientUid = new Guid(parameters[i]);
						}
					}
					attribute = doc.CreateAttribute(parameters.AllKeys[i]);
					attribute.Value = parameters[i];
					doc.DocumentElement.Attributes.Append(attribute);
				}
				string rpt = reportDefinition.Name;
				Audit(rpt, patientUid, doc.OuterXml, source, destination);
			}
			catch (Exception ex)
			{
				logger.Error("Exception in auditing for report " + reportDefinition.Name, ex);
			}
		}

		/// <summary>
		/// Same as the overload above, but takes the report name directly instead of a provider.
		/// </summary>
		public static void Audit(string reportName, NameValueCollection parameters, string source, string destination)
		{
			try
			{
				Guid patientUid = Guid.Empty;

				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateElement("parameters"));

				XmlAttribute attribute = null;
				for (int i = 0; i < parameters.Count; i++)
				{
					if (parameters.AllKeys[i] == "PatientUid")
					{
						if (parameters[i] != string.Empty)
						{
							patientUid = new Guid(parameters[i]);
						}
					}
					attribute = doc.CreateAttribute(parameters.AllKeys[i]);
					attribute.Value = parameters[i];
					doc.DocumentElement.Attributes.Append(attribute);
				}

				Audit(reportName, patientUid, doc.OuterXml, source, destination);
			}
			catch (Exception ex)
			{
				logger.Error("Exception in auditing for report " + reportName, ex);
			}
		}

		/// <summary>
		/// Writes the audit by calling the auditing class by name, with category "printrpt".
		/// Example texts: "Report 'X' printed to PrinterA", "Report 'X' viewed on Y", or just
		/// "Report 'X' printed" when the destination is empty. Exceptions from here are not caught.
		/// </summary>
		public static void Audit(string reportName, Guid patientUid, string changes, string source, string destination)
		{
			// if the report is viewed, print the "on" otherwise print the "to"
			string viewType = "to";
			if (source.Equals("viewed")) { viewType = "on"; }

			if (destination == string.Empty)
			{
				VirtualStaticMethodCall.Invoke("cyviRix.Framework.Audit.Auditing", "WriteAuditWithChanges",
					string.Format("Report '{0}' {1}", reportName, source), "printrpt", patientUid, changes);
			}
			else
			{
				VirtualStaticMethodCall.Invoke("cyviRix.Framework.Audit.Auditing", "WriteAuditWithChanges",
					string.Format("Report '{0}' {1} {2} {3}", reportName, source, viewType, destination), "printrpt", patientUid, changes);
			}
		}


		#endregion

		#region IDisposable Members

		/// <summary>
		/// Removes the handlers, clears and disposes the local report, disposes the viewer, and
		/// sets it to null, so a second call skips that part. Rendered streams are disposed and the
		/// provider is released, after which every method that needs the provider fails.
		/// </summary>
		public void Dispose()
		{
			if (this.reportViewer != null && !this.reportViewer.IsDisposed)
			{
			try
			{
				this.reportViewer.LocalReport.SubreportProcessing -= new SubreportProcessingEventHandler(LocalReport_SubreportProcessing);
			}
			catch (Exception ex)
			{
				logger.Error("Exception while disposing SubreportProcessing", ex);
			}
			if (this.reportViewer.LocalReport != null)
				{
			this.reportViewer.LocalReport.DataSources.Clear();
			this.reportViewer.LocalReport.Dispose();
				}

			this.reportViewer.Drillthrough -= new DrillthroughEventHandler(reportViewer_Drillthrough);
			this.reportViewer.Hyperlink -= new HyperlinkEventHandler(reportViewer_Hyperlink);
			this.reportViewer.ReportError -= new ReportErrorEventHandler(reportViewer_ReportError);
			this.reportViewer.Dispose();
			this.reportViewer = null;
			}
			if (m_streams != null)
			{
				foreach (Stream stream in this.m_streams)
				{
					stream.Dispose();
				}
				this.m_streams.Clear();
			}

			this.reportDefinitionProvider = null;
		}

		#endregion

		/// <summary>
		/// Looks up a first-level sub-report by its path, or passes to the nested search when none
		/// is found. Each parameter's values are joined with commas. Example: values 1 and 2 become
		/// "1,2". Every query runs against the main provider's Context, and the first table is
		/// added to the sub-report's own data sources.
		/// </summary>
		private void LocalReport_SubreportProcessing(object sender, SubreportProcessingEventArgs e)
		{
			var subReports = this.reportDefinitionProvider.SubReports;
			if (!subReports.ContainsKey(e.ReportPath))
			{
				ProcessSubReportInsideSubReport(subReports, e);
				return;
			}
			IReportDefinitionProvider subReport = subReports[e.ReportPath];
			NameValueCollection parameters = new NameValueCollection();
			foreach (ReportParameterInfo param in e.Parameters)
			{
				string[] values = new string[param.Values.Count];
				param.Values.CopyTo(values, 0);
				parameters.Add(param.Name, string.Join(",", values));
			}
			foreach (ReportQueryInfo reportQuery in subReport.ReportQueryInfos)
			{
				try
				{
					DataSet dataSet = GetReportData(this.reportDefinitionProvider.Context, reportQuery, parameters, subReport.UseBusinessObject);
					if (dataSet != null && dataSet.Tables.Count > 0)
					{
						ReformatSpecialColumnData(dataSet);
						AddTableToReport(reportQuery, dataSet, subReport.UseBusinessObject, e.DataSources);
					}
				}
				catch (Exception ex)
				{
					throw new ApplicationException(GetReportExceptionInfo("getting data for the subreport " + e.ReportPath, ex), ex);
				}
			}
		}

		/// <summary>
		/// Takes the first parent sub-report whose children include the requested path. Only one
		/// level of nesting is searched, and a path found nowhere leaves the sub-report without
		/// data.
		/// </summary>
		private void ProcessSubReportInsideSubReport(Dictionary<string, IReportDefinitionProvider> ParenSubReport, SubreportProcessingEventArgs e)
		{
			foreach (string parenT in ParenSubReport.Keys)
			{
				if (ParenSubReport[parenT].SubReports.ContainsKey(e.ReportPath))
				{
					IReportDefinitionProvider subReport = ParenSubReport[parenT].SubReports[e.ReportPath];
					NameValueCollection parameters = new NameValueCollection();
					foreach (ReportParameterInfo param in e.Parameters)
					{
						string[] values = new string[param.Values.Count];
						param.Values.CopyTo(values, 0);
						parameters.Add(param.Name, string.Join(",", values));
					}
					foreach (ReportQueryInfo reportQuery in subReport.ReportQueryInfos)
					{
						try
						{
							DataSet dataSet = GetReportData(this.reportDefinitionProvider.Context, reportQuery, parameters, subReport.UseBusinessObject);
							if (dataSet != null && dataSet.Tables.Count > 0)
							{
								ReformatSpecialColumnData(dataSet);
								AddTableToReport(reportQuery, dataSet, subReport.UseBusinessObject, e.DataSources);
							}
						}
						catch (Exception ex)
						{
							throw new ApplicationException(GetReportExceptionInfo("getting data for the subreport " + e.ReportPath, ex), ex);
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Cancels the viewer's built-in export and shows a Save dialog instead. Its filter uses
		/// GetRenderingExtension, and the file name defaults to the report name. ExportDialog
		/// writes the file only on OK. The audit entry is written after the dialog closes, with the
		/// dialog's file name as its destination.
		/// </summary>
		private void reportViewer_ReportExport(object sender, ReportExportEventArgs e)
		{
			e.Cancel = true;
			string fileExtension = GetRenderingExtension(e.Extension.Name);
			using (System.Windows.Forms.SaveFileDialog SaveDialog = new System.Windows.Forms.SaveFileDialog())
			{
				SaveDialog.Title = "Save As";
				SaveDialog.CheckPathExists = true;
				SaveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				SaveDialog.Filter = e.Extension.LocalizedName + " (*" + fileExtension + ")|*" + fileExtension + "|All files(*.*)|*.*";
				SaveDialog.FilterIndex = 0;
				SaveDialog.FileName = this.reportDefinitionProvider.Name;
				if (SaveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					this.reportViewer.ExportDialog(e.Extension, e.DeviceInfo, SaveDialog.FileName);
				}
				Audit(this.reportDefinitionProvider, inputParameters, "exported", SaveDialog.FileName);
			}
		}

		private void reportViewer_Hyperlink(object sender, HyperlinkEventArgs e)
		{
			OnHyperlink(sender, e);
		}

		/// <summary>
		/// Serves sub-reports inside a drill-through target, looking only at that target's
		/// first-level sub-reports. Unknown paths return with no data. Queries run against the main
		/// provider's Context.
		/// </summary>
		private void SubReport_SubreportProcessing(object sender, SubreportProcessingEventArgs e)
		{
			var subReports = this.drillthroughReport.SubReports;
			if (!subReports.ContainsKey(e.ReportPath))
			{
				return;
			}
			IReportDefinitionProvider subReport = subReports[e.ReportPath];
			NameValueCollection parameters = new NameValueCollection();
			foreach (ReportParameterInfo param in e.Parameters)
			{
				string[] values = new string[param.Values.Count];
				param.Values.CopyTo(values, 0);
				parameters.Add(param.Name, string.Join(",", values));
			}
			foreach (ReportQueryInfo reportQuery in subReport.ReportQueryInfos)
			{
				try
				{
					DataSet dataSet = GetReportData(this.reportDefinitionProvider.Context, reportQuery, parameters, subReport.UseBusinessObject);
					if (dataSet != null && dataSet.Tables.Count > 0)
					{
						ReformatSpecialColumnData(dataSet);
						AddTableToReport(reportQuery, dataSet, subReport.UseBusinessObject, e.DataSources);
					}
				}
				catch (Exception ex)
				{
					throw new ApplicationException(GetReportExceptionInfo("getting data for the subreport " + e.ReportPath, ex), ex);
				}
			}
		}

		//add data to drilldown reports
		private void reportViewer_Drillthrough(object sender, DrillthroughEventArgs e)
		{
			this.reportViewer.Cursor = Cursors.WaitCursor;
			try
			{
				this.drillthroughReport = this.reportDefinitionProvider.GetReportDefinitionProvider(e.ReportPath);
				if (this.drillthroughReport == null)
				{
					throw new ApplicationException("Could not find the report " + e.ReportPath, null);
				}
				LocalReport report = e.Report as LocalReport;
				// The handler is added to each new drill-through report instance, so its
				// sub-reports are also served from this object.
				report.SubreportProcessing += new SubreportProcessingEventHandler(SubReport_SubreportProcessing);

				// Load the report definition.
				LoadReportDefinition(report, this.drillthroughReport);
				NameValueCollection parameters = new NameValueCollection();
				foreach (ReportParameter reportParameter in (e.Report as LocalReport).OriginalParametersToDrillthrough)
				{
					string[] values = new string[reportParameter.Values.Count];
					reportParameter.Values.CopyTo(values, 0);
					parameters.Add(reportParameter.Name, string.Join(",", values));
				}
				foreach (ReportQueryInfo reportQuery in this.drillthroughReport.ReportQueryInfos)
				{
					try
					{
						DataSet dataSet = GetReportData(this.drillthroughReport.Context, reportQuery, parameters, this.drillthroughReport.UseBusinessObject);
						if (dataSet != null && dataSet.Tables.Count > 0)
						{
							ReformatSpecialColumnData(dataSet);
							AddTableToReport(reportQuery, dataSet, this.drillthroughReport.UseBusinessObject, report.DataSources);
						}
					}
					catch (Exception ex)
					{
						throw new ApplicationException(GetReportExceptionInfo("getting data for the subreport " + e.ReportPath, ex), ex);
					}
				}

				OnDrillthrough(sender, e);
			}
			finally
			{
				this.reportViewer.Cursor = Cursors.Default;
			}
		}

		private void reportViewer_ReportError(object sender, ReportErrorEventArgs e)
		{
			// Rendering errors are rethrown with the full report context built by
			// GetReportExceptionInfo.
			throw new Exception(GetReportExceptionInfo("generating", e.Exception), e.Exception);
		}
	}
}
#pragma warning restore 1591
