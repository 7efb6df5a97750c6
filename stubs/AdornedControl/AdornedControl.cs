// Stand-in for the AdornedControl library (not served): a ContentControl that shows its AdornerContent
// (a loading mask, ...) in an adorner over its content while IsAdornerVisible is true.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AdornedControl
{
    public class AdornedControl : ContentControl
    {
        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register("IsAdornerVisible",
            typeof(bool), typeof(AdornedControl), new FrameworkPropertyMetadata(false, (d, e) => ((AdornedControl)d).UpdateAdorner()));

        public static readonly DependencyProperty AdornerContentProperty = DependencyProperty.Register("AdornerContent",
            typeof(FrameworkElement), typeof(AdornedControl), new FrameworkPropertyMetadata(null, (d, e) => ((AdornedControl)d).UpdateAdorner()));

        private ContentAdorner Adorner;

        public AdornedControl()
        {
            Loaded += (s, e) => UpdateAdorner();
            Unloaded += (s, e) => RemoveAdorner();
        }

        public bool IsAdornerVisible
        {
            get { return (bool)GetValue(IsAdornerVisibleProperty); }
            set { SetValue(IsAdornerVisibleProperty, value); }
        }

        public FrameworkElement AdornerContent
        {
            get { return (FrameworkElement)GetValue(AdornerContentProperty); }
            set { SetValue(AdornerContentProperty, value); }
        }

        private void UpdateAdorner()
        {
            RemoveAdorner();
            if (!IsAdornerVisible || AdornerContent == null || !IsLoaded)
                return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
                return;
            Adorner = new ContentAdorner(this, AdornerContent);
            layer.Add(Adorner);
        }

        private void RemoveAdorner()
        {
            if (Adorner == null)
                return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
                layer.Remove(Adorner);
            Adorner.Release();
            Adorner = null;
        }

        // Lays the content out over the whole adorned element
        private class ContentAdorner : Adorner
        {
            private readonly FrameworkElement Child;

            public ContentAdorner(UIElement adornedElement, FrameworkElement child) : base(adornedElement)
            {
                Child = child;
                AddLogicalChild(child);
                AddVisualChild(child);
            }

            public void Release()
            {
                RemoveVisualChild(Child);
                RemoveLogicalChild(Child);
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return Child;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                Child.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                Child.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
