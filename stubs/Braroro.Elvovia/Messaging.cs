// Stand-in for the message broker, a server that is not rebuilt here: each message is written to
// standard output as one line, the queue name and the message as JSON.
using Braroro.Elvovia.Libs.Serialization;

namespace Braroro.Elvovia.TC.Libs.Messaging;

public interface IMessageBroker
{
    /// <summary>
    /// Sends the message to the queue; false when it could not be sent.
    /// </summary>
    bool Send(string queue, object message);
}

public class ConsoleMessageBroker : IMessageBroker
{
    private readonly IJsonSerializer jsonSerializer;

    public ConsoleMessageBroker(IJsonSerializer jsonSerializer) => this.jsonSerializer = jsonSerializer;

    public bool Send(string queue, object message)
    {
        Console.WriteLine($"[{queue}] {jsonSerializer.Serialize(message)}");
        return true;
    }
}
