/*
 * Models each call of the service's XML API as a pair of classes: an ...Input whose public fields
 * become the elements of the qdbapi request body, and an ...Output that the qdbapi reply is read
 * back into, both through XmlSerializer apart from the two inputs that write their own XML with
 * ToXml. CommonApiInput supplies the ticket, the dbid that stays out of the body, and an action
 * taken from the class name, so renaming an input class changes the call it makes. Its helpers
 * turn id arrays, booleans and flag enums into the dotted, "1"-or-absent and dashed text the API
 * expects, returning null where a value should be left out, which XmlSerializer then omits. Every
 * output shares the error fields of CommonApiOutput, and Field, Record and TableStructured
 * describe the nested parts of schema and query replies.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// DoQueryInput lower-cases the member's name into fmt, so Structured is sent as "structured".
    /// </summary>
    public enum QueryOutputFormat { Structured }

    public enum FieldMode { Standard, Formula, Lookup }

    public enum PermissionLevel { None, Any, Own, Group }

    /// <summary>
    /// The service's field types: each member's name in lower case is the type sent to API_AddField.
    /// </summary>
    public enum FieldType { Text, Float, Checkbox, Date, Timestamp, TimeOfDay, Duration, Url, Email, File, UserID }

    /// <summary>
    /// Tokens of API_DoQuery's options element; '_' stands for the token's '-'.
    /// </summary>
    [Flags]
    public enum DoQueryOptions { sortorder_A = 1, sortorder_D = 2 }

    /// <summary>
    /// Tokens of API_GenResultsTable's options element; '_' stands for the token's '-'.
    /// </summary>
    [Flags]
    public enum GenResultTableOptions { sortorder_A = 1, sortorder_D = 2 }

    /// <summary>
    /// The parameters every request carries. The action and dbid travel in the URL, the rest in
    /// the qdbapi body.
    /// </summary>
    public abstract class CommonApiInput
    {
        /// <summary>
        /// Null for calls made across the account rather than on one table, such as FindDBByName,
        /// GrantedDBs and CreateDatabase, whose constructors pass null.
        /// </summary>
        [XmlIgnore]
        public string dbid;
        /// <summary>
        /// Sent as the body's first element, because XmlSerializer writes base-class fields before
        /// those of the subclass; a null ticket, as in AuthenticateInput, leaves the element out.
        /// </summary>
        public string ticket;

        /// <summary>
        /// Used by the parameterless constructors that XmlSerializer needs in each subclass; it
        /// leaves ticket and dbid null.
        /// </summary>
        protected CommonApiInput() { }

        protected CommonApiInput(string ticket, string dbid)
        {
            this.ticket = ticket;
            this.dbid = dbid;
        }

        /// <summary>
        /// The action is named after the request class: AddRecordInput sends API_AddRecord.
        /// </summary>
        [XmlIgnore]
        public string action
        {
            // Cuts the last five characters, the length of "Input", off the runtime type's name,
            // so every subclass must end in Input: FieldAddChoicesInput gives API_FieldAddChoices
            // and GetRecordAsHTMLInput gives API_GetRecordAsHTML.
            get { return "API_" + GetType().Name.Substring(0, GetType().Name.Length - "Input".Length); }
        }

        /// <summary>
        /// Joins field ids with dots, the list form of clist and slist: {6, 7, 12} gives "6.7.12".
        /// A null array gives null, so the element is left out; an empty array gives "", which is
        /// still sent as an empty element.
        /// </summary>
        protected static string JoinIds(int[] ids)
        {
            return ids == null ? null : string.Join(".", ids);
        }

        /// <summary>
        /// True gives "1"; false gives null, so XmlSerializer leaves the element out instead of
        /// sending a 0.
        /// </summary>
        protected static string Flag(bool value)
        {
            return value ? "1" : null;
        }

        protected static string JoinOptions(Enum options)
        {
            // Zero, meaning no options, gives null and no element. Otherwise Enum.ToString lists
            // the set flags separated by ", ", which become dots, and each '_' becomes '-':
            // sortorder_A | sortorder_D gives "sortorder-A.sortorder-D".
            return Convert.ToInt32(options) == 0 ? null : options.ToString().Replace(", ", ".").Replace('_', '-');
        }
    }

    /// <summary>
    /// Base of every ...Output class, so the error fields of any reply can be read through this one
    /// type; the subclasses add the qdbapi root and the call's own results.
    /// </summary>
    public class CommonApiOutput
    {
        public string action;
        public int errcode;
        public string errtext;
        public string errdetail;
    }

    /// <summary>
    /// Serialized as &lt;field name="..."&gt;value&lt;/field&gt;; AddRecordInput uses it to address
    /// fields by label rather than by number.
    /// </summary>
    public class FieldNameAndValue
    {
        [XmlAttribute]
        public string name;
        [XmlText]
        public string value;

        public FieldNameAndValue() { }

        public FieldNameAndValue(string name, Object value)
        {
            this.name = name;
            // The value is turned into the text sent to the service by
            // QuickBaseClient.ConvertDotNetObjectToQuickBaseString.
            this.value = QuickBaseClient.ConvertDotNetObjectToQuickBaseString(value);
        }
    }

    /// <summary>
    /// Like FieldNameAndValue but addresses the field by number, as &lt;field
    /// fid="7"&gt;value&lt;/field&gt;, for EditRecordInput and GenAddRecordFormInput.
    /// </summary>
    public class FidAndValue
    {
        [XmlAttribute]
        public int fid;
        [XmlText]
        public string value;

        public FidAndValue() { }

        public FidAndValue(int fid, Object value)
        {
            this.fid = fid;
            this.value = QuickBaseClient.ConvertDotNetObjectToQuickBaseString(value);
        }
    }

    /// <summary>
    /// SetFieldPropertiesInput.ToXml makes name an element name, so it must be a valid XML name
    /// there.
    /// </summary>
    public class NameValuePair
    {
        public string name;
        public string value;

        public NameValuePair() { }

        public NameValuePair(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }

    /// <summary>
    /// One field child of an API_GetRecordInfo reply, with fid, name, type and value read from its
    /// child elements.
    /// </summary>
    public class FieldData
    {
        public int fid;
        public string name;
        public string type;
        public string value;
        /// <summary>
        /// XmlIgnore keeps this out of deserialization, so it stays null after a reply is read.
        /// </summary>
        [XmlIgnore]
        public Object valueAsObject;
    }

    /// <summary>
    /// A field of a table: its attributes (id, field_type, base_type) and elements (label, ...).
    /// </summary>
    public class Field
    {
        /// <summary>
        /// With no attribute or element declared, XmlAnyAttribute and XmlAnyElement catch
        /// everything a field element holds, so the lookups below work for any attribute or child
        /// the reply carries.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] attributes;
        [XmlAnyElement]
        public XmlElement[] elements;

        /// <summary>
        /// Gives the value of the first attribute whose name matches exactly and case-sensitively,
        /// such as "id" or "field_type", or null when none does.
        /// </summary>
        public string GetAttributeValueByName(string name)
        {
            foreach (XmlAttribute xmlAttribute in attributes)
            {
                if (xmlAttribute.Name == name) return xmlAttribute.Value;
            }
            return null;
        }

        /// <summary>
        /// Gives the inner text of the first child element with that name, such as "label", or null
        /// when none has it; for a child with children of its own, their texts come joined
        /// together.
        /// </summary>
        public string GetElementValueByName(string name)
        {
            foreach (XmlElement xmlElement in elements)
            {
                if (xmlElement.Name == name) return xmlElement.InnerText;
            }
            return null;
        }
    }

    /// <summary>
    /// One &lt;f id="6"&gt;value&lt;/f&gt; of a record in a structured reply.
    /// </summary>
    public class FieldIDAndValue
    {
        [XmlAttribute]
        public int id;
        [XmlText]
        public string value;
    }

    public class Record
    {
        /// <summary>
        /// XmlElement("f") maps each f child straight to an array entry, with no wrapper element
        /// around them.
        /// </summary>
        [XmlElement("f")]
        public FieldIDAndValue[] fieldIDAndValues;
    }

    public class FieldCollection
    {
        [XmlElement("field")]
        public Field[] fields;
    }

    public class RecordCollection
    {
        [XmlElement("record")]
        public Record[] records;
    }

    /// <summary>
    /// A table as API_DoQuery and API_GetSchema give it.
    /// </summary>
    public class TableStructured : DatabaseInfo
    {
        public TableMetaData original;
        public VariableList variables;
        public ChildDatabaseIDList chdbids;
        /// <summary>
        /// The fields and records elements each wrap their items, which is why they map to the
        /// collection classes rather than directly to arrays.
        /// </summary>
        [XmlElement("fields")]
        public FieldCollection fieldCollection;
        [XmlElement("records")]
        public RecordCollection recordCollection;
    }

    public class DBInfoCollection
    {
        [XmlElement("dbinfo")]
        public DBInfo[] databases;
    }

    /// <summary>
    /// Every serialized input and output names its root qdbapi, the root of both requests and
    /// replies; without XmlRoot, XmlSerializer would use the class name.
    /// </summary>
    [XmlRoot("qdbapi")]
    public class AuthenticateInput : CommonApiInput
    {
        public string username;
        public string password;
        public AuthenticateInput() { }
        /// <summary>
        /// Goes through the base parameterless constructor, so ticket and dbid stay null and the
        /// body holds only username and password.
        /// </summary>
        public AuthenticateInput(string username, string password)
        {
            this.username = username;
            this.password = password;
        }
    }

    [XmlRoot("qdbapi")]
    public class AuthenticateOutput : CommonApiOutput
    {
        public string ticket;
        public string userid;
    }

    [XmlRoot("qdbapi")]
    public class SignOutInput : CommonApiInput { }

    [XmlRoot("qdbapi")]
    public class SignOutOutput : CommonApiOutput { }

    [XmlRoot("qdbapi")]
    public class FindDBByNameInput : CommonApiInput
    {
        public string dbname;
        public FindDBByNameInput() { }
        /// <summary>
        /// dbid is null because the database is looked up by its name rather than addressed.
        /// </summary>
        public FindDBByNameInput(string ticket, string dbname) : base(ticket, null) { this.dbname = dbname; }
    }

    [XmlRoot("qdbapi")]
    public class FindDBByNameOutput : CommonApiOutput
    {
        /// <summary>
        /// Each dbid child becomes an array entry, without a wrapper element.
        /// </summary>
        [XmlElement("dbid")]
        public string[] dbidlist;
    }

    [XmlRoot("qdbapi")]
    public class GrantedDBsInput : CommonApiInput
    {
        public GrantedDBsInput() { }
        public GrantedDBsInput(string ticket) : base(ticket, null) { }
    }

    [XmlRoot("qdbapi")]
    public class GrantedDBsOutput : CommonApiOutput
    {
        [XmlElement("databases")]
        public DBInfoCollection dbInfoCollection;
    }

    [XmlRoot("qdbapi")]
    public class CreateDatabaseInput : CommonApiInput
    {
        public string dbname;
        public string dbdesc;
        public CreateDatabaseInput() { }
        public CreateDatabaseInput(string ticket, string dbname, string dbdesc) : base(ticket, null)
        {
            this.dbname = dbname;
            this.dbdesc = dbdesc;
        }
    }

    [XmlRoot("qdbapi")]
    public class CreateDatabaseOutput : CommonApiOutput
    {
        public string dbid;
    }

    [XmlRoot("qdbapi")]
    public class DeleteDatabaseInput : CommonApiInput
    {
        public DeleteDatabaseInput() { }
        public DeleteDatabaseInput(string ticket, string dbid) : base(ticket, dbid) { }
    }

    [XmlRoot("qdbapi")]
    public class DeleteDatabaseOutput : CommonApiOutput { }

    [XmlRoot("qdbapi")]
    public class CloneDatabaseInput : CommonApiInput
    {
        public string newdbname;
        public string newdbdesc;
        public CloneDatabaseInput() { }
        public CloneDatabaseInput(string ticket, string dbid, string newdbname, string newdbdesc) : base(ticket, dbid)
        {
            this.newdbname = newdbname;
            this.newdbdesc = newdbdesc;
        }
    }

    [XmlRoot("qdbapi")]
    public class CloneDatabaseOutput : CommonApiOutput
    {
        public string newdbid;
    }

    [XmlRoot("qdbapi")]
    public class GetDBInfoInput : CommonApiInput
    {
        public GetDBInfoInput() { }
        public GetDBInfoInput(string ticket, string dbid) : base(ticket, dbid) { }
    }

    [XmlRoot("qdbapi")]
    public class GetDBInfoOutput : CommonApiOutput
    {
        public string dbname;
        public string lastRecModTime;
        public string lastModifiedTime;
        public string createdTime;
        public string lastAccessTime;
        /// <summary>
        /// numRecords and mgrID are ints, so their text in the reply must parse as integers or
        /// XmlSerializer fails to read the reply.
        /// </summary>
        public int numRecords;
        public int mgrID;
        public string mgrName;
    }

    [XmlRoot("qdbapi")]
    public class GetNumRecordsInput : CommonApiInput
    {
        public GetNumRecordsInput() { }
        public GetNumRecordsInput(string ticket, string dbid) : base(ticket, dbid) { }
    }

    [XmlRoot("qdbapi")]
    public class GetNumRecordsOutput : CommonApiOutput
    {
        public int num_records;
    }

    [XmlRoot("qdbapi")]
    public class GetSchemaInput : CommonApiInput
    {
        public GetSchemaInput() { }
        public GetSchemaInput(string ticket, string dbid) : base(ticket, dbid) { }
    }

    [XmlRoot("qdbapi")]
    public class GetSchemaOutput : CommonApiOutput
    {
        public TableStructured table;
    }

    [XmlRoot("qdbapi")]
    public class AddFieldInput : CommonApiInput
    {
        public string label;
        public string type;
        public string mode;
        public AddFieldInput() { }
        /// <summary>
        /// type is sent as given; FieldType names the expected values, lower-cased, so
        /// FieldType.TimeOfDay is passed as "timeofday". A null mode leaves the element out.
        /// </summary>
        public AddFieldInput(string ticket, string dbid, string label, string type, string mode) : base(ticket, dbid)
        {
            this.label = label;
            this.type = type;
            this.mode = mode;
        }
    }

    [XmlRoot("qdbapi")]
    public class AddFieldOutput : CommonApiOutput
    {
        public int fid;
        public string label;
    }

    [XmlRoot("qdbapi")]
    public class DeleteFieldInput : CommonApiInput
    {
        public int fid;
        public DeleteFieldInput() { }
        public DeleteFieldInput(string ticket, string dbid, int fid) : base(ticket, dbid) { this.fid = fid; }
    }

    [XmlRoot("qdbapi")]
    public class DeleteFieldOutput : CommonApiOutput { }

    /// <summary>
    /// A field and the choices to add to it or remove from it.
    /// </summary>
    public abstract class FieldChoicesInput : CommonApiInput
    {
        /// <summary>
        /// No XmlRoot here: the two concrete subclasses give it, and their class names give the two
        /// actions.
        /// </summary>
        public int fid;
        /// <summary>
        /// Each choice goes out as its own choice element after fid, with no wrapper element.
        /// </summary>
        [XmlElement("choice")]
        public string[] choices;

        protected FieldChoicesInput() { }

        protected FieldChoicesInput(string ticket, string dbid, int fid, string[] choices) : base(ticket, dbid)
        {
            this.fid = fid;
            this.choices = choices;
        }
    }

    [XmlRoot("qdbapi")]
    public class FieldAddChoicesInput : FieldChoicesInput
    {
        public FieldAddChoicesInput() { }
        public FieldAddChoicesInput(string ticket, string dbid, int fid, string[] choices) : base(ticket, dbid, fid, choices) { }
    }

    [XmlRoot("qdbapi")]
    public class FieldAddChoicesOutput : CommonApiOutput
    {
        public int fid;
        public string fname;
        public int numadded;
    }

    [XmlRoot("qdbapi")]
    public class FieldRemoveChoicesInput : FieldChoicesInput
    {
        public FieldRemoveChoicesInput() { }
        public FieldRemoveChoicesInput(string ticket, string dbid, int fid, string[] choices) : base(ticket, dbid, fid, choices) { }
    }

    [XmlRoot("qdbapi")]
    public class FieldRemoveChoicesOutput : CommonApiOutput
    {
        public int fid;
        public string fname;
        public int numremoved;
    }

    /// <summary>
    /// Builds its own XML: each property goes out as an element named after it.
    /// </summary>
    public class SetFieldPropertiesInput : CommonApiInput
    {
        public NameValuePair[] properties;
        public int fid;

        /// <summary>
        /// With no parameterless constructor, which XmlSerializer needs, and no XmlRoot, this
        /// request is written only by ToXml.
        /// </summary>
        public SetFieldPropertiesInput(string ticket, string dbid, NameValuePair[] properties, int fid) : base(ticket, dbid)
        {
            this.properties = properties;
            this.fid = fid;
        }

        public string ToXml()
        {
            // The body is ticket, then fid, then one element per property in array order: the pair
            // ("label", "Amount") adds <label>Amount</label>. A name that is not a valid XML name
            // makes XElement throw.
            XElement qdbapi = new XElement("qdbapi", new XElement("ticket", ticket), new XElement("fid", fid));
            foreach (NameValuePair property in properties)
            {
                qdbapi.Add(new XElement(property.name, property.value));
            }
            // XElement.ToString gives indented XML with no XML declaration.
            return qdbapi.ToString();
        }
    }

    [XmlRoot("qdbapi")]
    public class SetFieldPropertiesOutput : CommonApiOutput { }

    [XmlRoot("qdbapi")]
    public class AddRecordInput : CommonApiInput
    {
        /// <summary>
        /// Each field goes out as a field child named by label; a false ignoreError leaves that
        /// element out.
        /// </summary>
        [XmlElement("field")]
        public FieldNameAndValue[] fields;
        public string ignoreError;
        public AddRecordInput() { }
        public AddRecordInput(string ticket, string dbid, FieldNameAndValue[] fields, bool ignoreError) : base(ticket, dbid)
        {
            this.fields = fields;
            this.ignoreError = Flag(ignoreError);
        }
    }

    [XmlRoot("qdbapi")]
    public class AddRecordOutput : CommonApiOutput
    {
        public int rid;
        /// <summary>
        /// A long, like the update_id that EditRecordInput takes.
        /// </summary>
        public long update_id;
    }

    [XmlRoot("qdbapi")]
    public class EditRecordInput : CommonApiInput
    {
        public int rid;
        [XmlElement("field")]
        public FidAndValue[] fields;
        public string ignoreError;
        /// <summary>
        /// A string rather than a long so that it can be null and be left out of the body.
        /// </summary>
        public string update_id;
        public EditRecordInput() { }

        /// <summary>
        /// An update_id of 0 means none is known, and none is sent.
        /// </summary>
        public EditRecordInput(string ticket, string dbid, int rid, FidAndValue[] fields, bool ignoreError, long update_id) : base(ticket, dbid)
        {
            this.rid = rid;
            this.fields = fields;
            this.ignoreError = Flag(ignoreError);
            this.update_id = update_id == 0 ? null : update_id.ToString();
        }
    }

    [XmlRoot("qdbapi")]
    public class EditRecordOutput : CommonApiOutput
    {
        public int rid;
        public int num_fields_changed;
        public long update_id;
    }

    [XmlRoot("qdbapi")]
    public class DeleteRecordInput : CommonApiInput
    {
        public int rid;
        public DeleteRecordInput() { }
        public DeleteRecordInput(string ticket, string dbid, int rid) : base(ticket, dbid) { this.rid = rid; }
    }

    [XmlRoot("qdbapi")]
    public class DeleteRecordOutput : CommonApiOutput { }

    [XmlRoot("qdbapi")]
    public class ChangeRecordOwnerInput : CommonApiInput
    {
        public int rid;
        public string newowner;
        public ChangeRecordOwnerInput() { }
        public ChangeRecordOwnerInput(string ticket, string dbid, int rid, string newowner) : base(ticket, dbid)
        {
            this.rid = rid;
            this.newowner = newowner;
        }
    }

    [XmlRoot("qdbapi")]
    public class ChangeRecordOwnerOutput : CommonApiOutput { }

    [XmlRoot("qdbapi")]
    public class PurgeRecordsInput : CommonApiInput
    {
        public string query;
        public PurgeRecordsInput() { }
        public PurgeRecordsInput(string ticket, string dbid, string query) : base(ticket, dbid) { this.query = query; }
    }

    [XmlRoot("qdbapi")]
    public class PurgeRecordsOutput : CommonApiOutput
    {
        public int num_records_deleted;
    }

    [XmlRoot("qdbapi")]
    public class DoQueryInput : CommonApiInput
    {
        public string query;
        public string clist;
        public string slist;
        public string fmt;
        public string options;
        public DoQueryInput() { }
        /// <summary>
        /// clist and slist follow JoinIds, options follows JoinOptions, and fmt is the format's
        /// name in lower case, "structured".
        /// </summary>
        public DoQueryInput(string ticket, string dbid, string query, int[] clist, int[] slist, QueryOutputFormat format, DoQueryOptions options) : base(ticket, dbid)
        {
            this.query = query;
            this.clist = JoinIds(clist);
            this.slist = JoinIds(slist);
            this.fmt = format.ToString().ToLower();
            this.options = JoinOptions(options);
        }
    }

    [XmlRoot("qdbapi")]
    public class DoQueryOutputStructured : CommonApiOutput
    {
        [XmlElement("table")]
        public TableStructured tableStructured;
    }

    [XmlRoot("qdbapi")]
    public class GetRecordInfoInput : CommonApiInput
    {
        public int rid;
        public GetRecordInfoInput() { }
        public GetRecordInfoInput(string ticket, string dbid, int rid) : base(ticket, dbid) { this.rid = rid; }
    }

    [XmlRoot("qdbapi")]
    public class GetRecordInfoOutput : CommonApiOutput
    {
        public int rid;
        public int num_fields;
        public long update_id;
        /// <summary>
        /// XmlElement with a type makes each field child a FieldData entry of the untyped
        /// ArrayList, with no wrapper element; entries must be cast back to FieldData.
        /// </summary>
        [XmlElement("field", typeof(FieldData))]
        public ArrayList field_data_list;
    }

    /// <summary>
    /// Builds its own XML: the records go out in CDATA.
    /// </summary>
    public class ImportFromCSVInput : CommonApiInput
    {
        public string records_csv;
        public int[] clist;
        public bool skipfirst;

        /// <summary>
        /// With no parameterless constructor and no XmlRoot, this request is written only by ToXml.
        /// </summary>
        public ImportFromCSVInput(string ticket, string dbid, string records_csv, int[] clist, bool skipfirst) : base(ticket, dbid)
        {
            this.records_csv = records_csv;
            this.clist = clist;
            this.skipfirst = skipfirst;
        }

        public string ToXml()
        {
            // The CSV text goes in a CDATA section, so its commas, quotes, line breaks and angle
            // brackets are sent without escaping. XElement skips null content, so clist is sent
            // only when given, {6, 7} as <clist>6.7</clist>, and skipfirst appears as
            // <skipfirst>1</skipfirst> only when true.
            return new XElement("qdbapi",
                new XElement("ticket", ticket),
                new XElement("records_csv", new XCData(records_csv)),
                clist == null ? null : new XElement("clist", JoinIds(clist)),
                skipfirst ? new XElement("skipfirst", 1) : null).ToString();
        }
    }

    [XmlRoot("qdbapi")]
    public class ImportFromCSVOutput : CommonApiOutput
    {
        public int num_recs_input;
        public int num_recs_added;
        public int num_recs_updated;
    }

    [XmlRoot("qdbapi")]
    public class ChangePermissionInput : CommonApiInput
    {
        public string uname;
        public string view;
        public string modify;
        /// <summary>
        /// Unlike the flags of the other inputs, these booleans are plain bool, so XmlSerializer
        /// always sends them, as "true" or "false", rather than as "1" or not at all.
        /// </summary>
        public bool create;
        public bool delete;
        public bool saveviews;
        public bool admin;
        public ChangePermissionInput() { }
        public ChangePermissionInput(string ticket, string dbid, string uname, string view, string modify, bool create, bool delete, bool saveviews, bool admin) : base(ticket, dbid)
        {
            this.uname = uname;
            this.view = view;
            this.modify = modify;
            this.create = create;
            this.delete = delete;
            this.saveviews = saveviews;
            this.admin = admin;
        }
    }

    [XmlRoot("qdbapi")]
    public class ChangePermissionOutput : CommonApiOutput
    {
        public string username;
        public string view;
        public string modify;
        public bool create;
        public bool delete;
        public bool saveviews;
        public bool admin;
    }

    [XmlRoot("qdbapi")]
    public class GenAddRecordFormInput : CommonApiInput
    {
        [XmlElement("field")]
        public FidAndValue[] fields;
        public GenAddRecordFormInput() { }
        public GenAddRecordFormInput(string ticket, string dbid, FidAndValue[] fields) : base(ticket, dbid) { this.fields = fields; }
    }

    [XmlRoot("qdbapi")]
    public class GenResultsTableInput : CommonApiInput
    {
        public string query;
        public string clist;
        public string slist;
        public string jht;
        public string jsa;
        public string options;
        public GenResultsTableInput() { }
        /// <summary>
        /// jht and jsa follow Flag: sent as "1" when true and left out when false; options follows
        /// JoinOptions.
        /// </summary>
        public GenResultsTableInput(string ticket, string dbid, string query, int[] clist, int[] slist, bool jht, bool jsa, GenResultTableOptions options) : base(ticket, dbid)
        {
            this.query = query;
            this.clist = JoinIds(clist);
            this.slist = JoinIds(slist);
            this.jht = Flag(jht);
            this.jsa = Flag(jsa);
            this.options = JoinOptions(options);
        }
    }

    [XmlRoot("qdbapi")]
    public class GetRecordAsHTMLInput : CommonApiInput
    {
        public int rid;
        public string jht;
        public GetRecordAsHTMLInput() { }
        /// <summary>
        /// jht is sent as "1" when true and left out when false.
        /// </summary>
        public GetRecordAsHTMLInput(string ticket, string dbid, int rid, bool jht) : base(ticket, dbid)
        {
            this.rid = rid;
            this.jht = Flag(jht);
        }
    }
}
