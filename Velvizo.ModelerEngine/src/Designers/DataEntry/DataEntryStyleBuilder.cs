/*
 * Assembles a request for a named style in the current package, fills it with a fixed list of CSS
 * rules for the data entry form's table layout, cell selection highlight and wait cursor, and
 * hands it to the build context to create. The order of the rules follows the order in which they
 * are added, and each rule's number is how many rules precede it.
 */
using System;
using System.Collections.Generic;
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Server.Css;
using Velvizo.ModelerEngine.Designers.Main;

namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    public sealed class DataEntryStyleBuilder
    {
        /// <summary>
        /// Supplies the current package id and performs the actual style creation.
        /// </summary>
        private readonly IObjectBuildContext _context;
        private readonly string _styleName;

        public DataEntryStyleBuilder(IObjectBuildContext context, string styleName)
        {
            _context = context;
            _styleName = styleName;
        }

        /// <summary>
        /// Returns whatever the context's CreateStyle reports; styleId comes from the context, and
        /// the message it produces is not passed on to the caller.
        /// </summary>
        public bool Build(out long styleId)
        {
            CreateStyleRequest request =
                new CreateStyleRequest
                {
                    Description = "Data Entry is a small application to easily (de)edit a table",
                    Name = _styleName,
                    PackageId = _context.CurrentPackageId
                };

            // Selectors must be added before the request goes to CreateStyle, since the request is
            // submitted as it stands at that call.
            PopulateSelectors(
                request.Selectors);

            return 
                _context.CreateStyle(
                    request, out styleId, out string message);
        }

        /// <summary>
        /// Appends eleven rules to the given list. Each CssSelector receives list.Count before its
        /// own Add, so on an empty list the rules are numbered 0 through 10 in the order written,
        /// and on a list already holding n rules they start at n.
        /// </summary>
        private void PopulateSelectors(List<CssSelector> list)
        {
            CssSelector selector = new CssSelector(list.Count, "body");
            selector.SetValue(CssProperty.FontSize, "12px");
            list.Add(selector);
            
            selector = new CssSelector(list.Count, ".table");
            selector.SetValue(CssProperty.Display, "table");
            list.Add(selector);
            
            selector = new CssSelector(list.Count, ".tr");
            selector.SetValue(CssProperty.Display, "table-row");
            selector.SetValue(CssProperty.FontWeight, "true");
            list.Add(selector);
            
            selector = new CssSelector(list.Count, ".highlightable.tr");
            selector.SetValue(CssProperty.Display, "table-row");
            list.Add(selector);
            
            // Rows carrying both highlightable and highlight-class-hidden get display none, while
            // highlightable rows without that class keep the table-row display set just above.
            selector = new CssSelector(list.Count, ".highlightable.tr.highlight-class-hidden");
            selector.SetValue(CssProperty.Display, "none");
            list.Add(selector);
            
            selector = new CssSelector(list.Count, ".td");
            selector.SetValue(CssProperty.Display, "table-cell");
            list.Add(selector);
            
            selector = new CssSelector(list.Count, ".td              > h2");
            selector.SetValue(CssProperty.FontWeight, "700");
            list.Add(selector);
            
            selector = new CssSelector(list.Count, ".td.selected     > h2");
            selector.SetValue(CssProperty.FontWeight, "white");
            list.Add(selector);
            
            selector = new CssSelector(list.Count, ".td.selected");
            selector.SetValue(CssProperty.BackgroundColor, "darkcyan");
            list.Add(selector);
            
            selector = new CssSelector(list.Count, ".td.selected:hover");
            selector.SetValue(CssProperty.BackgroundColor, "darkblue");
            list.Add(selector);
            
            selector = new CssSelector(list.Count, ".wait");
            selector.SetValue(CssProperty.Cursor, "wait");
            list.Add(selector);    
        }
    }
}
