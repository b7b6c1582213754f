/*
 * Registers a cursor in an execution context under a name when constructed, and removes that name
 * on the first Dispose, so a using block scopes the registration.
 */
using Velvizo.Database.Interfaces;
using System;

namespace Velvizo.Execution.Running
{
    internal sealed class CursorInstance : IDisposable
    {
        readonly IExecutionContext _context;
        readonly string _name;
        bool _disposed;

        public CursorInstance(string cursorName, ICursor cursor, IExecutionContext context)
        {
            _name = cursorName;
            _context = context;
            context.AddCursor(cursorName, cursor);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // Set before removal, so any later Dispose call does nothing.
                _disposed = true;
                _context.RemoveCursor(_name);
            }
        }
    }
}
