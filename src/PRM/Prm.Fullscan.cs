namespace Brimerel.MethodEditor.Ceres.PRM
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Drawing;

	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.Toolbox;
	using Brimerel.MethodEditor.Link.Toolbox.Serialization;
	using Brimerel.MethodEditor.Link.Data;
	using Brimerel.MethodEditor.Generic;
	using Brimerel.MethodEditor.Generic.Reporter;
	using Brimerel.MethodEditor.Ceres.FS;


	internal class Prm_Fullscan : CannedExperiment, IGanttItem
	{
		#region Fields

		private Prm_FullscanView m_view;

		internal const string ExperimentName = "PRM";
		internal const string Templates = "General";

		internal const decimal DefaultNce = 30m;

		#endregion Fields

		private Prm_Fullscan m_cloneSource;

		internal Prm_Fullscan(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodCeresPrm)
		{
			Relevant = PrometheusElements.IsolationLow | PrometheusElements.IsolationHigh | PrometheusElements.Resolution | PrometheusElements.AgcTarget | PrometheusElements.MaxInjectTime | PrometheusElements.Microscans | PrometheusElements.Runtime | PrometheusElements.DefaultChargeState | PrometheusElements.DdMasterId | PrometheusElements.HcdEnergy | PrometheusElements.DdComparison | PrometheusElements.DdThreshold | PrometheusElements.DdRepetition | PrometheusElements.DdExclusionTime | PrometheusElements.DdExclusionMass | PrometheusElements.TargetSorting | PrometheusElements.SourceEnergy | PrometheusElements.DdFirstMass | PrometheusElements.IsolationOffset | PrometheusElements.SpectrumDataType | PrometheusElements.Polarity;

			m_view = new Prm_FullscanView(this);

			IsolationRange.Changed += Range_Changed;
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				// Unsubscribing is best effort; a failure here must not stop the rest of disposal.
				try { IsolationRange.Changed -= Range_Changed; }
				catch { }

				UnlinkCloneSource();
			}

			base.Dispose(disposeEvenManagedStuff);
		}

		private void UnlinkCloneSource()
		{
			if (m_cloneSource != null)
			{
				// The field is cleared before unsubscribing so a re-entrant call finds nothing
				// left to unlink.
				Prm_Fullscan source = m_cloneSource;

				m_cloneSource = null;

				if (source != null)
				{
					try
					{
						source.Disposing -= CloneSource_Disposing;
						source.ContentChanged -= CloneSource_ContentChanged;
					}
					catch { }
				}
			}
		}

		private void LinkCloneSource()
		{
			UnlinkCloneSource();

			Prm_Fullscan polarityParent = Parent as Prm_Fullscan;

			// During deserialization no link is made; FinishDeserialization calls this again once
			// loading is complete.
			if (polarityParent != null && !InDeserialization)
			{
				polarityParent.Disposing += CloneSource_Disposing;
				polarityParent.ContentChanged += CloneSource_ContentChanged;

				m_cloneSource = polarityParent;

				// Pulls the parent's settings once at link time so the copy is consistent before
				// the next change notification.
				CloneSource_ContentChanged(polarityParent);
			}
		}

		private void CloneSource_Disposing(object sender, EventArgs e)
		{
			UnlinkCloneSource();

			// A polarity copy cannot outlive its parent, so it is destroyed together with it.
			Toolbox.Destroy(this);
		}

		private void CloneSource_ContentChanged(Prm_Fullscan master)
		{
			// A notification from anything other than the current parent means the link is stale,
			// so it is dropped instead of copied.
			if (master == null || master != Parent)
			{
				UnlinkCloneSource();
			}
			else
			{
				// The copy mirrors every relevant setting except Runtime and Polarity, which each
				// side keeps for itself.
				master.CopyRelevantData(this, Relevant & (~(PrometheusElements.Runtime | PrometheusElements.Polarity)));

				// A polarity copy always runs the opposite polarity of its parent; anything but
				// Positive on the parent gives Positive here.
				Polarity = master.Polarity == InstrumentPolarity.Positive ? InstrumentPolarity.Negative : InstrumentPolarity.Positive;
			}
		}

		private void CloneSource_ContentChanged(object sender, EventArgs e)
		{
			CloneSource_ContentChanged(sender as Prm_Fullscan);
		}

		private void Range_Changed(object sender, EventArgs e)
		{
			// Rechecking for every value read while loading is skipped; FinishDeserialization
			// rechecks once at the end.
			if (InDeserialization)
			{
				// Das wäre wirklich uneffizient.
				return;
			}

			m_view.Recheck();
		}

		// This not exactly the "master/slave" in the Exactive because in the Exactive
		// when the "slave" peer is removed so is the "master". Here we do this as well
		// on upstream side. That's why we do not search for the first child only.
		// NOTICE! We *will* find a 'Prm_Fullscan' also on DowsStream side if it is part a
		// sibling that got reordered (removed and re-inserted at a lower index).
		internal Prm_Fullscan PolarityCopy
		{
			get
			{
				foreach (IAction action in Children)
				{
					Prm_Fullscan copy = action as Prm_Fullscan;

					if (copy != null)
					{
						return copy;
					}
				}

				return null;
			}
		}

		internal bool IsExperimentHead
		{
			get
			{
				// The head of a switching has no parent or
				// its Parent is not a Prm_Fullscan
				if (Parent is Prm_Fullscan)
				{
					return false;
				}

				return true;
			}
		}

		internal int DefaultAgcTarget
		{
			get
			{
				return 50000;
			}
		}

		public override decimal MaxInjectTimeMinimum
		{
			get
			{
				// OverRide to disable the 'Auto' Value for MasterScan
				return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon;
			}
		}

		public override decimal MaxInjectTime
		{
			get
			{
				// OverRide to disable the 'Auto' Value for MasterScan
				return MaxInjectTimeAuto;
			}
			set
			{
				MaxInjectTimeAuto = value;
			}
		}

		public override PolarityState PolarityState
		{
			get
			{
				if (Parent is Prm_Fullscan)
				{
					return PolarityState.NotApplicable;
				}
				else if (PolarityCopy != null)
				{
					return PolarityState.Switching;
				}

				return base.PolarityState;
			}
			set
			{
				// Only the head decides switching; a polarity copy ignores the request.
				if (Parent is Prm_Fullscan)
				{
					// don't render a Switching at downstream side
					return;
				}

				if (value != PolarityState)
				{
					switch (value)
					{
						case PolarityState.Positive:
						case PolarityState.Negative:
							{
								PolarityState state = PolarityState;
								// Switching between Positive and Negative on a single scan only
								// changes the state and creates or destroys no copy.
								if (state == PolarityState.Positive ||
									state == PolarityState.Negative)
								{
									base.PolarityState = value;
									return;
								}
								break;
							}
						case PolarityState.NotApplicable:
							{
								// Do not set
								return;
							}
					}

					// Re-read after the switch above, because a state of NotApplicable must never
					// start or stop switching.
					if (PolarityState == PolarityState.NotApplicable)
					{
						// Even Do not set
						return;
					}

					// Just do this to prevent separate undo actions
					using (GetDelayedUpdate())
					{
						// An existing copy means switching is being turned off: the copy is
						// destroyed and the plain polarity kept.
						if (PolarityCopy != null)
						{
							Toolbox.Destroy(PolarityCopy);

							// The Settings-Copy will open the opportunity to
							// set the polarity via Undo - so lets set the state
							base.PolarityState = value;
						}
						else
						{
							// Turning switching on makes the head Positive; the new copy then
							// becomes Negative through CloneSource_ContentChanged.
							base.PolarityState = PolarityState.Positive;

							IAction newInstance = CreateNewInstance();

							Toolbox.EstablishLink(this, newInstance, false);

							FireContentChanged();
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
				// Only the head of a switching pair accepts a polarity switching choice; on a copy
				// the value is ignored.
				if (IsExperimentHead)
				{
					switch (value)
					{
						case PolaritySwitching.Negative:
							{
								PolarityState = PolarityState.Negative;
								break;
							}
						case PolaritySwitching.Positive:
							{
								PolarityState = PolarityState.Positive;
								break;
							}
						case PolaritySwitching.Switching:
							{
								PolarityState = PolarityState.Switching;
								break;
							}
					}
				}
			}
		}

		public override PolaritySwitching PolaritySwitchingBackup
		{
			get
			{
				// A copy reports Switching for its backup state because its existence implies the
				// pair was switching.
				if (Parent is Prm_Fullscan)
				{
					return PolaritySwitching.Switching;
				}

				//  if 'PolarityCopy', provide 'Switching' on upstream side
				foreach (IAction child in ChildrenBackup)
				{
					if (child is Prm_Fullscan)
					{
						return PolaritySwitching.Switching;
					}
				}

				return PolarityHelper.AsSwitching(PolarityBackup);
			}
		}

		protected override string XmlName
		{
			get
			{
				return "Prm.Fullscan.2";
			}
		}

		public override IPrometheusActionView CoreView
		{
			get
			{
				// Both the head and its polarity copy share the head's view; deeper nesting gets
				// no view.
				if (IsExperimentHead ||
					(Parent is Prm_Fullscan && ((Prm_Fullscan)Parent).IsExperimentHead))
				{
					return m_view;
				}
				return null;
			}
		}

		protected override bool InheritParentsMasterId
		{
			get
			{
				// No inheritance like for Ceres generic action
				return false;
			}
		}

		public override PrometheusElements Check
		{
			// Runtime is left out of the checked elements, unlike Relevant.
			get { return base.Relevant & ~PrometheusElements.Runtime; }
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new Prm_Fullscan(Toolbox, InstrumentValues);
		}

		public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			// The empty inclusion list warning is only produced when output entries are requested.
			if ((desired & Cfr21Entry.Type.Output) != 0)
			{
				// If no Inclusion-List is given warn the user that he won't get any PRM spectra.
				ITableInclusion inclusionTable = Toolbox.FindUp<IMethod>(this).FindLeaf<ITableInclusion>();

				if (inclusionTable != null)
				{
					// With no inclusion table at all no warning is added; only an existing but
					// empty table triggers it.
					if (inclusionTable.DataRows < 1)
					{
						items.Add(new Cfr21Entry(Cfr21Entry.Type.Output, "Inclusion list is empty", Get(DescriptionType.Summary)));
					}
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

		public override bool AcceptsInCompound(IAction orphan)
		{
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
				// Relinking only on a real change avoids dropping and re-copying the parent's
				// settings for no reason.
				if (Parent != value)
				{
					// Reset the previous condition
					UnlinkCloneSource();

					base.Parent = value;
					// Restore the current condition

					LinkCloneSource();
				}
			}
		}

		protected override bool AcceptAsPredecessor(CeresAction action)
		{
			// Only an exact Fs_Fullscan is accepted as predecessor; subclasses of it are rejected.
			return action.GetType().Equals(typeof(Fs_Fullscan));
		}

		public override bool CanLinkTo(IAction parentCandidate)
		{
			Prm_Fullscan parent = parentCandidate as Prm_Fullscan;

			// Don't link where a 'Master' Scan is missing or
			// where a 'Master' Scan is already present

			if (parent != null)
			{
				// A scan may link under another only if that one is a head and has no copy yet,
				// keeping pairs to exactly two scans.
				return parent.IsExperimentHead && (parent.PolarityCopy == null);
			}

			return base.CanLinkTo(parentCandidate);
		}

		public override bool Accepts(INode orphan)
		{
			if (orphan == null)
			{
				return false;
			}

			Prm_Fullscan other = orphan as Prm_Fullscan;

			if (other != null)
			{
				// Neither side may already have a polarity copy

				if (PolarityCopy != null || other.PolarityCopy != null)
				{
					return false;
				}

				return true;
			}

			return false;
		}

		public override void New()
		{
			// Just do this to prevent that the following
			// MSn will be an child of this moved action
			using (GetDelayedUpdate())
			{
				base.New();

				// Variable Settings - Prometheus: Set Specifics for Experiment
				HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { DefaultNce });
				Resolution = 35000;
				AgcTarget = DefaultAgcTarget;
				// -1 is below MaxInjectTimeMinimum, so the value starts out as the "auto" setting.
				MaxInjectTime = -1;
				DdMasterId = 0;
				// The isolation start is a fixed placeholder; only the end is used as the window
				// width.
				IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
				IsolationRange.End = InstrumentValues.QuantIsolationWidthDefault;
				Runtime.Set(0, InstrumentValues.MethodTimeMaximum);
				DefaultChargeState = 1;
				Inclusion = 1;
				Exclusion = 0;
				TargetSorting = 0;

				AutoMsxDetectMassRange = 0;

				// Defaults set here must not count as user edits.
				ResetModified();
			}
		}

		public override string PublicName
		{
			get { return PRM.Prm_Fullscan.ExperimentName; }
		}

		public override string Get(DescriptionType description)
		{
			switch (description)
			{
				case DescriptionType.Descriptive:
				case DescriptionType.Properties:
					{
						StringBuilder builder = new StringBuilder();
						builder.Append("Parallel Reaction Monitoring");
						string multiplex = "";
						if (description == DescriptionType.Descriptive)
						{
							if (MsxCount > 1)
							{
								multiplex = string.Format(" multiplexed {0} times", MsxCount);
							}
						}
						builder.Append(multiplex);
						builder.Append(" requires an inclusion list");
						return builder.ToString();
					}

				case DescriptionType.Experiment:
					{
						if (MsxCount > 1)
						{
							return string.Format("{0} multiplexed {1} times", PRM.Prm_Fullscan.ExperimentName, MsxCount);
						}
						break;
					}
			}

			return base.Get(description);
		}

		#region Deserialization

		protected override void DeserializeValues(ISerializationDictionary values)
		{
			base.DeserializeValues(values);

			// Prometheus: There is no longer the need to read "Isolation_width"; setter for Prm_Fullscan
			IsolationRange.Start = InstrumentValues.IsolationWidthDummy;

			ISerializationAttributes attributes;

			// Prometheus: Note absence of default parameter - Ok
			IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attributes, UnitsMz);
		}

		public override bool FinishDeserialization()
		{
			base.FinishDeserialization();



			// Check again the Isolation Values, fit them in 'expedient' Value Range

			// Recheck the 'material' values, e.g. than
			// On Tune Change or Import from a Tune-Unaware Software.

			m_view.Recheck();


			// Linking is done only after loading, when the parent and the copy's own values are
			// final.
			LinkCloneSource();

			return true;
		}

		#endregion Deserialization

		#region IGanttItem Members

		IRange IGanttItem.Runtime
		{
			get
			{
				return Toolbox.CreateRange(Runtime);
			}
		}

		#endregion

		#region IActivityNode Members

		public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
		{
			// Only the head is drawn in the chart; its polarity copy is drawn as part of it.
			if (IsExperimentHead)
			{
				base.PaintLink(g, parent, child, region, scale);
			}
		}

		public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
		{
			if (IsExperimentHead)
			{
				base.PaintItem(g, node, region, scale);
			}
		}

		public override void PaintIcon(Graphics g, IActivityNode node, Brimerel.MethodEditor.Link.Toolbox.IArea position, INodeVisualState state, decimal scale)
		{
			if (IsExperimentHead)
			{
				base.PaintIcon(g, node, position, state, scale);
			}
		}

		#endregion
	}
}
