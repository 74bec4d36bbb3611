// Stand-in for the phone's display and touch screen: draws the hosted app as text, numbers what a finger can touch, and touches it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        // How many item views a list shows at once, for the visible range a scroll reports.
        const int ItemsOnScreen = 4;

        static Type touchEffect;

        static readonly ConditionalWeakTable<ItemsView, List<(object item, DataTemplate template, View view)>> itemViews =
            new ConditionalWeakTable<ItemsView, List<(object, DataTemplate, View)>>();

        sealed class Drawing
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<Element> Touchables = new List<Element>();
            public readonly List<(Element element, string text)> Texts = new List<(Element, string)>();
            public bool Numbered;
        }

        public static string Render()
        {
            var drawing = Draw();
            var activity = FormsAppCompatActivity.Current;
            if (activity != null)
                drawing.Lines.Add($"-- bar {activity.Window.StatusBarColor} | {activity.RequestedOrientation} | toast: {(global::Android.Widget.Toast.LastShown)}");
            return string.Join(Environment.NewLine, drawing.Lines);
        }

        // By number, or by text: the innermost touchable whose own text or a descendant's text equals it (case-insensitive).
        public static Element Find(string numberOrText)
        {
            var drawing = Draw();
            if (int.TryParse(numberOrText, out var number))
                return number >= 1 && number <= drawing.Touchables.Count ? drawing.Touchables[number - 1] : null;
            var matches = drawing.Touchables.Where(t => !(t is ItemsView) && drawing.Texts.Any(x =>
                string.Equals(x.text, numberOrText, StringComparison.CurrentCultureIgnoreCase) && Ancestors(x.element).Contains(t))).ToList();
            return matches.FirstOrDefault(m => !matches.Any(o => o != m && Ancestors(o).Contains(m)));
        }

        public static void Tap(Element element)
        {
            if (element is Cell cell && cell.Parent is ListView list)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (var i = 0; i < cells.Count; i++)
                    if (cells[i] == cell)
                        list.NotifyRowTapped(i, cell);
                return;
            }
            if (element is Button button)
            {
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
            }
            if (element is CheckBox checkBox)
                checkBox.IsChecked = !checkBox.IsChecked;
            if (element.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None && element is View itemView)
            {
                if (items.SelectionMode == SelectionMode.Single)
                    items.SelectedItem = itemView.BindingContext;
                else if (!items.SelectedItems.Remove(itemView.BindingContext))
                    items.SelectedItems.Add(itemView.BindingContext);
            }
            foreach (var tap in TapGestures(element))
                tap.SendTapped(Ancestors(element).OfType<View>().FirstOrDefault());
            Run(TouchEffect(element, "Command"), TouchEffect(element, "CommandParameter"));
        }

        // Two quick taps: the recognizers that need two.
        public static void DoubleTap(Element element)
        {
            foreach (var tap in TapGestures(element, 2))
                tap.SendTapped(Ancestors(element).OfType<View>().FirstOrDefault());
        }

        public static void LongPress(Element element) =>
            Run(TouchEffect(element, "LongPressCommand"), TouchEffect(element, "LongPressCommandParameter"));

        // The keyboard replaces the field's text; it takes no more than MaxLength characters. On a slider, the finger drags it to that value.
        public static void Type(Element element, string text)
        {
            if (element is InputView input)
                input.Text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
            if (element is Slider slider && double.TryParse(text, out var value))
            {
                // Only DragCompleted is sent, where a drag on the platform raises DragStarted
                // before it.
                slider.Value = value;
                ((ISliderController)slider).SendDragCompleted();
            }
        }

        // One swipe to the end of a list: Scrolled with the last item in view, then the remaining-items threshold.
        public static void ScrollToEnd(Element element)
        {
            if (!(element is ItemsView list))
                return;
            var count = ItemViews(list).Count;
            if (count == 0)
                return;
            // The offsets assume 100 units per item rather than measured sizes; with 6 items the
            // delta is 500, the first visible index 2, the centre 3 and the last 5.
            var delta = (count - 1) * 100.0;
            var horizontal = (list as StructuredItemsView)?.ItemsLayout is ItemsLayout layout && layout.Orientation == ItemsLayoutOrientation.Horizontal;
            var first = Math.Max(0, count - ItemsOnScreen);
            list.SendScrolled(new ItemsViewScrolledEventArgs
            {
                HorizontalDelta = horizontal ? delta : 0,
                HorizontalOffset = horizontal ? delta : 0,
                VerticalDelta = horizontal ? 0 : delta,
                VerticalOffset = horizontal ? 0 : delta,
                FirstVisibleItemIndex = first,
                CenterItemIndex = (first + count - 1) / 2,
                LastVisibleItemIndex = count - 1
            });
            if (list.RemainingItemsThreshold >= 0)
                list.SendRemainingItemsThresholdReached();
        }

        // A pull-to-refresh on the refreshable view in front.
        public static void Refresh()
        {
            var drawing = Draw();
            var refresh = drawing.Texts.Select(t => t.element).Concat(drawing.Touchables).SelectMany(Ancestors)
                .OfType<RefreshView>().FirstOrDefault(r => r.IsEnabled);
            if (refresh != null)
                refresh.IsRefreshing = true;
        }

        // Every element of the tree under root, items included.
        internal static IEnumerable<Element> Elements(Element root)
        {
            yield return root;
            foreach (var child in Children(root))
                foreach (var element in Elements(child))
                    yield return element;
        }

        static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    return Enumerable.Range(0, cells.Count).Select(i => (Element)cells[i]);
                case ViewCell cell:
                    return cell.View != null ? new Element[] { cell.View } : new Element[0];
                case ItemsView items:
                    var views = ItemViews(items);
                    return views.Count > 0 ? views : items.EmptyView is View empty ? new Element[] { empty } : new Element[0];
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        // What a CollectionView/CarouselView's adapter does: a view per item from its template, kept while the item stays.
        static List<View> ItemViews(ItemsView items)
        {
            var old = itemViews.GetOrCreateValue(items);
            var next = new List<(object item, DataTemplate template, View view)>();
            // Unlike the platform's adapter, which recycles views for the rows on screen, every
            // item gets its own view here, visible or not.
            foreach (var item in items.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                var index = old.FindIndex(o => Equals(o.item, item) && o.template == template);
                if (index >= 0)
                {
                    next.Add(old[index]);
                    old.RemoveAt(index);
                    continue;
                }
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                items.AddLogicalChild(view);
                next.Add((item, template, view));
            }
            foreach (var gone in old)
                items.RemoveLogicalChild(gone.view);
            old.Clear();
            old.AddRange(next);
            return next.Select(n => n.view).ToList();
        }

        // The page (or the open flyout, or the top popup) in front takes the touches; what lies beneath is drawn unnumbered.
        static Drawing Draw()
        {
            var drawing = new Drawing();
            var activity = FormsAppCompatActivity.Current;
            if (activity == null)
                return drawing;
            activity.Frame();
            var popups = PopupNavigation.Instance.PopupStack;
            var flyoutOpen = activity.Shell?.FlyoutIsPresented == true && activity.Shell.FlyoutContent is View;
            if (activity.TopPage is Page page)
            {
                if (!string.IsNullOrEmpty(page.Title))
                    drawing.Lines.Add($"# {page.Title}");
                drawing.Numbered = popups.Count == 0 && !flyoutOpen;
                Draw(page, 0, drawing, false);
            }
            if (flyoutOpen)
            {
                drawing.Lines.Add("---- menu ----");
                drawing.Numbered = popups.Count == 0;
                Draw((View)activity.Shell.FlyoutContent, 0, drawing, false);
            }
            foreach (var popup in popups)
            {
                drawing.Lines.Add("---- popup ----");
                drawing.Numbered = popup == popups[popups.Count - 1];
                Draw(popup, 0, drawing, false);
            }
            return drawing;
        }

        static void Draw(Element element, int depth, Drawing drawing, bool inTouchable)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var touchable = drawing.Numbered && Touchable(element);
            var own = OwnText(element, drawing, inTouchable || touchable);
            var line = drawing.Lines.Count;
            if (touchable)
            {
                drawing.Touchables.Add(element);
                drawing.Lines.Add($"{new string(' ', depth * 2)}[{drawing.Touchables.Count}]{(own == null ? "" : " " + own)}");
            }
            else if (own != null)
                drawing.Lines.Add(new string(' ', depth * 2) + own);
            var childDepth = drawing.Lines.Count > line ? depth + 1 : depth;
            foreach (var child in Children(element))
                Draw(child, childDepth, drawing, inTouchable || touchable);
            // A touchable with no text of its own reads as its first line of plain text.
            if (touchable && own == null && drawing.Lines.Count > line + 1 && !drawing.Lines[line + 1].TrimStart().StartsWith("["))
            {
                drawing.Lines[line] += " " + drawing.Lines[line + 1].Trim();
                drawing.Lines.RemoveAt(line + 1);
            }
        }

        static string OwnText(Element element, Drawing drawing, bool touched)
        {
            string text = null;
            switch (element)
            {
                case Label label when label.FormattedText != null:
                    text = string.Concat(label.FormattedText.Spans.Select(span =>
                    {
                        drawing.Texts.Add((span, span.Text));
                        if (!drawing.Numbered || !TapGestures(span).Any())
                            return span.Text;
                        drawing.Touchables.Add(span);
                        return $"[{drawing.Touchables.Count}] {span.Text}";
                    }));
                    break;
                case Label label:
                    text = label.Text;
                    break;
                case Button button:
                    text = button.Text;
                    break;
                case InputView input:
                    text = string.IsNullOrEmpty(input.Text) ? (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder : input.Text;
                    break;
                case TextCell cell:
                    text = cell.Text;
                    break;
                case Image image when touched:
                    text = image.Source is FileImageSource file ? $"({file.File})"
                        : image.Source is UriImageSource uri ? $"({Path.GetFileNameWithoutExtension(uri.Uri.AbsolutePath)})" : null;
                    break;
                case CheckBox checkBox:
                    text = checkBox.IsChecked ? "☑" : "☐";
                    break;
                case Slider slider:
                    text = $"<{slider.Value:0}>";
                    break;
                case ActivityIndicator indicator when indicator.IsRunning:
                    text = "…";
                    break;
                case ItemsView _ when drawing.Numbered:
                    return "(liste)";
            }
            if (string.IsNullOrEmpty(text))
                return null;
            drawing.Texts.Add((element, text));
            return text;
        }

        static bool Touchable(Element element)
        {
            if (element is VisualElement visual && !visual.IsEnabled)
                return false;
            if (element is Cell cell)
                return cell.Parent is ListView list && list.SelectionMode != ListViewSelectionMode.None;
            return element is Button || element is InputView || element is CheckBox || element is Slider || element is ItemsView
                || element.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None
                || TapGestures(element).Any() || TapGestures(element, 2).Any()
                || TouchEffect(element, "Command") != null || TouchEffect(element, "LongPressCommand") != null;
        }

        static IEnumerable<TapGestureRecognizer> TapGestures(Element element, int taps = 1) =>
            (element as IGestureRecognizers)?.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => Math.Max(1, t.NumberOfTapsRequired) == taps)
            ?? Enumerable.Empty<TapGestureRecognizer>();

        // Xamarin.CommunityToolkit's TouchEffect attached properties, once that assembly is loaded.
        static object TouchEffect(Element element, string property)
        {
            touchEffect ??= AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Xamarin.CommunityToolkit.Effects.TouchEffect")).FirstOrDefault(t => t != null);
            return touchEffect?.GetField(property + "Property")?.GetValue(null) is BindableProperty bindable ? element.GetValue(bindable) : null;
        }

        static void Run(object command, object parameter)
        {
            if (command is ICommand c && c.CanExecute(parameter))
                c.Execute(parameter);
        }

        internal static IEnumerable<Element> Ancestors(Element element)
        {
            for (; element != null; element = element.Parent)
                yield return element;
        }
    }
}
