/*
 * Presents a Sim_Fullscan action as rows in a property grid, grouped under General, SIM and dd-MS²
 * Confirmation. Almost every visible property reads and writes straight through to the parent
 * action. Attributes set each row's allowed values and limits; the Show* predicates hide rows that
 * hold their usual value unless the user role is Developer. The instrument limits come from the
 * InstrumentValues taken from the parent at construction. Recheck pulls the isolation settings
 * back inside those limits, and Inform writes the settings to a reporter, adding the first
 * Sim_MsMs child's settings when that child has a Sim_MsMsView.
 */
namespace Brimerel.MethodEditor.Ceres.Sim
{
    using System;
    using System.ComponentModel;

    using global::Brimerel.MethodEditor.Ceres.Editors;
    using global::Brimerel.MethodEditor.Generic;
    using global::Brimerel.MethodEditor.Link.PropertyGrids;

    using IndexAttribute = global::Brimerel.MethodEditor.Link.PropertyGrids.IndexAttribute;

    /// <summary>
    /// The three category constants are joined with ';', which gives "General;SIM;dd-MS²
    /// Confirmation".
    /// </summary>
    [CategorySort(GEN + ";" + TSIM + ";" + MS2CONF)]
    internal class Sim_FullscanView : PrometheusActionView
    {
        #region Locals

        internal const string GEN = "General";
        internal const string TSIM = "SIM";
        internal const string MS2CONF = "dd-MS² Confirmation";

        private Sim_Fullscan m_parent;
        /// <summary>
        /// Copied once from the parent in the constructor, so a later reassignment of the parent's
        /// InstrumentValues is not seen here.
        /// </summary>
        private InstrumentValues m_instrumentValues;

        private ChargeSetConverter m_chargeStateConverter = new ChargeSetConverter();

        #endregion

        /// <summary>
        /// The parent must not be null, because the constructor reads its InstrumentValues right
        /// away.
        /// </summary>
        internal Sim_FullscanView(Sim_Fullscan parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;
        }

        internal void Recheck()
        {
            if (m_parent != null)
            {
                // Only the window End is clamped; Start is left as it is. Example with a minimum
                // of 0.4 and a maximum of 4: an End of 6 becomes Max(6, 0.4) = 6, then Min(6, 4) =
                // 4. The minimum is applied before the maximum, so if the minimum were ever above
                // the maximum, the maximum would win.
                m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
                // The bounds are applied in the opposite order from the line above, so here the
                // minimum wins if the limits cross. With a limit of 5, an offset of -8 becomes
                // Min(-8, 5) = -8, then Max(-8, -5) = -5.
                m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
            }
        }

        [Category(GEN)]
        [DisplayName("dd-MS²")]
        [DescriptionName("dd-MS²", typeof(CeresDescriptions))]
        [NumericSelectionAttribute(0, "―")]
        [NumericSelectionAttribute(1, "Confirmation")]
        [RefreshProperties(RefreshProperties.All)]
        public int MsMsConfirmation
        {
            get {
                return this.m_parent.MsMsConfirmation;
            }
            set {
                this.m_parent.MsMsConfirmation = value;
            }
        }

        #region SIM ------------------------------------
        
        [Browsable(false)]
        internal bool ShowSourceEnergy {
            get {
                var sourceEnergy = this.SourceEnergy;
                // The SourceEnergy getter turns null into zero, so a null energy hides the row for
                // users who are not developers, just as a zero does.
                return (sourceEnergy.HasValue && sourceEnergy > decimal.Zero) || this.m_parent.UserRole == UserRole.Developer;
            }
        }

        [Category(GEN)]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID", typeof(CeresDescriptions))]
        [NumericCheck("0", "100", 1, Units = "eV", MinimumSubstitutes = "―;")]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy {
            get {
                // The grid never sees null, but the setter passes null through to the parent
                // unchanged.
                return this.m_parent.SourceEnergy ?? decimal.Zero;
            }
            set {
                this.m_parent.SourceEnergy = value;
            }
        }

        [Category(TSIM)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution", typeof(CeresDescriptions))]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        public decimal Resolution {
            get {
                return m_parent.Resolution;
            }
            set {
                // The cast drops any fraction; the offered selections are all whole numbers.
                m_parent.Resolution = (int)value;
            }
        }

        [Browsable(false)]
        public decimal IsolationWindowMinimum {
            get {
                // Both window bounds are named by the NumericCheck on IsolationWindow and are also
                // used by Recheck and Inform.
                return this.m_instrumentValues.IsolationRangeMinimumSpan;
            }
        }

        [Browsable(false)]
        public decimal IsolationWindowMaximum {
            get {
                return this.m_instrumentValues.IsolationRangeSwitchingSpan;
            }
        }

        [Category(TSIM)]
        [DisplayName("Isolation window")]
        [DescriptionName("Isolation window", typeof(CeresDescriptions))]
        [NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
        public decimal IsolationWindow {
            get {
                return m_parent.IsolationRange.End;
            }
            set {
                m_parent.IsolationRange.End = value;
            }
        }

        [Browsable(false)]
        public decimal IsolationOffsetMinimum {
            get {
                // The offset range is symmetric around zero: if the instrument maximum is 5, the
                // allowed range is -5 to 5.
                return -this.m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        [Browsable(false)]
        public decimal IsolationOffsetMaximum {
            get {
                return this.m_instrumentValues.IsolationOffsetMaximum;
            }
        }

        [Browsable(false)]
        private bool ShowIsolationOffset {
            get {
                // The row is hidden while the offset is zero, unless the user is a developer.
                return this.IsolationOffset != decimal.Zero || this.m_parent.UserRole == UserRole.Developer;
            }
        }

        [Category(TSIM)]
        [DisplayName("Isolation offset")]
        [DescriptionName("Isolation offset", typeof(CeresDescriptions))]
        [NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z", Substitutes = "―=0;=0")]
        [ShowIf("ShowIsolationOffset")]
        public decimal IsolationOffset {
            get {
                return this.m_parent.IsolationOffset;
            }
            set {
                this.m_parent.IsolationOffset = value;
            }
        }

        [Category(TSIM)]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target", typeof(CeresDescriptions))]
        [NumericSelection(20000, "{0:0e0}")]
        [NumericSelection(50000, "{0:0e0}")]
        [NumericSelection(100000, "{0:0e0}")]
        [NumericSelection(200000, "{0:0e0}")]
        [ShowIf("ShowAgcTarget")]
        public int AgcTarget
        {
            get {
                return m_parent.AgcTarget;
            }
            set {
                m_parent.AgcTarget = value;
            }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum {
            get {
                return this.m_instrumentValues.MaxInjectTimeMaximum;
            }
        }

        [Browsable(false)]
        internal bool ShowMaxInjectTime {
            get {
                // The row is hidden while the value equals the minimum, which the NumericCheck on
                // MaxInjectTime lists as the "auto" substitute.
                return this.m_parent.UserRole == UserRole.Developer || this.MaxInjectTime != this.MaxInjectTimeMinimum;
            }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum {
            get {
                return m_parent.MaxInjectTimeMinimum;
            }
        }

        [Category(TSIM)]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT", typeof(CeresDescriptions))]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTime {
            get {
                // This reads the parent's MaxInjectTimeAutoGui, not a plain MaxInjectTime
                // property.
                return this.m_parent.MaxInjectTimeAutoGui;
            }
            set {
                this.m_parent.MaxInjectTimeAutoGui = value;
            }
        }

        [Browsable(false)]
        internal bool ShowLoopCount
        {
            get
            {
                // The loop count is limited to 1–3 by NumericCheck, so the row shows for 2 or 3,
                // or for developers.
                return this.Loop_Count > 1 || this.m_parent.UserRole == UserRole.Developer;
            }
        }

        [Category(TSIM)]
        [DisplayName("Loop count")]
        [DescriptionName("Loop count", typeof(CeresDescriptions))]
        [NumericCheck("1", "3", 0)]
        [ShowIf("ShowLoopCount")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int Loop_Count {
            get {
                return m_parent.Loop_Count;
            }
            set {
                m_parent.Loop_Count = value;
            }
        }

        [Browsable(false)]
        internal bool ShowMsxCount {
            get {
                // The upper limit comes from the instrument's MsxCountMaximum; the row is shown
                // only for counts above 1 or for developers.
                return this.MsxCount > 1 || this.m_parent.UserRole == UserRole.Developer;
            }
        }

        [Browsable(false)]
        internal decimal MsxCountMaximum {
            get {
                return this.m_instrumentValues.MsxCountMaximum;
            }
        }

        [Category(TSIM)]
        [DisplayName("MSX count")]
        [DescriptionName("MSX count")]
        [NumericCheck("1", "MsxCountMaximum", 0)]
        [ShowIf("ShowMsxCount")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int MsxCount {
            get {
                return m_parent.MsxCount;
            }
            set {
                m_parent.MsxCount = value;
            }
        }

        [Browsable(false)]
        internal bool ShowMicroscans
        {
            get
            {
                // Limited to 1–10; a single microscan hides the row for users who are not
                // developers.
                return Microscans > 1 || this.m_parent.UserRole == UserRole.Developer;
            }
        }

        [Category(TSIM)]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans", typeof(CeresDescriptions))]
        [NumericCheck("1", "10", 0)]
        [ShowIf("ShowMicroscans")]
        public int Microscans {
            get {
                return this.m_parent.Microscans;
            }
            set {
                this.m_parent.Microscans = value;
            }
        }

        [Browsable(false)]
        internal bool ShowAgcTarget {
            get {
                // The row is visible when the target differs from the parent's DefaultAgcTarget or
                // the user is a developer.
                return this.AgcTarget != this.m_parent.DefaultAgcTarget || this.m_parent.UserRole == UserRole.Developer;
            }
        }

        [Browsable(false)]
        internal bool ShowSpectrumDataType {
            get {
                // The row is hidden while the data type equals the instrument's
                // SpectrumDataTypeDefault, unless the user is a developer.
                return this.m_parent.UserRole == UserRole.Developer || this.SpectrumDataType != this.m_instrumentValues.SpectrumDataTypeDefault;
            }
        }

        [Category(TSIM)]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
        [ShowIf("ShowSpectrumDataType")]
        public SpectrumDataType SpectrumDataType {
            get {
                return m_parent.SpectrumDataType;
            }
            set {
                m_parent.SpectrumDataType = value;
            }
        }

        #endregion

        public override void Inform(Brimerel.MethodEditor.Generic.Reporter.Reporter reporter)
        {
            // Reporting  Sim_MsMs
            Sim_MsMs msms = null;
            // msms is reassigned on each pass, so if no child is a Sim_MsMs, the last failed cast
            // leaves it null. Otherwise the loop stops at the first match.
            foreach (var child in m_parent.Children)
            {
                msms = child as Sim_MsMs;
                if (msms != null)
                {
                    break;
                }
            }

            Sim_MsMsView msmsView = null;
            if (msms != null)
            {
                // If the child's PropertyContent is not a Sim_MsMsView, msmsView stays null and
                // the whole dd-MS² group is left out, even though the child exists.
                msmsView = msms.PropertyContent as Sim_MsMsView;
            }

            // Group 1
            reporter.StackNewGroups(GEN);
            // This passes the current value and its backup explicitly, rather than a
            // PrometheusElements flag as the following rows do.
            reporter.AddValue(this, "MsMsConfirmation", this.m_parent.MsMsConfirmation, this.m_parent.MsMsConfirmationBackup);
            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);

            // Group 2
            reporter.PopStackNewGroups(TSIM);
            reporter.AddValue("Resolution", PrometheusElements.Mass);
            // The window lives on the nested range End, so the current value, the backup End and
            // the view's limits are all passed explicitly.
            reporter.AddValue(this, "IsolationWindow", this.m_parent.IsolationRange.End, this.m_parent.IsolationRangeBackup.End, this.IsolationWindowMinimum, this.IsolationWindowMaximum);
            // The offset row passes the symmetric limits, so the reporter receives the same range
            // the grid enforces.
            reporter.AddValue("IsolationOffset", PrometheusElements.IsolationOffset, this.IsolationOffsetMinimum, this.IsolationOffsetMaximum);
            reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
            // The reported limits are the same minimum and instrument maximum that the
            // NumericCheck on MaxInjectTime uses.
            reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, this.MaxInjectTimeMinimum, this.MaxInjectTimeMaximum);
            reporter.AddValue("Loop_Count", PrometheusElements.Loop_Count);
            reporter.AddValue("MsxCount", PrometheusElements.MsxCount);
            reporter.AddValue("Microscans", PrometheusElements.Microscans);
            reporter.AddValue("SpectrumDataType", PrometheusElements.SpecDataType);

            if (msmsView != null)
            {
                // Group MsMs
                reporter.PopStackNewGroups(MS2CONF);
                // From here on, most rows name properties of the msms action itself, but their
                // limits come from its view.
                reporter.AddValue(msms, "ResolutionMsMs", PrometheusElements.Mass);
                // As with the fullscan window, the child's range End and its backup are passed
                // directly, together with the child view's limits.
                reporter.AddValue(msmsView, "IsolationWindowMsMs", msms.IsolationRange.End, msms.IsolationRangeBackup.End, msmsView.IsolationWindowMinimum, msmsView.IsolationWindowMaximum);
                reporter.AddValue(msms, "IsolationOffsetMsMs", PrometheusElements.IsolationOffset, msmsView.IsolationOffsetMinimum, msmsView.IsolationOffsetMaximum);
                reporter.AddValue(msms, "HcdEnergyMsMs", PrometheusElements.CollisionEnergies);
                reporter.AddValue(msms, "DdFirstMassMsMs", PrometheusElements.DdMasterId);
                // Charge states are reported with a lower limit of 1 and the child view's
                // DefaultChargeStateMaximum as the upper limit.
                reporter.AddValue(msms, "DefaultChargeStateMsMs", PrometheusElements.ChargeStates, 1, msmsView.DefaultChargeStateMaximum);
                reporter.AddValue(msms, "AgcTargetMsMs", PrometheusElements.AgcTarget);
                reporter.AddValue(msms, "MaxInjectTimeMsMs", PrometheusElements.MaxInjectTime, msmsView.MaxInjectTimeMinimum, msmsView.MaxInjectTimeMaximum);
                reporter.AddValue(msms, "Loop_CountMsMs", PrometheusElements.Loop_Count);
                // The minimum AGC target is given with its backup value and is tied to the view
                // rather than the action.
                reporter.AddValue(msmsView, "MinimumAgcTargetMsMs", msms.MinimumAgcTarget, msms.MinimumAgcTargetBackup);

                // Work around to show only values which are not overwritten by CFR 2.1
                if (!reporter.SupportsCfr21)
                {
                    reporter.AddValue(msms, "IntensityThresholdMsMs", PrometheusElements.IntensityThreshold);
                }

                reporter.AddValue(msms, "LcHoldoffMsMs", PrometheusElements.LcHoldoff);
                // Dynamic exclusion uses limits taken from the child view.
                reporter.AddValue(msms, "DynamicExclusionMsMs", PrometheusElements.DynamicExclusion, msmsView.DynamicExclusionMinimum, msmsView.DynamicExclusionMaximum);
                reporter.AddValue(msms, "SpectrumDataTypeMsMs", PrometheusElements.SpecDataType);
            }
        }

        /// <summary>
        /// Gets the action which is controlled by the present instance.
        /// </summary>
        [Browsable(false)]
        public override PrometheusAction Node
        {
            // Returns the same Sim_Fullscan that was given to the constructor.
            get
            {
                return this.m_parent;
            }
        }
    }
}
