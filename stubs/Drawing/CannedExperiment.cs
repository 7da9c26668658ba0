// Stand-in of the method editor's framework, written from the plug-in's calls: the adapter that
// lays out and paints a ready-made experiment from its image.
using System;
using System.Drawing;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// What the adapter needs of a ready-made experiment.
	/// </summary>
	public interface ICannedExperiment
	{
		/// <summary>The experiment's current picture (owned by the experiment).</summary>
		Image Image { get; }

		/// <summary>The experiment's image manager, which the adapter replaces.</summary>
		IImageManager ImageManagerForAdapter { get; set; }

		/// <summary>The experiment's own text painting.</summary>
		void PaintTextForAdapter(Graphics g, IArea inner, decimal scale);
	}

	/// <summary>
	/// Lays out and paints a ready-made experiment: frame, its Image sized to the picture place,
	/// and whatever text the experiment paints.
	/// </summary>
	public class CannedExperimentAdapter
	{
		private readonly ICannedExperiment m_experiment;
		private Image m_source;

		public CannedExperimentAdapter(ICannedExperiment experiment)
		{
			if (experiment == null)
			{
				throw new ArgumentNullException("experiment");
			}
			m_experiment = experiment;
		}

		/// <summary>
		/// Before the layout: drops the image manager when the experiment's Image is no longer
		/// the one it was made from, so the layout makes a new one.
		/// </summary>
		public void PrepareLayout()
		{
			IImageManager manager = m_experiment.ImageManagerForAdapter;
			if (manager != null && !ReferenceEquals(m_experiment.Image, m_source))
			{
				m_experiment.ImageManagerForAdapter = null;
				manager.Dispose();
			}
		}

		/// <summary>
		/// Makes the experiment's image manager from its current Image at size.
		/// </summary>
		public void CreateNewImageManager(ISpan size)
		{
			IImageManager old = m_experiment.ImageManagerForAdapter;
			m_source = m_experiment.Image;
			m_experiment.ImageManagerForAdapter = new ImageManager(m_source, size);
			if (old != null)
			{
				old.Dispose();
			}
		}

		/// <summary>
		/// Paints the experiment into node's CoreBounds within region (null = all).
		/// </summary>
		public void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			IActivityNode target = node ?? m_experiment as IActivityNode;
			if (target == null)
			{
				return;
			}
			NodeDrawing.Paint(g, target.CoreBounds, region, scale, m_experiment.ImageManagerForAdapter, (graphics, inner) => m_experiment.PaintTextForAdapter(graphics, inner, scale));
		}
	}
}
