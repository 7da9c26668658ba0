/*
 * Exposes the full-scan method action held in m_parent as a categorized property grid, and writes
 * its change report. Every visible property reads and writes straight through to the parent
 * action. The internal Show… flags, named by string in ShowIf attributes, hide advanced settings
 * unless the user is an application specialist or the value is off its default. The first scan
 * range lives on the parent itself, and ranges 2 to 8 live on its compound children, reached
 * through Component. Inform walks the same settings in category order, comparing current values
 * with backups, and then adds the settings of a confirmation or discovery child.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using Brimerel.MethodEditor.Ceres.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.FileSystem;
using Brimerel.MethodEditor.Link.Language;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.SaveLoad;

namespace Brimerel.MethodEditor.Ceres.FS
{
	/// <summary>
	/// The sort order joins the category constants with ';'. TM and GEN are both "General", so that
	/// name appears twice in the list.
	/// </summary>
	[CategorySort(TM + ";" + GEN + ";" + FS + ";" + MS2CONF + ";" + MS2DISCO)]
    internal class Fs_FullscanView : PrometheusActionView
    {
        /// <summary>
        /// These category names are used both by the Category attributes and by the reporter groups
        /// in Inform, so grid headings and report headings stay the same.
        /// </summary>
        internal const string TM = "General";
        internal const string GEN = "General";
        internal const string FS = "Full MS";
        internal const string MS2CONF = "dd-MS² Confirmation";
        internal const string MS2DISCO = "dd-MS² Discovery";

		/// <summary>
		/// The parent action owns every setting. The view keeps only the range presenter, the
		/// instrument values and the converter.
		/// </summary>
		private Fs_Fullscan m_parent;

		/// <summary>
		/// Wraps a stored mass range into an editable IUiRange through CreateFrom. One instance
		/// serves all nine scan range properties.
		/// </summary>
		private IUiRange m_massFactory;
		private InstrumentValues m_instrumentValues;
        /// <summary>
        /// Used only in Inform, to turn the discovery charge exclusion masks into strings.
        /// </summary>
        private ChargeSetConverter m_chargeStateConverter = new ChargeSetConverter();

        internal Fs_FullscanView(Fs_Fullscan parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;
            // The four bounds are passed as method groups, so the presenter receives delegates and
            // reads the instrument values when it invokes them, not when it is built.
            // m_instrumentValues must be assigned first, because the fractions range and ratio
            // maximum are read directly here.
            m_massFactory = new MassRangePresenterWithLowerCutOff(MassRangeMinimum, MassRangeMaximum, IsolationRangeMinimumCutOff, MinimumRangeWidth, m_instrumentValues.MassRangeFractionsRange, m_instrumentValues.MassRangeRatioMaximum, true);
        }

        /// <summary>
        /// These four private getters exist only to be handed to the mass range presenter as bound
        /// delegates.
        /// </summary>
        [Browsable(false)]
        private decimal MassRangeMinimum() { return m_instrumentValues.MassRangeMinimum; }

        [Browsable(false)]
        private decimal MassRangeMaximum() { return m_instrumentValues.MassRangeMaximum; }

        [Browsable(false)]
        private decimal IsolationRangeMinimumCutOff() { return m_instrumentValues.IsolationRangeMinimumCutOff; }

        [Browsable(false)]
        private decimal MinimumRangeWidth() { return m_instrumentValues.MassRangeMinimumSpan; }

        /// <summary>
        /// Takes a 1-based range-child number: Component(1) is CompoundChildren[0], which backs
        /// scan range 2. There is no bounds check, and a child that is not an Fs_FullscanComponent
        /// makes the cast throw.
        /// </summary>
        private Fs_FullscanComponent Component(int index)
        {
            return (Fs_FullscanComponent)m_parent.CompoundChildren[index - 1];
        }

        //
        // MSn General
        //

        [Category(GEN), DisplayName("Polarity")]
        [DescriptionName("Polarity", typeof(CeresDescriptions))]
        public PolaritySwitching Polarity
        {
            // Stored and read on the parent with no conversion.
            get { return m_parent.PolaritySwitching; }
            set { m_parent.PolaritySwitching = value; }
        }

        /// <summary>
        /// Values 0, 1 and 2 are shown as none, Confirmation and Discovery. RefreshProperties.All
        /// makes the grid re-query every property after a change, so dependent rows can appear or
        /// disappear.
        /// </summary>
        [Category(GEN), DisplayName("dd-MS²")]
        [DescriptionName("dd-MS²", typeof(CeresDescriptions))]
        [NumericSelection(0, "―"), NumericSelection(1, "Confirmation"), NumericSelection(2, "Discovery")]
        [RefreshProperties(RefreshProperties.All)]
        public int MsMsConfirmation
        {
            get { return m_parent.MsMsConfirmation; }
            set { m_parent.MsMsConfirmation = value; }
        }

        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                // Hidden for ordinary users while the energy is 0. It is shown once a positive
                // energy is stored, or always for application specialists.
                return ((SourceEnergy ?? 0) > 0) || m_parent.UserRole == UserRole.ApplicationSpecialist;
            }
        }

        [Category(GEN), DisplayName("In-source CID")]
        [DescriptionName("In-source CID", typeof(CeresDescriptions))]
        [NumericCheck("0", "100", 1.0, Units = "eV", MinimumSubstitutes = "―;")]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            get
            {
                // A null stored value is shown as 0, so this getter never returns null. The setter
                // passes null through to the parent unchanged.
                return m_parent.SourceEnergy ?? 0m;
            } 
            set { m_parent.SourceEnergy = value;}
        }

        //
        // Full MS
        //

        [Category(FS), DisplayName("Resolution")]
        [DescriptionName("Resolution", typeof(CeresDescriptions))]
        [NumericSelection(17500, "{0:N0}"), NumericSelection(35000, "{0:N0}"), NumericSelection(70000, "{0:N0}")]
        public decimal Resolution
        {
            get { return m_parent.Resolution; }
            // The cast truncates any fraction, for example 17500.9 becomes 17500. The selection
            // list offers only whole values.
            set { m_parent.Resolution = (int)value; }
        }

        [Browsable(false)]
        internal bool ShowRangeCount
        {
            get
            {
                // Ordinary users see the count only when more than one range already exists;
                // specialists always see it.
                return RangeCount > 1 || m_parent.UserRole == UserRole.ApplicationSpecialist;
            }
        }

        [Category(FS), DisplayName("# Scan ranges")]
        [DescriptionName("Number of scan ranges", typeof(CeresDescriptions))]
        [NumericCheck("1", "8", 0, MinimumSubstitutes = "1;")]
        [ShowIf("ShowRangeCount")]
        [RefreshProperties(RefreshProperties.All)]
        public int RangeCount
        {
            get
            {
                // The first range is stored on the parent, so the count is children plus one. For
                // example, three children give 4 ranges.
                return m_parent.CompoundChildren.Count + 1;
            }
            set
            {
                // Setting 3 asks the parent for 2 children, and setting 1 asks for none. The
                // refresh attribute then lets the grid show or hide MassRange2 to MassRange8 to
                // match.
                m_parent.SetCompoundChildren(value - 1);
            }
        }

        /// <summary>
        /// MassRange and MassRange1 both bind to the parent's own range and differ only in label.
        /// Their ShowIf conditions (count equal to 1, count above 1) keep exactly one of them
        /// visible.
        /// </summary>
        [Category(FS), DisplayName("Scan range")]
        [DescriptionName("Scan range Wide", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.Equal, "1")]
        public IUiRange MassRange
        {
            get
            {
                // Each read builds a fresh presenter object around the stored range. The setter
                // copies the edited value back with Set.
                return m_massFactory.CreateFrom(m_parent.MassRange);
            }
            set
            {
                m_parent.MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 1")]
        [DescriptionName("Scan range 1", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThan, "1")]
        public IUiRange MassRange1
        {
            get
            {
                return m_massFactory.CreateFrom(m_parent.MassRange);
            }
            set
            {
                m_parent.MassRange.Set(value);
            }
        }

        /// <summary>
        /// Each MassRangeN maps to Component(N-1), which is CompoundChildren[N-2]. It is shown only
        /// when RangeCount is at least N, so the child exists while the row is visible.
        /// </summary>
        [Category(FS), DisplayName("Scan range 2")]
        [DescriptionName("Scan range 2", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "2")]
        public IUiRange MassRange2
        {
            get
            {
                return m_massFactory.CreateFrom(Component(1).MassRange);
            }
            set
            {
                Component(1).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 3")]
        [DescriptionName("Scan range 3", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "3")]
        public IUiRange MassRange3
        {
            get
            {
                return m_massFactory.CreateFrom(Component(2).MassRange);
            }
            set
            {
                Component(2).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 4")]
        [DescriptionName("Scan range 4", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "4")]
        public IUiRange MassRange4
        {
            get
            {
                return m_massFactory.CreateFrom(Component(3).MassRange);
            }
            set
            {
                Component(3).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 5")]
        [DescriptionName("Scan range 5", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "5")]
        public IUiRange MassRange5
        {
            get
            {
                return m_massFactory.CreateFrom(Component(4).MassRange);
            }
            set
            {
                Component(4).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 6")]
        [DescriptionName("Scan range 6", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "6")]
        public IUiRange MassRange6
        {
            get
            {
                return m_massFactory.CreateFrom(Component(5).MassRange);
            }
            set
            {
                Component(5).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 7")]
        [DescriptionName("Scan range 7", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "7")]
        public IUiRange MassRange7
        {
            get
            {
                return m_massFactory.CreateFrom(Component(6).MassRange);
            }
            set
            {
                Component(6).MassRange.Set(value);
            }
        }

        [Category(FS), DisplayName("Scan range 8")]
        [DescriptionName("Scan range 8", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "8")]
        public IUiRange MassRange8
        {
            get
            {
                return m_massFactory.CreateFrom(Component(7).MassRange);
            }
            set
            {
                Component(7).MassRange.Set(value);
            }
        }

        [Browsable(false)]
		internal bool ShowAgcTarget
        {
            get
            {
                // Shown when the target differs from the parent's default, or always for
                // application specialists.
                return (AgcTarget != m_parent.DefaultAgcTarget) || m_parent.UserRole == UserRole.ApplicationSpecialist;
            }
        }

        [Category(FS), DisplayName("AGC target")]
        [DescriptionName("AGC target", typeof(CeresDescriptions))]
        [NumericSelection(20000, "{0:0e0}"), NumericSelection(50000, "{0:0e0}"), NumericSelection(100000, "{0:0e0}"), NumericSelection(200000, "{0:0e0}"), NumericSelection(500000, "{0:0e0}"), NumericSelection(1000000, "{0:0e0}"), NumericSelection(3000000, "{0:0e0}")]
        [ShowIf("ShowAgcTarget")]
        public int AgcTarget
        {
            get { return m_parent.AgcTarget; }
            set { m_parent.AgcTarget = value; }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum { get { return m_instrumentValues.MaxInjectTimeMaximum; } }

        /// <summary>
        /// Shown for specialists, or whenever the maximum IT is anything other than its minimum.
        /// </summary>
        [Browsable(false)]
        internal bool ShowMaxInjectTime { get{ return m_parent.UserRole == UserRole.ApplicationSpecialist || MaxInjectTime != MaxInjectTimeMinimum; } }

        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum { get{ return m_parent.MaxInjectTimeMinimum; } }

        /// <summary>
        /// NumericCheck names MaxInjectTimeMinimum and MaxInjectTimeMaximum by string, so those
        /// internal properties supply the bounds and must keep their names.
        /// </summary>
        [Category(FS), DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT", typeof(CeresDescriptions))]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTime
        {
            // Reads and writes MaxInjectTimeAutoGui on the parent rather than a plain maximum
            // inject time value.
            get { return m_parent.MaxInjectTimeAutoGui; }
            set { m_parent.MaxInjectTimeAutoGui = value; }
        }

        [Browsable(false)]
		internal bool ShowMicroscans
        {
            get
            {
                // A single microscan stays hidden from ordinary users.
                return (Microscans > 1) || (m_parent.UserRole == UserRole.ApplicationSpecialist);
            }
        }

        [Category(FS), DisplayName("Microscans")]
        [DescriptionName("Microscans", typeof(CeresDescriptions))]
        [NumericCheck("1", "10", 0)]
        [ShowIf("ShowMicroscans")]
        public int Microscans
        {
            get { return m_parent.Microscans; }
            set { m_parent.Microscans = value; }
        }

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            // Shown when the type differs from the instrument's default, or always for
            // specialists.
            get { return (m_parent.UserRole == UserRole.ApplicationSpecialist) || (SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault); }
        }

        [Category(FS), DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
        [ShowIf("ShowSpectrumDataType")]
        public SpectrumDataType SpectrumDataType
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }

        //
        // Implementation
        //

		private void CompoundChildrenModifications(Reporter reporter, int index)
		{
			// Reports scan range index+2, for example index 0 is MassRange2 backed by
			// CompoundChildren[0]. ElementAtOrDefault yields null past the end of either list, so
			// a slot missing from both lists writes nothing. For reporters that are not CFR21
			// reporters, an added range is reported against the child's own backup, and a removed
			// range writes nothing.
			CeresAction child = m_parent.CompoundChildren.ElementAtOrDefault(index) as CeresAction;
			CeresAction backup = m_parent.CompoundChildrenBackup.ElementAtOrDefault(index) as CeresAction;
			if (null == child && null == backup)
			{
				return; // No data available for either of the children.
			}
			// Index 0 gives "MassRange2" and index 6 gives "MassRange8". These match the property
			// names, so the reporter can resolve their display names on this view.
			string propertyName = String.Format(CultureInfo.InvariantCulture, "MassRange{0}", index + 2);

			// When the range exists both now and in the backup, the current child's range is
			// compared with the backup child's saved range, and no add or delete entry is written.
			if (null != child && null != backup)
			{
				reporter.AddValue(this, propertyName, child.MassRange, backup.MassRange);
				return;
			}

			// Add or remove
			if (reporter.IsCfr21Reporter)
			{
				// We need this for CFR21 output only.
				string reference = m_parent.Get(DescriptionType.DisplayName) + "." + FS + "." + reporter.GetDisplayName(this, propertyName);
				// The reference joins the parent's display name, the Full MS category and the
				// property's display name with dots. Deleted and added entries both carry it.
				IList<Cfr21Entry> cfrList = (reporter as Cfr21Reporter).CfrList;
				if (null == child)
				{
					// child was removed.
					cfrList.Add(new Cfr21Entry(Cfr21Entry.CauseDeleted, reference));
					return;
				}
				if (null == backup)
				{
					string originalValue;
					// The summary helper produces the text for the added range. The originalValue
					// out parameter is not used further.
					string content = m_parent.SummaryHelperInvariant.GetCfr21Text(child.MassRange, this.MassRange, this.GetType(), propertyName, out originalValue);
					// child was added.
					cfrList.Add(new Cfr21Entry(Cfr21Entry.CauseAdded, reference, content));
					return;
				}
			}
			else if (null != child)
			{
				// child is old or changed (CFR21 output will be produced by the child itself).
				reporter.AddValue(this, propertyName, child.MassRange, child.MassRangeBackup);
			}
		}

        /// <summary>
        /// Each AddValue call compares a current setting with its backup, in the same group order
        /// the grid uses for its categories.
        /// </summary>
        public override void Inform(Reporter reporter)
        {
			// Find confirmation and possibly discovery
			Fs_Confirmation conf = null;
			Fs_Discovery disco = null;
			// The loop stops at the first child that is either type. A child of neither type
			// resets both variables, so after the loop at most one of conf and disco is non-null,
			// and at most one MS² group is reported.
			foreach (IAction child in m_parent.Children)
			{
				conf = child as Fs_Confirmation;
				if (conf != null)
				{
					break;
				}
				disco = child as Fs_Discovery;
				if (disco != null)
				{
					break;
				}
			}
            Fs_ConfirmationView confView = null;
            if (conf != null)
            {
                // The views come from each child's PropertyContent. If that is not the expected
                // view type, the whole group is skipped even though the action exists.
                confView = conf.PropertyContent as Fs_ConfirmationView;
            }
            Fs_DiscoveryView discoView = null;
            if (disco != null)
            {
                discoView = disco.PropertyContent as Fs_DiscoveryView;
            }

            // General
            reporter.StackNewGroups(GEN);
            // Polarity is reported with its explicit backup value.
            reporter.AddValue(this, "Polarity", m_parent.PolaritySwitching, m_parent.PolaritySwitchingBackup);
            // The dd-MS² choice is cast to decimal for both current and backup.
            reporter.AddValue(this, "MsMsConfirmation", (decimal)m_parent.MsMsConfirmation, (decimal)m_parent.MsMsConfirmationBackup);
            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);

            // Full MS
            reporter.PopStackNewGroups(FS);
            reporter.AddValue("Resolution", PrometheusElements.Resolution);
            if (reporter.SupportsCfr21)
            {
				// Current and backup counts are both children plus one. For example, two children
				// now and none in the backup report 3 against 1.
				reporter.AddValue(this, "RangeCount", (decimal)(m_parent.CompoundChildren.Count + 1), (decimal)(m_parent.CompoundChildrenBackup.Count + 1));
				// The key follows whichever of MassRange and MassRange1 the grid is showing for
				// the current count.
				reporter.AddValue((RangeCount <= 1) ? "MassRange" : "MassRange1", PrometheusElements.MassRange);
				// Seven slots cover ranges 2 to 8, matching the upper limit of 8 on "# Scan
				// ranges".
				for (int index = 0; index < 7; index++)
				{
					CompoundChildrenModifications(reporter, index);
				}
            }
            else
            {
                reporter.AddValue(this, "RangeCount", (decimal)(m_parent.CompoundChildren.Count + 1), (decimal)(m_parent.CompoundChildrenBackup.Count + 1));
                reporter.AddValue((RangeCount <= 1) ? "MassRange" : "MassRange1", PrometheusElements.MassRange);
                for (int index = 0; index < 7; index++)
                {
					CompoundChildrenModifications(reporter, index);
                }
            }
            reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
            // Passes the same minimum and maximum that the Maximum IT NumericCheck uses.
            reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);
            reporter.AddValue("Microscans", PrometheusElements.Microscans);
            reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);

            // MS/MS Confirmation
            if (confView != null)
            {
                // Confirmation values are read from the confirmation action and its view, under
                // the MS2CONF group.
                reporter.PopStackNewGroups(MS2CONF);
                reporter.AddValue(conf, "ResolutionConfirmation", PrometheusElements.Resolution);
                // The isolation window is reported as the End of the current and backup isolation
                // ranges, bounded by the view's window limits.
                reporter.AddValue(confView, "IsolationWindowConfirmation", conf.IsolationRange.End, conf.IsolationRangeBackup.End, confView.IsolationWindowMinimum, confView.IsolationWindowMaximum);
                reporter.AddValue(conf, "IsolationOffsetConfirmation", PrometheusElements.IsolationOffset, confView.IsolationOffsetMinimum, confView.IsolationOffsetMaximum);
                reporter.AddValue(conf, "HcdEnergyConfirmation", PrometheusElements.HcdEnergy);
                reporter.AddValue(conf, "DdFirstMassConfirmation", PrometheusElements.DdFirstMass);
                // The default charge state is bounded below by 1 and above by the view's maximum.
                reporter.AddValue(conf, "DefaultChargeStateConfirmation", PrometheusElements.DefaultChargeState, 1, confView.DefaultChargeStateMaximum);
                reporter.AddValue(conf, "AgcTargetConfirmation", PrometheusElements.AgcTarget);
                reporter.AddValue(conf, "MaxInjectTimeConfirmation", PrometheusElements.MaxInjectTime, confView.MaxInjectTimeMinimum, confView.MaxInjectTimeMaximum);
                reporter.AddValue(conf, "Loop_CountConfirmation", PrometheusElements.LoopCount);
                reporter.AddValue(confView, "MinimumAgcTargetConfirmation", (decimal)conf.MinimumAgcTarget, (decimal)conf.MinimumAgcTargetBackup);
                // The intensity threshold is written only for reporters without CFR21 support.
                if (!reporter.SupportsCfr21)
                {
                    reporter.AddValue(conf, "IntensityThresholdConfirmation", PrometheusElements.IntensityThreshold);
                }
                reporter.AddValue(conf, "LcHoldoffConfirmation", PrometheusElements.LcHoldoff);
                reporter.AddValue(conf, "DynamicExclusionConfirmation", PrometheusElements.DynamicExclusion, confView.DynamicExclusionMinimum, confView.DynamicExclusionMaximum);
                reporter.AddValue(conf, "SpectrumDataTypeConfirmation", PrometheusElements.SpectrumDataType);
            }

            // MS/MS Discovery
            if (discoView != null)
            {
                // The discovery group has the same layout as confirmation, plus the charge
                // exclusion and isotope entries.
                reporter.PopStackNewGroups(MS2DISCO);
                reporter.AddValue(disco, "ResolutionDiscovery", PrometheusElements.Resolution);
                reporter.AddValue(discoView, "IsolationWindowDiscovery", disco.IsolationRange.End, disco.IsolationRangeBackup.End, discoView.IsolationWindowMinimum, discoView.IsolationWindowMaximum);
                reporter.AddValue(disco, "IsolationOffsetDiscovery", PrometheusElements.IsolationOffset, discoView.IsolationOffsetMinimum, discoView.IsolationOffsetMaximum);
                reporter.AddValue(disco, "HcdEnergyDiscovery", PrometheusElements.HcdEnergy);
                reporter.AddValue(disco, "DdFirstMassDiscovery", PrometheusElements.DdFirstMass);
                reporter.AddValue(disco, "DefaultChargeStateDiscovery", PrometheusElements.DefaultChargeState, 1, discoView.DefaultChargeStateMaximum);
                reporter.AddValue(disco, "AgcTargetDiscovery", PrometheusElements.AgcTarget);
                reporter.AddValue(disco, "MaxInjectTimeDiscovery", PrometheusElements.MaxInjectTime, discoView.MaxInjectTimeMinimum, discoView.MaxInjectTimeMaximum);
                reporter.AddValue(disco, "Loop_CountDiscovery", PrometheusElements.LoopCount);
                reporter.AddValue(discoView, "MinimumAgcTargetDiscovery", (decimal)disco.MinimumAgcTarget, (decimal)disco.MinimumAgcTargetBackup);
                if (!reporter.SupportsCfr21)
                {
                    reporter.AddValue(disco, "IntensityThresholdDiscovery", PrometheusElements.IntensityThreshold);
                }
                reporter.AddValue(disco, "LcHoldoffDiscovery", PrometheusElements.LcHoldoff);
                reporter.AddValue(disco, "DynamicExclusionDiscovery", PrometheusElements.DynamicExclusion, discoView.DynamicExclusionMinimum, discoView.DynamicExclusionMaximum);
                // The current and backup masks are converted with the invariant culture. The
                // view's mask is converted with the reporter's culture. All three strings go to
                // the same AddValue call.
                string chargeExclusionMask = m_chargeStateConverter.ConvertToString(null, CultureInfo.InvariantCulture, disco.ChargeExclusionMask);
                string chargeExclusionMaskBackup = m_chargeStateConverter.ConvertToString(null, CultureInfo.InvariantCulture, disco.ChargeExclusionMaskBackup);
                string chargeExclusionMaskDiscovery = m_chargeStateConverter.ConvertToString(null, reporter.Culture, discoView.ChargeExclusionMaskDiscovery);
                reporter.AddValue(discoView, "ChargeExclusionMaskDiscovery", chargeExclusionMaskDiscovery, null, chargeExclusionMask, chargeExclusionMaskBackup);
                reporter.AddValue(disco, "ExcludeIsotopesDiscovery", PrometheusElements.ExcludeIsotopes);
                reporter.AddValue(disco, "SpectrumDataTypeDiscovery", PrometheusElements.SpectrumDataType);
            }
        }

        [Browsable(false)]
        public override PrometheusAction Node
        {
            // Exposes the parent action as the node this view edits.
            get { return m_parent; }
        }
    }
}
