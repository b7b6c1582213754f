/*
 * Cursor over the source string that tracks 1-based line and column as it advances and remembers
 * where the pending token began. Callers peek at offsets from the cursor and move forward with
 * Advance. CreateToken then cuts the text from the token start up to the cursor. Discard instead
 * drops the consumed text so it joins no token.
 */
namespace Velvizo.Execution.Lexing
{
	public sealed class TextReader
	{
		private readonly string _source;
		private readonly int _size;
		private int _position;
		private int _line;
		private int _column;
		/// <summary>
		/// Line, column and start index of the pending token; all three are reset after each
		/// CreateToken or Discard.
		/// </summary>
		private int _tokenRow;
		private int _tokenCol;
		private int _lastPositionOut;
		private readonly TokenFactory _factory;
		public TextReader(string source)
		{
			_tokenRow=1;
			_tokenCol=1;
			_factory=new TokenFactory();
			_source=source;
			_size=source.Length;
			_position=0;
			_line=1;
			_column=1;
		}
		
		/// <summary>
		/// There is no bounds check, so reading past the end throws; test EOF(offset) first, as
		/// LexerTree does.
		/// </summary>
		public char GetCharacter(int offset)
		{
			return _source[_position+offset];
		}
		
		public bool EOF()
		{
			return EOF(0);
		}

		public bool EOF(int offset)
		{
			return _position+offset>=_size;
		}
		
		public void Advance()
		{
			// A newline moves to column 1 of the next line; every other character counts as one
			// column.
			if(_source[_position]=='\n')
			{
				_line++;
				_column=1;
			}
			else
			{
				_column++;
			}
			_position++;
		}

		public void Discard(int chars)
		{
			Advance(chars);
			_tokenRow=_line;
			_tokenCol=_column;
			_lastPositionOut=_position;
		}
		
		public void Advance(int steps)
		{
			for(var i=0;i<steps;i++) Advance();
		}

		public IToken CreateToken(TokenTypes type)
		{
			var start=_lastPositionOut;
			var length=_position-_lastPositionOut;
			var text=_source.Substring(start,length);
			var token=_factory.CreateToken(type,start,text,_tokenRow,_tokenCol);
			_tokenRow=_line;
			_tokenCol=_column;
			_lastPositionOut=_position;
			return token;
		}

		public string ReadWord(int characters)
		{
			var word=_source.Substring(_position,characters);
			Advance(characters);
			return word;
		}
		
		public string PeekWord(int characters)
		{
			return _source.Substring(_position,characters);
		}

		/// <summary>
		/// Searches from cursor+offset and returns the distance from the cursor to the next c, or
		/// -1 if there is none.
		/// </summary>
		public int FindNext(char c,int offset)
		{
			int n=_source.IndexOf(c,_position+offset);
			return n==-1 ? -1 : n-_position;
		}
	}
}
