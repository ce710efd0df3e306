// Stand-in for Syncfusion's SfListView (not served on NuGet): only the members MelreRio calls, plus Tap/QueryItemSizeOf for the stand-in phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, Multiple }
    public enum TouchGesture { Tap, Hold }
    public enum ItemType { Record, GroupHeader }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemType ItemType { get; set; }
        public object ItemData { get; set; }
    }

    public class QueryItemSizeEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }
        public double ItemSize { get; set; }
        public bool Handled { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; set; }
    }

    /// <summary>
    /// This stub draws no rows and handles no touch, unlike Syncfusion's SfListView, which raises
    /// these events from its own layout and gestures. Here taps arrive only through Tap, and item
    /// sizes are asked for only through QueryItemSizeOf.
    /// </summary>
    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
            propertyChanged: (b, o, n) => ((SfListView)b).DataSource.Source = (IEnumerable)n);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView));
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView));
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 48.0);
        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);
        public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(nameof(IsScrollBarVisible), typeof(bool), typeof(SfListView), true);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);
        public static readonly BindableProperty SelectionGestureProperty = BindableProperty.Create(nameof(SelectionGesture), typeof(TouchGesture), typeof(SfListView), TouchGesture.Tap);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        public bool IsScrollBarVisible { get => (bool)GetValue(IsScrollBarVisibleProperty); set => SetValue(IsScrollBarVisibleProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public TouchGesture SelectionGesture { get => (TouchGesture)GetValue(SelectionGestureProperty); set => SetValue(SelectionGestureProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public Syncfusion.DataSource.DataSource DataSource { get; } = new Syncfusion.DataSource.DataSource();

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<QueryItemSizeEventArgs> QueryItemSize;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        public void RefreshView() => DataSource.Refresh();

        /// <summary>
        /// Here a tap always replaces the selection with the tapped record, whatever
        /// SelectionGesture is and even in Multiple mode. Syncfusion selects on hold when the
        /// gesture is Hold, and in Multiple mode it adds to the selection. Group headers are never
        /// selected.
        /// </summary>
        public void Tap(object displayItem)
        {
            bool header = displayItem is GroupResult;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemType = header ? ItemType.GroupHeader : ItemType.Record, ItemData = displayItem });
            if (header || SelectionMode == SelectionMode.None)
                return;
            SelectedItems.Clear();
            SelectedItems.Add(displayItem);
            SelectedItem = displayItem;
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs { AddedItems = new List<object> { displayItem } });
        }

        public double QueryItemSizeOf(int index)
        {
            var args = new QueryItemSizeEventArgs { ItemIndex = index, ItemSize = ItemSize };
            QueryItemSize?.Invoke(this, args);
            return args.Handled ? args.ItemSize : ItemSize;
        }
    }
}

namespace Syncfusion.DataSource
{
    public enum ListSortDirection { Ascending, Descending }

    public interface ISortDirection
    {
        ListSortDirection SortDirection { get; set; }
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
        public Func<object, object> KeySelector { get; set; }
        public IComparer<GroupResult> Comparer { get; set; }
    }

    public class DataSource
    {
        IEnumerable source;

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public IEnumerable Source
        {
            get => source;
            set
            {
                if (source is System.Collections.Specialized.INotifyCollectionChanged old)
                    old.CollectionChanged -= OnSourceChanged;
                source = value;
                if (source is System.Collections.Specialized.INotifyCollectionChanged now)
                    now.CollectionChanged += OnSourceChanged;
                Refresh();
            }
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();
        public IList<object> Items { get; private set; } = new List<object>();
        public IList<object> DisplayItems { get; private set; } = new List<object>();

        void OnSourceChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => Refresh();

        public void Refresh()
        {
            var items = new List<object>();
            if (source != null)
                foreach (var item in source)
                    items.Add(item);

            var groups = new List<GroupResult>();
            var display = new List<object>();
            if (GroupDescriptors.Count == 0)
            {
                display.AddRange(items);
            }
            else
            {
                // Only the first group descriptor is used, so several descriptors give a single
                // level here, where Syncfusion's DataSource nests them. Groups keep the order in
                // which they were first seen unless a Comparer sorts them.
                var descriptor = GroupDescriptors[0];
                foreach (var item in items)
                {
                    var key = descriptor.KeySelector != null
                        ? descriptor.KeySelector(item)
                        : item?.GetType().GetProperty(descriptor.PropertyName)?.GetValue(item);
                    var group = groups.Find(g => Equals(g.Key, key));
                    if (group == null)
                        groups.Add(group = new GroupResult { Key = key, Items = new List<object>() });
                    ((List<object>)group.Items).Add(item);
                }
                if (descriptor.Comparer != null)
                {
                    for (int i = 1; i < groups.Count; i++)
                    {
                        var moving = groups[i];
                        int j = i;
                        while (j > 0 && descriptor.Comparer.Compare(groups[j - 1], moving) > 0)
                        {
                            groups[j] = groups[j - 1];
                            j--;
                        }
                        groups[j] = moving;
                    }
                }
                foreach (var group in groups)
                {
                    display.Add(group);
                    foreach (var item in group.Items)
                        display.Add(item);
                }
            }
            Items = items;
            DisplayItems = display;
        }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    public class GroupResult
    {
        public object Key { get; set; }
        public IEnumerable Items { get; set; }
    }
}
