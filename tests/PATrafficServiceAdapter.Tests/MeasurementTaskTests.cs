using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tests;

public class MeasurementTaskTests
{
    private static async Task<List<(string Queue, object Message)>> RunUntilSentAsync(string sensorData, int missingDataCyclesThreshold, int messages)
    {
        var broker = new RecordingBroker();
        var config = new MeasurementTaskConfig
        {
            Enabled = true,
            IntervalAggregateData = 60,
            Timer = new TimerOptions { Interval = 1 },
            OutcomingQueue = "measurements",
            AlarmsOutcomingQueue = "alarms"
        };
        var sensorConfig = FakeSensorHandler.Config(missingDataCyclesThreshold);
        var task = new MeasurementTask(
            new DefaultJsonSerializer(),
            broker,
            config,
            new TrafficSensorClient(new HttpClient(new FakeSensorHandler(sensorData)), sensorConfig),
            sensorConfig,
            DetectorsCacheTests.Cache(true));

        await task.StartAsync(CancellationToken.None);
        var sent = await broker.WaitForAsync(messages);
        await task.StopAsync(CancellationToken.None);
        return sent;
    }

    [Fact]
    public async Task DataCyclePublishesAggregatedThenClassifiedMeasurementOfTheDetector()
    {
        var sent = await RunUntilSentAsync(FakeSensorHandler.DataForDevices7And42, 3, 2);

        Assert.All(sent, message => Assert.Equal("measurements", message.Queue));
        var aggregated = Assert.Single(((MeasurementCollection)sent[0].Message).Measurements);
        Assert.Equal("TD-0007-1", aggregated.AssociatedAsset);
        Assert.Equal(new[] { SampleType.Volume, SampleType.Speed, SampleType.Concentration }, aggregated.Samples.Select(sample => sample.Type.Type));
        Assert.Equal(new object[] { 12.0, 22.5, 8.3 }, aggregated.Samples.Select(sample => sample.Value));
        var classified = Assert.Single(((MeasurementCollection)sent[1].Message).Measurements);
        Assert.Equal(new[] { "CL-LIGHT", "CL-HEAVY" }, classified.Classifications.Select(classification => classification.UId));
        Assert.Equal(new object[] { 2.0, 19.4 }, classified.Classifications[1].Samples.Select(sample => sample.Value));
    }

    [Fact]
    public async Task EmptyCyclesPublishNoDataMeasurementsThenTheAlarmAtTheThreshold()
    {
        var sent = await RunUntilSentAsync("""{"trafficData": []}""", 2, 3);

        Assert.Equal(new[] { "measurements", "alarms", "measurements" }, sent.Select(message => message.Queue));
        Assert.All(sent, message => Assert.Equal("Unknown", ((MeasurementCollection)message.Message).Measurements.Single().AssociatedAsset));
    }
}
