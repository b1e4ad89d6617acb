/*
 * Runs a worker type through a timed loop: Start creates it, calls Initialize once, then repeats
 * Cycle with pauses until its lifespan has passed, and finally calls Stop. Settings load from a
 * JSON file named after the settings type, and MqSettings builds a writer that publishes raw bytes
 * to one exchange.
 */
using System;
using System.IO;
using System.Text.Json;
using RabbitMQ.Client;

namespace Foundry.IntegrationGateway.Common.ClientApi;

public abstract class Starter
{
    protected TimeSpan LifeSpan { get; set; }
    protected TimeSpan CycleInterval { get; set; }
    protected abstract void Initialize(string[] args = null);
    protected abstract void Cycle();
    protected abstract void Stop();
    protected static void ReportConsole(string text) => Console.WriteLine(text);

    public static void Start<T>(string[] args) where T : Starter, new()
    {
        var starter = new T();
        // The deadline is fixed before Initialize, so time spent initializing counts against the
        // lifespan.
        var end = DateTime.Now + starter.LifeSpan;
        starter.Initialize(args);
        while (true)
        {
            try { starter.Cycle(); }
            catch (Exception e) { ReportConsole(e.Message); }
            // The check follows the cycle, so a zero lifespan still runs exactly one cycle.
            if (DateTime.Now >= end) break;
            System.Threading.Thread.Sleep(starter.CycleInterval);
        }
        starter.Stop();
    }
}

public class AppSettings { }

public static class App<T> where T : AppSettings
{
    /// <summary>
    /// Loaded once per settings type on first access, e.g. MqSettings reads MqSettings.json from
    /// the application base directory.
    /// </summary>
    public static T Instance { get; } = JsonSerializer.Deserialize<T>(File.ReadAllText(AppContext.BaseDirectory + typeof(T).Name + ".json"));
}

public class MqSettings : AppSettings
{
    public string HostName { get; set; }
    public string WriteToExchangeName { get; set; }
    public MqWriter CreateToEndPoint() => new(new ConnectionFactory { HostName = HostName }.CreateConnection(), WriteToExchangeName);
}

public class MqWriter(IConnection connection, string writeToExchangeName) : IDisposable
{
    readonly IModel _channel = connection.CreateModel();
    public string WriteToExchangeName => writeToExchangeName;
    /// <summary>
    /// Publishes with an empty routing key and no message properties.
    /// </summary>
    public void WriteTo(byte[] message) => _channel.BasicPublish(WriteToExchangeName, "", null, message);
    public void Dispose() => connection.Dispose();
}
