/*
 * Replaces a module's source text in the solution database. Execute builds a CompileCommandHelper
 * bound to the module id and to Response.Messages, validates the module over the solution
 * connection, applies the new text in a transaction, then sets Success and commits.
 */
namespace Velvizo.ModelerEngine.Commands.Modules;

using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;

public sealed class ModifyModule : ICommand
{
    readonly Service _service;
    CompileCommandHelper _helper = default!;

    readonly RequestInfo _request;
    public RequestInfo Request
    {get{return _request;}}

    readonly ResponseInfo _response;
    public ResponseInfo Response
    {get{return _response;}}

    public IResponse GetResponse()
    {
        return Response;
    }

    internal ModifyModule(Service service)
    {
        _request=new();
        _response=new();

        _service = service;
    }

    public void Execute()
    {
        // The helper is created on each call and writes compile messages straight into the
        // response's list, which must already exist.
        _helper = new CompileCommandHelper(
            Request.ModuleId,
            Response.Messages);

        using var connection = _service.OpenSolution();
        using var tx = connection.BeginTransaction();

        var module = _helper.ValidateRequest(connection);
        _helper.ExecuteModify(tx, module, Request.TextCode);

        // This line is reached only when the helper returned without throwing, and this method
        // never sets Success to false.
        Response.Success = true;
        tx.Commit();
    }

    public sealed class RequestInfo
    {
        long _moduleId;
        public long ModuleId
        {get{return _moduleId;}set{_moduleId=value;}}

        string _textCode;
        public string TextCode
        {get{return _textCode;}set{_textCode=value;}}
    }

    public sealed class ResponseInfo : IResponse
    {
        List<CompileErrorMessage> _messages;
        public List<CompileErrorMessage> Messages
        {get{return _messages;}private set{_messages=value;}}

        bool _success;
        public bool Success
        {get{return _success;}set{_success=value;}}

        string _userErrorMessage;
        public string UserErrorMessage
        {get{return _userErrorMessage;}set{_userErrorMessage=value;}}

        /// <summary>
        /// Starts the list empty so the helper always receives a non-null collection.
        /// </summary>
        public ResponseInfo()
        {
            _messages=[];
        }
    }
}
