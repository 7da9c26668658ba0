// Stand-in of the method editor's framework, written from the plug-in's calls: how a node lays
// itself out on the timeline and paints itself (item, icon, link, text, image).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Generic
{
	public abstract partial class PrometheusAction : IActivityNode
	{
		private Area m_bounds;
		private Area m_coreBounds;
		private IImageManager m_imageManager;
		private bool m_imageManagerHooked;

		/// <summary>
		/// Raised by FireLayoutNeeded when the node must be laid out again.
		/// </summary>
		public event EventHandler LayoutNeeded;

		/// <summary>
		/// The outer border the node occupies after Layout (empty before).
		/// </summary>
		public IArea Bounds
		{
			get { return m_bounds ?? (m_bounds = new Area()); }
		}

		/// <summary>
		/// The part of Bounds the node draws into (empty before Layout).
		/// </summary>
		public IArea CoreBounds
		{
			get { return m_coreBounds ?? (m_coreBounds = new Area()); }
		}

		/// <summary>
		/// The node's picture at the size Layout asked for; disposed with the node.
		/// </summary>
		protected IImageManager ImageManager
		{
			get { return m_imageManager; }
			set
			{
				m_imageManager = value;
				if (!m_imageManagerHooked)
				{
					m_imageManagerHooked = true;
					Disposing += (sender, e) => DisposeImageManager();
				}
			}
		}

		/// <summary>
		/// Places the node with its upper left corner at upperLeft: as wide as its run time at
		/// TimelinePainter.PixelsPerMinute (at least one row high), one row high. Makes a new
		/// image manager when the image place changed size.
		/// </summary>
		public virtual void Layout(IPosition upperLeft)
		{
			if (upperLeft == null)
			{
				throw new ArgumentNullException("upperLeft");
			}
			decimal minutes = Runtime == null ? 0 : Math.Max(0, Runtime.End - Runtime.Start);
			decimal width = Math.Max(TimelinePainter.RowHeight, minutes * TimelinePainter.PixelsPerMinute);
			decimal height = TimelinePainter.RowHeight;
			decimal margin = TimelinePainter.Margin;
			Bounds.RangeX = new Range(upperLeft.X, upperLeft.X + width);
			Bounds.RangeY = new Range(upperLeft.Y, upperLeft.Y + height);
			CoreBounds.RangeX = new Range(upperLeft.X + margin, upperLeft.X + width - margin);
			CoreBounds.RangeY = new Range(upperLeft.Y + margin, upperLeft.Y + height - margin);

			Area image = NodeDrawing.ImageArea(CoreBounds);
			ISpan size = new Span(image.Width, image.Height);
			IImageManager manager = ImageManager;
			if (manager == null || manager.Size.Width != size.Width || manager.Size.Height != size.Height)
			{
				CreateNewImageManager(size);
			}
		}

		/// <summary>
		/// Paints the node into node's CoreBounds: frame, picture and text, within region (null = all).
		/// </summary>
		public virtual void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			IArea core = (node ?? this).CoreBounds;
			NodeDrawing.Paint(g, core, region, scale, ImageManager, (graphics, inner) => PaintText(graphics, inner, scale));
		}

		/// <summary>
		/// Paints the node's picture as an icon into position, marked when selected or focused.
		/// </summary>
		public virtual void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
		{
			if (position == null || position.IsEmpty)
			{
				return;
			}
			RectangleF rect = Area.ToRectangle(position, scale);
			using (Brush back = new SolidBrush(Color.White))
			{
				g.FillRectangle(back, rect);
			}
			IImageManager manager = ImageManager;
			if (manager != null)
			{
				manager.Paint(g, Area.From(position).Deflate(1), scale);
			}
			bool selected = state != null && state.Selected;
			using (Pen pen = new Pen(selected ? Color.RoyalBlue : Color.DimGray, selected ? 2f : 1f))
			{
				if (state != null && state.Focused)
				{
					pen.DashStyle = DashStyle.Dash;
				}
				g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
			}
		}

		/// <summary>
		/// Paints the connection from the bottom middle of parent to the top middle of child.
		/// </summary>
		public virtual void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
		{
			if (parent == null || child == null || parent.CoreBounds.IsEmpty || child.CoreBounds.IsEmpty)
			{
				return;
			}
			RectangleF from = Area.ToRectangle(parent.CoreBounds, scale);
			RectangleF to = Area.ToRectangle(child.CoreBounds, scale);
			GraphicsState saved = g.Save();
			try
			{
				if (region != null)
				{
					g.SetClip(region, CombineMode.Intersect);
				}
				using (Pen pen = new Pen(Color.DimGray))
				{
					g.DrawLine(pen, from.X + from.Width / 2, from.Bottom, to.X + to.Width / 2, to.Top);
				}
			}
			finally
			{
				g.Restore(saved);
			}
		}

		/// <summary>
		/// Writes PublicName, and the Layout description when it says more, into inner.
		/// </summary>
		protected virtual void PaintText(Graphics g, IArea inner, decimal scale)
		{
			string text = PublicName ?? string.Empty;
			string layout = Get(DescriptionType.Layout);
			if (!string.IsNullOrEmpty(layout) && layout != text)
			{
				text = text + Environment.NewLine + layout;
			}
			NodeDrawing.PaintText(g, inner, scale, text);
		}

		/// <summary>
		/// Makes the image manager for a picture place of size; a plain node has no picture.
		/// </summary>
		protected virtual void CreateNewImageManager(ISpan size)
		{
			IImageManager old = ImageManager;
			ImageManager = new global::Brimerel.MethodEditor.Link.Toolbox.ImageManager(null, size);
			if (old != null)
			{
				old.Dispose();
			}
		}

		/// <summary>
		/// Tells the chart that the node must be laid out again.
		/// </summary>
		protected virtual void FireLayoutNeeded()
		{
			LayoutNeeded?.Invoke(this, EventArgs.Empty);
		}

		private void DisposeImageManager()
		{
			IImageManager manager = m_imageManager;
			m_imageManager = null;
			if (manager != null)
			{
				manager.Dispose();
			}
		}
	}

	/// <summary>
	/// The parts of a node's drawing that the node and the canned-experiment adapter share.
	/// </summary>
	internal static class NodeDrawing
	{
		/// <summary>
		/// The square picture place at the left of a core area.
		/// </summary>
		public static Area ImageArea(IArea core)
		{
			decimal padding = TimelinePainter.Padding;
			decimal side = Math.Max(0, Math.Min(core.Height, core.Width) - 2 * padding);
			return new Area(core.Left + padding, core.Top + padding, side, side);
		}

		/// <summary>
		/// The text place right of the picture place.
		/// </summary>
		public static Area TextArea(IArea core)
		{
			Area image = ImageArea(core);
			decimal left = image.Left + image.Width + TimelinePainter.Padding;
			decimal right = core.Left + core.Width - TimelinePainter.Padding;
			return new Area(left, core.Top + TimelinePainter.Padding, Math.Max(0, right - left), Math.Max(0, core.Height - 2 * TimelinePainter.Padding));
		}

		/// <summary>
		/// Frame, picture and text of a node in core, clipped to region; nothing for an empty area.
		/// </summary>
		public static void Paint(Graphics g, IArea core, Region region, decimal scale, IImageManager manager, Action<Graphics, IArea> paintText)
		{
			if (core == null || core.IsEmpty)
			{
				return;
			}
			RectangleF rect = Area.ToRectangle(core, scale);
			if (region != null && !region.IsVisible(rect, g))
			{
				return;
			}
			GraphicsState saved = g.Save();
			try
			{
				if (region != null)
				{
					g.SetClip(region, CombineMode.Intersect);
				}
				using (Brush back = new SolidBrush(Color.FromArgb(232, 240, 250)))
				{
					g.FillRectangle(back, rect);
				}
				using (Pen pen = new Pen(Color.SteelBlue))
				{
					g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
				}
				if (manager != null)
				{
					manager.Paint(g, ImageArea(core), scale);
				}
				Area text = TextArea(core);
				if (!text.IsEmpty)
				{
					paintText(g, text);
				}
			}
			finally
			{
				g.Restore(saved);
			}
		}

		/// <summary>
		/// Text in an area, cut off with an ellipsis where it does not fit.
		/// </summary>
		public static void PaintText(Graphics g, IArea inner, decimal scale, string text)
		{
			if (inner == null || inner.IsEmpty || string.IsNullOrEmpty(text) || scale <= 0)
			{
				return;
			}
			RectangleF rect = Area.ToRectangle(inner, scale);
			using (Font font = new Font(FontFamily.GenericSansSerif, (float)(TimelinePainter.FontSize * scale), GraphicsUnit.Pixel))
			using (Brush brush = new SolidBrush(Color.Black))
			using (StringFormat format = new StringFormat())
			{
				format.Trimming = StringTrimming.EllipsisCharacter;
				g.DrawString(text, font, brush, rect, format);
			}
		}
	}
}
