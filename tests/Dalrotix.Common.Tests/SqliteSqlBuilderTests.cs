/*
 * Runs the SQL text produced by SqliteSqlBuilder against an in-memory SQLite database, so each
 * generated CREATE, INSERT, REPLACE, UPDATE and SELECT is proved by executing it rather than by
 * string checks alone. CrawlRecord covers the column types the builder must map, plus two
 * properties it must leave out, and UrlRow serves the table without auto-increment. The
 * constructor opens a fresh connection and calls SqliteSqlBuilder.Clear before every test, and
 * Dispose closes the connection, so no table carries over between tests. Execute binds an object's
 * properties as named parameters and returns a scalar, while Rows reads every row as raw values.
 */
using System.Reflection;
using Dalrotix.Common.Configuration;
using Dalrotix.Common.Data;
using Microsoft.Data.Sqlite;

namespace Dalrotix.Common.Tests;

/// <summary>
/// Each property maps to one column in declaration order. Note and Legacy carry attributes that
/// must keep them out of every generated statement.
/// </summary>
public class CrawlRecord
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int Count { get; set; }
    public long Size { get; set; }
    public double Score { get; set; }
    public decimal Price { get; set; }
    public bool Active { get; set; }
    public DateTime Created { get; set; }
    public CrawlerType Kind { get; set; }
    public int? Depth { get; set; }
    [MigrationIgnore] public string Note { get; set; }
    [Obsolete] public string Legacy { get; set; }
}

public class UrlRow
{
    public long Id { get; set; }
    public string Url { get; set; }
}

public class SqliteSqlBuilderTests : IDisposable
{
    /// <summary>
    /// A :memory: database exists only while this connection is open, so every test starts with an
    /// empty schema.
    /// </summary>
    private readonly SqliteConnection _connection = new("Data Source=:memory:");

    public SqliteSqlBuilderTests()
    {
        _connection.Open();
        SqliteSqlBuilder.Clear();
    }

    public void Dispose() => _connection.Dispose();

    private object Execute(string sql, object parameters = null)
    {
        using var command = _connection.CreateCommand();
        command.CommandText = sql;
        foreach (var property in parameters?.GetType().GetProperties() ?? [])
        {
            var value = property.GetValue(parameters);
            command.Parameters.AddWithValue("@" + property.Name, value is Enum e ? Convert.ToInt64(e) : value ?? DBNull.Value);
        }

        return command.ExecuteScalar();
    }

    /// <summary>
    /// GetValues fills one array per row with the provider's raw values, so INTEGER columns come
    /// back as long and text as string, which the assertions compare against.
    /// </summary>
    private List<object[]> Rows(string sql)
    {
        using var command = _connection.CreateCommand();
        command.CommandText = sql;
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
    /// Every record shares the same field values apart from Name and Count. Size lies beyond the
    /// Int32 range to check that long columns keep all 64 bits.
    /// </summary>
    private static CrawlRecord Record(string name, int count) => new()
    {
        Name = name, Count = count, Size = 5_000_000_000, Score = 0.5, Price = 1.25m, Active = true,
        Created = new DateTime(2026, 12, 18, 9, 30, 0), Kind = CrawlerType.Bot, Depth = 3,
    };

    [Fact]
    public void Built_sql_creates_inserts_updates_and_selects_on_sqlite()
    {
        Execute(SqliteSqlBuilder.CreateTable<CrawlRecord>());
        var columns = Rows("PRAGMA table_info('CrawlRecord')").Select(r => (string)r[1]).ToArray();
        // Id comes first, and the ignored and obsolete properties are absent from the table.
        Assert.Equal(["Id", "Name", "Count", "Size", "Score", "Price", "Active", "Created", "Kind", "Depth"], columns);

        Execute(SqliteSqlBuilder.Insert<CrawlRecord>(), Record("first", 1));
        // The second insert into an empty table gets rowid 2, which InsertWithRowId must return as
        // its scalar result.
        Assert.Equal(2L, Execute(SqliteSqlBuilder.InsertWithRowId<CrawlRecord>(), Record("second", 2)));
        Execute(SqliteSqlBuilder.BulkPreparedInsert<CrawlRecord>(), Record("third", 3));
        Execute(SqliteSqlBuilder.Replace<CrawlRecord>(), Record("fourth", 4));

        var update = Record("renamed", 10);
        update.Id = 1;
        // Update with ["Name"] leaves Name out of the SET list, so row 1 keeps "first" while its
        // Count becomes 10. UpdateWithId then rewrites row 2 in full, Name included.
        Execute(SqliteSqlBuilder.Update<CrawlRecord>(["Name"]), update);
        update.Id = 2;
        Execute(SqliteSqlBuilder.UpdateWithId<CrawlRecord>(), update);

        // The select list omits Id, so column 0 is Name, 1 is Count, 2 is Size and so on, each
        // shifted by one from the table order.
        var rows = Rows($"SELECT {SqliteSqlBuilder.Select<CrawlRecord>()} FROM CrawlRecord ORDER BY Id");
        Assert.Equal(["first", "renamed", "third", "fourth"], rows.Select(r => r[0]));
        Assert.Equal([10L, 10L, 3L, 4L], rows.Select(r => r[1]));
        Assert.Equal(5_000_000_000L, rows[0][2]);
        // The decimal Price comes back as the double 1.25, and the bool Active comes back as the
        // integer 1.
        Assert.Equal(1.25, rows[0][4]);
        Assert.Equal(1L, rows[0][5]);
        // Created is stored as text and must parse back to the same timestamp.
        Assert.Equal(new DateTime(2026, 12, 18, 9, 30, 0), DateTime.Parse((string)rows[0][6]));
        Assert.Equal((long)CrawlerType.Bot, rows[0][7]);
        Assert.Equal(3L, rows[0][8]);
    }

    [Fact]
    public void Update_with_excluded_fields_is_not_cached_for_the_plain_update()
    {
        // The excluded-field statement is built first. If it shared a cached entry with the plain
        // update, the plain statement would be missing Name and Count.
        var excluded = SqliteSqlBuilder.Update<CrawlRecord>(["Name", "Count"]);
        var plain = SqliteSqlBuilder.Update<CrawlRecord>();

        Assert.DoesNotContain("Name =", excluded);
        Assert.DoesNotContain("Count =", excluded);
        Assert.Contains("Name = @Name", plain);
        Assert.Contains("Count = @Count", plain);
        Assert.DoesNotContain("Note", plain);
        Assert.DoesNotContain("Legacy", plain);
        Assert.EndsWith(" WHERE Id = @Id", plain);
    }

    [Fact]
    public void BulkInsert_writes_values_inline_doubles_quotes_and_stores_NaN_as_null()
    {
        Execute(SqliteSqlBuilder.CreateTable<CrawlRecord>());
        // An apostrophe must be doubled inside the inline literal. A NaN Score and a null Depth
        // must both be stored as NULL, and so is an empty Name.
        var quoted = Record("O'Brien", 1);
        quoted.Score = double.NaN;
        quoted.Depth = null;
        var empty = Record("", 2);

        var sql = SqliteSqlBuilder.BulkInsert(new[] { quoted, empty });
        Execute(sql);

        Assert.Contains("'O''Brien'", sql);
        var rows = Rows("SELECT Name, Score, Depth, Active, Created, Price, Kind FROM CrawlRecord ORDER BY Id");
        Assert.Equal("O'Brien", rows[0][0]);
        Assert.Equal(DBNull.Value, rows[0][1]);
        Assert.Equal(DBNull.Value, rows[0][2]);
        Assert.Equal(1L, rows[0][3]);
        // Inline values write the timestamp as "yyyy-MM-dd HH:mm:ss" text.
        Assert.Equal("2026-12-18 09:30:00", rows[0][4]);
        Assert.Equal(1.25, rows[0][5]);
        Assert.Equal((long)CrawlerType.Bot, rows[0][6]);
        Assert.Equal(DBNull.Value, rows[1][0]);
        // An empty sequence yields null rather than an empty statement, so the result has to be
        // checked before it is executed.
        Assert.Null(SqliteSqlBuilder.BulkInsert(Array.Empty<CrawlRecord>()));
    }

    [Fact]
    public void BulkInsert_into_a_named_table_writes_to_that_table()
    {
        // The Archive table has no Id column, so this insert succeeds only if BulkInsert writes no
        // Id.
        Execute("CREATE TABLE Archive (Name TEXT, Count INTEGER, Size INTEGER, Score REAL, Price REAL, Active INTEGER, Created DATETIME, Kind INTEGER, Depth INTEGER)");

        Execute(SqliteSqlBuilder.BulkInsert("Archive", typeof(CrawlRecord), new[] { Record("kept", 7) }));

        Assert.Equal("kept", Execute("SELECT Name FROM Archive"));
    }

    [Fact]
    public void Table_without_auto_increment_takes_its_id_from_InsertWithId()
    {
        // Without auto-increment the Id has to be supplied, which InsertWithId does by binding
        // @Id. The row is then found by that id, 42.
        Execute(SqliteSqlBuilder.CreateTableWithNoAutoIncrement<UrlRow>());

        Execute(SqliteSqlBuilder.InsertWithId<UrlRow>(), new UrlRow { Id = 42, Url = "https://example.com/" });

        Assert.Equal(["Id", "Url"], Rows("PRAGMA table_info('UrlRow')").Select(r => (string)r[1]));
        Assert.Equal("https://example.com/", Execute("SELECT Url FROM UrlRow WHERE Id = 42"));
    }
}
