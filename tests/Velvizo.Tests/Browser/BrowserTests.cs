/*
 * Drives a headless Chromium against a site served by VelvizoHost, checking rendering, events,
 * grid and combo changes, navigation, web services, file download and image caching from end to
 * end. ServedSite compiles the forms and modules in memory, writes their bytecode into a new
 * embedded Firebird database, saves a settings bucket that points at it under a temporary
 * XDG_DATA_HOME, opens the host and starts one browser. xUnit creates the fixture once for
 * BrowserTests and disposes it after the last test. A new BrowserTests instance is built for each
 * test, and its constructor reloads Main/Home, so page changes from one test do not reach the
 * next. The collection turns off parallel runs, since all tests share one browser session and the
 * fixture changes a process-wide environment variable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Velvizo.Adapters.Firebird;
using Velvizo.Database.Structure;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Standalone.Settings;
using Velvizo.Windows;
using Velvizo.Windows.Host;
using Xunit;

namespace Velvizo.Tests.Browser
{
    /// <summary>Debian's headless chromium, driven over its DevTools websocket (one flat session).</summary>
    public sealed class Chromium : IDisposable
    {
        readonly Process _process;
        readonly ClientWebSocket _ws = new ClientWebSocket();
        readonly string _session;
        int _id;
        public readonly string Profile = Path.Combine(Path.GetTempPath(), "velvizo-browser-" + Guid.NewGuid().ToString("N"));

        public Chromium()
        {
            // Port 0 lets Chromium pick its debugging port. It then prints the websocket address
            // on standard error, which is why stderr is redirected. Each instance gets its own
            // profile directory, which Dispose deletes.
            _process = Process.Start(new ProcessStartInfo("chromium", $"--headless --no-sandbox --disable-gpu --remote-debugging-port=0 --user-data-dir={Profile} about:blank") { RedirectStandardError = true, UseShellExecute = false });
            string line;
            // Blocks until the line that announces the DevTools address appears.
            while (!(line = _process.StandardError.ReadLine()).StartsWith("DevTools listening on ")) { }
            // The rest of stderr is read in the background without waiting, so the browser does
            // not stall on a full pipe.
            _process.StandardError.ReadToEndAsync();
            // The address is the text after the 22-character prefix "DevTools listening on ".
            _ws.ConnectAsync(new Uri(line.Substring(22)), CancellationToken.None).Wait();
            // Browser-level commands carry no session id. Downloads are allowed into the profile's
            // downloads folder, which FileDownloadArrives polls.
            Send("Browser.setDownloadBehavior", new JObject { ["behavior"] = "allow", ["downloadPath"] = Profile + "/downloads" }, null);
            var target = Send("Target.createTarget", new JObject { ["url"] = "about:blank" }, null)["targetId"];
            // With flatten true, page commands share this socket by carrying the sessionId in each
            // message. This is the single session that the public Send uses.
            _session = (string)Send("Target.attachToTarget", new JObject { ["targetId"] = target, ["flatten"] = true }, null)["sessionId"];
        }

        public JToken Send(string method, JObject args) => Send(method, args, _session);

        /// <summary>
        /// Sends one request, then reads whole messages until one carries the same id; events and
        /// other messages that arrive first are dropped. A reply without a result, such as a
        /// protocol error, throws with the reply text.
        /// </summary>
        JToken Send(string method, JObject args, string session)
        {
            // Ids increase for each request on this instance, so a reply can be matched to the
            // request that caused it.
            var id = ++_id;
            var message = new JObject { ["id"] = id, ["method"] = method, ["params"] = args };
            if (session != null) message["sessionId"] = session;
            _ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message.ToString())), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            // Frames are read into a 65,536-byte buffer and appended to a stream until
            // EndOfMessage, so a reply larger than the buffer, such as a page's outerHTML, is put
            // back together.
            var buffer = new byte[1 << 16];
            while (true)
            {
                var text = new MemoryStream();
                WebSocketReceiveResult part;
                do
                {
                    part = _ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    text.Write(buffer, 0, part.Count);
                } while (!part.EndOfMessage);
                var reply = JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
                if ((int?)reply["id"] == id)
                    return reply["result"] ?? throw new InvalidOperationException(reply.ToString());
            }
        }

        /// <summary>
        /// awaitPromise makes fetch chains resolve before the reply is sent, and returnByValue
        /// returns the JSON value itself. Callers that compare text wrap their expression in
        /// String().
        /// </summary>
        public string Eval(string js) =>
            (string)Send("Runtime.evaluate", new JObject { ["expression"] = js, ["awaitPromise"] = true, ["returnByValue"] = true })["result"]["value"];

        /// <summary>
        /// Checks the expression up to 100 times with a 100 ms sleep between checks, about ten
        /// seconds in all, and passes when its String() form is "true".
        /// </summary>
        public bool WaitFor(string js)
        {
            for (var i = 0; i < 100; i++, Thread.Sleep(100))
                if (Eval("String(" + js + ")") == "true") return true;
            return false;
        }

        public void Open(string url)
        {
            Send("Page.navigate", new JObject { ["url"] = url });
            // Waits until readyState is complete and window.GT is defined. If the wait times out,
            // the assertion message is the page's HTML.
            Assert.True(WaitFor("document.readyState == 'complete' && !!window.GT"), Eval("document.documentElement.outerHTML"));
        }

        public void Dispose()
        {
            // Closed through the protocol, so its child processes end with it.
            Send("Browser.close", new JObject(), null);
            // The code waits for the browser to exit before deleting the profile, so the directory
            // is no longer in use when it is removed.
            _process.WaitForExit();
            Directory.Delete(Profile, true);
        }
    }

    /// <summary>
    /// Package Main (form Home, the main form; form Other; web service module Api; image library
    /// Pics) and package Theme (style site), compiled as 011's CompilerBridge does, saved with
    /// CopyCompiled in an embedded Firebird database, and served by VelvizoHost from a SiteRecord.
    /// </summary>
    public sealed class ServedSite : IDisposable
    {
        /// <summary>
        /// The image bytes in base64. They are stored in the Pics library and are also the body
        /// that ImageIsServedWithETagAndThen304 expects.
        /// </summary>
        public const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";
        /// <summary>
        /// HomeCode's events and the tests address the elements through these ids.
        /// </summary>
        const string HomeHtml = "<body><input id=\"name\"><button id=\"go\">Go</button><span id=\"out\"></span>" +
            "<table id=\"grid\"><tbody><tr><td>a</td></tr></tbody></table><button id=\"add\">Add</button><button id=\"del\">Del</button>" +
            "<select id=\"combo\"></select><button id=\"fill\">Fill</button><button id=\"next\">Next</button><button id=\"dl\">File</button>" +
            "<img id=\"pic\" src=\"Pics/logo\"></body>";
        /// <summary>
        /// The {file} marker is replaced with the temporary file's path before parsing, so dl shows
        /// the link for that file.
        /// </summary>
        const string HomeCode = "event go.OnClick(x, y) { out.text = \"Hello \" & name.value; }\n" +
            "event add.OnClick(x, y) { grid.addrows(2); }\nevent del.OnClick(x, y) { grid.deleterow(0); }\n" +
            "event fill.OnClick(x, y) { combo.comboadditem(\"k1\", \"One\"); combo.comboadditem(\"k2\", \"Two\"); }\n" +
            "event next.OnClick(x, y) { navigate(link($Other)); }\nevent dl.OnClick(x, y) { out.text = $Core.filelink(\"{file}\"); }";
        /// <summary>
        /// The webservice line exposes the three functions for POST; WebServiceAnswersJson checks
        /// them and also checks that a GET gets 405.
        /// </summary>
        const string ApiCode = "webservice (\"POST\") add, cookie, kept;\npublic function add(a, b) { return a + b; }\n" +
            "public function cookie() { $Core.setcookie(\"c\", \"v1&<\"); return $Core.getcookie(\"c\"); }\n" +
            "public function kept() { return $Core.getcookie(\"c\"); }";
        /// <summary>
        /// A random eight-digit hex suffix gives each run its own database name, and Dispose drops
        /// that database.
        /// </summary>
        readonly string _db = "vt_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly string _home = Path.Combine(Path.GetTempPath(), "velvizo-browser-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The earlier value is captured when the fields are initialised and restored in Dispose,
        /// because the constructor points the variable at the temporary folder.
        /// </summary>
        readonly string _oldHome = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly VelvizoHost _host;
        public readonly string Url, File;
        public readonly Chromium Browser;

        public ServedSite()
        {
            File = _home + "/report.txt";
            Directory.CreateDirectory(_home);
            System.IO.File.WriteAllText(File, "report body");
            var lang = new Language();
            var specs = StructureFactory.CreateDatabaseSpecsBuilder();
            specs.AddPackage(1, "Main");
            specs.AddPackage(2, "Theme");
            var home = new CompiledFormSection { MainForm = true, Title = "Home", StaticHtml = HomeHtml };
            // Home refers to style 30, "site", of package Theme. The style is saved under that
            // same id, name and package below, so the page gets the rule that colours #out red.
            home.Styles.Add(new CompiledStyleReference { LocalPackage = false, PackageName = "Theme", StyleId = 30, StyleName = "site" });
            new Parser(1, "Main", 10, "Home", lang).ParseForm(HomeCode.Replace("{file}", File), home, out Module homeForm);
            var other = new CompiledFormSection { Title = "Other", StaticHtml = "<body><h1 id=\"t\">Other page</h1></body>" };
            new Parser(1, "Main", 11, "Other", lang).ParseForm("", other, out Module otherForm);
            new Parser(1, "Main", 12, "Api", lang).ParseModule(ApiCode, out Module api);
            var system = new CompiledSystem();
            var compiler = new ModuleCompiler(system);
            // All three modules are compiled in one run. Their errors are then joined, each as a
            // description with its token, so a failure message lists them all, and an empty join
            // means none were reported.
            foreach (var module in new[] { otherForm, homeForm, api })
                compiler.AddModule(module);
            compiler.Run();
            var errors = string.Join("|", homeForm.Errors.List.Concat(otherForm.Errors.List).Concat(api.Errors.List).Select(e => e.Description + " @" + e.Token.Text));
            Assert.True(errors == "", errors);
            var pics = new CompiledImageLib();
            pics.AddImage("logo", new CompiledImage { ImageType = CompiledImageType.Png, ImageData = Convert.FromBase64String(Png), ETag = "1F" });
            var style = new CompiledStyle { Id = 30, Name = "site", CssCode = "#out { color: rgb(255, 0, 0); }", ETag = "2A" };

            var adapter = FireFactory.CreateAdapter(new WinPlatform());
            // The database is created and filled in a single transaction, which is committed only
            // after every object has been copied.
            using (var cnx = adapter.CreateDatabase(_db, null))
            using (var tx = cnx.BeginTransaction())
            {
                tx.CreatePackage(specs.Specs, 1);
                tx.CreatePackage(specs.Specs, 2);
                foreach (var module in new[] { homeForm, otherForm, api })
                {
                    var compiled = system.Packages.GetFromName("Main").Modules.GetFromName(module.Name);
                    // For forms, the document template is compiled to HTML and stored in
                    // StaticHtml before serialising. The Api module has no Form and skips this
                    // step.
                    if (compiled.Form != null)
                    {
                        var html = new StringBuilder();
                        compiled.Form.DocumentTemplate.Compile(html, 0);
                        compiled.Form.StaticHtml = html.ToString();
                    }
                    // CompileType marks the bytecode as a form or a plain module, depending on
                    // whether the compiled module has a Form.
                    tx.CopyCompiled(new BinarySpecs { CompiledId = module.Id, PackageId = 1, CompiledName = module.Name, CompileType = (int)(compiled.Form != null ? UserObjectType.Form : UserObjectType.Module), Bytecode = new BytecodeWriter<CompiledModule>(compiled).WriteToBinary() });
                }
                // The image library and the style are serialised with their own writers. The style
                // goes into package 2, matching the reference that Home holds.
                tx.CopyCompiled(new BinarySpecs { CompiledId = 20, PackageId = 1, CompiledName = "Pics", CompileType = (int)UserObjectType.ImageLib, Bytecode = pics.ToBinary() });
                tx.CopyCompiled(new BinarySpecs { CompiledId = 30, PackageId = 2, CompiledName = "site", CompileType = (int)UserObjectType.Style, Bytecode = new BytecodeWriter<CompiledStyle>(style).WriteToBinary() });
                tx.Commit();
            }

            // Set before the settings are saved and the host is opened, and pointed at the
            // temporary folder that Dispose deletes.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", _home);
            var site = SiteRecord.CreateEmptyRecord();
            site.Bucket.Address = "127.0.0.1";
            // The same free-port probe as in WinPlatform: a loopback listener on port 0 gets a
            // free port, and is then stopped so the site can bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            site.Bucket.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            site.Environment.DatabaseName = _db;
            site.MainForm.PackageName = "Main";
            site.MainForm.ObjectName = "Home";
            site.Enabled = true;
            var settings = new VelvizoSettings();
            // The bucket is stored under the key shop. The tests reach the site through Url, the
            // prefix built from its address and port.
            settings.Buckets["shop"] = site;
            settings.Save();
            _host = new VelvizoHost(new WinPlatform());
            _host.Open();
            Url = site.GetPrefix();
            // The browser starts last, once the host is open.
            Browser = new Chromium();
        }

        public void Dispose()
        {
            // Teardown runs in reverse order: browser, host, environment variable and temporary
            // folder, and finally the database, which is dropped only if it exists.
            Browser.Dispose();
            _host.Dispose();
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldHome);
            Directory.Delete(_home, true);
            var adapter = FireFactory.CreateAdapter(new WinPlatform());
            if (adapter.CheckDatabase(_db))
                adapter.DropDatabase(_db);
        }
    }

    [CollectionDefinition(nameof(BrowserTests), DisableParallelization = true)]
    public class BrowserCollection { }

    [Collection(nameof(BrowserTests))]
    public class BrowserTests : IClassFixture<ServedSite>
    {
        readonly ServedSite _site;
        readonly Chromium _b;

        public BrowserTests(ServedSite site)
        {
            _site = site;
            _b = site.Browser;
            // Every test starts from a fresh load of Main/Home. Open fails the test if the page
            // does not finish loading.
            _b.Open(site.Url + "Main/Home");
        }

        [Fact]
        public void PageRendersElementsStylesAndImage()
        {
            Assert.Equal("Home", _b.Eval("document.title"));
            Assert.Equal("3", _b.Eval("String(document.querySelectorAll('button#go, select#combo, table#grid').length)"));
            // The red colour shows that the Theme style reached the page, and a naturalWidth of 1
            // shows that the library image was decoded.
            Assert.True(_b.WaitFor("getComputedStyle(document.getElementById('out')).color == 'rgb(255, 0, 0)'"));
            Assert.True(_b.WaitFor("document.getElementById('pic').naturalWidth == 1"));
        }

        [Fact]
        public void TypingAndClickingRunsTheEventAndShowsItsChange()
        {
            _b.Eval("document.getElementById('name').focus()");
            // Input.insertText types into the focused input the way keyboard input would, instead
            // of setting value from script.
            _b.Send("Input.insertText", new JObject { ["text"] = "Ann" });
            _b.Eval("document.getElementById('go').click()");
            Assert.True(_b.WaitFor("document.getElementById('out').textContent == 'Hello Ann'"));
        }

        [Fact]
        public void GridAddsAndRemovesRowsAndComboGetsItsItems()
        {
            _b.Eval("document.getElementById('add').click()");
            // The table starts with one static row, so addrows(2) gives three. Deleting row 0
            // leaves two, and an empty first cell shows that the static "a" row was the one
            // removed.
            Assert.True(_b.WaitFor("document.querySelectorAll('#grid tr').length == 3"));
            _b.Eval("document.getElementById('del').click()");
            Assert.True(_b.WaitFor("document.querySelectorAll('#grid tr').length == 2 && document.querySelector('#grid td').textContent == ''"));
            _b.Eval("document.getElementById('fill').click()");
            Assert.True(_b.WaitFor("$('#combo option').map(function () { return this.value + '=' + this.text; }).get().join() == 'k1=One,k2=Two'"));
        }

        [Fact]
        public void NavigateOpensTheOtherForm()
        {
            _b.Eval("document.getElementById('next').click()");
            // The new path, the Other form's heading and a defined window.GT together show that a
            // second form was fully loaded.
            Assert.True(_b.WaitFor("location.pathname == '/Main/Other' && document.getElementById('t').textContent == 'Other page' && !!window.GT"));
        }

        [Fact]
        public void WebServiceAnswersJson()
        {
            // add is called with a=2 and b=3. Whitespace is stripped from the body before it is
            // compared with the content type and the result 5.
            Assert.Equal("application/json; charset=utf-8|{\"result\":5}", _b.Eval("fetch('/Main/Api/add.ws', { method: 'POST', body: JSON.stringify({ a: 2, b: 3 }) }).then(r => r.text().then(t => r.headers.get('content-type') + '|' + t.replace(/\\s/g, '')))"));
            // The cookie's value comes back on a later request as it was set.
            Assert.Equal("v1&<|v1&<", _b.Eval("fetch('/Main/Api/cookie.ws', { method: 'POST', body: '{}' }).then(r => r.json()).then(j => fetch('/Main/Api/kept.ws', { method: 'POST', body: '{}' }).then(r => r.json()).then(k => j.result + '|' + k.result))"));
            // A GET to the POST-only web service gets status 405.
            Assert.Equal("405", _b.Eval("fetch('/Main/Api/add.ws').then(r => String(r.status))"));
        }

        // $Core.filelink's address is hidden text ("#6036#12796<doc>#12812<bag>#12826"): the page
        // gets the file route /Main/file?<doc>&<bag>&<expired> from its document and bag, and
        // main.js's DownloadFile delta downloads it.
        [Fact]
        public void FileDownloadArrives()
        {
            _b.Eval("document.getElementById('dl').click()");
            Assert.True(_b.WaitFor("document.getElementById('out').textContent.indexOf('#12826') > 0"));
            var link = Regex.Match(_b.Eval("document.getElementById('out').textContent"), "#12796(.+)#12812(.+)#12826");
            // Applies the delta to the GT.Document instance found among window's values. The
            // document and bag come from the captured link, and r is left empty.
            _b.Eval($"Object.values(window).find(v => v instanceof GT.Document).apply({{ DeltaType: 55, Target: {{ TargetType: 5 }}, Address: '/Main/file?d={link.Groups[1]}&b={link.Groups[2]}&r=' }})");
            var file = Path.Combine(_b.Profile, "downloads", "report.txt");
            // Waits up to about ten seconds for the file to appear in the downloads folder that
            // the Chromium constructor set.
            for (var i = 0; i < 100 && !System.IO.File.Exists(file); i++) Thread.Sleep(100);
            Assert.Equal("report body", System.IO.File.ReadAllText(file));
        }

        [Fact]
        public void ImageIsServedWithETagAndThen304()
        {
            using (var http = new HttpClient())
            {
                var first = http.GetAsync(_site.Url + "Main/Pics/logo").Result;
                Assert.Equal(ServedSite.Png, Convert.ToBase64String(first.Content.ReadAsByteArrayAsync().Result));
                var again = new HttpRequestMessage(HttpMethod.Get, _site.Url + "Main/Pics/logo");
                // The first response's ETag goes back in If-None-Match, and the server answers
                // with 304 Not Modified.
                again.Headers.TryAddWithoutValidation("If-None-Match", first.Headers.ETag.ToString());
                Assert.Equal(HttpStatusCode.NotModified, http.SendAsync(again).Result.StatusCode);
            }
        }
    }
}
