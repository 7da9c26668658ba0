// Stand-in of the method editor's framework, written from the plug-in's calls: the geometry of
// the chart (areas, positions, spans), the visual state of a node and the Gantt item.
using System;
using System.Drawing;

namespace Brimerel.MethodEditor.Link.Toolbox
{
	/// <summary>
	/// A rectangle given by two ranges. Whatever lies at negative coordinates is off the chart,
	/// so a range of -1..0 gives no area.
	/// </summary>
	public interface IArea
	{
		IRange RangeX { get; set; }
		IRange RangeY { get; set; }
		decimal Left { get; }
		decimal Top { get; }
		decimal Width { get; }
		decimal Height { get; }
		bool IsEmpty { get; }
	}

	/// <summary>
	/// A point of the chart.
	/// </summary>
	public interface IPosition
	{
		decimal X { get; }
		decimal Y { get; }
	}

	/// <summary>
	/// A size of the chart.
	/// </summary>
	public interface ISpan
	{
		decimal Width { get; }
		decimal Height { get; }
	}

	/// <summary>
	/// How a node is shown (selected, focused).
	/// </summary>
	public interface INodeVisualState
	{
		bool Selected { get; }
		bool Focused { get; }
	}

	/// <summary>
	/// A node shown on the timeline: its run time in minutes.
	/// </summary>
	public interface IGanttItem
	{
		IRange Runtime { get; }
	}

	/// <summary>
	/// Plain area over two ranges; a null range counts as empty.
	/// </summary>
	public class Area : IArea
	{
		public Area()
		{
		}

		public Area(IRange rangeX, IRange rangeY)
		{
			RangeX = rangeX;
			RangeY = rangeY;
		}

		public Area(decimal left, decimal top, decimal width, decimal height)
		{
			RangeX = new Range(left, left + width);
			RangeY = new Range(top, top + height);
		}

		public IRange RangeX { get; set; }

		public IRange RangeY { get; set; }

		public decimal Left { get { return Low(RangeX); } }

		public decimal Top { get { return Low(RangeY); } }

		public decimal Width { get { return Length(RangeX); } }

		public decimal Height { get { return Length(RangeY); } }

		public decimal Right { get { return Left + Width; } }

		public decimal Bottom { get { return Top + Height; } }

		public bool IsEmpty { get { return Width <= 0 || Height <= 0; } }

		/// <summary>
		/// The area shrunk by a margin on every side (empty when the margin eats it up).
		/// </summary>
		public Area Deflate(decimal margin)
		{
			return new Area(Left + margin, Top + margin, Math.Max(0, Width - 2 * margin), Math.Max(0, Height - 2 * margin));
		}

		/// <summary>
		/// The area in pixels at a scale.
		/// </summary>
		public RectangleF ToRectangle(decimal scale)
		{
			return ToRectangle(this, scale);
		}

		public static RectangleF ToRectangle(IArea area, decimal scale)
		{
			return new RectangleF((float)(area.Left * scale), (float)(area.Top * scale), (float)(area.Width * scale), (float)(area.Height * scale));
		}

		/// <summary>
		/// A copy of any area as a plain one.
		/// </summary>
		public static Area From(IArea area)
		{
			return new Area(area.Left, area.Top, area.Width, area.Height);
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1} {2}x{3}", Left, Top, Width, Height);
		}

		private static decimal Low(IRange range)
		{
			return range == null ? 0 : Math.Max(0, range.Start);
		}

		private static decimal Length(IRange range)
		{
			return range == null ? 0 : Math.Max(0, range.End - Math.Max(0, range.Start));
		}
	}

	/// <summary>
	/// Plain position.
	/// </summary>
	public class Position : IPosition
	{
		public Position(decimal x, decimal y)
		{
			X = x;
			Y = y;
		}

		public decimal X { get; set; }

		public decimal Y { get; set; }

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", X, Y);
		}
	}

	/// <summary>
	/// Plain span.
	/// </summary>
	public class Span : ISpan
	{
		public Span(decimal width, decimal height)
		{
			Width = width;
			Height = height;
		}

		public decimal Width { get; set; }

		public decimal Height { get; set; }

		public override bool Equals(object obj)
		{
			ISpan other = obj as ISpan;
			return other != null && other.Width == Width && other.Height == Height;
		}

		public override int GetHashCode()
		{
			return Width.GetHashCode() ^ Height.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}x{1}", Width, Height);
		}
	}

	/// <summary>
	/// Plain visual state.
	/// </summary>
	public class NodeVisualState : INodeVisualState
	{
		public NodeVisualState()
		{
		}

		public NodeVisualState(bool selected, bool focused)
		{
			Selected = selected;
			Focused = focused;
		}

		public bool Selected { get; set; }

		public bool Focused { get; set; }
	}
}
