using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Velvizo.ModelerEngine.Code
{
   /// <summary>
   /// Búsqueda/sustitución de código dentro de un documento.
   /// </summary>
   internal sealed class LocalSearcher
   {
      private readonly DocumentSearchParameters _parameters;
      
      /// <summary>
      /// Parámetros de la búsqueda.
      /// </summary>
      public DocumentSearchParameters Parameters => _parameters;
      
      /// <param name="parameters">Parámetros de la búsqueda.</param>
      public LocalSearcher(DocumentSearchParameters parameters)
      {
         _parameters = parameters;
      }
      
      /// <summary>
      /// Realiza la búsqueda y devuelve las coincidencias encontradas.
      /// </summary>
      public IEnumerable<SearchResult> Search()
      {
         if (IsEmptySearch())
         {
            // An empty term or empty code yields no results, so Find, FindPrevious and Replace all
            // see an empty sequence.
            return Array.Empty<SearchResult>();
         }
         else if (Parameters.MatchRegex)
         {
            return SearchRegex();
         }
         else
         {
            return SearchNonRegex();
         }
         
      }
      
      /// <summary>
      /// True si los parámetros realmente no buscan nada.
      /// </summary>
      private bool IsEmptySearch()
      {
         return
            String.IsNullOrEmpty(Parameters.Term) ||
            String.IsNullOrEmpty(Parameters.Code);
      }
      
      /// <summary>
      /// Localiza la siguiente o la anterior coincidencia respecto a la posición actual.
      /// </summary>
      /// <param name="direction">Si se busca adelante o hacia atrás.</param>
      /// <param name="result">Resultado, si lo hay.</param>
      public bool Find(SearchDirection direction, out SearchResult result)
      {
         if (direction == SearchDirection.Forward)
         {
            return FindNext(out result);
         }
         else
         {
            return FindPrevious(out result);
         }
      }
      
      /// <summary>
      /// Localiza la siguiente coincidencia, según los parámetros de búsqueda.
      /// </summary>
      public bool FindNext(out SearchResult result)
      {
         // Returns the first match of a lazily evaluated sequence, so the search stops as soon as
         // one result is produced.
         foreach (var searchResult in Search())
         {
            result = searchResult;
            return true;
         }
         
         result = null;
         return false;
      }
      
      /// <summary>
      /// Localiza la coincidencia anterior a la posición actual.
      /// </summary>
      /// <param name="result">Resultado, si lo hay.</param>
      public bool FindPrevious(out SearchResult result)
      {
         result = null;
         
         // Walks every match up to the end of the range and keeps the last, so "previous" means
         // the last match before End, not before the caret.
         foreach (var searchResult in Search())
         {
            result = searchResult;
         }
         
         return result != null;
      }
      
      /// <summary>
      /// Realiza una búsqueda mediante expresión regular.
      /// </summary>
      private IEnumerable<SearchResult> SearchRegex()
      {
         if (TryCreateRegex(out Regex regex))
         {
            var segment = GetCodeSegment();
            
            // Matches are found inside the substring, so Index is relative to Start; Start is
            // added back to give a document position.
            foreach (Match match in regex.Matches(segment))
            {
               // Word boundaries are tested against the substring, so a match touching the edge of
               // the range counts as a full word even if the surrounding document text continues.
               if (Parameters.MatchWord == false || ResultIsFullWord(segment, match.Index, match.Length))
               {
                  yield return new SearchResult {Length = match.Length, Position = match.Index + Parameters.Start};
               }
            }
         }
      }
      
      /// <summary>
      /// Devuelve la porción de código a analizar.
      /// </summary>
      private string GetCodeSegment()
      {
         // The full text is used only when End is the last index (Length - 1). Otherwise Substring
         // takes End - Start + 1 characters, so the character at End is included; with Start 2 and
         // End 5 that is indexes 2 to 5.
         bool returnFullCode = Parameters.Start == 0 && Parameters.End == Parameters.Code.Length - 1;
         
         if (returnFullCode)
         {
            return Parameters.Code;
         }
         else
         {
            var count = Parameters.End - Parameters.Start + 1;
            return Parameters.Code.Substring(Parameters.Start, count);
         }
      }
      
      /// <summary>
      /// Indica si una coincidencia está delimitada por separadores.
      /// </summary>
      /// <param name="start">Índice inicial en el código.</param>
      /// <param name="len">Longitud encontrada.</param>
      /// <param name="code"></param>
      private bool ResultIsFullWord(string code, int start, int len)
      {
         return IsSeparator(code, start - 1) && IsSeparator(code, start + len);
      }
      
      /// <summary>
      /// Indica si un carácter en cierta posición es un separador o está
      /// fuera de la cadena.
      /// </summary>
      /// <param name="index"></param>
      /// <param name="code"></param>
      private bool IsSeparator(string code, int index)
      {
         // Positions outside the text count as separators, so a match at the very start or end of
         // the scanned text can be a full word.
         if (index < 0 || index >= code.Length)
         {
            return true;
         }
         
         char ch = code[index];
         
         // Only these characters delimit words; other punctuation counts as part of a word.
         switch (ch)
         {
            case ' ' :
            case '.' :
            case ',' :
            case '[' :
            case ']' :
            case '(' :
            case ')' :
            case ';' :
            case '\t' :
            case '\r' :
            case '\n' : return true;
            default : return false;
         }
      }
      
      /// <summary>
      /// Intenta crear un objeto regex.
      /// </summary>
      /// <param name="regex"></param>
      private bool TryCreateRegex(out Regex regex)
      {
         // An invalid pattern makes the constructor throw ArgumentException, and it is caught so
         // that a bad pattern yields no matches instead of an error.
         try
         {
            if (Parameters.MatchCase)
            {
               regex = new Regex(Parameters.Term);
            }
            else
            {
               regex = new Regex(Parameters.Term, RegexOptions.IgnoreCase);
            }
            
            return true;
         }
         catch (ArgumentException)
         {
            regex = null;
            return false;
         }
      }
      
      /// <summary>
      /// Realiza una búsqueda sin expresión regular.
      /// </summary>
      private IEnumerable<SearchResult> SearchNonRegex()
      {
         int index = -1;
         
         for (
            int cursor = Parameters.Start,  end = Parameters.End;
            ;
            cursor = index + Parameters.Term.Length)
         {
            index = FindNext(cursor);
            
            // The test is on the match start only: a match that starts at or before End is kept
            // even if it runs past End.
            if (index == -1 || index > end)
            {
               break;
            }
            
            // Unlike the regex path, word boundaries here are checked against the whole document,
            // so text just outside the range counts.
            if (Parameters.MatchWord && !ResultIsFullWord(Parameters.Code, index, Parameters.Term.Length))
            {
               continue;
            }
            
            yield return new SearchResult {Position = index, Length = Parameters.Term.Length};
         }
      }
      
      /// <summary>
      /// Busca la siguiente ocurrencia desde cierta posición, o -1 si no la hay.
      /// </summary>
      /// <param name="cursor"></param>
      private int FindNext(int cursor)
      {
         if (cursor >= Parameters.Code.Length)
         {
            return -1;
         }
         
         if (Parameters.MatchCase)
         {
            return Parameters.Code.IndexOf(Parameters.Term, cursor);
         }
         else
         {
            // When case is ignored the comparison uses the current culture, so results can vary
            // with the user's locale.
            return Parameters.Code.IndexOf(Parameters.Term, cursor, StringComparison.CurrentCultureIgnoreCase);
         }
      }
      
      /// <summary>
      /// Sustituye las ocurrencias de "Term" por Replacement.
      /// </summary>
      public string Replace(out int replacementCount)
      {
         string code = Parameters.Code;
         replacementCount = 0;
         
         var build = new StringBuilder();
         int lastPosition = 0;
         
         foreach (var searchResult in Search())
         {
            replacementCount++;
            
            // Assumes results come in ascending, non-overlapping order; a gap copies the original
            // text between matches unchanged.
            if (searchResult.Position > lastPosition)
            {
               int count = searchResult.Position - lastPosition;
               string segment = code.Substring(lastPosition, count);
               build.Append(segment);
            }
            
            build.Append(Parameters.Replacement);
            lastPosition = searchResult.Position + searchResult.Length;
         }
         
         // Copies whatever follows the last match; with no matches the whole code is returned
         // unchanged and the count is 0.
         if (code.Length > lastPosition)
         {
            int count = code.Length - lastPosition;
            string segment = code.Substring(lastPosition, count);
            build.Append(segment);
         }
         
         return build.ToString();
      }
   }
}
