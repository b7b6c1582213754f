using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Reflection;
using System.Web;
using Velvizo.ModelerEngine.Commands.Transport;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    // The objects the code, transport and run tests share, made once in the fixture's solution:
    // package Cp with module Lib, main form Home (its onLoad calls Lib and debugs) and form Other,
    // compiled and deployed to the environment.
    static class CModel
    {
        static ModelerFixture _made;
        public static long PackageId, LibId, HomeId, OtherId;

        public static void Ensure(ModelerFixture f)
        {
            if (_made == f) return;
            var c = f.Service.CommandFactory;
            var package = c.CreatePackage();
            package.Request.Name = "Cp";
            package.Request.Description = "";
            PackageId = f.Run(package).Response.PackageId;
            var module = c.CreateModule();
            Place(module.Request.ObjectInfo, "Lib");
            LibId = f.Run(module).Response.ModuleId;
            var code = c.ModifyModule();
            code.Request.ModuleId = LibId;
            code.Request.TextCode = "public function greet(n) { return \"Hello, \" & n; }";
            f.Run(code);
            HomeId = Form(f, "Home", true, "event onLoad() { var a; a[\"k\"] = $Lib.greet(\"x\"); debug(a[\"k\"]); debug(ref a); }");
            OtherId = Form(f, "Other", false, "");
            Assert.DoesNotContain(f.Run(c.Compile()).Response.Messages, m => m.PackageName == "Cp");
            var deploy = c.DatabaseImpact();
            deploy.Request.EnvironmentId = f.EnvironmentId;
            deploy.Request.Mode = ImpactMode.CalculateAndExecute;
            f.Run(deploy);
            _made = f;
        }

        static void Place(Velvizo.ModelerEngine.Solution.CreateObjectRequest info, string name)
        {
            info.Name = name;
            info.ParentId = PackageId;
            info.ParentType = ContainerType.Package;
            info.Description = "";
        }

        static long Form(ModelerFixture f, string name, bool main, string code)
        {
            var form = f.Service.CommandFactory.CreateForm();
            Place(form.Request.ObjectInfo, name);
            long id = f.Run(form).Response.FormId;
            var page = f.Service.CommandFactory.ModifyForm();
            page.Request.ObjectInfo.Id = id;
            page.Request.SkipObjectInfo = true;
            page.Request.Main = main;
            page.Request.Title = name;
            page.Request.BodyOuterHtml = "<body><h1>" + name + " page</h1></body>";
            page.Request.Code = code;
            page.Request.Favicon = "";
            f.Run(page);
            return id;
        }
    }

    [Collection(nameof(ModelerCollection))]
    public class FormRunnerTests
    {
        readonly ModelerFixture _f;
        public FormRunnerTests(ModelerFixture f) { _f = f; CModel.Ensure(f); KeepAppSettings(); }

        // Mono's System.Web, on its first HttpUtility call (the page's writers make it), puts its
        // own configuration system in ConfigurationManager. A program's own AppDomain keeps its
        // appSettings under it, but the test runner's AppDomain loses Velvizo.Tests.dll.config, so
        // the Firebird client library setting (and every other key) would read empty from then
        // on. The swap happens once: it is made here and the runner's system put back.
        static void KeepAppSettings()
        {
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object system = field.GetValue(null);
            HttpUtility.HtmlEncode("<");
            field.SetValue(null, system);
        }

        // BuildFormRunner gives a debug-mode Runner on a random free port; its page's onLoad sends
        // debug values and references; a form outside the main form's dependencies is asked for
        // through RequestObject, which LoadCompiledObject answers from the environment.
        [Fact]
        public void FormRunsAtDesignTimeWithDebugEventsAndOnDemandObjects()
        {
            var build = _f.Service.CommandFactory.BuildFormRunner();
            build.Request.Node = _f.Node;
            build.Request.EnvironmentId = _f.EnvironmentId;
            build.Request.MainObjectId = CModel.HomeId;
            var runner = _f.Run(build).Response.Runner;
            var messages = new List<string>();
            var requested = new List<string>();
            runner.DebugMessage += (s, m) => { lock (messages) messages.Add(m.Preview); };
            runner.RequestObject += (s, e) =>
            {
                requested.Add(e.PackageName + "." + e.ObjectName);
                var load = _f.Service.CommandFactory.LoadCompiledObject();
                load.Request.EnvironmentId = _f.EnvironmentId;
                load.Request.PackageName = e.PackageName;
                load.Request.ModuleName = e.ObjectName;
                load.Request.System = runner.StubSystem;
                _f.Service.ExecuteDebug(load);
            };
            try
            {
                runner.LaunchBackground();
                Assert.False(runner.ErrorFound, runner.ErrorMessage);
                string address = runner.GetLaunchAddress();
                Assert.StartsWith("http://127.0.0.1:", address);
                Assert.Contains("Home page", new WebClient().DownloadString(address));
                Assert.Equal(new[] { "Hello, x", "<array>" }, messages);
                Assert.Contains("Other page", new WebClient().DownloadString(address.Replace("/Home", "/Other")));
                Assert.Equal(new[] { "Cp.Other" }, requested);
            }
            finally
            {
                runner.StopExecution();
                runner.Dispose();
                build.ReleaseConnectionIfNeeded();
            }

            var module = _f.Service.CommandFactory.BuildFormRunner();
            module.Request.Node = _f.Node;
            module.Request.EnvironmentId = _f.EnvironmentId;
            module.Request.MainObjectId = CModel.LibId;
            _f.Service.ExecuteDebug(module);
            Assert.False(module.Response.Success);
            Assert.Contains("MAIN", module.Response.UserErrorMessage);
        }
    }
}
