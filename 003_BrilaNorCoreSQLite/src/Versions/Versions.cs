/*
 * Holds the list of schema migrations and the hook logic attached to some of them. Each entry
 * names an embedded script, its version and optional hooks, and Upgrader turns the entries above
 * the stored user_version into Migration objects. Latest is the highest listed version; new
 * databases and SetUserVersionLatest stamp it, so a new migration needs both an entry here and its
 * embedded script. Versions 6 and 7 run only when schema checks pass, and version 9 renames
 * measurement locations after its script.
 */
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using SQLite;
using Console = System.Console;
using Exception = System.Exception;

namespace BrilaNor.Core.SQLite.Versions;

public class Versions
{
    /// <summary>
    /// List order does not matter because Upgrader sorts by Version. Two entries with the same
    /// version would both run in one upgrade, since the filter is computed only once.
    /// </summary>
    public static readonly List<MigrationInfo> MigrationInfos = new()
                                                                {
                                                                    new MigrationInfo
                                                                    {
                                                                        // Must match an embedded resource under
                                                                        // Versions.scripts, or reading the statements fails
                                                                        // with an exception.
                                                                        Filename = "v1.sql",
                                                                        Version = 1,
                                                                        NeedsToRun = null,
                                                                        PostMigration = null,
                                                                    },
                                                                    new MigrationInfo
                                                                    {
                                                                        Filename = "v2.sql",
                                                                        Version = 2,
                                                                        NeedsToRun = null,
                                                                        PostMigration = null,
                                                                    },
                                                                    new MigrationInfo
                                                                    {
                                                                        Filename = "v3.sql",
                                                                        Version = 3,
                                                                        NeedsToRun = null,
                                                                        PostMigration = null,
                                                                    },
                                                                    new MigrationInfo
                                                                    {
                                                                        Filename = "v4.sql",
                                                                        Version = 4,
                                                                        NeedsToRun = null,
                                                                        PostMigration = null,
                                                                    },
                                                                    new MigrationInfo
                                                                    {
                                                                        Filename = "v5.sql",
                                                                        Version = 5,
                                                                        NeedsToRun = null,
                                                                        PostMigration = null,
                                                                    },
                                                                    new MigrationInfo
                                                                    {
                                                                        Filename = "v6.sql",
                                                                        Version = 6,
                                                                        NeedsToRun = NeedsToRunV6,
                                                                        PostMigration = null,
                                                                    },
                                                                    new MigrationInfo
                                                                    {
                                                                        Filename = "v7.sql",
                                                                        Version = 7,
                                                                        NeedsToRun = NeedsToRunV7,
                                                                        PostMigration = null,
                                                                    },
                                                                    new MigrationInfo
                                                                    {
                                                                        Filename = "v8.sql",
                                                                        Version = 8,
                                                                        NeedsToRun = null,
                                                                        PostMigration = null,
                                                                    },
                                                                    new MigrationInfo
                                                                    {
                                                                        Filename = "v9.sql",
                                                                        Version = 9,
                                                                        NeedsToRun = null,
                                                                        PostMigration = PostV9,
                                                                    },
                                                                };

    /// <summary>
    /// Runs v6 only when a table named adhoc_route_point exists. The count is 0 or 1, and
    /// FirstOrDefault gives 0 if no row comes back.
    /// </summary>
    private static bool NeedsToRunV6(SQLiteConnection connection)
    {
        return
            connection
                .QueryScalars<int>("SELECT count(name) FROM sqlite_master WHERE type = 'table' AND name = 'adhoc_route_point'")
                .FirstOrDefault() > 0;
    }

    private static bool NeedsToRunV7(SQLiteConnection connection)
    {
        // only runs while hierarchy_nodes has no LocationId column
        return
            connection.QueryScalars<int>(
                          """
                          SELECT COUNT(*) AS count
                          FROM pragma_table_info('hierarchy_nodes') AS tableInfo
                          WHERE tableInfo.name = 'LocationId'
                          """)
                      .FirstOrDefault() == 0;
    }

    /// <summary>
    /// Works in two passes. First, hierarchy_nodes rows of type measurement_location take a name
    /// built from one child node. Second, SQLiteAssetsMeasurementLocation rows take a Label from
    /// one SQLiteAssetsPoint child. Locations without children keep their old name. Any exception
    /// is printed to the console and swallowed, and true is returned either way, so v9 is recorded
    /// even if names were only partly updated.
    /// </summary>
    private static bool PostV9(SQLiteConnection connection)
    {
        // update all measurement location nodes with their correct name
        static string GetMeasurementLocationName(INode firstPointInML)
        {
            // Maps the Angular text to a short code; any other value, null included, falls through
            // to U.
            var angularIndicator = firstPointInML.Angular switch
            {
                "axial" => "A",
                "horizontal" => "H",
                "vertical" => "V",
                "radial" => "R",
                "radial90" => "R90",
                _ => "U",
            };

            // The bearing is padded to two digits. For example, Bearing 3, Angular "horizontal",
            // Shaft 1 and ShaftSide "de" give "03H 1 DE", and with no shaft side the result is
            // "03H 1".
            return !string.IsNullOrEmpty(firstPointInML.ShaftSide)
                ? $"{firstPointInML.Bearing:D2}{angularIndicator} {firstPointInML.Shaft} {firstPointInML.ShaftSide.ToUpper()}"
                : $"{firstPointInML.Bearing:D2}{angularIndicator} {firstPointInML.Shaft}";
        }

        try
        {
            foreach (var mlId in
                     connection.QueryScalars<string>("SELECT id FROM hierarchy_nodes\n                         WHERE node_type = 'measurement_location'"))
            {
                // There is no ordering, so the "first" child is whichever matching row SQLite
                // returns first.
                var firstChild = connection.Table<SQLiteHierarchyNode>().Where(n => n.ParentId == mlId).Take(1).FirstOrDefault();
                if (firstChild != null)
                {
                    var newName = GetMeasurementLocationName(firstChild);
                    // Query is used to run the UPDATE, which returns no rows; the two placeholders
                    // bind the new name, then the node id.
                    connection.Query<SQLiteHierarchyNode>("UPDATE hierarchy_nodes\n                          SET Name = ?\n                          WHERE Id = ?",
                        newName ?? "ML", mlId);
                }
            }

            // ToList loads every location before the loop, so rows are updated after reading has
            // finished rather than during it.
            foreach (var ml in connection.Table<SQLiteAssetsMeasurementLocation>().ToList())
            {
                var firstChild = connection.Table<SQLiteAssetsPoint>().Where(n => n.ParentId == ml.Id).Take(1).FirstOrDefault();
                if (firstChild != null)
                {
                    ml.Label = GetMeasurementLocationName(firstChild) ?? "ML";
                    // sqlite-net's Update writes the row back, matched by its primary key.
                    connection.Update(ml);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
        return true;
    }

    /// <summary>
    /// DefaultIfEmpty(0) keeps Max from throwing on an empty list; with the nine entries above, it
    /// yields 9.
    /// </summary>
    public static int Latest => MigrationInfos.Select(x => x.Version).DefaultIfEmpty(0).Max();

    /// <summary>
    /// A null NeedsToRun or PostMigration means the step runs unconditionally or has no follow-up.
    /// </summary>
    public class MigrationInfo
    {
        public string Filename { get; set; }
        public int Version { get; set; }
        public Func<SQLiteConnection, bool> NeedsToRun { get; set; }
        public Func<SQLiteConnection, bool> PostMigration { get; set; }
    }
}
