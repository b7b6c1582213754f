/*
 * Velvizo page runtime: the browser side of Server/Front and Server/Delta.
 * The page loads jQuery 3.2.1 and jQuery UI (autocomplete) first, then calls
 * new GT.Document(id, keepAliveMs, afterLoad) and defines var loadDeltas (a DeltaResponse).
 * It binds the element events the server prints, posts each one as a GTArrow to
 * ?d=<docId>&p=_<prefix>_ of the page address, and applies the deltas of the reply.
 */
var GT = (function ($) {
    'use strict';

    // Printed element events (VirtualEvent writes the flag attribute data-gt-<name>) and their DOM events.
    var EVENTS = { OnClick: 'click', OnFocus: 'focus', OnBlur: 'blur', OnTextChanged: 'change', OnKeyEvent: 'keydown' };

    // Ids of a child document are printed as x<prefix>x<id> (VirtualDocumentPrinter.BuildPrefix).
    function domId(prefix, id) {
        return prefix ? 'x' + prefix + 'x' + id : id;
    }

    // The child document of an element: the data-ie-prefix of the component it sits in.
    function prefixOf(el) {
        return +($(el).closest('[data-ie-prefix]').attr('data-ie-prefix') || 0);
    }

    // Posted ids are <Eid><prefix>_<id> with Eid "_", or the bare id in the root document (PostedValueDescriptor).
    function postedId(el) {
        var prefix = prefixOf(el);
        return prefix ? '_' + prefix + '_' + el.id.substring(domId(prefix, '').length) : el.id;
    }

    // Rows as VirtualElement.GetRowTuples counts them: TR children and TR of THEAD/TBODY/TFOOT, in order.
    function rows(table) {
        return $(table).children('tr').add($(table).children('thead,tbody,tfoot').children('tr'));
    }

    function cells(row) {
        return $(row).children('td,th');
    }

    // The element a delta target names (Element 1, TableRow 2, TableCell 3, TableCellContents 4, Body 5, Child 6).
    function locate(target) {
        var el = document.getElementById(domId(target.Prefix, target.ElementId)), cell;
        switch (target.TargetType) {
            case 2: return rows(el)[target.Row];
            case 3: return cells(rows(el)[target.Row])[target.Col];
            case 4:
                cell = cells(rows(el)[target.Row])[target.Col];
                return $(cell).children()[0] || cell;
            case 5: return document.body;
            case 6: return el.childNodes[target.Index === -1 ? el.childNodes.length - 1 : target.Index];
        }
        return el;
    }

    // Inserts nodes before the child at position, or at the end for -1.
    function insertAt(parent, nodes, position) {
        var next = position === -1 ? null : parent.childNodes[position] || null;
        $.each(nodes, function (i, node) { parent.insertBefore(node, next); });
    }

    function swap(a, b) {
        var mark = document.createTextNode('');
        a.parentNode.insertBefore(mark, a);
        b.parentNode.insertBefore(a, b);
        mark.parentNode.replaceChild(b, mark);
    }

    // A null value removes the attribute; value and boolean states (checked, selected) follow it.
    function setAttr(el, name, value) {
        if (value === null) {
            el.removeAttribute(name);
        } else {
            el.setAttribute(name, value);
        }
        if (name === 'value') {
            $(el).val(value || '');
        } else if (typeof el[name] === 'boolean') {
            el[name] = value !== null;
        }
    }

    // As VirtualElement.SetText: replaces the first child when it is text, else appends a text node.
    function setText(el, text) {
        if (el.firstChild && el.firstChild.nodeType === 3) {
            el.firstChild.nodeValue = text;
        } else {
            el.appendChild(document.createTextNode(text));
        }
    }

    // As VirtualElement.InsertRow: -1 appends; columns -1 takes the first row's TH/TD count.
    function insertRow(table, index, columns) {
        var body = $(table).children('tbody')[0] || table, first = rows(table)[0], tr = document.createElement('tr');
        if (columns === -1) {
            columns = first ? cells(first).length : 0;
        }
        while (columns-- > 0) {
            tr.appendChild(document.createElement('td'));
        }
        insertAt(body, [tr], index);
    }

    // Adds a script or style sheet; option is raw attribute text such as 'media="print"'.
    function include(tag, attr, address, option) {
        var el = document.createElement(tag), extra = $('<i ' + (option || '') + '>')[0].attributes, i;
        if (tag === 'link') {
            el.rel = 'stylesheet';
        } else {
            el.async = false;
        }
        for (i = 0; i < extra.length; i++) {
            el.setAttribute(extra[i].name, extra[i].value);
        }
        el.setAttribute(attr, address);
        document.head.appendChild(el);
    }

    function Document(id, keepAliveMs, afterLoad) {
        var self = this;
        this.id = id;
        this.path = location.pathname; // kept: SetAddressBar may change the address later
        this.dirty = $();
        this.queue = $.when();
        $(function () { self.start(keepAliveMs, afterLoad); });
    }

    Document.prototype.start = function (keepAliveMs, afterLoad) {
        var self = this;
        // Inputs the user changed go with the next post (typing drops an autocomplete's key).
        $(document).on('input change', 'input,select,textarea', function (e) {
            if (e.type === 'input') {
                $.removeData(this, 'gtKey');
            }
            self.dirty = self.dirty.add(this.type === 'radio' && this.name ? $('input[type=radio][name="' + this.name + '"]') : this);
        });
        $.each(EVENTS, function (name, domEvent) {
            $(document).on(domEvent, '[data-gt-' + name.toLowerCase() + ']', function () { self.fire(this, name); });
        });
        $('textarea[value]').each(function () { this.value = this.getAttribute('value'); });
        if (window.loadDeltas) {
            this.reply(window.loadDeltas, {});
        }
        if (afterLoad) {
            this.post(0, { ElementId: '', EventName: 'AfterLoad' });
        }
        setInterval(function () { $.post(self.url('_live')); }, keepAliveMs);
        $(window).on('pagehide', function () { navigator.sendBeacon(self.url('_discard')); });
    };

    Document.prototype.url = function (event) {
        return this.path + '?d=' + this.id + '&p=' + event;
    };

    // Posts an element event; OnCell events also carry the table and the cell's row and column.
    Document.prototype.fire = function (el, name) {
        var arrow = { ElementId: postedId(el), EventName: name, TableId: null, Row: null, Col: null }, cell, row, table;
        if (name.indexOf('OnCell') === 0) {
            cell = $(el).closest('td,th');
            row = cell.parent();
            table = row.closest('table')[0];
            arrow.TableId = postedId(table);
            arrow.Row = rows(table).index(row);
            arrow.Col = cells(row).index(cell);
        }
        return this.post(prefixOf(el), arrow);
    };

    // Posts one at a time, in order; the promise settles once the reply is applied.
    Document.prototype.post = function (prefix, arrow) {
        var self = this;
        function send() {
            arrow.Elements = self.changes();
            return $.ajax({
                type: 'POST',
                url: self.url('_' + prefix + '_'),
                data: JSON.stringify(arrow),
                contentType: 'application/json; charset=utf-8',
                dataType: 'json'
            }).then(function (reply) {
                self.reply(reply, arrow);
            }, function (xhr) {
                self.reply(xhr.responseJSON || { Code: 3, Error: xhr.statusText }, arrow);
            });
        }
        this.queue = this.queue.then(send, send);
        return this.queue;
    };

    // The changed inputs as FormElementData, and the client's time zone offset (minutes, as JavaScript gives it).
    Document.prototype.changes = function () {
        var list = [{ ElementId: '_gt_timezone', Value: String(new Date().getTimezoneOffset()) }];
        this.dirty.filter('[id]').each(function () {
            list.push({
                ElementId: postedId(this),
                Value: this.value,
                ValueKey: $.data(this, 'gtKey') || null,
                Checked: this.type === 'checkbox' || this.type === 'radio' ? this.checked : null
            });
        });
        this.dirty = $();
        return list;
    };

    // DeltaResponseCode: 0 success, 1 document not found, 2 redirect, 3 internal error.
    Document.prototype.reply = function (response, arrow) {
        var self = this, afterLoads = [];
        if (response.Code === 2) {
            location.href = response.Address;
        } else if (response.Code === 1) {
            if (arrow.EventName !== 'AfterLoad') {
                location.reload();
            }
        } else if (response.Code === 3) {
            alert(response.Error);
        } else {
            $.each(response.List, function (i, delta) {
                self.apply(delta);
                if (delta.DeltaType === 41 && delta.OnAfterLoad) {
                    afterLoads.push(delta.ContentPrefix);
                }
            });
            $('[data-e]').each(function () { self.lookup(this); });
            $.each(afterLoads, function (i, prefix) {
                self.post(prefix, { ElementId: '', EventName: 'AfterLoad' });
            });
        }
    };

    // Applies one delta by its DeltaType.
    Document.prototype.apply = function (delta) {
        var self = this, el = locate(delta.Target), name, link;
        switch (delta.DeltaType) {
            case 1: // InsertElement
            case 41: // InsertComponent
                insertAt(el, $.parseHTML(delta.OuterHTML), delta.Position);
                break;
            case 2: setAttr(el, delta.Attribute, delta.Value || null); break; // EditAttribute
            case 3: setAttr(el, delta.Attribute, null); break; // RemoveAttribute
            case 10: // AddAttribute
                if (!el.hasAttribute(delta.Attribute)) {
                    setAttr(el, delta.Attribute, '');
                }
                break;
            case 4: setText(el, delta.Text); break; // EditText
            case 5: el.removeChild(el.childNodes[delta.Index]); break; // RemoveNode
            case 6: swap(el.childNodes[delta.Index1], el.childNodes[delta.Index2]); break; // SwitchSiblings
            case 7: $(el).empty(); break; // ClearContents
            case 8: $(el).addClass(delta.ClassName); break; // AddClass
            case 9: $(el).removeClass(delta.ClassName); break; // RemoveClass
            case 21: this.lookup(el).length = 0; break; // ClearLookup
            case 22: // AddLookupItem
                this.lookup(el).push({
                    key: delta.Key,
                    value: delta.Description,
                    label: delta.Subtitle ? delta.Description + ' - ' + delta.Subtitle : delta.Description
                });
                break;
            case 23: // SetSelection
                setAttr(el, 'value', delta.Text || null);
                $.data(el, 'gtKey', delta.ValueKey);
                break;
            case 31: $(rows(el)[delta.Row]).remove(); break; // DeleteTableRow
            case 32: insertRow(el, delta.Row, delta.Columns); break; // InsertTableRow
            case 33: swap(rows(el)[delta.Row1], rows(el)[delta.Row2]); break; // SwapTableRows
            case 34: // SubscribeCellEvent: focus, blur, search or click of a grid cell's element
            case 35: // UnsubscribeCellEvent
                name = 'OnCell' + delta.EventName.charAt(0).toUpperCase() + delta.EventName.substring(1);
                $(el).off('.' + name);
                if (delta.EventName === 'search') {
                    $.data(el, 'gtSearch', delta.DeltaType === 34 ? name : null);
                    this.lookup(el);
                } else if (delta.DeltaType === 34) {
                    $(el).on(delta.EventName + '.' + name, function () { self.fire(this, name); });
                }
                break;
            case 42: // ComponentStyle
                $('<link rel="stylesheet" type="text/css">').attr('href', delta.HRef).appendTo('head');
                break;
            case 43: el.id = domId(delta.Target.Prefix, delta.LocalId); break; // SetElementId
            case 51: $.globalEval(delta.Script); break; // SubmitJavascript
            case 54: $.globalEval(delta.Code); break; // AppendScript
            case 52: include('script', 'src', delta.Address, delta.Option); break; // IncludeJS
            case 53: include('link', 'href', delta.Address, delta.Option); break; // IncludeCSS
            case 55: // DownloadFile
                link = $('<a download>').attr('href', delta.Address).appendTo(document.body);
                link[0].click();
                link.remove();
                break;
            case 56: history.replaceState(null, '', delta.Address); break; // SetAddressBar
            case 57: // SetIcon
                $('link[rel~="icon"]').remove();
                $('<link rel="shortcut icon">').attr('href', delta.HRef).appendTo('head');
                break;
            case 61: $(el).focus(); break; // ElementFocus
        }
    };

    // The lookup list of an input, made a jQuery UI autocomplete on first use. Its search posts
    // OnSearch (data-e, written by ElementEventCompiler) or a subscribed OnCellSearch, and shows
    // the list the reply fills; without one it filters the list it holds.
    Document.prototype.lookup = function (el) {
        var self = this;
        if (!$.data(el, 'gtLookup')) {
            $.data(el, 'gtLookup', []);
            $(el).autocomplete({
                source: function (request, response) {
                    var name = $.data(el, 'gtSearch') || ($(el).is('[data-e]') ? 'OnSearch' : null);
                    if (!name) {
                        response($.ui.autocomplete.filter($.data(el, 'gtLookup'), request.term));
                        return;
                    }
                    self.fire(el, name).always(function () { response($.data(el, 'gtLookup')); });
                },
                select: function (e, ui) {
                    $.data(el, 'gtKey', ui.item.key);
                    self.dirty = self.dirty.add(el);
                },
                change: function (e, ui) {
                    // choiceonly (AutocompleteRestrict): text not picked from the list is dropped.
                    if (!ui.item && el.hasAttribute('choiceonly')) {
                        $(el).val('');
                        $.removeData(el, 'gtKey');
                        self.dirty = self.dirty.add(el);
                    }
                }
            });
        }
        return $.data(el, 'gtLookup');
    };

    return { Document: Document };
}(jQuery));
