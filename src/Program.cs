/*
 * Polls a configured directory on a fixed cycle and sends the bytes of each file whose name ends
 * with the configured extension, in any case, as one message to a queue endpoint. Each file is
 * then deleted, or renamed with an ".old" suffix. The queue writer is created in Initialize, used
 * by every Cycle and disposed in Stop.
 */
using System;
using System.IO;
using System.Linq;
using Foundry.IntegrationGateway.Common.ClientApi;

namespace Foundry.IntegrationGateway.Components.DiskReader
{
    public class Program : Starter
    {
        MqWriter _toMq;
        public Program()
        {
            LifeSpan = App<Settings>.Instance.LifeSpan;
            CycleInterval = App<Settings>.Instance.CycleTime;

        }
        static void Main(string[] args) => Start<Program>(args);

        protected override void Initialize(string[] args = null)
            => _toMq = App<MqSettings>.Instance.CreateToEndPoint();

        protected override void Cycle()
        {
            ReportConsole("Checking for files...");
            // Only the top directory is searched, and the suffix test runs on the lower-cased full
            // path, so "a.TXT" matches ".txt".
            var files = Directory.GetFiles(App<Settings>.Instance.Path).Where(c => c.ToLower().EndsWith(App<Settings>.Instance.FileExtension.ToLower())).ToList();
            foreach (var file in files)
            {
                var bytes = File.ReadAllBytes(file);
                ReportConsole($"File {Path.GetFileName(file)} read - {bytes.Length} bytes written to [{_toMq.WriteToExchangeName}]");
                _toMq.WriteTo(bytes);
                // When deletion is off, the move's overwrite flag replaces any existing "name.old"
                // from an earlier cycle.
                if (App<Settings>.Instance.IsDeleteReadFiles) File.Delete(file);
                else File.Move(file, file + ".old", true);
            }
        }

        protected override void Stop() => _toMq.Dispose();
    }


    public class Settings : AppSettings
    {
        public string Path { get; set; }
        public string FileExtension { get; set; }
        public bool IsDeleteReadFiles { get; set; }
        public TimeSpan CycleTime { get; set; }
        public TimeSpan LifeSpan { get; set; }
    }
}
