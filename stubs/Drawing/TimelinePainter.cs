// Stand-in of the method editor's framework, written from the plug-in's calls: the host's
// timeline chart, which lays out experiments one per row and paints them into a PNG.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Link.Toolbox
{
	/// <summary>
	/// Paints experiments as a timeline: one row each, placed and sized by their run time.
	/// </summary>
	public static class TimelinePainter
	{
		/// <summary>Chart units per minute of run time.</summary>
		public const decimal PixelsPerMinute = 8m;

		/// <summary>Height of one row.</summary>
		public const decimal RowHeight = 48m;

		/// <summary>Space between a node's Bounds and its CoreBounds.</summary>
		public const decimal Margin = 3m;

		/// <summary>Space around the picture and the text inside CoreBounds.</summary>
		public const decimal Padding = 3m;

		/// <summary>Text height at scale 1.</summary>
		public const decimal FontSize = 11m;

		/// <summary>Width of the row names left of the time axis.</summary>
		public const decimal HeaderWidth = 200m;

		/// <summary>Height of the time axis above the rows.</summary>
		public const decimal AxisHeight = 24m;

		/// <summary>Widest picture made; wider charts are painted at a smaller scale.</summary>
		public const decimal MaximumWidth = 2400m;

		/// <summary>
		/// Lays out each experiment in its own row (Layout), paints each through the node
		/// (PaintItem) and saves the chart as PNG at pngPath. Returns the scale used.
		/// </summary>
		public static decimal Paint(IEnumerable<PrometheusAction> experiments, string pngPath)
		{
			if (experiments == null)
			{
				throw new ArgumentNullException("experiments");
			}
			if (string.IsNullOrEmpty(pngPath))
			{
				throw new ArgumentException("No file to paint into.", "pngPath");
			}
			List<PrometheusAction> rows = experiments.Where(e => e != null).ToList();

			decimal lastMinute = 0;
			for (int i = 0; i < rows.Count; ++i)
			{
				IRange runtime = RuntimeOf(rows[i]);
				decimal start = runtime == null ? 0 : Math.Max(0, runtime.Start);
				decimal end = runtime == null ? 0 : Math.Max(start, runtime.End);
				lastMinute = Math.Max(lastMinute, end);
				rows[i].Layout(new Position(HeaderWidth + start * PixelsPerMinute, AxisHeight + i * RowHeight));
			}

			decimal width = HeaderWidth + lastMinute * PixelsPerMinute;
			foreach (PrometheusAction row in rows)
			{
				IArea bounds = row.Bounds;
				if (!bounds.IsEmpty)
				{
					width = Math.Max(width, bounds.Left + bounds.Width);
				}
			}
			width += 2 * Margin + 40;
			decimal height = AxisHeight + Math.Max(1, rows.Count) * RowHeight + Margin;
			decimal scale = Math.Min(1m, Math.Floor(MaximumWidth / width * 1000m) / 1000m);

			int pixelWidth = Math.Max(1, (int)Math.Ceiling(width * scale));
			int pixelHeight = Math.Max(1, (int)Math.Ceiling(height * scale));
			using (Bitmap bitmap = new Bitmap(pixelWidth, pixelHeight))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					PaintAxis(g, lastMinute, width, scale);
					for (int i = 0; i < rows.Count; ++i)
					{
						decimal top = AxisHeight + i * RowHeight;
						NodeDrawing.PaintText(g, new Area(Padding, top + Padding, HeaderWidth - 2 * Padding, RowHeight - 2 * Padding), scale, rows[i].PublicName);
						using (Pen pen = new Pen(Color.Gainsboro))
						{
							float y = (float)((top + RowHeight) * scale);
							g.DrawLine(pen, 0f, y, pixelWidth, y);
						}
					}
					foreach (PrometheusAction row in rows)
					{
						IActivityNode node = row;
						node.PaintItem(g, node, null, scale);
					}
				}
				bitmap.Save(pngPath, ImageFormat.Png);
			}
			return scale;
		}

		/// <summary>
		/// The run time the chart shows: the Gantt item's where the node is one, else its Runtime.
		/// </summary>
		public static IRange RuntimeOf(PrometheusAction action)
		{
			IGanttItem gantt = action as IGanttItem;
			return gantt != null ? gantt.Runtime : action.Runtime;
		}

		private static void PaintAxis(Graphics g, decimal lastMinute, decimal width, decimal scale)
		{
			decimal step = 1;
			foreach (decimal candidate in new[] { 1m, 2m, 5m, 10m, 20m, 50m, 100m, 200m, 500m, 1000m })
			{
				step = candidate;
				if (candidate * PixelsPerMinute * scale >= 40)
				{
					break;
				}
			}
			float axisY = (float)((AxisHeight - 2) * scale);
			using (Pen pen = new Pen(Color.DimGray))
			using (Font font = new Font(FontFamily.GenericSansSerif, (float)(10m * scale), GraphicsUnit.Pixel))
			using (Brush brush = new SolidBrush(Color.DimGray))
			{
				g.DrawLine(pen, (float)(HeaderWidth * scale), axisY, (float)(width * scale), axisY);
				for (decimal minute = 0; minute <= lastMinute; minute += step)
				{
					float x = (float)((HeaderWidth + minute * PixelsPerMinute) * scale);
					g.DrawLine(pen, x, axisY - (float)(4 * scale), x, axisY);
					g.DrawString(minute.ToString(CultureInfo.InvariantCulture) + " min", font, brush, x + 1, 0f);
				}
			}
		}
	}
}
