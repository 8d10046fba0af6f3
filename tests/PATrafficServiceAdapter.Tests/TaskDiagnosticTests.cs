/*
 * Runs TaskDiagnostic against the fake sensor data, with one recording broker that also backs the
 * alarm manager client. The data names devices 7 and 42, yet the first message should be a
 * diagnostics status for DU-0007 alone, with Status 1.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tests;

public class TaskDiagnosticTests
{
    [Fact]
    public async Task FirstCyclePublishesTheStatusOfTheReportingDetectionUnitOnly()
    {
        var broker = new RecordingBroker();
        var task = new TaskDiagnostic(
            new TrafficSensorClient(new HttpClient(new FakeSensorHandler(FakeSensorHandler.DataForDevices7And42)), FakeSensorHandler.Config()),
            broker,
            new BrokerAlarmManagerClient(broker),
            DetectorsCacheTests.Cache(true),
            new TaskDiagnosticConfig { Enabled = true, DiagnosticStatusQueue = "diagnostics", StoreTimerInterval = 1 });

        await task.StartAsync(CancellationToken.None);
        // If no message arrives within about ten seconds, the returned list is empty and sent[0]
        // throws.
        var sent = await broker.WaitForAsync(1);
        await task.StopAsync(CancellationToken.None);

        Assert.Equal("diagnostics", sent[0].Queue);
        var status = Assert.Single(((DiagnosticStatusCollection)sent[0].Message).Statuses);
        Assert.Equal("DU-0007", status.AssociatedAsset);
        Assert.Equal(1, status.Status);
    }
}
