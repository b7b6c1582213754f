/*
 * Builds the objects the code, transport and run tests share, and runs Home at design time in a
 * debug Runner. Ensure creates package Cp, Lib, Home and Other, compiles them and deploys to the
 * fixture's environment once per fixture; Module and Form each create an object and then set its
 * content with a second command. The runner test follows Home's onLoad debug output and loads
 * Other on demand through RequestObject and LoadCompiledObject, then checks that a module cannot
 * be the main object.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Velvizo.ModelerEngine.Commands.Forms;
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
        /// <summary>
        /// Remembers which fixture the objects were built for; the ids are static, so every test
        /// class in the collection reads the same ones.
        /// </summary>
        static ModelerFixture _made;
        public static long PackageId, LibId, HomeId, OtherId;

        public static void Ensure(ModelerFixture f)
        {
            if (_made == f) return;
            var c = f.Service.CommandFactory;
            PackageId = f.Package("Cp");
            LibId = Module(f, "Lib", "public function greet(n) { return \"Hello, \" & n; }");
            // onLoad stores greet("x") under a key and debugs it, then debugs the array by
            // reference, giving "Hello, x" and "<array>".
            HomeId = Form(f, "Home", true, "event onLoad() { var a; a[\"k\"] = $Lib.greet(\"x\"); debug(a[\"k\"]); debug(ref a); }");
            OtherId = Form(f, "Other", false, "");
            // Compilation must report nothing for Cp before the deploy.
            Assert.DoesNotContain(f.Run(c.Compile()).Response.Messages, m => m.PackageName == "Cp");
            var deploy = c.DatabaseImpact();
            deploy.Request.EnvironmentId = f.EnvironmentId;
            deploy.Request.Mode = ImpactMode.CalculateAndExecute;
            f.Run(deploy);
            // Set last, so setup that fails before this point runs again on the next call.
            _made = f;
        }

        public static void Place(Velvizo.ModelerEngine.Solution.CreateObjectRequest info, string name, long? package = null)
        {
            info.Name = name;
            // With no package given, the object goes into Cp, which needs Ensure to have set
            // PackageId.
            info.ParentId = package ?? PackageId;
            info.ParentType = ContainerType.Package;
            info.Description = "";
        }

        public static long Module(ModelerFixture f, string name, string code)
        {
            var module = f.Service.CommandFactory.CreateModule();
            Place(module.Request.ObjectInfo, name);
            var text = f.Service.CommandFactory.ModifyModule();
            // The module is created first; its id from the create response then carries the code
            // into ModifyModule.
            text.Request.ModuleId = f.Run(module).Response.ModuleId;
            text.Request.TextCode = code;
            return f.Run(text).Request.ModuleId;
        }

        static long Form(ModelerFixture f, string name, bool main, string code)
        {
            var form = f.Service.CommandFactory.CreateForm();
            Place(form.Request.ObjectInfo, name);
            long id = f.Run(form).Response.FormId;
            var page = f.Service.CommandFactory.ModifyForm();
            page.Request.ObjectInfo.Id = id;
            // SkipObjectInfo leaves the form's name and package as created, so only the page
            // content changes.
            page.Request.SkipObjectInfo = true;
            page.Request.Main = main;
            page.Request.Title = name;
            // The heading "<name> page" is what the runner test looks for in the downloaded pages.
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
        public FormRunnerTests(ModelerFixture f) { _f = f; CModel.Ensure(f); }

        // A debug-mode Runner on a free port; onLoad sends a debug value and reference; a form
        // outside Home's dependencies comes through RequestObject and LoadCompiledObject.
        [Fact]
        public void FormRunsAtDesignTimeWithDebugEventsAndOnDemandObjects()
        {
            var build = Build(CModel.HomeId);
            var runner = _f.Run(build).Response.Runner;
            var messages = new List<string>();
            var requested = new List<string>();
            // The lock keeps additions to messages serialised across handler calls.
            runner.DebugMessage += (s, m) => { lock (messages) messages.Add(m.Preview); };
            // Each request is recorded and the compiled object is loaded into the runner's
            // StubSystem.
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
            // The runner is stopped and disposed and the connection released even when an
            // assertion fails.
            try
            {
                runner.LaunchBackground();
                Assert.False(runner.ErrorFound, runner.ErrorMessage);
                string address = runner.GetLaunchAddress();
                Assert.StartsWith("http://127.0.0.1:", address);
                Assert.Contains("Home page", new WebClient().DownloadString(address));
                // Both onLoad messages have arrived by the time the page has been downloaded.
                Assert.Equal(new[] { "Hello, x", "<array>" }, messages);
                // Swapping /Home for /Other asks for Other, which raises exactly one
                // RequestObject.
                Assert.Contains("Other page", new WebClient().DownloadString(address.Replace("/Home", "/Other")));
                Assert.Equal(new[] { "Cp.Other" }, requested);
            }
            finally
            {
                runner.StopExecution();
                runner.Dispose();
                build.ReleaseConnectionIfNeeded();
            }
            var module = Build(CModel.LibId);
            _f.Service.ExecuteDebug(module);
            // Lib is a module, so the build is refused with a message that mentions MAIN.
            Assert.Contains("MAIN", module.Response.UserErrorMessage);
        }

        BuildFormRunner Build(long id)
        {
            var build = _f.Service.CommandFactory.BuildFormRunner();
            build.Request.Node = _f.Node;
            build.Request.EnvironmentId = _f.EnvironmentId;
            build.Request.MainObjectId = id;
            return build;
        }
    }
}
