/*
 * Runs the database-backed Commands jobs against a live PostgreSQL database. Before each test,
 * TestDatabase.Start rebuilds it from the schema script and then runs any SQL the test seeds. The
 * jobs covered are connecting, user-dependent settings, the bulk inserter, order-number ranges,
 * CMS incident rows and the licence-gated order calculation. Results are checked through return
 * codes, ServiceLocator registrations and direct queries.
 */
using System;
using System.Data;
using dorrono.Data;
using dorrono.MVVMHelper;
using Xunit;

namespace AutoCADInterface.Tests
{
    public class DatabaseJobsTests
    {
        [Fact]
        public void ConnectToDatabaseNeedsAllValuesOrTheSystemLogin()
        {
            Commands commands = TestDatabase.Start();
            // An empty password with login mode "0" is refused with 0 and leaves no ISQLConnect
            // registered; a database that does not exist throws and also registers nothing.
            Assert.Equal(0, commands.ConnectToDatabase(TestDatabase.Server, TestDatabase.Name, TestDatabase.User, "", "0"));
            Assert.False(ServiceLocator.Has<ISQLConnect>());
            Assert.ThrowsAny<Exception>(() => commands.ConnectToDatabase(TestDatabase.Server, "nosuchdb", TestDatabase.User, TestDatabase.Password, "0"));
            Assert.False(ServiceLocator.Has<ISQLConnect>());

            Assert.Equal(1, commands.ConnectToDatabase(TestDatabase.Server, TestDatabase.Name, TestDatabase.User, TestDatabase.Password, "0"));
            Assert.Equal(TestDatabase.User, ServiceLocator.Resolve<ISQLConnect>().SelectSystemUser());

            // Login mode "1" accepts an empty user and password over the socket path, and the
            // session user is then the operating-system account running the tests.
            Assert.Equal(1, commands.ConnectToDatabase(TestDatabase.Socket, TestDatabase.Name, "", "", "1"));
            Assert.Equal(Environment.UserName, ServiceLocator.Resolve<ISQLConnect>().SelectSystemUser());
        }

        [Fact]
        public void UserDependingSettingsComeFromTheUsersRowAndGroup()
        {
            // Principle 7 gets EM_PRICE 0, while the EM_CALC 0 row belongs to principle 8 and must
            // not reach this user's settings.
            Commands commands = TestDatabase.Start($"INSERT INTO USERS (NAME, RIGHTS, PRINCIPLE_ID, RANGE_ID) VALUES ('{TestDatabase.User}', 5, 7, 3);" +
                                                   "INSERT INTO USERSGROUPATTRIBUTE (PRINCIPLE_ID, ATTRIBUTE, ATTRIBUTEVALUE) VALUES (7, 'EM_PRICE', '0'), (8, 'EM_CALC', '0');");
            Assert.Equal(1, commands.CreateBulkInserter());
            // Trace: EM_PRICE is 0 from the group row and EM_CALC stays 1; rights 5, principle 7
            // and range 3 come from the USERS row. The settings are read back after
            // CreateBulkInserter.
            Assert.Equal("0|1|5|7|3", Host.Settings("GUI_EM_PRICE", "GUI_EM_CALC", "GUI_USER_RIGHTS", "GUI_USER_PRINCIPLE", "ORGANIZER_USE_RANGEID"));

            TestDatabase.Execute("DELETE FROM USERS;");
            Assert.Equal(1, commands.CreateBulkInserter());
            // With no row for the user, the settings fall back to EM_PRICE 1, rights 2 and
            // principle 0, and the range setting is empty.
            Assert.Equal("1|2|0|", Host.Settings("GUI_EM_PRICE", "GUI_USER_RIGHTS", "GUI_USER_PRINCIPLE", "ORGANIZER_USE_RANGEID"));
        }

        [Fact]
        public void BulkInserterCopiesTheRowsIntoTheTable()
        {
            // The table has one column for each SqlDbType used below, so each fill method is
            // checked against a real column type.
            Commands commands = TestDatabase.Start("DROP TABLE IF EXISTS BULKTEST; CREATE TABLE BULKTEST (S VARCHAR(20), I INT, D TIMESTAMP, B BOOLEAN, M NUMERIC(10,2), F DOUBLE PRECISION, G UUID);");
            // Before CreateBulkInserter there is no inserter, so building a table or starting a
            // row returns 0.
            Assert.Equal(0, commands.BulkInserterBuildDataTable());
            Assert.Equal(0, commands.BulkInserterDataTableNewRow());

            Assert.Equal(1, commands.CreateBulkInserter());
            Assert.Equal(1, commands.BulkInserterBuildDataTable());
            Assert.Equal(1, commands.BulkInserterDataTableAddColumn("S", (int)SqlDbType.NVarChar, 0, true));
            Assert.Equal(1, commands.BulkInserterDataTableAddColumn("I", (int)SqlDbType.Int, 0, true));
            Assert.Equal(1, commands.BulkInserterDataTableAddColumn("D", (int)SqlDbType.DateTime, 0, true));
            Assert.Equal(1, commands.BulkInserterDataTableAddColumn("B", (int)SqlDbType.Bit, 0, true));
            // The decimal column is the one given 2 as the third argument, alongside NUMERIC(10,2)
            // in the table.
            Assert.Equal(1, commands.BulkInserterDataTableAddColumn("M", (int)SqlDbType.Decimal, 2, true));
            Assert.Equal(1, commands.BulkInserterDataTableAddColumn("F", (int)SqlDbType.Float, 0, true));
            Assert.Equal(1, commands.BulkInserterDataTableAddColumn("G", (int)SqlDbType.UniqueIdentifier, 0, true));
            Guid guid = Guid.NewGuid();
            for (int i = 1; i <= 2; i++)
            {
                Assert.Equal(1, commands.BulkInserterDataTableNewRow());
                Assert.Equal(1, commands.BulkInserterDataTableFillRowColumnString("S", "row" + i));
                Assert.Equal(1, commands.BulkInserterDataTableFillRowColumnInt("I", i));
                Assert.Equal(1, commands.BulkInserterDataTableFillRowColumnDateTime("D", new DateTime(2026, 12, i)));
                Assert.Equal(1, commands.BulkInserterDataTableFillRowColumnBool("B", true));
                Assert.Equal(1, commands.BulkInserterDataTableFillRowColumnDecimal("M", 12.34m));
                Assert.Equal(1, commands.BulkInserterDataTableFillRowColumnDouble("F", 0.5));
                Assert.Equal(1, commands.BulkInserterDataTableFillRowColumnGuid("G", guid));
                Assert.Equal(1, commands.BulkInserterDataTableAddRow());
            }
            Assert.Equal(1, commands.BulkInserterDataTableFinish());
            // A missing target table gives 0, and the inserter still works afterwards: the next
            // call on BULKTEST returns 1.
            Assert.Equal(0, commands.BulkInserterBulkInsert("NOSUCHTABLE"));
            Assert.Equal(1, commands.BulkInserterBulkInsert("BULKTEST"));

            // The aggregate joins each row's columns with "|" and the rows with ",", ordered by I.
            // PostgreSQL prints the boolean as t, and D is cut to a date.
            Assert.Equal($"row1|1|2026-12-01|t|12.34|0.5|{guid},row2|2|2026-12-02|t|12.34|0.5|{guid}",
                TestDatabase.Scalar("SELECT string_agg(concat_ws('|', S, I, D::date, B, M, F, G), ',' ORDER BY I) FROM BULKTEST"));
        }

        [Fact]
        public void NextOrderIdCountsUpUntilTheRangeIsUsed()
        {
            // Range 1 runs from NEXTNUMBER 9 to LASTNUMBER 10, so it yields exactly two ids.
            Commands commands = TestDatabase.Start("INSERT INTO ORDERRANGE (ID, PREFIX, NEXTNUMBER, LASTNUMBER) VALUES (1, 'K-', 9, 10);");
            string orderId;

            // Trace: the first call gives K-9 and returns 3, and the second gives K-10 and returns
            // 4. The third call finds the range used up and returns -1 with an empty id, and so
            // does range 2, which has no row.
            Assert.Equal(3, commands.GetNextOrderIdFromRange(out orderId, "1"));
            Assert.Equal("K-9", orderId);
            Assert.Equal(4, commands.GetNextOrderIdFromRange(out orderId, "1"));
            Assert.Equal("K-10", orderId);
            Assert.Equal(-1, commands.GetNextOrderIdFromRange(out orderId, "1"));
            Assert.Equal(string.Empty, orderId);
            Assert.Equal(-1, commands.GetNextOrderIdFromRange(out orderId, "2"));
        }

        [Fact]
        public void CmsIncidentIsRecordedAndRemovedForItsOrder()
        {
            // The orders are PROADMIN rows of TYPE 173, and the USERS row supplies the
            // CALCPRINCIPLE that is stored with each incident.
            Commands commands = TestDatabase.Start("INSERT INTO PROADMIN (ID, NAME, TYPE) VALUES (10, 'O10', 173), (11, 'O11', 173), (12, 'O12', 173);"
                + $"INSERT INTO USERS (NAME, CALCPRINCIPLE) VALUES ('{TestDatabase.User}', 'P1');");

            Assert.Equal(1, commands.SaveCmsIncident("O10", 10));
            Assert.Equal(-1, commands.SaveCmsIncident("", 11));
            // Saving O10 a second time must not add a row, so only orders 10 and 12 remain, each
            // with principle P1.
            commands.SaveCmsIncident("O10", 10);
            commands.SaveCmsIncident("O12", 12);
            Assert.Equal("10 P1,12 P1", TestDatabase.Scalar("SELECT string_agg(ORDER_ID || ' ' || CALCPRINCIPLE, ',' ORDER BY ORDER_ID) FROM CMSINCIDENT"));

            // An empty order name is rejected with -1 and deletes nothing. The count comes back as
            // a long because PostgreSQL's count is bigint.
            Assert.Equal(-1, commands.DeleteCmsIncident("", 10));
            Assert.Equal(2L, TestDatabase.Scalar("SELECT count(*) FROM CMSINCIDENT"));
            Assert.Equal(1, commands.DeleteCmsIncident("O10", 10));
            Assert.Equal(1L, TestDatabase.Scalar("SELECT count(*) FROM CMSINCIDENT"));
        }

        [Fact]
        public void CalculateOrderStaysBehindTheLicence()
        {
            Commands commands = TestDatabase.Start("INSERT INTO PROADMIN (ID, NAME, TYPE, CMS_PROCESS) VALUES (10, 'O10', 173, 1);");

            // Even for an order marked CMS_PROCESS 1, the calculation returns -1 and writes no
            // incident, and the log names the missing calculation feature.
            Assert.Equal(-1, commands.CalculateOrder("O10", 10));
            Assert.Equal(0L, TestDatabase.Scalar("SELECT count(*) FROM CMSINCIDENT"));
            Assert.Contains("HardlockFeatureId.FID_KALKULATION not present!", System.IO.File.ReadAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ElementManager.log")));
        }
    }
}
