/*
 * Edits a nullable DateTimeOffset. A DatePicker shows the value, a read-only Entry stands in for
 * it when it is null, and a button clears it. The bindable Date property is the single source:
 * every change runs DateChanged, which pushes the day into the picker and calls EnableDisable.
 * That method shows either the picker or the null presenter, and shows the clear button only when
 * AllowNullValue is true. Picking a day writes Date back. Tapping the null presenter fills Date
 * with the current time. The three style properties are forwarded to the matching inner control as
 * they change.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Zendanix.Belmerel.XF.Controls
{
    /// <summary>
    /// Date schow/edit
    /// </summary>
    public class DateEntry : ContentView , INotifyPropertyChanged
    {

        /// <summary>
        /// Date binds two-way by default. Changes from a binding, from code or from the inner
        /// controls all pass through DateChanged, so the picker and the visibility always follow
        /// the current value.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), 
                typeof(DateTimeOffset?), typeof(DateEntry), default(DateTimeOffset?), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindableObj, oldValue, newValue) =>
                                                                                      {
                                                                                           var control = (DateEntry)bindableObj;
                                                                                           control.DateChanged((DateTimeOffset?)oldValue, (DateTimeOffset?)newValue);
                                                                                       });
        /// <summary>
        /// Gets or sets the Date value.
        /// </summary>
        public DateTimeOffset? Date
        {
            get { return (DateTimeOffset?)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }
        private void DateChanged(DateTimeOffset? oldValue, DateTimeOffset? newValue)
        {
            // A null value leaves the picker's date as it was; the picker is only hidden, so it
            // still holds the last day shown when it reappears.
            if (newValue != null)
            {
                // The offset value is converted to this device's clock before it reaches the
                // picker. For example, 23:30 at offset +00:00, seen on a +02:00 device, becomes
                // 01:30 of the next day, so the picker shows that next day.
                _dateBrowser.Date = newValue.Value.LocalDateTime;
            }
            EnableDisable();
        }
        /// <summary>
        /// AllowNullValue only decides whether the clear button is visible. With it false, the user
        /// cannot clear the value, though code or a binding still can set Date to null.
        /// </summary>
        public static readonly BindableProperty AllowNullValueProperty = BindableProperty.Create(nameof(AllowNullValue),
                typeof(bool), typeof(DateEntry), default(bool), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindableObj, oldValue, newValue) =>
                                                                                      {
                                                                                          var control = (DateEntry)bindableObj;
                                                                                          control.AllowNullValueChanged((bool)oldValue, (bool)newValue);
                                                                                      });
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DateEntry"/> allows a null value.
        /// </summary>
        public bool AllowNullValue
        {
            get { return (bool)GetValue(AllowNullValueProperty); }
            set { SetValue(AllowNullValueProperty, value); }
        }
        private void AllowNullValueChanged(bool oldValue, bool newValue)
        {
            // The callback runs only on a real change. A new control therefore starts with Date
            // null and AllowNullValue false. Only an explicit change from true to false fills in
            // the current time, and that assignment re-enters DateChanged.
            if (!newValue)
            {
                if (Date == null)
                {
                    Date = DateTime.Now;
                }
            }
            EnableDisable();
        }

        /// <summary>
        /// This handler and the two style handlers after it copy the new style onto one inner
        /// control each, then raise PropertyChanged for the outer property.
        /// </summary>
        public static readonly BindableProperty DatePickerStyleProperty = BindableProperty.Create(nameof(DatePickerStyle),
                typeof(Style), typeof(DateEntry), propertyChanged: (bindableObj, oldValue, newValue) =>
                                                                                      {
                                                                                          var control = (DateEntry)bindableObj;
                                                                                          control.DatePickerStyleChanged((Style)oldValue, (Style)newValue);
                                                                                      });
        /// <summary>
        /// Gets or sets the style for thedatepicker.
        /// </summary>
        public Style DatePickerStyle
        {
            get
            {
                return (Style)GetValue(DatePickerStyleProperty);
            }
            set
            {
                SetValue(DatePickerStyleProperty, value);
            }
        }

        void DatePickerStyleChanged(Style oldValue, Style newValue)
        {
            _dateBrowser.Style = newValue;
            OnPropertyChanged(nameof(DatePickerStyle));
        }

        public static readonly BindableProperty NullDatePresenterStyleProperty = BindableProperty.Create(nameof(NullDatePresenterStyle),
                typeof(Style), typeof(DateEntry), propertyChanged: (bindableObj, oldValue, newValue) =>
                                                                                    {
                                                                                        var control = (DateEntry)bindableObj;
                                                                                        control.NullDatePresenterStyleChanged((Style)oldValue, (Style)newValue);
                                                                                    });

        /// <summary>
        /// Gets or sets the style for  null value presenter.
        /// </summary>
        public Style NullDatePresenterStyle
        {
            get
            {
                return (Style)GetValue(NullDatePresenterStyleProperty);
            }
            set
            {
                SetValue(NullDatePresenterStyleProperty, value);
            }
        }

        void NullDatePresenterStyleChanged(Style oldValue, Style newValue)
        {
            _nullDatePresenter.Style = newValue;
            OnPropertyChanged(nameof(NullDatePresenterStyle));
        }

        public static readonly BindableProperty NullButtonStyleProperty = BindableProperty.Create(nameof(NullButtonStyle),
                typeof(Style), typeof(DateEntry), propertyChanged: (bindableObj, oldValue, newValue) =>
                                                                                  {
                                                                                      var control = (DateEntry)bindableObj;
                                                                                      control.NullButtonStyleChanged((Style)oldValue, (Style)newValue);
                                                                                  });
        /// <summary>
        /// Gets or sets the style for the null date button.
        /// </summary>
        public Style NullButtonStyle
        {
            get
            {
                return (Style)GetValue(NullButtonStyleProperty);
            }
            set
            {
                SetValue(NullButtonStyleProperty, value);
            }
        }
        void NullButtonStyleChanged(Style oldValue, Style newValue)
        {
            _nullButton.Style = newValue;
            OnPropertyChanged(nameof(NullButtonStyle));
        }

        /// <summary>
        /// These inner controls are created once in the constructor and never reassigned. The
        /// property-changed handlers therefore reach them without null checks.
        /// </summary>
        private Button _nullButton;
        private Entry _nullDatePresenter;
        private StackLayout _nulDatePresenterContainer;
        private DatePicker _dateBrowser;

        /// <summary>
        /// Initializes a new instance of the <see cref="DateEntry"/> class.
        /// </summary>
        public DateEntry()
        {
            // Column 0 takes the remaining width and holds the picker and the null presenter on
            // top of each other. Column 1 sizes to the clear button.
            var grid = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            HorizontalOptions = LayoutOptions.Fill;

            _nullDatePresenter = new Entry
            {
                IsReadOnly = true,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Fill,
                Style = NullDatePresenterStyle
            };
            // The Entry is disabled and read-only, so taps are caught by this recognizer on its
            // container rather than by the Entry itself.
            var tapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            tapGestureRecognizer.Tapped += Presenter_Tapped;

            _nulDatePresenterContainer = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = { _nullDatePresenter },
                GestureRecognizers =
                {
                    tapGestureRecognizer
                }
            };

            this._nullButton = new Button
            {
                Style = NullButtonStyle
            };
            this._nullButton.Clicked += Nullbutton_Clicked;
            _dateBrowser = new DatePicker
            {
                HorizontalOptions = LayoutOptions.Fill,
                Style = DatePickerStyle
            };
            // Both user picks and assignments from DateChanged raise DateSelected, which is why
            // the handler compares days before writing Date back.
            this._dateBrowser.DateSelected += _dateBrowser_DateSelected;
            grid.Children.Add(_nulDatePresenterContainer);
            grid.Children.Add(_dateBrowser);
            grid.Children.Add(_nullButton);
            // The presenter container and the picker share column 0. Only one of them is visible
            // at a time, so they never show together.
            Grid.SetColumn(_nulDatePresenterContainer, 0);
            Grid.SetColumn(_dateBrowser, 0);
            Grid.SetColumn(_nullButton, 1);

            this.Content = grid;
            // Date starts null here, so the first state is the null presenter with the picker
            // hidden. The clear button is hidden because AllowNullValue is false.
            this.EnableDisable();
        }

        void _dateBrowser_DateSelected(object sender, DateChangedEventArgs e)
        {
            // A Date set in code reaches the picker as its local day and stays as it is; a newly
            // picked day is wrapped with the local offset, which re-enters DateChanged and writes
            // the same date back to the picker.
            if (this.Date == null || this.Date.Value.LocalDateTime.Date != _dateBrowser.Date)
            {
                this.Date = new DateTimeOffset(_dateBrowser.Date);
            }
            // The visible child of column 0 may have switched between the picker and the
            // presenter, so the layout is measured again.
            this.InvalidateLayout();
            this.EnableDisable();
        }

        void Presenter_Tapped(object sender, EventArgs e)
        {
            // Assigning Date runs DateChanged, which already moves the picker to the new day. The
            // next line sets the same local time again for a Date that was already non-null.
            if (this.Date == null) {
                this.Date = DateTime.Now;
            }
            _dateBrowser.Date = this.Date.Value.LocalDateTime;
            this.EnableDisable();
        }

        void Nullbutton_Clicked(object sender, EventArgs e)
        {
            // Date becomes null, so DateChanged skips the picker and only EnableDisable switches
            // to the null presenter. The picker keeps its old day.
            this.Date = null;
            this.EnableDisable();
        }

        /// <summary>
        /// This keeps one rule: exactly one of the picker and the null presenter is visible, chosen
        /// only by whether Date is null. The button's visibility depends on AllowNullValue alone.
        /// </summary>
        private void EnableDisable() {
            if (this.Date != null) {
                this._nullDatePresenter.IsVisible = false;
                this._dateBrowser.IsVisible = true;
            } else {
                this._nullDatePresenter.IsVisible = true;
                this._dateBrowser.IsVisible = false;
            }
            if (this.AllowNullValue) {
                this._nullButton.IsVisible = true;
            } else {
                _nullButton.IsVisible = false;
            }
        }
    }
}
