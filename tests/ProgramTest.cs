/*
 * Builds a temporary folder, runs Program for a single cycle, and checks what reached a fanout
 * queue and which files remain.
 */
using Foundry.IntegrationGateway.Common.ClientApi;
using Foundry.IntegrationGateway.Components.DiskReader;
using RabbitMQ.Client;

[TestClass]
public class ProgramTest
{
    [TestMethod]
    public void SendsMatchingFileAndRenamesIt()
    {
        var path = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(path + "/a.TXT", "a");
        File.WriteAllText(path + "/b.csv", "b");
        File.WriteAllText(path + "/a.TXT.old", "");
        App<Settings>.Instance.Path = path;
        // A zero lifespan makes Start run one cycle and then stop.
        App<Settings>.Instance.LifeSpan = TimeSpan.Zero;
        using var channel = new ConnectionFactory().CreateConnection().CreateModel();
        // The server-named queue is bound before the run so the published message is captured.
        var queue = channel.QueueDeclare().QueueName;
        channel.QueueBind(queue, "amq.fanout", "");
        Starter.Start<Program>([]);
        // The message must equal the renamed file's bytes.
        CollectionAssert.AreEqual(File.ReadAllBytes(path + "/a.TXT.old"), channel.BasicGet(queue, true).Body.ToArray());
        Assert.IsTrue(File.Exists(path + "/b.csv"));
    }
}
