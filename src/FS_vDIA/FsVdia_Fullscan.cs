/*
 * Models a full-scan experiment that owns a list of vDIA compound children and can hold one child
 * copy of itself for polarity switching. A head experiment (one with no full-scan parent) provides
 * the view, draws itself and creates or destroys that copy when its polarity state changes. The
 * copy stays linked to its head through CloneSource: it listens to the head's Disposing and
 * ContentChanged events, copies the relevant settings with the opposite polarity, and matches the
 * head's compound child count. The link is rebuilt whenever Parent changes, after Clone and after
 * deserialization, and it is removed on Dispose. Every change to the mass range is copied into the
 * isolation range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Vial;
using Brimerel.Prometheus.Privileges;

namespace Brimerel.MethodEditor.Ceres.FS_vDIA
{
	/// <summary>
	/// Fullscan experiment
	/// </summary>
	internal class FsVdia_Fullscan : CannedExperiment, IGanttItem
	{
		/// <summary>
		/// The name this experiment lists under.
		/// </summary>
		internal const string ExperimentName = "Full MS - vDIA";

  		internal const string Templates = "General";

		/// <summary>
		/// Built once in the constructor, but CoreView returns it only while this item is an
		/// experiment head.
		/// </summary>
		private FsVdia_FullscanView m_view;

		internal FsVdia_Fullscan(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodCeresFullMsVdia)
		{
			// Relevant limits which elements the copy takes from its head and which elements Check
			// reports.
			Relevant = PrometheusElements.MassRange | PrometheusElements.Resolution | PrometheusElements.Polarity;
			CloneSource = null;
			m_view = new FsVdia_FullscanView(this);
			// Keeps IsolationRange equal to MassRange after each change; Dispose removes this
			// subscription.
			MassRange.Changed += MassRange_Changed;
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if(disposeEvenManagedStuff)
			{
				try
				{
					// Failures here are ignored so that disposal still unlinks the clone source
					// and reaches base.Dispose.
					MassRange.Changed -= MassRange_Changed;
				}
				catch
				{ /* don't care */ }

				UnlinkCloneSource();
			}

			base.Dispose(disposeEvenManagedStuff);
		}

		public override object Clone()
		{
			object clone = base.Clone();
			((FsVdia_Fullscan)clone).LinkCloneSource();
			return clone;
		}

		/// <summary>
		/// The head full scan that this copy mirrors; it is null while unlinked and on a head.
		/// </summary>
		private FsVdia_Fullscan CloneSource
		{
			get;
			set;
		}

		protected void UnlinkCloneSource()
		{
			if(CompoundChildren != null)
			{
				foreach(IAction child in CompoundChildren)
				{
					try
					{
						((FsVdia_Vdia)child).UnlinkCloneSource();
					}
					catch
					{ /* don't care */ }
				}
			}

			if(CloneSource != null)
			{
				FsVdia_Fullscan cloneSource = CloneSource;
				// The property is cleared before unsubscribing, so a re-entrant call finds nothing
				// left to unlink.
				CloneSource = null;

				if(cloneSource != null)
				{
					try
					{
						cloneSource.Disposing -= CloneSource_Disposing;
						cloneSource.ContentChanged -= CloneSource_ContentChanged;
					}
					catch
					{ /* don't care */ }
				}
			}
		}

		protected virtual void LinkCloneSource()
		{
			// Unlinking first means a repeated call never doubles the event subscriptions.
			UnlinkCloneSource();

			FsVdia_Fullscan src = Parent as FsVdia_Fullscan;

			if((src != null) &&
				(InDeserialization == false))
			{
				src.Disposing += CloneSource_Disposing;
				src.ContentChanged += CloneSource_ContentChanged;
				CloneSource = src;
				// Syncs at once, so the copy reflects the head's current settings without waiting
				// for the next change.
				CloneSource_ContentChanged(src);
			}

			if(CompoundChildren != null)
			{
				foreach(IAction child in CompoundChildren)
				{
					FsVdia_Vdia compound = child as FsVdia_Vdia;

					if(compound != null)
					{
						compound.LinkCloneSource();
					}
				}
			}
		}

		private void CloneSource_Disposing(Object sender, EventArgs e)
		{
			UnlinkCloneSource();
			// When the head is disposed, its polarity copy is destroyed with it.
			Toolbox.Destroy(this);
		}

		private void CloneSource_ContentChanged(FsVdia_Fullscan master)
		{
			// An event from anything other than the current parent means the link is stale, so the
			// link is dropped instead of copying.
			if((master == null) ||
				(master != Parent))
			{
				UnlinkCloneSource();
				return;
			}

			// Name and Polarity are left out of the copy so the copy keeps its own; the line below
			// flips polarity, so a positive head gives a negative copy.
			master.CopyRelevantData(this, Relevant & ~PrometheusElements.Name & ~PrometheusElements.Polarity);
			this.Polarity = (master.Polarity == InstrumentPolarity.positive) ? InstrumentPolarity.negative : InstrumentPolarity.positive;

			// Keeps the copy's compound child count equal to the head's.
			SetCompoundChildren(master.CompoundChildren.Count);
		}

		private void CloneSource_ContentChanged(Object sender, EventArgs e)
		{
			// A sender that is not a full scan arrives as null, which unlinks.
			CloneSource_ContentChanged(sender as FsVdia_Fullscan);
		}

		private void MassRange_Changed(Object sender, EventArgs e)
		{
			IsolationRange.Set(MassRange);
		}

		protected virtual FsVdia_VdiaComponent CreateComponent()
		{
			return new FsVdia_VdiaComponent(Toolbox, InstrumentValues);
		}

		/// <summary>
		/// Sets the number of compound children to count, with a minimum of 1, by trimming from the
		/// end or by appending components whose settings are copied from child 0.
		/// </summary>
		internal void SetCompoundChildren(int count)
		{
			count = Math.Max(count, 1);
			int currentCount = CompoundChildren.Count;
			bool changed = false;

			FsVdia_Fullscan polarityCopySource = Parent as FsVdia_Fullscan;
			if((count > 0) &&
				(currentCount == 0))
			{
				// An item with no children gets its first vDIA only by copying the first child of
				// a full-scan parent; otherwise the method returns without firing any event.
				if((polarityCopySource != null) &&
					(polarityCopySource.CompoundChildren.Count > 0))
				{
					changed = true;
					FsVdia_Vdia vdia = new FsVdia_Vdia(Toolbox, InstrumentValues);
					CeresAction.CopyRelevantData((CeresAction)polarityCopySource.CompoundChildren[0], vdia, vdia.Relevant & ~PrometheusElements.Name);
					Toolbox.EstablishLink(this, vdia, true);
					++currentCount;
				}
				else
                {
					return;
				}
			}

			if(count != currentCount)
			{
				// Removal runs from the end, so the first children stay; for example, 5 children
				// and a count of 2 destroy indices 4, 3 and 2.
				for(int i = (currentCount - 1); i >= count; --i)
				{
					Toolbox.Destroy(CompoundChildren[i]);
				}

				for(int i = currentCount; i < count; ++i)
				{
					changed = true;
					FsVdia_VdiaComponent component = CreateComponent();
					CeresAction.CopyRelevantData((CeresAction)CompoundChildren[0], component, component.Relevant & ~PrometheusElements.Name);
					// The second child gets the whole mass range, and each later child starts from
					// the child before it; going from 1 to 3 children gives child 1 MassRange and
					// child 2 child 1's range.
					if(i == 1)
					{
						component.IsolationRange.Set(MassRange);
					}
					else
					{
						component.IsolationRange.Set(((CeresAction)CompoundChildren[i - 1]).IsolationRange);
					}

					Toolbox.EstablishLink(this, component, true);
				}

				// This also fires when only removals happened, in which case SelectionUpdated
				// receives false.
				FireContentChanged();
				Toolbox.SelectionUpdated(changed);
			}
			else if(changed)
			{
				// Reached when copying the first vDIA already met the requested count.
				FireContentChanged();
				Toolbox.SelectionUpdated(changed);
			}
		}

		/// <summary>
		/// Returns the first item in Children that is of type T, or null.
		/// </summary>
		private T GetChild<T>() where T:class, IAction
		{
			if(Children != null)
			{
				foreach(IAction child in Children)
				{
					T asT = child as T;

					if(asT != null)
					{
						return asT;
					}
				}
			}

			return null;
		}

		internal FsVdia_Fullscan PolarityCopy
		{
			get
			{
				return GetChild<FsVdia_Fullscan>();
			}
		}

		internal bool IsExperimentHead
		{
			get
			{
				return (Parent as FsVdia_Fullscan) == null;
			}
		}

		/// <summary>
		/// The AGC target that New applies.
		/// </summary>
		internal int DefaultAgcTarget
		{
			get
			{
				return 1000000;
			}
		}

        public override decimal MaxInjectTimeMinimum
        {
            get
            {
                return (InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon);
            }
        }

		public override decimal MaxInjectTime
		{
			get
			{
				// Maps onto MaxInjectTimeAuto, so New's value of -1 goes there.
				return MaxInjectTimeAuto;
			}
			set
			{
				MaxInjectTimeAuto = value;
			}
		}

		/// <summary>
		/// True only around the EstablishLink call in the PolarityState setter, so CanLinkTo
		/// accepts the new copy whatever its polarity.
		/// </summary>
		private bool ProgrammaticallyAdded
		{
			get;
			set;
		}

		public override PolarityState PolarityState
		{
			get
			{
				// A copy always reports default_polarity, and a head with a copy reports
				// switching.
				if(Parent as FsVdia_Fullscan != null)
				{
					return PolarityState.default_polarity;
				}

				if(PolarityCopy != null)
				{
					return PolarityState.switching;
				}

				return base.PolarityState;
			}
			set
			{
				// Only a head changes its polarity; a copy takes its polarity from its head.
				if((Parent as FsVdia_Fullscan) == null)
				{
					if(value == PolarityState)
					{
						return;
					}

					if((value == PolarityState.positive) ||
						(value == PolarityState.negative))
					{
						// A change between the two fixed polarities writes only the base state.
						if((PolarityState == PolarityState.positive) ||
							(PolarityState == PolarityState.negative))
						{
							base.PolarityState = value;
							return;
						}
					}
					else if(value == PolarityState.default_polarity)
					{
						return;
					}

					if(PolarityState == PolarityState.default_polarity)
					{
						return;
					}

					// The remaining cases move between switching and a fixed polarity. Destroying
					// the copy keeps the chosen polarity. Otherwise the head becomes positive and
					// a new copy is linked under it, where CloneSource_ContentChanged sets it to
					// negative.
					using(GetDelayedUpdate())
					{
						if(PolarityCopy != null)
						{
							Toolbox.Destroy(PolarityCopy);
							base.PolarityState = value;
						}
						else
						{
							base.PolarityState = PolarityState.positive;
							FsVdia_Fullscan copy = (FsVdia_Fullscan) CreateNewInstance();
							copy.ProgrammaticallyAdded = true;
							Toolbox.EstablishLink(this, copy, false);
							copy.ProgrammaticallyAdded = false;
						}
					}
				}
				else
				{ /* polarity comes from parent */ }
			}
		}

		public override PolaritySwitching PolaritySwitching
		{
			get
			{
				return PolarityHelper.AsSwitching(PolarityState);
			}
			set
			{
				// Only a head accepts a new switching mode.
				if(IsExperimentHead == false)
					return;

				switch(value)
				{
				case PolaritySwitching.positive:
					PolarityState = PolarityState.positive;
					break;

				case PolaritySwitching.negative:
					PolarityState = PolarityState.negative;
					break;

				case PolaritySwitching.switching:
					PolarityState = PolarityState.switching;
					break;
				}
			}
		}

		public override PolaritySwitching PolaritySwitchingBackup
		{
			get
			{
				FsVdia_Fullscan fullscan = Parent as FsVdia_Fullscan;

				if(fullscan != null)
				{
					return PolaritySwitching.switching;
				}

				// The backup state reports switching for a copy and for a head whose backed-up
				// children include a full scan.
				foreach(IAction child in ChildrenBackup)
				{
					if(child is FsVdia_Fullscan)
					{
						return PolaritySwitching.switching;
					}
				}

				fullscan = CompoundMaster as FsVdia_Fullscan;

				if(CompoundMaster != null)
				{
					return fullscan.PolaritySwitchingBackup;
				}

				return PolarityHelper.AsSwitching(PolarityBackup);
			}
		}

		public override void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
		{
			// Every experiment of this type requires the "vDia" feature; GetStorageState reports a
			// license entry when that feature is absent.
			requiredFeatures.Add("vDia");
			base.CollectedFeatureRequirements(requiredFeatures, errorCausingFeatures);
		}

		protected override void Children_Changed(Object sender, ISignallingListEventArgs<IAction> e)
		{
			FireLayoutNeeded();
			FireContentChanged();
		}

		protected override void CompoundChildren_Changed(Object sender, ISignallingListEventArgs<IAction> e)
		{
			FireLayoutNeeded();
			FireContentChanged();
		}

		protected override string XmlName
		{
			// FsVdia_Fullscan1 overrides this name with "FsVdia.Fullscan.1".
			get { return "FsVdia.Fullscan.2"; }
		}

		public override IPrometheusActionView CoreView
		{
			get
			{
				if(IsExperimentHead)
				{
					return m_view;
				}

				return null;
			}
		}

		protected override bool InheritParentsMasterId
		{
			get { return false; }
		}

		public override PrometheusElements Check
		{
			get
			{
				// Checks cover every relevant element except Name and Comment.
				return (Relevant & ~PrometheusElements.Name & ~PrometheusElements.Comment);
			}
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new FsVdia_Fullscan(Toolbox, InstrumentValues);
		}

		/// <summary>
		/// Computes the Cfr21 state of this node. Entries are added to the <paramref name="items"/> list.
		/// </summary>
		/// <param name="desired">The desired types of the Cfr entries to be added to the list.</param>
		/// <param name="items">The list to add the new entries to.</param>
		/// <param name="reset">The Cfr entry types that should be checked (or unchecked).</param>
		/// <remarks>This version adds to the base version only for the vDia requirement.</remarks>
		public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			if(((desired & Cfr21Entry.Type.Feature_License) != 0) &&
				(Has("vDia") == false))
			{
				String location = Get(DescriptionType.Path);
				items.Add(new Cfr21Entry(Cfr21Entry.Type.Feature_License, "Experiment requires license of " + Role.GetUiNameOf(Role.Set.vDIA, System.Globalization.CultureInfo.CurrentCulture), location));
			}

			base.GetStorageState(desired, items, reset);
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
			if(orphan == null)
			{
				return false;
			}

			// The compound list takes only FsVdia_Vdia items.
			if(orphan is FsVdia_Vdia)
			{
				return true;
			}

			return false;
		}

		public override IAction Parent
		{
			get
			{
				return base.Parent;
			}
			set
			{
				// Unlinking before the parent changes and relinking after it moves the event
				// subscriptions to the new parent.
				if(Parent != value)
				{
					UnlinkCloneSource();
					base.Parent = value;
					LinkCloneSource();
				}
			}
		}

		public override bool CanLinkTo(IAction parentCandidate)
		{
			FsVdia_Fullscan fs = parentCandidate as FsVdia_Fullscan;

			if(fs != null)
			{
				// A full scan links under another full scan only if that one is a head without a
				// copy, and only if it is negative or was added programmatically.
				if((fs.IsExperimentHead == false) ||
					(fs.PolarityCopy != null))
				{
					return false;
				}

				return (ProgrammaticallyAdded || Polarity == InstrumentPolarity.negative);
			}

			return base.CanLinkTo(parentCandidate);
		}

		public override bool Accepts(INode orphan)
		{
			if(orphan == null)
			{
				return false;
			}

			FsVdia_Fullscan fs = orphan as FsVdia_Fullscan;

			if(fs != null)
			{
				// Allows at most one copy and no chains, since neither side may already have a
				// copy.
				if((PolarityCopy != null) ||
					(fs.PolarityCopy != null))
				{
					return false;
				}

				return true;
			}

			return false;
		}

		public override void New()
		{
			using(GetDelayedUpdate())
			{
				base.New();

	            HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0M });

				Resolution = 70000;
				AgcTarget = DefaultAgcTarget;
				MaxInjectTime = -1M;

				MassRange.Set(120, 1000);
				// The isolation range starts equal to the 120 to 1000 mass range.
				IsolationRange.Set(MassRange);
				Runtime.Set(0, InstrumentValues.MethodTimeMaximum);
				// Clears the modified state so these defaults do not count as user edits.
				ResetModified();
			}
		}

		public override String PublicName
		{
			get
			{
				return ExperimentName;
			}
		}

		public override String Get(DescriptionType description)
		{
			switch(description)
			{
			case DescriptionType.Caption:
			case DescriptionType.Layout:
				{
					StringBuilder info = new StringBuilder();
					// Layout always shows "variable"; Caption with 3 children reads "Full MS scan
					// followed by 3 Data Independent Acquisitions".
					String count = "variable";
					if((description == DescriptionType.Caption) &&
						(CompoundChildren != null))
					{
						count = CompoundChildren.Count.ToString();
					}

					info.Append("Full MS scan followed by ");
					info.Append(count);
					info.Append(" Data Independent Acquisitions");

					return info.ToString();
				}
			case DescriptionType.Description:
				{
					StringBuilder info = new StringBuilder();
					info.Append(ExperimentName);

					// With a single child, the description is the experiment name alone.
					if(CompoundChildren.Count > 1)
					{
						info.AppendFormat(" with {0} variable DIA ranges", CompoundChildren.Count);
					}
					return info.ToString();
				}
			}

			return base.Get(description);
		}

		public override bool FinishDeserialization()
		{
			base.FinishDeserialization();

			// Links the clone source here because LinkCloneSource skips the link while
			// InDeserialization is set.
			LinkCloneSource();

			return true;
		}

		IRange IGanttItem.Runtime
		{
			get
			{
				return Toolbox.CreateRange(Runtime);
			}
		}

		public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
		{
			// Copies skip all drawing; only the head paints its link, item and icon.
			if(IsExperimentHead == false)
				return;
			base.PaintLink(g, parent, child, region, scale);
		}

		public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			if(IsExperimentHead == false)
				return;
			base.PaintItem(g, node, region, scale);
		}

		public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
		{
			if(IsExperimentHead == false)
				return;
			base.PaintIcon(g, node, position, state, scale);
		}

	}
}
