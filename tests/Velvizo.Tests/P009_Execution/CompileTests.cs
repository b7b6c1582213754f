/*
 * Compiles small programs from source text and checks what comes out. A library module and a form
 * are parsed with one shared Language and compiled together by Compile, so the form can call into
 * the library. The form is then rendered to HTML and sent through a bytecode round trip. A second
 * test shows that a compile error is reported on its module, carrying the token that caused it.
 */
using System.Linq;
using System.Text;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.Parsing;
using Velvizo.Execution.Persistence;
using Velvizo.Execution.SyntaxTree.Blocks;
using Xunit;

namespace Velvizo.Tests.P009_Execution
{
    public class CompileTests
    {
        // As 011's CompilerBridge: one Language, a Parser per object, one ModuleCompiler run.
        static CompiledSystem Compile(params Module[] modules)
        {
            // The compiler fills the system it is handed, so the returned object holds every
            // package and module built from the modules added here.
            var system = new CompiledSystem();
            var compiler = new ModuleCompiler(system);
            foreach (var module in modules)
                compiler.AddModule(module);
            compiler.Run();
            return system;
        }

        [Fact]
        public void ModuleAndFormCompileAndSaveAsBytecode()
        {
            var lang = new Language();
            new Parser(1, "Main", 10, "Lib", lang).ParseModule("const RATE = 2;\npublic function twice(x) { return x * RATE; }", out Module lib);
            var section = new CompiledFormSection { MainForm = true, Title = "Home", StaticHtml = "<body><input id=\"name\"></body>" };
            // Object id 11 sets the form apart from the library's 10; its load event calls twice
            // in Lib, so the two modules must be compiled in the same run.
            new Parser(1, "Main", 11, "Home", lang).ParseForm("var total;\nevent onLoad() { total = $Lib.twice(3); }", section, out Module home);
            // Parsing alone reports nothing here; names are resolved in Run, which is why the
            // error lists are checked again after compiling.
            Assert.Empty(lib.Errors.List);
            Assert.Empty(home.Errors.List);

            var package = Compile(lib, home).Packages.GetFromName("Main");
            Assert.Empty(lib.Errors.List.Concat(home.Errors.List));
            Assert.True(package.Modules.GetFromName("Lib").Functions.ContainsName("twice"));
            var form = package.Modules.GetFromName("Home");
            Assert.True(form.IsMain());
            var html = new StringBuilder();
            // Renders the form's HTML template into the builder; the id of the input element has
            // to survive the rendering.
            form.Form.DocumentTemplate.Compile(html, 0);
            Assert.Contains("name", html.ToString());

            // Saved and loaded the way CompilerBridge and the runtime's loader do it.
            var binary = new BytecodeWriter<CompiledModule>(form).WriteToBinary();
            // Reading the bytes back shows that element ids and events are part of what is saved,
            // not only kept in memory.
            var loaded = new BytecodeReader<CompiledModule>().ReadFromBinary(binary);
            Assert.True(loaded.Form.ElementIds.ContainsKey("name"));
            Assert.True(loaded.Form.Events.ContainsName("onLoad"));
        }

        [Fact]
        public void CompileErrorComesBackWithItsToken()
        {
            new Parser(1, "Main", 10, "Lib", new Language()).ParseModule("function f() {\n  return missing;\n}", out Module lib);
            // The unknown name is not a parse error; it only shows up once Compile resolves
            // identifiers.
            Assert.Empty(lib.Errors.List);
            Compile(lib);
            var error = Assert.Single(lib.Errors.List);
            Assert.Equal("missing", error.Token.Text);
            Assert.Equal(2, error.Token.Line);
            Assert.NotEmpty(error.Description);
        }
    }
}
