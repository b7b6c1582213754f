/*
 * Build lays out one table twice: as database specs for storage and as a CompiledTable for the
 * compiler. It compiles three objects against that table and writes the table and two modules into
 * a fresh in-memory database. Run then fills a new CompiledSystem from that database alone, runs
 * Lib's main and returns the debug output joined by "|". The theory rows check statements,
 * expressions and library calls this way. The other facts check rollback under a panic with a held
 * server lock, the text and token of compile errors, and which event names a form accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvizo.Database.Structure;
using Velvizo.Execution;
using Velvizo.Execution.Compiling.Compilers;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Database;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Front;
using Velvizo.Execution.SyntaxTree.Assistance;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Extensibility.Operation;
using Velvizo.MemoryDB.Adapter;
using Xunit;

namespace Velvizo.Tests.P009_Execution
{
    // Programs compiled from source, saved as compiled objects in a MemoryDB database, loaded back
    // as the runtime loads them and run through Launcher.RunUnitTest; debug() reports the values.
    public class LanguageRunTests
    {
        /// <summary>
        /// Turns each debug() call into one string, writing null cells as "null" and arrays as
        /// "tree", so a whole run compares as one joined value.
        /// </summary>
        sealed class Receiver : IDebugReceiver
        {
            public readonly List<string> Values = new List<string>();
            public void DebugValue(Cell value) => Values.Add(value == null ? "null" : value.ToString());
            public void DebugReference(TreeArray tree) => Values.Add("tree");
        }

        /// <summary>
        /// Id of the Customers table, shared by the database specs, the compiled table and the
        /// cursor in the panic test.
        /// </summary>
        const long T = 30;
        /// <summary>
        /// Module Other serves the cross-module calls: RATE is 3, so $Other.twice(4) gives 12.
        /// </summary>
        const string Other = "public const RATE = 3; public function twice(x) { return x * RATE; }";
        /// <summary>
        /// Counts Build calls so that each call gets a database of its own: Lang1, Lang2 and so on.
        /// </summary>
        static int _databases;

        // Package Main: table Customers (Id auto, Name, Amount), module Lib (the program), module
        // Other; returns the database name and the compile errors.
        static (string, List<ReadingError>) Build(string lib)
        {
            var name = "Lang" + ++_databases;
            // These specs describe the physical table that the transaction below creates.
            var specs = StructureFactory.CreateDatabaseSpecsBuilder();
            specs.AddPackage(1, "Main");
            specs.AddTable(T, "Customers", 1);
            specs.AddField(T, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 1);
            specs.AddField(T, 2, "Name", DBDataTypes.DBTypeString, 20, 0, true);
            specs.AddField(T, 3, "Amount", DBDataTypes.DBTypeNumeric, 10, 2, true);
            specs.AddPrimaryKeyPosition(T, 1);
            // The compiler sees the same three fields through this compiled table. It is
            // registered in the system before compiling, so $Customers resolves.
            var table = new CompiledTable { Id = T, Name = "Customers" };
            table.RegisterField("Id", 1, true, 1, DBDataTypes.DBTypeNumeric, 10);
            table.RegisterField("Name", 2, false, 0, DBDataTypes.DBTypeString, 20);
            table.RegisterField("Amount", 3, false, 0, DBDataTypes.DBTypeNumeric, 10);
            table.RegisterPrimaryKeyPosition(1);
            var system = new CompiledSystem();
            var package = new CompiledPackage(1);
            system.Packages.Add(1, "Main", package);
            package.RegisterTable("Customers", T);
            system.RegisterTable(table);

            var lang = new Language();
            new Parser(1, "Main", 10, "Lib", lang).ParseModule(lib, out Module main);
            new Parser(1, "Main", 11, "Other", lang).ParseModule(Other, out Module other);
            var home = new CompiledFormSection { StaticHtml = "<body></body>" };
            // An empty form Home is compiled so that $Home has a target. Only Lib and Other are
            // copied into the database below.
            new Parser(1, "Main", 12, "Home", lang).ParseForm("", home, out Module form);
            var compiler = new ModuleCompiler(system);
            compiler.AddModule(main);
            compiler.AddModule(other);
            compiler.AddModule(form);
            // Compile errors are not thrown; they collect on each Module and are handed back by
            // Build.
            compiler.Run();

            using (var cnx = MemFactory.CreateAdapter().CreateDatabase(name, null))
            using (var tx = cnx.BeginTransaction())
            {
                // Package, table and compiled objects all go in one transaction, so nothing is
                // stored until Commit.
                tx.CreatePackage(specs.Specs, 1);
                tx.CreateTable(specs.Specs, T, false);
                // The compiled table is saved as bytecode next to the modules, so the system
                // loaded in Run knows the table as well.
                tx.CopyCompiled(new BinarySpecs { CompiledId = T, PackageId = 1, CompiledName = "Customers", CompileType = (int)UserObjectType.Table, Bytecode = new BytecodeWriter<CompiledTable>(table).WriteToBinary() });
                foreach (var module in new[] { main, other })
                    tx.CopyCompiled(new BinarySpecs { CompiledId = module.Id, PackageId = 1, CompiledName = module.Name, CompileType = (int)UserObjectType.Module, Bytecode = new BytecodeWriter<CompiledModule>(package.Modules.GetFromName(module.Name)).WriteToBinary() });
                tx.Commit();
            }
            // Errors from all three objects are returned, so a fault in Other or Home fails a row
            // too.
            return (name, main.Errors.List.Concat(other.Errors.List).Concat(form.Errors.List).ToList());
        }

        static string Run(string database, Receiver receiver)
        {
            // A fresh system filled only from the database, so anything Build did not write is
            // unknown when the program runs.
            var system = new CompiledSystem();
            using (var cnx = MemFactory.CreateAdapter().OpenDatabase(database))
                new CompiledObjectsLoader(system).LoadAll(cnx);
            // Adapter and DatabaseName point database statements at the same in-memory database
            // that Build filled.
            var parameters = new Launcher.Parameters { System = system, Receiver = receiver, Adapter = MemFactory.CreateAdapter(), DatabaseName = database };
            using (var launcher = new Launcher(parameters))
                launcher.RunUnitTest("Main", "Lib").GetAwaiter().GetResult();
            // A row expecting "0|a5|2" therefore means three debug calls.
            return string.Join("|", receiver.Values);
        }

        static string Run(string lib)
        {
            var (database, errors) = Build(lib);
            // Pairing each description with its token text makes a failing assert show which
            // source word was refused.
            Assert.Empty(errors.Select(e => e.Description + " @" + e.Token.Text));
            return Run(database, new Receiver());
        }

        /// <summary>
        /// In the first row, a goes 1, 3, 9, 10, 9, 3, 1, 0 through the compound operators, so
        /// debug(a) gives 0. Then "a" &amp; 5 gives a5, and a == 0 picks the second branch, giving
        /// 2. In the second row, the for loop prints 0 to 2 and breaks with i at 3. The while loop
        /// prints 4, skips 5 and prints 6. A switch on 2 matches case 1, 2, while a switch on 6
        /// falls to default.
        /// </summary>
        [Theory]
        // statements
        [InlineData("const K = 5; procedure main() { var a, t; a = 1; a += 2; a *= 3; a++; a -= 1; a /= 3; a %= 2; a--; debug(a); t = \"a\"; t &= K; debug(t); if a > 5 { debug(1); } else if a == 0 { debug(2); } else { debug(3); } }", "0|a5|2")]
        [InlineData("procedure main() { var i, s; for (i = 0; i < 5; i++) { if i == 3 { break; } debug(i); } while i < 6 { i++; if i == 5 { skip; } debug(i); } s = 2; switch s case 1, 2 { debug(\"a\"); } default { debug(\"b\"); } switch i case 1 { debug(\"a\"); } default { debug(\"b\"); } }", "0|1|2|4|6|a|b")]
        [InlineData("procedure main() { var i; i = 0; while i < 10 { i++; if i == 3 { break; } } debug(i); }", "3")]
        [InlineData("function f(x) { return x * 2; } procedure g(ref y, out z) { y = y + 1; z = 7; return; } procedure main() { var a, b; a = 1; g(ref a, out b); debug(f(a)); debug(b); }", "4|7")]
        [InlineData("procedure main() { var a, k; a[1] = \"x\"; a[2] = \"y\"; a[2, 5] = \"z\"; foreach k in a[k] { debug(k & a[k]); } debug(a[2, 5]); debug(a[3]); }", "1x|2y|z|null")]
        [InlineData("procedure main() { debug($Other.twice(4)); debug($Other.RATE); debug($$Main.Other.twice(1)); }", "12|3|3")]
        // expressions
        [InlineData("procedure main() { debug(\"x\" & 1 & null); debug(not (1 < 2) or 3 >= 3 and true); debug(7 % 3); debug(7 / 2); debug(null == null); debug(1.5 + 2 * -3); debug(2 != 3); debug(2 <= 1); }", "x1|True|1|3.5|True|-4.5|True|False")]
        // library: strings
        [InlineData("procedure main() { debug($Core.substring(\"hello\", 1, 3)); debug($Core.len(\"abc\")); debug($Core.trim(\"  a \")); debug($Core.upper(\"ab\") & $Core.lower(\"CD\")); debug($Core.left(\"hello\", 2) & $Core.right(\"hello\", 2)); debug($Core.indexof(\"hello\", \"l\")); debug($Core.lastindexof(\"hello\", \"l\")); debug($Core.replace(\"aXa\", \"X\", \"-\")); debug($Core.startswith(\"abc\", \"ab\")); debug($Core.endswith(\"abc\", \"bc\")); debug($Core.isnullorempty(\"\")); debug($Core.spaces(2) & \"|\"); debug($Core.ascii(\"A\") & $Core.char(66)); debug($Core.formatdecimal(3.14159, \"0.00\")); debug($Core.formattext(\"{0}-{1}\", \"a\", 2)); }", "ell|3|a|ABcd|helo|2|3|a-a|True|True|True|  ||65B|3.14|a-2")]
        [InlineData("procedure main() { var parts, v; $Core.split(\"a,b,c\", \",\", out parts); debug(parts[0] & parts[2]); debug($Core.join(ref parts, \"+\")); debug($Core.tryparsedecimal(\"12.5\", out v)); debug(v); debug($Core.tryparseinvariantdecimal(\"x\", out v)); }", "ac|a+b+c|True|12.5|False")]
        // library: math
        [InlineData("procedure main() { debug($Core.power(2, 10)); debug($Core.sqrt(16)); debug($Core.round(2.567, 2)); debug($Core.abs(-3)); debug($Core.ceiling(2.1) & $Core.floor(2.9) & $Core.truncate(2.7)); debug($Core.max(1, 5, 3) & $Core.min(4, 2, 8)); debug($Core.sign(-5)); debug($Core.pi() > 3.14); debug($Core.exp(0) & $Core.log(1) & $Core.log10(100)); debug($Core.cos(0) & $Core.sin(0) & $Core.tan(0)); debug($Core.acos(1) & $Core.asin(0) & $Core.atan(0)); $Core.randomseed(3); debug($Core.random() < 1); }", "1024|4|2.57|3|322|52|-1|True|102|100|000|True")]
        // library: dates
        [InlineData("procedure main() { var d, t; d = $Core.newdate(2024, 2, 28); debug($Core.day(d) & $Core.month(d) & $Core.year(d)); debug($Core.adddays(d, 2)); debug($Core.addmonths(d, 1)); debug($Core.addyears(d, 1)); debug($Core.endofmonth(d)); debug($Core.dayofweek(d)); debug($Core.daysdifference(d, $Core.newdate(2024, 3, 5))); debug($Core.age($Core.newdate(2000, 3, 1), d)); t = $Core.combine(d, $Core.newtime(10, 20, 30)); debug($Core.hour(t) & $Core.minute(t) & $Core.second(t)); debug($Core.addhours(t, 1)); debug($Core.addminutes(t, 1)); debug($Core.addseconds(t, 1)); debug($Core.datepiece(t)); debug($Core.timepiece(t)); debug($Core.formatdate(t, \"yyyy/MM/dd\")); debug($Core.currentdate() > d); }", "2822024|2024-03-01T00:00:00|2024-03-28T00:00:00|2025-02-28T00:00:00|2024-02-29T00:00:00|3|6|23|102030|2024-02-28T11:20:30|2024-02-28T10:21:30|2024-02-28T10:20:31|2024-02-28T00:00:00|10:20:30|2024/02/28|True")]
        // library: util
        [InlineData("procedure main() { var h, a, b, p; debug($Core.decompress($Core.compress(\"hello hello\"))); debug($Core.decrypt($Core.encrypt(\"secret\", \"k1\"), \"k1\")); h = $Core.hashpassword(\"pw\"); debug($Core.verifypassword(\"pw\", h)); debug($Core.verifypassword(\"px\", h)); a[\"k\"] = \"v\"; a[\"n\", \"m\"] = 2; $Core.jsontoarray($Core.jsontostring(ref a), out b); debug(b[\"k\"] & b[\"n\", \"m\"]); $Core.deserialize($Core.serialize(ref a), out b); debug(b[\"k\"] & b[\"n\", \"m\"]); $Core.split(\"p,q\", \",\", out p); $Core.jsontoarray($Core.jsontostring(ref p), out b); debug(b[0] & b[1]); debug($Core.nameof($Home)); debug($Core.rgb(255, 0, 0)); }", "hello hello|secret|True|False|v2|v2|pq|NAMEOF:Main.Home|#FF0000")]
        [InlineData("procedure main() { var a, b; a[\"d\"] = $Core.newdate(2024, 1, 31); $Core.jsontoarray($Core.jsontostring(ref a), out b); debug(b[\"d\"]); }", "2024-01-31T00:00:00")]
        // database statements
        [InlineData("procedure main() { var id; insert (ref id) r in $Customers r.Name = \"Ann\", r.Amount = 2; debug(id[\"id\"]); debug(id[\"error\"]); insert r in $Customers r.Name = \"Bob\", r.Amount = 3; insert r in $Customers r.Name = \"Cid\", r.Amount = 4; update r in $Customers r.Amount = 9 where r.Name == \"Ann\"; delete r in $Customers where r.Name == \"Bob\"; foreach r in $Customers { debug(r.Name & r.Amount); } foreach r in $Customers where r.Amount > 1 offset 1 limit 1 { debug(r.Id); } foreach r in $Customers where r.Name like \"C%\" { debug(r.Name); } }", "1|False|Ann9|Cid4|3|Cid")]
        [InlineData("procedure main() { transaction { insert r in $Customers r.Name = \"T\", r.Amount = 1; } serverlock \"free\" { debug(\"locked\"); } fail { debug(\"busy\"); } foreach r in $Customers { debug(r.Name); } }", "locked|T")]
        public void ProgramRuns(string program, string expected)
        {
            // Each row builds a database of its own, so Customers starts empty and Ann gets Id 1.
            // After the update and the delete only Ann9 and Cid4 remain. Offset 1 limit 1 over
            // those two yields Cid's Id 3. In the expression row, 7 / 2 gives 3.5, and 1.5 + 2 *
            // -3 gives -4.5 because * binds first. In the math row, ceiling, floor and truncate of
            // 2.1, 2.9 and 2.7 join to 322.
            Assert.Equal(expected, Run(program));
        }

        [Fact]
        public void PanicRollsBackAndHeldLockRunsFail()
        {
            // The program first asks for server lock "held", then inserts inside a transaction and
            // panics before the transaction ends.
            var (database, errors) = Build("procedure main() { serverlock \"held\" { debug(\"locked\"); } fail { debug(\"busy\"); } transaction { insert r in $Customers r.Name = \"T\", r.Amount = 1; $Core.panic(\"stop\"); } }");
            Assert.Empty(errors);
            var receiver = new Receiver();
            // A second connection holds lock "held" for the whole run, so serverlock finds it
            // taken and runs its fail branch.
            using (var other = MemFactory.CreateAdapter().OpenDatabase(database))
            using (other.LockTable.TryLock("held"))
                Assert.Equal("stop", Assert.Throws<PanicException>(() => Run(database, receiver)).Message);
            // Only the fail branch reported, and the receiver still holds its value although Run
            // threw.
            Assert.Equal(new[] { "busy" }, receiver.Values);
            using (var cnx = MemFactory.CreateAdapter().OpenDatabase(database))
            using (var cursor = cnx.CreateCursor(T, 0, 0))
            {
                // Reads field 1 of table T; Next returning false shows that the insert made before
                // the panic was rolled back.
                cursor.Specs.AddField(1);
                cursor.Open();
                Assert.False(cursor.Next());
            }
        }

        [Fact]
        public void CompileErrorsComeBackWithMessageAndToken()
        {
            // Five faults in one procedure: an unknown variable, an unknown procedure, too few
            // arguments to a library call, an unknown library function and too many arguments to a
            // module function. They come back in source order.
            var (_, errors) = Build("procedure main() { debug(missing); nosuch(1); debug($Core.substring(\"a\")); debug($Core.nosuch(1)); debug($Other.twice(1, 2)); }");
            Assert.Equal(new[]
            {
                "This identifier is not recognized as an expression. @missing",
                "Unknown identifier 'nosuch'. @nosuch",
                "Expected 2 or more parameters, got 1 parameters @$Core.substring",
                "The library function '$Core.nosuch' is not known to the compiler. @$Core.nosuch",
                "Expected 1 parameters. @$Other.twice",
            }, errors.Select(e => e.Description + " @" + e.Token.Text));
            // A merge of an expression that is not an array is refused with a message.
            var (_, merge) = Build("procedure main() { merge a = 1; }");
            // The merge error carries the literal 1 on the right-hand side as its token.
            Assert.Equal(new[] { "Expected array, got expression. @1" }, merge.Select(e => e.Description + " @" + e.Token.Text));
        }

        // Form and element events are stored under the names the runtime and the modeler use.
        [Fact]
        public void EventsCompileUnderTheNamesTheyAreLookedUpBy()
        {
            // The ids in this HTML are an input, a button, a table and a component; the event
            // names below are checked against the kind of each.
            var section = new CompiledFormSection { StaticHtml = "<body><input id=\"name\" type=\"text\"><button id=\"go\">Go</button><table id=\"grid\"><tr><td>1</td></tr></table><component id=\"comp\"></component></body>" };
            // onLoad and onParentNext are form events with no prefix; the others are written
            // element.Event using the ids above.
            new Parser(1, "Main", 12, "Home", new Language()).ParseForm("event onLoad() { } event onParentNext(ref v) { } event go.OnClick(a, b) { } event go.OnDoubleClick(a, b) { } event name.OnFocus() { } event grid.OnCellClick(r, c) { } event grid.OnCellMessage(r, c, ref v) { } event comp.OnMessage(i, ref v) { }", section, out Module home);
            // Compiled without a database, so only the form itself has to resolve.
            var system = new CompiledSystem();
            var compiler = new ModuleCompiler(system);
            compiler.AddModule(home);
            compiler.Run();
            Assert.Empty(home.Errors.List);
            var form = system.Packages.GetFromName("Main").Modules.GetFromName("Home");
            // The onLoad event sets HasAfterLoadEvent on the compiled module.
            Assert.True(form.HasAfterLoadEvent);
            foreach (var handler in new[] { "go.OnClick", "go.OnDoubleClick", "name.OnFocus", "grid.OnCellClick", "grid.OnCellMessage", "comp.OnMessage" })
            {
                Assert.True(form.Form.Events.ContainsName(handler));
                var parts = handler.Split('.');
                // PopulateEventNames lists the events that fit the element stored for that id, so
                // each handler must name an event its element kind accepts.
                Assert.Contains(parts[1], ElementEventNames.PopulateEventNames(form.Form.ElementIds[parts[0]]));
            }

            // onFoo is not a form event, and OnCellClick is not accepted on the input name; both
            // are refused, each with its own token.
            new Parser(1, "Main", 13, "Bad", new Language()).ParseForm("event onFoo() { } event name.OnCellClick(r, c) { }", new CompiledFormSection { StaticHtml = section.StaticHtml }, out Module bad);
            // A new compiler over the same system; Home, compiled earlier, stays in it.
            compiler = new ModuleCompiler(system);
            compiler.AddModule(bad);
            compiler.Run();
            Assert.Equal(new[] { "onFoo", "name.OnCellClick" }, bad.Errors.List.Select(e => e.Token.Text));
        }
    }
}
