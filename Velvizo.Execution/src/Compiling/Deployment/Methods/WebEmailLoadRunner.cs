/*
 * Renders a compiled module's form into the body of an email message. Run opens a connection,
 * takes the message from the context's email bridge and clones the form's document template. It
 * then copies the parameter values into the form's variables and runs the module's Email handler
 * in a parallel execution context bound to that document. The result is written out with a base
 * URL and stored as the message body, and a redirect requested by the handler is rejected. The
 * fields _document, _execution and _message are set along the way, so each private step depends on
 * Run's order.
 */
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using static Velvizo.Execution.Compiling.Deployment.Library.EmailBridge;
using Velvizo.Execution.Running;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velvizo.Execution.Compiling.Deployment.Methods;

internal sealed class WebEmailLoadRunner
  {
  #region Fields

  private readonly IExecutionContext _context;
  private readonly CompiledModule _form;
  private readonly List<ICompiledExpression> _parameters;
  private Server.VirtualDom.VirtualDocument _document;
  private IExecutionContext _execution;
  private MessageRecord _message;

  #endregion

  #region Constructor

  public WebEmailLoadRunner(IExecutionContext context, CompiledModule form, List<ICompiledExpression> parameters)
    {
    _context = context;
    _form = form;
    _parameters = parameters;
    }

  #endregion

  #region Methods

  public async Task Run()
    {
    using(Server.Front.Connection connection = new("Email", "Server"))
      {
      _message = _context.EmailBridge.GetVerifyMessage();
      CreateVirtualDocument();
      await PassVariableValues();
      await ProcessParametersValidated(connection);
      }
    }

  private void CreateVirtualDocument()
    {
    _document = Server.VirtualDom.Cloner.Clone(_form.Form.DocumentTemplate);
    Server.Front.GetFormHandler.LoadRootStyles(_form.Form.Styles, _document);
    _document.InitializeVariables(_form.Form.FormVariables.Count);
    _document.OnAfterLoadPending = _form.HasAfterLoadEvent;
    }

  private async Task PassVariableValues()
    {
    for(int i = 0; i < _parameters.Count; i++)
      {
      await PassParameter(i);
      }
    }

  private async Task PassParameter(int index)
    {
    // Parameter i goes to the variable id at ParameterVariableIds[i], so that list needs at least
    // as many entries as _parameters. Each parameter is evaluated in the caller's context, because
    // the parallel context is created only later.
    int variableId = _form.Form.ParameterVariableIds[index];
    Extensibility.Operation.Cell parameter = await _parameters[index].Execute(_context);
    _document.Variables.SetVariable(variableId, parameter);
    }

  private async Task ProcessParametersValidated(Server.Front.Connection connection)
    {
    using(Server.Front.PageBucket bucket = new(_document))
      {
      CreateExecutionContext(connection, bucket);
      string body = await _form.Email(_execution);
      // Any non-blank RedirectAddress left by the Email handler aborts rendering before anything
      // is written.
      if(HasRedirectPending()) throw new InvalidOperationException("Redirect not supported.");
      Server.Front.DocumentWriter writer = new(_form, _document, false, "");
      _document.OnAfterLoadPending = _form.HasAfterLoadEvent;
      string baseUrl = GetBaseUrl();
      string content = await writer.WriteForEmail(body, baseUrl);
      _message.Body = content;
      }
    }

  private string GetBaseUrl()
    {
    string baseUrl = _context.EmailBridge.Message.BaseUrl;
    // A null or empty base URL on the bridge's message falls back to the context's own base URL.
    return string.IsNullOrEmpty(baseUrl) ? _context.GetBaseUrl() : baseUrl;
    }

  private bool HasRedirectPending()
    {
    return !string.IsNullOrWhiteSpace(_execution.RedirectAddress);
    }

  private void CreateExecutionContext(Server.Front.Connection connection, Server.Front.PageBucket bucket)
    {
    _execution = _context.CreateParallel();
    Server.Delta.DocumentController documentController = new(connection, bucket);
    _execution.SetDocument(documentController);
    documentController.RegisterChildDocument(_document);
    }

  #endregion Methods
  }
