/*
 * Command-line sample that reads changed cached records from the database given as the first
 * argument, prints each as table, id and description, broadcasts maintenance messages for them
 * when a broker host is given, and prints the last check time.
 */
using System;
using JalneNia.CommonCacheSynchronization;
using JalneNia.DatabaseProvider;
using log4net.Config;

// Usage: dotnet run --project example -- "<connection string>" [<RabbitMQ host>]
BasicConfigurator.Configure();

var settings = new DBSettings { ConnectionString = args[0] };
if (args.Length > 1)
{
    settings.MessengerEnabled = true;
    settings.MessengerHost = args[1];
}

var synchronizer = new CommonCacheSynchronizer(settings);
var changes = synchronizer.CheckDbChanges();
// CheckDbChanges can return null, for example when nothing changed or the database fails, so an
// empty dictionary is looped over instead.
foreach (var table in changes ?? new())
{
    foreach (var record in table.Value)
    {
        Console.WriteLine($"{table.Key} {record.Id} {record.Description}");
    }
}

synchronizer.SendMaintenanceMessages(changes);
Console.WriteLine($"LastCheck: {synchronizer.LastCheck}");
