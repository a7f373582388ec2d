/*
 * Runs xUnit tests of AdminDAL against a live PostgreSQL database. xUnit builds a new instance for
 * each test, so the constructor points the helper back at the admin database and empties the
 * tables before every test. Each test seeds rows with raw SQL through Sql, calls one AdminDAL
 * method, then reads the tables back to check what was written.
 */
using LanteRia.Model;
using LanteRia.Pgsql.DAL.Admin;
using MimeNia.DBHelper;
using Npgsql;
using Xunit;

// Against the database of db/start.sh. The tests share it and the helper's static connection string: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AdminDALTests
{
    const string Admin = "Server=127.0.0.1;Port=5432;User ID=appowner;Password=PASSWORD_PLACEHOLDER;Database=mimenia;";
    readonly AdminDAL dal = new AdminDAL();

    public AdminDALTests()
    {
        // This reset is needed because the CreateAccount test leaves the helper on a per-account
        // database; without it, later tests would run against that database.
        DbHelperPgsql.ChangeConnectionString(Admin);
        // The account table is not emptied, so the CreateAccount test works out the next number
        // instead of assuming 1.
        Sql("truncate accountstandard, enterprisetype, userinfo, base_clerk, mnutree, userright");
    }

    /// <summary>
    /// Uses its own connection, independent of the helper, and binds values by position to $1, $2
    /// and so on. It returns every row as an object array, or an empty list for statements that
    /// return no rows.
    /// </summary>
    static List<object[]> Sql(string sql, params object[] values)
    {
        using var connection = new NpgsqlConnection(Admin);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        foreach (object value in values) command.Parameters.Add(new NpgsqlParameter { Value = value });
        using var reader = command.ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>
    /// With no id, CreateAccount assigns the key. The apostrophe and ampersand in the name make the
    /// round-trip assertion show that such characters are stored unchanged.
    /// </summary>
    static AccountModel Account(string id = null) => new AccountModel { ID = id, Name = "O'Neil & Co", TaxID = "T1", Address = "A1",
        Telphone = "555", Bank = "B1", Start = "2026-01-02", Standard = "S1", EnterpriseID = "E1", Manager = "M1" };

    [Fact]
    public void CreateAccount_AddsNextNumberedAccountAndItsDatabaseWithBriefThenGoesBackToTheAdminDatabase()
    {
        // The next number is max(no) + 1, or 1 on an empty table; with an existing maximum of 7
        // the new account is 8 and its database is mimenia_8.
        int no = (int)Sql("select coalesce(max(no),0) + 1 from account")[0][0];
        dal.CreateAccount(Account(), new ServerModel());
        var row = Sql("select name, datestart::text, deleted from account where no = $1", no).Single();
        Assert.Equal(new object[] { "O'Neil & Co", "2026-01-02", false }, row);
        // After CreateAccount, the helper must be connected to the admin database again.
        Assert.Equal("mimenia", DbHelperPgsql.ExecuteScalar("select current_database()", System.Data.CommandType.Text));
        DbHelperPgsql.ChangeConnectionString(Admin.Replace("=mimenia;", "=mimenia_" + no + ";"));
        // to_regclass returns null when no table brief exists, so getting "brief" back proves the
        // table was created in the new database.
        Assert.Equal("brief", DbHelperPgsql.ExecuteScalar("select to_regclass('brief')::text", System.Data.CommandType.Text));
    }

    [Fact]
    public void UpdateAccount_RewritesFieldsAndDeletedFlag()
    {
        string id = Guid.NewGuid().ToString();
        Sql("insert into account(id, name, datestart, deleted) values ($1, 'old', '2000-01-01', false)", id);
        AccountModel account = Account(id);
        account.IsDeleted = true;
        dal.UpdateAccount(account, new ServerModel());
        // Bank lands in bankno and Start in datestart; IsDeleted is written to deleted, not
        // ignored.
        Assert.Equal(new object[] { "O'Neil & Co", "T1", "A1", "555", "B1", "2026-01-02", "S1", "E1", "M1", true },
            Sql("select name, taxid, address, telphone, bankno, datestart::text, standard, enterpriseid, manager, deleted from account where id = $1", id).Single());
    }

    [Fact]
    public void GetAccountStandard_ListsValidOnesNotDeleted()
    {
        // The columns are id, name, valid and deleted, so only S1 is both valid and not deleted.
        Sql("insert into accountstandard values ('S1', 'kept', true, false), ('S2', 'invalid', false, false), ('S3', 'deleted', true, true)");
        var standard = dal.GetAccountStandard().Single();
        Assert.Equal(("S1", "kept", true), (standard.ID, standard.Name, standard.Valid));
    }

    [Fact]
    public void GetEnterpriseType_ListsAllRows()
    {
        Sql("insert into enterprisetype values ('E1', 'one'), ('E2', 'two')");
        // Sorted because the method's row order is not part of what is checked.
        Assert.Equal(new[] { "E1 one", "E2 two" }, dal.GetEnterpriseType().Select(t => t.ID + " " + t.Name).OrderBy(t => t));
    }

    [Fact]
    public void CreateUser_NumbersUsersAndAddsTheirClerk()
    {
        dal.CreateUser(new UserModel { UserID = "ann", UserName = "Ann", Password = "pw", isValid = true });
        dal.CreateUser(new UserModel { UserID = "bob", UserName = "Bob", Password = "pw2" });
        // IDs are "U" plus a five-digit running number, and bob's unset isValid is stored as
        // false.
        Assert.Equal(new object[] { "U00001", "ann", "Ann", "pw", true, false, "U00002", "bob", "Bob", "pw2", false, false },
            Sql("select id, userid, name, password, valid, deleted from userinfo order by id").SelectMany(r => r));
        Assert.Equal(new object[] { "U00001", "Ann", "U00002", "Bob" }, Sql("select id, name from base_clerk order by id").SelectMany(r => r));
    }

    [Fact]
    public void CreateUser_WritesNeitherRowWhenTheClerkFails()
    {
        Sql("insert into base_clerk(id) values ('U00001')");
        // The pre-existing clerk U00001 makes the clerk insert fail for the first generated ID;
        // the empty userinfo then shows the user row is not kept either.
        Assert.ThrowsAny<PostgresException>(() => dal.CreateUser(new UserModel { UserID = "ann", UserName = "Ann" }));
        Assert.Empty(Sql("select id from userinfo"));
    }

    [Fact]
    public void UpdateUser_RewritesTheUser()
    {
        Sql("insert into userinfo values ('U00001', 'ann', 'Ann', 'pw', true, false)");
        // isValid is left unset here, so the stored true becomes false: every field is
        // overwritten, not only those given.
        dal.UpdateUser(new UserModel { ID = "U00001", UserID = "bob", UserName = "Bob", Password = "pw2", isDeleted = true });
        Assert.Equal(new object[] { "bob", "Bob", "pw2", false, true }, Sql("select userid, name, password, valid, deleted from userinfo").Single());
    }

    [Fact]
    public void DeleteUser_MarksTheUserDeletedAndKeepsTheRow()
    {
        Sql("insert into userinfo values ('U00001', 'ann', 'Ann', 'pw', true, false)");
        dal.DeleteUser("U00001");
        Assert.Equal(true, Sql("select deleted from userinfo where id = 'U00001'").Single()[0]);
        // The row stays, flagged as deleted, but GetAllUsers no longer returns it.
        Assert.Empty(dal.GetAllUsers());
    }

    [Fact]
    public void GetAllUsers_ListsUsersNotDeleted()
    {
        // ann is invalid yet listed, while bob is valid but deleted and left out: only the deleted
        // flag filters users.
        Sql("insert into userinfo values ('U00001', 'ann', 'Ann', 'pw', false, false), ('U00002', 'bob', 'Bob', 'pw', true, true)");
        var user = dal.GetAllUsers().Single();
        Assert.Equal(("U00001", "ann", "Ann", false), (user.ID, user.UserID, user.UserName, user.isValid));
    }

    [Fact]
    public void GetAllRightsByParentID_GivesEachMenuUnderTheParentWithTheUsersRight()
    {
        Sql("insert into mnutree values ('M1', 'one', 'P'), ('M2', 'two', 'P'), ('M3', 'three', 'Q')");
        Sql("insert into userright values ('U00001', 'M1', true), ('U00002', 'M2', true)");
        // M3 is under another parent and is left out; M2 appears with False because its right
        // belongs to another user.
        Assert.Equal(new[] { "M1 one P True", "M2 two P False" },
            dal.GetAllRightsByParentID("U00001", "P").Select(r => $"{r.menuID} {r.menuName} {r.parentID} {r.Valid}").OrderBy(r => r));
    }

    [Fact]
    public void SaveRight_ReplacesTheUsersRightsAndAnEmptyListClearsThem()
    {
        Sql("insert into userright values ('U00001', 'M1', true), ('U00002', 'M1', true)");
        dal.SaveRight("U00001", new List<RightModel> { new RightModel { menuID = "M2", Valid = true }, new RightModel { menuID = "M3" } });
        // U00002's row survives, and M3, whose Valid was left unset, is stored as false.
        Assert.Equal(new object[] { "U00001", "M2", true, "U00001", "M3", false, "U00002", "M1", true },
            Sql("select userid, id, valid from userright order by userid, id").SelectMany(r => r));
        // An empty list removes every right of U00001.
        dal.SaveRight("U00001", new List<RightModel>());
        Assert.Equal(new object[] { "U00002" }, Sql("select userid from userright").SelectMany(r => r));
    }
}
