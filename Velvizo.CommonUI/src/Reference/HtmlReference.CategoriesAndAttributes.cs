/*
 * Builds the static lookup tables behind HtmlReference. AddPropertyMetadata inserts one CSS
 * property's metadata into _properties, which must already hold a dictionary, and throws if that
 * property was registered before. LoadElementCategories and LoadAttributes each build a new
 * dictionary and assign it, so calling one again replaces the earlier table instead of adding to
 * it. Every table is filled through Dictionary.Add, directly or through a collection initializer,
 * so a repeated key throws ArgumentException while the table is built. A key missing from a table
 * makes a later indexer lookup throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.CommonUI.Reference
{
	public sealed partial class HtmlReference
    {
        /// <summary>
        /// Método para añadir datos de propiedades CSS a la caché <see cref="_properties" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddPropertyMetadata(CssProperty property, String code, String values, String help)
        {
            // Each property is registered through Dictionary.Add, so registering the same
            // CssProperty a second time throws ArgumentException instead of replacing the earlier
            // metadata. _properties must already hold a dictionary before the first call, or the
            // call throws NullReferenceException. The property is stored both as the key and
            // inside the CssPropertyMetadata, so the entry found for a key always describes that
            // same property. The code, values and help strings are passed through unchanged, with
            // no checks here for null or empty text.
            _properties.Add(property, new CssPropertyMetadata(property, code, values, help));
        }

        /// <summary>
        /// Método para inicializar las categorías de elemento HTML del listado
        /// <see cref="_elementCategories" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadElementCategories()
        {
            // The collection initializer calls Add for each pair, so it holds one entry per
            // category, ten in all. The whole dictionary is built first and only then assigned, so
            // _elementCategories never points at a partly filled table. Each key is also the first
            // argument to its HtmlElementCategoryMetadata, so the entry found for a category
            // describes that same category. The second and third strings go into the metadata
            // unchanged, and several entries repeat the same text. A category not listed here has
            // no entry, and looking it up with the indexer throws KeyNotFoundException.
            _elementCategories = new Dictionary<HtmlElementCategory, HtmlElementCategoryMetadata>
            {
                // meta elements
                { HtmlElementCategory.Metadata              , new HtmlElementCategoryMetadata(HtmlElementCategory.Metadata          , "term", "Metadata"    )},

                // sectioning
                { HtmlElementCategory.Sectioning            , new HtmlElementCategoryMetadata(HtmlElementCategory.Sectioning        , "time", "Sectioning"  )},

                // text content
                { HtmlElementCategory.Text                  , new HtmlElementCategoryMetadata(HtmlElementCategory.Text              , "date", "Text content")},
                { HtmlElementCategory.InlineText            , new HtmlElementCategoryMetadata(HtmlElementCategory.InlineText        , "when", "Inline text" )},

                // embedded content
                { HtmlElementCategory.Embedded              , new HtmlElementCategoryMetadata(HtmlElementCategory.Embedded          , "term", "Metadata"    )},

                // scripting
                { HtmlElementCategory.Scripting             , new HtmlElementCategoryMetadata(HtmlElementCategory.Scripting         , "time", "Metadata"    )},

                // demarcating
                { HtmlElementCategory.Demarcating           , new HtmlElementCategoryMetadata(HtmlElementCategory.Demarcating       , "date", "Metadata"    )},

                // table
                { HtmlElementCategory.Table                 , new HtmlElementCategoryMetadata(HtmlElementCategory.Table             , "when", "Metadata"    )},


                // forms
                { HtmlElementCategory.Forms                 , new HtmlElementCategoryMetadata(HtmlElementCategory.Forms             , "date", "Metadata"    )},

                // interactive
                { HtmlElementCategory.Interactive           , new HtmlElementCategoryMetadata(HtmlElementCategory.Interactive       , "when", "Metadata"    )},
            };
        }

        /// <summary>
        /// Método para inicializar los atributos HTML del listado <see cref="_attributes" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadAttributes()
        {
            // Each value is the attribute member's name written out with the same casing, not
            // converted to lower case: HtmlAttribute.HRefLang maps to "HRefLang" and
            // HtmlAttribute.OnCanPlayThrough maps to "OnCanPlayThrough". Like the category table,
            // the dictionary is built in full before it is assigned, and a repeated key would make
            // the initializer's Add throw ArgumentException. A member not listed has no entry, and
            // the indexer throws KeyNotFoundException for it.
            _attributes = new Dictionary<HtmlAttribute, String>
            {
                { HtmlAttribute.Accept         , "Accept"          },
                { HtmlAttribute.AcceptCharset  , "AcceptCharset"   },
                { HtmlAttribute.AccessKey      , "AccessKey"       },
                { HtmlAttribute.Action         , "Action"          },
                { HtmlAttribute.Alt            , "Alt"             },
                { HtmlAttribute.Async          , "Async"           },
                { HtmlAttribute.AutoComplete   , "AutoComplete"    },
                { HtmlAttribute.AutoFocus      , "AutoFocus"       },
                { HtmlAttribute.Autoplay       , "Autoplay"        },
                { HtmlAttribute.Challenge      , "Challenge"       },
                { HtmlAttribute.Charset        , "Charset"         },
                { HtmlAttribute.Checked        , "Checked"         },
                { HtmlAttribute.Cite           , "Cite"            },
                { HtmlAttribute.Class          , "Class"           },
                { HtmlAttribute.Cols           , "Cols"            },
                { HtmlAttribute.ColSpan        , "ColSpan"         },
                { HtmlAttribute.Content        , "Content"         },
                { HtmlAttribute.ContentEditable, "ContentEditable" },
                { HtmlAttribute.ContextMenu    , "ContextMenu"     },
                { HtmlAttribute.Controls       , "Controls"        },
                { HtmlAttribute.Coords         , "Coords"          },
                { HtmlAttribute.Data           , "Data"            },
                { HtmlAttribute.Datetime       , "Datetime"        },
                { HtmlAttribute.Default        , "Default"         },
                { HtmlAttribute.Defer          , "Defer"           },
                { HtmlAttribute.Dir            , "Dir"             },
                { HtmlAttribute.Dirname        , "Dirname"         },
                { HtmlAttribute.Disabled       , "Disabled"        },
                { HtmlAttribute.Download       , "Download"        },
                { HtmlAttribute.Draggable      , "Draggable"       },
                { HtmlAttribute.DropZone       , "DropZone"        },
                { HtmlAttribute.EncType        , "EncType"         },
                { HtmlAttribute.For            , "For"             },
                { HtmlAttribute.Form           , "Form"            },
                { HtmlAttribute.FormAction     , "FormAction"      },
                { HtmlAttribute.Headers        , "Headers"         },
                { HtmlAttribute.Height         , "Height"          },
                { HtmlAttribute.Hidden         , "Hidden"          },
                { HtmlAttribute.High           , "High"            },
                { HtmlAttribute.Href           , "Href"            },
                { HtmlAttribute.HRefLang       , "HRefLang"        },
                { HtmlAttribute.HttpEquiv      , "HttpEquiv"       },
                { HtmlAttribute.Id             , "Id"              },
                { HtmlAttribute.IsMap          , "IsMap"           },
                { HtmlAttribute.KeyType        , "KeyType"         },
                { HtmlAttribute.Kind           , "Kind"            },
                { HtmlAttribute.Label          , "Label"           },
                { HtmlAttribute.Lang           , "Lang"            },
                { HtmlAttribute.List           , "List"            },
                { HtmlAttribute.Loop           , "Loop"            },
                { HtmlAttribute.Low            , "Low"             },
                { HtmlAttribute.Max            , "Max"             },
                { HtmlAttribute.MaxLength      , "MaxLength"       },
                { HtmlAttribute.Media          , "Media"           },
                { HtmlAttribute.Method         , "Method"          },
                { HtmlAttribute.Min            , "Min"             },
                { HtmlAttribute.Multiple       , "Multiple"        },
                { HtmlAttribute.Muted          , "Muted"           },
                { HtmlAttribute.Name           , "Name"            },
                { HtmlAttribute.NoValidate     , "NoValidate"      },
                { HtmlAttribute.Open           , "Open"            },
                { HtmlAttribute.Optimum        , "Optimum"         },
                { HtmlAttribute.Pattern        , "Pattern"         },
                { HtmlAttribute.Placeholder    , "Placeholder"     },
                { HtmlAttribute.Poster         , "Poster"          },
                { HtmlAttribute.Preload        , "Preload"         },
                { HtmlAttribute.Readonly       , "Readonly"        },
                { HtmlAttribute.Rel            , "Rel"             },
                { HtmlAttribute.Required       , "Required"        },
                { HtmlAttribute.Reversed       , "Reversed"        },
                { HtmlAttribute.Rows           , "Rows"            },
                { HtmlAttribute.RowSpan        , "RowSpan"         },
                { HtmlAttribute.Sandbox        , "Sandbox"         },
                { HtmlAttribute.Scope          , "Scope"           },
                { HtmlAttribute.Scoped         , "Scoped"          },
                { HtmlAttribute.Selected       , "Selected"        },
                { HtmlAttribute.Shape          , "Shape"           },
                { HtmlAttribute.Size           , "Size"            },
                { HtmlAttribute.Sizes          , "Sizes"           },
                { HtmlAttribute.Span           , "Span"            },
                { HtmlAttribute.SpellCheck     , "SpellCheck"      },
                { HtmlAttribute.Src            , "Src"             },
                { HtmlAttribute.SrcDoc         , "SrcDoc"          },
                { HtmlAttribute.SrcLang        , "SrcLang"         },
                { HtmlAttribute.SrcSet         , "SrcSet"          },
                { HtmlAttribute.Start          , "Start"           },
                { HtmlAttribute.Step           , "Step"            },
                { HtmlAttribute.Style          , "Style"           },
                { HtmlAttribute.TabIndex       , "TabIndex"        },
                { HtmlAttribute.Target         , "Target"          },
                { HtmlAttribute.Title          , "Title"           },
                { HtmlAttribute.Translate      , "Translate"       },
                { HtmlAttribute.Type           , "Type"            },
                { HtmlAttribute.UseMap         , "UseMap"          },
                { HtmlAttribute.Value          , "Value"           },
                { HtmlAttribute.Width          , "Width"           },
                { HtmlAttribute.Wrap           , "Wrap"            },
                { HtmlAttribute.OnAbort        , "OnAbort"         },
                { HtmlAttribute.OnAfterPrint   , "OnAfterPrint"    },
                { HtmlAttribute.OnBeforePrint  , "OnBeforePrint"   },
                { HtmlAttribute.OnBeforeUnload , "OnBeforeUnload"  },
                { HtmlAttribute.OnBlur         , "OnBlur"          },
                { HtmlAttribute.OnCanPlay      , "OnCanPlay"       },
                { HtmlAttribute.OnCanPlayThrough, "OnCanPlayThrough" },
                { HtmlAttribute.OnChange       , "OnChange"        },
                { HtmlAttribute.OnClick        , "OnClick"         },
                { HtmlAttribute.OnContextMenu  , "OnContextMenu"   },
                { HtmlAttribute.OnCopy         , "OnCopy"          },
                { HtmlAttribute.OnCueChange    , "OnCueChange"     },
                { HtmlAttribute.OnCut          , "OnCut"           },
                { HtmlAttribute.OnDblClick     , "OnDblClick"      },
                { HtmlAttribute.OnDrag         , "OnDrag"          },
                { HtmlAttribute.OnDragEnd      , "OnDragEnd"       },
                { HtmlAttribute.OnDragEnter    , "OnDragEnter"     },
                { HtmlAttribute.OnDragLeave    , "OnDragLeave"     },
                { HtmlAttribute.OnDragOver     , "OnDragOver"      },
                { HtmlAttribute.OnDragStart    , "OnDragStart"     },
                { HtmlAttribute.OnDrop         , "OnDrop"          },
                { HtmlAttribute.OnDurationChange, "OnDurationChange" },
                { HtmlAttribute.OnEmptied      , "OnEmptied"       },
                { HtmlAttribute.OnEnded        , "OnEnded"         },
                { HtmlAttribute.OnError        , "OnError"         },
                { HtmlAttribute.OnFocus        , "OnFocus"         },
                { HtmlAttribute.OnHashChange   , "OnHashChange"    },
                { HtmlAttribute.OnInput        , "OnInput"         },
                { HtmlAttribute.OnInvalid      , "OnInvalid"       },
                { HtmlAttribute.OnKeyDown      , "OnKeyDown"       },
                { HtmlAttribute.OnKeyPress     , "OnKeyPress"      },
                { HtmlAttribute.OnKeyUp        , "OnKeyUp"         },
                { HtmlAttribute.OnLoad         , "OnLoad"          },
                { HtmlAttribute.OnLoadedData   , "OnLoadedData"    },
                { HtmlAttribute.OnLoadedMetadata, "OnLoadedMetadata" },
                { HtmlAttribute.OnLoadStart    , "OnLoadStart"     },
                { HtmlAttribute.OnMouseDown    , "OnMouseDown"     },
                { HtmlAttribute.OnMouseMove    , "OnMouseMove"     },
                { HtmlAttribute.OnMouseOut     , "OnMouseOut"      },
                { HtmlAttribute.OnMouseOver    , "OnMouseOver"     },
                { HtmlAttribute.OnMouseUp      , "OnMouseUp"       },
                { HtmlAttribute.OnMouseWheel   , "OnMouseWheel"    },
                { HtmlAttribute.OnOffline      , "OnOffline"       },
                { HtmlAttribute.OnOnline       , "OnOnline"        },
                { HtmlAttribute.OnPageHide     , "OnPageHide"      },
                { HtmlAttribute.OnPageShow     , "OnPageShow"      },
                { HtmlAttribute.OnPaste        , "OnPaste"         },
                { HtmlAttribute.OnPause        , "OnPause"         },
                { HtmlAttribute.OnPlay         , "OnPlay"          },
                { HtmlAttribute.OnPlaying      , "OnPlaying"       },
                { HtmlAttribute.OnPopState     , "OnPopState"      },
                { HtmlAttribute.OnProgress     , "OnProgress"      },
                { HtmlAttribute.OnRateChange   , "OnRateChange"    },
                { HtmlAttribute.OnReset        , "OnReset"         },
                { HtmlAttribute.OnResize       , "OnResize"        },
                { HtmlAttribute.OnScroll       , "OnScroll"        },
                { HtmlAttribute.OnSeeked       , "OnSeeked"        },
                { HtmlAttribute.OnSeeking      , "OnSeeking"       },
                { HtmlAttribute.OnSelect       , "OnSelect"        },
                { HtmlAttribute.OnShow         , "OnShow"          },
                { HtmlAttribute.OnStalled      , "OnStalled"       },
                { HtmlAttribute.OnStorage      , "OnStorage"       },
                { HtmlAttribute.OnSubmit       , "OnSubmit"        },
                { HtmlAttribute.OnSuspend      , "OnSuspend"       },
                { HtmlAttribute.OnTimeUpdate   , "OnTimeUpdate"    },
                { HtmlAttribute.OnToggle       , "OnToggle"        },
                { HtmlAttribute.OnUnload       , "OnUnload"        },
                { HtmlAttribute.OnVolumeChange , "OnVolumeChange"  },
                { HtmlAttribute.OnWaiting      , "OnWaiting"       },
                { HtmlAttribute.OnWheel        , "OnWheel"         },
                { HtmlAttribute.AllowFullScreen, "AllowFullScreen" },
                { HtmlAttribute.FormNoValidate , "FormNoValidate"  },
                { HtmlAttribute.PlaysInline    , "PlaysInline"     },
                { HtmlAttribute.On             , "On"              },
            };
        }
    }
}
