/*
 * Makes an action draw itself as a preset experiment: the constructor hands the instance to a
 * CannedExperimentAdapter, and layout, image-manager creation and item painting are then routed
 * through that adapter. The ICannedExperiment members give the adapter access back into the
 * action's image manager and text painting. The default image passed in is held here and disposed
 * together with the action.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Ceres
{
	internal abstract class CannedExperiment
		: CeresAction
		, ICannedExperiment
	{
		private CannedExperimentAdapter m_adapter;
		private Image m_defaultImage;

		public CannedExperiment(IToolbox toolbox, InstrumentValues instrumentValues, Image defaultImage)
			: base(toolbox, instrumentValues)
		{
			m_defaultImage = defaultImage;
			m_adapter = new CannedExperimentAdapter(this);
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// The field is cleared before the image is disposed, so a second Dispose call
				// finds null and does nothing.
				var image = m_defaultImage;
				m_defaultImage = null;
				if (image != null)
				{
					image.Dispose();
				}
			}
			base.Dispose(disposeEvenManagedStuff);
		}

		public virtual Image Image
		{
			get
			{
				return m_defaultImage;
			}
		}

		#region ICannedExperiment implementation

		public IImageManager ImageManagerForAdapter
		{
			get { return ImageManager; }
			set { ImageManager = value; }
		}

		public void PaintTextForAdapter(Graphics g, IArea inner, decimal scale)
		{
			PaintText(g, inner, scale);
		}

		public override void Layout(IPosition upperLeft)
		{
			m_adapter.PrepareLayout();
			base.Layout(upperLeft);
		}

		protected override void CreateNewImageManager(ISpan size)
		{
			m_adapter.CreateNewImageManager(size);
		}

		#region Inner ---------------------------------------------------------

		/// <summary>
		/// Left empty, so the base text painting is replaced by nothing, and PaintTextForAdapter
		/// paints no text unless a subclass overrides this.
		/// </summary>
		protected override void PaintText(Graphics g, IArea inner, decimal scale)
		{
		}
		#endregion

		public override void PaintItem(
			  Graphics g
			, IActivityNode node
			, Region region
			, decimal scale
			)
		{
			m_adapter.PaintItem(g, node, region, scale);
		}
		#endregion
	}
}
