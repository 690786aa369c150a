/*
 * One settings object serves both the database provider and the messenger. Its defaults point at a
 * local RabbitMQ broker on port 5672 with the guest account and the CommonCache exchange.
 * Maintenance messages are allowed, but the messenger starts off.
 */
using JalneNia.CommonClasses;

namespace JalneNia.DatabaseProvider
{
    public class DBSettings : IDBSettings, IMessengerSettings
    {
        public string ConnectionString { get; set; }
        public bool AllowToSendMaintenanceNotificationMessage { get; set; } = true;
        public bool MessengerEnabled { get; set; }
        public string MessengerProvider { get; set; } = "RabbitMQ";
        public string MessengerBrokerName { get; set; } = "CommonCache";
        public string MessengerHost { get; set; } = "localhost";
        public int MessengerPort { get; set; } = 5672;
        public string MessengerUser { get; set; } = "guest";
        public string MessengerPassword { get; set; } = "guest";
    }
}
