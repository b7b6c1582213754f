/*
 * Exercises the modeler's domain, table and module commands against the shared ModelerFixture.
 * Each test creates its own package through _f.Package and builds its requests from Cmd. A command
 * is either run with _f.Run, whose returned object exposes the Response read by the assertions, or
 * passed to _f.Refused when it should fail. Tables are described with TableInfoBuilder, and
 * modules come from the Module helper. Within each test the steps depend on order: referencing
 * objects are dropped before what they reference, and compiles are judged after the edits that
 * precede them.
 */
using System.Linq;
using Velvizo.Extensibility.Operation;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.ModelerEngine.Commands.Transport;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Tables;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    // Domains, tables (foreign keys, dependents recompiled) and modules (source, errors, compile,
    // compiled object), through the commands.
    [Collection(nameof(ModelerCollection))]
    public class TableModuleTests
    {
        /// <summary>
        /// Shared across the collection, so the objects made here sit alongside those of the other
        /// modeler test classes.
        /// </summary>
        readonly ModelerFixture _f;
        Factory Cmd => _f.Service.CommandFactory;
        public TableModuleTests(ModelerFixture f) { _f = f; }

        /// <summary>
        /// Creates a module in two commands. CreateModule only places the object by name in the
        /// package and yields its id, then ModifyModule stores the source text under that id. The
        /// id is returned for later error checks, compiles or drops.
        /// </summary>
        long Module(string name, long package, string code)
        {
            var c = Cmd.CreateModule();
            CModel.Place(c.Request.ObjectInfo, name, package);
            long id = _f.Run(c).Response.ModuleId;
            var m = Cmd.ModifyModule();
            m.Request.ModuleId = id;
            m.Request.TextCode = code;
            _f.Run(m);
            return id;
        }

        [Fact]
        public void DomainsAreCreatedListedAndModified()
        {
            long p = _f.Package("Codes");
            var create = Cmd.CreateDomain();
            create.BlankValues();
            CModel.Place(create.Request.ObjectInfo, "Sku", p);
            create.Request.Definition.MaxLen = 10;
            long domain = _f.Run(create).Response.DomainId;
            // Built like the first request with a different name, so apart from the name only the
            // zero MaxLen separates the refused domain from the accepted one.
            var bad = Cmd.CreateDomain();
            bad.BlankValues();
            CModel.Place(bad.Request.ObjectInfo, "Empty", p);
            bad.Request.Definition.MaxLen = 0; // text needs a length
            _f.Refused(bad);

            // The listing is scoped by CurrentPackageId. The match checks id, name and the package
            // name Codes together, so the domain must come back under the package it was placed
            // in.
            var list = Cmd.ListDomains();
            list.Request.CurrentPackageId = p;
            Assert.Contains(_f.Run(list).Response.Results, d => d.DomainId == domain && d.DomainName == "Sku" && d.PackageName == "Codes");

            // The modify request is filled in by hand rather than through BlankValues: the same
            // name, an empty description and format, the string type, and a MaxLen of 12 in place
            // of 10.
            var modify = Cmd.ModifyDomain();
            modify.Request.ObjectInfo.Id = domain;
            modify.Request.ObjectInfo.Name = "Sku";
            modify.Request.ObjectInfo.Description = "";
            modify.Request.Definition.DataType = DBDataTypes.DBTypeString;
            modify.Request.Definition.MaxLen = 12;
            modify.Request.Definition.Format = "";
            _f.Run(modify);
            // The length is read back through GetObjectInfo, so the assertion checks what was
            // saved rather than the request.
            var info = Cmd.GetObjectInfo();
            info.Request.ObjectId = domain;
            Assert.Equal(12, _f.Run(info).Response.DatatypeInfo.FieldDefinition.MaxLen);
        }

        [Fact]
        public void TablesWithForeignKeysAndRecompiledDependents()
        {
            long p = _f.Package("Orders");
            var code = Cmd.CreateDomain();
            code.BlankValues();
            CModel.Place(code.Request.ObjectInfo, "Code", p);
            long domain = _f.Run(code).Response.DomainId;
            // Customers gets Name at position 2 as a 30-long string and Code at position 3 typed
            // by the domain. The later lookups reach the fields with the same numbers, Fields[2]
            // and Fields[3].
            var customers = Cmd.CreateTable();
            customers.BlankValues();
            new TableInfoBuilder(customers.Request.TableInfo).AddFieldSelf(2, "Name", DBDataTypes.DBTypeString, 30, 0);
            new TableInfoBuilder(customers.Request.TableInfo).AddFieldDomain(3, "Code", domain, true, false, 0);
            CModel.Place(customers.Request.ObjectInfo, "Customers", p);
            long c = _f.Run(customers).Response.TableId;
            // A second table named Customers in the same package is refused, even though this
            // request carries no fields.
            var again = Cmd.CreateTable();
            again.BlankValues();
            CModel.Place(again.Request.ObjectInfo, "Customers", p);
            _f.Refused(again);

            // This table is named Purchases. Its foreign key 1, named Buyer, points at Customers,
            // and AddForeignKeyPosition(1, 2) ties that key to the Customer field at position 2.
            var orders = Cmd.CreateTable();
            orders.BlankValues();
            var b = new TableInfoBuilder(orders.Request.TableInfo);
            b.AddFieldSelf(2, "Customer", DBDataTypes.DBTypeNumeric, 8, 0);
            b.AddForeignKey(1, "Buyer", c);
            b.AddForeignKeyPosition(1, 2);
            CModel.Place(orders.Request.ObjectInfo, "Purchases", p);
            long o = _f.Run(orders).Response.TableId;

            // Inbound keys are listed from the referenced table's side, so asking about Customers
            // finds exactly the Buyer key of Purchases.
            var inbound = Cmd.ListInboundForeignKeys();
            inbound.Request.TableId = c;
            var fk = _f.Run(inbound).Response.Results.Single();
            Assert.Equal(new object[] { o, "Purchases", "Buyer" }, new object[] { fk.TableId, fk.TableName, fk.ForeignKeyName });
            // The lowercase text cust is expected to find Customers. Single also requires that no
            // other table in the package, Purchases included, matches.
            var search = Cmd.SearchTables();
            search.Request.PackageId = p;
            search.Request.SearchText = "cust";
            Assert.Equal(c, _f.Run(search).Response.Results.Single().TableId);
            // One DropObject command is reused for every drop in this test by changing ObjectId.
            // Customers goes first and is refused, then Purchases is dropped, which removes the
            // inbound key.
            var drop = Cmd.DropObject();
            drop.Request.ObjectId = c;
            _f.Refused(drop); // Purchases' key points at it
            drop.Request.ObjectId = o;
            _f.Run(drop);
            var after = Cmd.ListInboundForeignKeys();
            after.Request.TableId = c;
            Assert.Empty(_f.Run(after).Response.Results);

            // The module reads r.Name from each row of $Customers, which ties its compile result
            // to the Name field.
            long m = Module("Report", p, "public function names() { var n; foreach r in $Customers { n &= r.Name; } return n; }");
            var compile = _f.Run(Cmd.Compile());
            Assert.Empty(compile.Response.Messages);

            // The fetched definition is edited in place, so ModifyTable receives every field, Code
            // included, with only field 2 renamed.
            var info = Cmd.GetObjectInfo();
            info.Request.ObjectId = c;
            var table = _f.Run(info).Response.TableInfo;
            Assert.Equal(new object[] { "Code", 30 }, new object[] { table.Fields[3].DomainName, table.Fields[3].DomainFieldDefinition.MaxLen });
            table.Fields[2].Name = "FullName";
            var modify = Cmd.ModifyTable();
            modify.Request.ObjectInfo.Id = c;
            modify.Request.ObjectInfo.Name = "Customers";
            modify.Request.ObjectInfo.Description = "";
            modify.Request.TableInfo = table;
            _f.Run(modify);
            // The second compile runs after the rename and must now report a message against
            // module m.
            compile = _f.Run(Cmd.Compile());
            Assert.Contains(compile.Response.Messages, e => e.ObjectId == m); // r.Name is gone
            drop.Request.ObjectId = m; // leaves no errors to the other tests' compiles
            _f.Run(drop);
        }

        [Fact]
        public void ModulesCompileAndDeploy()
        {
            long p = _f.Package("Tools");
            // An empty name is refused at creation, so no module id exists to modify.
            var blank = Cmd.CreateModule();
            CModel.Place(blank.Request.ObjectInfo, "", p);
            _f.Refused(blank);
            const string code = "public function twice(x) { return x * 2; }";
            long m = Module("Maths", p, code);
            // LoadModule must return the text exactly as the helper's ModifyModule stored it.
            var load = Cmd.LoadModule();
            load.Request.ModuleId = m;
            Assert.Equal(code, _f.Run(load).Response.Code);

            var errors = Cmd.GetModuleErrors();
            errors.Request.ModuleId = m;
            Assert.Empty(_f.Run(errors).Response.Messages);
            // With OptionalUnsavedBufer set, the buffer's code is checked instead of the stored
            // code. That code returns y, which is never declared, so messages are expected.
            var unsaved = Cmd.GetModuleErrors();
            unsaved.Request.ModuleId = m;
            unsaved.Request.OptionalUnsavedBufer = new ModuleCompileBuffer { Id = m, Name = "Maths", PackageId = p, PackageName = "Tools", Code = "public function twice(x) { return y; }" };
            Assert.NotEmpty(_f.Run(unsaved).Response.Messages);

            // All = true requests a full compile, which must compile at least one object and leave
            // a compiled timestamp that is found for Maths.
            var all = Cmd.Compile();
            all.Request.All = true;
            Assert.True(_f.Run(all).Response.CompileCount > 0);
            var stamp = Cmd.GetCompiledTimestamp();
            stamp.Request.ObjectId = m;
            Assert.True(_f.Run(stamp).Response.Found);

            // The module is deployed to the fixture's environment before its compiled form is
            // loaded for that same environment.
            var deploy = Cmd.DatabaseImpact();
            deploy.Request.EnvironmentId = _f.EnvironmentId;
            deploy.Request.Mode = ImpactMode.CalculateAndExecute;
            _f.Run(deploy);
            // The result is not read from a response. LoadCompiledObject adds the module to the
            // CompiledSystem passed in the request, where Tools has been registered beforehand
            // under its id and name.
            var compiled = Cmd.LoadCompiledObject();
            compiled.Request.EnvironmentId = _f.EnvironmentId;
            compiled.Request.PackageName = "Tools";
            compiled.Request.ModuleName = "Maths";
            compiled.Request.System = new CompiledSystem(); // a runner's system: the packages, no objects yet
            compiled.Request.System.Packages.Add(p, "Tools", new CompiledPackage(p));
            _f.Run(compiled);
            Assert.True(compiled.Request.System.Packages.GetFromName("Tools").Modules.ContainsName("Maths"));
            // The same request with an unknown module name is refused.
            compiled.Request.ModuleName = "Missing";
            _f.Refused(compiled);
        }
    }
}
