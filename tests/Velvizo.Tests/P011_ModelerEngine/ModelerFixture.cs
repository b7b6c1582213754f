using System;
using System.IO;
using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Windows;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    // The shared fixture of the modeler's tests, joined as the README's example joins the engine:
    // a Firebird master database installed through Factory.GetInstaller, a session from
    // Factory.OpenSession, and a solution made by CreateSolution (with its test environment),
    // opened. The settings go to a temporary XDG_DATA_HOME; the database files (the Firebird
    // adapter keeps them under CommonApplicationData, /usr/share/Velvizo Software/Firebird on
    // Mono) are named after Prefix and dropped at the end.
    [CollectionDefinition(nameof(ModelerCollection), DisableParallelization = true)]
    public class ModelerCollection : ICollectionFixture<ModelerFixture> { }

    public sealed class ModelerFixture : IDisposable
    {
        public readonly WinPlatform Node = new WinPlatform();
        public readonly string Prefix = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly IService Service;
        public readonly long SolutionId;
        public readonly long EnvironmentId;
        public readonly string EnvironmentName;
        public string MasterName => Prefix + "m";
        public string SolutionName => Prefix + "s";
        readonly string _oldData = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string _data;

        public ModelerFixture()
        {
            _data = Path.Combine(Path.GetTempPath(), "velvizo-" + Prefix);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", _data);
            var info = new SetupInfo { MasterDbType = DatabaseAdapterType.Firebird, ServerName = "", MasterDbName = MasterName };
            info.MasterDbCredentials.Authenticated = true;
            Assert.True(Factory.GetInstaller(Node).Install(true, info, out string error), error);
            Service = Factory.OpenSession(Node, out error);
            Assert.True(Service != null, error);
            var create = Service.CommandFactory.CreateSolution();
            create.Request.Name = SolutionName;
            create.Request.FillDefaults = true;
            create.Request.EnvironmentDatabase = DatabaseAdapterType.Firebird;
            Run(create);
            SolutionId = create.Response.SolutionId;
            var list = Service.CommandFactory.ListEnvironments();
            list.Request.SolutionId = SolutionId;
            Run(list);
            EnvironmentId = list.Response.Environments[0].Id;
            EnvironmentName = list.Response.Environments[0].Name;
            Assert.True(Service.LoginSolution(SolutionId, out error), error);
        }

        // Runs a command as the IDE does and fails the test with its message when it fails.
        public T Run<T>(T command) where T : ICommand
        {
            Service.ExecuteDebug(command);
            Assert.True(command.GetResponse().Success, command.GetResponse().UserErrorMessage);
            return command;
        }

        // Runs a command that must refuse its input, and gives its message.
        public string Refused(ICommand command)
        {
            Service.ExecuteDebug(command);
            Assert.False(command.GetResponse().Success);
            return command.GetResponse().UserErrorMessage;
        }

        public long Package(string name)
        {
            var package = Service.CommandFactory.CreatePackage();
            package.Request.Name = name;
            package.Request.Description = "";
            return Run(package).Response.PackageId;
        }

        public bool DatabaseExists(string name) => DatabaseManager.CreateAdapter(Node, DatabaseAdapterType.Firebird).CheckDatabase(name);

        public void Dispose()
        {
            Service.Dispose();
            var adapter = DatabaseManager.CreateAdapter(Node, DatabaseAdapterType.Firebird);
            var folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Velvizo Software", "Firebird");
            foreach (var file in Directory.GetFiles(folder, Prefix + "*.fdb"))
                adapter.DropDatabase(Path.GetFileNameWithoutExtension(file));
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldData);
            if (Directory.Exists(_data)) Directory.Delete(_data, true);
        }
    }
}
