/*
 * Shows sixty randomly numbered stones, each with three values, by binding an observable
 * collection to the window's pnlPlayerStones through ItemsSource. SnapshotPanel moves its children
 * into a private Grid on a size change, renders that grid into a bitmap and paints the image as
 * its own background. NumStoneConverter turns a stone and a two-character parameter into Visible
 * or Hidden for an element in the item template.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace WpfTriangelo {

	/// <summary>
	/// Holds three independent values; Window1 sets each to a value from 1 to 6.
	/// </summary>
	class Stone {
		int top, left, right;

		public int Top {
			get { return top; }
			set { top = value; }
		}

		public int Left {
			get { return left; }
			set { left = value; }
		}

		public int Right {
			get { return right; }
			set { right = value; }
		}
	}

	public partial class Window1 : System.Windows.Window {
		ObservableCollection<Stone> playerStones = new ObservableCollection<Stone>();

		public Window1() {
			InitializeComponent();
			// The collection is bound before it is filled, so each later Add raises a change that
			// the panel picks up.
			pnlPlayerStones.ItemsSource = playerStones;

			Random r = new Random();
			// r.Next(6) returns 0 to 5, so adding 1 gives each value a range of 1 to 6.
			for (int i = 0; i < 60; i++)
				playerStones.Add(new Stone { Top = r.Next(6) + 1, Left = r.Next(6) + 1, Right = r.Next(6) + 1});
		}
	}

	class SnapshotPanel : Panel {
		private RenderTargetBitmap bmp;
		private Grid container = new Grid();
		/// <summary>
		/// Each flag lets one arrange or measure pass do its work after a size change; later passes
		/// return early until the next change sets them again.
		/// </summary>
		private bool aSizeChange = true;
		private bool mSizeChange = true;

		#region Constructors

		public SnapshotPanel() {
			Background = Brushes.Transparent;
			container.RenderSize = this.RenderSize;
		}

		#endregion

		#region Methods

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
			// Runs only while the container is empty; each child is detached from this panel's
			// visual and logical tree so the grid can become its parent.
			if (container.Children.Count == 0)
				foreach (UIElement ui in Children) {
					base.RemoveVisualChild(ui);
					base.RemoveLogicalChild(ui);
					container.Children.Add(ui);
				}

			int w = (int)this.ActualWidth, h = (int)this.ActualHeight;

			// Truncation can yield 0, for example a width of 0.4, so each side is kept at least 1
			// pixel for the bitmap.
			w = (w > 0) ? w : 1;
			h = (h > 0) ? h : 1;
			bmp = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);

			container.RenderSize = this.RenderSize;
			container.Width = this.ActualWidth;
			container.Height = this.ActualHeight;
			// The grid has no parent to drive its layout, so it is sized and laid out here before
			// being drawn.
			container.UpdateLayout();
			container.InvalidateVisual();
			container.Measure(this.RenderSize);

			BitmapFrame frame = BitmapFrame.Create(bmp);
			// Draws the grid into bmp at 96 DPI; the frame wraps that bitmap for the brush below.
			bmp.Render(container);

			this.Background = new ImageBrush(frame);
			base.OnRenderSizeChanged(sizeInfo);
			aSizeChange = mSizeChange = true;
		}

		protected override Visual GetVisualChild(int index) {
			return base.GetVisualChild(index);
		}

		protected override System.Collections.IEnumerator LogicalChildren {
			get {
				return base.LogicalChildren;
			}
		}

		protected override int VisualChildrenCount {
			get {
				// Children count as visuals only until ArrangeOverride clears aSizeChange; after
				// that the panel shows just its background image.
				return aSizeChange ? base.VisualChildrenCount : 0;
			}
		}

		protected override Size ArrangeOverride(Size finalSize) {
			if (Children == null || Children.Count == 0 || !aSizeChange)
				return finalSize;
			else
				aSizeChange = false;

			foreach (UIElement child in Children)
				child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));

			return finalSize;
		}

		protected override Size MeasureOverride(Size availableSize) {
			// With no pending change and finite bounds, the panel simply takes all the space
			// offered.
			if (!mSizeChange && !double.IsInfinity(availableSize.Height) && !double.IsInfinity(availableSize.Width))
				return availableSize;
			mSizeChange = false;

			var desiredSize = new Size(0, 0);

			foreach (UIElement child in Children) {
				child.Measure(availableSize);
				desiredSize.Width += child.DesiredSize.Width;
				desiredSize.Height += child.DesiredSize.Height;
			}
			// With unbounded space, such as inside a scroll viewer, the children are measured on every
			// pass and their summed sizes are returned instead, as a measure may not return infinity.
			if (double.IsInfinity(availableSize.Height) || double.IsInfinity(availableSize.Width))
				return desiredSize;
			else
				return availableSize;
		}

		#endregion
	}

	/// <summary>
	/// The first parameter character picks Top, Left or Right, and the second picks a rule from 1
	/// to 6. For example, "L5" with Left = 3 gives num 3, and rule 5 needs 4, 5 or 6, so the result
	/// is Hidden.
	/// </summary>
	[ValueConversion(typeof(Stone), typeof(Visibility))]
	public class NumStoneConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// A missing or too-short parameter leaves the element visible.
			if (value == null || parameter == null || !(parameter is string) || ((string)parameter).Length < 2)
				return System.Windows.Visibility.Visible;

			bool result = false;
			int num = 0;
			// An unknown letter leaves num at 0, which matches no rule, and an unknown digit
			// leaves result false; both give Hidden.
			switch (((string)parameter)[0]) {
				case 'T': num = ((Stone)value).Top; break;
				case 'L': num = ((Stone)value).Left; break;
				case 'R': num = ((Stone)value).Right; break;
			}

			switch (((string)parameter)[1]) {
				case '1': result = (num == 1 || num == 3 || num == 4 || num == 6); break;
				case '2': result = (num == 2 || num == 3 || num == 4 || num == 5 || num == 6); break;
				case '3': result = (num == 2 || num == 3 || num == 4 || num == 5 || num == 6); break;
				case '4':	result = (num == 5 || num == 6); break;
				case '5': result = (num == 4 || num == 5 || num == 6); break;
				case '6': result = (num == 5 || num == 6); break;
			}
			return result ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// The binding is one-way, so no value is ever converted back.
			throw new NotSupportedException("ConvertBack should never be called");
		}
	}
}
