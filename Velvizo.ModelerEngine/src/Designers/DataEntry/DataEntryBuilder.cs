/*
 * Turns data-entry parameters into a stored form. It builds layout HTML and script source from a
 * fresh DataEntryContext, attaches the shared style found by name in the current package (creating
 * it when the lookup misses), and passes the result to the build context. Run builds nothing and
 * returns 0 unless the parameters are confirmed.
 */
#nullable enable

using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Designers.Main;


namespace Velvizo.ModelerEngine.Designers.DataEntry {
public sealed class DataEntryBuilder {
    public const string StyleName = "DataEntryStyle";

    private readonly IObjectBuildContext _context;
    private readonly DataEntryParameters _parameters;


    public DataEntryBuilder(IObjectBuildContext context, DataEntryParameters parameters) {
        _context = context;
        _parameters = parameters;
    }

    public long Run() {
        if (_parameters.Confirmed)
        {
            FormBuildSpecs specs = BuildSpecs();
            return _context.BuildForm(specs);
        }
        return 0;
    }

    private FormBuildSpecs BuildSpecs() {
        var context = new DataEntryContext(_context, _parameters);
        var specs = new FormBuildSpecs {
            BodyOuterHtml = context.Layout.Build(),
            Source = context.Source.Build()
        };
        AddStyle(specs);
        return specs;
    }

    private void AddStyle(FormBuildSpecs specs) {
        // The lookup comes first so that repeated builds in one package reuse the same style
        // instead of creating a duplicate.
        if (!_context.TryGetStyleId(_context.CurrentPackageId, StyleName,
                out long styleId)) {
            styleId = CreateStyle(_context);
        }
        // Ids of zero or less are skipped, so the form still receives its body and source without
        // a style.
        if (styleId > 0) {
            specs.StyleIds.Add(styleId); // Add style to form
        }
    }

    private long CreateStyle(IObjectBuildContext context) {
        var styleBuilder = new DataEntryStyleBuilder(context, StyleName);
        styleBuilder.Build(out long styleId);
        return styleId;
    }
}
}
