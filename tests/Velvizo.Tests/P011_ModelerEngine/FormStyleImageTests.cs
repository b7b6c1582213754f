/*
 * Each test makes a package of its own so that names do not clash with other tests in the
 * collection, and follows one kind of object through create, modify, load and a refused request. A
 * Wizard stands in for the IDE's data entry wizard so that DesignFactory can drive
 * DataEntryBuilder on a table made by the test. Style parsing and image descriptor resolution are
 * checked alongside the stored objects.
 */
using System.Linq;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Commands.Styles;
using Velvizo.ModelerEngine.Designers.DataEntry;
using Velvizo.ModelerEngine.Designers.Main;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Tables;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    // Forms, styles and images, through the session's commands as the IDE runs them.
    [Collection(nameof(ModelerCollection))]
    public class FormStyleImageTests
    {
        readonly ModelerFixture _f;
        public FormStyleImageTests(ModelerFixture f) { _f = f; }
        /// <summary>
        /// Shorthand for the session's command factory.
        /// </summary>
        Factory C => _f.Service.CommandFactory;

        [Fact]
        public void FormIsCreatedModifiedLoadedAndChecked()
        {
            long package = _f.Package("Fsi");
            var create = C.CreateForm();
            CModel.Place(create.Request.ObjectInfo, "Page", package);
            long form = _f.Run(create).Response.FormId;
            var again = C.CreateForm();
            CModel.Place(again.Request.ObjectInfo, "Page", package);
            // Refused returns the error, here NameTaken for a second "Page" in the same package.
            Assert.Equal(CreateObjectRequest.NameTaken, _f.Refused(again));

            const string body = "<body><p id=\"msg\">String</p><button id=\"go\">Go</button></body>";
            // go.OnClick is on the third line, which GetEventLineNumbers must report.
            const string code = "var n;\nevent onLoad() { n = 1; }\nevent go.OnClick(sender, args) { msg.text = \"hi\"; }";
            var modify = C.ModifyForm();
            modify.Request.ObjectInfo.Id = form;
            modify.Request.SkipObjectInfo = true;
            modify.Request.BodyOuterHtml = body;
            modify.Request.Code = code;
            modify.Request.Main = true;
            modify.Request.Title = "Page";
            modify.Request.Favicon = "";
            Assert.Empty(_f.Run(modify).Response.Messages);
            // An id with no form behind it is refused.
            modify.Request.ObjectInfo.Id = form + 1000;
            _f.Refused(modify);

            var load = C.LoadForm();
            load.Request.FormId = form;
            var record = _f.Run(load).Response.Record;
            Assert.Equal(body, record.BodyOuterHtml);
            Assert.Equal(code, record.SourceCode);
            Assert.True(record.Main);

            var errors = C.GetFormErrors();
            errors.Request.FormId = form;
            Assert.Empty(_f.Run(errors).Response.Messages);
            errors = C.GetFormErrors();
            errors.Request.FormId = form;
            // The unsaved buffer is checked in place of the stored form; the call to an unknown
            // function is reported on row 1.
            errors.Request.OptionalUnsavedBuffer = new FormCompileBuffer { Id = form, Name = "Page", PackageId = package, PackageName = "Fsi", Code = "event onLoad() { missing(); }", BodyOuterHtml = body, Title = "Page", Favicon = "", Styles = new System.Collections.Generic.List<long>() };
            Assert.Equal(1, _f.Run(errors).Response.Messages.Single().Row);

            var lines = C.GetEventLineNumbers();
            lines.Request.Code = code;
            Assert.Equal(3, _f.Run(lines).Response.EventLineNumbers["go.OnClick"]);
            var ids = C.ParseElementIds();
            ids.Request.BodyOuterHtml = body;
            ids.Request.PackageId = package;
            ids.Request.FormId = form;
            var elements = _f.Run(ids).Response.Elements;
            // Each element id maps to the element type of its tag.
            Assert.Equal(HtmlElementType.P, elements["msg"]);
            Assert.Equal(HtmlElementType.Button, elements["go"]);

            // The form was marked Main, so it is listed among the main programs.
            var mains = _f.Run(C.ListMainPrograms()).Response.Results;
            Assert.Contains(mains, r => r.ObjectId == form && r.ObjectName == "Page" && r.PackageName == "Fsi");
        }

        // The IDE's wizard: its builder runs DataEntryBuilder on the context DesignFactory gives it.
        sealed class Wizard : IObjectBuilder, IDesignFactoryClient
        {
            /// <summary>
            /// Set by the test before DesignFactory runs the builder.
            /// </summary>
            public long Package, Table;
            public string BuilderName => "Data entry";
            public string BuilderDescription => "";
            public long GetCurrentPackageId() => Package;
            public long Run(IObjectBuildContext context)
            {
                // Confirmed parameters with the table as base and fields 1 and 2 in this order.
                var parameters = new DataEntryParameters { Confirmed = true, BaseTableId = Table };
                parameters.Sequence.Add(new FieldEntry { FieldNbr = 1, Name = "Id" });
                parameters.Sequence.Add(new FieldEntry { FieldNbr = 2, Name = "Name" });
                return new DataEntryBuilder(context, parameters).Run();
            }
        }

        [Fact]
        public void DataEntryWizardBuildsAFormThatCompiles()
        {
            var wizard = new Wizard { Package = _f.Package("Wsi") };
            var table = C.CreateTable();
            table.BlankValues();
            new TableInfoBuilder(table.Request.TableInfo).AddFieldSelf(2, "Name", DBDataTypes.DBTypeString, 30, 0);
            CModel.Place(table.Request.ObjectInfo, "Client", wizard.Package);
            wizard.Table = _f.Run(table).Response.TableId;

            var record = new ObjectRecord { PackageId = wizard.Package, Name = "ClientEntry", Description = "" };
            var factory = new DesignFactory(wizard, _f.Service);
            // Any build error fails the test with its title and message.
            factory.BuildError += (s, e) => Assert.Fail(e.Title + ": " + e.Message);
            long form = factory.Run(wizard, record);
            var load = C.LoadForm();
            load.Request.FormId = form;
            // The built form carries exactly one style, DataEntryBuilder's.
            var style = Assert.Single(_f.Run(load).Response.Styles);
            Assert.Equal(DataEntryBuilder.StyleName, style.StyleName);
            var errors = C.GetFormErrors();
            errors.Request.FormId = form;
            // Turning the messages into text shows them in the failure output.
            Assert.Empty(_f.Run(errors).Response.Messages.Select(m => m.ToString()));
        }

        [Fact]
        public void StyleIsCreatedModifiedLoadedAndPreviewed()
        {
            long package = _f.Package("Ssi");
            var parse = Factory.ParseStyle();
            // The unknown property gives the one error; the selector nested in div does not add a
            // top-level selector.
            parse.Request = new ParseStyle.RequestRecord { Source = "p { color: red; nosuch: 1; } div { p { opacity: 0.5; } }" };
            _f.Run(parse);
            Assert.Single(parse.Response.Errors);
            Assert.Equal(new[] { "p", "div" }, parse.Response.Style.Selectors.Select(s => s.Code));
            Assert.Equal("red", parse.Response.Style.Selectors[0].Values[CssProperty.Color]);
            var crlf = Factory.ParseStyle();
            // CRLF line breaks are allowed: a value across lines is joined as "1px 2px", and the
            // url value keeps its quotes.
            crlf.Request = new ParseStyle.RequestRecord { Source = "p {\r\n  margin: 1px\r\n2px;\r\n  background-image: url(\"http://h/a.png\");\r\n}" };
            _f.Run(crlf);
            Assert.Empty(crlf.Response.Errors);
            Assert.Equal("1px 2px|url(\"http://h/a.png\")", string.Join("|", crlf.Response.Style.Selectors[0].Values.Values));

            var create = C.CreateStyle();
            CModel.Place(create.Request.ObjectInfo, "Look", package);
            long style = _f.Run(create).Response.StyleId;
            var empty = C.CreateStyle();
            // An empty name is refused.
            CModel.Place(empty.Request.ObjectInfo, "", package);
            _f.Refused(empty);

            var modify = C.ModifyStyle();
            modify.Request.ObjectInfo.Id = style;
            modify.Request.ObjectInfo.Name = "Look";
            modify.Request.ObjectInfo.Description = "";
            // The parsed selectors become the stored style's content.
            modify.Request.Selectors.AddRange(parse.Response.Style.Selectors);
            _f.Run(modify);
            var load = C.LoadStyle();
            load.Request.StyleId = style;
            Assert.Contains("red", _f.Run(load).Response.Style.ToCSS());
            load = C.LoadStyle();
            // An id with no style behind it is refused.
            load.Request.StyleId = style + 1000;
            _f.Refused(load);

            var form = C.CreateForm();
            CModel.Place(form.Request.ObjectInfo, "Styled", package);
            _f.Run(form);
            var preview = C.LoadStylePreview();
            preview.Request.FormId = form.Response.FormId;
            preview.Request.StyleId = style;
            // The CSS text in the request is used in place of the stored style's content, so the
            // page shows blue and no red.
            preview.Request.StyleCSS = "h1 { color: blue; }";
            preview.Request.BaseURL = "http://127.0.0.1/";
            var html = _f.Run(preview).Response.Html;
            Assert.Contains("h1 { color: blue; }", html);
            Assert.DoesNotContain("red", html);
        }

        [Fact]
        public void ImagesAreImportedListedLoadedAndResolved()
        {
            long package = _f.Package("Isi");
            var create = C.CreateImageLib();
            CModel.Place(create.Request.ObjectInfo, "Icons", package);
            long lib = _f.Run(create).Response.ImageLibId;

            var import = C.ImportImage();
            import.Request.ImageLibId = lib;
            import.Request.Name = "save";
            import.Request.Type = CompiledImageType.Png;
            import.Request.Data = new byte[] { 1, 2, 3 };
            // The first image gets number 1; importing the same request again is refused.
            Assert.Equal(1, _f.Run(import).Response.ImageNbr);
            _f.Refused(import);

            var modify = C.ModifyImageLib();
            modify.Request.ImageLibId = lib;
            // Rename is keyed by image number; image 2, "open", is inserted in the same request.
            modify.Request.Rename[1] = "store";
            modify.Request.Insert.Add(new Velvizo.ModelerEngine.Images.ImageItemRecord { ImageNbr = 2, Name = "open", Type = CompiledImageType.Ico, Data = new byte[] { 4 } });
            _f.Run(modify);
            var dup = C.ModifyImageLib();
            dup.Request.ImageLibId = lib;
            // "store" is already image 1's name, so the rename is refused.
            dup.Request.Rename[2] = "store";
            _f.Refused(dup);

            var tree = C.LoadImageLibTree();
            tree.Request.ImageLibId = lib;
            // Images come back by number: store (1), then open (2).
            Assert.Equal(new[] { "store", "open" }, _f.Run(tree).Response.Result.Images.Values.Select(i => i.Name));
            Assert.Contains(_f.Run(C.LoadImageLibList()).Response.Results, r => r.ImageLibId == lib && r.ImageLibName == "Icons" && r.PackageName == "Isi");
            var image = C.LoadImage();
            image.Request.ImageLibId = lib;
            image.Request.ImageNbr = 2;
            Assert.Equal(new byte[] { 4 }, _f.Run(image).Response.Image.Data);

            var descriptor = C.ResolveImageDescriptor();
            descriptor.Request.CurrentPackageId = package;
            // "Icons/store" is resolved against the current package into image 1 and the full
            // descriptor "Isi/Icons@store".
            descriptor.Request.Descriptor = "Icons/store";
            _f.Run(descriptor);
            Assert.Equal(1, descriptor.Response.ImageNbr);
            Assert.Equal("Isi/Icons@store", descriptor.Response.FullDescriptor);
            var resolve = C.ResolveImage();
            // The identifier names package, library and image, separated by dashes; an unknown
            // image name is refused.
            resolve.Request = new Velvizo.ModelerEngine.Commands.Images.ResolveImage.RequestRecord { Identifier = "Isi-Icons-open" };
            Assert.Equal(new byte[] { 4 }, _f.Run(resolve).Response.ImageData);
            resolve = C.ResolveImage();
            resolve.Request = new Velvizo.ModelerEngine.Commands.Images.ResolveImage.RequestRecord { Identifier = "Isi-Icons-nosuch" };
            _f.Refused(resolve);
        }
    }
}
