/*
 * Runs programs whose library calls reach outside the process: SMTP mail, HTTP requests, plugins,
 * protected text, files, child processes and the event log. Run compiles Lib, plus form Letter
 * when its HTML is given, into a system with no database. It then runs main and returns the debug
 * values joined by "|"; any compile error fails the test before anything runs. Live peers listen
 * on free loopback ports: a Python SMTP server working in a temp folder and an HttpListener served
 * from a background thread. Each is stopped in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using MimeKit;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.Running;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Extensibility.Operation;
using Velvizo.Tests.P001_Extensibility;
using Xunit;

namespace Velvizo.Tests.P009_Execution
{
    // Library jobs that reach outside the program, each run from compiled source text:
    // module Lib's main() runs through Launcher.RunUnitTest and debug() reports the values.
    public class OutsideJobsTests
    {
        /// <summary>
        /// Records each debug value as a string, null cells as "null" and arrays as "tree".
        /// </summary>
        sealed class Receiver : IDebugReceiver
        {
            public readonly List<string> Values = new List<string>();
            public void DebugValue(Cell value) => Values.Add(value == null ? "null" : value.ToString());
            public void DebugReference(TreeArray tree) => Values.Add("tree");
        }

        // Compiles module Lib (and form Letter, when given) as CompilerBridge does and runs main().
        static string Run(string lib, string letterHtml = null)
        {
            var lang = new Language();
            var modules = new List<Module>();
            new Parser(1, "Main", 10, "Lib", lang).ParseModule(lib, out Module main);
            modules.Add(main);
            if (letterHtml != null)
            {
                // The form is parsed with empty code; it only carries the HTML that emailload puts
                // into a message.
                new Parser(1, "Main", 11, "Letter", lang).ParseForm("", new CompiledFormSection { StaticHtml = letterHtml }, out Module letter);
                modules.Add(letter);
            }
            var system = new CompiledSystem();
            var compiler = new ModuleCompiler(system);
            modules.ForEach(compiler.AddModule);
            compiler.Run();
            Assert.Empty(modules.SelectMany(m => m.Errors.List).Select(e => e.Description + " @" + e.Token.Text));
            var receiver = new Receiver();
            // Only System and Receiver are set; these programs use no database.
            using (var launcher = new Launcher(new Launcher.Parameters { System = system, Receiver = receiver }))
                launcher.RunUnitTest("Main", "Lib").GetAwaiter().GetResult();
            return string.Join("|", receiver.Values);
        }

        static int FreePort()
        {
            // Binding port 0 lets the system pick an unused port, which is read back and released
            // for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string TempFolder()
        {
            // A GUID in the folder name keeps runs from sharing a folder.
            var folder = Path.Combine(Path.GetTempPath(), "velvizo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Debian's python3-aiosmtpd with STARTTLS (a fresh self-signed certificate) and a login;
        // its Mailbox handler saves each message in a maildir.
        const string SmtpServer = @"import subprocess, sys, ssl, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult
port, folder = int(sys.argv[1]), sys.argv[2]
subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-subj', '/CN=localhost', '-days', '1', '-keyout', folder + '/key.pem', '-out', folder + '/cert.pem'], check=True, capture_output=True)
tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.load_cert_chain(folder + '/cert.pem', folder + '/key.pem')
login = lambda server, session, envelope, mechanism, data: AuthResult(success=(data.login, data.password) == (b'shop', b'secret'))
Controller(Mailbox(folder + '/mail'), hostname='127.0.0.1', port=port, tls_context=tls, require_starttls=True, authenticator=login, auth_required=True).start()
time.sleep(600)";

        [Fact]
        public void EmailGoesThroughSmtp()
        {
            var port = FreePort();
            var folder = TempFolder();
            File.WriteAllText(Path.Combine(folder, "smtp.py"), SmtpServer);
            // The script writes its certificate and key into the folder, then serves on the chosen
            // port until killed or until its sleep ends.
            using (var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"smtp.py {port} {folder}") { UseShellExecute = false, WorkingDirectory = folder }))
            {
                try
                {
                    // Waits up to about ten seconds, 100 tries 100 ms apart, until the server
                    // accepts a connection.
                    for (var i = 0; i < 100; i++)
                        try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { Thread.Sleep(100); }
                    // The thumbprint of the server's freshly made certificate goes to
                    // emailprepare, so the client accepts that certificate.
                    var thumbprint = new X509Certificate2(Path.Combine(folder, "cert.pem")).Thumbprint;
                    var prepare = $@"$Core.emailprepare(""127.0.0.1"", {port}, ""shop"", ""secret"", ""{thumbprint}"");";
                    // The first message has To, Cc and Bcc recipients, the Letter form's HTML and
                    // an attachment. The second, subject Later, goes through emailsendasync.
                    Run($@"procedure main() {{ {prepare}
                        $Core.emailstartmessage(""Shop"", ""shop@example.test"", ""Your order"", ""http://127.0.0.1/"");
                        $Core.emailaddto(""Ann"", ""ann@example.test""); $Core.emailaddcc(""Bob"", ""bob@example.test""); $Core.emailaddbcc(""Cid"", ""cid@example.test"");
                        $Core.emailload($Letter);
                        $Core.emailattach(""note.txt"", ""attached text"");
                        $Core.emailsend();
                        $Core.emailstartmessage(""Shop"", ""shop@example.test"", ""Later"");
                        $Core.emailaddto(""Dan"", ""dan@example.test"");
                        $Core.emailsendasync(); }}", "<body><p id=\"msg\">Dear customer</p></body>");
                    // A missing message fails the send, and so does a certificate with another thumbprint.
                    Assert.Equal("No email message has been started.", Assert.Throws<InvalidOperationException>(() => Run($"procedure main() {{ {prepare} $Core.emailsend(); }}")).Message);
                    // With the thumbprint replaced, the TLS handshake fails and the exception
                    // comes out of Run.
                    var message = "$Core.emailstartmessage(\"Shop\", \"shop@example.test\", \"Bad\"); $Core.emailaddto(\"Ann\", \"ann@example.test\"); $Core.emailsend();";
                    Assert.Throws<MailKit.Security.SslHandshakeException>(() => Run($"procedure main() {{ {prepare.Replace(thumbprint, "00")} {message} }}"));
                }
                finally { smtp.Kill(); }
            }
            // The Mailbox handler stores each message as a file under mail/new; sorting by subject
            // puts Later before Your order.
            var messages = Directory.GetFiles(Path.Combine(folder, "mail", "new")).Select(f => MimeMessage.Load(f)).OrderBy(m => m.Subject).ToList();
            Assert.Equal(new[] { "Later", "Your order" }, messages.Select(m => m.Subject));
            var order = messages[1];
            Assert.Equal("\"Shop\" <shop@example.test>", order.From.ToString());
            Assert.Equal("\"Ann\" <ann@example.test>", order.To.ToString());
            Assert.Equal("\"Bob\" <bob@example.test>", order.Cc.ToString());
            // Bcc recipients appear in no address header, so this checks the envelope recipients
            // header that the server adds.
            Assert.Contains("cid@example.test", order.Headers["X-RcptTo"]);
            Assert.Contains("Dear customer", order.HtmlBody);
            // The single attachment is read back as a MimePart, and its content is compared as
            // text.
            var attachment = (MimePart)order.Attachments.Single();
            Assert.Equal("note.txt", attachment.FileName);
            using (var text = new StreamReader(attachment.Content.Open()))
                Assert.Equal("attached text", text.ReadToEnd());
            Assert.Equal("\"Dan\" <dan@example.test>", messages[0].To.ToString());
        }

        [Fact]
        public void WebCallsReachAListener()
        {
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Answers every request with its method, content type and body, status 200 for /text
            // and 201 for any other path. The loop ends when Close makes GetContext throw; as a
            // background thread it cannot keep the process alive.
            var serving = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        var reply = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.ContentType + " " + body);
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/text" ? 200 : 201;
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true };
            serving.Start();
            try
            {
                var url = $"http://127.0.0.1:{port}/";
                // downloadstring of /text gives GET, an empty content type and an empty body,
                // hence the two spaces. The PUT to /echo returns 201, success True and the echoed
                // text; the doubled braces of the interpolated source arrive as {a}. A call to a
                // port with no listener gives success False, no status code and a non-null
                // exception message. The async call passes its result to done, which reports 201.
                Assert.Equal("GET  |201|True|PUT text/plain {a}|False|null|False|201", Run($@"procedure main() {{ var req, res, bad, err;
                    debug($Core.downloadstring(""{url}text""));
                    req[""address""] = ""{url}echo""; req[""method""] = ""PUT""; req[""content""] = ""{{a}}""; req[""contentType""] = ""text/plain"";
                    $Core.webcall(ref req, out res);
                    debug(res[""statusCode""]); debug(res[""success""]); debug(res[""content""]);
                    bad[""address""] = ""http://127.0.0.1:{FreePort()}/"";
                    $Core.webcall(ref bad, out err); debug(err[""success""]); debug(err[""statusCode""]); debug(err[""exceptionMessage""] == null);
                    $Core.webcallasync(ref req, done); }}
                    procedure done(ref req, ref res) {{ debug(res[""statusCode""]); }}"));
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void PluginRunsOnAnArray()
        {
            // Builds assembly ShoutPlugin from this source with the plugin tests' helper;
            // $Core.plugin then names that assembly and the class Shout.
            PluginManagerTests.CompilePlugin("ShoutPlugin", @"
public class Shout : Velvizo.Extensibility.Interfaces.IExecutionPlugin
{
    public bool KeepCacheCopy { get { return false; } }
    public void Run(Velvizo.Extensibility.Interfaces.ITreeArray array) { array.AddChildWithValue(""out"", ((string)array.GetValue(""in"")).ToUpper()); }
}");
            // The plugin adds "out" to the array passed by reference, so a["out"] holds the
            // upper-cased input after the call.
            Assert.Equal("HELLO", Run("procedure main() { var a; a[\"in\"] = \"hello\"; $Core.plugin(\"ShoutPlugin\", \"Shout\", ref a); debug(a[\"out\"]); }"));
        }

        [Fact]
        public void SecretsComeBack()
        {
            // Scope names match regardless of case ("user" and "User", "machine" and "MACHINE"),
            // and the protected text differs from its input.
            Assert.Equal("one|two|True", Run("procedure main() { var p; p = $Core.protect(\"one\", \"user\"); debug($Core.unprotect(p, \"User\")); debug($Core.unprotect($Core.protect(\"two\", \"machine\"), \"MACHINE\")); debug(p != \"one\"); }"));
            // An unknown scope name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => Run("procedure main() { debug($Core.protect(\"one\", \"nobody\")); }"));
        }

        [Fact]
        public void FilesAndProcesses()
        {
            var folder = TempFolder();
            string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt"), c = Path.Combine(folder, "c.txt");
            // The expected abc for b shows that start finished the delayed copy before loadfile
            // read the file.
            Assert.Equal("False|True|abc|abc", Run($@"procedure main() {{
                debug($Core.fileexists(""{a}"")); $Core.savefile(""{a}"", ""abc""); debug($Core.fileexists(""{a}"")); debug($Core.loadfile(""{a}""));
                $Core.start(""/bin/sh"", ""-c 'sleep 0.2; cp {a} {b}'""); debug($Core.loadfile(""{b}""));
                $Core.run(""/bin/sh"", ""-c 'cp {a} {c}'""); }}"));
            // For run the test does not count on the copy being done when main returns; it polls
            // for c for up to about five seconds.
            for (var i = 0; i < 100 && !File.Exists(c); i++)
                Thread.Sleep(50);
            Assert.True(File.Exists(c));
        }

        [Fact]
        public void LogErrorWritesAnEventLogEntry()
        {
            // Mono keeps entries only when MONO_EVENTLOG_TYPE names a store ("local[:folder]").
            var folder = TempFolder();
            // Pointing the store at the fresh temp folder means the log read back holds only this
            // run's entries.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            try
            {
                Run("procedure main() { $Core.logerror(\"disk full\"); }");
                // Single fails if logerror wrote nothing or wrote more than one entry.
                var entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Single();
                Assert.Equal("disk full", entry.Message);
                Assert.Equal(EventLogEntryType.Error, entry.EntryType);
                // logerror writes its entry with type Error and instance id 500.
                Assert.Equal(500, entry.InstanceId);
            }
            finally { Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null); }
        }
    }
}
