/*
 * Runs the modeler engine's command path from a console. Each command comes from the session's
 * command factory, has its Request filled, runs through ExecuteDebug, and has its Response passed
 * to Check, which stops the process at the first failure. Ids move forward from response to
 * request: the solution id selects the environments and the solution to open, the package id is
 * the parent of the table, module and form, and the first environment is both the deploy target
 * and the site's database. The session is disposed before the site is published, and from then on
 * only the WinPlatform instance is used.
 */
using System;
using System.Net;
using Velvizo.Database.Manager;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Tables;
using Velvizo.ModelerEngine.Transport;
using Velvizo.ModelerEngine.Commands.Transport;
using Velvizo.ModelerEngine.Node;
using Velvizo.Standalone.Settings;
using Velvizo.Windows;
using Velvizo.Windows.Host;

namespace Velvizo.Example
{
    // Does the IDE's part on the main path: installs a Firebird master database, logs in, creates
    // a solution with its environment, adds a table, a module and a form, compiles, deploys to the
    // environment and publishes the form as a site through the service's host proxy.
    static class Program
    {
        /// <summary>
        /// Prints the step label with "ok" or the response's user error. On failure it ends the
        /// process with exit code 1, so every later step can rely on all earlier responses having
        /// succeeded.
        /// </summary>
        static void Check(IResponse response, string step)
        {
            Console.WriteLine(step + ": " + (response.Success ? "ok" : response.UserErrorMessage));
            if (!response.Success) System.Environment.Exit(1);
        }

        // Arguments: [name] [port] [--host]; by default the solution "Shop", its master database
        // "ShopMaster", and the site on http://127.0.0.1:8090/.
        static void Main(string[] args)
        {
            // The flag may appear in any position. It is read first and then removed, so the name
            // and port keep indexes 0 and 1; for example, "Demo --host 9000" gives inProcess true,
            // name Demo and port 9000.
            bool inProcess = Array.IndexOf(args, "--host") >= 0;
            args = Array.FindAll(args, a => a != "--host");
            string name = args.Length > 0 ? args[0] : "Shop";
            // int.Parse throws on a port that is not a number instead of falling back to 8090.
            int port = args.Length > 1 ? int.Parse(args[1]) : 8090;
            var node = new WinPlatform();

            // The master database is named after the solution, so a default run installs
            // ShopMaster.
            var info = new SetupInfo { MasterDbType = DatabaseAdapterType.Firebird, ServerName = "", MasterDbName = name + "Master" };
            info.MasterDbCredentials.Authenticated = true;
            // Install and login failures print their error and return normally, unlike Check,
            // which exits with code 1.
            if (!Factory.GetInstaller(node).Install(true, info, out string error)) { Console.WriteLine("install: " + error); return; }
            IService service = Factory.OpenSession(node, out error);
            if (service == null) { Console.WriteLine("login: " + error); return; }

            var solution = service.CommandFactory.CreateSolution();
            solution.Request.Name = name;
            solution.Request.FillDefaults = true;
            solution.Request.EnvironmentDatabase = DatabaseAdapterType.Firebird;
            service.ExecuteDebug(solution);
            Check(solution.Response, "create solution");

            var environments = service.CommandFactory.ListEnvironments();
            environments.Request.SolutionId = solution.Response.SolutionId;
            service.ExecuteDebug(environments);
            // The first environment listed for the new solution is the one that is later deployed
            // to and served, and its name becomes the site's database name.
            Check(environments.Response, "environment " + environments.Response.Environments[0].Name);
            // The commands that follow carry no solution id, so they act on the solution opened
            // here.
            if (!service.LoginSolution(solution.Response.SolutionId, out error)) { Console.WriteLine("open solution: " + error); return; }

            var package = service.CommandFactory.CreatePackage();
            package.Request.Name = "Main";
            package.Request.Description = "";
            service.ExecuteDebug(package);
            Check(package.Response, "create package");

            var table = service.CommandFactory.CreateTable();
            table.BlankValues();
            // TableInfoBuilder writes into the request's own TableInfo, so the field added here
            // goes out with the command.
            new TableInfoBuilder(table.Request.TableInfo).AddFieldSelf(2, "Name", DBDataTypes.DBTypeString, 30, 0);
            table.Request.ObjectInfo.Name = "Customers";
            table.Request.ObjectInfo.ParentId = package.Response.PackageId;
            table.Request.ObjectInfo.ParentType = ContainerType.Package;
            table.Request.ObjectInfo.Description = "";
            service.ExecuteDebug(table);
            Check(table.Response, "create table");

            var module = service.CommandFactory.CreateModule();
            module.Request.ObjectInfo.Name = "Lib";
            module.Request.ObjectInfo.ParentId = package.Response.PackageId;
            module.Request.ObjectInfo.ParentType = ContainerType.Package;
            module.Request.ObjectInfo.Description = "";
            service.ExecuteDebug(module);
            Check(module.Response, "create module");
            // The module's code is set by a second command, addressed by the id that the create
            // command returned.
            var code = service.CommandFactory.ModifyModule();
            code.Request.ModuleId = module.Response.ModuleId;
            code.Request.TextCode = "public function greet(n) { return \"Hello, \" & n; }";
            service.ExecuteDebug(code);
            Check(code.Response, "modify module");

            var form = service.CommandFactory.CreateForm();
            form.Request.ObjectInfo.Name = "Home";
            form.Request.ObjectInfo.ParentId = package.Response.PackageId;
            form.Request.ObjectInfo.ParentType = ContainerType.Package;
            form.Request.ObjectInfo.Description = "";
            service.ExecuteDebug(form);
            Check(form.Response, "create form");
            var page = service.CommandFactory.ModifyForm();
            // Only the form id is set in ObjectInfo, and SkipObjectInfo is true, so the name and
            // description given at creation stay as they are.
            page.Request.ObjectInfo.Id = form.Response.FormId;
            page.Request.SkipObjectInfo = true;
            page.Request.Main = true;
            page.Request.Title = "Home";
            page.Request.BodyOuterHtml = "<body><h1>Welcome</h1><p id=\"greeting\"></p></body>";
            page.Request.Code = "";
            page.Request.Favicon = "";
            service.ExecuteDebug(page);
            Check(page.Response, "modify form");

            var compile = service.CommandFactory.Compile();
            service.ExecuteDebug(compile);
            // The label reports the compiled object count and the message count, but Check still
            // decides on Success alone.
            Check(compile.Response, "compile " + compile.Response.CompileCount + " objects, " + compile.Response.Messages.Count + " messages");

            var deploy = service.CommandFactory.DatabaseImpact();
            deploy.Request.EnvironmentId = environments.Response.Environments[0].Id;
            // The mode both calculates the impact steps and executes them against the first
            // environment, and the label gives the number of steps.
            deploy.Request.Mode = ImpactMode.CalculateAndExecute;
            service.ExecuteDebug(deploy);
            Check(deploy.Response, "deploy " + deploy.Response.Steps.Count + " steps");
            // Once deployment has succeeded the modeler session is closed, and from here on only
            // the platform node is used.
            service.Dispose();

            // The service's host (mono-service, see the README) publishes the environment's main
            // form; with "--host" the example hosts it in this process instead.
            VelvizoHost host = null;
            // When hosting in-process, the host is opened before the proxy adds the bucket and is
            // closed at the end. Otherwise host stays null and the null-conditional Close does
            // nothing.
            if (inProcess) { host = new VelvizoHost(node); host.Open(); }
            var site = SiteRecord.CreateEmptyRecord();
            site.Bucket.Address = "127.0.0.1";
            site.Bucket.Port = port;
            site.Environment.ServerType = DatabaseAdapterType.Firebird;
            // The site finds its database by the environment's name, and its main form by the
            // package and form names used when they were created.
            site.Environment.DatabaseName = environments.Response.Environments[0].Name;
            site.MainForm.PackageName = "Main";
            site.MainForm.ObjectName = "Home";
            IHostProxy proxy = node.CreateHostProxy();
            proxy.AddBucket(site);
            // The bucket is added before the proxy starts on the prefix that the record builds
            // from its address and port.
            proxy.Start(site.GetPrefix());
            Console.WriteLine("GET " + site.GetPrefix());
            // A plain GET on the prefix prints the HTML that the site returns, which shows that
            // publishing worked.
            Console.WriteLine(new WebClient().DownloadString(site.GetPrefix()));
            host?.Close();
        }
    }
}
