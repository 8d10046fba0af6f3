/*
 * Checks AlarmCache against a recording alarm manager client. Alarms passed to SetAlarms should be
 * flushed as one snapshot per asset to the named queue, with same-asset, same-code alarms merged.
 * A snapshot whose send throws should stay cached while the other snapshots still go out.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.WorkerCache;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tests;

public class AlarmCacheTests
{
    private class RecordingAlarmManagerClient : IAlarmManagerClient
    {
        public List<(AssetAlarms Snapshot, string Queue)> Sent { get; } = new();

        /// <summary>
        /// Sends for this asset uid throw instead of being recorded, which imitates an unreachable
        /// alarm manager.
        /// </summary>
        public string FailingAsset { get; set; }

        public void SendSnapshots(AssetAlarms assetAlarms, string queue)
        {
            if (assetAlarms.AssetUid == FailingAsset)
            {
                throw new InvalidOperationException("The alarm manager is not reachable.");
            }

            Sent.Add((assetAlarms, queue));
        }
    }

    private static Alarm NewAlarm(string asset, string code, DateTime start, params Parameter[] parameters) =>
        new Alarm { AssociatedAsset = asset, Code = code, StartTime = start, Parameters = parameters.ToList() };

    [Fact]
    public void FlushSendsOneSnapshotPerAssetWithTheDuplicateMerged()
    {
        var alarmManager = new RecordingAlarmManagerClient();
        var cache = new AlarmCache(alarmManager);
        var newer = new DateTime(2026, 12, 13, 10, 5, 0);

        // The two TD-1 NO_DATA alarms start five minutes apart. The merged alarm should keep the
        // later start, join the cycles values in input order as "3; 5", and take lane "1" from the
        // only alarm that has it.
        cache.SetAlarms(new[]
        {
            NewAlarm("TD-1", "NO_DATA", newer.AddMinutes(-5), new Parameter("cycles", "3")),
            NewAlarm("TD-1", "NO_DATA", newer, new Parameter("cycles", "5"), new Parameter("lane", "1")),
            NewAlarm("TD-1", "SPEED", newer),
            NewAlarm("TD-2", "NO_DATA", newer)
        });
        cache.Flush("alarms");

        Assert.All(alarmManager.Sent, sent => Assert.Equal("alarms", sent.Queue));
        // Snapshots are expected in the order the assets first appear in the input.
        Assert.Equal(new[] { "TD-1", "TD-2" }, alarmManager.Sent.Select(sent => sent.Snapshot.AssetUid));
        var firstAsset = alarmManager.Sent[0].Snapshot.Alarms;
        Assert.Equal(new[] { "NO_DATA", "SPEED" }, firstAsset.Select(alarm => alarm.Code));
        var merged = firstAsset[0];
        Assert.Equal(newer, merged.StartTime);
        Assert.Equal("3; 5", merged.Parameters.Single(parameter => parameter.Key == "cycles").Value);
        Assert.Equal("1", merged.Parameters.Single(parameter => parameter.Key == "lane").Value);
        // A flush in which every send succeeds leaves no current alarms.
        Assert.Empty(cache.GetAllCurrentAlarms());
    }

    [Fact]
    public void FlushGoesOnAfterAFailedSnapshotAndKeepsItsAlarmsForTheNextWindow()
    {
        var alarmManager = new RecordingAlarmManagerClient { FailingAsset = "TD-1" };
        var cache = new AlarmCache(alarmManager);

        cache.SetAlarms(new[] { NewAlarm("TD-1", "NO_DATA", DateTime.UtcNow), NewAlarm("TD-2", "NO_DATA", DateTime.UtcNow) });
        cache.Flush("alarms");

        Assert.Equal("TD-2", Assert.Single(alarmManager.Sent).Snapshot.AssetUid);
        // Only the alarm of the asset whose send threw remains, ready for the next flush.
        Assert.Equal("TD-1", Assert.Single(cache.GetAllCurrentAlarms()).AssociatedAsset);
    }
}
