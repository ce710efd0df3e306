// The stand-in phone (host and renderers) for running the app without a device: the renderers, drawing the page on show as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Services;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public partial class Phone
    {
        class Target { public string Text; public bool Row; public Action Act; }
        class NamedEntry { public string Name; public Entry Entry; }
        class NamedSwitch { public string Name; public Switch Switch; }

        List<Target> targets = new List<Target>();
        List<NamedEntry> entries = new List<NamedEntry>();
        List<NamedSwitch> switches = new List<NamedSwitch>();
        List<SfPullToRefresh> pulls = new List<SfPullToRefresh>();
        Dictionary<object, string> names = new Dictionary<object, string>();

        /// The screen: events since the last command, title, tabs, the leaf page, "Loading...", the open alert.
        string Screen()
        {
            targets = new List<Target>(); entries = new List<NamedEntry>(); switches = new List<NamedSwitch>(); pulls = new List<SfPullToRefresh>();
            var lines = new List<string>();
            lock (events) { lines.AddRange(events); events.Clear(); }
            var chain = Chain(Application.Current?.MainPage);
            var leaf = chain.LastOrDefault();
            var title = Enumerable.Reverse(chain).Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrEmpty(t));
            lines.Add("== " + (title ?? leaf?.GetType().Name ?? "(no page)"));
            // Tabs are drawn only when the main page itself is a TabbedPage; a TabbedPage nested
            // deeper draws no tab line, though a device would show its tabs.
            if (chain.FirstOrDefault() is TabbedPage tabs)
                lines.Add(string.Join(" ", tabs.Children.Select(tab =>
                    "[" + Add(tab.Title, false, () => tabs.CurrentPage = tab) + "] " + tab.Title + (tab == tabs.CurrentPage ? "*" : ""))));
            if (leaf != null)
            {
                names = new Dictionary<object, string>();
                foreach (var owner in new object[] { leaf, Application.Current })
                    for (var type = owner.GetType(); type != null && type.Assembly == owner.GetType().Assembly; type = type.BaseType)
                        foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                            if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(owner) is Element e && !names.ContainsKey(e)) names[e] = f.Name;
                Render(leaf, lines, false);
            }
            // Popup pages are not drawn. Any page on the popup stack shows only as this line,
            // whereas Rg.Plugins.Popup shows the page's content over the screen.
            if (PopupNavigation.Instance.PopupStack.Count > 0) lines.Add("Loading...");
            if (dialogs.LastOrDefault() is AlertArguments a)
            {
                lines.Add("ALERT " + a.Title + ": " + OneLine(a.Message));
                lines.Add(string.Join(" ", new[] { a.Accept, a.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
            }
            else if (dialogs.LastOrDefault() is ActionSheetArguments s)
            {
                lines.Add("SHEET " + s.Title);
                lines.Add(string.Join(" ", new[] { s.Destruction }.Concat(s.Buttons ?? new string[0]).Concat(new[] { s.Cancel }).Where(b => b != null).Select(b => "[" + b + "]")));
            }
            return string.Join("\n", lines);
        }

        int Add(string text, bool row, Action act)
        {
            targets.Add(new Target { Text = text ?? "", Row = row, Act = act });
            return targets.Count;
        }

        /// A span in one of the app's signal colours carries its name, as the eye would see it.
        static string Colour(Color c) =>
            c == MelreRio.Utils.DalsariaGreen ? "{green}" : c == MelreRio.Utils.DalsariaRed ? "{red}" : c == MelreRio.Utils.DalsariaOrange ? "{orange}" : "";

        static string OneLine(string s) => s?.Replace("\r", "").Replace("\n", " ").Trim() ?? "";

        string Name(Element e)
        {
            if (names.TryGetValue(e, out var name)) return name;
            if (!string.IsNullOrEmpty(e.StyleId)) return e.StyleId;
            if (e is Image i && i.Source is FileImageSource f && !string.IsNullOrEmpty(f.File)) return f.File;
            return e.GetType().Name;
        }

        /// Draws an element (skipping invisible ones); inRow: inside a list row, nothing gets a number.
        void Render(Element element, List<string> lines, bool inRow)
        {
            if (element is VisualElement ve && !ve.IsVisible) return;
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null && !(element is Button) && !inRow)
            {
                var own = new List<string>();
                RenderOwn(element, own, true);
                var text = own.Count > 0 ? string.Join(" | ", own) : "<" + Name(element) + ">";
                lines.Add("[" + Add(text.Trim('<', '>'), false, () => tap.SendTapped((View)element)) + "] " + text);
                return;
            }
            RenderOwn(element, lines, inRow);
        }

        void RenderOwn(Element element, List<string> lines, bool inRow)
        {
            switch (element)
            {
                case Label label:
                    if (label.FormattedText != null && label.FormattedText.Spans.Count > 0)
                    {
                        var text = "";
                        foreach (var span in label.FormattedText.Spans)
                        {
                            var spanTap = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                            if (spanTap != null && !inRow)
                                text += " [" + Add(span.Text, false, () => spanTap.SendTapped(label)) + "] " + span.Text + " ";
                            else text += span.Text + Colour(span.ForegroundColor);
                        }
                        AddText(lines, text);
                    }
                    else AddText(lines, label.Text);
                    return;
                case Entry entry:
                    entries.Add(new NamedEntry { Name = Name(entry), Entry = entry });
                    lines.Add("<" + Name(entry) + ": " + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text) + ">");
                    return;
                case Switch sw:
                    switches.Add(new NamedSwitch { Name = Name(sw), Switch = sw });
                    lines.Add("<" + Name(sw) + ": " + (sw.IsToggled ? "on" : "off") + ">");
                    return;
                case Button button:
                {
                    var text = string.IsNullOrWhiteSpace(button.Text) ? "<" + Name(button) + ">" : OneLine(button.Text);
                    var mark = button.IsEnabled ? "" : " (disabled)";
                    if (inRow) lines.Add(text + mark);
                    else lines.Add("[" + Add(text.Trim('<', '>'), false, () => { if (button.IsEnabled) button.SendClicked(); else Record(text + " is disabled"); }) + "] " + text + mark);
                    return;
                }
                case Image image:
                    // Only images loaded from a URI draw a line; file and other image sources draw
                    // nothing, though a device would show them.
                    if (image.Source is UriImageSource uri) lines.Add("(image " + uri.Uri + ")");
                    return;
                case SfListView list: RenderSfList(list, lines, inRow); return;
                // Rows of a plain ListView get no number, so they cannot be tapped here, whereas a
                // device raises ItemTapped and ItemSelected. Each row is drawn as one line.
                case ListView list:
                    if (list.ItemsSource != null)
                        foreach (var item in list.ItemsSource)
                            AddText(lines, string.Join(" | ", RenderTemplate(list.ItemTemplate, item, list)));
                    return;
                case SfChart chart: RenderChart(chart, lines); return;
                case SfPullToRefresh pull:
                    if (!inRow) pulls.Add(pull);
                    break;
                case Grid grid:
                    foreach (var row in grid.Children.GroupBy(c => Grid.GetRow(c)).OrderBy(g => g.Key))
                        RenderJoined(row.OrderBy(c => Grid.GetColumn(c)), lines, inRow);
                    return;
                case StackLayout stack when stack.Orientation == StackOrientation.Horizontal:
                    RenderJoined(stack.Children, lines, inRow);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Render(child, lines, inRow);
        }

        /// Children side by side: on one line when each draws at most one line.
        void RenderJoined(IEnumerable<View> children, List<string> lines, bool inRow)
        {
            var parts = children.Select(c => { var l = new List<string>(); Render(c, l, inRow); return l; }).Where(l => l.Count > 0).ToList();
            if (parts.All(l => l.Count == 1)) { if (parts.Count > 0) lines.Add(string.Join(" | ", parts.Select(l => l[0]))); }
            else lines.AddRange(parts.SelectMany(l => l));
        }

        static void AddText(List<string> lines, string text)
        {
            text = OneLine(text);
            if (text.Length > 0) lines.Add(text);
        }

        /// Draws an item through a template as the list's cell would.
        List<string> RenderTemplate(DataTemplate template, object item, Element list)
        {
            var lines = new List<string>();
            // A new cell is made from the template for each item on every render and none is
            // reused, whereas a device's list keeps or recycles its cells.
            var content = template?.CreateContent();
            if (content == null) { AddText(lines, item?.ToString()); return lines; }
            var cell = content as Element;
            if (cell != null) cell.Parent = list;
            ((BindableObject)content).BindingContext = item;
            var view = content is ViewCell viewCell ? viewCell.View : content as View;
            if (view != null) Render(view, lines, true);
            return lines;
        }

        void RenderSfList(SfListView list, List<string> lines, bool inRow)
        {
            int record = 0;
            foreach (var item in list.DataSource.DisplayItems.ToList())
            {
                var header = item is GroupResult;
                if (!header) list.QueryItemSizeOf(record++);
                var parts = header && list.GroupHeaderTemplate == null ? new List<string> { ((GroupResult)item).Key?.ToString() }
                          : RenderTemplate(header ? list.GroupHeaderTemplate : list.ItemTemplate, item, list);
                var text = (header ? "# " : "") + string.Join(" | ", parts);
                lines.Add((inRow ? text : "[" + Add(text, true, () => list.Tap(item)) + "] " + text).TrimEnd());
            }
        }

        void RenderChart(SfChart chart, List<string> lines)
        {
            // Charts are not drawn as a picture. Each non-doughnut series shows only its point
            // count, a doughnut shows its x=y pairs, and the secondary axis shows its labels.
            var counts = new List<int>();
            foreach (var series in chart.Series)
            {
                var items = series.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                if (series is DoughnutSeries)
                    lines.Add("doughnut: " + string.Join(", ", items.Select(i => Value(i, series.XBindingPath) + "=" + Value(i, series.YBindingPath))));
                else counts.Add(items.Count);
            }
            var first = counts.FindIndex(c => c > 0);
            if (first >= 0)
                lines.Add("chart: " + counts[first] + " points" + string.Concat(counts.Where((c, i) => i != first).Select(c => ", " + c)));
            if (chart.SecondaryAxis is NumericalAxis axis && axis.IsVisible)
            {
                var labels = axis.CreateLabels();
                if (labels.Count > 0)
                    lines.Add("axis" + (string.IsNullOrEmpty(axis.Title?.Text) ? "" : " (" + axis.Title.Text + ")") + ": " + string.Join(" ", labels));
            }
        }

        static string Value(object item, string path)
        {
            var value = path == null ? item : item?.GetType().GetProperty(path)?.GetValue(item);
            return value is double d ? d.ToString("0.####", CultureInfo.InvariantCulture) : value?.ToString();
        }
    }
}
