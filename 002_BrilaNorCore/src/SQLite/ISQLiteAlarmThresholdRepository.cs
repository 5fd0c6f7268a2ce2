/*
 * Stores alarm thresholds per route template, read back by node and route id, and inherits
 * deletion by route template.
 */
using BrilaNor.Core.Models;
using System.Collections.Generic;

namespace BrilaNor.Core.SQLite;

public interface ISQLiteAlarmThresholdRepository
	: IBlobRepository
{
	Task BulkInsert(IEnumerable<AlarmThreshold> alarms, string routeTemplateId, bool clear);
	Task<AlarmThreshold> GetById(string nodeId, string routeId);
	Task DeleteGhostRouteData();
}
