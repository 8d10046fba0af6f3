/*
 * Drives TrafficSensorClient through FakeSensorHandler, whose Requests the tests inspect to check
 * the exact HTTP exchange as well as the parsed result. One test covers the token-then-data
 * sequence, the other a token answer without an access token.
 */
using System.Text.Json;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tests;

public class TrafficSensorClientTests
{
    [Fact]
    public async Task PostsTokenFormThenGetsTheWindowWithTheBearerToken()
    {
        var handler = new FakeSensorHandler(FakeSensorHandler.DataForDevices7And42);
        var client = new TrafficSensorClient(new HttpClient(handler), FakeSensorHandler.Config());

        // The window is sent at minute precision, so 10:00 appears as 2026-12-13%2010%3A00 once
        // the space and colon are URL-encoded.
        var response = await client.GetTrafficDataAsync(new DateTime(2026, 12, 13, 10, 0, 0), new DateTime(2026, 12, 13, 10, 1, 0), CancellationToken.None);

        var requests = handler.Requests.ToList();
        Assert.Equal(2, requests.Count);
        Assert.Equal(HttpMethod.Post, requests[0].Method);
        Assert.Equal("http://localhost:5080/token", requests[0].Uri);
        Assert.Equal("grant_type=client_credential&client_id=adapter&client_secret=secret", requests[0].Body);
        Assert.Equal(HttpMethod.Get, requests[1].Method);
        Assert.Equal("http://localhost:5080/api/traffic?fromDate=2026-12-13%2010%3A00&toDate=2026-12-13%2010%3A01", requests[1].Uri);
        // The data request must carry the token from the first answer, which is why the token POST
        // has to come first.
        Assert.Equal("Bearer token-1", requests[1].Authorization);
        Assert.Equal(new[] { 7, 42 }, response.TrafficData.Select(set => set.Device));
        Assert.Equal(8.3, response.TrafficData[0].AggregatedMeasure.OccupancyRate);
        Assert.Equal(new[] { 10, 2 }, response.TrafficData[0].ClassifiedMeasures.Select(measure => measure.Count));
    }

    [Fact]
    public async Task TokenAnswerWithoutAccessTokenThrowsBeforeAnyDataRequest()
    {
        var handler = new FakeSensorHandler(FakeSensorHandler.DataForDevices7And42, tokenAnswer: """{"token_type": "bearer"}""");
        var client = new TrafficSensorClient(new HttpClient(handler), FakeSensorHandler.Config());

        await Assert.ThrowsAsync<JsonException>(() => client.GetTrafficDataAsync(DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow, CancellationToken.None));

        // A single recorded request means the token POST ran but no data GET followed.
        Assert.Single(handler.Requests);
    }
}
