/*
 * Models a full-scan experiment followed by all-ion-fragmentation scans, which can carry a
 * polarity copy that mirrors it with the opposite polarity. The experiment head keeps its
 * FsAif_Aif scans in its compound list. Switching polarity on adds a second FsAif_Fullscan, found
 * later among the head's Children as PolarityCopy. A copy subscribes to its parent's Disposing and
 * ContentChanged events through LinkCloneSource. It copies the parent's relevant settings on each
 * content change, keeps its AIF child count in step and destroys itself when the parent is
 * disposed. Only the head paints itself and exposes a property view.
 */
using System;
using System.Drawing;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Xml;
using Brimerel.Prometheus;

namespace Brimerel.MethodEditor.Ceres.FS_AIF
{
	internal class FsAif_Fullscan : CannedExperiment, IGanttItem
	{
		private FsAif_FullscanView m_view;

		internal const string ExperimentName = "Full MS - AIF";
		internal const string Templates = "General";

		internal FsAif_Fullscan(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, Resources.MethodCeresFullMsAif)
		{
			// Marks the settings this experiment uses. CloneSource_ContentChanged copies this set,
			// minus Polarity and LockMasses, to a copy, and Check drops Polarity and HcdEnergy
			// from it.
			base.Relevant =
				PrometheusElements.Polarity |
				PrometheusElements.Runtime |
				PrometheusElements.MassRange |
				PrometheusElements.IsolationRange |
				PrometheusElements.Resolution |
				PrometheusElements.AgcTargetOf |
				PrometheusElements.HcdEnergy |
				PrometheusElements.SourceEnergy |
				PrometheusElements.LockMasses |
				PrometheusElements.MaxInjectTime |
				PrometheusElements.MicroscanCount |
				PrometheusElements.SpectrumDataType;

			// Starts unlinked. LinkCloneSource sets this only when the parent is another
			// FsAif_Fullscan.
			CloneSource = null;

			m_view = new FsAif_FullscanView(this);
			// Keeps the isolation range equal to the scan range whenever the scan range changes.
			// Dispose removes this handler again.
			MassRange.Changed += MassRange_Changed;
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// Detaches from the mass range and from any parent source, so neither keeps
				// calling into a disposed object.
				try { MassRange.Changed -= MassRange_Changed; }
				catch { }
				UnlinkCloneSource();
			}

			base.Dispose(disposeEvenManagedStuff);
		}

		public override object Clone()
		{
			object result = base.Clone();
			// The link is made on the clone after it is taken.
			((FsAif_Fullscan)result).LinkCloneSource();
			return result;
		}

		private FsAif_Fullscan CloneSource { get; set; }
		/// <summary>
		/// Releases the links of the AIF children first, then this object's own subscription to its
		/// parent. A compound child that is not an FsAif_Aif throws on the cast and is skipped by
		/// the empty catch.
		/// </summary>
		protected void UnlinkCloneSource()
		{
			if (CompoundChildren != null)
				foreach (IAction child in CompoundChildren)
					try { ((FsAif_Aif)child).UnlinkCloneSource(); }
					catch { }

			if (CloneSource != null)
			{
				FsAif_Fullscan cloneSource = CloneSource;
				CloneSource = null;
				if (cloneSource != null)
					try
					{
						cloneSource.Disposing -= CloneSource_Disposing;
						cloneSource.ContentChanged -= CloneSource_ContentChanged;
					}
					catch { }
			}
		}
		/// <summary>
		/// Re-subscribes from scratch by unlinking first. If the parent is an FsAif_Fullscan, this
		/// listens to that parent and copies its data at once, then links each FsAif_Aif compound
		/// child the same way.
		/// </summary>
		protected virtual void LinkCloneSource()
		{
			UnlinkCloneSource();
			FsAif_Fullscan parent = Parent as FsAif_Fullscan;
			// Skipped while loading; FinishDeserialization calls LinkCloneSource again afterwards.
			if ((parent != null) && !InDeserialization)
			{
				parent.Disposing += CloneSource_Disposing;
				parent.ContentChanged += CloneSource_ContentChanged;
				CloneSource = parent;
				CloneSource_ContentChanged(parent);
			}

			if (CompoundChildren != null)
				foreach (IAction child in CompoundChildren)
				{
					FsAif_Aif childAif = child as FsAif_Aif;
					if (childAif != null)
						childAif.LinkCloneSource();
				}
		}

		/// <summary>
		/// A copy cannot outlive its parent: it releases its links and asks the toolbox to destroy
		/// it.
		/// </summary>
		void CloneSource_Disposing(object sender, EventArgs e)
		{
			UnlinkCloneSource();
			Toolbox.Destroy(this);
		}
		/// <summary>
		/// Syncs this copy with its parent. A master that is null or is not the current Parent ends
		/// the link instead.
		/// </summary>
		void CloneSource_ContentChanged(FsAif_Fullscan master)
		{
			const int initialSourceEnergy = 3;

			if (master == null || master != Parent)
			{
				UnlinkCloneSource();
				return;
			}

			// Copies every relevant setting except Polarity and LockMasses.
			master.CopyRelevantData(this, Relevant & ~(PrometheusElements.Polarity | PrometheusElements.LockMasses));

			// Only the child counts are compared. If they differ and this copy has children, all
			// are destroyed, last first. If this copy has none, one FsAif_Aif with in-source
			// energy 3 is added. For example, a parent with one AIF child and a copy with none
			// gives the copy one new child, while a parent with none and a copy with one leaves
			// the copy with none.
			if (CompoundChildren.Count != master.CompoundChildren.Count)
			{
				if (CompoundChildren.Count > 0)
					for (int i = CompoundChildren.Count - 1; i >= 0; i--)
						Toolbox.Destroy(CompoundChildren[i]);
				else
				{
					FsAif_Aif child = new FsAif_Aif(Toolbox, InstrumentValues);
					child.SourceEnergy = initialSourceEnergy;
					Toolbox.EstablishLink(this, child, true);
				}
			}

			// The copy takes the polarity opposite to its parent: a Negative parent gives
			// Positive, and any other parent polarity gives Negative.
			Polarity = master.Polarity == InstrumentPolarity.Negative ? InstrumentPolarity.Positive : InstrumentPolarity.Negative;
		}
		/// <summary>
		/// Event-handler form. A sender that is not an FsAif_Fullscan becomes null and so unlinks
		/// the copy.
		/// </summary>
		void CloneSource_ContentChanged(object sender, EventArgs e)
		{
			CloneSource_ContentChanged(sender as FsAif_Fullscan);
		}

		void MassRange_Changed(object sender, EventArgs e)
		{
			IsolationRange.Set(MassRange);
		}

		/// <summary>
		/// Returns the first entry in Children that is a T, or null when there is none or Children
		/// is null.
		/// </summary>
		T GetChild<T>() where T : class, IAction
		{
			if (Children != null)
				foreach (IAction child in Children)
				{
					T typedChild = child as T;
					if (typedChild != null)
						return typedChild;
				}

			return default(T);
		}
		internal FsAif_Fullscan PolarityCopy { get { return GetChild<FsAif_Fullscan>(); } }

		/// <summary>
		/// True for a top-level experiment, false for a polarity copy, whose parent is an
		/// FsAif_Fullscan.
		/// </summary>
		internal bool IsExperimentHead { get { return !(Parent is FsAif_Fullscan); } }
		internal int DefaultAgcTarget { get { return 1000000; } }
		public override decimal MaxInjectTimeMinimum { get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; } }
		public override decimal MaxInjectTime { get { return MaxInjectTimeAuto; } set { MaxInjectTimeAuto = value; } }

		/// <summary>
		/// True only while the PolarityState setter links a copy it created, so CanLinkTo accepts
		/// that copy whatever its polarity.
		/// </summary>
		private bool ProgrammaticallyAdded { get; set; }
		/// <summary>
		/// A copy always reports soloSwitched and a head with a copy reports switched; otherwise
		/// the base state applies.
		/// </summary>
		public override PolarityState PolarityState
		{
			get
			{
				if (Parent is FsAif_Fullscan)
					return PolarityState.soloSwitched;
				else if (PolarityCopy != null)
					return PolarityState.switched;
				else
					return base.PolarityState;
			}
			set
			{
				// Setting the state on a copy does nothing.
				if (!(Parent is FsAif_Fullscan))
				{
					if (value == PolarityState)
						return;
					switch (value)
					{
						case PolarityState.positive:
						// A change between positive and negative is stored directly.
						case PolarityState.negative: if ((PolarityState == PolarityState.positive) || (PolarityState == PolarityState.negative)) { base.PolarityState = value; return; } break;
						// A request for soloSwitched is ignored.
						case PolarityState.soloSwitched: return;
					}
					if (PolarityState == PolarityState.soloSwitched)
						return;

					// Any other change toggles switching. With a copy present, the copy is
					// destroyed and the requested state stored; for example, switched to positive
					// leaves a single positive head. Without a copy, the head becomes negative and
					// a new copy is linked under it.
					using (GetDelayedUpdate())
					{
						if (PolarityCopy != null)
						{
							Toolbox.Destroy(PolarityCopy);
							base.PolarityState = value;
						}
						else
						{
							base.PolarityState = PolarityState.negative;
							FsAif_Fullscan child = (FsAif_Fullscan)CreateNewInstance();
							child.ProgrammaticallyAdded = true;
							Toolbox.EstablishLink(this, child, false);
							child.ProgrammaticallyAdded = false;
						}
					}
				}
			}
		}
		public override PolaritySwitching PolaritySwitching
		{
			get { return this.PolarityState.AsSwitching(); }
			set
			{
				// Only the head applies the choice; values outside the three cases are ignored.
				if (IsExperimentHead)
					switch(value)
					{
					case PolaritySwitching.positive: PolarityState = PolarityState.positive; break;
					case PolaritySwitching.negative: PolarityState = PolarityState.negative; break;
					case PolaritySwitching.switched: PolarityState = PolarityState.switched; break;
					}
			}
		}
		/// <summary>
		/// Switched if this is a copy or the backed-up children hold an FsAif_Fullscan, otherwise
		/// taken from the backup polarity.
		/// </summary>
		public override PolaritySwitching PolaritySwitchingBackup
		{
			get
			{
				if (Parent is FsAif_Fullscan)
					return PolaritySwitching.switched;
				foreach (IAction child in ChildrenBackup)
					if (child is FsAif_Fullscan)
						return PolaritySwitching.switched;
				return PolarityBackup.AsSwitching();
			}
		}

		/// <summary>
		/// Raising ContentChanged here makes a linked copy re-sync its settings and its AIF child
		/// count.
		/// </summary>
		protected override void Children_Changed(object sender, ISignallingListEventArgs<IAction> e)
		{
			base.FireLayoutNeeded();
			base.FireContentChanged();
		}
		protected override void CompoundChildren_Changed(object sender, ISignallingListEventArgs<IAction> e)
		{
			base.FireLayoutNeeded();
			base.FireContentChanged();
		}

		protected override string XmlName { get { return "FsAif.Fullscan.2"; } }

		/// <summary>
		/// Property view for "Experiment" presentation.
		/// </summary>
		public override IPrometheusActionView CoreView
		{
			get
			{
				if (IsExperimentHead)
					return m_view;
				else
					return null;
			}
		}

		protected override bool InheritParentsMasterId { get { return false; } }

		public override PrometheusElements Check { get { return Relevant & ~(PrometheusElements.Polarity | PrometheusElements.HcdEnergy); } }

		protected override PrometheusAction CreateNewInstance() { return new FsAif_Fullscan(Toolbox, InstrumentValues); }

		public override bool CanCollapse() { return true; }
		public override bool CanExpand() { return false; }
		/// <summary>
		/// Only FsAif_Aif items may join the compound list; null and other actions are refused.
		/// </summary>
		public override bool AcceptsInCompound(IAction orphan)
		{
			if (orphan == null)
				return false;

			if (orphan is FsAif_Aif)
				return true;

			return false;
		}

		/// <summary>
		/// Moves the subscriptions with the parent: the old source is released before the change
		/// and the new one linked after it.
		/// </summary>
		public override IAction Parent
		{ get { return base.Parent; } set { if (Parent != value) { UnlinkCloneSource(); base.Parent = value; LinkCloneSource(); } } }
		/// <summary>
		/// Under another FsAif_Fullscan, linking is allowed only if that one is a head without a
		/// copy yet. In addition, this must either have been added by the PolarityState setter or
		/// be positive.
		/// </summary>
		public override bool CanLinkTo(IAction parentCandidate)
		{
			FsAif_Fullscan parent = parentCandidate as FsAif_Fullscan;
			if (parent != null)
			{
				if (!parent.IsExperimentHead || (parent.PolarityCopy != null))
					return false;
				else
					return ProgrammaticallyAdded || Polarity == InstrumentPolarity.Positive;
			}

			return base.CanLinkTo(parentCandidate);
		}
		/// <summary>
		/// Accepts only another FsAif_Fullscan, and only while neither side already has a polarity
		/// copy.
		/// </summary>
		public override bool Accepts(INode orphan)
		{
			if (orphan == null)
				return false;

			FsAif_Fullscan other = orphan as FsAif_Fullscan;
			if (other != null)
			{
				if ((PolarityCopy != null) || (other.PolarityCopy != null))
					return false;
				else
					return true;
			}

			return false;
		}

		/// <summary>
		/// Applies the defaults inside one delayed update, then resets the modified state: a scan
		/// range of 120 to 1000 with a matching isolation range, resolution 70000 and the full
		/// method runtime.
		/// </summary>
		public override void New()
		{
			using (GetDelayedUpdate())
			{
				base.New();

				HcdEnergies = new CollisionEnergies(base.InstrumentValues, new decimal[] { 0 });
				Resolution = 70000;
				AgcTarget = DefaultAgcTarget;
				MaxInjectTime = -1;
				MassRange.Set(120, 1000);
				IsolationRange.Set(MassRange);
				Runtime.Set(0, InstrumentValues.MethodTimeMaximum);
				ResetModified();
			}
		}

		public override string PublicName { get { return ExperimentName; } }
		public override string Get(DescriptionType description)
		{
			switch (description)
			{
				case DescriptionType.Everything: return FsAif_Fullscan.ExperimentName;
				case DescriptionType.Explicit: return "Full MS scan followed by All Ion Fragmentation scan";
				case DescriptionType.Cycle: return "Full MS scan followed by All Ion Fragmentation scan";
				default: return base.Get(description);
			}
		}

		/// <summary>
		/// Links to the parent now, because LinkCloneSource skips the parent while deserialization
		/// runs.
		/// </summary>
		public override bool FinishDeserialization()
		{
			base.FinishDeserialization();
			LinkCloneSource();
			return true;
		}

		IRange IGanttItem.Runtime { get { return Toolbox.CreateRange(Runtime); } }

		/// <summary>
		/// Only the head draws its link, item and icon, so a polarity copy is not painted on its
		/// own.
		/// </summary>
		public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
		{
			if (IsExperimentHead)
				base.PaintLink(g, parent, child, region, scale);
		}

		public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			if (IsExperimentHead)
				base.PaintItem(g, node, region, scale);
		}

		public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
		{
			if (IsExperimentHead)
				base.PaintIcon(g, node, position, state, scale);
		}
	}
}
