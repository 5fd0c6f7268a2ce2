/*
 * Stores alarm thresholds and their inspection choices per route template, and reads a node's
 * threshold back for a given route. BulkInsert writes a whole batch inside one transaction.
 * GetById finds the threshold, then loads its choices in a second query and attaches them before
 * converting to the business object. DeleteBlob removes both tables' rows for one template id, and
 * DeleteGhostRouteData applies that to a fixed template id.
 */
using BrilaNor.Core.Data.Repository;
using BrilaNor.Core;
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services;
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using BrilaNor.Core.SQLite;

namespace BrilaNor.Core.SQLite.Repositories;

public class SQLiteAlarmThresholdRepository : SQLiteDbRepositoryBase<SQLiteAlarmThreshold>, ISQLiteAlarmThresholdRepository, IBlobRepository
{
    public SQLiteAlarmThresholdRepository(ISQLiteDatabaseSourceProvider databaseSourceProvider, IObjectFileRepository objectFileRepository, ISessionUserService sessionUserService) : base(databaseSourceProvider, objectFileRepository, sessionUserService)
    {
    }

    /// <summary>
    /// Creates both tables this repository writes to. Choices live in their own table, so
    /// BulkInsert and GetById need it to exist too.
    /// </summary>
    public override async Task Init()
    {
        await Connection.CreateTableAsync<SQLiteAlarmThreshold>().ConfigureAwait(continueOnCapturedContext: false);
        await Connection.CreateTableAsync<SQLiteInspectionChoice>().ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Runs as one transaction: if any insert or delete throws, the whole batch is rolled back,
    /// including the optional clear.
    /// </summary>
    public async Task BulkInsert(IEnumerable<AlarmThreshold> alarms, string routeTemplateId, bool clear)
    {
        await Connection.RunInTransactionAsync(delegate (SQLiteConnection connection)
        {
            // With clear set, every threshold and choice of the template is removed first. Without
            // it, only nodes present in alarms are touched and other nodes keep their rows.
            if (clear)
            {
                connection.Table<SQLiteAlarmThreshold>().Delete((SQLiteAlarmThreshold row) => row.RouteTemplateId == routeTemplateId);
                connection.Table<SQLiteInspectionChoice>().Delete((SQLiteInspectionChoice row) => row.RouteTemplateId == routeTemplateId);
            }

            foreach (AlarmThreshold alarm in alarms)
            {
                InsertOrReplaceAlarm(routeTemplateId, alarm, connection);
                // A node's choices are always deleted before the new ones are inserted, even when
                // clear is false. An alarm with null Choices therefore ends up with no choices.
                ClearChoices(alarm.NodeID, routeTemplateId, connection);
                if (alarm.Choices != null)
                {
                    InsertChoices(alarm.NodeID, routeTemplateId, alarm.Choices, connection);
                }
            }
        }).ConfigureAwait(continueOnCapturedContext: false);
    }

    private void InsertOrReplaceAlarm(string routeTemplateId, AlarmThreshold alarm, SQLiteConnection connection)
    {
        connection.InsertOrReplace(SQLiteAlarmThreshold.FromBusinessObject(alarm, routeTemplateId));
    }

    private void ClearChoices(string nodeId, string routeTemplateId, SQLiteConnection connection)
    {
        connection.Table<SQLiteInspectionChoice>().Delete((SQLiteInspectionChoice row) => row.NodeID == nodeId && row.RouteTemplateId == routeTemplateId);
    }

    /// <summary>
    /// Uses plain Insert rather than replace. The ClearChoices call before it is what stops a node
    /// from keeping old choice rows next to the new ones.
    /// </summary>
    private void InsertChoices(string nodeId, string routeTemplateId, IEnumerable<InspectionChoice> choices, SQLiteConnection connection)
    {
        foreach (InspectionChoice choice in choices)
        {
            connection.Insert(SQLiteInspectionChoice.FromBusinessObject(choice, routeTemplateId));
        }
    }

    /// <summary>
    /// routeId is a route's id, not a template id. Both queries reach the template through
    /// routes.externalTaskId.
    /// </summary>
    public async Task<AlarmThreshold> GetById(string nodeId, string routeId)
    {
        string query = "\n                SELECT alarm.*\n                FROM routes route\n                JOIN  alarm_thresholds alarm ON alarm.RouteTemplateId = route.externalTaskId\n                WHERE alarm.nodeId = ? AND route.id = ?\n            ";
        SQLiteAlarmThreshold alarmThreshold = await Connection.FindWithQueryAsync<SQLiteAlarmThreshold>(query, nodeId, routeId).ConfigureAwait(continueOnCapturedContext: false);
        // With no threshold row, the choice query is skipped and null is returned.
        if (alarmThreshold == null)
        {
            return null;
        }

        string inspectionChoiceQuery = "\n                SELECT choice.*\n                FROM routes route\n                JOIN inspection_choice choice ON choice.routeTemplateId = route.externalTaskId\n                WHERE choice.nodeId = ? and route.id = ?\n            ";
        List<SQLiteInspectionChoice> inspectionChoice = await Connection.QueryAsync<SQLiteInspectionChoice>(inspectionChoiceQuery, nodeId, routeId).ConfigureAwait(continueOnCapturedContext: false);
        // Attaches the choices to the row, so BusinessObject can build an AlarmThreshold that
        // includes them.
        alarmThreshold.Choices = new List<SQLiteInspectionChoice>(inspectionChoice);
        return alarmThreshold.BusinessObject;
    }

    /// <summary>
    /// Both deletes share one transaction, so thresholds and choices for the template are removed
    /// together or not at all.
    /// </summary>
    public async Task DeleteBlob(string routeTemplateId)
    {
        await Connection.RunInTransactionAsync(delegate (SQLiteConnection transaction)
        {
            transaction.Execute("DELETE FROM alarm_thresholds WHERE routeTemplateId = ?", routeTemplateId);
            transaction.Execute("DELETE FROM inspection_choice WHERE routeTemplateId = ?", routeTemplateId);
        }).ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task DeleteGhostRouteData()
    {
        await DeleteBlob("AdHocRouteTemplateId").ConfigureAwait(continueOnCapturedContext: false);
    }
}
