/*
 * Models the DIA component that sits inside a full-scan vDIA compound. Its layout has no extent
 * and its paint methods draw nothing. It takes polarity and source energy from its compound master
 * whenever the master's content changes. When that master is itself nested in another
 * FsVdia_Fullscan, the component links to the outer master's first child as a clone source. It
 * copies that source's relevant data on every change and destroys itself when the source is
 * disposed. Links to the master and the clone source are set up again when the master is assigned
 * and after deserialization.
 */
using System;
using System.Drawing;
using Brimerel.MethodEditor.Ceres.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Graph;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Ceres.FS_vDIA
{
	internal class FsVdia_Vdia : CeresAction
	{
		internal const decimal DefaultNce = 30;

		private FsVdia_VdiaView m_view = null;

		internal FsVdia_Vdia(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
			// Lists the settings this component carries; copying from a clone source and the Check
			// mask are both derived from this set.
			Relevant = PrometheusElements.SourceEnergy | PrometheusElements.AgcTarget
				 | PrometheusElements.Resolution | PrometheusElements.Section128
				 | PrometheusElements.IsolationRange | PrometheusElements.MassRange
				 | PrometheusElements.Polarity | PrometheusElements.Section1
				 | PrometheusElements.HcdEnergy | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans
				 | PrometheusElements.Section31
				 | PrometheusElements.DdFirstMass | PrometheusElements.SpectrumDataType;

			// The view must exist before Recheck, and the Changed handler below relies on it as
			// well.
			m_view = new FsVdia_VdiaView(this);
			ProtectedView.Recheck();

			IsolationRange.Changed += IsolationRange_Changed;
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// Detaches from the clone source first, so a disposed component no longer receives
				// its change or disposal events; errors from removing handlers are ignored.
				UnlinkCloneSource();
				try
				{
					IsolationRange.Changed -= IsolationRange_Changed;
				}
				catch
				{ }
			}
			base.Dispose(disposeEvenManagedStuff);
		}

		protected FsVdia_VdiaView ProtectedView { get { return m_view; } }

		private FsVdia_Vdia CloneSource { get; set; }

		internal virtual void UnlinkCloneSource()
		{
			// Clears the property before removing handlers, so an event raised meanwhile finds no
			// source and unlinks nothing twice.
			FsVdia_Vdia oldSource = CloneSource;
			if (oldSource != null)
			{
				CloneSource = null;
				try
				{
					oldSource.Disposing -= CloneSource_Disposing;
					oldSource.ContentChanged -= CloneSource_ContentChanged;
				}
				catch
				{ }
			}
		}

		internal virtual void LinkCloneSource()
		{
			// Always unlinks first, so at most one source's events are ever subscribed.
			UnlinkCloneSource();

			var master = CompoundMaster as FsVdia_Fullscan;
			if (master != null)
			{
				// The source exists only when the compound master is nested in another
				// FsVdia_Fullscan; its first child is the source.
				master = master.Parent as FsVdia_Fullscan;
				if (master != null && master.CompoundChildren.Count > 0)
				{
					var newSource = master.CompoundChildren[0] as FsVdia_Vdia;
					if (newSource == this)
						return;
					// Skipped during deserialization; FinishDeserialization calls this again once
					// loading is complete.
					if ((newSource != null) && !InDeserialization)
					{
						newSource.Disposing += CloneSource_Disposing;
						newSource.ContentChanged += CloneSource_ContentChanged;
						CloneSource = newSource;
						// Copies the source's data once straight away, so the clone matches before
						// any later change.
						CloneSource_ContentChanged(newSource);
					}
				}
			}
		}

		private void CloneSource_Disposing(object sender, EventArgs e)
		{
			UnlinkCloneSource();
			// A clone cannot outlive its source, so it removes itself from the toolbox.
			Toolbox.Destroy(this);
		}

		private void CloneSource_ContentChanged(FsVdia_Vdia source)
		{
			FsVdia_Vdia currentSource = null;

			var master = CompoundMaster as FsVdia_Fullscan;
			if (master != null)
			{
				master = master.Parent as FsVdia_Fullscan;
				if (master != null && master.CompoundChildren.Count > 0)
				{
					currentSource = master.CompoundChildren[0] as FsVdia_Vdia;
				}
			}

			// Resolves the source again from the hierarchy; if the first child has changed, the
			// link is dropped instead of copying stale data.
			if (source == null || source != currentSource)
				UnlinkCloneSource();
			else
			{
				// Polarity and Section128 are excluded because polarity comes from this
				// component's own master.
				source.CopyRelevantData(this, Relevant & ~(PrometheusElements.Polarity | PrometheusElements.Section128));
			}

			if (ProtectedView != null)
				ProtectedView.Recheck();
		}

		private void CloneSource_ContentChanged(object sender, EventArgs e)
		{
			CloneSource_ContentChanged(sender as FsVdia_Vdia);
		}

		protected virtual void CompoundMaster_ContentChanged()
		{
			if (InDeserialization)
				return;

			FsVdia_Fullscan master = CompoundMaster as FsVdia_Fullscan;
			if (master != null)
			{
				// Polarity and source energy always follow the master so that the DIA scan uses
				// the full scan's ion source settings.
				Polarity = master.Polarity;
				SourceEnergy = master.SourceEnergy;
			}

			if (ProtectedView != null)
				ProtectedView.Recheck();
		}

		private void CompoundMaster_ContentChanged(object sender, EventArgs e)
		{
			CompoundMaster_ContentChanged();
		}

		private void IsolationRange_Changed(object sender, EventArgs e)
		{
			if (InDeserialization)
				return;

			ProtectedView.Recheck();
		}

		public override decimal MaxInjectTimeMinimum
		{
			get
			{
				// Lowers the instrument minimum by its epsilon; with a minimum of 1 and an epsilon
				// of 0.5 this gives 0.5.
				return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon;
			}
		}

		public override decimal MaxInjectTime
		{
			get
			{
				// Maps the maximum inject time onto the automatic setting; New stores -1 through
				// this path.
				return MaxInjectTimeAuto;
			}
			set
			{
				MaxInjectTimeAuto = value;
			}
		}

		internal int DefaultAgcTarget
		{
			get
			{
				return 1000000;
			}
		}

		protected override string XmlName
		{
			get { return "FsVdia.Dia.2"; }
		}

		/// <summary>
		/// Only a top-level component exposes its view; a clone inside a nested master returns
		/// null.
		/// </summary>
		public override IPrometheusActionView CoreView
		{
			get
			{
				FsVdia_Fullscan master = CompoundMaster as FsVdia_Fullscan;
				if (master != null && !(master.Parent is FsVdia_Fullscan))
					return ProtectedView;
				return null;
			}
		}

		protected override bool InheritParentsMasterId
		{
			get
			{
				return true;
			}
		}

		public override PrometheusElements Check
		{
			get
			{
				// HcdEnergy and Section30 are left out of validation.
				return Relevant & ~(PrometheusElements.HcdEnergy | PrometheusElements.Section30);
			}
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new FsVdia_Vdia(Toolbox, InstrumentValues);
		}

		public override bool CanCollapse()
		{
			return true;
		}


		public override bool CanExpand()
		{
			return false;
		}

		public override bool AcceptsInCompound(IAction orphan)
		{
			return false;
		}

		public override bool CanLinkTo(IAction parentCandidate)
		{
			if (parentCandidate == null)
				return false;

			// Only a full-scan vDIA action can be this component's parent.
			if (parentCandidate is FsVdia_Fullscan)
				return true;
			return false;
		}

		public override ICompoundMaster CompoundMaster
		{
			get
			{
				return base.CompoundMaster;
			}
			set
			{
				// The extra wiring runs only when the master really changes and only for this
				// exact type, not for subclasses. The old master's handler is removed before the
				// new one is added and synced, so updates never arrive from two masters.
				if (CompoundMaster != value && GetType() == typeof(FsVdia_Vdia))
				{
					UnlinkCloneSource();
					if (CompoundMaster != null)
						CompoundMaster.ContentChanged -= CompoundMaster_ContentChanged;
					base.CompoundMaster = value;
					if (CompoundMaster != null)
					{
						CompoundMaster.ContentChanged += CompoundMaster_ContentChanged;
						CompoundMaster_ContentChanged();
					}
					LinkCloneSource();		// call it always, even when no new source is needed because of incompatible parents
				}
				else
					base.CompoundMaster = value;
			}
		}

		public override bool Accepts(INode orphan)
		{
			return false;
		}

		public override void Layout(IPosition upperLeft)
		{
			// A range from -1 to 0 gives the component no visible extent, so it takes no space in
			// the graph.
			IRange empty = Toolbox.CreateRange(-1, 0);
			CoreBounds.RangeX = empty;
			CoreBounds.RangeY = empty;
			Bounds.RangeX = empty;
			Bounds.RangeY = empty;
		}

		public override void New()
		{
			// Groups the default assignments into one delayed update. ResetModified runs last so
			// the defaults do not count as user changes.
			using (GetDelayedUpdate())
			{
				base.New();
				HcdEnergies = new CollisionEnergies(InstrumentValues, new[] { DefaultNce });
				Resolution = 17500;
				AgcTarget = DefaultAgcTarget;
				MaxInjectTime = -1;
				IsolationRange.Set(120, 205);
				Runtime.Set(0, InstrumentValues.MethodTimeMaximum);
				ResetModified();
			}
		}

		public override string PublicName
		{
			get
			{
				return "Full MS - vDIA primary DIA component";
			}
		}

		// serialization --->

		public override bool FinishDeserialization()
		{
			// Runs the master sync and clone linking that the InDeserialization guards skipped
			// while loading.
			base.FinishDeserialization();
			CompoundMaster_ContentChanged();
			LinkCloneSource();
			return true;
		}

		// paint --->

		public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
		{ }

		public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{ }

		public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
		{ }
	}
}
