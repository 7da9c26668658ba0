/*
 * Presents the dd-MS² discovery settings of an Fs_Discovery node as property-grid rows, and most
 * properties read and write straight through to that parent. Row limits come from the cached
 * instrument values or from the parent, and NumericCheck and ShowIf refer to these limit and
 * visibility properties by their names as strings. Most ShowIf properties hide a row from
 * non-engineers while the value is at its default. The constructor must build the apex-trigger
 * range presenter before that row is read. Recheck clamps the stored isolation values when the
 * parent sits under an Fs_Fullscan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Ceres.Editors;

namespace Brimerel.MethodEditor.Ceres.FS
{
    class Fs_DiscoveryView : PrometheusActionView
    {
        /// <summary>
        /// The node behind every row; it also supplies the user role, the toolbox and the
        /// instrument values.
        /// </summary>
        private Fs_Discovery m_parent;

        /// <summary>
        /// Converts the parent's LcHoldoff into the IUiRange shown as the apex trigger; its bounds
        /// are the instrument values read once in the constructor.
        /// </summary>
        private IUiRange m_lcHoldoffTimeFactory;
        /// <summary>
        /// Cached from the parent at construction; every instrument-derived minimum, maximum and
        /// default below reads from here.
        /// </summary>
        private InstrumentValues m_instrumentValues;
        /// <summary>
        /// m_instrumentValues is assigned first because the presenter built below takes its bounds,
        /// fraction range and epsilon from it.
        /// </summary>
        internal Fs_DiscoveryView(Fs_Discovery parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;
            // The dash text is substituted by the LC holdoff minimum, and this one list is passed
            // in two argument positions of the presenter.
            List<IValueReplacement> substitutes = new List<IValueReplacement>(new IValueReplacement[]{new ValueReplacement("―", m_instrumentValues.LcHoldoffRangeMinimum)});
            // The unit list has seconds as its base, with the other units scaled to it; for
            // example, 500 ms corresponds to 0.5 s and 2 min to 120 s.
            m_lcHoldoffTimeFactory = new AutoValuePresenter(m_instrumentValues.LcHoldoffRangeMinimum, m_instrumentValues.LcHoldoffRangeMaximum, m_instrumentValues.LcHoldoffRangeFractionsRange, Decimal.Zero, m_instrumentValues.LcHoldoffRangeEpsilon, false, m_parent.Toolbox.CreateUnitList("s;ms=0.001;min=60;h=3600"), substitutes, substitutes, null, null);
             // These three range names (dash, empty text and "0") each stand for a zero-to-zero
             // range and are matched case-insensitively in the current culture.
             m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("―", StringComparison.CurrentCultureIgnoreCase, Decimal.Zero, Decimal.Zero, false));
             m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("", StringComparison.CurrentCultureIgnoreCase, Decimal.Zero, Decimal.Zero, false));
             m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("0", StringComparison.CurrentCultureIgnoreCase, Decimal.Zero, Decimal.Zero, false));
        }

        #region interface to FullscanView
        /// <summary>
        /// Does nothing unless the parent's own parent is an Fs_Fullscan. Otherwise it forces the
        /// stored isolation window and offset back into the ranges the grid offers.
        /// </summary>
        internal void Recheck()
        {
            if (m_parent.Parent is Fs_Fullscan)
            {
                // Raises the value to the minimum first, then caps it at the maximum. With a
                // minimum of 1 and a maximum of 4, an End of 6 becomes 4 and an End of 0.5 becomes
                // 1. If the minimum ever exceeded the maximum, the maximum would win.
                m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
                // The order is the reverse of the line above: cap first, then raise. The offset
                // range is symmetric, so with a maximum of 2, a value of -3 becomes -2.
                m_parent.IsolationOffset = Math.Max (Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
            }
        }
        #endregion


        #region general category
        #region in-source CID
        /// <summary>
        /// A null energy reads as 0 through SourceEnergy, so for non-engineers this row stays
        /// hidden until a positive energy is stored.
        /// </summary>
        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                return SourceEnergy > 0m || m_parent.UserRole == UserRole.Engineer;
            }
        }

        [Category("General")]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID", typeof(CeresDescriptions))]
        [NumericCheck("0", "100", 1, Units = "eV", MinimumSubstitutes = "―;")]
        [ShowIf("ShowSourceEnergy")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        public decimal? SourceEnergy
        {
            get
            {
                // A null stored energy is displayed as 0, but the setter passes the nullable value
                // through, so null can still be stored.
                return (m_parent.SourceEnergy ?? 0m);
            }
            set
            {
                m_parent.SourceEnergy = value;
            }
        }
        #endregion
    	#endregion general category

        #region dd-MS² Discovery category
        #region resolution
        /// <summary>
        /// These are the only offered choices, shown with thousands separators, for example 17,500.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution", typeof(CeresDescriptions))]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        public decimal ResolutionDiscovery
        {
            get
            {
                return m_parent.Resolution;
            }
            set
            {
                // The explicit decimal-to-int cast truncates toward zero, so 17500.9 is stored as
                // 17500. A value outside the int range throws OverflowException.
                m_parent.Resolution = (int) value;
            }
        }
        #endregion

        #region isolation window
        /// <summary>
        /// This and IsolationWindowMaximum are named by NumericCheck below and are also used by
        /// Recheck to clamp the stored End.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationWindowMinimum
        {
            get
            {
                return m_instrumentValues.IsolationRangeMinimumSpan;
            }
        }
        [Browsable(false)]
        public decimal IsolationWindowMaximum
        {
            get
            {
                return m_instrumentValues.IsolationRangeSwitchingSpan;
            }
        }

        /// <summary>
        /// Repaint makes the grid redraw the other rows after a change to this one.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Isolation window")]
        [DescriptionName("Isolation window", typeof(CeresDescriptions))]
        [NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public decimal IsolationWindowDiscovery
        {
            get
            {
                // The window width is kept in the End of the parent's IsolationRange.
                return m_parent.IsolationRange.End;
            }
            set
            {
                m_parent.IsolationRange.End = value;
            }
        }

        /// <summary>
        /// This is the negative of the instrument maximum, so the offset range is symmetric; for
        /// example, a maximum of 2 gives a range from -2 to 2.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationOffsetMinimum
        {
            get
            {
                return -m_instrumentValues.IsolationOffsetMaximum;
            }
        }
        [Browsable(false)]
        public decimal IsolationOffsetMaximum
        {
            get
            {
                return m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        /// <summary>
        /// Although private, this is located by name through the ShowIf attribute. The row is
        /// visible when the offset is non-zero or the user is an engineer.
        /// </summary>
        [Browsable(false)]
        private bool ShowIsolationOffset
        {
            get
            {
                return IsolationOffsetDiscovery != 0m || m_parent.UserRole == UserRole.Engineer;
            }
        }

        /// <summary>
        /// Entering the dash or empty text stores 0.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Isolation offset")]
        [DescriptionName("Isolation offset", typeof(CeresDescriptions))]
        [NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z", Substitutes = "―=0;=0")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [ShowIf("ShowIsolationOffset")]
        public decimal IsolationOffsetDiscovery
        {
            get
            {
                return m_parent.IsolationOffset;
            }
            set
            {
                m_parent.IsolationOffset = value;
            }
        }
        #endregion

        #region (n)ce
        [Browsable(false)]
        internal decimal DefaultValueHcd
        {
            get
            {
                // The default NCE is the indirect default for the HCD collision energy row; changing
                // it changes the default offered for new entries.
                return Fs_Discovery.DefaultNce;
            }
        }

        /// <summary>
        /// DefaultValueFor refers to DefaultValueHcd by name to get the default for new decimal
        /// entries.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(Decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(Brimerel.MethodEditor.Generic.Editors.CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Editor(typeof(Brimerel.MethodEditor.Ceres.Editors.CollisionEnergyConverter), typeof(System.ComponentModel.TypeConverter))]
        public CollisionEnergies HcdEnergyDiscovery
        {
            get
            {
                return m_parent.HcdEnergies;
            }
            set
            {
                m_parent.HcdEnergies = value;
            }
        }
        #endregion

        #region DdFirstMass
        [Browsable(false)]
        public decimal DdFirstMassMinimum
        {
            get
            {
                return m_instrumentValues.DdFirstMassMinimum;
            }
        }
        /// <summary>
        /// The upper limit comes from the Ceres-specific instrument value, while the lower limit
        /// comes from the generic one.
        /// </summary>
        [Browsable(false)]
        public decimal DdFirstMassMaximum
        {
            get
            {
                return m_instrumentValues.CeresDdFirstMassMaximum;
            }
        }

        /// <summary>
        /// The dash, empty text and "dynamic first mass" all store 0, so 0 here means dynamic first
        /// mass.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Fixed first mass")]
        [DescriptionName("Fixed first mass", typeof(CeresDescriptions))]
        [NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        public decimal DdFirstMassDiscovery
        {
            get
            {
                return m_parent.DdFirstMass;
            }
            set
            {
                m_parent.DdFirstMass = value;
            }
        }
        #endregion

        #region default charge state
        [Browsable(false)]
        public decimal DefaultChargeStateMaximum
        {
            get
            {
                return m_instrumentValues.DefaultChargeStateMaximum;
            }
        }
        /// <summary>
        /// A charge state of 1, which is also the lower bound of the range, hides the row from
        /// non-engineers.
        /// </summary>
        [Browsable(false)]
        private bool ShowDefaultChargeState
        {
            get
            {
                return (DefaultChargeStateDiscovery != 1) || (m_parent.UserRole == UserRole.Engineer);
            }
        }

        /// <summary>
        /// The range starts at 1 with no decimals and is capped by the instrument's
        /// DefaultChargeStateMaximum.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Default charge state")]
        [DescriptionName("Default charge state", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [NumericCheck("1", "DefaultChargeStateMaximum", 0)]
        [ShowIf("ShowDefaultChargeState")]
        public int DefaultChargeStateDiscovery
        {
            get
            {
                return m_parent.DefaultChargeState;
            }
            set
            {
                m_parent.DefaultChargeState = value;
            }
        }
        #endregion

        #region agc target
        /// <summary>
        /// The row is visible when the target differs from the parent's default or the user is an
        /// engineer.
        /// </summary>
        [Browsable(false)]
        private bool ShowAgcTarget
        {
            get
            {
                return (AgcTargetDiscovery != m_parent.DefaultAgcTarget || m_parent.UserRole == UserRole.Engineer);
            }
        }
        /// <summary>
        /// The "0e0" format displays 20000 as "2e4". Repaint matters because the minimum AGC target
        /// row takes its maximum from this value.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target", typeof(CeresDescriptions))]
        [NumericSelection(20000, "{0:0e0}")]
        [NumericSelection(50000, "{0:0e0}")]
        [NumericSelection(100000, "{0:0e0}")]
        [NumericSelection(200000, "{0:0e0}")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ShowIf("ShowAgcTarget")]
        public int AgcTargetDiscovery
        {
            get
            {
                return m_parent.AgcTarget;
            }
            set
            {
                // The old minimum is captured before the target is written, so the minimum is
                // compared with the value it had before this edit.
                var oldValue = m_parent.MinimumAgcTarget;
                m_parent.AgcTarget = value;
                // This keeps MinimumAgcTarget at or below the new target. With a minimum of 50000,
                // setting the target to 20000 lowers the minimum to 20000, while setting it to
                // 200000 leaves the minimum at 50000.
                m_parent.MinimumAgcTarget = Math.Min(value, oldValue);
            }
        }
        #endregion

        #region max inject time
        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            get
            {
                return m_instrumentValues.MaxInjectTimeMaximum;
            }
        }
        [Browsable(false)]
        internal bool ShowMaxInjectTime
        {
            get
            {
                // Non-engineers see the row only when the value differs from the parent's minimum.
                return (m_parent.UserRole == UserRole.Engineer || MaxInjectTimeDiscovery != MaxInjectTimeMinimum);
            }
        }
        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum
        {
            get
            {
                return m_parent.MaxInjectTimeMinimum;
            }
        }
        /// <summary>
        /// Milliseconds are the base unit and 1 s equals 1000 ms; the minimum value is paired with
        /// the text "auto".
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT", typeof(CeresDescriptions))]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTimeDiscovery
        {
            get
            {
                // IntensityThresholdDiscovery also reads this value as the divisor of its
                // computation.
                return m_parent.MaxInjectTimeAutoGui;
            }
            set
            {
                m_parent.MaxInjectTimeAutoGui = value;
            }
        }
        #endregion

        #region loop count
        /// <summary>
        /// The row is engineer-only, whatever its value.
        /// </summary>
        [Browsable(false)]
        public bool ShowLoop_Count
        {
            get
            {
                return m_parent.UserRole == UserRole.Engineer;
            }
        }
        /// <summary>
        /// Whole numbers from 1 to 3 are accepted.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Loop count")]
        [DescriptionName("Loop count", typeof(CeresDescriptions))]
        [NumericCheck("1", "3", 0)]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ShowIf("ShowLoop_Count")]
        public int Loop_CountDiscovery
        {
            get
            {
                return m_parent.Loop_Count;
            }
            set
            {
                m_parent.Loop_Count = value;
            }
        }
        #endregion loop count
        
        #region minimum agc target
        [Browsable(false)]
        public int MinimumAgcTargetMinimum
        {
            get
            {
                return m_instrumentValues.MinimumAgcTargetMinimum;
            }
        }

        /// <summary>
        /// The maximum follows the current AGC target, which is why the AGC target row requests a
        /// repaint.
        /// </summary>
        [Browsable(false)]
        public int MinimumAgcTargetMaximum
        {
            get
            {
                return m_parent.AgcTarget;
            }
        }

        [Browsable(false)]
        public bool ShowMinimumAgcTarget
        {
            get
            {
                return (MinimumAgcTargetDiscovery != m_parent.DefaultMinimumAgcTarget || m_parent.UserRole == UserRole.Engineer);
            }
        }

        /// <summary>
        /// The bound properties are named as strings. The value is shown with two decimals in
        /// exponent format, and entering the dash or empty text stores 0.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Minimum AGC target")]
        [DescriptionName("Minimum AGC target")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [NumericCheck("MinimumAgcTargetMinimum", "MinimumAgcTargetMaximum", 2, Format = "e+", Substitutes = "―=0;=0")]
        [ShowIf("ShowMinimumAgcTarget")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int MinimumAgcTargetDiscovery
        {
            get
            {
                return m_parent.MinimumAgcTarget;
            }
            set
            {
                m_parent.MinimumAgcTarget = value;
            }
        }
        #endregion

        #region intensity threshold
        [Browsable(false)]
        public bool ShowIntensityThreshold
        {
            get
            {
                return m_parent.UserRole == UserRole.Engineer;
            }
        }

        /// <summary>
        /// Decimal.MaxValue effectively removes the upper bound.
        /// </summary>
        [Browsable(false)]
        public decimal IntensityThresholdMaximum
        {
            get
            {
                return Decimal.MaxValue;
            }
        }

        /// <summary>
        /// This row is derived and read-only. Its lower bound of -1 is paired with the text "auto",
        /// which matches the -1 the getter returns.
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Intensity threshold")]
        [DescriptionName("Intensity threshold", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [NumericCheck("-1", "IntensityThresholdMaximum", 1, Format = "e+", MinimumSubstitutes = "auto")]
        [ShowIf("ShowIntensityThreshold")]
        [ReadOnly(true)]
        public decimal IntensityThresholdDiscovery
        {
            // This converts the underfill percentage of the AGC target into a rate per second,
            // using the maximum injection time in milliseconds.
            get
            {
                decimal underfillRatio = m_parent.UnderfillRatio;
                decimal agcTarget = AgcTargetDiscovery;
                decimal maxInjectTime = MaxInjectTimeDiscovery;
                // A zero or negative ratio, or a zero or negative injection time, skips the
                // formula, which also avoids dividing by zero.
                if ((underfillRatio <= 0) || (maxInjectTime <= 0))
                {
                    // A ratio of exactly 0 gives 0. Any other case reaching here, such as a
                    // positive ratio with a zero injection time, gives -1.
                    return (underfillRatio == 0) ? 0 : -1;
                }
                else
                {
                    // With a 1% underfill, an AGC target of 100000 and a 50 ms maximum IT, the
                    // result is 1/100 × 100000 / 50 × 1000 = 20000.
                    return (underfillRatio / 100m * agcTarget / maxInjectTime * 1000m);
                }
            }
        }

        #endregion

        #region apex trigger
        [Browsable(false)]
        public bool ShowApexTrigger
        {
            get
            {
                // This calls the LcHoldoffDiscovery getter twice. The row is hidden for
                // non-engineers only when both bounds equal the instrument's LC holdoff minimum.
                return LcHoldoffDiscovery.Low != m_instrumentValues.LcHoldoffRangeMinimum || LcHoldoffDiscovery.High != m_instrumentValues.LcHoldoffRangeMinimum || m_parent.UserRole == UserRole.Engineer;
            }
        }
        [Category("dd-MS² Discovery")]
        [DisplayName("Apex trigger")]
        [DescriptionName("Apex trigger", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [ShowIf("ShowApexTrigger")]
        public IUiRange LcHoldoffDiscovery
        {
            get
            {
                // The parent's LcHoldoff is wrapped through the presenter built in the
                // constructor, so the displayed bounds, units and substitutes come from there.
                return m_lcHoldoffTimeFactory.CreateFrom(m_parent.LcHoldoff);
            }
            set
            {
                // The edited range is copied into the parent's existing LcHoldoff object through
                // Set; the reference itself is not replaced.
                m_parent.LcHoldoff.Set(value);
            }
        }
        #endregion apex trigger

        #region dynamic exclusion
        [Browsable(false)]
        public decimal DynamicExclusionMaximum
        {
            get
            {
                return m_instrumentValues.DynamicExclusionMaximum;
            }
        }
        /// <summary>
        /// The minimum comes from the parent, while the maximum and the increment come from the
        /// instrument values.
        /// </summary>
        [Browsable(false)]
        public decimal DynamicExclusionMinimum
        {
            get
            {
                return m_parent.DynamicExclusionMinimum;
            }
        }
        [Browsable(false)]
        public decimal DynamicExclusionMinimumIncrement
        {
            get
            {
                return m_instrumentValues.DynamicExclusionEpsilon;
            }
        }
        [Browsable(false)]
        public bool ShowDynamicExclusion
        {
            get
            {
                return (DynamicExclusionDiscovery != DynamicExclusionMinimum || m_parent.UserRole == UserRole.Engineer);
            }
        }

        /// <summary>
        /// Values are in seconds, entering the dash or empty text stores 0, and the minimum is
        /// paired with the text "auto".
        /// </summary>
        [Category("dd-MS² Discovery")]
        [DisplayName("Dynamic exclusion")]
        [DescriptionName("Dynamic exclusion", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [NumericCheck("DynamicExclusionMinimum", "DynamicExclusionMaximum", 1, "1", "DynamicExclusionMinimumIncrement", Units = "s", MinimumSubstitutes = "auto", Substitutes = "―=0;=0")]
        [ShowIf("ShowDynamicExclusion")]
        public decimal DynamicExclusionDiscovery
        {
            get
            {
                return m_parent.DynamicExclusionGui;
            }
            set
            {
                m_parent.DynamicExclusionGui = value;
            }
        }
        #endregion

		#region Charge exclusion
        [Browsable(false)]
        public bool ShowChargeExclusionMask
        {
            get
            {
                // The row is visible when the mask differs from the instrument default or the user
                // is an engineer.
                return ChargeExclusionMaskDiscovery != m_instrumentValues.ChargeExclusionMaskDefault || m_parent.UserRole == UserRole.Engineer;
            }
        }
        [Category("dd-MS² Discovery")]
        [DisplayName("Charge exclusion")]
        [DescriptionName("Charge exclusion", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [NumericSelection("0", "―")]
        [NumericSelection("67108860", ">= 2")]
        [ShowIf("ShowChargeExclusionMask")]
        public int ChargeExclusionMaskDiscovery
        {
            get{ return m_parent.ChargeExclusionMask; }
            set{ m_parent.ChargeExclusionMask = value; }
        }
		#endregion

		#region Exclude isotopes
        [Browsable(false)]
        public bool ShowExcludeIsotopes
        {
            get
            {
                // The comparison uses the static Fs_Discovery default, not an instrument value.
                return ExcludeIsotopesDiscovery != Fs_Discovery.DefaultExcludeIsotopes || m_parent.UserRole == UserRole.Engineer;
            }
        }
        [Category("dd-MS² Discovery")]
        [DisplayName("Exclude isotopes")]
        [DescriptionName("Exclude isotopes", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [NumericSelection("0", "―")]
        [NumericSelection("1", "on")]
        [ShowIf("ShowExcludeIsotopes")]
        public int ExcludeIsotopesDiscovery
        {
            get{ return m_parent.ExcludeIsotopes; }
            set{ m_parent.ExcludeIsotopes = value; }
        }
		#endregion
	
		#region Spectrum data type
        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // The row is visible for engineers, or whenever the type differs from the
                // instrument default.
                return m_parent.UserRole == UserRole.Engineer || (SpectrumDataTypeDiscovery != m_instrumentValues.SpectrumDataTypeDefault);
            }
        }

        [Category("dd-MS² Discovery")]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
        [ShowIf("ShowSpectrumDataType")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataTypeDiscovery
        {
            get{ return m_parent.SpectrumDataType; }
            set{ m_parent.SpectrumDataType = value; }
        }
    	#endregion
        #endregion dd-MS² Discovery

        public override void Inform(Generic.Reporter.Reporter reporter)
        {
            throw new NotImplementedException("This class should not have the need to implement this functionality.");
        }
        
        /// <summary>
        /// Exposes the parent Fs_Discovery as this view's node, and Browsable(false) keeps it out
        /// of the grid.
        /// </summary>
        [Browsable(false)]
        public override PrometheusAction Node
        {
            get
            {
                return m_parent;
            }
        }
    }
}
