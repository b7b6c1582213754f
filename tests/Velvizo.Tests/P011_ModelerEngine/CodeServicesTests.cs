/*
 * Tests the modeler's code services against the solution CModel builds: autocomplete and call
 * tooltips, syntax tags and RTF rendering, and search and replace over one document, open tabs and
 * stored modules. Each command comes from the service's CommandFactory, gets its Request filled
 * and is run through the fixture. The constructor calls CModel.Ensure so package Cp, Lib, Home and
 * Other exist first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Velvizo.Execution.Lexing;
using Velvizo.ModelerEngine.Code;
using Velvizo.ModelerEngine.Commands.Code;
using Velvizo.ModelerEngine.Front;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    [Collection(nameof(ModelerCollection))]
    public class CodeServicesTests
    {
        readonly ModelerFixture _f;
        public CodeServicesTests(ModelerFixture f) { _f = f; CModel.Ensure(f); }

        [Fact]
        public void AutocompleteAndTooltipReadTheSolution()
        {
            // "$$Cp." lists package Cp's objects together with their kind.
            var objects = Complete("x = $$Cp.");
            Assert.Contains(objects, e => e.Text == "Lib" && e.EntryType == AutocompleteEntryType.Module);
            Assert.Contains(objects, e => e.Text == "Home" && e.EntryType == AutocompleteEntryType.Form);
            Assert.Contains(Complete("$$Cp.Lib.g"), e => e.Text == "greet");
            var tip = _f.Service.CommandFactory.LoadCallTooltip();
            tip.Request.Source = "x = $$Cp.Lib.greet(";
            // The position is the end of the source, just after the opening parenthesis, so the
            // tooltip is for greet, whose one parameter comes from Lib's code.
            tip.Request.Position = tip.Request.Source.Length;
            tip.Request.ModuleName = "Editing";
            tip.Request.PackageName = "Cp";
            tip.Request.PackageId = CModel.PackageId;
            _f.Run(tip);
            Assert.Equal("$$Cp.Lib.greet", tip.Response.Tip.Identifier);
            Assert.Single(tip.Response.Tip.Signature.Parameters);
        }

        // Highlighting, and the RTF that paints it, search matches and error underlines.
        [Fact]
        public void HighlightsAndRtf()
        {
            var format = _f.Service.CommandFactory.FormatCode();
            format.Request.TextSegment = "var a; // note\n";
            _f.Run(format);
            // In "var a; // note\n", "var" spans 0 to 3 and the comment starts at 7 with length 8,
            // which includes the trailing newline.
            Assert.Contains(format.Response.Tags, t => t.Start == 0 && t.Length == 3 && t.ColorType == TokenColorType.Keywords);
            Assert.Contains(format.Response.Tags, t => t.Start == 7 && t.Length == 8 && t.ColorType == TokenColorType.Comments);

            var rtf = _f.Service.CommandFactory.FormatDocument();
            rtf.Request.Code = "var a; // note\n";
            rtf.Request.Fontname = "Courier New";
            rtf.Request.Colors = new FormatDocument.ColorSettings
            {
                ColorMap = Enum.GetValues(typeof(TokenColorType)).Cast<TokenColorType>().ToDictionary(t => t, t => Color.FromArgb((int)t * 30, 0, 0)),
                DefaultBackgroundColor = Color.White, SearchForeColor = Color.Blue, SearchBackColor = Color.Yellow,
            };
            rtf.Request.Search = new FormatDocument.SearchRecord { Term = "note" };
            // Start 4, End 4 covers the "a", which must come out underlined.
            rtf.Request.Errors = new List<FormatDocument.ErrorHighlight> { new FormatDocument.ErrorHighlight { Start = 4, End = 4 } };
            _f.Run(rtf);
            Assert.StartsWith(@"{\rtf", rtf.Response.RTF);
            Assert.Contains("note", rtf.Response.RTF);
            Assert.Contains(@"\ul", rtf.Response.RTF);
            // Matching brace counts show the RTF groups are balanced.
            Assert.Equal(rtf.Response.RTF.Count(c => c == '{'), rtf.Response.RTF.Count(c => c == '}'));
        }

        // Search in one document, then across open tabs and the solution's closed documents;
        // replace in open documents (an empty term is refused) and in closed ones.
        [Fact]
        public void SearchAndReplaceInOpenAndClosedDocuments()
        {
            var local = Factory.SearchDocument();
            // "a" occurs at 0 and 4, both inside the range 0 to 4.
            local.Request.Parameters = new DocumentSearchParameters { Code = "a b a", Term = "a", Start = 0, End = 4 };
            _f.Run(local);
            Assert.Equal(new[] { 0, 4 }, local.Response.Results.Select(r => r.Position));
            // The same command is run again with new parameters; Start 1 leaves out the match at
            // 0.
            local.Request.Parameters = new DocumentSearchParameters { Code = "a b a", Term = "a", Start = 1, End = 4, MatchRegex = true };
            Assert.Equal(new[] { 4 }, _f.Run(local).Response.Results.Select(r => r.Position));   // End is inclusive

            // Find makes Other the current document; Home's tab text differs from its stored code.
            var tabs = new List<OpenTabCode>
            {
                new OpenTabCode { ObjectId = CModel.OtherId, PackageId = CModel.PackageId, Code = "none" },
                new OpenTabCode { ObjectId = CModel.HomeId, PackageId = CModel.PackageId, Code = "x here" },
            };
            // "here" is found in Home's open-tab text, at position 2.
            var open = _f.Run(Find("here", tabs)).Response.Result;
            Assert.Equal((CModel.HomeId, 2), (open.ObjectId, open.Position));
            // No tab contains "greet", so the match comes from Lib's stored code, just after
            // "public function ".
            var closed = _f.Run(Find("greet", tabs)).Response.Result;
            Assert.Equal((CModel.LibId, "public function ".Length), (closed.ObjectId, closed.Position));

            var replaceOpen = _f.Service.CommandFactory.ReplaceOpen();
            // Document 2 has no match, so one file is counted.
            replaceOpen.Request = new ReplaceOpenCommand.RequestRecord { Term = "a", Replacement = "o", Code = new Dictionary<long, string> { { 1, "a b a" }, { 2, "b" } } };
            _f.Run(replaceOpen);
            Assert.Equal("o b o", replaceOpen.Response.Code[1]);
            Assert.Equal(1, replaceOpen.Response.ReplacedFileCount);
            var empty = _f.Service.CommandFactory.ReplaceOpen();
            empty.Request = new ReplaceOpenCommand.RequestRecord { Term = "", Code = new Dictionary<long, string>() };
            // ExecuteDebug is used for the empty term, and the response is checked for failure.
            _f.Service.ExecuteDebug(empty);
            Assert.False(empty.Response.Success);

            // Notes is stored with two matches and left out of OpenDocs, so the closed replace
            // rewrites its stored code and reports "Cp.Notes 2".
            long notes = CModel.Module(_f, "Notes", "// alpha, alpha");
            var replaceClosed = _f.Service.CommandFactory.ReplaceClosed();
            replaceClosed.Request = new ReplaceClosedCommand.RequestRecord { PackageId = CModel.PackageId, Term = "alpha", Replacement = "beta", OpenDocs = new HashSet<long>() };
            var done = new List<string>();
            replaceClosed.ReplaceDone += (s, e) => done.Add(e.ObjectName + " " + e.Replacements);
            _f.Run(replaceClosed);
            Assert.Equal(new[] { "Cp.Notes 2" }, done);
            var load = _f.Service.CommandFactory.LoadModule();
            load.Request.ModuleId = notes;
            Assert.Equal("// beta, beta", _f.Run(load).Response.Code);
        }

        /// <summary>
        /// The selection starts at the end of the source, where the completion is asked for.
        /// </summary>
        List<AutocompleteEntry> Complete(string source)
        {
            var list = _f.Service.CommandFactory.BuildAutocompleteList();
            list.Request.Source = source;
            list.Request.SelectionStart = source.Length;
            list.Request.ModuleName = "Editing";
            return _f.Run(list).Response.List;
        }

        /// <summary>
        /// Searches package Cp with Other as the current document.
        /// </summary>
        SearchCodeCommand Find(string term, List<OpenTabCode> tabs)
        {
            var search = _f.Service.CommandFactory.SearchCode();
            search.Request = new SearchCodeCommand.RequestRecord
            {
                Parameters = new GeneralSearchParameters { Term = term, Scope = CodeSearchScope.CurrentPackage },
                CurrentPackageId = CModel.PackageId, CurrentDocumentId = CModel.OtherId, OpenTabs = tabs,
            };
            return search;
        }
    }
}
