using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF.Controls
{

    /// <summary>
    /// Picker with a bindable items source and selected item.
    /// </summary>
    public class Picker : Xamarin.Forms.Picker
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Picker"/> class.
        /// </summary>
        public Picker()
        {
            // Keeps SelectedItem following the user's choice in the native picker.
            SelectedIndexChanged += OnSelectedIndexChanged;
        }

        /// <summary>
        /// The items source property.
        /// </summary>
        public static BindableProperty ItemsSourceProperty =
            BindableProperty.Create<Picker, System.Collections.IEnumerable>(o => o.ItemsSource, null, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// Gets or sets the items source.
        /// </summary>
        public System.Collections.IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// The selected item property.
        /// </summary>
        public static BindableProperty SelectedItemProperty =
            BindableProperty.Create<Picker, Object>(o => o.SelectedItem, null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public Object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
            Picker p = bindable as Picker;

            // Items hold each element's ToString text, so a null element throws and elements with
            // the same text look alike.
            p.Items.Clear();
            if (newvalue != null)
            {
                foreach (object item in newvalue)
                {
                    p.Items.Add(item.ToString());
                }
                // A SelectedItem set before the source is shown now.
                OnSelectedItemChanged(p, null, p.SelectedItem);
            }
        }

        void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // An index of -1 means nothing selected and clears SelectedItem.
            if (SelectedIndex < 0 || SelectedIndex > (Items.Count - 1))
            {
                SelectedItem = null;
            }
            else
            {
                // The source is copied into a list on every change, so SelectedIndex maps back to
                // the object at that position.
                SelectedItem = new List<object>(ItemsSource.Cast<object>())[SelectedIndex];
            }
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            Picker p = bindable as Picker;

                // A null selection or a value not in the source gives IndexOf -1, which clears the
                // selection; without a source the item is shown once the source is set.
                if (p.ItemsSource != null)
                {
                    p.SelectedIndex = new List<object>(p.ItemsSource.Cast<object>()).IndexOf(newvalue);
                }
         }

    }
}
