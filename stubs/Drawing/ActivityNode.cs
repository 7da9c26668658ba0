// Stand-in of the method editor's framework, written from the plug-in's calls: the node as the
// chart lays it out and paints it, and the image manager that holds a node's picture.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Brimerel.MethodEditor.Link.Toolbox
{
	/// <summary>
	/// A node the chart lays out and paints.
	/// </summary>
	public interface IActivityNode
	{
		/// <summary>Raised when the node's look changed so that it must be laid out again.</summary>
		event EventHandler LayoutNeeded;

		/// <summary>The outer border the node occupies after Layout.</summary>
		IArea Bounds { get; }

		/// <summary>The part of Bounds the node draws into.</summary>
		IArea CoreBounds { get; }

		void Layout(IPosition upperLeft);

		void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale);

		void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale);

		void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale);
	}

	/// <summary>
	/// Holds a node's picture, drawn at the size of the place it is shown in.
	/// </summary>
	public interface IImageManager : IDisposable
	{
		/// <summary>The size the picture was made for.</summary>
		ISpan Size { get; }

		/// <summary>The picture at Size, or null when the node has none.</summary>
		Image Image { get; }

		/// <summary>Draws the picture into an area (scaled when the area differs from Size).</summary>
		void Paint(Graphics g, IArea area, decimal scale);
	}

	/// <summary>
	/// Image manager over a copy of a source image, resampled to the size asked for.
	/// </summary>
	public class ImageManager : IImageManager
	{
		private Bitmap m_image;

		/// <summary>
		/// Makes the picture from source at size; a null source gives a manager without picture.
		/// The source is copied, so it may be disposed afterwards.
		/// </summary>
		public ImageManager(Image source, ISpan size)
		{
			if (size == null)
			{
				throw new ArgumentNullException("size");
			}
			Size = new Span(size.Width, size.Height);
			int width = (int)Math.Round(size.Width);
			int height = (int)Math.Round(size.Height);
			if (source != null && width > 0 && height > 0)
			{
				m_image = new Bitmap(width, height);
				using (Graphics g = Graphics.FromImage(m_image))
				{
					g.Clear(Color.Transparent);
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					g.DrawImage(source, new Rectangle(0, 0, width, height));
				}
			}
		}

		public ISpan Size { get; private set; }

		public Image Image
		{
			get { return m_image; }
		}

		public void Paint(Graphics g, IArea area, decimal scale)
		{
			if (m_image == null || area == null || area.IsEmpty)
			{
				return;
			}
			g.DrawImage(m_image, Area.ToRectangle(area, scale));
		}

		public void Dispose()
		{
			Bitmap image = m_image;
			m_image = null;
			if (image != null)
			{
				image.Dispose();
			}
		}
	}
}
