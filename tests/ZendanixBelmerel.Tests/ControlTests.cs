/*
 * Tests the templated item controls, the wrap grid layout, the picker, the date entry and the
 * IEnumerable helpers on the Forms stub platform, each after FormsPlatform.Init and Attach.
 * WrapGridListView and FlexView run one shared scenario, KeepsTemplatedChildrenInStep, which gets
 * each control's constructor, children accessor and its source, template and selector properties.
 * That scenario drives a BatchCollection through insert, range removal, move, replace, selector
 * change, reset, clear and source replacement, checking the children's texts after each step. The
 * layout test traces cell bounds and measured heights from fixed label sizes and spacings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.XF.Controls;

namespace ZendanixBelmerel.Tests
{
    /// <summary>
    /// An observable collection that can remove several items with one notification.
    /// </summary>
    public class BatchCollection : ObservableCollection<string>
    {
        public BatchCollection(params string[] items) : base(items)
        {
        }

        /// <summary>
        /// Captures the removed items first, removes them through Items so no event is raised per
        /// item, then raises a single Remove with all of them and their start index: on a,x,b,c,d,
        /// RemoveRange(2, 2) removes b and c and reports both at index 2.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            var removed = this.Skip(index).Take(count).ToList();
            for (int i = 0; i < count; i++)
                Items.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, index));
        }

        /// <summary>
        /// Refills Items silently and raises a single Reset, so a listener must rebuild from the
        /// collection's current contents.
        /// </summary>
        public void ResetTo(params string[] items)
        {
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public class ItemSelector : DataTemplateSelector
    {
        /// <summary>
        /// Called for every item; there is no fallback when it is left null.
        /// </summary>
        public Func<object, DataTemplate> Select;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => Select(item);
    }

    /// <summary>
    /// Has no change notification, so the picker's two-way binding reads Item once when bound and
    /// then only writes back to it.
    /// </summary>
    public class Choice
    {
        public object Item { get; set; }
    }

    public class ControlTests
    {
        /// <summary>
        /// Each item gets a new T whose text property is bound to the item itself (path "."), so
        /// the item also becomes the view's BindingContext.
        /// </summary>
        static DataTemplate Bound<T>(BindableProperty text) where T : View, new()
        {
            return new DataTemplate(() =>
            {
                var view = new T();
                view.SetBinding(text, ".");
                return view;
            });
        }

        /// <summary>
        /// Shared by all tests; a DataTemplate only holds the factory, so each use still makes new
        /// labels.
        /// </summary>
        static readonly DataTemplate LabelTemplate = Bound<Label>(Label.TextProperty);

        /// <summary>Labels show their text, buttons their text in brackets.</summary>
        static string Texts(IEnumerable<View> children) =>
            string.Join(",", children.Select(c => c is Button b ? "[" + b.Text + "]" : ((Label)c).Text));

        static void KeepsTemplatedChildrenInStep(Func<BindableObject> create, Func<BindableObject, IList<View>> children,
            BindableProperty source, BindableProperty template, BindableProperty selector)
        {
            // Without either template, setting the source must throw a plain Exception with this
            // exact message.
            FormsPlatform.Init(Device.Android, TargetIdiom.Phone);
            var untemplated = create();
            var ex = Assert.Throws<Exception>(() => untemplated.SetValue(source, new[] { "a" }));
            Assert.Equal("ItemTemplate or ItemTemplateSelector must be supplied.", ex.Message);

            var items = new BatchCollection("a", "b", "c", "d");
            var view = create();
            // The template is set before the source, so setting the source creates the children at
            // once.
            FormsPlatform.Attach((Element)view);
            view.SetValue(template, LabelTemplate);
            view.SetValue(source, items);
            Assert.Equal("a,b,c,d", Texts(children(view)));
            // Each child's BindingContext is its item, in the collection's order.
            Assert.Equal(items, children(view).Select(c => c.BindingContext));

            // Trace: Insert(1, "x") gives a,x,b,c,d; RemoveRange(2, 2) drops b and c, giving
            // a,x,d; Move(2, 0) gives d,a,x; replacing index 0 with "b" gives b,a,x.
            items.Insert(1, "x");
            Assert.Equal("a,x,b,c,d", Texts(children(view)));
            items.RemoveRange(2, 2);
            Assert.Equal("a,x,d", Texts(children(view)));
            items.Move(2, 0);
            items[0] = "b";
            Assert.Equal("b,a,x", Texts(children(view)));

            // The selector wins over ItemTemplate and picks per item.
            view.SetValue(selector, new ItemSelector { Select = item => (string)item == "x" ? Bound<Button>(Button.TextProperty) : LabelTemplate });
            // Setting the selector rebuilds the existing children, and later adds and the reset
            // use it too.
            Assert.Equal("b,a,[x]", Texts(children(view)));
            items.Add("x");
            Assert.Equal("b,a,[x],[x]", Texts(children(view)));
            items.ResetTo("r", "x");
            Assert.Equal("r,[x]", Texts(children(view)));

            // Clear on an ObservableCollection raises Reset, which must empty the children.
            items.Clear();
            Assert.Empty(children(view));

            // A replaced source no longer edits the children.
            view.SetValue(source, new[] { "n" });
            // Adding to the old collection after the source was replaced must leave the children
            // alone; a null source empties them.
            items.Add("old");
            Assert.Equal("n", Texts(children(view)));
            view.SetValue(source, null);
            Assert.Empty(children(view));
        }

        [Fact]
        public void WrapGridListViewMakesATemplatedChildPerItemAndFollowsTheCollection()
        {
            KeepsTemplatedChildrenInStep(() => new WrapGridListView(), v => ((WrapGridListView)v).Children,
                WrapGridListView.ItemsSourceProperty, WrapGridListView.ItemTemplateProperty, WrapGridListView.ItemTemplateSelectorProperty);
        }

        [Fact]
        public void FlexViewMakesATemplatedChildPerItemAndFollowsTheCollection()
        {
            KeepsTemplatedChildrenInStep(() => new FlexView(), v => ((FlexView)v).Children,
                FlexView.ItemsSourceProperty, FlexView.ItemTemplateProperty, FlexView.ItemTemplateSelectorProperty);
        }

        [Fact]
        public void WrapGridLayoutPlacesChildrenInRowsAndGrowsWithThem()
        {
            FormsPlatform.Init(Device.Android, TargetIdiom.Phone);
            var items = new ObservableCollection<string> { "a", "b", "c", "d", "e" };
            var view = new WrapGridListView { ColumnSpacing = 10, RowSpacing = 5, ItemTemplate = LabelTemplate, ItemsSource = items };
            FormsPlatform.Attach(view);

            // Labels measure 100 x 20, so three fit in 320 with 10 between them.
            view.Layout(new Rectangle(0, 0, 320, 400));
            // Row 1: child 1 starts at 100 + 10 = 110; child 3 starts row 2 at 20 + 5 = 25.
            Assert.Equal(new Rectangle(110, 0, 100, 20), view.Children[1].Bounds);
            Assert.Equal(new Rectangle(0, 25, 100, 20), view.Children[3].Bounds);
            // Five items make two rows, 20 + 5 + 20 = 45; seven make three, 3 × 20 + 2 × 5 = 70.
            Assert.Equal(45, view.Measure(320, double.PositiveInfinity).Request.Height);
            items.Add("f");
            items.Add("g");
            Assert.Equal(70, view.Measure(320, double.PositiveInfinity).Request.Height);

            // Two columns of (320 - 10) / 2, each cell half as high as wide.
            view.FixedColumnCount = 2;
            view.FixedCellAspectRatio = 0.5;
            view.Layout(new Rectangle(0, 0, 320, 500));
            // Each column is (320 − 10) / 2 = 155 wide and 155 × 0.5 = 77.5 high; child 1 starts
            // at 155 + 10 = 165, and child 4 is in the third row at 2 × (77.5 + 5) = 165.
            Assert.Equal(new Rectangle(165, 0, 155, 77.5), view.Children[1].Bounds);
            Assert.Equal(new Rectangle(0, 165, 155, 77.5), view.Children[4].Bounds);
            // Seven items in two columns make four rows: 4 × 77.5 + 3 × 5 = 325.
            Assert.Equal(4 * 77.5 + 3 * 5, view.Measure(320, double.PositiveInfinity).Request.Height);

            // Children 0 wide with no spacing between them share one row.
            var empty = new WrapGridLayout { Children = { new BoxView { WidthRequest = 0, HeightRequest = 10 }, new BoxView { WidthRequest = 0, HeightRequest = 10 } } };
            FormsPlatform.Attach(empty);
            empty.Layout(new Rectangle(0, 0, 320, 100));
            // The two cells split the 320 evenly, so the second starts at 160 and is 160 wide.
            Assert.Equal(new Rectangle(160, 0, 160, 10), empty.Children[1].Bounds);
        }

        [Fact]
        public void PickerListsTheItemsAndKeepsSelectedItemAndIndexInStep()
        {
            FormsPlatform.Init(Device.Android, TargetIdiom.Phone);
            var items = new[] { new Uri("http://a.example/"), new Uri("http://b.example/"), new Uri("http://c.example/") };
            var picker = new Zendanix.Belmerel.XF.Controls.Picker { ItemsSource = items };
            FormsPlatform.Attach(picker);
            // Items lists each element's ToString text, here the Uri strings.
            Assert.Equal(new[] { "http://a.example/", "http://b.example/", "http://c.example/" }, picker.Items);

            picker.SelectedIndex = 1;
            Assert.Same(items[1], picker.SelectedItem);
            picker.SelectedItem = items[2];
            Assert.Equal(2, picker.SelectedIndex);
            // An index of −1 clears the selection to null.
            picker.SelectedIndex = -1;
            Assert.Null(picker.SelectedItem);

            // Bound before its items, as markup may order it; the binding is two-way by default.
            var choice = new Choice { Item = items[2] };
            var bound = new Zendanix.Belmerel.XF.Controls.Picker { BindingContext = choice };
            bound.SetBinding(Zendanix.Belmerel.XF.Controls.Picker.SelectedItemProperty, nameof(Choice.Item));
            bound.ItemsSource = items;
            // The bound item is found once the items arrive, giving index 2.
            Assert.Equal(2, bound.SelectedIndex);
            bound.SelectedIndex = 0;
            // A selection made on the picker flows back into Choice.Item.
            Assert.Same(items[0], choice.Item);
        }

        [Fact]
        public void DateEntryShowsPlaceholderOrPickerAndSetsTheDate()
        {
            FormsPlatform.Init(Device.Android, TargetIdiom.Phone);
            var entry = new DateEntry();
            FormsPlatform.Attach(entry);
            // The parts are found by position: placeholder Entry inside the StackLayout at 0,
            // DatePicker at 1, clear Button at 2.
            var grid = (Grid)entry.Content;
            var container = (StackLayout)grid.Children[0];
            var placeholder = (Entry)container.Children[0];
            var picker = (DatePicker)grid.Children[1];
            var clear = (Button)grid.Children[2];
            Assert.Null(entry.Date);
            Assert.True(placeholder.IsVisible);
            Assert.False(picker.IsVisible);
            Assert.False(clear.IsVisible);

            ((TapGestureRecognizer)container.GestureRecognizers[0]).SendTapped(container);
            // Tapping the placeholder's container sets today's date and swaps the placeholder for
            // the picker.
            Assert.Equal(DateTime.Today, entry.Date.Value.Date);
            Assert.False(placeholder.IsVisible);
            Assert.True(picker.IsVisible);

            picker.Date = new DateTime(2020, 5, 17);
            // A date picked comes back as a DateTimeOffset built from that day, with the local
            // offset.
            Assert.Equal(new DateTimeOffset(new DateTime(2020, 5, 17)), entry.Date);

            // A date set in code keeps its time and offset; the picker shows its local day.
            var set = new DateTimeOffset(2021, 3, 4, 15, 30, 0, TimeSpan.FromHours(5));
            entry.Date = set;
            Assert.Equal(set.LocalDateTime.Date, picker.Date);
            Assert.Equal(set.Offset, entry.Date.Value.Offset);
            Assert.Equal(set, entry.Date);

            entry.AllowNullValue = true;
            // The clear button is shown only while AllowNullValue is true; clicking it sets Date
            // to null and shows the placeholder again.
            Assert.True(clear.IsVisible);
            clear.SendClicked();
            Assert.Null(entry.Date);
            Assert.True(placeholder.IsVisible);
            Assert.False(picker.IsVisible);

            entry.AllowNullValue = false;
            // Turning AllowNullValue off while Date is null sets today's date and shows the
            // picker.
            Assert.Equal(DateTime.Today, entry.Date.Value.Date);
            Assert.False(clear.IsVisible);
            Assert.True(picker.IsVisible);

            entry.DatePickerStyle = new Style(typeof(DatePicker)) { Setters = { new Setter { Property = DatePicker.TextColorProperty, Value = Color.Red } } };
            entry.NullDatePresenterStyle = new Style(typeof(Entry)) { Setters = { new Setter { Property = Entry.PlaceholderProperty, Value = "no date" } } };
            entry.NullButtonStyle = new Style(typeof(Button)) { Setters = { new Setter { Property = Button.TextProperty, Value = "x" } } };
            // Each style reaches its inner part: the picker, the placeholder and the clear button.
            Assert.Equal(Color.Red, picker.TextColor);
            Assert.Equal("no date", placeholder.Placeholder);
            Assert.Equal("x", clear.Text);
        }

        /// <summary>
        /// A plain iterator with a null in the middle, so the helpers cannot use ICollection or
        /// IList and must count and copy the null too.
        /// </summary>
        static IEnumerable Letters()
        {
            yield return "a";
            yield return null;
            yield return "c";
        }

        [Fact]
        public void IEnumerableExtensionsIndexCountAndCopyAPlainEnumerable()
        {
            Assert.Equal("c", Letters().GetItemAt(2));
            // Indexes past the end or below zero give null instead of throwing.
            Assert.Null(Letters().GetItemAt(3));
            Assert.Null(Letters().GetItemAt(-1));
            Assert.Equal(3, Letters().GetCount());
            Assert.Equal(new object[] { "a", null, "c" }, Letters().GetList());
        }
    }
}
