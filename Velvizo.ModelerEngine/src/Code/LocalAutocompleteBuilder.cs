using System;
using System.Collections.Generic;
using Velvizo.CommonUI.Reference;
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.Execution.Lexing;
using Velvizo.Execution.Services;
using Velvizo.Execution.SyntaxTree.Blocks;
using Velvizo.Execution.SyntaxTree.Interfaces;
using Velvizo.ModelerEngine.Tables;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Code
{
   /// <summary>
   /// Crea los datos de autocompletado para un código local (función/método/trigger).
   /// Identifica el contexto (sección actual, cursor, elemento) y devuelve
   /// los identificadores visibles en ese ámbito.
   /// </summary>
   internal sealed class LocalAutocompleteBuilder
   {
      private readonly Parameters _param;
      private SortedDictionary<string, AutocompleteEntryType> _set;
      private ScopeReader _reader;
      
      /// <param name="parameters"></param>
      public LocalAutocompleteBuilder(Parameters parameters)
      {
         _param = parameters;
      }
      
      /// <summary>
      /// Ejecuta el autocompletado para el contexto en SelectionStart.
      /// </summary>
      /// <param name="db"></param>
      public void Build(IConnection db)
      {
         _set = new SortedDictionary<string, AutocompleteEntryType>();
         // Only the text before the last dot is resolved; the part after it is the partial name
         // being typed. For "cur.Fk.Na" the left side is "cur.Fk".
         int segmentIndex = _param.Word.LastIndexOf('.');
         
         // A word that starts with a dot (index 0) falls through both branches and adds nothing,
         // leaving Results untouched.
         if (segmentIndex == -1)
         {
            BuildFullLocalScope();
         }
         else if (segmentIndex > 0)
         {
            var leftSide = _param.Word.Substring(0, segmentIndex);
            BuildSegmentScope(db, leftSide);
         }
      }
      
      /// <summary>
      /// Dentro de un código local, sin punto: determina la sección actual y delega.
      /// </summary>
      private void BuildFullLocalScope()
      {
         _reader = new ScopeReader(_param.Source, _param.SelectionStart, _param.ModuleName, _param.IsForm);
         // Section types other than Element and Regular add no suggestions at all.
         TextSectionType sectionType = _reader.CurrentSectionType();
         
         if (sectionType == TextSectionType.EventElement)
         {
            // Dentro de un evento de elemento: solo IDs de elementos
            AddElementIdsOnly();
            return;
         }
         
         if (sectionType == TextSectionType.Regular)
         {
            AddRegularIdentifiers();
         }
      }
      
      /// <summary>
      /// Caso especial: dentro de un evento de elemento.
      /// Solo se sugieren IDs de elementos (y los propios eventos).
      /// </summary>
      private void AddElementIdsOnly()
      {
         AddFormEvents();
         AddElementIds();
         PrintSet();
      }
      
      /// <summary>
      /// Caso general: dentro de código regular.
      /// </summary>
      private void AddRegularIdentifiers()
      {
         // BuildRegularScope must run before the Constants, Functions, Variables and Cursors lists
         // are read, since they are read from the reader right after it.
         _reader.BuildRegularScope();
         
         // Keywords go in first because they are added with SortedDictionary.Add directly; a later
         // constant, function, variable, cursor or element id with the same name is skipped by
         // AddEntry.
         AddLanguageKeywords();
         AddConstants();
         AddFunctions();
         AddLocalVariables();
         AddCursors();
         AddElementIds();
         
         PrintSet();
      }
      
      /// <summary>
      /// Results are appended in the dictionary's ordinal key order, so suggestions come out sorted
      /// and without duplicate names; the list is never cleared here.
      /// </summary>
      private void PrintSet()
      {
         foreach (var entry in _set)
         {
            _param.Results.Add(new AutocompleteEntry(entry.Key, entry.Value));
         }
      }
      
      /// <summary>
      /// Constantes locales declaradas en secciones CONSTS.
      /// </summary>
      private void AddConstants()
      {
         foreach (var constant in _reader.Constants)
         {
            AddEntry(constant.Identifier, AutocompleteEntryType.Constant);
         }
      }
      
      /// <summary>
      /// Funciones locales definidas en el código actual.
      /// </summary>
      private void AddFunctions()
      {
         foreach (Function function in _reader.Functions)
         {
            AddEntry(function.Identifier, AutocompleteEntryType.Function);
         }
      }
      
      /// <summary>
      /// Variables locales declaradas en secciones VARS.
      /// </summary>
      private void AddLocalVariables()
      {
         foreach (var variable in _reader.Variables)
         {
            AddEntry(variable, AutocompleteEntryType.Variable);
         }
      }
      
      /// <summary>
      /// Cursores locales declarados en secciones VARS.
      /// </summary>
      private void AddCursors()
      {
         foreach (IFieldStatement cursor in _reader.Cursors)
         {
            AddEntry(cursor.CursorName, AutocompleteEntryType.Cursor);
         }
      }
      
      /// <summary>
      /// Añade los eventos virtuales de formulario (_Init, _Close, _Cancel).
      /// </summary>
      private void AddFormEvents()
      {
         // Form events are offered only when a form element dictionary is present, even if it is
         // empty.
         if (_param.Elements != null)
         {
            AddEntry("_Init", AutocompleteEntryType.ElementEvent);
            AddEntry("_Close", AutocompleteEntryType.ElementEvent);
            AddEntry("_Cancel", AutocompleteEntryType.ElementEvent);
         }
      }
      
      /// <summary>
      /// Añade los IDs de elementos del formulario actual.
      /// </summary>
      private void AddElementIds()
      {
         if (_param.Elements != null)
         {
            foreach (string elementId in _param.Elements.Keys)
            {
               AddEntry(elementId, AutocompleteEntryType.Element);
            }
         }
      }
      
      /// <summary>
      /// Añade una entrada al conjunto si no es en blanco.
      /// </summary>
      /// <param name="name"></param>
      /// <param name="type"></param>
      private void AddEntry(string name, AutocompleteEntryType type)
      {
         // Blank or null names are skipped, and a name already in the set keeps its first entry;
         // duplicates are not merged.
         if (!String.IsNullOrWhiteSpace(name) && !_set.ContainsKey(name))
         {
            _set.Add(name, type);
         }
      }
      
      /// <summary>
      /// Resuelve autocompletado para un segmento de la parte izquierda del punto.
      /// Puede ser un cursor, una tabla, o un elemento de formulario.
      /// </summary>
      /// <param name="db"></param>
      /// <param name="leftSide"></param>
      private void BuildSegmentScope(IConnection db, string leftSide)
      {
         ReadSegment(leftSide, out string segment, out string tail);
         
         // A fresh reader is built without BuildRegularScope; IsCursorScope is relied on to find
         // the cursor declaration on its own.
         var reader = new ScopeReader(_param.Source, _param.SelectionStart, _param.ModuleName, _param.IsForm);
         
         // Cursors take priority: a segment that names both a local cursor and a form element is
         // resolved as a cursor.
         if (IsCursorSegment(segment, reader, out long tableId))
         {
            ProcessCursorSegment(db, tableId, tail);
            return;
         }
         
         if (IsElementSegment(segment))
         {
            // The whole left side, not just the first segment, is passed on, so the element
            // builder sees the full dotted path such as "btn.Style".
            ProcessElementSegment(leftSide);
         }
      }
      
      /// <summary>
      /// Determina si un segmento corresponde al nombre de un cursor local.
      /// Si lo es, devuelve el ID de tabla de la tabla asociada al cursor.
      /// </summary>
      /// <param name="segment"></param>
      /// <param name="reader"></param>
      /// <param name="tableId"></param>
      private bool IsCursorSegment(string segment, ScopeReader reader, out long tableId)
      {
         tableId = 0;
         
         // Short-circuit order matters: the table id lookup runs only after the cursor is found
         // and its table identifier parses. On any failure tableId stays 0 and the method returns
         // false.
         return
            reader.IsCursorScope(segment, out var cursor) &&
            Descriptor.TryParsePartial(cursor.TableIdentifier, out var descriptor) &&
            ModuleAutocompleteBuilder.TryGetTableId(_param.Service, _param.PackageId, descriptor, out tableId);
      }
      
      /// <summary>
      /// Determina si un segmento corresponde al ID de un elemento del formulario actual.
      /// </summary>
      /// <param name="segment"></param>
      private bool IsElementSegment(string segment)
      {
         return _param.Elements != null && _param.Elements.ContainsKey(segment);
      }
      
      /// <summary>
      /// Procesa un segmento que resultó ser un elemento del formulario actual.
      /// </summary>
      /// <param name="segment"></param>
      private void ProcessElementSegment(string segment)
      {
         var builder = new ElementAutocompleteBuilder(_param.Source, _param.SelectionStart, _param.Elements, _set);
         builder.Build(segment);
         PrintSet();
      }
      
      /// <summary>
      /// Añade las palabras reservadas del lenguaje al conjunto de autocompletado.
      /// </summary>
      private void AddLanguageKeywords()
      {
         var vocabulary = new Vocabulary();
         
         foreach (string keyword in vocabulary.Keywords)
         {
            _set.Add(keyword, AutocompleteEntryType.Keyword);
         }
      }
      
      /// <summary>
      /// Separa la primera sección del resto usando '.' como separador.
      /// </summary>
      private static void ReadSegment(string leftSide, out string segment, out string tail)
      {
         // Splits at the first dot: "a.b.c" gives segment "a" and tail "b.c"; with no dot the tail
         // is empty.
         int index = leftSide.IndexOf('.');
         
         if (index == -1)
         {
            segment = leftSide;
            tail = "";
         }
         else
         {
            segment = leftSide.Substring(0, index);
            tail = leftSide.Substring(index + 1);
         }
      }
      
      /// <summary>
      /// Procesa la parte izquierda de un código en el que está el cursor.
      /// </summary>
      /// <param name="db"></param>
      /// <param name="tableId"></param>
      /// <param name="tail"></param>
      private void ProcessCursorSegment(IConnection db, long tableId, string tail)
      {
         // An empty tail means the path ends at this table, so its fields are listed. Each
         // non-empty segment is followed as a relation name, one table per recursion level, so
         // "cur.Fk1.Fk2" goes two relations deep.
         if (String.IsNullOrEmpty(tail))
         {
            var builder = new TableAutocompleteBuilder(_param.Results, tableId);
            builder.LoadTableMembers(db);
            return;
         }
         
         ReadSegment(tail, out string fkName, out string remainder);
         
         // An unknown relation name ends the walk without adding any results.
         if (TryGetForeignKey(db,tableId, fkName, out int tableToId))
         {
            ProcessCursorSegment(db, tableToId, remainder);
         }
      }
      
      /// <summary>
      /// Obtiene la tabla destino de una relación (FK) entre tablas en el modelo de datos.
      /// </summary>
      /// <param name="db"></param>
      /// <param name="modelTableId">ID de la tabla de origen.</param>
      /// <param name="fkName">Nombre de la relación.</param>
      /// <param name="tableToId">ID de la tabla destino.</param>
      private bool TryGetForeignKey(IConnection db,long modelTableId, string fkName, out int tableToId)
      {
         long foreignKeyTableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ForeignKey);
         
         // Only the first matching relation row is read; if several share the name, the one the
         // cursor returns first wins.
         using (var cursor = db.CreateCursor(foreignKeyTableId, 0, 1))
         {
            cursor.Specs.AddField(4);
            cursor.Specs.AddEqualCondition(1, modelTableId);
            cursor.Specs.AddEqualCondition(3, fkName);
            
            cursor.Open();
            
            if (cursor.Next())
            {
               // Index 1 refers to the single field selected with AddField(4), not to the
               // condition column 1.
               cursor.Read(1, out tableToId);
               return true;
            }
            else
            {
               tableToId = 0;
               return false;
            }
         }
      }
      
      /// <summary>
      /// Parámetros para la creación de autocompletado local.
      /// </summary>
      public class Parameters
      {
         /// <summary>
         /// Fachada de servicios.
         /// </summary>
         public Velvizo.ModelerEngine.Front.Service Service { get; set; }
         
         /// <summary>
         /// Lista de resultados.
         /// </summary>
         public List<AutocompleteEntry> Results { get; set; }
         
         /// <summary>
         /// True si se genera autocompletado para un formulario.
         /// </summary>
         public bool IsForm { get; set; }
         
         /// <summary>
         /// Diccionario de elementos de un formulario. Clave=elemento, valor=tipo de element.
         /// </summary>
         public Dictionary<string, HtmlElementType> Elements { get; set; }
         
         /// <summary>
         /// Si es autocompletado de un código de tabla, identificador de la tabla.
         /// </summary>
         public long ModuleId { get; set; }
         
         /// <summary>
         /// Si es autocompletado de un código de tabla, identificador del paquete que contiene a la tabla.
         /// </summary>
         public long PackageId { get; set; }
         
         /// <summary>
         /// Si es autocompletado de un código de tabla, nombre de la tabla.
         /// </summary>
         public string ModuleName { get; set; }
         
         /// <summary>
         /// Código fuente.
         /// </summary>
         public string Source { get; set; }
         
         /// <summary>
         /// Posición en el código.
         /// </summary>
         public int SelectionStart { get; set; }
         
         /// <summary>
         /// Palabra entre inicio de línea y posición en el código.
         /// </summary>
         public string Word { get; set; }
      }
   }
}
