/*
 * Exercises QuickBaseClient's database, field, record, query, import, permission and HTML calls
 * against a fresh StandIn for each test instance. The constructor signs in through
 * standIn.Client(), and each test builds its own table through NewTable. The Guid in each table
 * name keeps FindDBByName lookups from matching another test's table. Failed calls surface as
 * QuickBaseException, and ErrorCode returns its errcode so tests can assert the exact numeric code
 * the server answered with. The culture test restores the thread's culture in a finally block even
 * when an assertion fails.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using Intuit.Applications.TourPresenter;
using Xunit;

namespace TourPresenter.Tests
{
    /// <summary>
    /// QuickBaseClient's calls against the stand-in server.
    /// </summary>
    public class QuickBaseClientTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();
        private readonly QuickBaseClient client;

        public QuickBaseClientTests()
        {
            client = standIn.Client();
        }

        public void Dispose()
        {
            standIn.Dispose();
        }

        /// <summary>
        /// Takes label and type pairs, stepping two at a time; in the tests below the added fields
        /// get ids from 6 upward, so the first pair is field 6 and the second is field 7.
        /// </summary>
        private string NewTable(params string[] labelsAndTypes)
        {
            string dbid = client.CreateDatabase("Table " + Guid.NewGuid(), "for a test");
            for (int i = 0; i < labelsAndTypes.Length; i += 2)
            {
                string label = labelsAndTypes[i];
                // AddField takes the label by ref, so a local copy keeps the caller's array
                // untouched.
                client.AddField(dbid, ref label, labelsAndTypes[i + 1]);
            }
            return dbid;
        }

        private Field SchemaField(string dbid, int fid)
        {
            // The id attribute is compared as a string; SingleOrDefault gives null once the field
            // is gone, which the delete test relies on.
            return client.GetSchema(dbid).table.fieldCollection.fields.SingleOrDefault(f => f.GetAttributeValueByName("id") == fid.ToString());
        }

        private static int ErrorCode(Action call)
        {
            // Assert.Throws requires exactly QuickBaseException, not a subclass.
            return Assert.Throws<QuickBaseException>(call).errcode;
        }

        [Fact]
        public void SignInKeepsTicketAndSignOutClearsIt()
        {
            Assert.NotNull(client.Ticket);
            Assert.Equal("1", client.UserID);
            // A wrong password fails with code 20 at construction, because the client signs in
            // inside its constructor.
            Assert.Equal(20, ErrorCode(() => new QuickBaseClient(StandIn.Username, "wrong", standIn.Url)));
            client.SignOut();
            Assert.Null(client.Ticket);
            // Once signed out, a later call fails with code 4.
            Assert.Equal(4, ErrorCode(() => client.GrantedDBs()));
        }

        [Fact]
        public void DatabasesAreCreatedClonedFoundAndDeleted()
        {
            string dbid = NewTable("Name", "text");
            string name = client.GetSchema(dbid).table.name;
            // This record is added so that the clone's zero record count shows CloneDatabase
            // copies the structure without the records.
            client.AddRecord(dbid, new SortedList { { "Name", "kept out of the clone" } });
            string clone = client.CloneDatabase(dbid, "Clone", "its copy");

            // FindDBByName returns an array of ids, or null when no table has that name.
            Assert.Equal(new[] { dbid }, client.FindDBByName(name));
            Assert.Null(client.FindDBByName("no such name"));
            Assert.Equal(0, client.GetNumRecords(clone));
            Assert.Equal("Name", SchemaField(clone, 6).GetElementValueByName("label"));
            Assert.Contains(client.GrantedDBs(), db => db.dbid == clone && db.dbname == "Clone");

            client.DeleteDatabase(dbid);
            Assert.Null(client.FindDBByName(name));
            // A deleted table answers with code 32.
            Assert.Equal(32, ErrorCode(() => client.GetNumRecords(dbid)));
        }

        [Fact]
        public void FieldsAreAddedChangedAndDeleted()
        {
            string dbid = NewTable("Notes", "text");
            string label = "Done";
            int done = client.AddField(dbid, ref label, FieldType.Checkbox, FieldMode.Formula);
            Assert.Equal("checkbox", SchemaField(dbid, done).GetAttributeValueByName("field_type"));
            // The Formula mode is expected to read back as mode "virtual" in the schema.
            Assert.Equal("virtual", SchemaField(dbid, done).GetAttributeValueByName("mode"));

            int fid = 6;
            string fname;
            int count;
            client.FieldAddChoices(dbid, ref fid, new[] { "a", "b" }, out fname, out count);
            Assert.Equal(2, count);
            // Only new choices are counted: adding a and b gives 2, then adding b and c gives 1
            // because b already exists.
            client.FieldAddChoices(dbid, ref fid, new[] { "b", "c" }, out fname, out count);
            Assert.Equal(1, count);
            // Removing a and the absent x counts 1; fname returns the field's label, still Notes
            // before the rename below.
            client.FieldRemoveChoices(dbid, ref fid, new[] { "a", "x" }, out fname, out count);
            Assert.Equal(1, count);
            Assert.Equal("Notes", fname);

            client.SetFieldProperties(dbid, new[] { new NameValuePair("label", "Remarks"), new NameValuePair("required", "1") }, 6);
            Assert.Equal("Remarks", SchemaField(dbid, 6).GetElementValueByName("label"));
            Assert.Equal("1", SchemaField(dbid, 6).GetElementValueByName("required"));
            // After the removal the remaining choices b and c read back joined with nothing
            // between them.
            Assert.Equal("bc", SchemaField(dbid, 6).GetElementValueByName("choices"));

            client.DeleteField(dbid, done);
            Assert.Null(SchemaField(dbid, done));
            // Deleting the same field again fails with 31, the same code an unknown field label
            // gets further down.
            Assert.Equal(31, ErrorCode(() => client.DeleteField(dbid, done)));
        }

        [Fact]
        public void RecordsAreAddedEditedOwnedDeletedAndPurged()
        {
            string dbid = NewTable("Name", "text", "Count", "float");
            int rid = client.AddRecord(dbid, new SortedList { { "Name", "first" }, { "Count", 2 } });
            // Zero is accepted on the first edit, and each edit writes the record's new update id
            // back through the ref.
            long update_id = 0;
            int changed;
            client.EditRecord(dbid, rid, new SortedList { { 6, "second" }, { 7, 2 } }, false, ref update_id, out changed);
            // Only field 6 actually changed, because field 7 already held 2, so one field counts
            // as changed.
            Assert.Equal(1, changed);
            long stale = update_id;
            client.EditRecord(dbid, rid, new SortedList { { 7, 3 } }, false, ref update_id, out changed);
            Assert.NotEqual(stale, update_id);
            // An edit that passes the earlier update id is refused with code 60.
            Assert.Equal(60, ErrorCode(() => client.EditRecord(dbid, rid, new SortedList { { 6, "third" } }, false, ref stale, out changed)));

            client.ChangeRecordOwner(dbid, rid, "other@example.com");
            FieldData[] data;
            client.GetRecordInfo(dbid, rid, out data);
            // Field 4 holds the owner that ChangeRecordOwner set.
            Assert.Equal("other@example.com", data.Single(d => d.fid == 4).value);
            Assert.Equal("second", data.Single(d => d.fid == 6).value);

            int gone = client.AddRecord(dbid, new SortedList { { "Name", "gone" } });
            client.DeleteRecord(dbid, gone);
            // Deleting an already deleted record fails with code 30.
            Assert.Equal(30, ErrorCode(() => client.DeleteRecord(dbid, gone)));
            client.AddRecord(dbid, new SortedList { { "Name", "purge me" } });
            client.AddRecord(dbid, new SortedList { { "Name", "purge me too" } });
            // The upper-case PURGE matches both lower-case names, so the contains test is expected
            // to ignore case; the record named second stays, leaving one.
            Assert.Equal(2, client.PurgeRecords(dbid, "{6.CT.'PURGE'}"));
            Assert.Equal(1, client.GetNumRecords(dbid));
            Assert.Equal(31, ErrorCode(() => client.AddRecord(dbid, new SortedList { { "Nothing", "x" } })));
        }

        [Fact]
        public void QueriesAndRecordInfoGiveTypedValues()
        {
            // A non-US culture must change neither the values sent nor the values read.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as decimal separator and a period for grouping, so 12345678.25
            // written or parsed with the current culture would come out different.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                QueriesAndRecordInfoGiveTypedValuesInCulture();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        private void QueriesAndRecordInfoGiveTypedValuesInCulture()
        {
            // The fields become 6 Name, 7 Amount, 8 Paid, 9 Due and 10 Length.
            string dbid = NewTable("Name", "text", "Amount", "float", "Paid", "checkbox", "Due", "date", "Length", "duration");
            DateTime due = new DateTime(2026, 12, 5);
            TimeSpan length = new TimeSpan(1, 1, 30, 0);
            int rid = client.AddRecord(dbid, new SortedList { { "Name", "a" }, { "Amount", 12345678.25 }, { "Paid", true }, { "Due", due }, { "Length", length } });
            client.AddRecord(dbid, new SortedList { { "Name", "b" } });
            client.AddRecord(dbid, new SortedList { { "Name", "c" } });

            DataTable table;
            SortedList[] records;
            SortedList fieldIDs;
            // The query excludes name b, asks for fields 3, 6 and 9 and sorts descending on field
            // 6, so rows come c then a, and the column types follow the fields: record id int,
            // text string, date DateTime.
            client.DoQuery(dbid, "{6.XEX.'b'}", new[] { 3, 6, 9 }, new[] { 6 }, DoQueryOptions.sortorder_D, out table, out records, out fieldIDs);
            Assert.Equal(new[] { typeof(int), typeof(string), typeof(DateTime) }, table.Columns.Cast<DataColumn>().Select(c => c.DataType));
            Assert.Equal(new[] { "c", "a" }, table.Rows.Cast<DataRow>().Select(r => r["Name"]));
            // records[1] is record a, the only one given a due date.
            Assert.Equal(due, records[1]["Due"]);
            Assert.Equal(9, fieldIDs["Due"]);

            // The table returned here is keyed on record id, which is what lets Rows.Find look
            // rows up by rid.
            client.DoQuery(dbid, 1, out table);
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal(true, table.Rows.Find(rid)["Paid"]);
            Assert.Equal(length, table.Rows.Find(rid)["Length"]);
            // The same comparison without quotes around the value fails with code 33.
            Assert.Equal(33, ErrorCode(() => client.DoQuery(dbid, "{6.EX.a}", out table)));

            FieldData[] data;
            client.GetRecordInfo(dbid, rid, out data);
            // valueAsObject is expected to give the typed double and DateTime, not their text.
            Assert.Equal(12345678.25, data.Single(d => d.fid == 7).valueAsObject);
            Assert.Equal(due, data.Single(d => d.fid == 9).valueAsObject);

            DateTime lastRecModTime, lastModifiedTime, createdTime, lastAccessTime;
            int numRecords, mgrID;
            string mgrName;
            client.GetDBInfo(dbid, out lastRecModTime, out lastModifiedTime, out createdTime, out lastAccessTime, out numRecords, out mgrID, out mgrName);
            // Creation time is compared in UTC, within five minutes either way.
            Assert.InRange(createdTime, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            Assert.Equal(3, numRecords);
            Assert.Equal(StandIn.Username, mgrName);
            Assert.Equal(3, client.GetNumRecords(dbid));
            // The schema's table_id metadata is expected to equal the dbid.
            Assert.Equal(dbid, client.GetSchema(dbid).table.original.GetMetaDataElementValueByName("table_id"));
        }

        [Fact]
        public void ImportFromCsvAddsAndUpdatesRows()
        {
            string dbid = NewTable("Name", "text", "Amount", "float");
            int added, input, updated;
            // The true flag skips the header line, and the quoted value keeps its comma, giving 2
            // added, 2 input and 0 updated.
            client.ImportFromCSV(dbid, "Name,Amount\na,1\n\"b, with a comma\",2\n", new[] { 6, 7 }, true, out added, out input, out updated);
            Assert.Equal(new[] { 2, 2, 0 }, new[] { added, input, updated });
            // Mapping the first column to field 3, the record id, turns the row into an update of
            // record 1: 0 added, 1 input, 1 updated.
            client.ImportFromCSV(dbid, "1,renamed\n", new[] { 3, 6 }, false, out added, out input, out updated);
            Assert.Equal(new[] { 0, 1, 1 }, new[] { added, input, updated });

            DataTable table;
            client.DoQuery(dbid, 1, out table);
            Assert.Equal(new[] { "renamed", "b, with a comma" }, table.Rows.Cast<DataRow>().Select(r => r["Name"]));
        }

        [Fact]
        public void ChangePermissionKeepsLevels()
        {
            string uname = "friend@example.com";
            PermissionLevel view = PermissionLevel.Own, modify = PermissionLevel.None;
            bool create = false, delete = false, saveviews = true, admin = false;
            // The first call sets the user's levels; the second changes only view, and the refs
            // are expected back with every other level as first set.
            client.ChangePermission("bmetrics", ref uname, ref view, ref modify, ref create, ref delete, ref saveviews, ref admin);
            view = PermissionLevel.Group;
            client.ChangePermission("bmetrics", ref uname, ref view, ref modify, ref create, ref delete, ref saveviews, ref admin);
            Assert.Equal(new object[] { "friend@example.com", PermissionLevel.Group, PermissionLevel.None, false, false, true, false },
                new object[] { uname, view, modify, create, delete, saveviews, admin });
        }

        [Fact]
        public void HtmlCallsRenderTheirRecords()
        {
            string dbid = NewTable("Name", "text");
            int rid = client.AddRecord(dbid, new SortedList { { "Name", "a" } });
            client.AddRecord(dbid, new SortedList { { "Name", "b" } });

            // The pre-filled value is expected HTML-escaped in the _fid_6 input.
            Assert.Contains("name=\"_fid_6\" value=\"pre &lt;filled&gt;\"", client.GenAddRecordForm(dbid, new[] { new FidAndValue(6, "pre <filled>") }));
            string html = client.GenResultsTable(dbid, "{6.EX.'a'}");
            Assert.Contains("<td>a</td>", html);
            Assert.DoesNotContain("<td>b</td>", html);
            Assert.StartsWith("document.write(\"\\u003ctable\\u003e\\u003ctr\\u003e\\u003cth\\u003eName", client.GenResultsTable(dbid, "", new[] { 6 }, null, true, false, 0));
            // Passing query id 1 as a string with the array flag yields the rows as JavaScript
            // arrays, one of them holding b.
            Assert.Contains("new Array(\"b\")", client.GenResultsTable(dbid, 1.ToString(), new[] { 6 }, new[] { 6 }, false, true, GenResultTableOptions.sortorder_D));
            // A single record renders as label and value cells side by side.
            Assert.Contains("<td>Name</td><td>a</td>", client.GetRecordAsHTML(dbid, rid, false));
        }
    }
}
