/*
 * Builds one child view for each item in ItemsSource. The view comes from ItemTemplateSelector if
 * one is set, otherwise from ItemTemplate, and its BindingContext is the item. Replacing the
 * source, the template or the selector clears all children and rebuilds them. When the source
 * raises CollectionChanged, its adds, removes, replacements and moves are applied to Children at
 * the same indexes. The handler is detached from the old source and attached to the new one, so
 * only the current collection changes the layout.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;


namespace Zendanix.Belmerel.XF.Controls {
    /// <summary>
    /// Flex view, derives from flex layout, uses templates to create items.
    /// </summary>
    public class FlexView : FlexLayout {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlexView"/> class.
        /// </summary>
        public FlexView ()
        {
        }

        /// <summary>
        /// The items source property.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(FlexView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindableObj, oldValue, newValue) => {
            // The callback fires only when a different value is stored. Assigning the same
            // collection instance again does not rebuild the children.
            var control = (FlexView)bindableObj;
            control.ItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue);

        });
        /// <summary>
        /// Gets or sets the items source.
        /// </summary>
        public IEnumerable ItemsSource {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// The item template property.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(FlexView), defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindableObj, oldValue, newValue) => {
                    var control = (FlexView)bindableObj;
                    control.DataTemplateChanged();
                });

        private void ItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Detaching first stops changes to a collection that is no longer the source from
            // inserting or removing children here.
            if (oldValue != null) {
                var userCollection = oldValue as INotifyCollectionChanged;
                if (userCollection != null) {
                    userCollection.CollectionChanged -= ItemsSource_CollectionChanged;
                }
            }

            // Children are rebuilt from the new source; setting null leaves none.
            this.Children.Clear();
            if (newValue != null) {
                var userCollection = newValue as INotifyCollectionChanged;
                if (userCollection != null) {
                    // A source without collection-change notification is read only once. Later
                    // changes to it are not reflected until ItemsSource is set again.
                    userCollection.CollectionChanged += ItemsSource_CollectionChanged;
                }

                foreach (var item in newValue) {
                    var child = CreateChildForItem(item);
                    if (child != null) {
                        this.Children.Add(child);
                    }
                }
            }

        }
        /// <summary>
        /// Gets or sets the item template. Use either <see cref="ItemTemplate">ItemTemplate</see> or <see cref="ItemTemplateSelector">ItemTemplateSelector</see> 
        /// </summary>
        public DataTemplate ItemTemplate {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        private void DataTemplateChanged()
        {
            // Clearing ItemTemplate while no selector is set throws here, before the existing
            // children are touched.
            if ((this.ItemTemplate == null) && (this.ItemTemplateSelector == null)) {
                throw new Exception("ItemTemplate or ItemTemplateSelector must be supplied.");
            }

            this.Children.Clear();


            if (ItemsSource != null) {
                foreach (var item in ItemsSource) {
                    var child = CreateChildForItem(item);
                    if (child != null) {
                        this.Children.Add(child);
                    }
                }
            }

        }



        /// <summary>
        /// The item template selector property.
        /// </summary>
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.Create(nameof(ItemTemplateSelector), typeof(DataTemplateSelector), typeof(FlexView), defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindableObj, oldValue, newValue) => {
                    var control = (FlexView)bindableObj;
                    control.DataTemplateSelectorChanged();
                });
        /// <summary>
        /// Gets or sets the item template selector.
        /// </summary>
        public DataTemplateSelector ItemTemplateSelector {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }

        private void DataTemplateSelectorChanged()
        {

            // Unlike the template handler, this one does not check for a missing template itself.
            // With a non-empty source, CreateChildForItem throws on the first item; with a null or
            // empty source, nothing is thrown.
            this.Children.Clear();
            if (ItemsSource != null) {
                foreach (var item in ItemsSource) {
                    var child = CreateChildForItem(item);
                    if (child != null) {
                        this.Children.Add(child);
                    }
                }
            }
        }

        private View CreateChildForItem(object dataitem)
        {
            DataTemplate usedtemplate = null;

            // The selector wins whenever it is set, and ItemTemplate is then ignored. The selector
            // receives no container, only the item.
            if (ItemTemplateSelector != null) {
                usedtemplate = ItemTemplateSelector.SelectTemplate(dataitem, null);
            } else {
                usedtemplate = ItemTemplate;
            }

            if (usedtemplate == null) {
                throw new Exception("ItemTemplate or ItemTemplateSelector must be supplied.");
            }

            // CreateContent may return a non-View, such as a cell. That content fails the cast and
            // raises the exception below, since Children accepts only views.
            var content = usedtemplate.CreateContent() as View;
            if (content == null) {
                throw new Exception("Datatemplate must create object which inherits View class.");
            }

            (content as BindableObject).BindingContext = dataitem;
            // The returned view is never null; every failure path throws instead.
            return content;
        }

        void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            int index;
            switch (args.Action) {

                // Reset removes everything and rebuilds from the items still in the source.
                case NotifyCollectionChangedAction.Reset:
                    this.Children.Clear();
                    // The children are rebuilt from the ItemsSource property rather than from the
                    // sender. They reflect whatever collection is bound at that moment.
                    foreach (var item in ItemsSource) {
                        this.Children.Add(CreateChildForItem(item));
                    }
                    break;

                case NotifyCollectionChangedAction.Add:
                    // New children go in at consecutive positions. For example, two items added at
                    // index 2 become children 2 and 3, and the former child 2 moves to 4.
                    index = args.NewStartingIndex;
                    foreach (var newItem in args.NewItems) {
                        var child = CreateChildForItem(newItem);
                        if (child != null) {
                            this.Children.Insert(index++, child);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Each removal shifts later children down, so the same index is removed once
                    // per old item. For example, index 1 with two old items removes the former
                    // children 1 and 2.
                    index = args.OldStartingIndex;
                    foreach (var oldItem in args.OldItems) {
                        this.Children.RemoveAt(index);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                // Replace and Move take out the old items' children and insert the new items' at
                // NewStartingIndex.
                case NotifyCollectionChangedAction.Move:
                    foreach (var oldItem in args.OldItems) {
                        this.Children.RemoveAt(args.OldStartingIndex);
                    }
                    // The old children are removed before inserting. NewStartingIndex therefore
                    // counts positions in the list with the old items already taken out.
                    index = args.NewStartingIndex;
                    foreach (var newItem in args.NewItems) {
                        this.Children.Insert(index++, CreateChildForItem(newItem));
                    }
                    break;
            }
        }
    }

}
