/*
 * Carries a form's body HTML, script source and style ids from the builder to the form build step,
 * with the style list starting empty.
 */
#nullable enable
using System.Collections.Generic;


namespace Velvizo.ModelerEngine.Designers.Main {
public sealed class FormBuildSpecs {
    public string BodyOuterHtml {
        get; set;
    }

    public string Source {
        get; set;
    }

    public List<long> StyleIds {
        get; private set;
    }

    public FormBuildSpecs() {
        StyleIds = new List<long>();
    }
}
}
