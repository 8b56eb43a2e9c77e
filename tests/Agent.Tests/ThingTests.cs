using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Autofac.Integration.SignalR;
using com.quararex.metadata;
using com.quararex.types;
using Microsoft.AspNet.SignalR;
using Zenlelio.PA.App.Service.Dependencies;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.FileUploadQueueModule;
using Zenlelio.PA.TWX.Shared.Domain.Services.Quararex;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;
using Zenlelio.PA.TWX.Shared.Quararex;
using Xunit;

namespace Agent.Tests
{
    /// <summary>Things of the agent, made by its ThingFactory, parse the instrument's log files.</summary>
    [Collection("agent folder")]
    public class ThingTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        private static async Task<ZenlelioClient> ConnectedClient()
        {
            Environment.SetEnvironmentVariable("TWX_PLATFORM_LOG", Path.Combine(Path.GetTempPath(), "platform-things.log"));
            Environment.SetEnvironmentVariable("TWX_CSDK_PATH", Path.Combine(Bin, "tw", "x64"));
            // The platform knows the EM thing of identifier 4711 and its remote properties.
            var model = Path.Combine(Path.GetTempPath(), "platform-things.txt");
            File.WriteAllText(model, "thing 4711 EM-4711\n" +
                                     "property EM-4711 SW_Firmware_Version STRING 7.0.0\n" +
                                     "property EM-4711 SendPropertyValuesInUTC0 BOOLEAN true\n" +
                                     "property EM-4711 LogFileRepository STRING SystemRepository\n");
            Environment.SetEnvironmentVariable("TWX_PLATFORM_THINGS", model);
            Directory.SetCurrentDirectory(Bin);
            if (!(GlobalHost.DependencyResolver is AutofacDependencyResolver))
            {
                var builder = new ContainerBuilder();
                builder.RegisterModule(new ServiceInjectionModule());
                // The upload queue keeps its jobs in a folder of the test run instead of ProgramData.
                var queueFolder = Path.Combine(Path.GetTempPath(), "agent-queue-" + Guid.NewGuid().ToString("N"));
                builder.Register(c => new FileUploadQueue(queueFolder)).As<IFileUploadQueue>().SingleInstance();
                GlobalHost.DependencyResolver = new AutofacDependencyResolver(builder.Build());
            }
            File.WriteAllText("appkey.json", "{ \"AppKey\": \"local-test-key\", \"Identifier\": \"4711\" }");
            var client = new TwxClientFactory().InitializeClient("settings.json", Settings(AssetType.EM));
            await client.startClientAsync();
            return client;
        }

        private static AppSettings Settings(AssetType type) => new AppSettings
        {
            ServerName = "wss://127.0.0.1:8443/Quararex/WS", AppKey = "local-test-key", Identifier = "4711",
            SystemType = type, ThingName = type + "-4711", RootCAPath = @"Certificate\DigiCert_Root.cer",
            ProxyInfo = new com.quararex.communications.client.ProxyInfo(), LogScanTimeInterval = 1440,
        };

        /// <summary>An instrument folder with one log directory, listed in the agent's LogFileHistory.json.</summary>
        private static string InstrumentLog(string type, string logName, string content)
        {
            var install = Path.Combine(Path.GetTempPath(), "instrument-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(install, "log"));
            var log = Path.Combine(install, "log", logName);
            File.WriteAllText(log, content);
            File.WriteAllText("LogFileHistory.json",
                "{ \"LogFileSettings\": { \"" + type + "\": { \"InstallDirectory\": [ " + Newtonsoft.Json.JsonConvert.ToString(install) + " ], " +
                "\"LogDirectories\": [ \"log\" ] } }, \"LogFileHistory\": { " + Newtonsoft.Json.JsonConvert.ToString(log) + ": 0 } }");
            return log;
        }

        [Fact]
        public async Task EmThingReadsFirmwareVersionsFromItsLogLines()
        {
            var client = await ConnectedClient();
            InstrumentLog("EM", "stage.log",
                "10:00:00 01-02-2024 L-REM Bios 2.1 Firmware 7.4.2\n" +
                "10:00:05 01-02-2024 Stage Hardware Version: HW-12\n" +
                "10:00:09 01-02-2024 Stage moved\n");

            var thing = (ZenlelioThingBase)new ThingFactory().GetThing(AssetType.EM, client, Settings(AssetType.EM), "3.2.0.0");
            // The platform defines the thing's remote properties.
            thing.defineProperty(new PropertyDefinition("SW_Firmware_Version", "", BaseTypes.STRING));
            thing.defineProperty(new PropertyDefinition("HW_Firmware_Version", "", BaseTypes.STRING));
            // As InitializeThing does once the platform has bound the thing.
            GlobalHost.DependencyResolver.Resolve<IFileUploadWorker>().SetUploadThing((ITwxVirtualThing)thing.GetBaseThing());
            thing.scanDevice();

            Assert.Equal("7.4.2", thing.getProperty("SW_Firmware_Version").getValue().getValue());
            // The platform got the thing's virtual directories by their names (C strings).
            Assert.Contains("*4711/AgentLog -> ", File.ReadAllText(Path.Combine(Path.GetTempPath(), "platform-things.log")));
            Assert.Equal("HW-12", thing.getProperty("HW_Firmware_Version").getValue().getValue());
        }

        [Theory]
        [InlineData(AssetType.LM, "LM")]
        [InlineData(AssetType.ZO, "ZO")]
        public async Task XmlLogThingReadsStatusValuesByTheRulesOfItsDefinitionFile(AssetType type, string logType)
        {
            var client = await ConnectedClient();
            // The definition file lies in "config" beside the agent's shared assembly.
            var config = Path.Combine(Path.GetDirectoryName(typeof(ZenlelioThingBase).Assembly.Location), "config");
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "EDD_XML.xml"),
                "<Configuration><ScanTasks><Action create-dataitem=\"Lamp_Hours\" dataitem-type=\"integer\">" +
                "<Status><Lamp><Hours /></Lamp></Status></Action></ScanTasks></Configuration>");
            InstrumentLog(logType, "status.xml",
                "<log4j:event logger=\"Status\" level=\"INFO\" timestamp=\"1706781600000\"><log4j:message><![CDATA[" +
                "<Status><Lamp><Hours>1234</Hours></Lamp></Status>]]></log4j:message></log4j:event>\n");

            var thing = (ZenlelioThingBase)new ThingFactory().GetThing(type, client, Settings(type), "3.2.0.0");
            thing.defineProperty(new PropertyDefinition("Lamp_Hours", "", BaseTypes.INTEGER));
            GlobalHost.DependencyResolver.Resolve<IFileUploadWorker>().SetUploadThing((ITwxVirtualThing)thing.GetBaseThing());
            thing.scanDevice();

            Assert.Equal(1234, thing.getProperty("Lamp_Hours").getValue().getValue());
        }

        [Fact]
        public async Task XrmThingPublishesTheNewRowsOfItsParameterDatabase()
        {
            var client = await ConnectedClient();
            var log = InstrumentLog("XRM", "xrm.log", "started\n");
            var db = Path.Combine(Path.GetDirectoryName(log), "parameters.db");
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + db + ";Version=3;"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "CREATE TABLE parameters (id INTEGER PRIMARY KEY, name TEXT, value TEXT, time TEXT, read TEXT);" +
                                          "INSERT INTO parameters (name, value, time, read) VALUES ('Tube_Voltage', '80', '2024-02-01 10:00:00', 'false');";
                    command.ExecuteNonQuery();
                }
            }

            var thing = (ZenlelioThingBase)new ThingFactory().GetThing(AssetType.XRM, client, Settings(AssetType.XRM), "3.2.0.0");
            thing.defineProperty(new PropertyDefinition("Tube_Voltage", "", BaseTypes.STRING));
            GlobalHost.DependencyResolver.Resolve<IFileUploadWorker>().SetUploadThing((ITwxVirtualThing)thing.GetBaseThing());
            thing.scanDevice();

            Assert.Equal("80", thing.getProperty("Tube_Voltage").getValue().getValue());
        }

        [Fact]
        public async Task ThingTakesItsNameAndPropertiesFromThePlatform()
        {
            var client = await ConnectedClient();
            InstrumentLog("EM", "stage.log", "started\n");

            var thing = (ZenlelioThingBase)new ThingFactory().GetThing(AssetType.EM, client, Settings(AssetType.EM), "3.2.0.0");
            thing.InitializeThing();

            Assert.True(thing.isInitialized());
            Assert.Equal("7.0.0", thing.getProperty("SW_Firmware_Version").getValue().getValue());
        }

        [Fact]
        public void ClientFactoryFailureIsTheCauseOfTheFailedClientResolve()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ServiceInjectionModule());
            builder.RegisterInstance(new UnavailableClientFactory()).As<IThingClientFactory>();
            using (var container = builder.Build())
            {
                var e = Assert.ThrowsAny<Autofac.Core.DependencyResolutionException>(() => container.Resolve<IThingClient>());
                Assert.IsType<InvalidOperationException>(e.GetBaseException());
            }
        }

        /// <summary>A ZDT thing's upload worker dequeues while the hub queues a new job.</summary>
        [Fact]
        public void JobQueuedWhileAnotherIsDequeuedStaysSaved()
        {
            var store = new HeldJobStore();
            var queue = new ApplicationQueue<ZDTSettings>(store);
            queue.Enqueue(new ZDTSettings("app", "first.zip", Priority.High, 1));
            store.Hold = true;

            var dequeue = Task.Run(() => queue.Dequeue());
            Assert.True(store.InSave.Wait(5000));
            var enqueue = Task.Run(() => queue.Enqueue(new ZDTSettings("app", "second.zip", Priority.High, 1)));
            Task.WaitAll(dequeue, enqueue);

            Assert.Equal(new[] { "second.zip" }, store.Saved.Select(j => j.FilePath));
        }

        [Fact]
        public void JobQueuedForAnEarlierApplicationLeavesThePeekedJobToDequeue()
        {
            var queue = new ApplicationQueue<ZDTSettings>(new HeldJobStore());
            queue.Enqueue(new ZDTSettings("b-app", "b.zip", Priority.High, 1));
            var peeked = queue.Peek();
            queue.Enqueue(new ZDTSettings("a-app", "a.zip", Priority.High, 1));

            Assert.Same(peeked, queue.Dequeue());
        }

        private class UnavailableClientFactory : IThingClientFactory
        {
            public IThingClient Create() => throw new InvalidOperationException("no client in this registry state");
        }

        /// <summary>Keeps the last saved job list; once held, the first save waits up to a second for a save made after it.</summary>
        private class HeldJobStore : IJobPersistenceManager<ZDTSettings>
        {
            public bool Hold;
            public readonly System.Threading.ManualResetEventSlim InSave = new System.Threading.ManualResetEventSlim();
            private readonly System.Threading.ManualResetEventSlim otherSaved = new System.Threading.ManualResetEventSlim();
            public IList<ZDTSettings> Saved = new List<ZDTSettings>();

            public IList<ZDTSettings> Load() => new List<ZDTSettings>();

            public void Save(IList<ZDTSettings> jobs)
            {
                if (Hold && !InSave.IsSet)
                {
                    InSave.Set();
                    otherSaved.Wait(1000);
                    Saved = jobs;
                }
                else
                {
                    Saved = jobs;
                    if (Hold) otherSaved.Set();
                }
            }
        }
    }
}
