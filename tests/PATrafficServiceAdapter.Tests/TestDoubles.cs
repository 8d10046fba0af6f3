/*
 * Test doubles for the sensor's HTTP endpoints and for the message broker. FakeSensorHandler
 * records every request and answers each POST with the token JSON and every other request with the
 * data JSON. RecordingBroker records successful sends after failing a set number first. Tests wait
 * on these recordings through WaitUntilAsync, which returns without failing when time runs out and
 * leaves the checking to the asserts.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tests;

/// <summary>
/// In place of the sensor device: answers the token POST and the data GET, recording each request.
/// </summary>
public class FakeSensorHandler : HttpMessageHandler
{
    /// <summary>
    /// Device 7 has an aggregated measure and two vehicle classes; device 42 has only an aggregated
    /// measure.
    /// </summary>
    public const string DataForDevices7And42 = """
        {"trafficData": [
          {"device": 7, "aggregatedMeasure": {"count": 12, "speed": 22.5, "occupancyRate": 8.3},
           "classifiedMeasures": [{"count": 10, "speed": 23.1}, {"count": 2, "speed": 19.4}]},
          {"device": 42, "aggregatedMeasure": {"count": 3, "speed": 15.0, "occupancyRate": 2.1}}
        ]}
        """;

    private readonly string tokenAnswer;
    private readonly string dataAnswer;

    public FakeSensorHandler(string dataAnswer, string tokenAnswer = """{"access_token": "token-1"}""")
    {
        this.dataAnswer = dataAnswer;
        this.tokenAnswer = tokenAnswer;
    }

    /// <summary>
    /// A concurrent queue, since requests are added while a test keeps reading Count.
    /// </summary>
    public ConcurrentQueue<(HttpMethod Method, string Uri, string Authorization, string Body)> Requests { get; } = new();

    public static TrafficSensorConfig Config(int missingDataCyclesThreshold = 3) => new TrafficSensorConfig
    {
        BaseUrl = "http://localhost:5080/api",
        TrafficDataPath = "/traffic",
        TokenUrl = "http://localhost:5080/token",
        ClientId = "adapter",
        ClientSecret = "secret",
        MissingDataCyclesThreshold = missingDataCyclesThreshold
    };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A POST's form body is recorded; a request without content records null.
        var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        Requests.Enqueue((request.Method, request.RequestUri!.AbsoluteUri, request.Headers.Authorization?.ToString(), body));
        // Only the method decides the answer, so URIs, credentials and bearer tokens are never
        // checked.
        var answer = request.Method == HttpMethod.Post ? tokenAnswer : dataAnswer;
        return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer, Encoding.UTF8, "application/json") };
    }
}

/// <summary>
/// A message broker that keeps what is sent, in order; the first FailuresLeft sends fail.
/// </summary>
public class RecordingBroker : IMessageBroker
{
    public ConcurrentQueue<(string Queue, object Message)> Sent { get; } = new();

    /// <summary>
    /// Each failing send decrements this and returns false without recording, so FailuresLeft 2
    /// makes sends one and two fail.
    /// </summary>
    public int FailuresLeft { get; set; }

    public bool Send(string queue, object message)
    {
        if (FailuresLeft > 0)
        {
            FailuresLeft--;
            return false;
        }

        Sent.Enqueue((queue, message));
        return true;
    }

    public async Task<List<(string Queue, object Message)>> WaitForAsync(int count)
    {
        await WaitUntilAsync(() => Sent.Count >= count);
        // If the wait ran out, Take returns the fewer messages there are.
        return Sent.Take(count).ToList();
    }

    public static async Task WaitUntilAsync(Func<bool> condition)
    {
        // The condition is checked before each of at most 100 waits of 100 ms, about ten seconds
        // in all.
        for (var waited = 0; !condition() && waited < 100; waited++)
        {
            await Task.Delay(100);
        }
    }
}
