/*
 * Broker connection settings. Only MessengerEnabled has a setter, so the messenger can be switched
 * off at run time.
 */
namespace JalneNia.CommonClasses
{
    public interface IMessengerSettings
    {
        bool MessengerEnabled { get; set; }
        string MessengerProvider { get; }
        string MessengerBrokerName { get; }
        string MessengerHost { get; }
        int MessengerPort { get; }
        string MessengerUser { get; }
        string MessengerPassword { get; }
    }
}
