/*
 * Handles a posted event for a page already open on the server and answers with JSON. Run reads an
 * optional child prefix from the query string and decodes the posted event with GTArrow.Read. It
 * then resolves the connection, the document bucket and the child document, and any failed step
 * sends a 404 delta reply. An AfterLoad event on a matching form runs every pending after-load
 * handler in the document tree; any other event is looked up by element or table id plus event
 * name. Fields carry state between steps, so the methods rely on the order Run calls them in.
 */
using Velvizo.Execution.Compiling;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Running;
using Velvizo.Execution.Server.Delta;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.Extensibility.Operation;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Velvizo.Execution.Server.Front
{
    internal sealed class PostEventHandler
    {
        private readonly RequestContext _context;
        /// <summary>
        /// Child-document prefix from the second query-string value; stays 0 when that value is
        /// absent.
        /// </summary>
        private int _prefix;
        /// <summary>
        /// Filled by GTArrow.Read in Run; every later step reads the event name, ids, row and
        /// column from it.
        /// </summary>
        private GTArrow _arrow;
        private Connection _connection;
        private PageBucket _bucket;
        private VirtualDocument _childDocument;
        /// <summary>
        /// Set only by CreateExecutionContext, so any method that reads it must run after that
        /// call.
        /// </summary>
        private ExecutionContext _execution;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PostEventHandler(RequestContext context)
        {
            _context=context;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async Task Run()
        {
            ReadEventPrefix();
            // The && short-circuits, so ValidateChildDocument, which fills _connection, _bucket
            // and _childDocument, runs only after the event has been read.
            var found=GTArrow.Read(_context.Listener,out _arrow)&&ValidateChildDocument();
            if(found) await RunDocumentFound();
            else
                ReplyPostNotFound();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task RunDocumentFound()
        {
            // If the AfterLoad check fails, control falls through to the regular lookup, which can
            // still match an event keyed on an element and AfterLoad.
            if(_arrow.EventName=="AfterLoad"&&ValidateAfterLoadEvent())
            {
                CreateExecutionContext();
                await ReplyOnAfterLoadPostEvent();
            }
            else
                if(ValidatePostEvent(out var form,out var onEvent))
            {
                CreateExecutionContext();
                await ReplyRegularPostEvent(onEvent);
            }
            else
                ReplyPostNotFound();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ValidateAfterLoadEvent()
        {
            // AfterLoad is accepted only when the child's FormId resolves, inside its package, to
            // a module whose Id equals that FormId.
            return TryGetForm(_childDocument,out var form)&&form.Id==_childDocument.FormId;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task ReplyOnAfterLoadPostEvent()
        {
            // The grant may be null, hence the ?. call; finally releases it even when the handlers
            // or the reply throw.
            var accessGrant=await _execution.StartEditing();
            try{
                await ExecuteOnAfterLoads();
                var json=GetPostReply();
                _context.RequestHandler.SendReply(json,PagingService.ApplicationJson);
                }
            finally{accessGrant?.Dispose();}
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task ReplyRegularPostEvent(CompiledEvent handler)
        {
            var accessGrant=await _execution.StartEditing();
            try{
                // Uses the request's prefix, so the handler runs against the child document the
                // post addressed.
                await ExecuteEvent(_prefix,handler);
                var json=GetPostReply();
                _context.RequestHandler.SendReply(json,PagingService.ApplicationJson);
                }
            finally{accessGrant?.Dispose();}
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadEventPrefix()
        {
            var request=_context.Listener.Request;
            // Only a second query-string entry can carry a prefix; the identifier
            // ParseOptionalPrefix returns is ignored and only its out value is kept.
            if(request.QueryString.Count>1) PostedValueDescriptor.ParseOptionalPrefix(request.QueryString.Get(1),out _prefix);
            else
                _prefix=0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ValidateChildDocument() => TryGetRootDocument()&&_bucket.Document.TryGetChildDocument(_prefix,out _childDocument);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryGetRootDocument()
        {
            return _context.Server.Connections.TryGetCurrentConnection(_context.Listener,out _connection)&&
                Connection.TryGetCurrentDocumentId(_context.Listener.Request.QueryString,out var documentId)&&
                _connection.TryGetDocument(documentId,out _bucket);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task ExecuteOnAfterLoads()
        {
            // Starts at the root with prefix 0, so the pending after-loads in the whole tree run,
            // not just those of the posting child.
            await RunOnAfterLoadIfNeeded(0,_bucket.Document);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task RunOnAfterLoadIfNeeded(int prefix,VirtualDocument document)
        {
            // Depth-first order: a document's own after-load runs before its children, and a
            // redirect set by it skips all of its children.
            if(document.OnAfterLoadPending)
            {
                await RunDocumentOnAfterLoad(prefix,document);
                if(RedirectPending()) return;
                }
            foreach(var item in document.ChildDocuments)
            {
                await RunOnAfterLoadIfNeeded(item.Key,item.Value);
                // After a child subtree sets a redirect, the remaining siblings are skipped, and
                // each parent loop breaks on the same check.
                if(RedirectPending()) break;
                }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task RunDocumentOnAfterLoad(int prefix,VirtualDocument child)
        {
            if(TryGetForm(child,out var form)&&form.Form.Events.TryGetValue(CompiledFormSection.AfterLoadEvent,out var afterLoad))
                await ExecuteEvent(prefix,afterLoad);
            // Cleared even when no form or no AfterLoad event exists, so that document is not
            // visited again; if the event throws, the flag stays set.
            child.OnAfterLoadPending=false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CreateExecutionContext()
        {
            _context.RequestHandler.CreateExecutionContext(_connection,_bucket);
            _execution=_context.RequestHandler.Execution;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task ExecuteEvent(int prefix,CompiledEvent handler)
        {
            var docController=_execution.GetDocumentController();
            // The current child must be set before posted values are read and the handler runs, so
            // both act on the right child document.
            docController.SetCurrentChild(prefix);
            var exchange=CreateExchangeRecord(handler);
            // Reads posted values into the root document on each call, so during an after-load
            // pass this repeats once per executed handler.
            ReadPostedValues();
            await handler.Execute(_execution,exchange);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ExchangeRecord CreateExchangeRecord(CompiledEvent handler)
        {
            // Handlers with exactly two parameters receive the row and column from the posted
            // event as arguments 0 and 1; any other count gets a null record.
            if(handler.Function.Signature.Parameters.Count==2)
            {
                var record=new ExchangeRecord(2);
                record.SetParameterValue(0,_arrow.Row);
                record.SetParameterValue(1,_arrow.Col);
                return record;
                }
            else
                return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryGetForm(VirtualDocument document,out CompiledModule form)
        {
            form=null;
            // form is set to null first, so the out value is defined even when the package lookup
            // fails and the module lookup never runs.
            return _context.System.Packages.TryGetValueFromId(document.PackageId,out var package)&&
                package.Modules.TryGetValueFromId(document.FormId,out form);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool RedirectPending() => !string.IsNullOrEmpty(_execution.RedirectAddress);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetPostReply() => string.IsNullOrEmpty(_execution.RedirectAddress)?
            _execution.GetDocumentController().FlushChangesSequence(DeltaFlushType.All):
            DocumentController.GetRedirect(_execution.RedirectAddress);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ValidatePostEvent(out CompiledModule form,out CompiledEvent onEvent)
        {
            // Assigned here because TryGetForm can fail and short-circuit before
            // TryGetRegularEvent sets it.
            onEvent=null;
            return TryGetForm(_childDocument,out form)&&TryGetRegularEvent(form,out onEvent);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryGetRegularEvent(CompiledModule form,out CompiledEvent onEvent)
        {
            var eventKey=GetEventKey();
            return form.Form.Events.TryGetValue(eventKey,out onEvent);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetEventKey()
        {
            // A table id, when present, wins over the element id, so events raised inside a table
            // are keyed on the table rather than the cell element.
            if(!string.IsNullOrEmpty(_arrow.TableId))
                return BuildEventKey(_arrow.TableId,_arrow.EventName);
            else
                return BuildEventKey(_arrow.ElementId,_arrow.EventName);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string BuildEventKey(string arrowElementId,string eventName)=>ParseElementId(arrowElementId)+"."+eventName;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ParseElementId(string identifier)=>PostedValueDescriptor.ParseOptionalPrefix(identifier,out int _);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadPostedValues()
        {
            var reader=new PostedValuesReader(_arrow,_execution);
            reader.ReadPostedValues(_bucket.Document);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReplyPostNotFound()
        {
            var content=new DeltaResponse(DeltaResponseCode.VirtualDocumentNotFound);
            // The status code is set before SendReply so the 404 goes out with the JSON body.
            _context.Listener.Response.StatusCode=(int)HttpStatusCode.NotFound;
            _context.RequestHandler.SendReply(content.ToJSON(),PagingService.ApplicationJson);
        }
    }
}
