/*
 * Presents one full-scan data-dependent MS² confirmation action (Fs_Confirmation) as a property
 * grid. Nearly every visible property reads and writes straight through to the parent action.
 * Limits come from the parent's instrument values or the parent itself and reach the grid by name
 * through NumericCheck attributes. Most ShowIf predicates show a field only when its value differs
 * from a default or the user role is Maintenance. Recheck is a separate step that clamps the
 * isolation settings when the action sits under an Fs_Fullscan.
 */
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Ceres.Editors;
using System.ComponentModel;
using System.Drawing.Design;

namespace Brimerel.MethodEditor.Ceres.FS
{
    internal class Fs_ConfirmationView : PrometheusActionView
    {
        private Fs_Confirmation m_parent;
        /// <summary>
        /// Created once in the constructor and used on every read of LcHoldoffConfirmation to wrap
        /// the parent's holdoff range for display.
        /// </summary>
        private IUiRange m_lcHoldoffTimeFactory;
        private InstrumentValues m_instrumentValues;

        internal Fs_ConfirmationView(Fs_Confirmation parent)
        {
            m_parent = parent;
            m_instrumentValues = m_parent.InstrumentValues;

            // Seconds are the base unit, and each other unit gives its factor to seconds, e.g. 2
            // min is read as 120 s.
            var units = m_parent.Toolbox.CreateUnitList("s;ms=0.001;min=60;h=3600");
            // A typed "―" stands for the holdoff range minimum, both as the low and the high bound
            // of the range.
            var valueReplacements = new List<IValueReplacement>(new IValueReplacement[] { new ValueReplacement("―", m_instrumentValues.LcHoldoffRangeMinimum) });
            m_lcHoldoffTimeFactory = new AutoValuePresenter(m_instrumentValues.LcHoldoffRangeMinimum, m_instrumentValues.LcHoldoffRangeMaximum, m_instrumentValues.LcHoldoffRangeFractionsRange,
                decimal.Zero, m_instrumentValues.LcHoldoffRangeEpsilon, false, units, valueReplacements, valueReplacements, null, null);
            // The names "―", the empty string and "0" are each added for the range from zero to
            // zero, compared without regard to case.
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("―", StringComparison.CurrentCultureIgnoreCase, decimal.Zero, decimal.Zero, false));
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("", StringComparison.CurrentCultureIgnoreCase, decimal.Zero, decimal.Zero, false));
            m_lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("0", StringComparison.CurrentCultureIgnoreCase, decimal.Zero, decimal.Zero, false));
        }

        /// <summary>
        /// Clamps only when the parent action is a child of an Fs_Fullscan. Otherwise the values
        /// are left as they are.
        /// </summary>
        internal void Recheck()
        {
            if (m_parent.Parent is Fs_Fullscan)
            {
                // Limits the window between IsolationWindowMinimum and IsolationWindowMaximum.
                // With limits 1 and 4, an end of 5 becomes 4 and an end of 0.5 becomes 1.
                m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
                // Limits the offset to the symmetric range from minus to plus the instrument's
                // IsolationOffsetMaximum.
                m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
            }
		}

        /// <summary>
        /// Shows in-source CID when a positive energy is set or for maintenance users, so a zero or
        /// unset energy stays hidden from other users.
        /// </summary>
        [Browsable(false)]
        internal bool ShowSourceEnergy => SourceEnergy > 0 || m_parent.UserRole == UserRole.Maintenance;


        [DisplayName("In-source CID"), DescriptionName("In-source CID", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("General")]
        [NumericCheck("0", "100", 1, Units = "eV", MinimumSubstitutes = "―;")]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            // A null energy on the parent is shown as 0. Setting a value passes it through
            // unchanged, null included.
            get { return m_parent.SourceEnergy ?? 0; }
            set { m_parent.SourceEnergy = value; }
        }


        [DisplayName("Resolution"), DescriptionName("Resolution", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        public decimal ResolutionConfirmation
        {
            get { return m_parent.Resolution; }
            // The grid edits a decimal, but the parent stores an int, so any fractional part is
            // cut off.
            set { m_parent.Resolution = (int)value; }
        }

        [Browsable(false)]
        public decimal IsolationWindowMinimum => m_instrumentValues.IsolationRangeMinimumSpan;

        [Browsable(false)]
        public decimal IsolationWindowMaximum => m_instrumentValues.IsolationRangeSwitchingSpan;

        [DisplayName("Isolation window"), DescriptionName("Isolation window", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [NumericCheck(nameof(IsolationWindowMinimum), nameof(IsolationWindowMaximum), 1, Units = "m/z")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public decimal IsolationWindowConfirmation
        {
            get { return m_parent.IsolationRange.End; }
            set { m_parent.IsolationRange.End = value; }
        }

        /// <summary>
        /// The allowed offset range is symmetric around zero.
        /// </summary>
        [Browsable(false)]
        public decimal IsolationOffsetMinimum => -m_instrumentValues.IsolationOffsetMaximum;

        [Browsable(false)]
        public decimal IsolationOffsetMaximum => m_instrumentValues.IsolationOffsetMaximum;

        /// <summary>
        /// Hidden for non-maintenance users while the offset is zero.
        /// </summary>
        [Browsable(false)]
        private bool ShowIsolationOffset => IsolationOffsetConfirmation != 0 || m_parent.UserRole == UserRole.Maintenance;

        [DisplayName("Isolation offset"), DescriptionName("Isolation offset", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [NumericCheck(nameof(IsolationOffsetMinimum), nameof(IsolationOffsetMaximum), 1, Units = "m/z", Substitutes = "―=0;=0")]
        [ShowIf("ShowIsolationOffset")]
        public decimal IsolationOffsetConfirmation
        {
            get { return m_parent.IsolationOffset; }
            set { m_parent.IsolationOffset = value; }
        }

        /// <summary>
        /// Supplies the default single energy through DefaultValueFor, which names this property by
        /// nameof, so a rename must keep them in step.
        /// </summary>
        [Browsable(false)]
        internal decimal DefaultValueHcd => Fs_Confirmation.DefaultNce;

        [DisplayName("(N)CE / stepped (N)CE"), DescriptionName("(N)CE / stepped (N)CE", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
        [Editor(typeof(Editors.CollisionEnergyConverter), typeof(TypeConverter))]
        [DefaultValueFor(typeof(decimal), nameof(DefaultValueHcd), Indirect = true)]
        public CollisionEnergies HcdEnergyConfirmation
        {
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }

        [Browsable(false)]
        public decimal DdFirstMassMinimum => m_instrumentValues.DdFirstMassMinimum;

        [Browsable(false)]
        public decimal DdFirstMassMaximum => m_instrumentValues.CeresDdFirstMassMaximum;


        [DisplayName("Fixed first mass"), DescriptionName("Fixed first mass", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [NumericCheck(nameof(DdFirstMassMinimum), nameof(DdFirstMassMaximum), 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z")]
        public decimal DdFirstMassConfirmation
        {
            get { return m_parent.DdFirstMass; }
            set { m_parent.DdFirstMass = value; }
        }

        [Browsable(false)]
        public decimal DefaultChargeStateMaximum => m_instrumentValues.DefaultChargeStateMaximum;

        /// <summary>
        /// A charge state of 1 counts as the default and stays hidden for non-maintenance users.
        /// </summary>
        [Browsable(false)]
        private bool ShowDefaultChargeState => DefaultChargeStateConfirmation != 1 || m_parent.UserRole == UserRole.Maintenance;

        [DisplayName("Default charge state"), DescriptionName("Default charge state", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [ShowIf(nameof(ShowDefaultChargeState))]
        [NumericCheck("1", "DefaultChargeStateMaximum", 0)]
        public int DefaultChargeStateConfirmation
        {
            get { return m_parent.DefaultChargeState; }
            set { m_parent.DefaultChargeState = value; }
        }

        [Browsable(false)]
        private bool ShowAgcTarget => AgcTargetConfirmation != m_parent.DefaultAgcTarget || m_parent.UserRole == UserRole.Maintenance;

        [DisplayName("AGC target"), DescriptionName("AGC target", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [ShowIf("ShowAgcTarget")]
        [NumericSelection(20000, "{0:0e0}")]
        [NumericSelection(50000, "{0:0e0}")]
        [NumericSelection(100000, "{0:0e0}")]
        [NumericSelection(200000, "{0:0e0}")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int AgcTargetConfirmation
        {
            get { return m_parent.AgcTarget; }
            // The old minimum is read before the target changes. The minimum is then lowered to
            // the new target if it is above it, so it never exceeds the target. With minimum
            // 50000, a target of 20000 makes the minimum 20000, and a target of 200000 leaves it
            // at 50000.
            set { var oldMinimum = m_parent.MinimumAgcTarget; m_parent.AgcTarget = value; m_parent.MinimumAgcTarget = Math.Min(value, oldMinimum); }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum => m_instrumentValues.MaxInjectTimeMaximum;

        /// <summary>
        /// The field is hidden while the maximum IT equals the parent's minimum, the value the grid
        /// shows as "auto", unless the user is a maintenance user.
        /// </summary>
        [Browsable(false)]
        internal bool ShowMaxInjectTime => m_parent.UserRole == UserRole.Maintenance || MaxInjectTimeConfirmation != MaxInjectTimeMinimum;

        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum => m_parent.MaxInjectTimeMinimum;

        [DisplayName("Maximum IT"), DescriptionName("Maximum IT", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [ShowIf("ShowMaxInjectTime")]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public decimal MaxInjectTimeConfirmation
        {
            // Goes through the parent's GUI-facing value rather than a raw inject time.
            get { return m_parent.MaxInjectTimeAutoGui; }
            set { m_parent.MaxInjectTimeAutoGui = value; }
        }

        [Browsable(false)]
        public bool ShowLoop_Count => m_parent.UserRole == UserRole.Maintenance;

        [DisplayName("Loop count"), DescriptionName("Loop count", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [ShowIf("ShowLoop_Count")]
        [NumericCheck("1", "3", 0)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int Loop_CountConfirmation
        {
            get { return m_parent.Loop_Count; }
            set { m_parent.Loop_Count = value; }
        }

        [Browsable(false)]
        public int MinimumAgcTargetMinimum => m_instrumentValues.MinimumAgcTargetMinimum;

        /// <summary>
        /// The upper limit of the minimum AGC target follows the current AGC target, which matches
        /// the lowering done in AgcTargetConfirmation's setter.
        /// </summary>
        [Browsable(false)]
        public int MinimumAgcTargetMaximum => m_parent.AgcTarget;

        [Browsable(false)]
        public bool ShowMinimumAgcTarget => MinimumAgcTargetConfirmation != m_parent.DefaultMinimumAgcTarget || m_parent.UserRole == UserRole.Maintenance;

        [DisplayName("Minimum AGC target"), DescriptionName("Minimum AGC target")]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [ShowIf("ShowMinimumAgcTarget")]
        [NumericCheck(nameof(MinimumAgcTargetMinimum), nameof(MinimumAgcTargetMaximum), 2, Format = "e+", Substitutes = "―=0;=0")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int MinimumAgcTargetConfirmation
        {
            get { return m_parent.MinimumAgcTarget; }
            set { m_parent.MinimumAgcTarget = value; }
        }

        [Browsable(false)]
        public bool ShowIntensityThreshold => m_parent.UserRole == UserRole.Maintenance;

        [Browsable(false)]
        public decimal IntensityThresholdMaximum => decimal.MaxValue;

        [DisplayName("Intensity threshold"), DescriptionName("Intensity threshold", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [ShowIf("ShowIntensityThreshold")]
        [NumericCheck("-1", nameof(IntensityThresholdMaximum), 1, Format = "e+", MinimumSubstitutes = "auto")]
        [ReadOnly(true)]
        public decimal IntensityThresholdConfirmation
        {
            // Read-only, worked out from the underfill ratio, the AGC target and the maximum IT as
            // the grid shows them.
            get
            {
                decimal underfillRatio = m_parent.UnderfillRatio;
                decimal agcTarget = AgcTargetConfirmation;
                decimal maxInjectTime = MaxInjectTimeConfirmation;
                // A zero underfill ratio gives 0. A negative ratio, or a non-positive maximum IT
                // with a nonzero ratio, gives -1, which is the check minimum and is shown as
                // "auto".
                if (underfillRatio <= 0 || maxInjectTime <= 0)
                    return underfillRatio == 0 ? 0 : -1;
                // Ratio is a percentage and the IT is in ms, hence /100 and *1000. For example,
                // ratio 1, target 100000 and IT 50 give 0.01 * 100000 / 50 * 1000 = 20000.
                return underfillRatio / 100 * agcTarget / maxInjectTime * 1000;
            }
        }

        /// <summary>
        /// Visible when either end of the holdoff range differs from the instrument's range
        /// minimum, or for maintenance users.
        /// </summary>
        [Browsable(false)]
        public bool ShowApexTrigger => LcHoldoffConfirmation.Low != m_instrumentValues.LcHoldoffRangeMinimum || LcHoldoffConfirmation.High != m_instrumentValues.LcHoldoffRangeMinimum || m_parent.UserRole == UserRole.Maintenance;

        [DisplayName("Apex trigger"), DescriptionName("Apex trigger", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [ShowIf("ShowApexTrigger")]
        public IUiRange LcHoldoffConfirmation
        {
            // Each read builds a new range object from the parent's holdoff. Changing the returned
            // object alone does not update the parent, and only assigning the property copies the
            // values back through Set.
            get { return m_lcHoldoffTimeFactory.CreateFrom(m_parent.LcHoldoff); }
            set { m_parent.LcHoldoff.Set(value); }
        }

        [Browsable(false)]
        public decimal DynamicExclusionMaximum => m_instrumentValues.DynamicExclusionMaximum;

        /// <summary>
        /// The lower limit comes from the parent action, while the upper limit and step come from
        /// the instrument values.
        /// </summary>
        [Browsable(false)]
        public decimal DynamicExclusionMinimum => m_parent.DynamicExclusionMinimum;

        [Browsable(false)]
        public decimal DynamicExclusionMinimumIncrement => m_instrumentValues.DynamicExclusionEpsilon;

        /// <summary>
        /// Hidden while exclusion sits at its minimum, which the check shows as "auto", unless the
        /// user is a maintenance user.
        /// </summary>
        [Browsable(false)]
        public bool ShowDynamicExclusion => DynamicExclusionConfirmation != DynamicExclusionMinimum || m_parent.UserRole == UserRole.Maintenance;

        [DisplayName("Dynamic exclusion"), DescriptionName("Dynamic exclusion", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [NumericCheck(nameof(DynamicExclusionMinimum), nameof(DynamicExclusionMaximum), 1, "1", nameof(DynamicExclusionMinimumIncrement),
            Units = "s", Substitutes = "―=0;=0", MinimumSubstitutes = "auto")]
        [ShowIf("ShowDynamicExclusion")]
        public decimal DynamicExclusionConfirmation
        {
            get { return m_parent.DynamicExclusionGui; }
            set { m_parent.DynamicExclusionGui = value; }
        }

        /// <summary>
        /// Shown when the data type differs from the instrument default or for maintenance users.
        /// </summary>
        [Browsable(false)]
        internal bool ShowSpectrumDataType => m_parent.UserRole == UserRole.Maintenance || SpectrumDataTypeConfirmation != m_instrumentValues.SpectrumDataTypeDefault;

        [DisplayName("Spectrum data type"), DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
        [Lend(typeof(Fs_FullscanView), ParentCollect = true)]
        [Category("dd-MS² Confirmation")]
        [ShowIf(nameof(ShowSpectrumDataType))]
        public SpectrumDataType SpectrumDataTypeConfirmation
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }

        /// <summary>
        /// Reporting is not provided by this view, and any call throws NotImplementedException.
        /// </summary>
        public override void Inform(Generic.Reporter.Reporter reporter)
        {
            throw new NotImplementedException("This class should not have the need to implement this functionality.");
        }

        /// <summary>
        /// Hands the wrapped confirmation action to the base view as its node. It is kept out of
        /// the grid.
        /// </summary>
        [Browsable(false)]
        public override PrometheusAction Node => m_parent;

    }
}
