/*
 * Turns a call to a built-in library function into a compiled expression or statement node,
 * picking the node from the text after the first dot of the call's identifier.
 * TryCompileExpression is the entry point for calls that produce a value. CompileStatement handles
 * calls that stand alone and passes any name it does not list on to CompileExpression. Each
 * per-function method first checks the argument count through a Verify helper, which adds any
 * problem to the context's error list, and then compiles the arguments with GetParameter into the
 * node's fields. Arguments that must name a writeable variable go through VerifyRefOutParameter,
 * which only runs after a count check has shown that the index exists. When a check fails, the
 * helpers return an error result (a literal 0 or a CompiledErrorStatement) instead of null, so
 * compilation can go on and report further problems.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Compiling.Deployment.Expressions;
using Velvizo.Execution.Compiling.Deployment.Library;
using Velvizo.Execution.Compiling.Deployment.Setters;
using Velvizo.Execution.Compiling.Deployment.Statements;
using Velvizo.Execution.Compiling.Main;
using Velvizo.Execution.SyntaxTree.Expressions;
using Velvizo.Execution.SyntaxTree.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Compilers
{
	/// <summary>
	/// Given a <see cref="FunctionCall"/> to a library function, compiles the call.
	/// </summary>
	sealed class LibraryCallCompiler
	{
		/// <summary>
		/// Context shared with every argument compile. Its Errors list collects all problems found
		/// here, and it resolves the variable names of ref and out arguments into ids.
		/// </summary>
		readonly FunctionCompileContext _context;
		/// <summary>
		/// The call being compiled. Its Identifier selects the function, its Parameters hold the
		/// arguments in source order, and its FirstToken is the position at which every error from
		/// this class is reported.
		/// </summary>
		readonly FunctionCall _call;

		/// <summary>
		/// Returns false without touching the context when the identifier is not a library
		/// identifier, so the caller can try other kinds of call. Otherwise it returns true even
		/// when compiling the call recorded errors, because those go to the context's error list
		/// and not into the return value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryCompileExpression(
			FunctionCompileContext context, FunctionCall call, out ICompiledExpression compiled)
		{
			// Only the identifier's form is tested here; whether the name after the dot is a known
			// function is decided later by the switch in CompileExpression, which reports unknown
			// names itself.
			if (CompilerServices.IsLibraryIdentifier(call.Identifier))
			{
				// It is a valid library function identifier
				LibraryCallCompiler cc = new LibraryCallCompiler(context, call);
				// A new compiler per call keeps _call and _context fixed for all of the helper
				// methods, which read them instead of taking parameters.
				compiled = cc.CompileExpression();
				return true;
			}

			// Doesn't match
			compiled = null;
			// compiled must be assigned on this path too, because it is an out parameter.
			return false;
		}

		/// <summary>
		/// The name after the library prefix: "$Core.substring" gives "substring".
		/// </summary>
		string FunctionName => _call.Identifier.Substring(_call.Identifier.IndexOf('.') + 1);

		/// <summary>
		/// Stores the context and the call without checking anything. No work happens until
		/// CompileExpression or CompileStatement runs, so one instance can serve either path.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LibraryCallCompiler(FunctionCompileContext context, FunctionCall call)
		{
			_context = context;
			_call = call;
		}

		/// <summary>
		/// If cannot compile, records the error and returns some expression.
		/// </summary>
		/// <returns>An expression that <i>can</i> be compiled as expression, never null.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompiledError()
		{
			// Yields a nullable int literal 0 as the value of a call that could not be compiled,
			// so the enclosing expression still gets an operand. Nothing is added to the error
			// list here; every caller shown adds its error first (the Verify helpers or
			// VerifyRefOutParameter) and only then calls this.
			return new CompiledLiteral((int?)0);
		}

		/// <summary>
		/// Exact-count form: with min equal to max, the shared check reports any other count as a
		/// count mismatch. It still returns true when there are too many arguments, so the caller
		/// builds its node from the leading ones after the error is recorded. For example, len(a,
		/// b) records a mismatch of 1 expected against 2 given and still yields a StringLength over
		/// a.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool VerifyParameterCount(int expected, out ICompiledExpression compiled)
		{
			return VerifyParameterExpression(expected, expected, out compiled);
		}

		/// <summary>
		/// Compiles the argument at index against the shared context. An index past the end gives
		/// null, which the optional slots (a third substring argument, a culture name, a cookie
		/// path) use to mean "not given". GetParameterZero turns that null into a literal 0 for the
		/// date and time pieces.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression GetParameter(int index)
		{
			// Checked via the VerifyParameterExpression procedures
			if (_call.Parameters.Count > index)
			{
				// Each argument is compiled in the same context as the call, so variables visible
				// to the call are visible to its arguments.
				return _call.Parameters[index].CompileExpression(_context);
			}
			
			// Return no expression - indicates a zero length parameter
			return null;
		}

		/// <summary>
		/// Dispatches by exact, case-sensitive string comparison of FunctionName, so "Substring"
		/// does not match "substring". Every case returns a newly built node, and names not listed
		/// fall through to the default branch, which reports them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ICompiledExpression CompileExpression()
		{
			// Compile us a nice big hash table IL
			switch (FunctionName)
			{
				// The names in this switch are functions that produce a value. A statement-only
				// name such as split, used where a value is needed, does not appear here and lands
				// in the default branch as unknown.
				case "substring": return CompileSubstring();
				case "len": return CompileLen();
				case "ascii": return CompileAscii();
				case "char": return CompileChar();
				case "indexof": return CompileIndexOf();
				case "lastindexof": return CompileLastIndexOf();
				case "formatdate": return CompileFormatDate();
				case "formatdecimal": return CompileFormatDecimal();
				case "formattext": return CompileFormatText();
				case "isnullorempty": return CompileIsNullOrEmpty();
				// left is not a separate node type: CompileLeft rewrites it into the substring
				// node with a start of 0. right has a node of its own.
				case "left": return CompileLeft();
				case "right": return CompileRight();
				case "lower": return CompileLower();
				case "lowerinvariant": return CompileLowerInvariant();
				case "upper": return CompileUpper();
				case "upperinvariant": return CompileUpperInvariant();
				case "trimstart": return CompileTrimStart();
				case "trimend": return CompileTrimEnd();
				case "trim": return CompileTrim();
				case "spaces": return CompileSpaces();
				case "join": return CompileJoin();
				case "replace": return CompileReplace();
				case "startswith": return CompileStartsWith();
				case "endswith": return CompileEndsWith();
				// newline and pi compile to constants at compile time; see CompileNewline and
				// CompilePi.
				case "newline": return CompileNewline();
				// The four tryparse names return a value and also write the parsed result through
				// an out variable, which VerifyRefOutParameter checks.
				case "tryparsedecimal": return CompileTryParseDecimal();
				case "tryparseinvariantdecimal": return CompileTryParseInvariantDecimal();
				case "tryparsedatetime": return CompileTryParseDatetime();
				case "tryparseinvariantdatetime": return CompileTryParseInvariantDatetime();
				case "power": return CompileMathPower();
				case "sqrt": return CompileMathSqrt();
				case "pi": return CompilePi();
				case "round": return CompileRound();
				case "abs": return CompileAbs();
				case "acos": return CompileAcos();
				case "asin": return CompileAsin();
				case "atan": return CompileAtan();
				case "ceiling": return CompileCeiling();
				case "cos": return CompileCos();
				case "sin": return CompileSin();
				case "tan": return CompileTan();
				case "floor": return CompileFloor();
				case "exp": return CompileExp();
				case "log": return CompileLog();
				case "log10": return CompileLog10();
				case "max": return CompileMax();
				case "min": return CompileMin();
				case "sign": return CompileSign();
				case "truncate": return CompileTruncate();
				case "random": return CompileRandom();
				case "newdate": return CompileNewDate();
				case "newtime": return CompileNewTime();
				case "datepiece": return CompileDatePiece();
				case "timepiece": return CompileTimePiece();
				case "day": return CompileDay();
				case "month": return CompileMonth();
				case "year": return CompileYear();
				case "hour": return CompileHour();
				case "minute": return CompileMinute();
				case "second": return CompileSecond();
				case "daysdifference": return CompileDaysDifference();
				case "adddays": return CompileAddDays();
				case "addseconds": return CompileAddSeconds();
				case "addhours": return CompileAddHours();
				case "addmonths": return CompileAddMonths();
				case "addminutes": return CompileAddMinutes();
				case "addyears": return CompileAddYears();
				case "dayofweek": return CompileDayOfWeek();
				case "age": return CompileAge();
				case "endofmonth": return CompileEndOfMonth();
				// combine belongs to the date functions: CompileCombine joins a date term and a
				// time term into a DateCombine node.
				case "combine": return CompileCombine();
				case "currentdate": return CompileCurrentDate();
				case "currentdateutc": return CompileCurrentDateUTC();
				case "currentdatetime": return CompileCurrentDatetime();
				case "currentdatetimeutc": return CompileCurrentDatetimeUTC();
				case "clienttimezoneoffset": return CompileClientTimezoneOffset();
				case "compress": return CompileCompress();
				case "decompress": return CompileDecompress();
				case "unprotect": return CompileUnprotect();
				case "protect": return CompileProtect();
				case "encrypt": return CompileEncrypt();
				case "decrypt": return CompileDecrypt();
				case "hashpassword": return CompileHashPassword();
				case "verifypassword": return CompileVerifyPassword();
				case "jsontostring": return CompileJsonTostring();
				case "rgb": return CompileRGB();
				case "fileexists": return CompileFileExists();
				case "loadfile": return CompileLoadFile();
				// nameof and fieldlength hand the whole call to their own compilers, which do
				// their own argument checking.
				case "nameof": return CompileNameOf();
				case "fieldlength": return CompileFieldLength();
				case "serialize": return CompileSerialize();
				case "downloadstring": return CompileDownloadString();
				case "currentprefix": return CompileCurrentPrefix();
				case "isvalidemail": return CompileIsValidEmail();
				case "filelink": return CompileFileLink();
				case "getcookie": return CompileGetCookie();
				case "useragent": return CompileUserAgent();
				case "remoteaddress": return CompileRemoteAddress();
				case "getid": return CompileGetId();
				case "retrieve": return CompileRetrieve();
				case "absoluteuri": return CompileAbsoluteUri();
				case "absolutepath": return CompileAbsolutePath();
				case "host": return CompileHost();
				case "encodeuri": return CompileEncodeUri();

				// Example: identifier "$Core.foo" gives FunctionName "foo", which matches no case.
				// The message quotes the full identifier, "$Core.foo", not just the part after the
				// dot.
				default:
					// This indicates a compiler error (the identifiers are inconsistent in code)
					string message = string.Format("The library function '{0}' is not known to the compiler.", _call.Identifier);
					// The error is placed at the call's first token. A literal 0 is returned so
					// the surrounding expression still compiles and later errors can still be
					// found.
					_context.Errors.Add(_call.FirstToken, message);
					return new CompiledLiteral((int?)0);
			}
		}

		/// <summary>
		/// Used where the call stands alone as a statement. The names listed here produce no value,
		/// so they appear only in this switch; every other name is passed on to CompileExpression
		/// and wrapped.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ICompiledStatement CompileStatement()
		{
			// Compile us a nice big hash table IL
			switch (FunctionName)
			{
				// split, jsontoarray, deserialize and decodeuri deliver their result through an
				// out variable instead of a return value, which is why they are statements.
				case "split": return CompileSplit();
				case "randomseed": return CompileRandomSeed();
				case "jsontoarray": return CompileJsonToArray();
				case "logerror": return CompileLogError();
				case "panic": return CompilePanic();
				case "plugin": return CompilePlugin();
				// run and start share one method. The flag becomes UtilRun.Wait, set to false for
				// run and true for start.
				case "run": return CompileRun(false);
				case "start": return CompileRun(true);
				case "savefile": return CompileSaveFile();
				case "deserialize": return CompileDeserialize();
				case "emailprepare": return CompileEmailPrepare();
				case "emailstartmessage": return CompileEmailStartMessage();
				case "emailaddto": return CompileEmailAddTo();
				case "emailaddcc": return CompileEmailAddCC();
				case "emailaddbcc": return CompileEmailAddBCC();
				case "emailload": return CompileEmailLoad();
				case "emailattach": return CompileEmailAttach();
				// emailsend and emailsendasync share one method. The flag goes to the WebEmailSend
				// constructor: false for emailsend, true for emailsendasync.
				case "emailsend": return CompileEmailSend(false);
				case "emailsendasync": return CompileEmailSend(true);
				case "setcookie": return CompileSetCookie();
				case "submitjs": return CompileSubmitJS();
				case "messageparent": return CompileMessageParent();
				case "sessionstore": return CompileSessionStore();
				case "includejs": return CompileIncludeJS();
				case "includecss": return CompileIncludeCSS();
				case "appendscript": return CompileAppendScript();
				// webreplace is compiled by ComponentLoadCompiler with the body element and the
				// replace load type; see CompileWebReplace.
				case "webreplace": return CompileWebReplace();
				case "clientdownload": return CompileClientDownload();
				case "setaddressbar": return CompileSetAddressBar();
				case "seticon": return CompileSetIcon();
				case "webcall": return CompileWebCall();
				case "webcallasync": return CompileWebCallAsync();
				case "sleep": return CompileSleep();
				case "decodeuri": return CompileDecodeUri();

				// VoidAssignment discards the value of the expression. A name found in neither
				// switch gets its "not known" error from CompileExpression's default branch, so an
				// unknown statement call is reported once and not twice.
				default:
					// In case we are dealing with an expression as a statement (e.g printing value)
					return new VoidAssignment { Expression = CompileExpression() };
			}
		}

		#region Datetime functions

		/// <summary>
		/// Year, month and day are required. Hour, minute and second are optional and become a
		/// literal 0 through GetParameterZero when they are left out, so newdate(y, m, d, h)
		/// compiles h and uses 0 for minute and second. Seven or more arguments record an "up to 6"
		/// error, but the node is still built from the first six.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileNewDate()
		{
			if (VerifyParameterExpression(3, 6, out var compiled))
			{
				// Param count is 3 to 6
				return new DateNewDate
				{
					Year = GetParameter(0),
					Month = GetParameter(1),
					Day = GetParameter(2),
					
					Hour = GetParameterZero(3),
					Minute = GetParameterZero(4),
					Second = GetParameterZero(5)
				};
			}

			// Reached only when there are fewer arguments than the minimum. In that case the check
			// has set compiled to the literal-0 error result, so this never returns null.
			return compiled;
		}

		/// <summary>
		/// Hour, minute and second are required. The millisecond is optional and defaults to a
		/// literal 0, so newtime(h, m, s) gets 0 for the fourth field.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileNewTime()
		{
			if (VerifyParameterExpression(3, 4, out var compiled))
			{
				// Param count is 3 to 4
				return new DateNewTime
				{
					Hour = GetParameter(0), Minute = GetParameter(1),
					Second = GetParameter(2), Millisecond = GetParameterZero(3)
				};
			}

			return compiled;
		}

		/// <summary>
		/// A range of 1 to 1 takes the exact-count branch of VerifyParameterExpression, just as
		/// VerifyParameterCount(1) does.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileDatePiece()
		{
			if (VerifyParameterExpression(1, 1, out var compiled))
			{
				// Param count is 1
				return new DateDatePiece { Date = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The single datetime argument is stored in the node's Date field.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTimePiece()
		{
			if (VerifyParameterExpression(1, 1, out var compiled))
			{
				// Param count is 1
				return new DateTimePiece { Date = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// Used only for optional trailing date and time arguments. For newtime(h, m, s), index 3
		/// is past the end, so GetParameter gives null and a nullable-int literal 0 is used
		/// instead. An argument that was given is returned exactly as it was compiled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression GetParameterZero(int index)
		{
			// Nullability check indicates null parameter not supplied (only used with optional parameters)
			// Technically should never be null as VerifyParameterExpression checked on range
			ICompiledExpression compiled = GetParameter(index);
			// Null here can only mean the argument was left out. Required slots are read with
			// GetParameter after a successful count check, so they are never routed through this
			// helper.
			if (compiled == null)
			{
				// Use expression that generates int 0
				return new CompiledLiteral((int?)0);
			}

			// Param value has been supplied
			return compiled;
		}

		/// <summary>
		/// Exactly one argument. With none, the error literal is returned from the check. With two,
		/// a mismatch is recorded and a DateDay is still built from the first argument only.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileDay()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new DateDay { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileMonth()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new DateMonth { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileYear()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new DateYear { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileHour()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new DateHour { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileMinute()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new DateMinute { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileSecond()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new DateSecond { Value = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The arguments keep their written order: the first becomes Left and the second becomes
		/// Right. Swapping them in source code swaps the node's operands.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileDaysDifference()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is only 2
				return new DateDaysDifference { Left = GetParameter(0), Right = GetParameter(1) };
			}

			return compiled;
		}

		/// <summary>
		/// The date comes first and the number of days second. The other add functions below follow
		/// the same value-then-amount order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAddDays()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is only 2
				return new DateAddDays { Value = GetParameter(0), Days = GetParameter(1) };
			}

			return compiled;
		}

		/// <summary>
		/// The date term comes first and the time term second, each compiled independently.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileCombine()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is only 2
				return new DateCombine { DateTerm = GetParameter(0), TimeTerm = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAddSeconds()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is only 2
				return new DateAddSeconds { Value = GetParameter(0), Seconds = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAddHours()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is only 2
				return new DateAddHours { Value = GetParameter(0), Hours = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAddMonths()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is only 2
				return new DateAddMonths { Value = GetParameter(0), Months = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAddMinutes()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is only 2
				return new DateAddMinutes { Value = GetParameter(0), Minutes = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAddYears()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is only 2
				return new DateAddYears { Value = GetParameter(0), Years = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileDayOfWeek()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new DateDayOfWeek { Value = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The birth date is the first argument and the reference date the second, so both must be
		/// supplied; no current date is filled in by default.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAge()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is only 2
				return new DateAge { DateBorn = GetParameter(0), DateToday = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileEndOfMonth()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new DateEndOfMonth { Value = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// A count of zero is always met from below (count &gt;= 0), so the error result is never
		/// returned here. Extra arguments are reported as a mismatch, are not compiled, and the
		/// node is still built. The other zero-argument functions behave the same way.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileCurrentDate()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new DateCurrentDate();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileCurrentDateUTC()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new DateCurrentDateUTC();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileCurrentDatetime()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new DateCurrentDatetime();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileCurrentDatetimeUTC()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new DateCurrentDatetimeUTC();
			}

			return compiled;
		}

		/// <summary>
		/// The context checks come before the count check and do not stop compilation. A call with
		/// arguments inside a load event therefore records both the load-event error and a count
		/// mismatch.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileClientTimezoneOffset()
		{
			// Meaningless in load events and only supported in event contexts
			if (IsLoadEvent())
			{
				// The load event is ruled out first; the else branch below then covers every
				// context type other than an event context, so at most one of the two context
				// errors is added.
				_context.Errors.Add(
					_call.FirstToken, "The clienttimezoneoffset() function cannot be used in a load event.");
			}
			else if (_context.ContextType != ContextType.EventContext)
			{
				_context.Errors.Add(
					_call.FirstToken, "The clienttimezoneoffset() function is not supported by the current code model.");
			}

			// The node is built even after a context error, so the caller receives a normal
			// expression and the error list decides whether compilation succeeded.
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new DateClientTimezoneOffset();
			}

			return compiled;
		}

		/// <summary>
		/// True when this is the event expression compile for the load event.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool IsLoadEvent()
		{
			return _context.ContextType == ContextType.EventContext
				&& _context.Compiling.FullName.EndsWith(".@Load.Event");
		}

		#endregion

		/// <summary>
		/// Exactly one argument, the value to compress. decompress below takes the same shape.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileCompress()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new UtilCompress { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileCurrentPrefix()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new WebCurrentPrefix();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileIsValidEmail()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new WebIsValidEmail { Email = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileDecompress()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new UtilDecompress { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileDownloadString()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is one
				return new WebDownloadString { Address = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The text comes first and the scope second. unprotect takes the same pair in the same
		/// order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileProtect()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is two
				return new UtilProtect { Text = GetParameter(0), Scope = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileFileLink()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is one
				return new WebFileLink { Path = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileUnprotect()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is two
				return new UtilUnprotect { Text = GetParameter(0), Scope = GetParameter(1) };
			}

			return compiled;
		}

		/// <summary>
		/// The encrypted text comes first and the password second. encrypt below uses plain text
		/// first and the password second.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileDecrypt()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is two
				return new UtilDecrypt { Encrypted = GetParameter(0), Password = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileEncrypt()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is two
				return new UtilEncrypt { Text = GetParameter(0), Password = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileHashPassword()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new UtilHashPassword { Password = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The password as typed is the first argument and the stored hash the second. The node
		/// keeps them in separate fields, so swapping them in source code changes their meaning.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileVerifyPassword()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is two
				return new UtilVerifyPassword { TypedPassword = GetParameter(0), StoredHash = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileGetCookie()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new WebGetCookie { Name = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileUserAgent()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new WebBrowserUserAgent();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileRemoteAddress()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new WebRemoteAddress();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileGetId()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new WebSessionGetId();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileRetrieve()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new WebSessionRetrieve { Name = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAbsoluteUri()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new WebAbsoluteUri();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAbsolutePath()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new WebAbsolutePath();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileHost()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is only 0
				return new WebHost();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileEncodeUri()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new WebEncodeUri { Text = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileRGB()
		{
			if (VerifyParameterCount(3, out var compiled))
			{
				// Param count is three
				return new UtilRGB
				{
					Red = GetParameter(0), Green = GetParameter(1), Blue = GetParameter(2)
				};
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileFileExists()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new UtilFileExists { Path = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileLoadFile()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is only 1
				return new UtilLoadFile { Path = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// All checking, including argument counts and error results, belongs to
		/// UtilNameOfCompiler, which receives the same context and call. fieldlength is handled the
		/// same way.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileNameOf()
		{
			UtilNameOfCompiler cc = new UtilNameOfCompiler(_context, _call);
			return cc.Compile();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileFieldLength()
		{
			FieldLengthCompiler cc = new FieldLengthCompiler(_context, _call);
			return cc.Compile();
		}

		/// <summary>
		/// The single argument must be written as "ref variable". A plain expression records a
		/// "'ref' keyword is expected" error and yields the error literal. The variable is not
		/// compiled as an expression: only its id and its local flag go into the node.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileSerialize()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is one (a variable that is a dictionary or array)
				// and must be a ref parameter else there will be no assignment
				if (VerifyRefOutParameter(0, ParameterSense.ParameterRef, out int variableId, out bool local))
				{
					// Variable is verified as writeable
					return new UtilSerialize { VariableId = variableId, Local = local };
				}

				// Error recorded
				return CompiledError();
			}

			return compiled;
		}

		/// <summary>
		/// The base comes first and the exponent second.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileMathPower()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is 2
				return new MathPower { Base = GetParameter(0), Exponent = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileMathSqrt()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathSqrt { Value = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// Math.PI is placed in a nullable double literal at compile time, so no call is made at
		/// run time.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompilePi()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is 0
				return new CompiledLiteral((double?)Math.PI);
			}

			return compiled;
		}

		/// <summary>
		/// Both the value and the number of decimals are required; there is no one-argument form
		/// that defaults the decimals.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileRound()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is 2
				return new MathRound { Value = GetParameter(0),Decimals = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAbs()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathAbs { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAcos()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathAcos { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAsin()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathAsin { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAtan()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathAtan { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileCeiling()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathCeiling { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileCos()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathCos { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileSin()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathSin { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTan()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathTan { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileFloor()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathFloor { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileExp()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathExp { Power = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileLog()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathLog { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileLog10()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathLog10 { Value = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// Accepts 1 to 100 arguments. With none, the check fails and the error literal is
		/// returned. With 101, the upper-bound error is recorded, but the check still returns true,
		/// so the MathMax node replaces the error result and the loop compiles all 101 values into
		/// it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileMax()
		{
			if (VerifyParameterExpression(1, 100, out var compiled))
			{
				// Param count is 1 or more
				List<ICompiledExpression> values = new List<ICompiledExpression>();
				// The node is created before the list is filled and assigned to compiled,
				// replacing any error result left by the upper-bound check.
				compiled = new MathMax { Values = values };
				for (int loop = 0; loop < _call.Parameters.Count; loop++)
				{
					values.Add(GetParameter(loop));
				}
			}

			return compiled;
		}

		/// <summary>
		/// Same scheme as CompileMax: 1 to 100 arguments, every argument compiled into the list,
		/// and an empty call yields the error literal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileMin()
		{
			if (VerifyParameterExpression(1, 100, out var compiled))
			{
				// Param count is 1 or more
				List<ICompiledExpression> values = new List<ICompiledExpression>();
				compiled = new MathMin { Values = values };
				for (int loop = 0; loop < _call.Parameters.Count; loop++)
				{
					values.Add(GetParameter(loop));
				}
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileSign()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathSign { Value = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTruncate()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new MathTruncate { Value = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// No arguments; any that are given are reported and ignored.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileRandom()
		{
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is 0
				return new MathRandom();
			}

			return compiled;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileChar()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new StringChar { Number = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// Takes the text, the string to search for and an optional start position. indexof(s, x)
		/// leaves OptionalStartIndex null because index 2 is past the end; it is not replaced by 0
		/// as the date helpers do. lastindexof below takes the same shape.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileIndexOf()
		{
			if (VerifyParameterExpression(2, 3, out var compiled))
			{
				// Param count is 2 or 3 (start is optional)
				return new StringIndexOf
				{
					Text = GetParameter(0), Searching = GetParameter(1), OptionalStartIndex = GetParameter(2)
				};
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileLastIndexOf()
		{
			if (VerifyParameterExpression(2, 3, out var compiled))
			{
				// Param count is 2 or 3 (start is optional)
				return new StringLastIndexOf
				{
					Text = GetParameter(0), Searching = GetParameter(1), OptionalStartIndex = GetParameter(2)
				};
			}

			return compiled;
		}

		/// <summary>
		/// Takes the value, the format and an optional culture name, which stays null when only two
		/// arguments are given. formatdecimal uses the same layout.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileFormatDate()
		{
			if (VerifyParameterExpression(2, 3, out var compiled))
			{
				// Param count is 2 or 3
				return new StringFormatDate
				{
					Value = GetParameter(0), Format =GetParameter(1), OptionalCultureName = GetParameter(2)
				};
			}
			
			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileFormatDecimal()
		{
			if (VerifyParameterExpression(2, 3, out var compiled))
			{
				// Param count is 2 or 3
				return new StringFormatDecimal
				{
					Value = GetParameter(0), Format =GetParameter(1), OptionalCultureName = GetParameter(2)
				};
			}

			return compiled;
		}

		/// <summary>
		/// The first argument is the format text and the rest are its values. A call with no value
		/// after the text fails the minimum of 2 and yields the error literal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileFormatText()
		{
			if (VerifyParameterExpression(2, 100, out var compiled))
			{
				// Param count is 2 or more
				List<ICompiledExpression> values = new List<ICompiledExpression>();
				// Example: formattext(t, a, b) gives Text = t and Values = [a, b]. The loop starts
				// at 1 so that the text is not repeated in Values. Past 100 arguments the range
				// error is recorded, but this node still receives every value.
				compiled = new StringFormatText { Text = GetParameter(0), Values = values };

				// Add in values also
				for (int loop = 1; loop < _call.Parameters.Count; loop++)
				{
					values.Add(GetParameter(loop));
				}
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileIsNullOrEmpty()
		{
			if (VerifyParameterExpression(1, 1, out var compiled))
			{
				// Param count is 1
				return new StringIsNullOrEmpty { Value = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// left(s, 3) compiles exactly like substring(s, 0, 3): a literal start of 0 is supplied,
		/// and the count becomes the optional length of the same StringSubstring node.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileLeft()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Create the optimized version of this library function with the start = 0
				return new StringSubstring
				{
					Text = GetParameter(0), Start = new CompiledLiteral((int?)0), OptionalLength = GetParameter(1)
				};
			}

			return compiled;
		}

		/// <summary>
		/// Takes the text and the number of characters; both are required.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileRight()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is 2
				return new StringRight { Text = GetParameter(0), Count = GetParameter(1) };
			}

			return compiled;
		}

		/// <summary>
		/// Takes the text and an optional culture name, which stays null when left out. upper below
		/// has the same shape.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileLower()
		{
			if (VerifyParameterExpression(1, 2, out var compiled))
			{
				// Param count is 1 or 2
				return new StringLower { Text = GetParameter(0), OptionalCultureName = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileLowerInvariant()
		{
			if (VerifyParameterExpression(1, 2, out var compiled))
			{
				// Param count is 1 or 2
				return new StringLowerInvariant { Text = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileUpper()
		{
			if (VerifyParameterExpression(1, 2, out var compiled))
			{
				// Param count is 1 or 2
				return new StringUpper { Text = GetParameter(0), OptionalCultureName = GetParameter(1) };
			}

			return compiled;
		}

		/// <summary>
		/// Exactly one argument, unlike upper, which also accepts a culture name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileUpperInvariant()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new StringUpperInvariant { Text = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTrimStart()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new StringTrimStart { Text = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTrimEnd()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new StringTrimEnd { Text = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTrim()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new StringTrim { Text = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The only argument is the number of spaces.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileSpaces()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new StringSpaces { Count = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The order is text, then the string to find, then its replacement; all three are
		/// required.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileReplace()
		{
			if (VerifyParameterCount(3, out var compiled))
			{
				// Param count is three
				return new StringReplace
				{
					Text = GetParameter(0), Old = GetParameter(1), New = GetParameter(2)
				};
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileStartsWith()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is 2
				return new StringStartsWith { Text = GetParameter(0), Value = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileEndsWith()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is two
				return new StringEndsWith { Text = GetParameter(0), Value = GetParameter(1) };
			}

			return compiled;
		}

		/// <summary>
		/// Environment.NewLine is read when this compiler runs, so the literal holds the line
		/// ending of the compiling process and is not looked up again when the compiled code runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileNewline()
		{
			// Cheat this one to actually be an expression wrapped around the constant - more efficient
			if (VerifyParameterCount(0, out var compiled))
			{
				// Param count is 0
				return new CompiledLiteral(Environment.NewLine);
			}

			return compiled;
		}

		/// <summary>
		/// Reads _call.Parameters[index] without a bounds check, so every caller first passes a
		/// count check that proves the index exists. It succeeds only when the argument was parsed
		/// as a ref/out parameter with the requested sense, so "ref x" where "out" is needed fails.
		/// On success it returns true whatever CompileVariable finds for the name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool VerifyRefOutParameter(int index, ParameterSense sense, out int variableId, out bool local)
		{
			// Safe to index here only because each caller's count check has already returned true
			// for at least index + 1 arguments.
			IExpression expr = _call.Parameters[index];

			// Checked above for parameter count
			if (expr is RefOutParameter rp && rp.Sense == sense)
			{
				// Sense matches - look up the identifier as either instance or local variable
				_context.CompileVariable(rp.NameToken, out variableId, out local);

				// May not be defined, but still a verified parameter
				return true;
			}

			// Error on parameter - parameter must have a suitable ref or out keyword
			if (sense == ParameterSense.ParameterRef) _context.Errors.Add(expr.FirstToken, "The 'ref' keyword is expected.");
			else _context.Errors.Add(expr.FirstToken, "The 'out' keyword is expected.");

			// Return a dummy variable for error propagation
			variableId = 0;
			// On failure the caller gets id 0 with the instance flag, and exactly one error naming
			// the expected keyword has been added. Every caller here discards these values and
			// returns an error result.
			local = false;
			return false;
		}

		/// <summary>
		/// Picks the setter by where the variable lives: local gives a local-variable setter and
		/// otherwise an instance-variable setter, both for the same id. The method is static, so it
		/// needs none of this call's state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ICompiledSetter BuildSetter(int variableId, bool local)
		{
			return local
				? (ICompiledSetter) new CompiledLocalVariableSet(variableId)
				: new CompiledInstanceVariableSet(variableId);
		}

		/// <summary>
		/// The array is passed by "ref" as the first argument and the delimiter is the second. Only
		/// the array's id and local flag are stored; the array itself is not compiled as an
		/// expression.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileJoin()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is two
				if (VerifyRefOutParameter(0, ParameterSense.ParameterRef, out int variableId, out bool local))
				{
					// Variable is verified as existing array in scope
					return new StringJoin { ArrayVariableId = variableId, ArrayLocal = local, Delimiter = GetParameter(1) };
				}

				// Error recorded
				return CompiledError();
			}

			return compiled;
		}
		
		/// <summary>
		/// The single argument must be "ref variable". When the keyword is missing, the error has
		/// already been added, and the literal 0 result is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileJsonTostring()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is one
				if (VerifyRefOutParameter(0, ParameterSense.ParameterRef, out int variableId, out bool local))
				{
					return new UtilJsonToString { VariableId = variableId, Local = local };
				}
				
				// Error recorded
				return CompiledError();
			}

			return compiled;
		}

		/// <summary>
		/// Takes the value, an "out" variable and an optional culture name. tryparsedecimal(s, out
		/// d) compiles s, binds a setter for d and leaves the culture null. If the second argument
		/// lacks "out", s is never compiled and the error literal is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTryParseDecimal()
		{
			if (VerifyParameterExpression(2, 3, out var compiled))
			{
				// Param count is 2 or 3
				if (VerifyRefOutParameter(1, ParameterSense.ParameterOut, out int variableId, out bool local))
				{
					// Variable is verified as writeable
					return new StringTryParseDecimal
					{
						Value = GetParameter(0), Parsed = BuildSetter(variableId, local),
						OptionalCultureName = GetParameter(2)
					};
				}

				// Error recorded
				return CompiledError();
			}

			return compiled;
		}

		/// <summary>
		/// Exactly two arguments and no culture slot. A third argument records a mismatch and is
		/// ignored.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTryParseInvariantDecimal()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is two
				if (VerifyRefOutParameter(1, ParameterSense.ParameterOut, out int variableId, out bool local))
				{
					// Variable is verified as writeable
					return new StringTryParseDecimalInvariant
					{
						Value = GetParameter(0), Parsed = BuildSetter(variableId, local)
					};
				}

				// Error recorded
				return CompiledError();
			}

			return compiled;
		}

		/// <summary>
		/// Same layout as CompileTryParseDecimal: value, "out" variable, optional culture name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTryParseDatetime()
		{
			if (VerifyParameterExpression(2, 3, out var compiled))
			{
				// Param count is 2 or 3
				if (VerifyRefOutParameter(1, ParameterSense.ParameterOut, out int variableId, out bool local))
				{
					// Variable is verified as writeable
					return new StringTryParseDatetime
					{
						Value = GetParameter(0), Parsed = BuildSetter(variableId, local),
						OptionalCultureName = GetParameter(2)
					};
				}
				
				// Error recorded
				return CompiledError();
			}
			
			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileTryParseInvariantDatetime()
		{
			if (VerifyParameterCount(2, out var compiled))
			{
				// Param count is two
				if (VerifyRefOutParameter(1, ParameterSense.ParameterOut, out int variableId, out bool local))
				{
					// Variable is verified as writeable
					return new StringTryParseDatetimeInvariant
					{
						Value = GetParameter(0), Parsed = BuildSetter(variableId, local)
					};
				}

				// Error recorded
				return CompiledError();
			}

			return compiled;
		}

		/// <summary>
		/// Sets compiled only when it records an error; otherwise it stays null. The return value
		/// tests the minimum only: too few arguments return false with the error literal in
		/// compiled, while too many add an error but return true so the caller still builds its
		/// node. For substring(a, b, c, d), 4 &gt; 3 adds "Expected up to 3 parameters, got 4
		/// parameters" and returns true.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool VerifyParameterExpression(int min, int max, out ICompiledExpression compiled)
		{
			compiled = null;

			// Handle parameter count check without performance loss
			if (min == max)
			{
				// Must be exactly this amount
				if (_call.Parameters.Count != min)
				{
					// Exact counts use the context's own mismatch error, with the expected and
					// actual counts, rather than the range messages, and this one branch covers
					// both too few and too many.
					_context.Errors.AddParameterCountMismatch(_call.FirstToken, min, _call.Parameters.Count);
					compiled = CompiledError();
				}
			}
			else if (_call.Parameters.Count < min)
			{
				// Expected at least minimum
				string message = string.Format("Expected {0} or more parameters, got {1} parameters", min, _call.Parameters.Count);
				// Only reached when min and max differ; too few arguments is the one case that
				// makes the method return false.
				_context.Errors.Add(_call.FirstToken, message);
				compiled = CompiledError();
			}
			else if (_call.Parameters.Count > max)
			{
				// Expected at most maximum
				string message = string.Format("Expected up to {0} parameters, got {1} parameters", max, _call.Parameters.Count);
				// With too many arguments the error literal is placed in compiled, but every
				// caller that receives true builds its own node instead of returning it.
				_context.Errors.Add(_call.FirstToken, message);
				compiled = CompiledError();
			}

			// True if we got at least the minimum parameters
			return _call.Parameters.Count >= min;
		}

		/// <summary>
		/// Takes the text, the start and an optional length. Without the third argument
		/// OptionalLength stays null rather than being given a value here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileSubstring()
		{
			if (VerifyParameterExpression(2, 3, out var compiled))
			{
				// Param count is 2 or 3
				return new StringSubstring
				{
					Text =GetParameter(0), Start = GetParameter(1), OptionalLength = GetParameter(2)
				};
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileLen()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new StringLength { Text = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledExpression CompileAscii()
		{
			if (VerifyParameterCount(1, out var compiled))
			{
				// Param count is 1
				return new StringAscii { Text = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// Takes the text, the delimiter and an "out" array variable that receives the parts, which
		/// is why split is a statement. With four arguments a mismatch is recorded and the first
		/// three are used. If the third lacks "out", a CompiledErrorStatement is returned and the
		/// text and delimiter are never compiled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileSplit()
		{
			if (VerifyParametersStatement(3, out var compiled))
			{
				// Param count is 3
				if (VerifyRefOutParameter(2, ParameterSense.ParameterOut, out int variableId, out bool local))
				{
					// Variable is verified as array and writeable
					return new StringSplit
					{
						Text = GetParameter(0), Delimiter = GetParameter(1),
						Array = new VariableReference(variableId, local)
					};
				}
				
				// Error already recorded, return a special dummy
				return new CompiledErrorStatement();
			}

			return compiled;
		}

		/// <summary>
		/// The request is passed by "ref" and the result by "out". The second argument is examined
		/// only after the first passes, so a failing call records exactly one keyword error, and
		/// the request variable is looked up even when the result argument then fails.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileWebCall()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				// Param count is 2
				if (VerifyRefOutParameter(0, ParameterSense.ParameterRef, out int requestVariableId, out bool requestLocal))
				{
					// Variable is verified as json object
					if (VerifyRefOutParameter(1, ParameterSense.ParameterOut, out int resultVariableId, out bool resultLocal))
					{
						// Variable is verified as writeable
						return new WebCall
						{
							Request = new VariableReference(requestVariableId, requestLocal),
							Result = new VariableReference(resultVariableId, resultLocal)
						};
					}
				}

				// Error already recorded, return a special dummy
				return new CompiledErrorStatement();
			}

			return compiled;
		}

		/// <summary>
		/// All checking is done by WebCallAsyncCompiler, which receives the same context and call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileWebCallAsync()
		{
			WebCallAsyncCompiler cc = new WebCallAsyncCompiler(_context, _call);
			return cc.Compile();
		}

		/// <summary>
		/// One argument, the interval. With two, a mismatch is recorded and the second is ignored.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileSleep()
		{
			if (VerifyParametersStatement(1, out var compiled))
			{
				// Param count is 1
				return new UtilSleep { Interval = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// Unlike encodeuri, which is an expression returning a value, decodeuri is a statement
		/// that writes into an "out" variable given as the second argument; the source is the
		/// first.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileDecodeUri()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				// Param count is two
				if (VerifyRefOutParameter(1, ParameterSense.ParameterOut, out int variableId, out bool local))
				{
					// Variable is verified as writeable
					return new WebDecodeUri { Source = GetParameter(0), VariableId = variableId, VariableLocal = local };
				}

				// Error already recorded, return a special dummy
				return new CompiledErrorStatement();
			}

			return compiled;
		}

		/// <summary>
		/// The JSON text comes first and the "out" variable that receives the array second. A
		/// missing "out" yields a CompiledErrorStatement without compiling the text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileJsonToArray()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				// Param count is 2
				if (VerifyRefOutParameter(1, ParameterSense.ParameterOut, out int variableId, out bool local))
				{
					// Variable is verified as array writeable
					return new UtilJsonToArray { Text = GetParameter(0), VariableId = variableId, Local = local };
				}
				
				// Error recorded
				return new CompiledErrorStatement();
			}
			
			return compiled;
		}

		/// <summary>
		/// One argument, the text to log. panic below has the same shape.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileLogError()
		{
			if (VerifyParametersStatement(1, out var compiled))
			{
				// Param count is 1
				return new UtilLogError { Text = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompilePanic()
		{
			if (VerifyParametersStatement(1, out var compiled))
			{
				// Param count is 1
				return new UtilPanic { Text = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The data comes first and the "out" variable second, the reverse of serialize, which
		/// takes a single "ref" variable and returns the data.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileDeserialize()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				// Param count is two
				if (VerifyRefOutParameter(1, ParameterSense.ParameterOut, out int variableId, out bool local))
				{
					// Variable is verified as array or dictionary writeable
					return new UtilDeserialize { Data = GetParameter(0), VariableId = variableId, Local = local };
				}
				
				// Error recorded
				return new CompiledErrorStatement();
			}

			return compiled;
		}

		/// <summary>
		/// Host, port, user and password are required. The thumbprint is optional and stays null
		/// when only four arguments are given.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileEmailPrepare()
		{
			if (VerifyParametersStatement(4, 5, out var compiled))
			{
				return new WebEmailPrepare
				{
					Host = GetParameter(0), Port = GetParameter(1),
					User = GetParameter(2), Password = GetParameter(3), Thumbprint = GetParameter(4)
				};
			}

			return compiled;
		}

		/// <summary>
		/// The reply-to name and address and the subject are required. The base URL is optional and
		/// stays null when left out.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileEmailStartMessage()
		{
			if (VerifyParametersStatement(3, 4, out var compiled))
			{
				return new WebEmailStartMessage
				{
					ReplyToName = GetParameter(0), ReplyToAddress = GetParameter(1),
					Subject = GetParameter(2), OptionalBaseUrl = GetParameter(3)
				};
			}

			return compiled;
		}

		/// <summary>
		/// The name comes first and the address second. addcc and addbcc below use the same pair in
		/// the same order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileEmailAddTo()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				return new WebEmailAddTo { Name = GetParameter(0), Address = GetParameter(1) };
			}

			return compiled;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileEmailAddCC()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				return new WebEmailAddCC { Name = GetParameter(0), Address = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileEmailAddBCC()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				return new WebEmailAddBCC { Name = GetParameter(0), Address = GetParameter(1) };
			}

			return compiled;
		}

		/// <summary>
		/// All checking is done by EmailLoadCompiler. setaddressbar below is handled the same way
		/// by its own compiler.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileEmailLoad()
		{
			EmailLoadCompiler cc = new EmailLoadCompiler(_context, _call);
			return cc.Compile();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileSetAddressBar()
		{
			SetAddressBarCompiler cc = new SetAddressBarCompiler(_context, _call);
			return cc.Compile();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileSetIcon()
		{
			if (VerifyParametersStatement(1, out var compiled))
			{
				return new WebSetIcon { HRef = GetParameter(0) };
			}

			return compiled;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileEmailAttach()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				return new WebEmailAttach { FileName = GetParameter(0), Contents = GetParameter(1) };
			}

			return compiled;
		}

		/// <summary>
		/// A required count of zero is always met from below, so the node is always built. Extra
		/// arguments record a mismatch and are not compiled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileEmailSend(bool async)
		{
			if (VerifyParametersStatement(0, out var compiled))
			{
				return new WebEmailSend(async);
			}

			return compiled;
		}

		/// <summary>
		/// Takes the assembly name, the class name and a "ref" array variable third. A missing
		/// "ref" yields a CompiledErrorStatement without compiling the two names.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompilePlugin()
		{
			if (VerifyParametersStatement(3, out var compiled))
			{
				// Param count is three
				if (VerifyRefOutParameter(2, ParameterSense.ParameterRef, out int variableId, out bool local))
				{
					// Variable is verified as array and writeable
					return new UtilPlugin
					{
						AssemblyName = GetParameter(0), ClassName = GetParameter(1), 
						Array = new VariableReference(variableId, local)
					};
				}
				
				// Error already recorded, return a special dummy
				return new CompiledErrorStatement();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileRandomSeed()
		{
			if (VerifyParametersStatement(1, out var compiled))
			{
				// Param count is 1
				return new MathRandomSeed { Seed = GetParameter(0) };
			}
			
			return compiled;
		}

		/// <summary>
		/// Takes the file name and optional arguments, which stay null when left out. wait comes
		/// from the switch: false for run and true for start.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileRun(bool wait)
		{
			if (VerifyParametersStatement(1, 2, out var compiled))
			{
				// Param count is 1 or 2
				return new UtilRun { FileName = GetParameter(0), OptionalArguments = GetParameter(1), Wait = wait};
			}

			return compiled;
		}

		/// <summary>
		/// Takes the name and value, then an optional path, expiration and secure flag, in that
		/// order; each slot left out stays null. setcookie(n, v, p) compiles the path and leaves
		/// expiration and secure null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileSetCookie()
		{
			if (VerifyParametersStatement(2, 5, out var compiled))
			{
				// Param count is 2 to 5
				return new WebSetCookie
				{
					Name = GetParameter(0), Value = GetParameter(1), OptionalPath = GetParameter(2),
					OptionalExpiration = GetParameter(3), OptionalSecure = GetParameter(4)
				};
			}

			return compiled;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileSaveFile()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				// Param count is two
				return new UtilSaveFile { Path = GetParameter(0), Contents = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileSubmitJS()
		{
			if (VerifyParametersStatement(1, out var compiled))
			{
				// Param count is one
				return new WebSubmitJS { Script = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The only argument must be "ref variable". Only its id and local flag are stored in the
		/// node.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileMessageParent()
		{
			if (VerifyParametersStatement(1, out var compiled))
			{
				// Param count is one
				if (VerifyRefOutParameter(0, ParameterSense.ParameterRef, out int variableId, out bool local))
				{
					// Variable is an array ref
					return new WebMessageParent { VariableId = variableId, Local = local };
				}

				// Error already recorded, return a special dummy
				return new CompiledErrorStatement();
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileSessionStore()
		{
			if (VerifyParametersStatement(2, out var compiled))
			{
				// Param count is two
				return new WebSessionStore { Name = GetParameter(0), Value = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileIncludeJS()
		{
			if (VerifyParametersStatement(1, 2, out var compiled))
			{
				// Param count is one or two
				return new WebIncludeJS { Address = GetParameter(0), OptionalModifier = GetParameter(1) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileAppendScript()
		{
			if (VerifyParametersStatement(1, out var compiled))
			{
				// Param count is one
				return new WebAppendScript { Code = GetParameter(0) };
			}

			return compiled;
		}

		/// <summary>
		/// The call's own identifier, the body element and the replace load type are passed on; the
		/// argument checks belong to ComponentLoadCompiler.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileWebReplace()
		{
			ComponentLoadCompiler cc = new ComponentLoadCompiler(HtmlElementType.Body, _context, _call, _call.Identifier, ComponentLoadType.Replace);
			return cc.Compile();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileClientDownload()
		{
			if (VerifyParametersStatement(1, out var compiled))
			{
				// Param count is one - specifies the address to download
				return new WebClientDownload { Address = GetParameter(0) };
			}

			return compiled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ICompiledStatement CompileIncludeCSS()
		{
			if (VerifyParametersStatement(1, 2, out var compiled))
			{
				// Param count is one or two - specifies the style to add
				return new WebIncludeCSS { Address = GetParameter(0), OptionalModifier = GetParameter(1) };
			}

			return compiled;
		}

		/// <summary>
		/// Statement counterpart of VerifyParameterCount. Any other count is a mismatch and yields
		/// a CompiledErrorStatement, but only too few arguments return false. emailaddto(a, b, c)
		/// records a mismatch of 2 against 3 and still builds WebEmailAddTo from a and b.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool VerifyParametersStatement(int expected, out ICompiledStatement compiled)
		{
			compiled = null;

			// Handle parameter count check without performance loss
			int count = _call.Parameters.Count;
			// count is read once here because it is needed both for the test and for the error
			// details.
			if (count != expected)
			{
				_context.Errors.AddParameterCountMismatch(_call.FirstToken, expected, count);
				compiled = new CompiledErrorStatement();
			}

			// True if we got at least the expected parameters
			return count >= expected;
		}

		/// <summary>
		/// There is no min == max shortcut here, so the range messages are always used; every
		/// caller passes distinct bounds. setcookie with 6 arguments adds "Expected up to 5
		/// parameters, got 6 parameters" and returns true, while setcookie with 1 adds "Expected 2
		/// or more parameters, got 1 parameters" and returns false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool VerifyParametersStatement(int min, int max, out ICompiledStatement compiled)
		{
			compiled = null;

			// Handle parameter count check without performance loss
			int count = _call.Parameters.Count;
			// The two branches are exclusive, so at most one error is added per call, and compiled
			// stays null when the count is within range.
			if (count < min)
			{
				// Expected at least minimum
				string message = string.Format("Expected {0} or more parameters, got {1} parameters", min, count);
				_context.Errors.Add(_call.FirstToken, message);
				compiled = new CompiledErrorStatement();
			}
			else if (count > max)
			{
				// Expected at most maximum
				string message = string.Format("Expected up to {0} parameters, got {1} parameters", max, count);
				_context.Errors.Add(_call.FirstToken, message);
				compiled = new CompiledErrorStatement();
			}

			// True if we got at least the minimum parameters
			return count >= min;
		}
	}
}
