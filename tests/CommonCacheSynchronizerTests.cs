/*
 * Integration tests against a local PostgreSQL server and RabbitMQ broker. The first test rebuilds
 * the country and currency tables. It checks that a first CheckDbChanges returns the changed rows
 * and sets LastCheck, and that a repeated or failing check returns null. The second test listens
 * on its own queue and checks the JSON that is broadcast. The third checks that an unreachable
 * broker switches the messenger off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using JalneNia.CommonCacheSynchronization;
using JalneNia.CommonClasses;
using JalneNia.DatabaseProvider;
using Npgsql;
using RabbitMQ.Client;
using SLib.TDData.Core;
using Xunit;

// Needs the PostgreSQL and RabbitMQ servers that .ci/run starts on this machine.
public class CommonCacheSynchronizerTests
{
    private const string ConnectionString = "Host=localhost;Username=postgres;Password=postgres";

    private static object Sql(string sql)
    {
        using var connection = new NpgsqlConnection(ConnectionString);
        connection.Open();
        // ExecuteScalar returns the first column of the first row. It serves both to run the
        // schema script and to read max(updated_on).
        return new NpgsqlCommand(sql, connection).ExecuteScalar();
    }

    [Fact]
    public void CheckDbChangesReadsRecordsChangedSinceLastCheck()
    {
        Sql("DROP TABLE IF EXISTS country, currency");
        Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        // Germany is stamped now and France three days back. The assertion expects only Germany,
        // so the first check does not reach three days back.
        Sql("INSERT INTO country VALUES (1, 'Germany', now()), (2, 'France', now() - interval '3 days');" +
            "INSERT INTO currency (id, description) VALUES (7, 'Euro')");
        var synchronizer = new CommonCacheSynchronizer(new DBSettings { ConnectionString = ConnectionString });

        var changes = synchronizer.CheckDbChanges();

        Assert.Equal(new long?[] { 1 }, changes[CachedTableEnum.Country].Select(record => record.Id));
        Assert.Equal("Euro", changes[CachedTableEnum.Currency].Single().Description);
        // LastCheck must equal the newest updated_on read, which here is the currency row's.
        Assert.Equal(Sql("SELECT max(updated_on) FROM currency"), synchronizer.LastCheck);
        // With nothing newer than LastCheck, the result is null rather than an empty dictionary.
        Assert.Null(synchronizer.CheckDbChanges());

        // The appended x makes the password postgresx, so the connection fails and the check must
        // return null instead of throwing.
        var failing = new CommonCacheSynchronizer(new DBSettings { ConnectionString = ConnectionString + "x" });
        Assert.Null(failing.CheckDbChanges());
    }

    [Fact]
    public void SendMaintenanceMessagesBroadcastsOneUpdatePerRecordWithId()
    {
        // Enabling the messenger makes the constructor connect using the local defaults and
        // declare the CommonCache exchange. This has to happen before the exchange is bound below.
        var settings = new DBSettings { MessengerEnabled = true };
        var synchronizer = new CommonCacheSynchronizer(settings);
        using var channel = new ConnectionFactory().CreateConnection().CreateModel();
        // The server names this queue, and it must be bound before sending, because a fanout
        // exchange delivers only to queues bound at publish time.
        var queue = channel.QueueDeclare().QueueName;
        channel.QueueBind(queue, "CommonCache", "");
        var changes = new Dictionary<CachedTableEnum, List<BaseClass>>
        {
            [CachedTableEnum.Country] = [new BaseClass { Id = 1 }, new BaseClass()],
            [CachedTableEnum.Currency] = [new BaseClass { Id = 7 }]
        };

        // With sending disallowed, the record with Id 9 must not appear among the received
        // messages.
        settings.AllowToSendMaintenanceNotificationMessage = false;
        synchronizer.SendMaintenanceMessages(new() { [CachedTableEnum.Currency] = [new BaseClass { Id = 9 }] });
        settings.AllowToSendMaintenanceNotificationMessage = true;
        // The record without an Id produces no message, so only two are expected.
        synchronizer.SendMaintenanceMessages(changes);

        // Publishing does not wait for delivery, so the test pauses before reading the queue.
        Thread.Sleep(1000);
        var messages = new List<string>();
        // BasicGet with auto-acknowledge removes each message and returns null once the queue is
        // empty.
        for (BasicGetResult message; (message = channel.BasicGet(queue, true)) != null;)
        {
            messages.Add(Encoding.UTF8.GetString(message.Body.Span));
        }
        // JSON keeps property order and writes enums as numbers, for example Country as 1 and
        // Update as 0.
        Assert.Equal(new[] { "{\"CachedTable\":1,\"Id\":1,\"Action\":0}", "{\"CachedTable\":2,\"Id\":7,\"Action\":0}" }, messages);
    }

    [Fact]
    public void UnreachableBrokerTurnsMessengerOff()
    {
        // No broker listens on port 1, so connecting fails in the constructor. The constructor is
        // expected to clear MessengerEnabled rather than throw.
        var settings = new DBSettings { MessengerEnabled = true, MessengerPort = 1 };

        new CommonCacheSynchronizer(settings);

        Assert.False(settings.MessengerEnabled);
    }
}
