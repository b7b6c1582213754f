/*
 * These are integration tests for the execution web server, the host that runs site buckets from
 * saved settings, the host's control proxy, and the built service running under mono-service. A
 * MemoryDB database holding the compiled form Main.Home is built once per process and shared by
 * the tests that do not name another database. Each test points XDG_DATA_HOME at its own temporary
 * folder and restores it afterwards. The tests run one at a time because they change process-wide
 * environment variables and open listeners. The Firebird test stores the same compiled form in an
 * embedded database, which the service then serves from its own process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Velvizo.Adapters.Firebird;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.Database.Structure;
using Velvizo.Execution;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Front;
using Velvizo.MemoryDB.Adapter;
using Velvizo.ModelerEngine.Node;
using Velvizo.Standalone.Settings;
using Velvizo.Windows;
using Velvizo.Windows.Host;
using Xunit;

namespace Velvizo.Tests.P002_ServiceMain
{
    /// <summary>
    /// DisableParallelization keeps these tests from running together, since each one rewrites
    /// XDG_DATA_HOME for the whole process.
    /// </summary>
    [CollectionDefinition(nameof(ServiceTests), DisableParallelization = true)]
    public class ServiceCollection { }

    // The settings go to a temporary XDG_DATA_HOME (Mono's LocalApplicationData). The sites' environment
    // is a MemoryDB database of this process holding the main form Main.Home, compiled and saved as 011's
    // CompilerBridge does; the host's control endpoint is on the HostPort of App.config.
    [Collection(nameof(ServiceTests))]
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Built lazily on first use and then reused by every test in the process. The GUID gives
        /// the database a name that no other MemoryDB database in this process uses.
        /// </summary>
        static readonly Lazy<string> Environment = new Lazy<string>(() => SaveForm(MemFactory.CreateAdapter(), "Site" + Guid.NewGuid().ToString("N")));
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a folder of its own.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "velvizo-p002-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read when the field is initialised, before the constructor replaces the variable, so
        /// Dispose can put the old value back (null included).
        /// </summary>
        readonly string _oldData = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly WinPlatform _platform = new WinPlatform();

        public ServiceTests() => System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);

        public void Dispose()
        {
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldData);
            // The folder may never have been created if the test saved nothing, hence the
            // existence check.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Parses a single click handler into the Home form of package Main, compiles it, and
        /// checks that there were no errors. It then creates the database, creates package 1, and
        /// stores the module's bytecode under object id 12. Package 1/Main and object 12/Home must
        /// match the values that the server test passes to the Launcher and that Site puts in
        /// MainForm.
        /// </summary>
        static string SaveForm(IAdapter adapter, string name)
        {
            var specs = StructureFactory.CreateDatabaseSpecsBuilder();
            specs.AddPackage(1, "Main");
            var system = new CompiledSystem();
            var section = new CompiledFormSection { MainForm = true, Title = "Home", StaticHtml = "<body><button id=\"go\">Go</button></body>" };
            // The Parser receives the same package id and name and object id and name under which
            // the bytecode is stored below.
            new Parser(1, "Main", 12, "Home", new Language()).ParseForm("event go.OnClick(a, b) { go.addclass(\"done\"); }", section, out var form);
            var compiler = new ModuleCompiler(system);
            compiler.AddModule(form);
            compiler.Run();
            // Stopping here keeps a module that failed to compile from being stored and served.
            Assert.Empty(form.Errors.List);
            using (var cnx = adapter.CreateDatabase(name, null))
            using (var tx = cnx.BeginTransaction())
            {
                tx.CreatePackage(specs.Specs, 1);
                // The bytecode is written from the compiled module found by name in the system
                // that ModuleCompiler filled.
                tx.CopyCompiled(new BinarySpecs { CompiledId = 12, PackageId = 1, CompiledName = "Home", CompileType = (int)UserObjectType.Form, Bytecode = new BytecodeWriter<CompiledModule>(system.Packages.GetFromName("Main").Modules.GetFromName("Home")).WriteToBinary() });
                tx.Commit();
            }
            return name;
        }

        /// <summary>
        /// Opens a server on a random port, closes it at once, and returns the port it had. The
        /// port was free at the moment of the call.
        /// </summary>
        int FreePort()
        {
            _platform.CreateRandomPortServer(out string prefix).Dispose();
            return new Uri(prefix).Port;
        }

        /// <summary>
        /// Uses the shared MemoryDB database unless another name is given. The tests pass "missing"
        /// to get a site whose database does not exist.
        /// </summary>
        SiteRecord Site(int port, string database = null)
        {
            var site = SiteRecord.CreateEmptyRecord();
            site.Bucket.Address = "127.0.0.1";
            site.Bucket.Port = port;
            site.Environment.ServerType = DatabaseAdapterType.MemoryDB;
            site.Environment.DatabaseName = database ?? Environment.Value;
            site.MainForm.PackageName = "Main";
            site.MainForm.ObjectName = "Home";
            return site;
        }

        /// <summary>
        /// Proxy is set to null so local requests go straight to the server. Redirects are not
        /// followed, so a 302 and its Location header can be checked. An error status comes back as
        /// a normal response. A request that gets no response at all, such as a refused connection,
        /// still throws WebException, and the tests use that to prove a server is down.
        /// </summary>
        static HttpWebResponse Send(string url, CookieContainer cookies = null, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = null;
            request.AllowAutoRedirect = false;
            request.Timeout = 10000;
            // With no container given, a new empty one is used, so the request carries no session
            // cookie.
            request.CookieContainer = cookies ?? new CookieContainer();
            if (body != null)
            {
                request.Method = "POST";
                var data = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
            }
            try { return (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
        }

        static string Read(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream())) return reader.ReadToEnd();
        }

        [Fact]
        public void ServerAnswersPageEventWithItsCookieAndNotFound()
        {
            // Loads every compiled object stored in the shared database into a new CompiledSystem,
            // which the Launcher then runs.
            var system = new CompiledSystem();
            using (var cnx = MemFactory.CreateAdapter().OpenDatabase(Environment.Value))
                new CompiledObjectsLoader(system).LoadAll(cnx);
            var prefix = "http://127.0.0.1:" + FreePort() + "/";
            using (var launcher = new Launcher(new Launcher.Parameters { Node = _platform, System = system, Adapter = MemFactory.CreateAdapter(), DatabaseName = Environment.Value, Prefix = prefix, PackageId = 1, PackageName = "Main", ObjectId = 12, ObjectName = "Home" }))
            {
                // RunAndCatch returning Completed means the server has started listening on the
                // prefix.
                Assert.Equal(ExecutionResultType.Completed, launcher.RunAndCatch().ResultType);
                var cookies = new CookieContainer();
                var page = Read(Send(prefix + "Main/Home", cookies));
                Assert.Contains("id=\"go\"", page);
                // The first page sets the connection cookie, and the later event post must send it
                // back.
                Assert.NotNull(cookies.GetCookies(new Uri(prefix))[Connections.CookieConnectionId]);
                // The page's script holds the document id as the first argument of new
                // GT.Document('…', …). That id is put into the d parameter of every request for
                // this document.
                var document = prefix + "Main/Home?d=" + Regex.Match(page, @"new GT\.Document\('(\w+)',").Groups[1].Value;
                var post = document + "&p=_0_";
                // The event names the element "go" and its OnClick event. The reply is expected to
                // contain "done", which shows that the handler's addclass ran.
                var arrow = "{\"ElementId\":\"go\",\"EventName\":\"OnClick\",\"Elements\":[]}";
                var reply = Send(post, cookies, arrow);
                Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
                Assert.Contains("done", Read(reply));
                // Without the session's cookie the page is not found.
                Assert.Equal(HttpStatusCode.NotFound, Send(post, null, arrow).StatusCode);
                // A form name that the package does not have also gives 404.
                Assert.Equal(HttpStatusCode.NotFound, Send(prefix + "Main/Nothing", cookies).StatusCode);
                // The page's scripts come from static/ beside the program.
                Assert.Contains("GT.Document", Read(Send(prefix + "gtscripts/gt/main.js?v=1")));
                // The keep-alive handler writes no reply; the server closes it.
                Assert.Equal(HttpStatusCode.OK, Send(document + "&p=_live", cookies, "").StatusCode);
            }
        }

        [Fact]
        public void HostServesEnabledBucketsAndLeavesThemEnabledWhenClosed()
        {
            // Three buckets go into the settings under their prefixes: a working site, a site
            // whose database is "missing", and a redirect.
            var site = Site(FreePort());
            var broken = Site(FreePort(), "missing");
            var redirect = RedirectRecord.CreateEmptyRecord();
            redirect.Bucket.Address = "127.0.0.1";
            redirect.Bucket.Port = FreePort();
            redirect.Target = "http://127.0.0.1:9/new/";
            var settings = new VelvizoSettings();
            foreach (var bucket in new BaseBucket[] { site, broken, redirect })
            {
                bucket.Enabled = true;
                // GetPrefix is the settings key, and the host and proxy look buckets up by it.
                settings.Buckets[bucket.GetPrefix()] = bucket;
            }
            settings.Save();

            var host = new VelvizoHost(_platform);
            host.Open();
            try
            {
                // The bucket whose database is missing is logged; the others start.
                Assert.Contains("id=\"go\"", Read(Send(site.GetPrefix())));
                var moved = Send(redirect.GetPrefix() + "a/b");
                Assert.Equal(HttpStatusCode.Found, moved.StatusCode);
                Assert.Equal("http://127.0.0.1:9/new/a/b", moved.Headers["Location"]);
            }
            finally { host.Close(); }
            // After Close, nothing listens on the site's port, so Send gets no response and
            // throws.
            Assert.Throws<WebException>(() => Send(site.GetPrefix()));
            // Close stops the buckets but leaves the Enabled flags saved in the settings
            // unchanged.
            Assert.All(VelvizoSettings.Load().Buckets.Values, b => Assert.True(b.Enabled));
        }

        [Fact]
        public void ProxyManagesSitesAndRefusesTakenNamesAndRunningSites()
        {
            var running = Site(FreePort());
            running.Enabled = true;
            var settings = new VelvizoSettings();
            settings.Buckets[running.GetPrefix()] = running;
            settings.Save();
            var host = new VelvizoHost(_platform);
            host.Open();
            // The proxy talks to the host's control endpoint, and errors on the host side reach
            // the caller as FaultException.
            var proxy = _platform.CreateHostProxy();
            try
            {
                // Only the running site is in the settings at this point.
                Assert.Equal(new[] { running.GetPrefix() }, proxy.LoadSettings().Buckets.Keys);
                var site = Site(FreePort());
                proxy.AddBucket(site);
                // Adding a second bucket under the same prefix is refused.
                Assert.Equal("Key already exist in settings", Assert.Throws<FaultException>(() => proxy.AddBucket(site)).Message);
                // Changing a bucket that is running is refused; the test checks only the start of
                // the message.
                Assert.StartsWith("É necessário desativar", Assert.Throws<FaultException>(() => proxy.ModifyBucket(running.GetPrefix(), running)).Message);
                // A second server on the running site's address fails in the launcher: refused, the first one goes on.
                Assert.NotEmpty(Assert.Throws<FaultException>(() => proxy.Start(running.GetPrefix())).Message);
                Assert.Contains("id=\"go\"", Read(Send(running.GetPrefix())));
                // The old prefix is kept because changing the port changes GetPrefix, and
                // ModifyBucket finds the bucket by its old key.
                var name = site.GetPrefix();
                site.Bucket.Port = FreePort();
                proxy.ModifyBucket(name, site);
                proxy.Start(site.GetPrefix());
                Assert.Contains("id=\"go\"", Read(Send(site.GetPrefix())));
                Assert.Equal("Cannot delete site in execution", Assert.Throws<FaultException>(() => proxy.DeleteBucket(site.GetPrefix())).Message);
                proxy.Stop(site.GetPrefix());
                Assert.Throws<WebException>(() => Send(site.GetPrefix()));
                // TestConnection reports success through its return value and, on failure, gives
                // the reason in error. The site on port 1 with a "missing" database must fail with
                // a non-empty reason.
                Assert.True(proxy.TestConnection(site, out string error));
                Assert.False(proxy.TestConnection(Site(1, "missing"), out error));
                Assert.NotEmpty(error);
                proxy.DeleteBucket(site.GetPrefix());
                // After the delete, the settings hold only the running site again.
                Assert.Equal(new[] { running.GetPrefix() }, proxy.LoadSettings().Buckets.Keys);
            }
            finally
            {
                proxy.Close();
                host.Close();
            }
        }

        /// <summary>
        /// kill from libc sends a signal to a process. Signal 15 is SIGTERM.
        /// </summary>
        [DllImport("libc", EntryPoint = "kill")]
        static extern int Kill(int pid, int signal);

        // Runs the built service under mono-service, with this test's settings folder and config (HostPort,
        // FirebirdClientLibrary), until it answers; then stops it as the README does. The service runs from a
        // folder of its own and finds the other assemblies through MONO_PATH.
        void RunService(Action<IHostProxy> whileRunning)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var lockFile = Path.Combine(_dir, "service.lock");
            Directory.CreateDirectory(_dir);
            File.Copy(Path.Combine(bin, "Velvizo.Service.Main.exe"), Path.Combine(_dir, "Velvizo.Service.Main.exe"));
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(_dir, "Velvizo.Service.Main.exe.config"));
            var start = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + _dir + " Velvizo.Service.Main.exe") { UseShellExecute = false, WorkingDirectory = _dir };
            start.EnvironmentVariables["MONO_PATH"] = bin;
            start.EnvironmentVariables["HOME"] = _dir;
            start.EnvironmentVariables["XDG_DATA_HOME"] = _dir;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_dir, "config");
            Process.Start(start).WaitForExit();
            var proxy = _platform.CreateHostProxy();
            // Retries Ping every 200 ms. Once i reaches 100, the filter no longer catches the
            // WebException, so it escapes and fails the test after about 20 seconds.
            for (var i = 0; ; i++)
            {
                try { proxy.Ping(); break; }
                catch (WebException) when (i < 100) { Thread.Sleep(200); }
            }
            whileRunning(proxy);
            // mono-service takes SIGTERM (and runs OnStop) once OnStart has returned: wait until the
            // process catches it (bit 15 of SigCgt).
            var pid = File.ReadAllText(lockFile).Trim();
            // SigCgt is a hexadecimal mask of caught signals, in which signal n is bit n−1. So
            // 0x4000 is set once SIGTERM has a handler.
            while ((Convert.ToUInt64(Regex.Match(File.ReadAllText("/proc/" + pid + "/status"), @"SigCgt:\s*(\w+)").Groups[1].Value, 16) & 0x4000) == 0)
                Thread.Sleep(100);
            Kill(int.Parse(pid), 15);
            // It has ended once its /proc entry is gone or a zombie.
            Func<bool> running = () => File.Exists("/proc/" + pid + "/stat") && !File.ReadAllText("/proc/" + pid + "/stat").Contains(") Z");
            for (var i = 0; running() && i < 100; i++) Thread.Sleep(200);
            Assert.False(running());
            // A stop that completes normally removes the lock file.
            Assert.False(File.Exists(lockFile));
            // The control endpoint must be gone as well.
            Assert.Throws<WebException>(() => proxy.Ping());
        }

        [Fact]
        public void ServiceStartsUnderMonoServiceAndStops()
        {
            // No buckets were saved, so the service starts with empty settings.
            RunService(proxy => Assert.Empty(proxy.LoadSettings().Buckets));
        }

        // The environment is an embedded Firebird database, which the service opens in its own process.
        [Fact]
        public void ServiceServesTheMainFormOfASavedFirebirdSite()
        {
            // The database name is shortened to eight hex characters after the "vs" prefix.
            var site = Site(FreePort(), "vs" + Guid.NewGuid().ToString("N").Substring(0, 8));
            site.Environment.ServerType = DatabaseAdapterType.Firebird;
            site.Enabled = true;
            var settings = new VelvizoSettings();
            settings.Buckets[site.GetPrefix()] = site;
            settings.Save();
            var adapter = FireFactory.CreateAdapter(_platform);
            // The form is stored by this process, through the Firebird adapter, under the site's
            // database name.
            SaveForm(adapter, site.Environment.DatabaseName);
            // This process's pooled connections to the file are released before the service opens
            // the database.
            adapter.ClearConnectionPool(site.Environment.DatabaseName);
            try
            {
                // A new connection after a page still finds the client library of the appSettings.
                RunService(proxy => { Assert.Contains("id=\"go\"", Read(Send(site.GetPrefix()))); Assert.True(proxy.TestConnection(site, out string error), error); });
            }
            finally { adapter.DropDatabase(site.Environment.DatabaseName); }
        }

        [Fact]
        public void FileProcessesNameThisProcessWhileItHoldsTheFile()
        {
            Directory.CreateDirectory(_dir);
            var file = Path.Combine(_dir, "held.fdb");
            using (File.Create(file))
                Assert.Contains(" (" + Process.GetCurrentProcess().Id + ")", string.Join("|", _platform.GetFileProcesses(file)));
            // Once the stream is closed, no process holds the file.
            Assert.Empty(_platform.GetFileProcesses(file));
        }
    }
}
