/*
 * Describes one schema step: a target version, a list of SQL statements produced on demand, and
 * optional checks run before and after it. Statements come either from strings given directly or
 * from an embedded .sql resource. That resource is reread and split on semicolons each time
 * Statements is enumerated. A missing check counts as passing.
 */
using SQLite;
using System.Reflection;

namespace BrilaNor.Core.SQLite.Versions;

public class Migration
{
    public int Version { get; }

    public IEnumerable<string> Statements => statementFactory();

    private Func<IEnumerable<string>> statementFactory;
    private readonly Func<SQLiteConnection, bool> needsToRun;
    private readonly Func<SQLiteConnection, bool> postMigration;

    private Migration(int version, Func<SQLiteConnection, bool> needsToRun = null, Func<SQLiteConnection, bool> postMigration = null)
    {
        Version = version;
        this.needsToRun = needsToRun;
        this.postMigration = postMigration;
    }

    public static Migration FromStatements(int version, params string[] statements)
    {
        // No checks are passed, so NeedsToRun and PostMigration both return true.
        return new Migration(version) { statementFactory = () => statements };
    }

    public bool NeedsToRun(SQLiteConnection c)
    {
        return needsToRun == null || needsToRun(c);
    }

    public bool PostMigration(SQLiteConnection c)
    {
        return postMigration == null || postMigration(c);
    }

    public static Migration FromFile(string sqlFile, int version, Func<SQLiteConnection, bool> needsToRun = null,
        Func<SQLiteConnection, bool> postMigration = null)
    {
        return new Migration(version, needsToRun, postMigration)
        {
            statementFactory = () =>
                               {
                                   var assembly = Assembly.GetExecutingAssembly();

                                   // The resource name is the namespace prefix plus the file name,
                                   // so v1.sql is looked up as
                                   // BrilaNor.Core.SQLite.Versions.scripts.v1.sql.
                                   using var stream = assembly.GetManifestResourceStream(
                                       $"BrilaNor.Core.SQLite.Versions.scripts.{sqlFile}");
                                   using var reader = new StreamReader(stream);
                                   string sql = reader.ReadToEnd();
                                   // Example: the script "A; B;\n" yields "A" and " B"; the
                                   // trailing newline chunk is dropped as whitespace.
                                   return sql.Split(';').Where(line => !string.IsNullOrWhiteSpace(line));
                               },
        };
    }
}
