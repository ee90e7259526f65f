/*
 * Wraps the QuickBase HTTP API as typed .NET calls. Each public method follows the same path:
 * build an input object carrying the session ticket, serialize it to XML, POST it with the action
 * name, deserialize the reply, throw QuickBaseException when errcode is non-zero, then copy fields
 * into return or out values. Authenticate stores the ticket and user id in fields that every later
 * call reads, so it must succeed before anything else; both constructors call it. The static
 * converters move values between QuickBase's string forms and .NET types, and DoQuery uses them to
 * build a typed DataTable.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Collections;
using System.Xml.Serialization;

namespace Intuit.Applications.TourPresenter
{
	/// <summary>
	/// .NET library wrapping the QuickBase Common API v1.6
	/// http://developer.quickbase.com
	/// 
	/// </summary>
	/// <remarks> 
	/// Developer Notes:
	///   1 XML serialization/deserialization is carried out using System.Xml.Serialization: 
	///     XmlSerializer, XmlAttributeOverrides, XmlAttributes, and XmlAttribute
	/// </remarks>
    public class QuickBaseClient
    {
        static QuickBaseClient()
        {
            string configFile = System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        }

        /// <summary>
        /// Base URL for every request. The constructor that takes a host normalizes it to end in
        /// "/", so that "db/" can be appended directly when request URLs are built.
        /// </summary>
        private string _virtualHost = "https://intuitcorp.quickbase.com/"; // default value        
        /// <summary>
        /// Session ticket set by Authenticate and cleared by SignOut. Every other request input is
        /// built with it, so it is null before login and after sign-out.
        /// </summary>
        private string _ticket;
        private string _userid;

        /// <summary>
        /// Constructor to initialize the QuickBaseClient object. This calls 
        /// Authenticate. 
        /// </summary>
        public QuickBaseClient(string username, string password)
        {
            // Authenticate is called here, so a failed login makes construction throw and no
            // instance is ever returned without a ticket.
            Authenticate(username, password);
        }

        public QuickBaseClient(string username, string password, string quickBaseVirtualHost)
        {
            if (quickBaseVirtualHost != null)
            {
                if (!quickBaseVirtualHost.StartsWith("http://") && !quickBaseVirtualHost.StartsWith("https://"))
                {
                    quickBaseVirtualHost = "https://" + quickBaseVirtualHost;
                }
                // The trailing slash matters because PostXmlToQuickBase concatenates "db/"
                // straight onto this value.
                if (!quickBaseVirtualHost.EndsWith("/"))
                {
                    quickBaseVirtualHost += "/";
                }
                _virtualHost = quickBaseVirtualHost;
            }
            Authenticate(username, password);
        }

        public string VirtualHost
        {
            get { return _virtualHost; }
        }

        public string Ticket
        {
            get { return _ticket; }
        }
        public string UserID
        {
            get { return _userid; }
        }

		/// <summary>
		/// QuickBase reports success as errcode 0. Any other code becomes a QuickBaseException
		/// carrying the action, code, text and detail from the reply.
		/// </summary>
		private void ThrowIfError(CommonApiOutput commonApiOutput)
		{
			if (commonApiOutput.errcode != 0) throw new QuickBaseException(commonApiOutput);
		}

		/// <summary>
		/// Writes the full exception text under the "QuickBaseClient" trace category. Each public
		/// method calls this before rethrowing, so a failure that passes through nested overloads
		/// is written once per level.
		/// </summary>
		private void LogException(Exception exception)
		{
			System.Diagnostics.Trace.WriteLine(exception.ToString(), "QuickBaseClient");
		}

        /// <summary>
        /// Returns the text from the first "&lt;" after the XML declaration's "?&gt;". If there is
        /// no "?&gt;", IndexOf yields -1 and the second IndexOf throws ArgumentOutOfRangeException,
        /// so the input must carry a declaration.
        /// </summary>
        private static string StripStandardXmlHeader(string xml)
        {
            // remove the standard XML header
            int lineEndPos = xml.IndexOf("?>");
            // The header is taken to end at its "?>", whichever line ending follows it; the
            // search assumes the next "<" opens the root element.
            int actionElementStartPos = xml.IndexOf("<", lineEndPos);
            xml = xml.Substring(actionElementStartPos, xml.Length - actionElementStartPos);

            return xml;
        }

		/// <summary>
		/// Serializes any object with XmlSerializer for its runtime type. When
		/// stripStandardXmlHeader is set, the XML declaration is removed; a StringWriter makes that
		/// declaration name UTF-16, while PostXmlToQuickBase sends the bytes as UTF-8.
		/// </summary>
		internal static string ConvertObjectToXml(Object obj, bool stripStandardXmlHeader)
        {
            // Use the serializer to write to the StringWriter obj
            StringWriter stringWriter = new StringWriter();
            XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType()); 

            // Get rid of default namespace, not really a necessity.
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces ();
            // Registering an empty prefix for the empty namespace stops XmlSerializer from adding
            // its default xsi and xsd namespace declarations to the root element.
            namespaces.Add ("", ""); // needed to make serialization input work
                            
            xmlSerializer.Serialize(stringWriter, obj, namespaces);
            stringWriter.Close();

            string xml = stringWriter.ToString();
            if (stripStandardXmlHeader)
            {
                xml = StripStandardXmlHeader(xml);
            }
            return xml;
        }

        /// <summary>
        /// Deserializes a reply into the given output type. Malformed XML, or a root element that
        /// does not match the type's mapping, makes Deserialize throw InvalidOperationException,
        /// which the public callers log and rethrow.
        /// </summary>
        private Object ConvertXmlToObject(string xmlString, Type objectType)
        {
            StringReader stringReader = new StringReader(xmlString);
            XmlSerializer xmlSerializer = new XmlSerializer(objectType);
            Object obj = xmlSerializer.Deserialize(stringReader);
            stringReader.Close();
            return obj;
        }

        /// <summary>
        /// Sends the XML body as UTF-8 and decodes the reply as UTF-8. The action name goes both in
        /// the QUICKBASE-ACTION header and in the act query parameter. The URL is the base host,
        /// then "db/", then the dbid, or "main" when dbid is null, as account-level actions such as
        /// login have no table. WebClient throws WebException on transport or HTTP failures.
        /// </summary>
        private string PostXmlToQuickBase(string inputAsXml, string quickBaseAction, string dbid)
        {
            // convert the input XML to a byte array
            byte[] bytesInXml = System.Text.Encoding.UTF8.GetBytes(inputAsXml);

            // setup a WebClient object for posting to QuickBase
            WebClient webClient = new WebClient();
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string version = executingAssembly.GetName().Version.ToString();
            webClient.Headers.Add("User-Agent","QuickBaseClient.NET " + version);
            webClient.Headers.Add("Content-Type","text/xml");
            webClient.Headers.Add("QUICKBASE-ACTION",quickBaseAction);

            // unique URL for each QuickBase user that you can set
            string url = VirtualHost + "db/" + (dbid == null ? "main" : dbid);
            // QuickBaseAction is passed as a query string so it can be read via URLScan
            url += "?act=" + quickBaseAction;
				
	
            // POST to QuickBase
            byte[] bytesOutXml = webClient.UploadData(url, "POST", bytesInXml);

            // convert the byte array to a string
            string outputAsXml = System.Text.Encoding.UTF8.GetString(bytesOutXml);
            return outputAsXml;
        }

        /// <summary>
        /// Used for actions whose reply is passed back as raw text, such as HTML generation, or is
        /// parsed by the caller. No error check is done here.
        /// </summary>
        private string PostInputToQuickBase(CommonApiInput commonApiInput)
        {
            // convert the input object to an XML string
            string inputAsXml = ConvertObjectToXml(commonApiInput, true);
            return PostXmlToQuickBase(inputAsXml, commonApiInput.action, commonApiInput.dbid);
        }

        /// <summary>
        /// Runs the common round trip: serialize without the header, post, then deserialize into
        /// commonApiOutputType. The caller casts the result and checks errcode itself.
        /// </summary>
        private Object PostInputToQuickBase(CommonApiInput commonApiInput, Type commonApiOutputType)
        {
            // convert the input object to an XML string
            string inputAsXml = ConvertObjectToXml(commonApiInput, true);
            string outputAsXml = PostXmlToQuickBase(inputAsXml, commonApiInput.action, commonApiInput.dbid);
            return ConvertXmlToObject(outputAsXml, commonApiOutputType);
        }

        /// <summary>
        /// Adds the parsed millisecond count to 1970-01-01, so "86400000" gives 1970-01-02 00:00.
        /// The result has DateTimeKind.Unspecified, and a non-numeric string makes Double.Parse
        /// throw FormatException.
        /// </summary>
        private static DateTime ConvertQuickBaseTimeStampToDateTime(string timeStamp)
        {
            // QuickBase stores dates as milliseconds since midnight January 1, 1970
            DateTime dateTime = new DateTime(1970, 1, 1);
            dateTime = dateTime.AddMilliseconds(Double.Parse(timeStamp));
            return dateTime;
        }

        private static string ConvertDateTimeToQuickBaseTimeStamp(DateTime dateTime)
        {
			// QuickBase can't consume a time stamp so we just send back a date, as MM/dd/yyyy
			// whatever the process's culture
			return dateTime.ToString("d", CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// "3600000" gives a one-hour TimeSpan. GetDotNetObject uses this for the timeofday and
        /// duration field types alike.
        /// </summary>
        private static TimeSpan ConvertQuickBaseTimeOfDayToTimeSpan(string timeOfDay)
        {
            // QuickBase stores time as millisecond spans of time
            return TimeSpan.FromMilliseconds(Double.Parse(timeOfDay));
        }

        private static string ConvertTimeSpanToQuickBaseTimeOfDay(TimeSpan timeSpan)
        {
            // Days count in the hours, milliseconds are dropped and parts are not zero-padded:
            // 1 day 2 h 5 min 7 s becomes "26:5:7".
            return (timeSpan.Days*24+timeSpan.Hours)+":"+timeSpan.Minutes+":"+timeSpan.Seconds;
        }

        /// <summary>
        /// Turns a .NET value into the text QuickBase accepts in queries and field values. For
        /// example, true becomes "1", and a TimeSpan of 1 h 30 min becomes "1:30:0".
        /// </summary>
        internal static string ConvertDotNetObjectToQuickBaseString(Object value)
        {
            // string value used in query
            string quickBaseObjectAsString;
            // The switch matches on the full type name. Double falls through to ToString in the
            // invariant culture, so the decimal point is always a dot. A null value throws here.
            switch (value.GetType().ToString())
            {
                case "System.Boolean":
                    quickBaseObjectAsString = ((bool) value) ? "1" : "0";
                    break;
                case "System.DateTime":
                    quickBaseObjectAsString = ConvertDateTimeToQuickBaseTimeStamp((DateTime) value);
                    break;
                case "System.TimeSpan":
                    quickBaseObjectAsString = ConvertTimeSpanToQuickBaseTimeOfDay((TimeSpan) value);
                    break;
                case "System.Double":
                default:
                    // Convert.ToString with the invariant culture covers ints, longs, strings and
                    // any other type through its own formatting, so 1.5 is sent as "1.5" in every
                    // process culture.
                    quickBaseObjectAsString = Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;
            }
            return quickBaseObjectAsString;
        }

        /// <summary>
        /// Picks the DataTable column type for a field. The base type is checked first, and the
        /// field type refines it: an int64 base with field type "timestamp" becomes DateTime,
        /// "duration" becomes TimeSpan, and a plain int64 stays Int64. Matching ignores case, an
        /// unknown base type falls back to String, and a null argument throws on ToLower.
        /// </summary>
        private static Type GetDotNetDataType(string fieldType, string baseType)
        {
            // Use base type since this is what QuickBase returns.
            // QuickBase's base types are: Int64, Int32, and bool
            // Use field type since QuickBase types such as timestamp 
            // and timeofday are Int64's.

            Type type;
            switch (baseType.ToLower())
            {
                case "int64":
                    switch (fieldType.ToLower())
                    {
                        case "date":
                        case "timestamp":
                            type = typeof(DateTime);
                            break;
                        case "timeofday":
                        case "time of day":
                        case "duration":
                            type = typeof(TimeSpan);
                            break;
                        default: 
                            type = typeof(Int64);
                            break;
                    }
                    break;
                case "int32":
                    type = typeof(Int32);
                    break;
                case "bool":
                    type = typeof(bool);
                    break;
                case "string":
                    switch (fieldType.ToLower())
                    {
                        // Url and email columns are typed Uri, which matches the Uri objects
                        // GetDotNetObject returns for these field types. DataTable rejects a row
                        // value whose type does not fit its column.
                        case "url":
                        case "email":
                            type = typeof(Uri);
                            break;
                        default:
                            type = typeof(string);
                            break;
                    }
                    break;
                default:
                    type = typeof(String);
                    break;
            }
            return type;
        }

        /// <summary>
        /// Parses one raw value to the type GetDotNetDataType chose for the same pair of type
        /// strings. The two switches must stay in step, or DoQuery's Rows.Add gets values that do
        /// not fit their columns.
        /// </summary>
        private static Object GetDotNetObject(string fieldType, string baseType, string value)
        {
            // Use base type since this is what QuickBase returns.
            // QuickBase's base types are: Int64, Int32, and bool
            // Use field type since QuickBase types such as timestamp 
            // and timeofday are Int64's.
            
            Object dotNetObject;
            switch (baseType.ToLower())
            {
                case "int64":
                    switch (fieldType.ToLower())
                    {
                        case "date":
                        case "timestamp":
                            dotNetObject = ConvertQuickBaseTimeStampToDateTime(value);
                            break;
                        case "timeofday":
                        case "time of day":
                        case "duration":
                            dotNetObject = ConvertQuickBaseTimeOfDayToTimeSpan(value);
                            break;
                        default:
                            dotNetObject = Int64.Parse(value);
                            break;
                    }
                    break;
                case "int32":
                    dotNetObject = Int32.Parse(value);
                    break;
                case "bool":
                    // "1" gives true and "0" gives false. Any other text goes to Boolean.Parse,
                    // which accepts "true" or "false" in any case and throws FormatException for
                    // anything else.
                    dotNetObject = (value == "1") ? true : (value == "0") ? false : Boolean.Parse(value);
                    break;
                case "string":
                    switch (fieldType.ToLower())
                    {
						case "url":
							// A relative or malformed URL makes the Uri constructor throw
							// UriFormatException, which stops the whole DoQuery or GetRecordInfo
							// call.
							dotNetObject = new Uri(value);
							break;
						case "email":
							dotNetObject = new Uri("mailto:"+value);
							break;
						default:
							dotNetObject = value;
							break;
                    }
                    break;
                default:
                    dotNetObject = value;
                    break;
            }
            return dotNetObject;
        }

        /// <summary>
        /// Used where only the field type is known: known field types are mapped to a base type and
        /// passed to the three-argument overload. Numeric becomes double, read in the invariant
        /// culture, and unlisted types stay as the raw string.
        /// </summary>
        private static Object GetDotNetObject(string fieldType, string value)
        {
            // Maps the field type onto a base type and converts the value.
            
            Object dotNetObject;
            switch (fieldType.ToLower())
            {
                case "numeric":
                    // Numeric values become double, not the Int64 the three-argument overload
                    // would give. Reading them in the invariant culture means "2.5" parses the
                    // same whatever the process's locale.
                    dotNetObject = double.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "checkbox":
                    // The field type is passed through unchanged, so the inner overload's bool
                    // case handles it and "1" or "0" map to true or false.
                    dotNetObject = GetDotNetObject(fieldType, "bool", value);
                    break;
                case "date":
                case "timestamp":
                case "timeofday":
                case "time of day":
                case "duration":
                    dotNetObject = GetDotNetObject(fieldType, "int64", value);
                    break;
                case "url":
                case "email":
                case "file attachment":
                    // The file attachment type reaches the string branch's default case, so its
                    // value stays the raw string.
                    dotNetObject = GetDotNetObject(fieldType, "string", value);
                    break;
                default:
                    dotNetObject = value; 
                    break;
            }
            return dotNetObject;
        }

		public void Authenticate(string username, string password)
		{
			try
			{
                // Authentication is posted with a null dbid, so it goes to the db/main URL.
                AuthenticateInput authenticateInput = new AuthenticateInput(username, password);
                AuthenticateOutput authenticateOutput = (AuthenticateOutput)PostInputToQuickBase(authenticateInput, typeof(AuthenticateOutput));
                ThrowIfError(authenticateOutput);
                // Ticket and user id are overwritten only after the error check passes. A failed
                // re-authentication leaves the previous session values in place.
                _ticket = authenticateOutput.ticket;
                _userid = authenticateOutput.userid;
			}
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
		}

		public void SignOut()
		{
			try
			{
                // Both session fields are cleared only on success. Later calls then send a null
                // ticket until Authenticate runs again.
                SignOutOutput signOutOutput = (SignOutOutput)PostInputToQuickBase(new SignOutInput(), typeof(SignOutOutput));
                ThrowIfError(signOutOutput);
                _ticket = null;
                _userid = null;
			}
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
		}

		public string[] FindDBByName(string dbname)
		{
			try
			{
                FindDBByNameInput findDbByNameInput = new FindDBByNameInput(_ticket, dbname);
                FindDBByNameOutput findDbByNameOutput = (FindDBByNameOutput)PostInputToQuickBase(findDbByNameInput, typeof(FindDBByNameOutput));
                // Error code 32 is checked before ThrowIfError and turned into a null return, so
                // callers test for null rather than catching an exception when no database
                // matches. Every other non-zero code still throws.
                if (findDbByNameOutput.errcode == 32)
                {
                    // does not exist
                    return null;
                }
                else 
                {
                    ThrowIfError(findDbByNameOutput);
                }
                return findDbByNameOutput.dbidlist;
            }
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
		}

		/// <summary>
		/// Field names come from each key's ToString and values are passed as objects, in the
		/// SortedList's key order. ignoreError is sent as part of the input. On success the new
		/// record's id from the reply is returned.
		/// </summary>
		public int AddRecord(string dbid, SortedList fvSortedList, bool ignoreError)
		{
            int rid;
			try
			{
				// The list is pre-sized to the entry count and then copied into a typed
				// FieldNameAndValue array, which the input object requires.
				ArrayList arrayList = new ArrayList(fvSortedList.Count);
				foreach(DictionaryEntry dictionaryEntry in fvSortedList)
				{
					arrayList.Add(new FieldNameAndValue(dictionaryEntry.Key.ToString(), dictionaryEntry.Value));
				}
				AddRecordInput addRecordInput = new AddRecordInput(_ticket, dbid, (FieldNameAndValue[]) arrayList.ToArray(typeof(FieldNameAndValue)), ignoreError);
                AddRecordOutput addRecordOutput = (AddRecordOutput)PostInputToQuickBase(addRecordInput, typeof(AddRecordOutput));
                ThrowIfError(addRecordOutput);
                rid = addRecordOutput.rid;
			}
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
            return rid;
		}

		public int AddRecord(string dbid, SortedList fvSortedList)
		{
			// default behavior is to throw an exception on error
			return AddRecord(dbid, fvSortedList, false);
		}

        /// <summary>
        /// Runs a query and returns the result three ways: a typed DataTable, one SortedList per
        /// record keyed by column label, and a map from label to numeric field id. When the reply
        /// has no record collection or no records, all three out values stay null rather than
        /// empty.
        /// </summary>
        public void DoQuery(string dbid, string query, int[] clist, int[] slist, DoQueryOptions options, out DataTable dataTable, out SortedList[] records, out SortedList fieldIDs)
        {
            try
            {
                // Out parameters must be assigned before any return, so all three are set to null
                // first. This lets both early returns below leave them null.
                dataTable = null;
                records = null;
                fieldIDs = null;
                // The structured output format is requested so that the reply carries the field
                // definitions DoQuery needs to type and label its columns.
                DoQueryInput doQueryInput = new DoQueryInput(_ticket, dbid, query, clist, slist, QueryOutputFormat.Structured, options);
                DoQueryOutputStructured doQueryOutputStructured = (DoQueryOutputStructured)PostInputToQuickBase(doQueryInput, typeof(DoQueryOutputStructured));
                ThrowIfError(doQueryOutputStructured);
                // Build the DataTable
                if (doQueryOutputStructured.tableStructured.recordCollection == null) {
                    return;
                }
                else
                {
                    if (doQueryOutputStructured.tableStructured.recordCollection.records == null)
                    {
                        return;
                    }
                }
                dataTable = new DataTable(doQueryOutputStructured.tableStructured.name);
                fieldIDs = new SortedList();
                // Builds one column per field. Its type comes from the field_type and base_type
                // attributes and its name from the label element, so two fields with the same
                // label make Columns.Add throw DuplicateNameException.
                foreach(Field field in doQueryOutputStructured.tableStructured.fieldCollection.fields)
                {
                    string fieldType = field.GetAttributeValueByName("field_type");
                    string baseType = field.GetAttributeValueByName("base_type");
                    Type type = GetDotNetDataType(fieldType, baseType);
                    string label = field.GetElementValueByName("label"); 
                    DataColumn dataColumn = dataTable.Columns.Add(label, type);
                    // Only the exact lowercase text "recordid" is matched here, unlike
                    // GetDotNetDataType, which lowercases its input. A match makes that column the
                    // table's single primary key, unique and non-null.
                    if (fieldType == "recordid")
                    {
                        dataTable.PrimaryKey = new DataColumn[1]{dataColumn};
                        // record id uniquely identifies records
                        dataColumn.Unique = true;
                        dataColumn.AllowDBNull = false;
                    }
                    else
                    {
                        // add unique flag
                        dataColumn.Unique = (field.GetElementValueByName("unique") == "1");
                    }
                    // Add specified custom properties as DataColumn's Extended Properties
                    foreach(System.Xml.XmlAttribute xmlAttribute in field.attributes)
                    {
                        // Every XML attribute and child element of the field is copied into
                        // ExtendedProperties, a hash table. An attribute and an element with the
                        // same name collide there and make Add throw ArgumentException.
                        dataColumn.ExtendedProperties.Add(xmlAttribute.Name, xmlAttribute.InnerText);

                        if (xmlAttribute.Name == "id")
                        {
                            // The label-to-id map is keyed by Caption, which equals the label
                            // because the column was added with it as its name. SortedList.Add
                            // throws on a repeated label.
                            fieldIDs.Add(dataColumn.Caption, Int32.Parse(xmlAttribute.InnerText)); // caption is the column label
                        }
                    }
                    foreach(System.Xml.XmlElement xmlElement in field.elements)
                    {
                        dataColumn.ExtendedProperties.Add(xmlElement.Name, xmlElement.InnerText);
                    }
                }
                // add the data rows
                records = new SortedList[doQueryOutputStructured.tableStructured.recordCollection.records.Length];
				int rowIndex = 0;
                foreach(Record record in doQueryOutputStructured.tableStructured.recordCollection.records)
                {
                    ArrayList values = new ArrayList();
                    records[rowIndex] = new SortedList() ;
                    int colIndex = 0;
                    // Values are matched to fields by position: the n-th value in a record is
                    // converted with the n-th field's types and stored under the n-th column. This
                    // relies on the record listing one value per field, in the same order as the
                    // field collection.
                    foreach(FieldIDAndValue fieldIDAndValue in record.fieldIDAndValues)
                    {
                        Object value = fieldIDAndValue.value;
						// A null value skips conversion and is stored as null in both the row and
						// the SortedList. Non-null values are converted from their string form
						// with that field's types.
						if(value != null)
						{
							Field field = doQueryOutputStructured.tableStructured.fieldCollection.fields[colIndex];
							string fieldType = field.GetAttributeValueByName("field_type");
							string baseType = field.GetAttributeValueByName("base_type");
							value = GetDotNetObject(fieldType, baseType, value.ToString());
						}
                        values.Add(value);
                        records[rowIndex].Add(dataTable.Columns[colIndex].Caption, value);
                        colIndex++;
                    }
                    // The values array has one entry per column in column order, so Rows.Add fills
                    // the row positionally. A duplicate record id breaks the primary key and
                    // throws ConstraintException.
                    dataTable.Rows.Add(values.ToArray());
					rowIndex++;
                }
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public void DoQuery(string dbid, int queryid, int[] clist, int[] slist, DoQueryOptions options, out DataTable dataTable, out SortedList[] records, out SortedList fieldIDs)
        {
            // The numeric query id is sent as the query text, for example 5 becomes "5". Every
            // id-based overload routes through this conversion.
            DoQuery(dbid, queryid.ToString(), clist, slist, options, out dataTable, out records, out fieldIDs);
        }

        public void DoQuery(string dbid, string query, out DataTable dataTable, out SortedList[] records, out SortedList fieldIDs)
        {
            // Null column and sort lists, and options of 0, which C# converts implicitly to any
            // enum, send the query with no column list, no sort and no options.
            DoQuery(dbid, query, null, null, 0, out dataTable, out records, out fieldIDs);
        }

        public void DoQuery(string dbid, int queryid, out DataTable dataTable, out SortedList[] records, out SortedList fieldIDs)
        {
            DoQuery(dbid, queryid.ToString(), out dataTable, out records, out fieldIDs);
        }

        public void DoQuery(string dbid, string query, out SortedList[] records, out SortedList fieldIDs)
        {
            DataTable dataTable;
            DoQuery(dbid, query, out dataTable, out records, out fieldIDs);
        }

        public void DoQuery(string dbid, int queryid, out SortedList[] records, out SortedList fieldIDs)
        {
            DoQuery(dbid, queryid.ToString(), out records, out fieldIDs);
        }

        public void DoQuery(string dbid, string query, out DataTable dataTable)
        {
            SortedList[] records;
            SortedList fieldIDs;
            DoQuery(dbid, query, out dataTable, out records, out fieldIDs);
        }

        public void DoQuery(string dbid, int queryid, out DataTable dataTable)
        {
            DoQuery(dbid, queryid.ToString(), out dataTable);
        }
        
        /// <summary>
        /// Each key must be a boxed int field id, or the cast throws InvalidCastException. This is
        /// unlike AddRecord, which uses field names. update_id is sent with the edit and replaced
        /// by the update id in the reply, so the caller can chain further edits with it.
        /// </summary>
        public void EditRecord(string dbid, int recordid, SortedList fvSortedList, bool ignoreError, ref long update_id, out int num_fields_changed)
        {
			try
			{
				ArrayList arrayList = new ArrayList(fvSortedList.Count);
				foreach(DictionaryEntry dictionaryEntry in fvSortedList)
				{
					arrayList.Add(new FidAndValue((int) dictionaryEntry.Key, dictionaryEntry.Value));
				}
				EditRecordInput editRecordInput = new EditRecordInput(_ticket, dbid, recordid, (FidAndValue[]) arrayList.ToArray(typeof(FidAndValue)), ignoreError, update_id);
                // The reply is fetched as text and deserialized in a separate step. This yields
                // the same EditRecordOutput as the typed overload of PostInputToQuickBase.
                string outputAsXml = PostInputToQuickBase(editRecordInput);
                EditRecordOutput editRecordOutput = (EditRecordOutput) ConvertXmlToObject(outputAsXml, typeof(EditRecordOutput));
                ThrowIfError(editRecordOutput);
                num_fields_changed = editRecordOutput.num_fields_changed;
                update_id = editRecordOutput.update_id;
			}
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
        }

        public void EditRecord(string dbid, int recordid, SortedList fvSortedList)
        {
            // An update id of 0 is sent, and the returned update id and count of changed fields
            // are discarded.
            long update_id = 0;
            int num_fields_changed;
            EditRecord(dbid, recordid, fvSortedList, false, ref update_id, out num_fields_changed);
        }

        /// <summary>
        /// Type and mode are lowercased before sending, and a null mode is passed on as null. label
        /// is replaced with the label in the reply, which may differ from the one requested. The
        /// new field's id is returned.
        /// </summary>
        public int AddField(string dbid, ref string label, string type, string mode)
        {
            try 
            {
                AddFieldInput addFieldInput = new AddFieldInput(_ticket, dbid, label, type.ToLower(), mode == null ? null : mode.ToLower());
                AddFieldOutput addFieldOutput = (AddFieldOutput)PostInputToQuickBase(addFieldInput, typeof(AddFieldOutput));
                ThrowIfError(addFieldOutput);
                label = addFieldOutput.label;
                return addFieldOutput.fid;
            }
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
        }	
		
        public int AddField(string dbid, ref string label, string type)
        {
            return AddField(dbid, ref label, type, null);
        }	
		
        public int AddField(string dbid, ref string label, FieldType fieldType, FieldMode fieldMode)
        {
            try
			{
				// The enum member's name is sent as the type string. The string overload then
				// lowercases it, so a member named Text would be sent as "text".
				string fieldTypeArg = Enum.GetName(typeof(FieldType), fieldType);
				string fieldModeArg;
				// Standard, and any value outside the known members, sends no mode. Formula maps
				// to "virtual" and Lookup to "lookup".
				switch(fieldMode)
				{
					case FieldMode.Standard: fieldModeArg = null;      break;
					case FieldMode.Formula : fieldModeArg = "virtual"; break;
					case FieldMode.Lookup  : fieldModeArg = "lookup";  break;
					default                : fieldModeArg = null;      break;
				}
				return AddField(dbid, ref label, fieldTypeArg, fieldModeArg);
			}
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
        }

        public int AddField(string dbid, ref string label, FieldType fieldType)
        {
            try
			{
                return AddField(dbid, ref label, fieldType, FieldMode.Standard);
			}
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
		}

        public void DeleteField(string dbid, int fid)
        {
            try 
            {
                DeleteFieldInput deleteFieldInput = new DeleteFieldInput(_ticket, dbid, fid);
                DeleteFieldOutput deleteFieldOutput = (DeleteFieldOutput)PostInputToQuickBase(deleteFieldInput, typeof(DeleteFieldOutput));
                ThrowIfError(deleteFieldOutput);
            }
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
        }

        public void DeleteRecord(string dbid, int rid)
        {
            try 
            {
                DeleteRecordInput deleteRecordInput = new DeleteRecordInput(_ticket, dbid, rid);
                DeleteRecordOutput deleteRecordOutput = (DeleteRecordOutput)PostInputToQuickBase(deleteRecordInput, typeof(DeleteRecordOutput));
                ThrowIfError(deleteRecordOutput);
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        /// <summary>
        /// Permission levels are sent as their enum member names. Every ref argument is then
        /// overwritten with the values in the reply, so the caller sees the permissions as they now
        /// stand.
        /// </summary>
        public void ChangePermission(string dbid, ref string uname, ref PermissionLevel view, ref PermissionLevel modify, ref bool create, ref bool delete, ref bool saveviews, ref bool admin)
        {
            try 
            {
                string viewArg = Enum.GetName(typeof(PermissionLevel), view);
                string modifyArg = Enum.GetName(typeof(PermissionLevel), modify);
                ChangePermissionInput changePermissionInput = new ChangePermissionInput(_ticket, dbid, uname, viewArg, modifyArg, create, delete, saveviews, admin);
                ChangePermissionOutput changePermissionOutput = (ChangePermissionOutput)PostInputToQuickBase(changePermissionInput, typeof(ChangePermissionOutput));
                ThrowIfError(changePermissionOutput);
                uname = changePermissionOutput.username;
                // Parsing ignores case, so a lowercase level name in the reply still maps to its
                // enum member. A name that matches no member throws ArgumentException.
                view = (PermissionLevel)Enum.Parse(typeof(PermissionLevel), changePermissionOutput.view, true);
                modify = (PermissionLevel)Enum.Parse(typeof(PermissionLevel), changePermissionOutput.modify, true);
                create = changePermissionOutput.create;
                delete = changePermissionOutput.delete;
                saveviews = changePermissionOutput.saveviews;
                admin = changePermissionOutput.admin;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public void ChangeRecordOwner(string dbid, int rid, string newowner)
        {
            try 
            {
                ChangeRecordOwnerInput changeRecordOwnerInput = new ChangeRecordOwnerInput(_ticket, dbid, rid, newowner);
                ChangeRecordOwnerOutput changeRecordOwnerOutput = (ChangeRecordOwnerOutput)PostInputToQuickBase(changeRecordOwnerInput, typeof(ChangeRecordOwnerOutput));
                ThrowIfError(changeRecordOwnerOutput);
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public string CreateDatabase(string dbname, string dbdesc)
        {
            try
            {
                CreateDatabaseInput createDatabaseInput = new CreateDatabaseInput(_ticket, dbname, dbdesc);
                CreateDatabaseOutput createDatabaseOutput = (CreateDatabaseOutput)PostInputToQuickBase(createDatabaseInput, typeof(CreateDatabaseOutput));
                ThrowIfError(createDatabaseOutput);
                return createDatabaseOutput.dbid;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public void DeleteDatabase(string dbid)
        {
            try 
            {
                DeleteDatabaseInput deleteDatabaseInput = new DeleteDatabaseInput(_ticket, dbid);
                DeleteDatabaseOutput deleteDatabaseOutput = (DeleteDatabaseOutput)PostInputToQuickBase(deleteDatabaseInput, typeof(DeleteDatabaseOutput));
                ThrowIfError(deleteDatabaseOutput);
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public string CloneDatabase(string dbid, string newdbname, string newdbdesc)
        {
            try 
            {
                CloneDatabaseInput cloneDatabaseInput = new CloneDatabaseInput(_ticket, dbid, newdbname, newdbdesc);
                CloneDatabaseOutput cloneDatabaseOutput = (CloneDatabaseOutput)PostInputToQuickBase(cloneDatabaseInput, typeof(CloneDatabaseOutput));
                ThrowIfError(cloneDatabaseOutput);
                return cloneDatabaseOutput.newdbid;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        /// <summary>
        /// fid is sent and then replaced with the field id in the reply. fname and numadded report
        /// the field's name and how many of the given choices were added.
        /// </summary>
        public void FieldAddChoices(string dbid, ref int fid, string[] choices, out string fname, out int numadded)
        {
            try 
            {
                FieldAddChoicesInput fieldAddChoicesInput = new FieldAddChoicesInput(_ticket, dbid, fid, choices);
                FieldAddChoicesOutput fieldAddChoicesOutput = (FieldAddChoicesOutput)PostInputToQuickBase(fieldAddChoicesInput, typeof(FieldAddChoicesOutput));
                ThrowIfError(fieldAddChoicesOutput);
                fid = fieldAddChoicesOutput.fid;
                fname = fieldAddChoicesOutput.fname;
                numadded = fieldAddChoicesOutput.numadded;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public void FieldRemoveChoices(string dbid, ref int fid, string[] choices, out string fname, out int numremoved)
        {
            try 
            {
                FieldRemoveChoicesInput fieldRemoveChoicesInput = new FieldRemoveChoicesInput(_ticket, dbid, fid, choices);
                FieldRemoveChoicesOutput fieldRemoveChoicesOutput = (FieldRemoveChoicesOutput)PostInputToQuickBase(fieldRemoveChoicesInput, typeof(FieldRemoveChoicesOutput));
                ThrowIfError(fieldRemoveChoicesOutput);
                fid = fieldRemoveChoicesOutput.fid;
                fname = fieldRemoveChoicesOutput.fname;
                numremoved = fieldRemoveChoicesOutput.numremoved;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        /// <summary>
        /// The reply is returned as the HTML text without deserializing it or checking an error
        /// code.
        /// </summary>
        public string GenAddRecordForm(string dbid, FidAndValue[] fvlist)
        {
            try 
            {
                GenAddRecordFormInput genAddRecordFormInput = new GenAddRecordFormInput(_ticket, dbid, fvlist);
                string html = PostInputToQuickBase(genAddRecordFormInput);
                return html;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        /// <summary>
        /// The generated table text is returned as the server sends it, without deserializing it or
        /// checking an error code.
        /// </summary>
        public string GenResultsTable(string dbid, string query, int[] clist, int[] slist, bool jht, bool jsa, GenResultTableOptions options)
        {
            try 
            {
                GenResultsTableInput genResultsTableInput = new GenResultsTableInput(_ticket, dbid, query, clist, slist, jht, jsa, options);
                return PostInputToQuickBase(genResultsTableInput);
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public string GenResultsTable(string dbid, string query)
        {
            // Sends no column list, no sort list, both jht and jsa false, and options of 0.
            return GenResultsTable(dbid, query, null, null, false, false, 0);
        }

        public string GenResultsTable(string dbid, int queryid)
        {
            return GenResultsTable(dbid, queryid.ToString(), null, null, false, false, 0);
        }

        /// <summary>
        /// The four time values come back as millisecond counts and are each converted from the
        /// 1970 epoch. An empty count makes Double.Parse throw, which fails the whole call.
        /// </summary>
        public void GetDBInfo(string dbid, out DateTime lastRecModTime, out DateTime lastModifiedTime, out DateTime createdTime, out DateTime lastAccessTime, out int numRecords, out int mgrID, out string mgrName)
        {
            try 
            {
                GetDBInfoInput getDBInfoInput = new GetDBInfoInput(_ticket, dbid);
                GetDBInfoOutput getDBInfoOutput = (GetDBInfoOutput)PostInputToQuickBase(getDBInfoInput, typeof(GetDBInfoOutput));
                ThrowIfError(getDBInfoOutput);
                lastRecModTime = ConvertQuickBaseTimeStampToDateTime(getDBInfoOutput.lastRecModTime);
                lastModifiedTime = ConvertQuickBaseTimeStampToDateTime(getDBInfoOutput.lastModifiedTime);
                createdTime = ConvertQuickBaseTimeStampToDateTime(getDBInfoOutput.createdTime);
                lastAccessTime = ConvertQuickBaseTimeStampToDateTime(getDBInfoOutput.lastAccessTime);
                numRecords = getDBInfoOutput.numRecords;
                mgrID = getDBInfoOutput.mgrID;
                mgrName = getDBInfoOutput.mgrName;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public int GetNumRecords(string dbid)
        {
            try 
            {
                GetNumRecordsInput getNumRecordsInput = new GetNumRecordsInput(_ticket, dbid);
                GetNumRecordsOutput getNumRecordsOutput = (GetNumRecordsOutput)PostInputToQuickBase(getNumRecordsInput, typeof(GetNumRecordsOutput));
                ThrowIfError(getNumRecordsOutput);
                return getNumRecordsOutput.num_records;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public string GetRecordAsHTML(string dbid, int rid, bool jht)
        {
            try 
            {
                GetRecordAsHTMLInput getRecordAsHTMLInput = new GetRecordAsHTMLInput(_ticket, dbid, rid, jht);
                return PostInputToQuickBase(getRecordAsHTMLInput);
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        /// <summary>
        /// field_data_list arrives as an ArrayList and is copied into a typed array. Only fields
        /// with a non-empty value get valueAsObject set, converted with the field-type-only
        /// overload; empty fields keep whatever FieldData's default is.
        /// </summary>
        public void GetRecordInfo(string dbid, int rid, out int num_fields, out FieldData[] field_data_list, out long update_id)
        {
            try 
            {
                GetRecordInfoInput getRecordInfoInput = new GetRecordInfoInput(_ticket, dbid, rid);
                GetRecordInfoOutput getRecordInfoOutput = (GetRecordInfoOutput)PostInputToQuickBase(getRecordInfoInput, typeof(GetRecordInfoOutput));
                ThrowIfError(getRecordInfoOutput);
                num_fields = getRecordInfoOutput.num_fields;
                field_data_list = (FieldData[]) getRecordInfoOutput.field_data_list.ToArray(typeof(FieldData));
                foreach (FieldData fieldData in field_data_list)
                {
                    if (fieldData.value != null && fieldData.value.Length > 0)
                    {
                        fieldData.valueAsObject = GetDotNetObject(fieldData.type, fieldData.value);
                    }
                }
                update_id = getRecordInfoOutput.update_id;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public void GetRecordInfo(string dbid, int rid, out FieldData[] field_data_list)
        {
            int num_fields;
            long update_id;
            // Calls the full overload and discards the field count and update id.
            GetRecordInfo(dbid, rid, out num_fields, out field_data_list, out update_id);
        }

        public GetSchemaOutput GetSchema(string dbid)
        {
            try 
            {
                GetSchemaInput getSchemaInput = new GetSchemaInput(_ticket, dbid);
                GetSchemaOutput getSchemaOutput = (GetSchemaOutput)PostInputToQuickBase(getSchemaInput, typeof(GetSchemaOutput));
                ThrowIfError(getSchemaOutput);
                return getSchemaOutput;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        public DBInfo[] GrantedDBs()
        {
            try 
            {
                GrantedDBsInput grantedDBsInput = new GrantedDBsInput(_ticket);
                GrantedDBsOutput grantedDBsOutput = (GrantedDBsOutput)PostInputToQuickBase(grantedDBsInput, typeof(GrantedDBsOutput));
                ThrowIfError(grantedDBsOutput);
                // Returns the database array from the reply's collection, so a successful reply
                // with no databases returns whatever that array holds, possibly null.
                return grantedDBsOutput.dbInfoCollection.databases;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        /// <summary>
        /// This input is converted with its own ToXml rather than the XmlSerializer path, then
        /// posted with its action and dbid. The reply goes through the usual deserialize and error
        /// check, and three counts come back: records added, input and updated.
        /// </summary>
        public void ImportFromCSV(string dbid, string records_csv, int[] clist, bool skipfirst, out int num_recs_added, out int num_recs_input, out int num_recs_updated)
        {
            try 
            {
                ImportFromCSVInput importFromCSVInput = new ImportFromCSVInput(_ticket, dbid, records_csv, clist, skipfirst);
                string inputAsXml = importFromCSVInput.ToXml();
                string outputAsXml = PostXmlToQuickBase(inputAsXml, importFromCSVInput.action, importFromCSVInput.dbid);
                ImportFromCSVOutput importFromCSVOutput = (ImportFromCSVOutput)ConvertXmlToObject(outputAsXml, typeof(ImportFromCSVOutput));
                ThrowIfError(importFromCSVOutput);
                num_recs_added = importFromCSVOutput.num_recs_added;
                num_recs_input = importFromCSVOutput.num_recs_input;
                num_recs_updated = importFromCSVOutput.num_recs_updated;
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

        /// <summary>
        /// Deletes the records the query matches and returns the count the server reports as
        /// deleted.
        /// </summary>
        public int PurgeRecords(string dbid, string query)
        {
			try 
			{
				PurgeRecordsInput purgeRecordsInput = new PurgeRecordsInput(_ticket, dbid, query);
                PurgeRecordsOutput purgeRecordsOutput = (PurgeRecordsOutput)PostInputToQuickBase(purgeRecordsInput, typeof(PurgeRecordsOutput));
                ThrowIfError(purgeRecordsOutput);
                return purgeRecordsOutput.num_records_deleted;
			}
			catch (Exception exception)
			{
				LogException(exception);
				throw;
			}
        }

        /// <summary>
        /// As with ImportFromCSV, the input builds its own XML through ToXml before the common
        /// post. Nothing is returned; success means only that the error check passed.
        /// </summary>
        public void SetFieldProperties(string dbid, NameValuePair[] properties, int fid)
        {
            try 
            {
                SetFieldPropertiesInput setFieldPropertiesInput = new SetFieldPropertiesInput(_ticket, dbid, properties, fid);
                string inputAsXml = setFieldPropertiesInput.ToXml();
                string outputAsXml = PostXmlToQuickBase(inputAsXml, setFieldPropertiesInput.action, setFieldPropertiesInput.dbid);
                SetFieldPropertiesOutput setFieldPropertiesOutput = (SetFieldPropertiesOutput)ConvertXmlToObject(outputAsXml, typeof(SetFieldPropertiesOutput));
                ThrowIfError(setFieldPropertiesOutput);
            }
            catch (Exception exception)
            {
                LogException(exception);
                throw;
            }
        }

    }

    /// <summary>
    /// An Exception class for QuickBase specific exceptions based on return 
    /// codes that QuickBase provides.
    /// </summary>
    public class QuickBaseException : System.ApplicationException
    {
        public string action;
        public int errcode;
        public string errtext;
        public string errdetail;

        /// <summary>
        /// The message joins errtext and errdetail with ". ", so "Bad input" and "missing field"
        /// become "Bad input. missing field". All four parts stay in public fields for callers to
        /// inspect.
        /// </summary>
        public QuickBaseException(CommonApiOutput commonApiOutput)
            : base(commonApiOutput.errtext + ". " + commonApiOutput.errdetail)
        {
            action = commonApiOutput.action;
            errcode = commonApiOutput.errcode;
            errtext = commonApiOutput.errtext;
            errdetail = commonApiOutput.errdetail;
        }
    }

    /// <summary>
    /// Holds the table's metadata elements as raw XML elements.
    /// </summary>
    public class TableMetaData
    {
        /// <summary>
        /// XmlAnyElement gathers every child element that has no mapped member into this array.
        /// Lookups then search by element name.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] metaDataElements;

        /// <summary>
        /// Matches element names without regard to case and returns the first match's inner text,
        /// or null when none matches. If the array itself is null, the foreach throws
        /// NullReferenceException.
        /// </summary>
        public Object GetMetaDataElementValueByName(string name)
        {
            foreach(System.Xml.XmlElement xmlElement in metaDataElements)
            {
                if (string.Compare(name, xmlElement.Name, true) == 0)
                {
                    return xmlElement.InnerText;
                }
            }
            return null;
        }
    }

    public class DatabaseInfo
    {
        public string name;
        public string desc;
    }

    public class DBInfo
    {
        public string dbname;
        public string dbid;
    }

    public class ChildDatabaseIDList
    {
        /// <summary>
        /// Child elements are kept as raw XmlElements rather than mapped to typed members, so
        /// callers read each element's name and text directly.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] databaseNameAndID;
    }

    public class VariableList
    {
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] variable;
    }
}
