// A stand-in for the XML API's server, which can't be had here: it serves the calls that
// QuickBaseClient makes, as ../../../shared/quickbase-api.md describes them, over tables held in
// memory, for one account. It is not the service itself.
// Usage: QuickBaseServer.exe PORT USERNAME PASSWORD TABLES.xml
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Microsoft.VisualBasic.FileIO;

namespace QuickBaseServer
{
    public class Field
    {
        public int Id;
        public string Label;
        public string Type;
        public string Mode;
        public List<string> Choices = new List<string>();
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
    }

    public class Record
    {
        public Dictionary<int, string> Values = new Dictionary<int, string>();
        public long UpdateId;
    }

    public class Table
    {
        public string Dbid;
        public string Name;
        public string Desc;
        public List<Field> Fields = new List<Field>();
        public List<Record> Records = new List<Record>();
        public Dictionary<string, Dictionary<string, string>> Permissions = new Dictionary<string, Dictionary<string, string>>();
        public int NextFieldId = 1;
        public int NextRecordId = 1;
        public long Created = Server.Now();
        public long Modified = Server.Now();
        public long RecordModified = Server.Now();
        public long Accessed = Server.Now();

        public Table(string dbid, string name, string desc)
        {
            Dbid = dbid;
            Name = name;
            Desc = desc;
            AddField("Date Created", "timestamp", null);
            AddField("Date Modified", "timestamp", null);
            AddField("Record ID#", "recordid", null);
            AddField("Record Owner", "userid", null);
            AddField("Last Modified By", "userid", null);
        }

        public Field AddField(string label, string type, string mode)
        {
            Field field = new Field { Id = NextFieldId++, Label = label, Type = type, Mode = mode };
            Fields.Add(field);
            Modified = Server.Now();
            return field;
        }
    }

    public class ApiException : Exception
    {
        public int Code;

        public ApiException(int code, string text) : base(text)
        {
            Code = code;
        }
    }

    public class Server
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// This stub accepts only EX, XEX and CT clauses joined by AND and OR; the service's query
        /// language also has comparisons such as LT, GT and SW, which this stub rejects as an
        /// invalid query.
        /// </summary>
        static readonly Regex QueryPattern = new Regex(@"^\s*(?:\{(\d+)\.(EX|XEX|CT)\.'([^']*)'\}\s*(AND|OR|$)\s*)+$");
        static readonly Dictionary<string, string> BaseTypes = new Dictionary<string, string>
        {
            { "text", "text" }, { "float", "float" }, { "checkbox", "bool" }, { "date", "int64" }, { "timestamp", "int64" },
            { "timeofday", "int64" }, { "duration", "int64" }, { "url", "text" }, { "email", "text" }, { "file", "text" },
            { "userid", "text" }, { "recordid", "int32" }
        };
        static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            { "text", "Text" }, { "float", "Numeric" }, { "checkbox", "Checkbox" }, { "date", "Date" }, { "timestamp", "Timestamp" },
            { "timeofday", "Time Of Day" }, { "duration", "Duration" }, { "url", "URL" }, { "email", "Email" }, { "file", "File Attachment" },
            { "userid", "User" }, { "recordid", "Numeric" }
        };

        readonly HttpListener listener = new HttpListener();
        readonly string username;
        readonly string password;
        /// <summary>
        /// Every ticket belongs to one account with the fixed user id "1", whereas the service
        /// keeps many users, each with their own id.
        /// </summary>
        readonly string userid = "1";
        /// <summary>
        /// Tickets here are kept in memory and never expire, whereas the service's tickets expire
        /// after a number of hours.
        /// </summary>
        readonly HashSet<string> tickets = new HashSet<string>();
        /// <summary>
        /// Tables live only in memory and are rebuilt from TABLES.xml, without records, on each
        /// start, whereas the service keeps its data.
        /// </summary>
        readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();
        long lastUpdateId = Now();

        public Server(int port, string username, string password, string tablesFile)
        {
            this.username = username;
            this.password = password;
            // Listens over plain HTTP on the loopback address, whereas the service is reached over
            // HTTPS.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            foreach (XElement table in XElement.Load(tablesFile).Elements("table"))
            {
                Table loaded = new Table((string)table.Attribute("dbid"), (string)table.Attribute("name"), (string)table.Attribute("desc"));
                foreach (XElement field in table.Elements("field"))
                {
                    loaded.AddField((string)field.Attribute("label"), (string)field.Attribute("type"), null);
                }
                tables.Add(loaded.Dbid, loaded);
            }
        }

        public static long Now()
        {
            return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        }

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]), args[1], args[2], args[3]);
            server.Start();
            Console.WriteLine("Stand-in XML API server on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    Serve(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve(HttpListenerContext context)
        {
            string action = context.Request.QueryString["act"];
            string dbid = context.Request.Url.Segments.Last();
            XElement reply = new XElement("qdbapi", new XElement("action", action), new XElement("errcode", 0), new XElement("errtext", "No error"));
            string body;
            try
            {
                XElement request = XElement.Load(context.Request.InputStream);
                if (action != "API_Authenticate" && action != "API_SignOut" && !tickets.Contains((string)request.Element("ticket") ?? ""))
                {
                    throw new ApiException(4, "Bad or missing ticket");
                }
                body = Perform(action, dbid, request, reply);
            }
            catch (ApiException exception)
            {
                reply.SetElementValue("errcode", exception.Code);
                reply.SetElementValue("errtext", exception.Message);
                body = null;
            }
            context.Response.ContentType = body == null ? "text/xml" : "text/html";
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? reply.ToString());
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Carries out one action, adding its reply elements; the HTML calls return their page.
        /// </summary>
        string Perform(string action, string dbid, XElement request, XElement reply)
        {
            Table table;
            Field field;
            Record record;
            switch (action)
            {
                case "API_Authenticate":
                    if ((string)request.Element("username") != username || (string)request.Element("password") != password)
                    {
                        throw new ApiException(20, "Unknown username or password");
                    }
                    string ticket = Guid.NewGuid().ToString("N");
                    tickets.Add(ticket);
                    reply.Add(new XElement("ticket", ticket), new XElement("userid", userid));
                    break;
                case "API_SignOut":
                    break;
                case "API_FindDBByName":
                    string[] found = tables.Values.Where(t => string.Equals(t.Name, (string)request.Element("dbname"), StringComparison.OrdinalIgnoreCase)).Select(t => t.Dbid).ToArray();
                    if (found.Length == 0) throw new ApiException(32, "No such database");
                    reply.Add(found.Select(id => new XElement("dbid", id)));
                    break;
                case "API_GrantedDBs":
                    reply.Add(new XElement("databases", tables.Values.Select(t => new XElement("dbinfo", new XElement("dbname", t.Name), new XElement("dbid", t.Dbid)))));
                    break;
                case "API_CreateDatabase":
                    table = new Table(NewDbid(), (string)request.Element("dbname"), (string)request.Element("dbdesc"));
                    tables.Add(table.Dbid, table);
                    reply.Add(new XElement("dbid", table.Dbid));
                    break;
                case "API_DeleteDatabase":
                    tables.Remove(TableOf(dbid).Dbid);
                    break;
                case "API_CloneDatabase":
                    Table original = TableOf(dbid);
                    table = new Table(NewDbid(), (string)request.Element("newdbname"), (string)request.Element("newdbdesc"));
                    table.Fields = original.Fields.Select(f => new Field { Id = f.Id, Label = f.Label, Type = f.Type, Mode = f.Mode, Choices = new List<string>(f.Choices), Properties = new Dictionary<string, string>(f.Properties) }).ToList();
                    table.NextFieldId = original.NextFieldId;
                    tables.Add(table.Dbid, table);
                    reply.Add(new XElement("newdbid", table.Dbid));
                    break;
                case "API_GetDBInfo":
                    table = TableOf(dbid);
                    reply.Add(new XElement("dbname", table.Name), new XElement("lastRecModTime", table.RecordModified), new XElement("lastModifiedTime", table.Modified),
                        new XElement("createdTime", table.Created), new XElement("lastAccessTime", table.Accessed), new XElement("numRecords", table.Records.Count),
                        new XElement("mgrID", userid), new XElement("mgrName", username));
                    break;
                case "API_GetNumRecords":
                    reply.Add(new XElement("num_records", TableOf(dbid).Records.Count));
                    break;
                case "API_GetSchema":
                    table = TableOf(dbid);
                    reply.Add(new XElement("table", new XElement("name", table.Name), new XElement("desc", table.Desc),
                        new XElement("original", new XElement("table_id", table.Dbid), new XElement("cre_date", table.Created), new XElement("mod_date", table.Modified),
                            new XElement("next_record_id", table.NextRecordId), new XElement("next_field_id", table.NextFieldId)),
                        new XElement("variables"), new XElement("chdbids"), new XElement("fields", table.Fields.Select(FieldElement))));
                    break;
                case "API_AddField":
                    string mode = (string)request.Element("mode");
                    field = TableOf(dbid).AddField((string)request.Element("label"), (string)request.Element("type"), mode);
                    reply.Add(new XElement("fid", field.Id), new XElement("label", field.Label));
                    break;
                case "API_DeleteField":
                    table = TableOf(dbid);
                    field = FieldOf(table, (int)request.Element("fid"));
                    table.Fields.Remove(field);
                    table.Records.ForEach(r => r.Values.Remove(field.Id));
                    table.Modified = Now();
                    break;
                case "API_FieldAddChoices":
                case "API_FieldRemoveChoices":
                    bool adding = action == "API_FieldAddChoices";
                    field = FieldOf(TableOf(dbid), (int)request.Element("fid"));
                    int changed = 0;
                    foreach (string choice in request.Elements("choice").Select(c => c.Value))
                    {
                        if (adding ? !field.Choices.Contains(choice) : field.Choices.Remove(choice))
                        {
                            if (adding) field.Choices.Add(choice);
                            changed++;
                        }
                    }
                    reply.Add(new XElement("fid", field.Id), new XElement("fname", field.Label), new XElement(adding ? "numadded" : "numremoved", changed));
                    break;
                case "API_SetFieldProperties":
                    table = TableOf(dbid);
                    field = FieldOf(table, (int)request.Element("fid"));
                    foreach (XElement property in request.Elements().Where(e => e.Name != "ticket" && e.Name != "fid"))
                    {
                        if (property.Name == "label") field.Label = property.Value;
                        else field.Properties[property.Name.LocalName] = property.Value;
                    }
                    table.Modified = Now();
                    reply.Add(new XElement("fid", field.Id));
                    break;
                case "API_AddRecord":
                    table = TableOf(dbid);
                    record = AddRecord(table);
                    foreach (XElement value in request.Elements("field"))
                    {
                        field = table.Fields.FirstOrDefault(f => string.Equals(f.Label, (string)value.Attribute("name"), StringComparison.OrdinalIgnoreCase));
                        if (field == null && (string)request.Element("ignoreError") != "1") throw new ApiException(31, "No such field: " + (string)value.Attribute("name"));
                        if (field != null) SetValue(record, field, value.Value);
                    }
                    reply.Add(new XElement("rid", record.Values[3]), new XElement("update_id", record.UpdateId));
                    break;
                case "API_EditRecord":
                    table = TableOf(dbid);
                    record = RecordOf(table, (int)request.Element("rid"));
                    if (request.Element("update_id") != null && (long)request.Element("update_id") != record.UpdateId)
                    {
                        throw new ApiException(60, "Update conflict");
                    }
                    int count = 0;
                    foreach (XElement value in request.Elements("field"))
                    {
                        field = table.Fields.FirstOrDefault(f => f.Id == (int)value.Attribute("fid"));
                        if (field == null && (string)request.Element("ignoreError") != "1") throw new ApiException(31, "No such field: " + (int)value.Attribute("fid"));
                        if (field != null && SetValue(record, field, value.Value)) count++;
                    }
                    Touch(table, record);
                    reply.Add(new XElement("rid", record.Values[3]), new XElement("num_fields_changed", count), new XElement("update_id", record.UpdateId));
                    break;
                case "API_DeleteRecord":
                    table = TableOf(dbid);
                    record = RecordOf(table, (int)request.Element("rid"));
                    table.Records.Remove(record);
                    table.RecordModified = Now();
                    reply.Add(new XElement("rid", record.Values[3]));
                    break;
                case "API_ChangeRecordOwner":
                    table = TableOf(dbid);
                    record = RecordOf(table, (int)request.Element("rid"));
                    record.Values[4] = (string)request.Element("newowner");
                    Touch(table, record);
                    break;
                case "API_PurgeRecords":
                    table = TableOf(dbid);
                    List<Record> purged = Select(table, (string)request.Element("query")).ToList();
                    table.Records.RemoveAll(purged.Contains);
                    table.RecordModified = Now();
                    reply.Add(new XElement("num_records_deleted", purged.Count));
                    break;
                // fmt is ignored and the structured layout is always sent, whereas the service
                // sends a flat list of records unless fmt is structured.
                case "API_DoQuery":
                    table = TableOf(dbid);
                    Field[] columns = Columns(table, request);
                    reply.Add(new XElement("table", new XElement("name", table.Name), new XElement("desc", table.Desc),
                        new XElement("fields", columns.Select(FieldElement)),
                        new XElement("records", Query(table, request).Select(r => new XElement("record",
                            columns.Select(f => new XElement("f", new XAttribute("id", f.Id), ValueOf(r, f.Id) == "" ? null : ValueOf(r, f.Id))))))));
                    break;
                case "API_GetRecordInfo":
                    table = TableOf(dbid);
                    record = RecordOf(table, (int)request.Element("rid"));
                    reply.Add(new XElement("rid", record.Values[3]), new XElement("num_fields", table.Fields.Count), new XElement("update_id", record.UpdateId),
                        table.Fields.Select(f => new XElement("field", new XElement("fid", f.Id), new XElement("name", f.Label),
                            new XElement("type", TypeNames.ContainsKey(f.Type) ? TypeNames[f.Type] : f.Type), new XElement("value", ValueOf(record, f.Id)))));
                    break;
                case "API_ImportFromCSV":
                    table = TableOf(dbid);
                    int[] clist = (string)request.Element("clist") == null ? table.Fields.Where(f => f.Id > 5).Select(f => f.Id).ToArray() : Ids(table, (string)request.Element("clist"));
                    TextFieldParser parser = new TextFieldParser(new StringReader((string)request.Element("records_csv"))) { TextFieldType = FieldType.Delimited, HasFieldsEnclosedInQuotes = true };
                    parser.SetDelimiters(",");
                    if ((string)request.Element("skipfirst") == "1") parser.ReadFields();
                    int input = 0, added = 0, updated = 0;
                    int ridColumn = Array.IndexOf(clist, 3);
                    for (string[] row = parser.ReadFields(); row != null; row = parser.ReadFields(), input++)
                    {
                        record = ridColumn < 0 ? null : table.Records.FirstOrDefault(r => r.Values[3] == row[ridColumn]);
                        if (record == null) { record = AddRecord(table); added++; }
                        else { Touch(table, record); updated++; }
                        for (int column = 0; column < clist.Length && column < row.Length; column++)
                        {
                            SetValue(record, FieldOf(table, clist[column]), row[column]);
                        }
                    }
                    reply.Add(new XElement("num_recs_input", input), new XElement("num_recs_added", added), new XElement("num_recs_updated", updated));
                    break;
                case "API_ChangePermission":
                    table = TableOf(dbid);
                    string uname = (string)request.Element("uname");
                    if (!table.Permissions.ContainsKey(uname))
                    {
                        table.Permissions[uname] = new Dictionary<string, string> { { "view", "Any" }, { "modify", "Any" }, { "create", "true" }, { "delete", "true" }, { "saveviews", "true" }, { "admin", "false" } };
                    }
                    Dictionary<string, string> levels = table.Permissions[uname];
                    foreach (string level in levels.Keys.ToList())
                    {
                        levels[level] = (string)request.Element(level) ?? levels[level];
                    }
                    reply.Add(new XElement("username", uname), levels.Select(l => new XElement(l.Key, l.Value)));
                    break;
                case "API_GenAddRecordForm":
                    table = TableOf(dbid);
                    StringBuilder form = new StringBuilder("<html><body><form method=\"post\" action=\"" + table.Dbid + "?act=API_AddRecord\"><table>");
                    foreach (Field shown in table.Fields.Where(f => f.Id > 5))
                    {
                        XElement sent = request.Elements("field").FirstOrDefault(e => (int)e.Attribute("fid") == shown.Id);
                        form.Append("<tr><td>" + Html(shown.Label) + "</td><td><input type=\"text\" name=\"_fid_" + shown.Id + "\" value=\"" + Html(sent == null ? "" : sent.Value) + "\"></td></tr>");
                    }
                    return form.Append("</table><input type=\"submit\" value=\"Save\"></form></body></html>").ToString();
                case "API_GenResultsTable":
                    table = TableOf(dbid);
                    Field[] headings = Columns(table, request);
                    List<string[]> rows = Query(table, request).Select(r => headings.Select(f => ValueOf(r, f.Id)).ToArray()).ToList();
                    if ((string)request.Element("jsa") == "1")
                    {
                        return "var qdb_heading = new Array(" + string.Join(",", headings.Select(f => Js(f.Label))) + ");\n"
                            + "var qdb_data = new Array(" + string.Join(",", rows.Select(r => "new Array(" + string.Join(",", r.Select(Js)) + ")")) + ");\n";
                    }
                    string html = "<table><tr>" + string.Concat(headings.Select(f => "<th>" + Html(f.Label) + "</th>")) + "</tr>"
                        + string.Concat(rows.Select(r => "<tr>" + string.Concat(r.Select(v => "<td>" + Html(v) + "</td>")) + "</tr>")) + "</table>";
                    return (string)request.Element("jht") == "1" ? "document.write(" + Js(html) + ");\n" : html;
                case "API_GetRecordAsHTML":
                    table = TableOf(dbid);
                    record = RecordOf(table, (int)request.Element("rid"));
                    string page = "<table>" + string.Concat(table.Fields.Select(f => "<tr><td>" + Html(f.Label) + "</td><td>" + Html(ValueOf(record, f.Id)) + "</td></tr>")) + "</table>";
                    return (string)request.Element("jht") == "1" ? "document.write(" + Js(page) + ");\n" : page;
                default:
                    throw new ApiException(1, "Unknown action: " + action);
            }
            return null;
        }

        static string Html(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        static string Js(string text)
        {
            return HttpUtility.JavaScriptStringEncode(text, true);
        }

        static string NewDbid()
        {
            return "b" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        Table TableOf(string dbid)
        {
            Table table;
            if (!tables.TryGetValue(dbid, out table)) throw new ApiException(32, "No such database: " + dbid);
            table.Accessed = Now();
            return table;
        }

        static Field FieldOf(Table table, int fid)
        {
            Field field = table.Fields.FirstOrDefault(f => f.Id == fid);
            if (field == null) throw new ApiException(31, "No such field: " + fid);
            return field;
        }

        static Record RecordOf(Table table, int rid)
        {
            Record record = table.Records.FirstOrDefault(r => r.Values[3] == rid.ToString());
            if (record == null) throw new ApiException(30, "No such record: " + rid);
            return record;
        }

        static string ValueOf(Record record, int fid)
        {
            string value;
            return record.Values.TryGetValue(fid, out value) ? value : "";
        }

        static XElement FieldElement(Field field)
        {
            return new XElement("field", new XAttribute("id", field.Id), new XAttribute("field_type", field.Type),
                new XAttribute("base_type", BaseTypes.ContainsKey(field.Type) ? BaseTypes[field.Type] : "text"),
                field.Mode == null ? null : new XAttribute("mode", field.Mode), new XElement("label", field.Label),
                field.Properties.Select(p => new XElement(p.Key, p.Value)),
                field.Choices.Count == 0 ? null : new XElement("choices", field.Choices.Select(c => new XElement("choice", c))));
        }

        Record AddRecord(Table table)
        {
            Record record = new Record();
            record.Values[1] = Now().ToString();
            record.Values[3] = (table.NextRecordId++).ToString();
            record.Values[4] = username;
            table.Records.Add(record);
            Touch(table, record);
            return record;
        }

        /// <summary>
        /// Marks a record changed: its modification time, who changed it, and a new update id.
        /// </summary>
        void Touch(Table table, Record record)
        {
            record.Values[2] = Now().ToString();
            record.Values[5] = username;
            record.UpdateId = ++lastUpdateId;
            table.RecordModified = Now();
        }

        /// <summary>
        /// Stores a value as the text of its field's type; gives whether it changed. The built-in
        /// fields are kept by the server alone.
        /// </summary>
        static bool SetValue(Record record, Field field, string text)
        {
            if (field.Id <= 5) return false;
            if (text != "")
            {
                switch (field.Type)
                {
                    case "checkbox":
                        text = text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) ? "1" : "0";
                        break;
                    case "date":
                    case "timestamp":
                        long stamp;
                        text = long.TryParse(text, out stamp) ? text : ((long)(DateTime.SpecifyKind(DateTime.Parse(text, CultureInfo.InvariantCulture), DateTimeKind.Utc) - Epoch).TotalMilliseconds).ToString();
                        break;
                    case "timeofday":
                    case "duration":
                        text = text.Contains(":") ? (text.Split(':').Aggregate(0L, (total, part) => total * 60 + long.Parse(part)) * 1000).ToString() : text;
                        break;
                }
            }
            bool changed = ValueOf(record, field.Id) != text;
            record.Values[field.Id] = text;
            return changed;
        }

        static int[] Ids(Table table, string list)
        {
            return list.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(id => FieldOf(table, int.Parse(id)).Id).ToArray();
        }

        static Field[] Columns(Table table, XElement request)
        {
            string clist = (string)request.Element("clist");
            return clist == null ? table.Fields.ToArray() : Ids(table, clist).Select(id => FieldOf(table, id)).ToArray();
        }

        /// <summary>
        /// The records a query selects: query 1 or none, every record; else clauses joined by AND
        /// and OR, AND binding closer.
        /// </summary>
        static IEnumerable<Record> Select(Table table, string query)
        {
            if (string.IsNullOrEmpty(query) || query.Trim() == "1") return table.Records;
            Match match = QueryPattern.Match(query);
            if (!match.Success) throw new ApiException(33, "Invalid query: " + query);
            List<List<Func<Record, bool>>> alternatives = new List<List<Func<Record, bool>>> { new List<Func<Record, bool>>() };
            for (int i = 0; i < match.Groups[1].Captures.Count; i++)
            {
                int fid = FieldOf(table, int.Parse(match.Groups[1].Captures[i].Value)).Id;
                string comparison = match.Groups[2].Captures[i].Value;
                string value = match.Groups[3].Captures[i].Value;
                alternatives.Last().Add(r =>
                    comparison == "CT" ? ValueOf(r, fid).IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0
                    : string.Equals(ValueOf(r, fid), value, StringComparison.OrdinalIgnoreCase) == (comparison == "EX"));
                if (match.Groups[4].Captures[i].Value == "OR") alternatives.Add(new List<Func<Record, bool>>());
            }
            return table.Records.Where(r => alternatives.Any(clauses => clauses.All(clause => clause(r))));
        }

        /// <summary>
        /// Selects by the query (or qid), orders by slist, then skips and cuts by the options.
        /// </summary>
        static IEnumerable<Record> Query(Table table, XElement request)
        {
            // A qid is read here as query text, so only qid 1 works, selecting every record, and
            // any other qid is an invalid query; in the service a qid is the number of a saved
            // report.
            List<Record> records = Select(table, (string)request.Element("query") ?? (string)request.Element("qid")).ToList();
            string[] options = ((string)request.Element("options") ?? "").Split('.');
            int[] slist = Ids(table, (string)request.Element("slist") ?? "");
            int direction = options.Contains("sortorder-D") ? -1 : 1;
            records.Sort((a, b) =>
            {
                foreach (int fid in slist.Concat(new[] { 3 }))
                {
                    int order = Compare(ValueOf(a, fid), ValueOf(b, fid));
                    if (order != 0) return fid == 3 && !slist.Contains(3) ? order : direction * order;
                }
                return 0;
            });
            return records.Skip(Option(options, "skp-", 0)).Take(Option(options, "num-", int.MaxValue));
        }

        static int Option(string[] options, string prefix, int otherwise)
        {
            string option = options.FirstOrDefault(o => o.StartsWith(prefix));
            return option == null ? otherwise : int.Parse(option.Substring(prefix.Length));
        }

        static int Compare(string a, string b)
        {
            double x, y;
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                return x.CompareTo(y);
            }
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
