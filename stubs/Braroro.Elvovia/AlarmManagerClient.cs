// Stand-in for the maker's alarm manager client: snapshots are sent to their queue through the
// message broker.
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;

namespace Braroro.Elvovia.TC.Omnia.AlarmManagerClient;

public interface IAlarmManagerClient
{
    void SendSnapshots(AssetAlarms assetAlarms, string queue);
}

public class BrokerAlarmManagerClient : IAlarmManagerClient
{
    private readonly IMessageBroker messageBroker;

    public BrokerAlarmManagerClient(IMessageBroker messageBroker) => this.messageBroker = messageBroker;

    public void SendSnapshots(AssetAlarms assetAlarms, string queue) => messageBroker.Send(queue, assetAlarms);
}
