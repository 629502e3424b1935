// Stands in for the phone's screen and touch: what a page shows, as text, and the moves a user makes on it.
// Lists are drawn as a platform would: one row per item from ItemTemplate.CreateContent() with the item as
// BindingContext. Syncfusion stand-ins are recognised by type name (tab view, popup, numeric entry).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace PhoneHost;

/// <summary>The visible element tree of a page, list rows included, and the names the host gives elements.</summary>
static class Tree
{
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> rowCache = new();

    public static bool IsShown(Element e) => e is not VisualElement v || v.IsVisible;

    public static string TypeName(object o) => o?.GetType().Name;

    /// <summary>Visible children in the visual tree; a list's children are its rows.</summary>
    public static IEnumerable<Element> Children(Element e)
    {
        if (e is ItemsView items)
            return Rows(items).Select(r => (Element)r.View).Where(v => v != null);
        return ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().Where(IsShown);
    }

    /// <summary>Every visible element under root, in tree order (root first).</summary>
    public static IEnumerable<Element> All(Element root)
    {
        if (root == null || !IsShown(root)) yield break;
        yield return root;
        foreach (var child in Children(root).ToList())
            foreach (var e in All(child))
                yield return e;
    }

    /// <summary>A list's rows: each item with the view its ItemTemplate makes for it (kept while the item is listed).</summary>
    public static List<(object Item, View View)> Rows(ItemsView list)
    {
        var cache = rowCache.GetValue(list, _ => new Dictionary<object, View>());
        var rows = new List<(object, View)>();
        var seen = new Dictionary<object, View>();
        foreach (var item in list.ItemsSource ?? Array.Empty<object>())
        {
            if (item == null) continue;
            if (!cache.TryGetValue(item, out var view) && !seen.TryGetValue(item, out view))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                view = template?.CreateContent() as View;
                if (view != null)
                {
                    view.BindingContext = item;
                    view.Parent = list;
                }
            }
            // Rows are keyed by the item's own equality, so equal items listed twice share one
            // view here, while a platform's list gives each position its own cell.
            seen[item] = view;
            rows.Add((item, view));
        }
        cache.Clear();
        foreach (var pair in seen) cache[pair.Key] = pair.Value;
        return rows;
    }

    /// <summary>The kind of an element the user types into, picks, toggles or scrolls, or of a button without text; null for others.</summary>
    public static string Kind(Element e) => e switch
    {
        Button b when string.IsNullOrEmpty(b.Text) => "Button",
        _ when TypeName(e) == "SfNumericEntry" => "NumericEntry",
        Entry => "Entry",
        Editor => "Editor",
        SearchBar => "SearchBar",
        Picker => "Picker",
        DatePicker => "DatePicker",
        Switch => "Switch",
        CheckBox => "CheckBox",
        ItemsView => "List",
        _ => null,
    };

    /// <summary>Names for the page's inputs and lists: the x:Name, else the kind and its number on the page (Entry#2).</summary>
    public static Dictionary<Element, string> Ids(Page page)
    {
        var ids = new Dictionary<Element, string>();
        var counts = new Dictionary<string, int>();
        foreach (var e in All(page))
        {
            var kind = Kind(e);
            if (kind == null || InsideNumericEntry(e)) continue;
            counts[kind] = counts.GetValueOrDefault(kind) + 1;
            ids[e] = Name(e) ?? (e is ItemsView ? GridName(e) : null) ?? kind + "#" + counts[kind];
        }
        return ids;
    }

    // A data grid (its stand-in holds a list of rows) lends its name to the list.
    static string GridName(Element list)
    {
        for (var p = list.Parent; p != null && p is not Page; p = p.Parent)
            if (TypeName(p) == "SfDataGrid") return Name(p);
        return null;
    }

    /// <summary>A toolbar item's text, else its name, else its icon's file name (icon-only items).</summary>
    public static string ToolbarLabel(ToolbarItem item) =>
        !string.IsNullOrEmpty(item.Text) ? item.Text
        : Name(item) ?? Path.GetFileNameWithoutExtension((item.IconImageSource as FileImageSource)?.File ?? "icon");

    public static string Name(Element e) =>
        !string.IsNullOrEmpty(e.StyleId) ? e.StyleId : !string.IsNullOrEmpty(e.AutomationId) ? e.AutomationId : null;

    public static bool InsideNumericEntry(Element e)
    {
        for (var p = e.Parent; p != null; p = p.Parent)
            if (TypeName(p) == "SfNumericEntry") return true;
        return false;
    }

    public static string LabelText(Label label) =>
        label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

    public static string OneLine(string text) => (text ?? "").Replace("\r", "").Trim().Replace("\n", " / ");

    public static object Get(object o, string property) => o?.GetType().GetProperty(property)?.GetValue(o);
}

/// <summary>The page as text: one element a line; list rows, tabs and popups indented under their heading.</summary>
static class ScreenText
{
    const int MaxChoices = 10;

    public static string Render(Page page)
    {
        if (page == null) return "== (no page) ==\n";
        var sb = new StringBuilder();
        var title = string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"";
        sb.Append($"== {page.GetType().Name}{title} ==\n");
        var ids = Tree.Ids(page);
        foreach (var child in Tree.Children(page))
            Walk(child, 0, ids, sb);
        var toolbar = page.ToolbarItems.Select(t => "[" + Tree.ToolbarLabel(t) + "]" + (t.IsEnabled ? "" : " (disabled)")).ToList();
        if (toolbar.Count > 0) sb.Append("toolbar: " + string.Join(" ", toolbar) + "\n");
        return sb.ToString();
    }

    static void Line(StringBuilder sb, int indent, string text) => sb.Append(new string(' ', indent * 2)).Append(text).Append('\n');

    static void Walk(Element e, int indent, Dictionary<Element, string> ids, StringBuilder sb)
    {
        if (!Tree.IsShown(e)) return;
        var item = Item(e, ids);
        if (item != null)
        {
            if (item.Length > 0) Line(sb, indent, item);
            return;
        }
        switch (e)
        {
            case ItemsView list:
                var rows = Tree.Rows(list);
                var id = ids.GetValueOrDefault(list);
                if (rows.Count == 0)
                {
                    var empty = list.EmptyView is string s ? ": " + s : "";
                    Line(sb, indent, $"list {id}: (no rows){empty}");
                    return;
                }
                Line(sb, indent, $"list {id} ({rows.Count} rows):");
                for (int i = 0; i < rows.Count; i++)
                    Line(sb, indent + 1, $"{i + 1}. {RowText(rows[i].Item, rows[i].View, ids)}");
                return;
            case var _ when Tree.TypeName(e) == "SfTabView":
                var tabs = (Tree.Get(e, "Items") as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                var selected = Tree.Get(e, "SelectedIndex") as int? ?? -1;
                Line(sb, indent, "tabs: " + string.Join(" | ", tabs.Select((t, i) => Tree.Get(t, "Header") + (i == selected ? "*" : ""))));
                if (selected >= 0 && selected < tabs.Count && Tree.Get(tabs[selected], "Content") is Element content)
                    Walk(content, indent + 1, ids, sb);
                return;
            case var _ when Tree.TypeName(e) == "SfPopup":
                Line(sb, indent, "popup:");
                foreach (var child in Tree.Children(e)) Walk(child, indent + 1, ids, sb);
                return;
        }
        // Labels side by side (a grid row, a horizontal stack) share one line.
        var children = Tree.Children(e).ToList();
        if (e is Grid)
        {
            foreach (var row in children.GroupBy(c => c is BindableObject b ? Grid.GetRow(b) : 0).OrderBy(g => g.Key))
                Group(row.OrderBy(c => Grid.GetColumn(c)).ToList(), indent, ids, sb);
        }
        else if (e is HorizontalStackLayout || e is StackLayout { Orientation: StackOrientation.Horizontal })
            Group(children, indent, ids, sb);
        else
            foreach (var child in children) Walk(child, indent, ids, sb);
    }

    static void Group(List<Element> children, int indent, Dictionary<Element, string> ids, StringBuilder sb)
    {
        if (children.Count >= 2 && children.All(c => c is Label || c is Button))
        {
            var parts = children.Select(c => Item(c, ids)).Where(t => t.Length > 0).ToList();
            if (parts.Count > 0) Line(sb, indent, string.Join(children.All(c => c is Button) ? "  " : " | ", parts));
            return;
        }
        foreach (var child in children) Walk(child, indent, ids, sb);
    }

    /// <summary>A list row on one line: its texts and controls joined by " | ".</summary>
    static string RowText(object item, View view, Dictionary<Element, string> ids)
    {
        if (view == null) return item?.ToString();
        var parts = new List<string>();
        foreach (var e in Tree.All(view))
        {
            if (e is ItemsView || Tree.InsideNumericEntry(e)) continue;
            var text = Item(e, ids, inRow: true);
            if (!string.IsNullOrEmpty(text)) parts.Add(text);
        }
        return parts.Count > 0 ? string.Join(" | ", parts) : item?.ToString();
    }

    /// <summary>The line for a leaf element; "" to show nothing; null for containers (walked instead).</summary>
    static string Item(Element e, Dictionary<Element, string> ids, bool inRow = false)
    {
        var id = ids.GetValueOrDefault(e);
        var disabled = e is VisualElement { IsEnabled: false } ? " (disabled)" : "";
        switch (e)
        {
            case var _ when Tree.TypeName(e) == "SfNumericEntry":
                var value = Tree.Get(e, "Value");
                return $"{id}: number {(value is double d ? d.ToString(CultureInfo.InvariantCulture) : "(none)")}{disabled}";
            case Label label:
                return Tree.OneLine(Tree.LabelText(label));
            case Button button:
                return $"[{(string.IsNullOrEmpty(button.Text) ? "#" + id : Tree.OneLine(button.Text))}]{disabled}";
            case SearchBar search:
                return $"{id}: search \"{search.Text}\"{disabled}";
            case Entry entry:
                return $"{id}: {Typed(entry.Text, entry.IsPassword, entry.Placeholder)}{disabled}";
            case Editor editor:
                return $"{id}: {Typed(editor.Text, false, editor.Placeholder)}{disabled}";
            case Picker picker:
                var choices = picker.Items.Take(MaxChoices).ToList();
                var more = picker.Items.Count > MaxChoices ? $" | ...(+{picker.Items.Count - MaxChoices})" : "";
                var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                return inRow ? $"{id}: {chosen}" : $"{id}: {chosen}{disabled}  ▾ {string.Join(" | ", choices)}{more}";
            case DatePicker date:
                return $"{id}: date {date.Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "(none)"}{disabled}";
            case Switch sw:
                return $"{id}: switch {(sw.IsToggled ? "on" : "off")}{disabled}";
            case CheckBox check:
                return $"{id}: checkbox {(check.IsChecked ? "on" : "off")}{disabled}";
            case ActivityIndicator busy:
                return busy.IsRunning ? "(loading...)" : "";
            case WebView web:
                return "web: " + (web.Source as UrlWebViewSource)?.Url;
            case Image or BoxView:
                return "";
        }
        return null;
    }

    static string Typed(string text, bool password, string placeholder) =>
        !string.IsNullOrEmpty(text) ? (password ? new string('*', text.Length) : "\"" + Tree.OneLine(text) + "\"")
        : "___" + (string.IsNullOrEmpty(placeholder) ? "" : $" ({placeholder})");
}

/// <summary>The user's moves on the current page (they run on the UI thread).</summary>
static class Drive
{
    static bool Same(string a, string b) => a != null && b != null && string.Equals(Tree.OneLine(a), Tree.OneLine(b), StringComparison.OrdinalIgnoreCase);

    public static void Tap(Page page, string target, Action<Element> attach)
    {
        if (target.Length == 0) throw new HostException("tap what? (tap TEXT|NAME)");
        var ids = Tree.Ids(page);
        foreach (var pass in new[] { true, false })   // first by text, then by name
        {
            foreach (var e in Tree.All(page))
            {
                switch (e)
                {
                    case Button b when pass ? Same(b.Text, target) : Same(Tree.Name(b), target) || Same(ids.GetValueOrDefault(b), target):
                        Enabled(b, target);
                        ((IButton)b).Pressed();
                        ((IButton)b).Released();
                        ((IButton)b).Clicked();
                        return;
                    case SearchBar sb when !pass && Same(Tree.Name(sb), target):
                        Enabled(sb, target);
                        sb.OnSearchButtonPressed();
                        return;
                    case View v when Taps(v).Any() && (pass ? v is Label l && Same(Tree.LabelText(l), target) : Same(Tree.Name(v), target)):
                        Enabled(v, target);
                        foreach (var tap in Taps(v)) SendTapped(tap, v);
                        return;
                }
            }
            foreach (var item in page.ToolbarItems)
                if (pass ? Same(Tree.ToolbarLabel(item), target) : Same(Tree.Name(item), target))
                {
                    if (!item.IsEnabled) throw new HostException($"\"{target}\" is disabled");
                    ((IMenuItemController)item).Activate();
                    return;
                }
        }
        // An icon-only toolbar item goes by its icon's file name: a unique part of it will do ("tap help").
        var partial = page.ToolbarItems.Where(t => Tree.ToolbarLabel(t).Contains(target, StringComparison.OrdinalIgnoreCase)).ToList();
        if (partial.Count == 1 && partial[0].IsEnabled)
        {
            ((IMenuItemController)partial[0]).Activate();
            return;
        }
        throw new HostException($"nothing to tap called \"{target}\" on this page");
    }

    public static void Type(Page page, string name, string text, Action<Element> attach)
    {
        var e = Find(page, name, "type", x => x is InputView || Tree.TypeName(x) == "SfNumericEntry");
        if (Tree.TypeName(e) == "SfNumericEntry")
        {
            double? value = text.Length == 0 ? null
                : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d
                : throw new HostException($"\"{text}\" is not a number");
            Use((View)e, attach, () => e.GetType().GetProperty("Value").SetValue(e, value));
            return;
        }
        var input = (InputView)e;
        if (input.IsReadOnly) throw new HostException($"{name} is read-only");
        Use(input, attach, () => input.Text = text);
    }

    public static void Pick(Page page, string name, string choice, Action<Element> attach)
    {
        var picker = (Picker)Find(page, name, "pick from", x => x is Picker);
        int index = IndexOf(picker.Items, choice);
        if (index < 0)
            throw new HostException($"{name} has no \"{choice}\" (items: {string.Join(" | ", picker.Items.Take(20))})");
        Use(picker, attach, () => picker.SelectedIndex = index);
    }

    static int IndexOf(IList<string> items, string choice)
    {
        for (int i = 0; i < items.Count; i++)
            if (Same(items[i], choice)) return i;
        var partial = items.Select((t, i) => (t, i)).Where(x => x.t != null && x.t.Contains(choice, StringComparison.OrdinalIgnoreCase)).ToList();
        return partial.Count == 1 ? partial[0].i : -1;
    }

    public static void Date(Page page, string name, string text, Action<Element> attach)
    {
        var picker = (DatePicker)Find(page, name, "set the date of", x => x is DatePicker);
        if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            throw new HostException($"\"{text}\" is not a date (yyyy-MM-dd)");
        Use(picker, attach, () => picker.Date = date);
    }

    public static void Toggle(Page page, string name, Action<Element> attach)
    {
        var e = Find(page, name, "toggle", x => x is Switch || x is CheckBox);
        if (e is Switch sw) sw.IsToggled = !sw.IsToggled;
        else ((CheckBox)e).IsChecked = !((CheckBox)e).IsChecked;
    }

    public static void Row(Page page, string number, string listName)
    {
        if (!int.TryParse(number, out var n) || n < 1) throw new HostException("row N [NAME]: N is a row number from 1");
        ItemsView list;
        if (listName.Length == 0)
            list = Tree.All(page).OfType<ItemsView>().FirstOrDefault() ?? throw new HostException("no list on this page");
        else
        {
            var named = Find(page, listName, "choose a row of", x => true);
            list = Tree.All(named).OfType<ItemsView>().FirstOrDefault() ?? throw new HostException($"{listName} is not a list");
        }
        var rows = Tree.Rows(list);
        if (n > rows.Count) throw new HostException($"the list has {rows.Count} rows");
        var (item, view) = rows[n - 1];
        if (view != null)
            foreach (var e in Tree.All(view))
                if (e is View v && Taps(v).Any())
                {
                    foreach (var tap in Taps(v)) SendTapped(tap, v);
                    return;
                }
        if (list is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
        {
            // A row here is only ever added to SelectedItems, so in Multiple mode a second tap
            // does not deselect it as a tap on a platform's list does.
            if (selectable.SelectionMode == SelectionMode.Single) selectable.SelectedItem = item;
            else selectable.SelectedItems.Add(item);
            return;
        }
        if (view != null && Tree.All(view).OfType<Button>().FirstOrDefault() is Button button)
        {
            Enabled(button, $"row {n}");
            ((IButton)button).Clicked();
            return;
        }
        throw new HostException($"row {n} does not respond to a tap");
    }

    /// <summary>The visible element called name (x:Name, AutomationId, the host's Kind#n, or an entry's placeholder).</summary>
    static Element Find(Page page, string name, string verb, Func<Element, bool> fits)
    {
        if (name.Length == 0) throw new HostException($"{verb} what? (a NAME is needed)");
        var ids = Tree.Ids(page);
        var found = Tree.All(page).Where(e => !Tree.InsideNumericEntry(e) && fits(e)).FirstOrDefault(e =>
            Same(Tree.Name(e), name) || Same(ids.GetValueOrDefault(e), name)
            || e is Entry entry && Same(entry.Placeholder, name) || e is Editor editor && Same(editor.Placeholder, name));
        if (found == null) throw new HostException($"nothing to {verb} called \"{name}\" on this page");
        Enabled((VisualElement)found, name);
        return found;
    }

    static void Enabled(VisualElement e, string name)
    {
        if (!e.IsEnabled) throw new HostException($"\"{name}\" is disabled");
    }

    /// <summary>Focus the control, change it, leave it: the Focused handler may refuse by unfocusing it.</summary>
    static void Use(View view, Action<Element> attach, Action change)
    {
        if (view.Handler == null) attach(view);   // so Unfocus() from the app's handlers reaches the host
        ((IView)view).IsFocused = true;
        if (!view.IsFocused)
            throw new HostException($"{Tree.Name(view) ?? Tree.TypeName(view)} closed before a choice was made");
        change();
        ((IView)view).IsFocused = false;
    }

    static IEnumerable<TapGestureRecognizer> Taps(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>();

    /// <summary>
    /// A tap sent here carries no position: with null for the position function,
    /// TappedEventArgs.GetPosition gives null, whereas a tap on a device reports where it landed.
    /// </summary>
    static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);

    static void SendTapped(TapGestureRecognizer tap, View sender) => sendTapped.Invoke(tap, new object[] { sender, null });
}
