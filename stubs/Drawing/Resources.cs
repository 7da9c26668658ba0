// Stand-in of the method editor's framework, written from the plug-in's calls: the product's
// images. The art can't be had, so each one is a blank placeholder.
using System.Drawing;

namespace Brimerel.Prometheus
{
	/// <summary>
	/// The experiment images; every get returns a new blank placeholder bitmap the caller owns.
	/// </summary>
	public static class Resources
	{
		/// <summary>Side of a placeholder in pixels.</summary>
		public const int PlaceholderSize = 32;

		public static Bitmap MethodCeresFullMs { get { return Placeholder(); } }

		public static Bitmap MethodCeresFullMsConfirmation { get { return Placeholder(); } }

		public static Bitmap MethodCeresFullMsDiscovery { get { return Placeholder(); } }

		public static Bitmap MethodCeresFullMsAif { get { return Placeholder(); } }

		public static Bitmap MethodCeresFullMsVdia { get { return Placeholder(); } }

		public static Bitmap MethodCeresPrm { get { return Placeholder(); } }

		public static Bitmap MethodCeresSim { get { return Placeholder(); } }

		public static Bitmap MethodCeresSimConfirmation { get { return Placeholder(); } }

		public static Bitmap MethodAif { get { return Placeholder(); } }

		private static Bitmap Placeholder()
		{
			Bitmap image = new Bitmap(PlaceholderSize, PlaceholderSize);
			using (Graphics g = Graphics.FromImage(image))
			{
				g.Clear(Color.Gainsboro);
				using (Pen pen = new Pen(Color.DarkGray))
				{
					g.DrawRectangle(pen, 0, 0, PlaceholderSize - 1, PlaceholderSize - 1);
				}
			}
			return image;
		}
	}
}
