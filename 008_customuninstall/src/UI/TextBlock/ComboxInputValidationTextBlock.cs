/*
 * A validation text block that also holds a combo box from its template. Its Source list and
 * SelectItem string are exposed as bindable properties. Each selection change in the template's
 * combo box is raised again as this control's own bubbling SelectionChanged routed event, so
 * parents can handle it without reaching into the template.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace custom_uninstall.UI.TextBlock
{
    public class ComboxInputValidationTextBlock : InputValidationTextBlock
    {
        public ComboBox combox;
        public ObservableCollection<string> Source
        {
            get { return (ObservableCollection<string>)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Source.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ObservableCollection<string>), typeof(ComboxInputValidationTextBlock), new PropertyMetadata(new ObservableCollection<string>()));


        public string SelectItem
        {
            get { return (string)GetValue(SelectItemProperty); }
            set { SetValue(SelectItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectItem.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectItemProperty =
            DependencyProperty.Register("SelectItem", typeof(string), typeof(ComboxInputValidationTextBlock), new PropertyMetadata(""));

        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(InputValidationTextBlock));

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { this.AddHandler(SelectionChangedEvent, value); }
            remove
            {
                this.RemoveHandler(SelectionChangedEvent, value);
            }
        }

        public ComboxInputValidationTextBlock()
        {
            // The registered default collection is one instance shared by every control of this
            // type. Giving each instance its own list keeps items added on one control from
            // showing up in all the others. SetCurrentValue still lets a binding or a local value
            // replace it.
            SetCurrentValue(SourceProperty, new ObservableCollection<string>());
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            combox = GetTemplateChild("filter_combox") as ComboBox;
            if (combox != null)
            {
                // Forwarding only happens when the template has a ComboBox named "filter_combox";
                // without it, SelectionChanged is never raised. The same removed and added items
                // are passed on with this control's event identity.
                combox.SelectionChanged += (o, e) =>
                {
                    SelectionChangedEventArgs newEventArgs = new SelectionChangedEventArgs(SelectionChangedEvent, e.RemovedItems, e.AddedItems);
                    RaiseEvent(newEventArgs);
                };
            }
        }
    }
}
