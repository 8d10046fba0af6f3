/*
 * Runs MeasurementTask against FakeSensorHandler and a RecordingBroker for a given number of
 * polls, then checks what reached the broker. One test covers device 7, whose measurements go
 * under its detector, and device 42, whose measurement is expected under its raw number. Others
 * cover the no-data measurements and the alarm on empty cycles, and the handling of failed sends.
 * Polls are counted from the handler's recorded requests, so the run length assumes one token POST
 * and one data GET per poll.
 */
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tests;

public class MeasurementTaskTests
{
    /// <summary>
    /// Runs the task until it has finished the given number of polls, each answered with sensorData.
    /// </summary>
    private static async Task<List<(string Queue, object Message)>> RunPollsAsync(string sensorData, int missingDataCyclesThreshold, int polls, RecordingBroker broker)
    {
        var config = new MeasurementTaskConfig
        {
            Enabled = true,
            IntervalAggregateData = 60,
            Timer = new TimerOptions { Interval = 1 },
            OutcomingQueue = "measurements",
            AlarmsOutcomingQueue = "alarms"
        };
        // The same config instance goes to both the client and the task.
        var sensorConfig = FakeSensorHandler.Config(missingDataCyclesThreshold);
        var sensor = new FakeSensorHandler(sensorData);
        var task = new MeasurementTask(
            new DefaultJsonSerializer(),
            broker,
            config,
            new TrafficSensorClient(new HttpClient(sensor), sensorConfig),
            sensorConfig,
            DetectorsCacheTests.Cache(true));

        await task.StartAsync(CancellationToken.None);
        // A poll has finished once the next one asks for its token.
        await RecordingBroker.WaitUntilAsync(() => sensor.Requests.Count > 2 * polls);
        await task.StopAsync(CancellationToken.None);
        return broker.Sent.ToList();
    }

    [Fact]
    public async Task DataCyclePublishesAggregatedThenClassifiedMeasurementOfTheDetectorAndNoRepeats()
    {
        // Two polls of the same data should yield three messages: device 7's aggregated and
        // classified measurements, then device 42's. The second poll should add nothing.
        var sent = await RunPollsAsync(FakeSensorHandler.DataForDevices7And42, 3, 2, new RecordingBroker());

        Assert.Equal(3, sent.Count);
        Assert.All(sent, message => Assert.Equal("measurements", message.Queue));
        var aggregated = Assert.Single(((MeasurementCollection)sent[0].Message).Measurements);
        Assert.Equal("TD-0007-1", aggregated.AssociatedAsset);
        Assert.Equal(new[] { SampleType.Volume, SampleType.Speed, SampleType.Concentration }, aggregated.Samples.Select(sample => sample.Type.Type));
        // Samples come as count, speed and occupancy rate, with the count as a double, so 12
        // becomes 12.0.
        Assert.Equal(new object[] { 12.0, 22.5, 8.3 }, aggregated.Samples.Select(sample => sample.Value));
        // The classified measurement has no samples of its own. Device 7's two class entries map
        // in order to CL-LIGHT and CL-HEAVY, and the second entry (count 2, speed 19.4) gives 2.0
        // and 19.4.
        var classified = Assert.Single(((MeasurementCollection)sent[1].Message).Measurements);
        Assert.Equal("TD-0007-1", classified.AssociatedAsset);
        Assert.Empty(classified.Samples);
        Assert.Equal(new[] { "CL-LIGHT", "CL-HEAVY" }, classified.Classifications.Select(classification => classification.UId));
        Assert.Equal(new object[] { 2.0, 19.4 }, classified.Classifications[1].Samples.Select(sample => sample.Value));
        Assert.Equal("42", ((MeasurementCollection)sent[2].Message).Measurements.Single().AssociatedAsset);
    }

    [Fact]
    public async Task EmptyCyclesPublishNoDataMeasurementsThenTheAlarmAtTheThreshold()
    {
        // With threshold 2 and three empty polls the expected order is measurement, alarm,
        // measurement. Every message, the alarm included, is a MeasurementCollection with one
        // measurement for asset "Unknown".
        var sent = await RunPollsAsync("""{"trafficData": []}""", 2, 3, new RecordingBroker());

        Assert.Equal(new[] { "measurements", "alarms", "measurements" }, sent.Take(3).Select(message => message.Queue));
        Assert.All(sent, message => Assert.Equal("Unknown", ((MeasurementCollection)message.Message).Measurements.Single().AssociatedAsset));
    }

    [Fact]
    public async Task FailedSendsSkipOnlyTheirCycleAndAFailedAlarmIsSentAgain()
    {
        // Empty cycle 1's no-data measurement and cycle 2's alarm fail.
        var sent = await RunPollsAsync("""{"trafficData": []}""", 2, 4, new RecordingBroker { FailuresLeft = 2 });

        // Because the first two sends return false, the recorded run should begin with the alarm
        // sent again, followed by a measurement.
        Assert.Equal(new[] { "alarms", "measurements" }, sent.Take(2).Select(message => message.Queue));
    }
}
