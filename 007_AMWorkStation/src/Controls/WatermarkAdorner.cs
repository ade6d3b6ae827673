using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace AMWorkStation.Controls
{
    /// <summary>Watermark Adorner</summary>
    internal class WatermarkAdorner : Adorner
    {
        private readonly ContentPresenter contentPresenter;

        /// <summary>생성자</summary>
        public WatermarkAdorner(UIElement adornedElement, object watermark)
            : base(adornedElement)
        {
            this.IsHitTestVisible = false;
            this.contentPresenter = new ContentPresenter();
            this.contentPresenter.Content = watermark;
            this.contentPresenter.Opacity = 0.5;
            this.contentPresenter.Margin = new Thickness(10, 0, 0, 0);

            // Control이 ComboBox가 아닌 ItemsControl이면 Watermark를 가운데 정렬
            if (this.Control is ItemsControl && (this.Control is ComboBox) == false)
            {
                this.contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                this.contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // IsVisible True:Visible, False:Collapsed
            Binding b = new Binding("IsVisible");
            b.Source = adornedElement;
            b.Converter = new BooleanToVisibilityConverter();
            this.SetBinding(VisibilityProperty, b);
        }

        /// <summary>Gets the number of children.</summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>Get Control</summary>
        private Control Control
        {
            get { return (Control)this.AdornedElement; }
        }

        /// <summary>Gets the visual child.</summary>
        protected override Visual GetVisualChild(int index)
        {
            return this.contentPresenter;
        }

        /// <summary>Measures the override.</summary>
        protected override Size MeasureOverride(Size constraint)
        {
            this.contentPresenter.Measure(this.Control.RenderSize);
            return this.Control.RenderSize;
        }

        /// <summary>Arranges the override.</summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            this.contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
