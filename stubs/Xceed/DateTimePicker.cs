// Stand-in for Xceed's Extended WPF Toolkit (Xceed.Wpf.Toolkit, not served): the DateTimePicker that the
// HealthCheck's MainWindow uses, on the framework's DatePicker, with the members that its XAML and code use.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat { ShortDate, Custom }

    public class DateTimePicker : DatePicker
    {
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimePicker));

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public DateTimeFormat Format { get; set; }
        public string FormatString { get; set; }

        string StrFormat { get { return Format == DateTimeFormat.Custom ? FormatString : "d"; } }

        // The date as text in the picker's format ("" when none is picked)
        public new string Text
        {
            get { return SelectedDate.HasValue ? SelectedDate.Value.ToString(StrFormat, CultureInfo.InvariantCulture) : ""; }
            set { SelectedDate = DateTime.ParseExact(value, StrFormat, CultureInfo.InvariantCulture); }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            object oldValue = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            object newValue = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }
    }
}
