/*
 * Models a full-scan experiment node in a method tree. The node can be an experiment head with an
 * optional confirmation or discovery child, a second Fs_Fullscan child that serves as its polarity
 * copy, and compound children that add scan ranges. A polarity copy follows its parent through
 * CloneSource: it subscribes to the parent's Disposing and ContentChanged events, mirrors the
 * parent's data, MS/MS mode and range count, and takes the opposite polarity. Links are torn down
 * and rebuilt around Parent changes, after Clone and after deserialization, and the confirmation,
 * discovery and compound children are relinked along with the node.
 */
using System;
using System.Drawing;

using System.Text;

using System.Collections.Generic;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Generic;

using ResourcesHelper = Brimerel.Prometheus.Resources;

namespace Brimerel.MethodEditor.Ceres.FS
{
	internal class Fs_Fullscan
		: CannedExperiment, IGanttItem
	{
		internal const string ExperimentName = "Full MS";
		internal const string Templates      = "General";

		internal Fs_Fullscan(Link.Toolbox.IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, null)
		{
			// Relevant is the element mask that CopyRelevantData, Check and the clone-sync code
			// start from; each of them masks further bits out of it.
			Relevant = (PrometheusElements)0x4000007FFL;

			// A new node follows no parent until LinkCloneSource finds an Fs_Fullscan parent.
			CloneSource = null;
			m_view = new Fs_FullscanView(this);

			// Keeps IsolationRange equal to MassRange on every change; Dispose unsubscribes this
			// handler.
			MassRange.Changed += MassRange_Changed;
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			// Each release step sits in its own try so that one failure does not skip the rest.
			if (disposeEvenManagedStuff)
			{
				try
				{
					MassRange.Changed -= MassRange_Changed;
				}
				catch
				{
				}
				// Drops the subscriptions on the parent so its events stop calling into this node
				// once it is disposed.
				UnlinkCloneSource();

				Image image;
				try
				{
					// The field is cleared before disposal so that the Image getter loads a fresh
					// resource instead of returning a disposed one.
					image = m_standardImage;
					m_standardImage = null;

					if (image != null)
					{
						image.Dispose();
					}
				}
				catch
				{
				}

				try
				{
					image = m_confirmationImage;
					m_confirmationImage = null;

					if (image != null)
					{
						image.Dispose();
					}
				}
				catch
				{
				}

				try
				{
					image = m_discoveryImage;
					m_discoveryImage = null;

					if (image != null)
					{
						image.Dispose();
					}
				}
				catch
				{
				}
			}

			base.Dispose(disposeEvenManagedStuff);
		}

		public override object Clone()
		{
			object clone = base.Clone();
			// Link after base.Clone so that the clone, and its follow-up and range children,
			// follow the parent it now has.
			((Fs_Fullscan)clone).LinkCloneSource();

			return clone;
		}

		#region CloneSource support
		/// <summary>
		/// The parent Fs_Fullscan whose Disposing and ContentChanged events this node is subscribed
		/// to; null while unlinked.
		/// </summary>
		protected Fs_Fullscan CloneSource
		{
			get;
			set;
		}

		/// <summary>
		/// Unlinks the confirmation, the discovery, each compound child and then this node. Errors
		/// in each step are swallowed so teardown always reaches the end.
		/// </summary>
		protected virtual void UnlinkCloneSource()
		{
			Fs_Confirmation confirmation = Confirmation;
			Fs_Discovery discovery = Discovery;

			if (confirmation != null)
			{
				try
				{
					confirmation.UnlinkCloneSource();
				}
				catch
				{
				}
			}

			if (discovery != null)
			{
				try
				{
					discovery.UnlinkCloneSource();
				}
				catch
				{
				}
			}

			if (CompoundChildren != null)
			{
				foreach (IAction child in CompoundChildren)
				{
					try
					{
						((Fs_FullscanComponent)child).UnlinkCloneSource();
					}
					catch
					{
					}
				}
			}

			if (CloneSource != null)
			{
				Fs_Fullscan cloneSource = CloneSource;

				// The property is cleared before unsubscribing, so any handler that runs meanwhile
				// sees the node as unlinked.
				CloneSource = null;

				if (cloneSource != null)
				{
					try
					{
						cloneSource.Disposing -= CloneSource_Disposing;
						cloneSource.ContentChanged -= CloneSource_ContentChanged;
					}
					catch
					{
					}
				}
			}
		}

		protected virtual void LinkCloneSource()
		{
			// Unlinking first stops handlers from being subscribed twice when linking is repeated.
			UnlinkCloneSource();

			Fs_Fullscan fullscan = Parent as Fs_Fullscan;

			// Links are not made while deserializing; FinishDeserialization calls this again once
			// loading is done.
			if ((fullscan != null) && !InDeserialization)
			{
				fullscan.Disposing += CloneSource_Disposing;
				fullscan.ContentChanged += CloneSource_ContentChanged;

				CloneSource = fullscan;

				Fs_Confirmation confirmation = Confirmation;
				if (confirmation != null)
				{
					confirmation.LinkCloneSource();
				}

				Fs_Discovery discovery = Discovery;
				if (discovery != null)
				{
					discovery.LinkCloneSource();
				}

				// Pulls the parent's current state at once instead of waiting for its next change.
				CloneSource_ContentChanged(fullscan);
			}

			// Compound children relink even when this node has no Fs_Fullscan parent, because each
			// one finds its own source.
			if (CompoundChildren != null)
			{
				foreach (Fs_FullscanComponent child in CompoundChildren)
				{
					child.LinkCloneSource();
				}
			}
		}

		/// <summary>
		/// A polarity copy does not outlive the node it mirrors: it unlinks and destroys itself.
		/// </summary>
		private void CloneSource_Disposing(object sender, EventArgs e)
		{
			UnlinkCloneSource();
			Toolbox.Destroy(this);
		}

		/// <summary>
		/// If the sender is no longer this node's parent, the stale link is dropped. Otherwise the
		/// node copies relevant data except Runtime and Name, then the range count and MS/MS mode,
		/// and takes the opposite polarity: a Negative master gives Positive, and any other master
		/// polarity gives Negative.
		/// </summary>
		private void CloneSource_ContentChanged(Fs_Fullscan master)
		{
			if ((master == null) || (master != Parent))
			{
				UnlinkCloneSource();

				return;
			}

			master.CopyRelevantData(this, Relevant & ~(PrometheusElements.Runtime | PrometheusElements.Name));
			// Resizing here makes the copy's component list match the master's; newly added
			// components link themselves in CompoundChildren_Changed.
			SetCompoundChildren(master.CompoundChildren.Count);

			MsMsConfirmation = master.MsMsConfirmation;

			Polarity = (master.Polarity == InstrumentPolarity.Negative) ? InstrumentPolarity.Positive : InstrumentPolarity.Negative;
		}

		private void CloneSource_ContentChanged(object sender, EventArgs e)
		{
			CloneSource_ContentChanged(sender as Fs_Fullscan);
		}
		#endregion


		#region DataItems event handler

		/// <summary>
		/// Runs on each MassRange change, so the isolation range is overwritten whenever the mass
		/// range changes.
		/// </summary>
		private void MassRange_Changed(object sender, EventArgs e)
		{
			IsolationRange.Set(MassRange);
		}

		#endregion


		#region Compound scan range handling

		/// <summary>
		/// Factory for extra scan ranges.
		/// </summary>
		protected virtual Fs_FullscanComponent CreateComponent()
		{
			return new Fs_FullscanComponent(Toolbox, InstrumentValues);
		}

		/**
		 * <param name="count">excluding the head node itself</param>
		 */
		internal void SetCompoundChildren(int count)
		{
			// A negative count is treated as 0. Surplus children are destroyed from the end: going
			// from 3 to 1 destroys index 2 and then index 1. New ones get a copy of this node's
			// relevant data before they are linked as compound children.
			count = Math.Max(count, 0);

			int oldCount = CompoundChildren.Count;

			if (count != oldCount)
			{
				for (int i = oldCount - 1; i >= count; --i)
				{
					Toolbox.Destroy(CompoundChildren[i]);
				}

				bool investigate = false;

				for (int i = oldCount; i < count; ++i)
				{
					investigate = true;
					Fs_FullscanComponent child = CreateComponent();
					CopyRelevantData(child);

					Toolbox.EstablishLink(this, child, true);
				}

				// Fires only on a real change; polarity copies resize through this event.
				FireContentChanged();
				Toolbox.SelectionUpdated(investigate);
			}
		}

		#endregion


		#region Support for MSn experimentity, when this is the MS1

		/**
		 * Get a child of a specific, given type.
		 *
		 * @param <TChild>
		 *            the type to look for
		 *
		 * @return the first child of this node of that type, if any; <code>null</code> otherwise
		 */
		private TChild GetChild<TChild>()
			where TChild: class, IAction
		{
			if (Children != null)
			{
				foreach (IAction child in Children)
				{
					TChild match = child as TChild;

					if (match != null)
					{
						return match;
					}
				}
			}

			return null;
		}

		internal Fs_Confirmation Confirmation
		{
			get
			{
				return GetChild<Fs_Confirmation>();
			}
		}

		internal Fs_Discovery Discovery
		{
			get
			{
				return GetChild<Fs_Discovery>();
			}
		}

		/// <summary>
		/// The first Fs_Fullscan in Children; because the match uses "as", subclasses count too.
		/// </summary>
		internal Fs_Fullscan PolarityCopy
		{
			get
			{
				return GetChild<Fs_Fullscan>();
			}
		}

		/// <summary>
		/// Only an exact Fs_Fullscan whose parent is not an Fs_Fullscan is a head, so polarity
		/// copies and components never are.
		/// </summary>
		internal bool IsExperimentHead
		{
			get
			{
				if (GetType() != typeof(Fs_Fullscan))
				{
					return false;
				}

				if (Parent is Fs_Fullscan)
				{
					return false;
				}

				return true;
			}
		}

		protected Fs_Confirmation CreateConfirmation()
		{
			return new Fs_Confirmation(Toolbox, InstrumentValues);
		}

		protected Fs_Discovery CreateDiscovery()
		{
			return new Fs_Discovery(Toolbox, InstrumentValues);
		}

		/// <summary>
		/// 0 means neither child, 1 a confirmation and 2 a discovery. A confirmation wins if both
		/// are present.
		/// </summary>
		internal int MsMsConfirmation
		{
			get
			{
				if (Confirmation != null)
				{
					return 1;
				}

				if (Discovery != null)
				{
					return 2;
				}

				return 0;
			}
			set
			{
				using (GetDelayedUpdate())
				{
					if (MsMsConfirmation != value)
					{
						CeresAction existing = Confirmation;

						if (existing == null)
						{
							existing = Discovery;
						}

						// Setting 1 creates a confirmation and any other nonzero value creates a
						// discovery. A replaced child passes the relevant elements it shares with
						// the new one, minus a fixed mask, before it is destroyed.
						if (value == 0)
						{
							if (existing != null)
							{
								Toolbox.Destroy(existing);
							}
						}
						else
						{
							CeresAction inserted;

							if (value == 1)
							{
								inserted = CreateConfirmation();
							}
							else
							{
								inserted = CreateDiscovery();
							}

							if (existing != null)
							{
								PrometheusElements elements = existing.Relevant & inserted.Relevant;

								elements &= ~(PrometheusElements)0x50200101L;

								PrometheusAction.CopyRelevantData(existing, inserted, elements);

								Toolbox.Destroy(existing);
							}

							Toolbox.EstablishLink(this, inserted, false);

							// The array puts the copy's index in the last slot and the other
							// indices in order. With three children and the copy at index 0 it is
							// [1, 2, 0].
							Fs_Fullscan copy = PolarityCopy;

							if (copy != null)
							{
								int copyIdx = Children.IndexOf(copy);

								if (copyIdx >= 0)
								{
									int[] permutation = new int[Children.Count];

									permutation[permutation.Length - 1] = copyIdx;

									int dst = 0;
									for (int src = 0; src < permutation.Length - 1; ++src)
									{
										if (dst == copyIdx)
										{
											++dst;
										}

										permutation[src] = dst;
										++dst;
									}

									Children.Rearrange(permutation);
								}
							}
						}

						Toolbox.SelectionUpdated(true);
					}
				}
			}
		}

		/// <summary>
		/// Unlike the getter, the first matching child in ChildrenBackup order decides.
		/// </summary>
		internal int MsMsConfirmationBackup
		{
			get
			{
				foreach (IAction child in ChildrenBackup)
				{
					if (child is Fs_Confirmation)
					{
						return 1;
					}

					if (child is Fs_Discovery)
					{
						return 2;
					}
				}

				return 0;
			}
		}

		internal int DefaultAgcTarget
		{
			get
			{
				return 1000000;
			}
		}

		/// <summary>
		/// The reported minimum sits one instrument epsilon below the instrument's own minimum.
		/// </summary>
		public override decimal MaxInjectTimeMinimum
		{
			get
			{
				return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon;
			}
		}

		/// <summary>
		/// Maps to MaxInjectTimeAuto; New stores -1 through here.
		/// </summary>
		public override decimal MaxInjectTime
		{
			get
			{
				return MaxInjectTimeAuto;
			}
			set
			{
				MaxInjectTimeAuto = value;
			}
		}

		/// <summary>
		/// True only while the PolarityState setter links a new polarity copy, which lets CanLinkTo
		/// accept that copy whatever its polarity.
		/// </summary>
		private bool ProgrammaticallyAdded
		{
			get;
			set;
		}

		/// <summary>
		/// A polarity copy reports MixedPolarity and a head with a copy reports
		/// PositiveAndNegative. A component defers to its compound master.
		/// </summary>
		public override PolarityState PolarityState
		{
			get
			{
				Fs_Fullscan fullscan = Parent as Fs_Fullscan;

				if (fullscan != null)
				{
					return PolarityState.MixedPolarity;
				}

				if (PolarityCopy != null)
				{
					return PolarityState.PositiveAndNegative;
				}

				fullscan = CompoundMaster as Fs_Fullscan;

				if (CompoundMaster != null)
				{
					return fullscan.PolarityState;
				}

				return base.PolarityState;
			}
			set
			{
				// Ignored on a polarity copy. A request for the current state or for MixedPolarity
				// does nothing, and a move between the two single-polarity targets only sets the
				// base state.
				if (!( Parent is Fs_Fullscan ))
				{
					if (value == PolarityState)
					{
						return;
					}
					else switch (value)
					{
					case PolarityState.MixedPolarity:
						return;
					case PolarityState.TargetPositivePolarity:
						{
							PolarityState state = PolarityState;

							if ((state == PolarityState.TargetPositivePolarity) || (state == PolarityState.TargetNegativePolarity))
							{
								base.PolarityState = value;
								return;
							}
						}
						break;
					case PolarityState.TargetNegativePolarity:
						goto case PolarityState.TargetPositivePolarity;
					}

					if (PolarityState == PolarityState.MixedPolarity)
					{
						return;
					}

					using (GetDelayedUpdate())
					{
						// Leaving PositiveAndNegative destroys the copy. Entering it sets the head
						// to positive and adds a fresh Fs_Fullscan child, which, once its Parent
						// is set, links and takes negative polarity.
						if (PolarityCopy != null)
						{
							Toolbox.Destroy(PolarityCopy);
							base.PolarityState = value;
						}
						else
						{
							base.PolarityState = PolarityState.TargetPositivePolarity;

							Fs_Fullscan fullscan = (Fs_Fullscan)CreateNewInstance();

							fullscan.ProgrammaticallyAdded = true;

							Toolbox.EstablishLink(this, fullscan, false);

							fullscan.ProgrammaticallyAdded = false;
						}
					}
				}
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
				// Only a head changes polarity; other nodes and other values are ignored.
				if (IsExperimentHead)
				{
					switch (value)
					{
					case PolaritySwitching.PositiveOnly:
						PolarityState = PolarityState.TargetPositivePolarity;
						break;
					case PolaritySwitching.NegativeOnly:
						PolarityState = PolarityState.TargetNegativePolarity;
						break;
					case PolaritySwitching.PositiveAndNegative:
						PolarityState = PolarityState.PositiveAndNegative;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Same precedence as PolarityState, read from the backup state and ChildrenBackup.
		/// </summary>
		public override PolaritySwitching PolaritySwitchingBackup
		{
			get
			{
				Fs_Fullscan fullscan = Parent as Fs_Fullscan;

				if (fullscan != null)
				{
					return PolaritySwitching.PositiveAndNegative;
				}

				foreach (IAction child in ChildrenBackup)
				{
					if (child is Fs_Fullscan)
					{
						return PolaritySwitching.PositiveAndNegative;
					}
				}

				fullscan = CompoundMaster as Fs_Fullscan;

				if (CompoundMaster != null)
				{
					return fullscan.PolaritySwitchingBackup;
				}

				return PolarityHelper.AsSwitching(PolarityBackup);
			}
		}

		/// <summary>
		/// The icon follows the MS/MS mode, with one cached image per kind; Dispose releases all
		/// three.
		/// </summary>
		public override Image Image
		{
			get
			{
				Fs_Confirmation confirmation = Confirmation;
				Fs_Discovery discovery = Discovery;

				if (confirmation != null)
				{
					if (m_confirmationImage == null)
					{
						m_confirmationImage = ResourcesHelper.MethodCeresFullMsConfirmation;
					}

					return m_confirmationImage;
				}

				if (discovery != null)
				{
					if (m_discoveryImage == null)
					{
						m_discoveryImage = ResourcesHelper.MethodCeresFullMsDiscovery;
					}

					return m_discoveryImage;
				}

				if (m_standardImage == null)
				{
					m_standardImage = ResourcesHelper.MethodCeresFullMs;
				}

				return m_standardImage;
			}
		}

		/// <summary>
		/// Raising ContentChanged makes linked polarity copies resync when children change.
		/// </summary>
		protected override void Children_Changed(object sender, ISignallingListEventArgs<IAction> e)
		{
			FireLayoutNeeded();
			FireContentChanged();
		}

		protected override void CompoundChildren_Changed(object sender, ISignallingListEventArgs<IAction> e)
		{
			FireLayoutNeeded();
			FireContentChanged();

			// Components added here attach to their own clone source.
			foreach (IAction child in e.Added)
			{
				Fs_FullscanComponent component = child as Fs_FullscanComponent;

				if (component != null)
				{
					component.LinkCloneSource();
				}
			}
		}

		protected override string XmlName
		{
			get
			{
				return "FullMS.Fullscan.2";
			}
		}

		/// <summary>
		/// The shared view is offered for the head and for nodes whose compound master or parent is
		/// the head; other nodes get no view.
		/// </summary>
		public override IPrometheusActionView CoreView
		{
			get
			{
				if (
					IsExperimentHead

					|| ( ( CompoundMaster is Fs_Fullscan ) && ( ( (Fs_Fullscan)CompoundMaster ).IsExperimentHead ) )

					|| ( ( Parent is Fs_Fullscan ) && ( ( (Fs_Fullscan)Parent ).IsExperimentHead ) )
					)
				{
					return m_view;
				}
				else
				{
					return null;
				}
			}
		}

		protected override bool InheritParentsMasterId
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Name and Comment are excluded from checking.
		/// </summary>
		public override PrometheusElements Check
		{
			get
			{
				return Relevant & ~( PrometheusElements.Name | PrometheusElements.Comment );
			}
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new Fs_Fullscan(Toolbox, InstrumentValues);
		}

		public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			if ((desired & Cfr21Entry.Type.Content) != Cfr21Entry.Type.Unset)
			{
				// Adds a content entry when a confirmation exists but the inclusion table found in
				// the enclosing method has no rows. The scope joins the invariant description,
				// Templates and the view's property name.
				ITableInclusion inclusion = NodeTools.FindLeaf<ITableInclusion>(Toolbox.FindUp<IMethod>(this));

				if ((inclusion != null) && (Confirmation != null) && (inclusion.DataRows < 1))
				{
					string scope = Get(DescriptionType.Invariant) + "." + Templates + "." + SummaryHelperInvariant.GetName(typeof(Fs_ConfirmationView), "MsMsConfirmation");

					items.Add(new Cfr21Entry(Cfr21Entry.Type.Content, "Inclusion list is empty", scope));
				}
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

		/// <summary>
		/// Only the exact component type may join as an extra scan range.
		/// </summary>
		public override bool AcceptsInCompound(IAction orphan)
		{
			if (orphan == null)
			{
				return false;
			}

			if (orphan.GetType() == typeof(Fs_FullscanComponent))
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
			// Components keep their links through CompoundMaster, so only other nodes relink
			// around a parent change.
			set
			{
				if (Parent != value)
				{
					if (GetType() == typeof(Fs_FullscanComponent))
					{
						base.Parent = value;
					}
					else
					{
						UnlinkCloneSource();
						base.Parent = value;
						LinkCloneSource();
					}
				}
			}
		}

		public override bool CanLinkTo(IAction parentCandidate)
		{
			Fs_Fullscan fullscan = parentCandidate as Fs_Fullscan;

			if (fullscan is Fs_FullscanComponent)
			{
				fullscan = null;
			}

			// An Fs_Fullscan may sit under another only if that one is a head with no copy yet,
			// and only if it is positive or was added programmatically.
			if (fullscan != null)
			{
				if (( !fullscan.IsExperimentHead ) || ( fullscan.PolarityCopy != null ))
				{
					return false;
				}

				return ProgrammaticallyAdded || ( Polarity == InstrumentPolarity.Positive );
			}

			return base.CanLinkTo(parentCandidate);
		}

		public override bool Accepts(INode orphan)
		{
			if (orphan == null)
			{
				return false;
			}

			Fs_Fullscan fullscan = orphan as Fs_Fullscan;
			// Another full scan is accepted as a child when neither node has a polarity copy. A
			// confirmation or discovery is accepted only while neither is present.
			if (fullscan != null)
			{
				if ((PolarityCopy != null) || ( fullscan.PolarityCopy != null ))
				{
					return false;
				}

				return true;
			}

			if ((Confirmation != null) || (Discovery != null))
			{
				return false;
			}

			if ((orphan is Fs_Confirmation) || (orphan is Fs_Discovery))
			{
				return true;
			}

			return false;
		}

		public override void New()
		{
			// Defaults are applied in one delayed update, and ResetModified leaves the new node
			// unmodified.
			using (GetDelayedUpdate())
			{
				base.New();

				HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0m });
				Resolution = 70000;
				AgcTarget = DefaultAgcTarget;
				MaxInjectTime = -1;
				MassRange.Set(120m, 1000m);
				IsolationRange.Set(MassRange);
				Runtime.Set(0m, InstrumentValues.MethodTimeMaximum);

				ResetModified();
			}
		}
		#endregion


		#region CeresAction and plug/action overrides

		public override string PublicName
		{
			get
			{
				return ExperimentName;
			}
		}

		/// <summary>
		/// For two compound children the summary reads "Full MS in 3 scan ranges", because the
		/// head's own range is counted.
		/// </summary>
		public override string Get(DescriptionType description)
		{
			switch (description)
			{
			case DescriptionType.UserInterface:
				return "Full MS or SIM scan with optional HCD";
			case DescriptionType.Summary:
			case DescriptionType.Report:
				{
					StringBuilder sb = new StringBuilder();

					sb.Append(ExperimentName);

					if (Confirmation != null)
					{
						sb.Append(" with Confirmation");
					}
					else if (Discovery != null)
					{
						sb.Append(" with Discovery");
					}

					if (CompoundChildren.Count > 0)
					{
						sb.AppendFormat(" in {0} scan ranges", CompoundChildren.Count + 1);
					}

					return sb.ToString();
				}
			default:
				return base.Get(description);
			}
		}

		public override bool FinishDeserialization()
		{
			base.FinishDeserialization();
			// Makes the links that were skipped while deserializing.
			LinkCloneSource();

			return true;
		}

		#endregion


		#region IGanttItem Members

		IRange IGanttItem.Runtime
		{
			get
			{
				// Gives the Gantt view a range built by the toolbox from Runtime.
				return Toolbox.CreateRange(Runtime);
			}
		}
		#endregion


		#region Painting

		public override void PaintLink(System.Drawing.Graphics g, IActivityNode parent, IActivityNode child, System.Drawing.Region region, decimal scale)
		{
			// Only the head is painted; copies and components draw nothing.
			if (IsExperimentHead)
			{
				base.PaintLink(g, parent, child, region, scale);
			}
		}

		public override void PaintItem(System.Drawing.Graphics g, IActivityNode node, System.Drawing.Region region, decimal scale)
		{
			if (IsExperimentHead)
			{
				base.PaintItem(g, node, region, scale);
			}
		}

		public override void PaintIcon(System.Drawing.Graphics g, IActivityNode node, Link.Toolbox.IArea position, INodeVisualState state, decimal scale)
		{
			if (IsExperimentHead)
			{
				base.PaintIcon(g, node, position, state, scale);
			}
		}
		#endregion


		#region Private fields

		private Fs_FullscanView m_view;

		private Image m_standardImage;
		private Image m_discoveryImage;
		private Image m_confirmationImage;
		#endregion
	}
}
