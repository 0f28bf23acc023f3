/*
 * A vertically scrolling view that turns each item of a bound collection into a child view of one
 * inner WrapGridLayout, which does the actual arrangement. Setting ItemsSource, ItemTemplate or
 * ItemTemplateSelector clears the layout and rebuilds one child per item through
 * CreateChildForItem, which picks a template, instantiates it and binds the item to it. When the
 * source raises collection-change events, ItemsSource_CollectionChanged patches children by index
 * instead of rebuilding, so children must stay in the same order as the source items. The spacing,
 * column count and cell aspect ratio properties just pass their values on to the inner layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF.Controls
{
    public class WrapGridListView : ScrollView
    {
        /// <summary>
        /// The only content of the scroll view; every generated item view lives in its Children, in
        /// the same order as the source items.
        /// </summary>
        private WrapGridLayout _wrapgridlayout;

        public WrapGridListView()
        {
            this.Orientation = ScrollOrientation.Vertical;
            this.Margin = new Thickness(0);

            _wrapgridlayout = new WrapGridLayout();
            // Spacing starts at 0 to match the bindable defaults, because a property-changed
            // callback does not run until a value differs from its default.
            _wrapgridlayout.ColumnSpacing = 0;
            _wrapgridlayout.RowSpacing = 0;
            // Fills horizontally without expanding, and expands vertically inside the scroll view.
            _wrapgridlayout.HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, false);
            _wrapgridlayout.VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true);

            this.Content = _wrapgridlayout;
        }

        /// <summary>
        /// The callback receives both the old and the new source so the handler can unsubscribe
        /// from the old collection.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(WrapGridListView),
            defaultValue: default(IEnumerable), defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindableObj, oldValue, newValue) => ((WrapGridListView)bindableObj).ItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(WrapGridListView),
            defaultValue: default(DataTemplate), defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindableObj, oldValue, newValue) => ((WrapGridListView)bindableObj).DataTemplateChanged());

        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.Create(nameof(ItemTemplateSelector), typeof(DataTemplateSelector), typeof(WrapGridListView),
           defaultValue: default(DataTemplateSelector), defaultBindingMode: BindingMode.OneWay,
           propertyChanged: (bindableObj, oldValue, newValue) => ((WrapGridListView)bindableObj).DataTemplateSelectorChanged());

        /// <summary>
        /// Spacing, column count and aspect ratio properties default to two-way binding, and their
        /// callbacks just copy each new value to the inner layout.
        /// </summary>
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(WrapGridListView), (double)0, BindingMode.TwoWay, null,
            (obj, oldvalue, newvalue) => { ((WrapGridListView)obj).ColumnSpacingChanged(obj, oldvalue, newvalue); }, null, null, null);

        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(WrapGridListView), (double)0, BindingMode.TwoWay, null,
            (obj, oldvalue, newvalue) => { ((WrapGridListView)obj).RowSpacingChanged(obj, oldvalue, newvalue); }, null, null, null);

        public static readonly BindableProperty FixedColumnCountProperty = BindableProperty.Create(nameof(FixedColumnCount), typeof(int?), typeof(WrapGridLayout), null, BindingMode.TwoWay, null,
            (obj, oldvalue, newvalue) => { ((WrapGridListView)obj).FixedColumnCountChanged(obj, oldvalue, newvalue); }, null, null, null);

        public static readonly BindableProperty FixedCellAspectRatioProperty = BindableProperty.Create(nameof(FixedCellAspectRatio), typeof(double?), typeof(WrapGridLayout), null, BindingMode.TwoWay, null,
            (obj, oldvalue, newvalue) => { ((WrapGridListView)obj).FixedCellAspectRatioChanged(obj, oldvalue, newvalue); }, null, null, null);


        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        void ItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Detaching first stops a replaced collection from still editing this view's children
            // through its events.
            if (oldValue != null)
            {
                if (oldValue is INotifyCollectionChanged)
                    (oldValue as INotifyCollectionChanged).CollectionChanged -= ItemsSource_CollectionChanged;
            }

            // Rebuilds from scratch; a DataTemplate that makes a view per item runs for every
            // element here, and a null source leaves no children.
            _wrapgridlayout.Children.Clear();
            if (newValue != null)
            {
                // Subscribed before the children are built, so later changes to this collection
                // are applied incrementally.
                if (newValue is INotifyCollectionChanged)
                    (newValue as INotifyCollectionChanged).CollectionChanged += ItemsSource_CollectionChanged;

                foreach (var dataitem in newValue)
                {
                    View newchild = CreateChildForItem(dataitem);
                    if (newchild != null)
                        _wrapgridlayout.Children.Add(newchild);
                }
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        void DataTemplateChanged()
        {
            // Setting ItemTemplate to null while no selector is set throws here, before any
            // children are removed.
            if (ItemTemplate == null && ItemTemplateSelector == null)
                throw new Exception("ItemTemplate or ItemTemplateSelector must be supplied.");

            _wrapgridlayout.Children.Clear();

            if (ItemsSource != null)
            {
                foreach (var dataitem in ItemsSource)
                {
                    View newchild = CreateChildForItem(dataitem);
                    if (newchild != null)
                        _wrapgridlayout.Children.Add(newchild);
                }
            }
        }

        public DataTemplateSelector ItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Same rebuild as DataTemplateChanged but without its template check; if neither template
        /// is set, the failure comes from CreateChildForItem once the source has an item.
        /// </summary>
        void DataTemplateSelectorChanged()
        {
            _wrapgridlayout.Children.Clear();

            if (ItemsSource != null)
            {
                foreach (var dataitem in ItemsSource)
                {
                    View newchild = CreateChildForItem(dataitem);
                    if (newchild != null)
                        _wrapgridlayout.Children.Add(newchild);
                }
            }
        }

        public double ColumnSpacing
        {
            get
            {
                return (double)GetValue(ColumnSpacingProperty);
            }
            set
            {
                SetValue(ColumnSpacingProperty, value);
            }
        }

        private void ColumnSpacingChanged(BindableObject obj, object oldvalue, object newvalue)
        {
            _wrapgridlayout.ColumnSpacing = (double)newvalue;
        }

        public double RowSpacing
        {
            get
            {
                return (double)GetValue(RowSpacingProperty);
            }
            set
            {
                SetValue(RowSpacingProperty, value);
            }
        }

        private void RowSpacingChanged(BindableObject obj, object oldvalue, object newvalue)
        {
            _wrapgridlayout.RowSpacing = (double)newvalue;
        }

        public int? FixedColumnCount
        {
            get
            {
                return (int?)GetValue(FixedColumnCountProperty);
            }
            set
            {
                SetValue(FixedColumnCountProperty, value);
            }
        }

        private void FixedColumnCountChanged(BindableObject obj, object oldvalue, object newvalue)
        {
            _wrapgridlayout.FixedColumnCount = (int?)newvalue;
        }

        public double? FixedCellAspectRatio
        {
            get
            {
                return (double?)GetValue(FixedCellAspectRatioProperty);
            }
            set
            {
                SetValue(FixedCellAspectRatioProperty, value);
            }
        }

        private void FixedCellAspectRatioChanged(BindableObject obj, object oldvalue, object newvalue)
        {
            _wrapgridlayout.FixedCellAspectRatio = (double?)newvalue;
        }

        View CreateChildForItem(object dataitem)
        {
            DataTemplate template = null;
            // A selector takes precedence, so ItemTemplate is ignored whenever
            // ItemTemplateSelector is set; SelectTemplate is given a null container.
            if (ItemTemplateSelector != null)
            {
                template = ItemTemplateSelector.SelectTemplate(dataitem, null);
            }
            else
            {
                template = ItemTemplate;
            }

            // A selector that returns null for an item throws just as having no template at all
            // does.
            if (template == null)
                throw new Exception("ItemTemplate or ItemTemplateSelector must be supplied.");


            // Each call creates a fresh view; template content that is not a View, such as a Cell,
            // is rejected below.
            var view = template.CreateContent() as View;

            if (view == null)
                throw new Exception("Datatemplate must create object which inherits View class.");

            // Setting the item as BindingContext lets bindings inside the template resolve against
            // that item.
            view.BindingContext = dataitem;
            return view;
        }

        void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Reset:

                    // Reset clears and recreates the items still in the source.
                    _wrapgridlayout.Children.Clear();
                    foreach (var dataitem in ItemsSource)
                        _wrapgridlayout.Children.Add(CreateChildForItem(dataitem));
                    break;

                case NotifyCollectionChangedAction.Add:

                    // New items are inserted one after another from NewStartingIndex: adding A and
                    // B at index 1 puts A at 1 and B at 2, pushing the old child at 1 to 3.
                    int index = args.NewStartingIndex;
                    foreach (object newitem in args.NewItems)
                    {
                        View newchild = CreateChildForItem(newitem);
                        if (newchild != null)
                            _wrapgridlayout.Children.Insert(index++, newchild);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:

                    // The index stays fixed because each RemoveAt shifts later children down: with
                    // OldStartingIndex 2 and three old items, the children originally at 2, 3 and
                    // 4 are removed.
                    index = args.OldStartingIndex;
                    foreach (object item in args.OldItems)
                    {
                        _wrapgridlayout.Children.RemoveAt(index);
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // Replace and Move take out the old items' children and insert the new items'
                    // at NewStartingIndex.
                    foreach (object item in args.OldItems)
                        _wrapgridlayout.Children.RemoveAt(args.OldStartingIndex);
                    // For a Move of one item from 0 to 3, child 0 is removed and a new view for
                    // the item is created and inserted at 3, so the moved item's view is rebuilt
                    // rather than reused.
                    index = args.NewStartingIndex;
                    foreach (object newitem in args.NewItems)
                        _wrapgridlayout.Children.Insert(index++, CreateChildForItem(newitem));
                    break;
            }
        }

        /// <summary>
        /// Exposes the inner layout's live list; the index-based updates above assume children
        /// match source items one-to-one, so editing this list directly shifts where later inserts
        /// and removals land.
        /// </summary>
        public IList<View> Children => _wrapgridlayout.Children;

    }
}
