/*
 * Wraps a Front service so that designers can create forms and styles and query packages, tables
 * and style names. Each call takes a command from the service's factory, fills its request, runs
 * it with ExecuteDebug and reads the response. BuildForm has two steps: it creates the form from
 * the stored object record, then, only if that succeeded, modifies the form with the spec's body,
 * code and styles. Form and style-search failures are reported through BuildError, while
 * CreateStyle returns the error text to its caller.
 */
#nullable enable
using System;
using System.Collections.Generic;

using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Tables;

using Velvizo.Execution.Lexing;
using Velvizo.Execution.Server.Css;
using Velvizo.Execution.Server.Front;

using Velvizo.ModelerEngine.Commands.Forms;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Commands.Styles;
using Velvizo.ModelerEngine.Commands.Tables;


namespace Velvizo.ModelerEngine.Designers.Main {
internal sealed class ObjectBuildContext : IObjectBuildContext {
    public sealed class Parameters {
        public Front.IService Service {
            get; set;
        }

        public long PackageId {
            get; set;
        }

        public Solution.ObjectRecord ObjectRecord {
            get; set;
        }
    }


    private readonly Front.IService _service;
    private readonly Parameters _parameters;
    private readonly Vocabulary _vocabulary;

    /// <summary>
    /// Raised with the server's message and a title naming the step; when nothing is subscribed,
    /// the error is dropped.
    /// </summary>
    public event EventHandler<BuildErrorEventArgs>? BuildError;

    private readonly long _packageId;
    public long CurrentPackageId {
        get {
            return _packageId;
        }
    }


    public ObjectBuildContext(Parameters parameters) {
        _parameters = parameters;
        _service = parameters.Service;
        _vocabulary = new Vocabulary();
        _packageId = parameters.PackageId;
    }

    public long BuildForm(FormBuildSpecs specs) {
        // The returned id is whatever the create response held, even when creation failed and
        // contents were not built.
        if (CreateForm(out long formId)) {
            BuildContents(formId, specs);
        }
        return formId;
    }

    private bool CreateForm(out long formId) {
        CreateForm command = _service.CommandFactory.CreateForm();
        command.Request.ObjectInfo.CopyFrom(_parameters.ObjectRecord);
        _service.ExecuteDebug(command);

        formId = command.Response.FormId;
        if (!command.Response.Success) {
            RaiseError(command.Response.UserErrorMessage, "Create Form");
        }
        return command.Response.Success;
    }

    private void BuildContents(long formId, FormBuildSpecs specs) {
        ModifyForm command = _service.CommandFactory.ModifyForm();
        command.Request.ObjectInfo.Id = formId;
        command.Request.SkipObjectInfo = true;
        command.Request.BodyOuterHtml = specs.BodyOuterHtml;
        command.Request.Code = specs.Source;
        command.Request.Title = "";
        command.Request.Favicon = "";
        // Style ids are copied in list order into the request's style collection.
        foreach (long value in specs.StyleIds) {
            command.Request.Styles.Add(value);
        }
        _service.ExecuteDebug(command);
        if (!command.Response.Success) {
            RaiseError(command.Response.UserErrorMessage, "Create Form");
        }
    }

    internal void RaiseError(string message, string title) {
        BuildError?.Invoke(this, new BuildErrorEventArgs {
            Message = message,
            Title = title
        });
    }

    public TableInfo GetTableStructure(long tableId) {
        GetObjectInfo command = _service.CommandFactory.GetObjectInfo();
        command.Request.ObjectId = tableId;
        _service.ExecuteDebug(command);

        // No success check is made; the response's TableInfo is returned as is.
        return command.Response.TableInfo;
    }

    public Dictionary<long, string> ListPackages() {
        ListPackages command = _service.CommandFactory.ListPackages();
        _service.ExecuteDebug(command);

        var packages = new Dictionary<long, string>();
        foreach (ListPackages.PackageInfo package in command.Response.Packages) {
            // Dictionary.Add throws ArgumentException if the response repeats a package id.
            packages.Add(package.Id, package.Name);
        }
        return packages;
    }

    public List<TablePreview> SearchTables(long packageId, string searchText) {
        SearchTables command = _service.CommandFactory.SearchTables();
        command.Request.PackageId = packageId;
        command.Request.SearchText = searchText;
        _service.ExecuteDebug(command);

        var tables = new List<TablePreview>();
        foreach (SearchTables.ResultRow result in command.Response.Results) {
            // Each result row maps one-to-one onto a preview, keeping its own package id.
            tables.Add(new TablePreview {
                Id = result.TableId,
                Name = result.TableName,
                Description = result.Description,
                PackageId = result.PackageId
            });
        }
        return tables;
    }

    public bool TryGetStyleId(long packageId, string name, out long styleId) {
        SearchByName command = _service.CommandFactory.SearchByName();
        command.Request.CurrentPackage = packageId;
        command.Request.FilterByType = UserObjectType.Style;
        // Searches within the given package, for style objects only, whose name exactly matches
        // the text.
        command.Request.SearchEmptyString = false;
        command.Request.ExactMatch = true;
        command.Request.SearchText = name;

        _service.ExecuteDebug(command);
        if (command.Response.Success) {
            if (command.Response.Results.Count > 0) {
                // When several styles match, the first result wins.
                styleId = command.Response.Results[0].ObjectId;
                return true;
            }
            else {
                styleId = 0;
                return false;
            }
        }
        else {
            // A failed search is reported as an error and also yields false with id 0, the same as
            // a miss.
            RaiseError(command.Response.UserErrorMessage, "Search By Name");
            styleId = 0;
            return false;
        }
    }

    public bool CreateStyle(CreateStyleRequest request, out long styleId, out string error) {
        // The && skips the modify step when object creation fails. error holds the message from
        // the last step that ran, and styleId keeps the created id even when the modify step then
        // fails.
        return CreateStyleObject(request, out styleId, out error) &&
               ModifyStyleRecord(request, styleId, out error);
    }

    private bool CreateStyleObject(CreateStyleRequest request, out long styleId, out string error) {
        CreateStyle command = _service.CommandFactory.CreateStyle();
        command.Request.ObjectInfo.Description = request.Description;
        command.Request.ObjectInfo.Name = request.Name;
        command.Request.ObjectInfo.ParentId = request.PackageId;
        // The new style is parented to the package named in the request.
        command.Request.ObjectInfo.ParentType = ContainerType.Package;
        _service.ExecuteDebug(command);

        styleId = command.Response.StyleId;
        error = command.Response.UserErrorMessage;
        return command.Response.Success;
    }

    private bool ModifyStyleRecord(CreateStyleRequest request, long styleId, out string error) {
        ModifyStyle command = _service.CommandFactory.ModifyStyle();
        command.Request.ObjectInfo.Description = request.Description;
        command.Request.ObjectInfo.Name = request.Name;
        // Name and description are sent again alongside the id, together with the selectors.
        command.Request.ObjectInfo.Id = styleId;
        foreach (CssSelector selector in request.Selectors) {
            command.Request.Selectors.Add(selector);
        }
        _service.ExecuteDebug(command);

        error = command.Response.UserErrorMessage;
        return command.Response.Success;
    }

    public bool IsReservedKeyword(string identifier) {
        // Checked against a Vocabulary created once per context.
        return _vocabulary.IsReservedWord(identifier);
    }

    public TablePreview GetTablePreview(long tableId) {
        GetObjectNames command = _service.CommandFactory.GetObjectNames();
        command.Request.ObjectId = tableId;
        _service.ExecuteDebug(command);

        // Id is taken from the argument rather than the response, and no success check is made.
        return new TablePreview {
            Description = command.Response.Description,
            Id = tableId,
            Name = command.Response.ObjectName,
            PackageId = command.Response.PackageId
        };
    }
}
}
