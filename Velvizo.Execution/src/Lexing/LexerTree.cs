/*
 * Character trie that maps keyword and symbol spellings to token types. AddKeyword builds one node
 * per character of a spelling. TryGetToken walks the trie by peeking at offsets from the reader's
 * cursor without consuming anything, and advances the reader only once a match is chosen.
 */
using System.Collections.Generic;

namespace Velvizo.Execution.Lexing
{
	internal sealed class LexerTree
	{
		/// <summary>
		/// Token type for the spelling that ends at this node; it is compared against TokenNone to
		/// tell whether any spelling ends here or the node only continues longer ones.
		/// </summary>
		private TokenTypes _result;
		private readonly Dictionary<char,LexerTree> _children;

		public LexerTree()
		{
			_children=new Dictionary<char,LexerTree>();
		}

		public void AddKeyword(string keyword,TokenTypes token)
		{
			AddKeywordInternal(keyword,token,0);
		}

		private void AddKeywordInternal(string keyword,TokenTypes token,int offset)
		{
			if(offset<keyword.Length)
			{
				var character=keyword[offset];
				if(_children.TryGetValue(character,out var child))
				{
					child.AddKeywordInternal(keyword,token,offset+1);
				}
				else
				{
					child=new LexerTree();
					child.AddKeywordInternal(keyword,token,offset+1);
					_children.Add(character,child);
				}
			}
			else
			{
				_result=token;
			}
		}

		public bool TryGetToken(TextReader reader,out TokenTypes token)
		{
			return TryGetTokenInternal(reader,out token,0);
		}

		private bool TryGetTokenInternal(TextReader reader,out TokenTypes token,int offset)
		{
			if(reader.EOF(offset))
				return TryGetTokenEof(reader,out token,offset);
			return TryGetTokenNotEof(reader,out token,offset);
		}

		/// <summary>
		/// Input ended during the walk: the node's token is accepted if a spelling ends here,
		/// otherwise TokenEOF is reported, and true is returned in both cases.
		/// </summary>
		private bool TryGetTokenEof(TextReader reader,out TokenTypes token,int offset)
		{
			if(_result!=TokenTypes.TokenNone)
			{
				token=_result;
				reader.Advance(offset);
			}
			else
			{
				token=TokenTypes.TokenEOF;
			}
			return true;
		}

		private bool TryGetTokenNotEof(TextReader reader,out TokenTypes token,int offset)
		{
			var character=reader.GetCharacter(offset);
			if(_children.TryGetValue(character,out var child))
			{
				return child.TryGetTokenInternal(reader,out token,offset+1);
			}
			// No child matches the next character, so the spelling ending at this node is taken;
			// with '<' and '<=' registered, input '<x' descends to '<', fails on 'x', advances one
			// character and returns '<'.
			if(_result!=TokenTypes.TokenNone)
			{
				reader.Advance(offset);
				token=_result;
				return true;
			}
			token=TokenTypes.TokenNone;
			return false;
		}
	}
}
