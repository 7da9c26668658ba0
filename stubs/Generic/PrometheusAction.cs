// Stand-in of the method editor's framework, written from the plug-in's calls: the base class of
// every experiment node. It stores each value the plug-in exposes, keeps a backup taken by
// ResetModified(), links parent/children and compound master/children, and raises ContentChanged
// only when a value really changes.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic
{
	public abstract partial class PrometheusAction : IAction, IDisposable, ICloneable
	{
		private Dictionary<PrometheusElements, object> m_values = new Dictionary<PrometheusElements, object>();
		private Dictionary<PrometheusElements, object> m_backup = new Dictionary<PrometheusElements, object>();
		private readonly SignallingList<IAction> m_children = new SignallingList<IAction>();
		private readonly SignallingList<IAction> m_compoundChildren = new SignallingList<IAction>();
		private List<IAction> m_childrenBackup = new List<IAction>();
		private List<IAction> m_compoundChildrenBackup = new List<IAction>();
		private IAction m_parent;
		private ICompoundMaster m_compoundMaster;
		private bool m_initialized;
		private bool m_disposed;
		private int m_delayDepth;
		private bool m_delayedChange;

		protected PrometheusAction(IToolbox toolbox, InstrumentValues instrumentValues)
		{
			Toolbox = toolbox;
			InstrumentValues = instrumentValues;
			m_children.Changed += (sender, e) => Children_Changed(sender, e);
			m_compoundChildren.Changed += (sender, e) => CompoundChildren_Changed(sender, e);
		}

		public event EventHandler ContentChanged;
		public event EventHandler Disposing;

		public IToolbox Toolbox { get; private set; }

		public InstrumentValues InstrumentValues { get; private set; }

		public UserRole UserRole
		{
			get { return InstrumentValues.UserRole; }
		}

		/// <summary>The elements this node uses.</summary>
		public PrometheusElements Relevant { get; protected set; }

		/// <summary>The elements a check of this node looks at.</summary>
		public virtual PrometheusElements Check
		{
			get { return Relevant; }
		}

		public bool Disposed
		{
			get { return m_disposed; }
		}

		#region Values

		/// <summary>
		/// Sets the defaults. The first access to any value of a node runs it, so the defaults
		/// reach every node, however it was created.
		/// </summary>
		public virtual void New()
		{
			m_initialized = true;
			using (GetDelayedUpdate())
			{
				Name = "";
				Comment = "";
				Polarity = InstrumentPolarity.Positive;
				Resolution = 17500;
				AgcTarget = 1000000;
				MaxInjectTime = -1;
				Microscans = 1;
				// Off (the views show 0 as "―"), so setting "―" is no modification.
				SourceEnergy = 0m;
				SpectrumDataType = InstrumentValues.SpectrumDataTypeDefault;
				IsolationOffset = 0;
				DefaultChargeState = 1;
				MinimumAgcTarget = 0;
				Loop_Count = 1;
				Inclusion = 0;
				DdMasterId = 0;
				DdFirstMass = 0;
				ExcludeIsotopes = 1;
				ChargeExclusionMask = InstrumentValues.ChargeExclusionMaskDefault;
				MsxCount = 1;
				IntensityThreshold = 0;
				UnderfillRatio = 1;
				DynamicExclusion = -1;
				HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0m });
				MassRange.Set(InstrumentValues.MassRangeDefaultMinimum, InstrumentValues.MassRangeDefaultMaximum);
				IsolationRange.Set(MassRange);
				Runtime.Set(0m, InstrumentValues.MethodTimeMaximum);
				LcHoldoff.Set(InstrumentValues.LcHoldoffRangeMinimum, InstrumentValues.LcHoldoffRangeMinimum);
			}
		}

		private void EnsureNew()
		{
			if (!m_initialized)
			{
				m_initialized = true;
				New();
			}
		}

		protected T GetValue<T>(PrometheusElements element)
		{
			EnsureNew();
			object value;
			return m_values.TryGetValue(element, out value) && value is T ? (T)value : default(T);
		}

		protected void SetValue<T>(PrometheusElements element, T value)
		{
			EnsureNew();
			object old;
			if (m_values.TryGetValue(element, out old) && Equals(old, value))
			{
				return;
			}
			m_values[element] = value;
			m_types[element] = typeof(T);
			FireContentChanged();
		}

		protected T GetBackupValue<T>(PrometheusElements element)
		{
			EnsureNew();
			object value;
			return m_backup.TryGetValue(element, out value) && value is T ? (T)value : default(T);
		}

		private Range GetRange(PrometheusElements element)
		{
			object value;
			if (!m_values.TryGetValue(element, out value))
			{
				Range range = new Range();
				range.Changed += (sender, e) => FireContentChanged();
				m_values[element] = range;
				value = range;
			}
			EnsureNew();
			return (Range)value;
		}

		public string Name
		{
			get { return GetValue<string>(PrometheusElements.Name); }
			set { SetValue(PrometheusElements.Name, value); }
		}

		public string Comment
		{
			get { return GetValue<string>(PrometheusElements.Comment); }
			set { SetValue(PrometheusElements.Comment, value); }
		}

		public Range MassRange { get { return GetRange(PrometheusElements.MassRange); } }
		public Range MassRangeBackup { get { return GetBackupValue<Range>(PrometheusElements.MassRange) ?? new Range(); } }
		public Range IsolationRange { get { return GetRange(PrometheusElements.IsolationRange); } }
		public Range IsolationRangeBackup { get { return GetBackupValue<Range>(PrometheusElements.IsolationRange) ?? new Range(); } }
		public Range Runtime { get { return GetRange(PrometheusElements.Runtime); } }
		public Range LcHoldoff { get { return GetRange(PrometheusElements.LcHoldoff); } }

		public InstrumentPolarity Polarity
		{
			get { return GetValue<InstrumentPolarity>(PrometheusElements.Polarity); }
			set { SetValue(PrometheusElements.Polarity, value); }
		}

		/// <summary>The single polarity at the last ResetModified().</summary>
		public PolarityState PolarityBackup
		{
			get { return GetBackupValue<InstrumentPolarity>(PrometheusElements.Polarity) == InstrumentPolarity.Negative ? PolarityState.TargetNegativePolarity : PolarityState.TargetPositivePolarity; }
		}

		/// <summary>
		/// The base keeps one polarity; switching (a copy of the other sign) is the plug-in's.
		/// </summary>
		public virtual PolarityState PolarityState
		{
			get { return Polarity == InstrumentPolarity.Negative ? PolarityState.TargetNegativePolarity : PolarityState.TargetPositivePolarity; }
			set
			{
				if (value == PolarityState.TargetPositivePolarity)
				{
					Polarity = InstrumentPolarity.Positive;
				}
				else if (value == PolarityState.TargetNegativePolarity)
				{
					Polarity = InstrumentPolarity.Negative;
				}
			}
		}

		public virtual PolaritySwitching PolaritySwitching
		{
			get { return PolarityState.AsSwitching(); }
			set
			{
				if (value == PolaritySwitching.PositiveOnly)
				{
					PolarityState = PolarityState.TargetPositivePolarity;
				}
				else if (value == PolaritySwitching.NegativeOnly)
				{
					PolarityState = PolarityState.TargetNegativePolarity;
				}
			}
		}

		public virtual PolaritySwitching PolaritySwitchingBackup
		{
			get { return PolarityBackup.AsSwitching(); }
		}

		public int Resolution
		{
			get { return GetValue<int>(PrometheusElements.Resolution); }
			set { SetValue(PrometheusElements.Resolution, value); }
		}

		public int AgcTarget
		{
			get { return GetValue<int>(PrometheusElements.AgcTarget); }
			set { SetValue(PrometheusElements.AgcTarget, value); }
		}

		/// <summary>Maximum inject time in ms; -1 stands for auto.</summary>
		public virtual decimal MaxInjectTime
		{
			get { return GetValue<decimal>(PrometheusElements.MaxInjectTime); }
			set { SetValue(PrometheusElements.MaxInjectTime, value); }
		}

		public virtual decimal MaxInjectTimeMinimum
		{
			get { return InstrumentValues.MaxInjectTimeMinimum; }
		}

		public decimal MaxInjectTimeMaximum
		{
			get { return InstrumentValues.MaxInjectTimeMaximum; }
		}

		public int Microscans
		{
			get { return GetValue<int>(PrometheusElements.Microscans); }
			set { SetValue(PrometheusElements.Microscans, value); }
		}

		public SpectrumDataType SpectrumDataType
		{
			get { return GetValue<SpectrumDataType>(PrometheusElements.SpectrumDataType); }
			set { SetValue(PrometheusElements.SpectrumDataType, value); }
		}

		public decimal? SourceEnergy
		{
			get { return GetValue<decimal?>(PrometheusElements.SourceEnergy); }
			set { SetValue(PrometheusElements.SourceEnergy, value); }
		}

		public CollisionEnergies HcdEnergies
		{
			get { return GetValue<CollisionEnergies>(PrometheusElements.HcdEnergy); }
			set { SetValue(PrometheusElements.HcdEnergy, value); }
		}

		public decimal IsolationOffset
		{
			get { return GetValue<decimal>(PrometheusElements.IsolationOffset); }
			set { SetValue(PrometheusElements.IsolationOffset, value); }
		}

		public int DefaultChargeState
		{
			get { return GetValue<int>(PrometheusElements.DefaultChargeState); }
			set { SetValue(PrometheusElements.DefaultChargeState, value); }
		}

		public int MinimumAgcTarget
		{
			get { return GetValue<int>(PrometheusElements.MinimumAgcTarget); }
			set { SetValue(PrometheusElements.MinimumAgcTarget, value); }
		}

		public int MinimumAgcTargetBackup
		{
			get { return GetBackupValue<int>(PrometheusElements.MinimumAgcTarget); }
		}

		public int Loop_Count
		{
			get { return GetValue<int>(PrometheusElements.LoopCount); }
			set { SetValue(PrometheusElements.LoopCount, value); }
		}

		public int Inclusion
		{
			get { return GetValue<int>(PrometheusElements.Inclusion); }
			set { SetValue(PrometheusElements.Inclusion, value); }
		}

		public int DdMasterId
		{
			get { return GetValue<int>(PrometheusElements.MasterScan); }
			set { SetValue(PrometheusElements.MasterScan, value); }
		}

		public decimal DdFirstMass
		{
			get { return GetValue<decimal>(PrometheusElements.DdFirstMass); }
			set { SetValue(PrometheusElements.DdFirstMass, value); }
		}

		public int ExcludeIsotopes
		{
			get { return GetValue<int>(PrometheusElements.ExcludeIsotopes); }
			set { SetValue(PrometheusElements.ExcludeIsotopes, value); }
		}

		public int ChargeExclusionMask
		{
			get { return GetValue<int>(PrometheusElements.ChargeExclusionMask); }
			set { SetValue(PrometheusElements.ChargeExclusionMask, value); }
		}

		public int ChargeExclusionMaskBackup
		{
			get { return GetBackupValue<int>(PrometheusElements.ChargeExclusionMask); }
		}

		public int PickOtherIfIdle
		{
			get { return GetValue<int>(PrometheusElements.PickOtherIfIdle); }
			set { SetValue(PrometheusElements.PickOtherIfIdle, value); }
		}

		public int Exclusion
		{
			get { return GetValue<int>(PrometheusElements.Exclusion); }
			set { SetValue(PrometheusElements.Exclusion, value); }
		}

		public int TargetSorting
		{
			get { return GetValue<int>(PrometheusElements.TargetSorting); }
			set { SetValue(PrometheusElements.TargetSorting, value); }
		}

		/// <summary>Whether the instrument finds the multiplexed mass range itself.</summary>
		public decimal AutoMsxDetectMassRange { get; set; }

		public int MsxCount
		{
			get { return GetValue<int>(PrometheusElements.MsxCount); }
			set { SetValue(PrometheusElements.MsxCount, value); }
		}

		public decimal IntensityThreshold
		{
			get { return GetValue<decimal>(PrometheusElements.IntensityThreshold); }
			set { SetValue(PrometheusElements.IntensityThreshold, value); }
		}

		public decimal UnderfillRatio
		{
			get { return GetValue<decimal>(PrometheusElements.DdThreshold); }
			set { SetValue(PrometheusElements.DdThreshold, value); }
		}

		public virtual decimal UnderfillRatioGui
		{
			get { return UnderfillRatio; }
			set { UnderfillRatio = value; }
		}

		/// <summary>Dynamic exclusion in s; -1 stands for auto.</summary>
		public virtual decimal DynamicExclusion
		{
			get { return GetValue<decimal>(PrometheusElements.DynamicExclusion); }
			set { SetValue(PrometheusElements.DynamicExclusion, value); }
		}

		public virtual decimal DynamicExclusionMinimum
		{
			get { return InstrumentValues.DynamicExclusionMinimum; }
		}

		/// <summary>
		/// The current value of one element (ranges as their Range).
		/// </summary>
		public object GetElementValue(PrometheusElements element)
		{
			EnsureNew();
			object value;
			return m_values.TryGetValue(element, out value) ? value : null;
		}

		/// <summary>
		/// The value of one element at the last ResetModified().
		/// </summary>
		public object GetElementBackup(PrometheusElements element)
		{
			EnsureNew();
			object value;
			return m_backup.TryGetValue(element, out value) ? value : null;
		}

		/// <summary>
		/// Takes the backup that modifications are compared against.
		/// </summary>
		public void ResetModified()
		{
			EnsureNew();
			m_backup = CopyOfValues();
			m_childrenBackup = m_children.ToList();
			m_compoundChildrenBackup = m_compoundChildren.OfType<PrometheusAction>().Select(child => (IAction)child.Snapshot()).ToList();
		}

		private Dictionary<PrometheusElements, object> CopyOfValues()
		{
			return m_values.ToDictionary(pair => pair.Key, pair => pair.Value is Range ? ((Range)pair.Value).Copy() : pair.Value);
		}

		/// <summary>
		/// This node as it is now, kept in a master's CompoundChildrenBackup: it holds a copy of the
		/// current values and shares the node's own last backup; it raises no events.
		/// </summary>
		private PrometheusAction Snapshot()
		{
			EnsureNew();
			PrometheusAction snapshot = (PrometheusAction)MemberwiseClone();
			snapshot.m_values = CopyOfValues();
			snapshot.ContentChanged = null;
			snapshot.Disposing = null;
			return snapshot;
		}

		/// <summary>
		/// Sets one element from a plain value (a range from a Range).
		/// </summary>
		public void SetElementValue(PrometheusElements element, object value)
		{
			EnsureNew();
			object old;
			if (m_values.TryGetValue(element, out old) && old is Range)
			{
				((Range)old).Set((Range)value);
				return;
			}
			if (m_values.TryGetValue(element, out old) && Equals(old, value))
			{
				return;
			}
			m_values[element] = value;
			FireContentChanged();
		}

		/// <summary>
		/// The single elements this node stores.
		/// </summary>
		public IEnumerable<PrometheusElements> StoredElements
		{
			get
			{
				EnsureNew();
				return m_values.Keys.ToList();
			}
		}

		public void CopyRelevantData(PrometheusAction target)
		{
			CopyRelevantData(this, target, Relevant & target.Relevant);
		}

		public void CopyRelevantData(PrometheusAction target, PrometheusElements mask)
		{
			CopyRelevantData(this, target, mask);
		}

		/// <summary>
		/// Copies exactly the elements of the mask from source to target.
		/// </summary>
		public static void CopyRelevantData(PrometheusAction source, PrometheusAction target, PrometheusElements mask)
		{
			using (target.GetDelayedUpdate())
			{
				foreach (PrometheusElements element in source.StoredElements)
				{
					if ((mask & element) == element && element != 0)
					{
						target.SetElementValue(element, source.GetElementValue(element));
					}
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Delays ContentChanged until the outermost delayed update ends. Nests.
		/// </summary>
		public IDisposable GetDelayedUpdate()
		{
			++m_delayDepth;
			return new DelayedUpdate(this);
		}

		private sealed class DelayedUpdate : IDisposable
		{
			private PrometheusAction m_owner;

			internal DelayedUpdate(PrometheusAction owner)
			{
				m_owner = owner;
			}

			public void Dispose()
			{
				if (m_owner == null)
				{
					return;
				}
				PrometheusAction owner = m_owner;
				m_owner = null;
				if (--owner.m_delayDepth == 0 && owner.m_delayedChange)
				{
					owner.m_delayedChange = false;
					owner.FireContentChanged();
				}
			}
		}

		public void FireContentChanged()
		{
			if (m_delayDepth > 0)
			{
				m_delayedChange = true;
				return;
			}
			ContentChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Tree

		public virtual IAction Parent
		{
			get { return m_parent; }
			set { m_parent = value; }
		}

		public virtual ICompoundMaster CompoundMaster
		{
			get { return m_compoundMaster; }
			set { m_compoundMaster = value; }
		}

		public ISignallingList<IAction> Children
		{
			get { return m_children; }
		}

		public ISignallingList<IAction> CompoundChildren
		{
			get { return m_compoundChildren; }
		}

		public IList<IAction> ChildrenBackup
		{
			get { return m_childrenBackup; }
		}

		public IList<IAction> CompoundChildrenBackup
		{
			get { return m_compoundChildrenBackup; }
		}

		INode INode.UpNode
		{
			get { return (INode)Parent ?? CompoundMaster; }
		}

		IEnumerable<INode> INode.DownNodes
		{
			get { return m_children.Cast<INode>().Concat(m_compoundChildren); }
		}

		protected virtual void Children_Changed(object sender, ISignallingListEventArgs<IAction> e)
		{
		}

		protected virtual void CompoundChildren_Changed(object sender, ISignallingListEventArgs<IAction> e)
		{
		}

		public virtual bool CanLinkTo(IAction parentCandidate)
		{
			return parentCandidate != null;
		}

		public virtual bool Accepts(INode orphan)
		{
			return false;
		}

		public virtual bool AcceptsInCompound(IAction orphan)
		{
			return false;
		}

		public virtual bool CanCollapse()
		{
			return false;
		}

		public virtual bool CanExpand()
		{
			return false;
		}

		#endregion

		#region Instances

		protected abstract PrometheusAction CreateNewInstance();

		/// <summary>A new node of the same class, with its defaults.</summary>
		public PrometheusAction CreateInstance()
		{
			return CreateNewInstance();
		}

		/// <summary>
		/// A new node of the same class carrying this node's relevant data; not linked.
		/// </summary>
		public virtual object Clone()
		{
			PrometheusAction clone = CreateNewInstance();
			CopyRelevantData(this, clone, Relevant);
			return clone;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposeEvenManagedStuff)
		{
			if (m_disposed)
			{
				return;
			}
			m_disposed = true;
			Disposing?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Descriptions and views

		public virtual string PublicName
		{
			get { return GetType().Name; }
		}

		public virtual string Get(DescriptionType description)
		{
			switch (description)
			{
			case DescriptionType.Path:
				{
					List<string> names = new List<string>();
					for (PrometheusAction node = this; node != null; node = (node.Parent ?? node.CompoundMaster) as PrometheusAction)
					{
						names.Insert(0, node.PublicName);
					}
					return string.Join("/", names);
				}
			default:
				return PublicName;
			}
		}

		public virtual IPrometheusActionView CoreView
		{
			get { return null; }
		}

		/// <summary>The object the property grid shows for this node.</summary>
		public object PropertyContent
		{
			get { return CoreView; }
		}

		public SummaryHelper SummaryHelperInvariant
		{
			get { return new SummaryHelper(System.Globalization.CultureInfo.InvariantCulture, Toolbox); }
		}

		/// <summary>
		/// Adds the problems and modifications of this node (and its children) to items.
		/// </summary>
		public virtual void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			if ((desired & Cfr21Entry.Type.MethodSettingsModified) != 0 && CoreView != null)
			{
				Reporter.Cfr21Reporter reporter = new Reporter.Cfr21Reporter();
				reporter.Report(this);
				foreach (Cfr21Entry entry in reporter.CfrList)
				{
					items.Add(entry);
				}
			}
			if ((reset & Cfr21Entry.Type.MethodSettingsModified) != 0)
			{
				ResetModified();
			}
		}

		/// <summary>The licensed features this node needs.</summary>
		public virtual void CollectedFeatureRequirements(HashSet<string> requiredFeatures, HashSet<string> errorCausingFeatures)
		{
		}

		/// <summary>True when the instrument is licensed for the feature.</summary>
		public bool Has(string feature)
		{
			return InstrumentValues.Has(feature);
		}

		#endregion
	}
}
