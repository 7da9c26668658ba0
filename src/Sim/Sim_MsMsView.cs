using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing.Design;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Collections;
using Brimerel.MethodEditor.Generic.Reporter;

using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Ceres.Sim
{
	/// <summary>
	/// This is the property-grid view of a simulated dd-MS² scan. Every property reads and writes
	/// through the Sim_MsMs parent, and the Lend attributes contribute the properties to the
	/// Sim_FullscanView.
	/// </summary>
	internal class Sim_MsMsView : PrometheusActionView
	{
		private Sim_MsMs parent;

		private IUiRange lcHoldoffTimeFactory;

		private InstrumentValues instrumentValues;

		/// <summary>
		/// Constructor for the MS/MS simulation action view.
		/// </summary>
		internal Sim_MsMsView(Sim_MsMs parent)
		{
			this.parent = parent;

			// Instrument limits are cached once at construction. Later range getters read this
			// instance rather than the parent.
			this.instrumentValues = this.parent.InstrumentValues;

			// Holdoff units are expressed in seconds: ms is 0.001 s, min is 60 s and h is 3600 s.
			IList<IUnit> holdoffUnits = this.parent.Toolbox.CreateUnitList("s;ms=0.001;min=60;h=3600");
			// The same substitute list is passed twice, so entering the "no" key resolves to the
			// instrument's minimum holdoff at both positions.
			IList<IValueReplacement> lcHoldoffMinimumSubstitutes = new List<IValueReplacement> { new ValueReplacement(Constants.NoKey, instrumentValues.LcHoldoffRangeMinimum) };
			this.lcHoldoffTimeFactory = new AutoValuePresenter(instrumentValues.LcHoldoffRangeMinimum, instrumentValues.LcHoldoffRangeMaximum, instrumentValues.LcHoldoffRangeFractionsRange, 0, instrumentValues.LcHoldoffRangeEpsilon, false, holdoffUnits, lcHoldoffMinimumSubstitutes, lcHoldoffMinimumSubstitutes, null, null);
			// The range-name entries "no", "auto" and "0" all map to 0, whatever their case in the
			// current culture.
			this.lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement(Constants.NoKey, StringComparison.CurrentCultureIgnoreCase, 0, 0, false));
			this.lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement(Constants.AutoKey, StringComparison.CurrentCultureIgnoreCase, 0, 0, false));
			this.lcHoldoffTimeFactory.GetRangeNames().Add(new RangeReplacement("0", StringComparison.CurrentCultureIgnoreCase, 0, 0, false));
		}

		internal void Recheck()
		{
			if (this.parent.Parent is Sim_Fullscan)
			{
				// Only a fullscan parent gets clamped here. The window end is forced into the
				// range [IsolationWindowMinimum, IsolationWindowMaximum]. The offset is forced
				// into the symmetric range [-IsolationOffsetMaximum, +IsolationOffsetMaximum], so
				// limits that change after a value was stored are enforced again.
				this.parent.IsolationRange.End = Math.Min(Math.Max(this.parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
				this.parent.IsolationOffset = Math.Max(Math.Min(this.parent.IsolationOffset, this.IsolationOffsetMaximum), this.IsolationOffsetMinimum);
			}
		}

		#region General

		[Browsable(false)]
		internal bool ShowSourceEnergy
		{
			get
			{
				// This follows the pattern used for advanced settings: the row is visible to
				// administrators always and to other users only once the value moves off its
				// default.
				return SourceEnergy > 0 || this.parent.UserRole == UserRole.Admin;
			}
		}

		/// <summary>
		/// Gets/sets the source energy of the Msn scan.
		/// </summary>
		[Category("General")]
		[DisplayName("In-source CID")]
		[DescriptionName("In-source CID", typeof(CeresDescriptions))]
		[NumericCheck("0", "100", 1, Units = Units.Electronvolts, MinimumSubstitutes = Constants.NoKey + ";")]
		[ShowIf("ShowSourceEnergy")]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		public decimal? SourceEnergy
		{
			get
			{
				// A null source energy reads as 0. This also keeps the ShowSourceEnergy test from
				// seeing null, so the row stays hidden for non-admins until a positive energy is
				// set.
				return this.parent.SourceEnergy ?? 0;
			}
			set
			{
				this.parent.SourceEnergy = value;
			}
		}

		#endregion

		#region dd-MS² Confirmation

		/// <summary>
		/// Gets/sets the resolution for the dd-MS2 scan.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Resolution")]
		[DescriptionName("Resolution", typeof(CeresDescriptions))]
		[NumericSelection(17500, "{0:N0}")]
		[NumericSelection(35000, "{0:N0}")]
		[NumericSelection(70000, "{0:N0}")]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		public decimal ResolutionMsMs
		{
			get
			{
				return this.parent.Resolution;
			}
			set
			{
				// The cast truncates any fractional part, so only whole values reach the parent.
				// The NumericSelection attributes offer 17500, 35000 and 70000.
				this.parent.Resolution = (int)value;
			}
		}

		/// <summary>
		/// Gets the Minimum Isolation Window for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal IsolationWindowMinimum
		{
			get
			{
				return this.instrumentValues.IsolationRangeMinimumSpan;
			}
		}

		/// <summary>
		/// Gets the Maximum Isolation Window for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal IsolationWindowMaximum
		{
			get
			{
				return this.instrumentValues.IsolationRangeSwitchingSpan;
			}
		}

		/// <summary>
		/// Gets/sets the MSn isolation width.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Isolation window")]
		[DescriptionName("Isolation window", typeof(CeresDescriptions))]
		[NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = Units.Mz)]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public decimal IsolationWindowMsMs
		{
			get
			{
				return this.parent.IsolationRange.End;
			}
			set
			{
				this.parent.IsolationRange.End = value;
			}
		}

		#region Isolation offset

		/// <summary>
		/// Gets the Isolation Window Offset Minimum for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal IsolationOffsetMinimum
		{
			get
			{
				// The offset range is symmetric around zero and mirrors the positive instrument
				// maximum.
				return -this.instrumentValues.IsolationOffsetMaximum;
			}
		}

		/// <summary>
		/// Gets the Isolation Window Offset Maximum for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal IsolationOffsetMaximum
		{
			get
			{
				return this.instrumentValues.IsolationOffsetMaximum;
			}
		}

		[Browsable(false)]
		private bool ShowIsolationOffset
		{
			get
			{
				return IsolationOffsetMsMs != 0 || this.parent.UserRole == UserRole.Admin;
			}
		}

		/// <summary>
		/// Gets/sets the MSn isolation offset.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Isolation offset")]
		[DescriptionName("Isolation offset", typeof(CeresDescriptions))]
		[NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = Units.Mz, Substitutes = Constants.NoKey + "=0;" + Constants.AutoKey + "=0")]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[ShowIf("ShowIsolationOffset")]
		public decimal IsolationOffsetMsMs
		{
			get
			{
				return this.parent.IsolationOffset;
			}
			set
			{
				this.parent.IsolationOffset = value;
			}
		}

		#endregion

		#region HCD collision energies

		[Browsable(false)]
		internal decimal DefaultValueHcd
		{
			get
			{
				// This is the default HCD collision energy used through DefaultValueFor. The
				// editor resets the property to it.
				return Sim_MsMs.DefaultNce;
			}
		}

		/// <summary>
		/// Gets/sets the MSn HCD collision energies.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("(N)CE / stepped (N)CE")]
		[DescriptionName("(N)CE / stepped (N)CE", typeof(CeresDescriptions))]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
		[Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
		[Editor(typeof(Brimerel.MethodEditor.Ceres.Editors.CollisionEnergyConverter), typeof(TypeConverter))]
		public CollisionEnergies HcdEnergyMsMs
		{
			get
			{
				return this.parent.HcdEnergies;
			}
			set
			{
				this.parent.HcdEnergies = value;
			}
		}

		#endregion

		/// <summary>
		/// Gets the Minimum fixed first mass for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal DdFirstMassMinimum
		{
			get
			{
				return this.instrumentValues.DdFirstMassMinimum;
			}
		}

		/// <summary>
		/// Gets the Maximum fixed first mass for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal DdFirstMassMaximum
		{
			get
			{
				return this.instrumentValues.CeresDdFirstMassMaximum;
			}
		}

		/// <summary>
		/// Gets/sets the fixed first mass of the dd-MS2 scan.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Fixed first mass")]
		[DescriptionName("Fixed first mass", typeof(CeresDescriptions))]
		[NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = Constants.NoKey + "=0;" + Constants.AutoKey + "=0;dynamic first mass=0", Units = Units.Mz)]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		public decimal DdFirstMassMsMs
		{
			get
			{
				return this.parent.DdFirstMass;
			}
			set
			{
				this.parent.DdFirstMass = value;
			}
		}

		#region Default charge state

		[Browsable(false)]
		private bool ShowDefaultChargeState
		{
			get
			{
				// A charge state of 1 counts as the default, so it hides the row for non-admins.
				// The NumericCheck lower bound is also 1.
				return this.DefaultChargeStateMsMs != 1 || this.parent.UserRole == UserRole.Admin;
			}
		}

		/// <summary>
		/// Gets the default Maximum charge state maximum for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal DefaultChargeStateMaximum
		{
			get
			{
				return this.instrumentValues.DefaultChargeStateMaximum;
			}
		}

		/// <summary>
		/// Gets/sets the default charge state of the dd-MS2 scan when no charge can be determined correctly.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Default charge state")]
		[DescriptionName("Default charge state", typeof(CeresDescriptions))]
		[NumericCheck("1", "DefaultChargeStateMaximum", 0)]
		[ShowIf("ShowDefaultChargeState")]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		public int DefaultChargeStateMsMs
		{
			get
			{
				return this.parent.DefaultChargeState;
			}
			set
			{
				this.parent.DefaultChargeState = value;
			}
		}

		#endregion

		#region AGC target

		[Browsable(false)]
		private bool ShowAgcTarget
		{
			get
			{
				return this.AgcTargetMsMs != this.parent.DefaultAgcTarget || this.parent.UserRole == UserRole.Admin;
			}
		}

		/// <summary>
		/// Gets/sets the target for the automatic gain control of the dd-MS2 scan.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("AGC target")]
		[DescriptionName("AGC target", typeof(CeresDescriptions))]
		[NumericSelection(20000, "{0:0e0}")]
		[NumericSelection(50000, "{0:0e0}")]
		[NumericSelection(100000, "{0:0e0}")]
		[NumericSelection(200000, "{0:0e0}")]
		[NumericSelection(500000, "{0:0e0}")]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[ShowIf("ShowAgcTarget")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public int AgcTargetMsMs
		{
			get
			{
				return this.parent.AgcTarget;
			}
			set
			{
				// The old minimum is read before the target is written because the setter then
				// clamps it to the new target. This keeps the rule MinimumAgcTargetMaximum relies
				// on: the minimum never exceeds the target. Lowering the target from 100000 to
				// 50000 turns a minimum of 80000 into 50000, while a minimum of 20000 stays as it
				// is.
				int oldMinimumAgcTarget = this.parent.MinimumAgcTarget;

				this.parent.AgcTarget = value;

				// NOTE: Make sure that the min agc target does not exceed the new agc target.
				this.parent.MinimumAgcTarget = Math.Min(value, oldMinimumAgcTarget);
			}
		}

		#endregion

		#region Maximum inject time

		[Browsable(false)]
		internal decimal MaxInjectTimeMaximum
		{
			get
			{
				return this.parent.MaxInjectTimeMaximum;
			}
		}

		[Browsable(false)]
		internal bool ShowMaxInjectTime
		{
			get
			{
				// For this row, the minimum inject time is treated as the default. The "auto"
				// minimum substitute stores exactly that value.
				return this.parent.UserRole == UserRole.Admin || this.MaxInjectTimeMsMs != this.MaxInjectTimeMinimum;
			}
		}

		[Browsable(false)]
		internal decimal MaxInjectTimeMinimum
		{
			get
			{
				return this.parent.MaxInjectTimeMinimum;
			}
		}

		/// <summary>
		/// Gets the/sets maximum injection time for the dd-MS2 scan.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Maximum IT")]
		[DescriptionName("Maximum IT", typeof(CeresDescriptions))]
		[NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = Units.Milliseconds + ";" + Units.Seconds + "=1000", MinimumSubstitutes = "auto;")]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ShowIf("ShowMaxInjectTime")]
		public decimal MaxInjectTimeMsMs
		{
			get
			{
				return this.parent.MaxInjectTimeAutoGui;
			}
			set
			{
				this.parent.MaxInjectTimeAutoGui = value;
			}
		}

		#endregion

		#region Loop count

		[Browsable(false)]
		public bool ShowLoop_Count
		{
			get
			{
				// Loop count is shown only to administrators, whatever its value.
				return this.parent.UserRole == UserRole.Admin;
			}
		}

		/// <summary>
		/// Gets/sets how often each (defined) scan of the dd-MS2 scan is executed before the dynamic exclusion resets.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Loop count")]
		[DescriptionName("Loop count", typeof(CeresDescriptions))]
		[NumericCheck("1", "3", 0, "1")]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ShowIf("ShowLoop_Count")]
		public int Loop_CountMsMs
		{
			get
			{
				return this.parent.Loop_Count;
			}
			set
			{
				this.parent.Loop_Count = value;
			}
		}

		#endregion

		#region Minimum AGC target

		/// <summary>
		/// Gets the Minimum minimum AGC target of the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public int MinimumAgcTargetMinimum
		{
			get
			{
				return this.instrumentValues.MinimumAgcTargetMinimum;
			}
		}

		/// <summary>
		/// Gets the Minimum maximum AGC target of the dd-MS2 scan. Must be lower or equal to the target.
		/// </summary>
		[Browsable(false)]
		public int MinimumAgcTargetMaximum
		{
			get
			{
				// The upper bound of the minimum AGC target is the current target itself. The
				// AgcTargetMsMs setter keeps the stored minimum within that bound.
				return this.parent.AgcTarget;
			}
		}

		/// <summary>
		/// Defines if the minimum AGC target setting should be displayed for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public bool ShowMinimumAgcTarget
		{
			get
			{
				return this.MinimumAgcTargetMsMs != this.parent.DefaultMinimumAgcTarget || this.parent.UserRole == UserRole.Admin;
			}
		}

		/// <summary>
		/// Gets/sets the minimum AGC target.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Minimum AGC target")]
		[DescriptionName("Minimum AGC target")]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[NumericCheck("MinimumAgcTargetMinimum", "MinimumAgcTargetMaximum", 2, Format = "e+", Substitutes = Constants.NoKey + "=0;" + Constants.AutoKey + "=0")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ShowIf("ShowMinimumAgcTarget")]
		public int MinimumAgcTargetMsMs
		{
			get
			{
				return this.parent.MinimumAgcTarget;
			}
			set
			{
				this.parent.MinimumAgcTarget = value;
			}
		}

		#endregion

		#region Intensity threshold

		/// <summary>
		/// Defines if the intensity threshold setting should be displayed for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public bool ShowIntensityThreshold
		{
			get
			{
				// The threshold is read-only and derived. It is visible only to administrators,
				// whatever its value.
				return this.parent.UserRole == UserRole.Admin;
			}
		}

		/// <summary>
		/// Gets the Maximum maximum intensity threshold of the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal IntensityThresholdMaximum
		{
			get
			{
				// The threshold has no practical upper bound.
				return decimal.MaxValue;
			}
		}

		/// <summary>
		/// Gets the intensity threshold setting of the dd-MS2 scan.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Intensity threshold")]
		[DescriptionName("Intensity threshold", typeof(CeresDescriptions))]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[NumericCheck("-1", "IntensityThresholdMaximum", 1, Format = "e+", MinimumSubstitutes = "auto")]
		[ShowIf("ShowIntensityThreshold")]
		[ReadOnly(true)]
		public decimal IntensityThresholdMsMs
		{
			get
			{
				decimal fillRatio = this.parent.UnderfillRatio;
				decimal agcTarget = this.AgcTargetMsMs;
				decimal maxInjectTime = this.MaxInjectTimeMsMs;
				// The early return guards the division below. A time of zero or less divides by
				// zero, so the threshold becomes 0 when there is no underfill ratio and -1
				// otherwise. The -1 is the lower bound of the NumericCheck, so that value is shown
				// as its "auto" substitute.
				if (maxInjectTime <= 0)
				{
					return fillRatio <= 0 ? 0 : -1;
				}

				// Example with fill ratio 1, AGC target 100000 and a maximum inject time of 50 ms:
				// 1 / 100 * 100000 / 50 * 1000 = 20000. The ratio is a percentage and the time is
				// in milliseconds, which is why the result is divided by 100 and multiplied by
				// 1000.
				return fillRatio / 100 * agcTarget / maxInjectTime * 1000;
			}
		}

		#endregion

		#region Apex trigger

		/// <summary>
		/// Defines if the apex trigger setting should be displayed for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public bool ShowApexTrigger
		{
			get
			{
				// The apex trigger stays hidden for non-admins only while both ends of the range
				// still equal the instrument minimum. That is the value the "no" substitute
				// produces.
				return this.LcHoldoffMsMs.Low != this.instrumentValues.LcHoldoffRangeMinimum
					|| this.LcHoldoffMsMs.High != this.instrumentValues.LcHoldoffRangeMinimum
					|| this.parent.UserRole == UserRole.Admin;
			}
		}

		/// <summary>
		/// Gets/sets the apex trigger setting of the dd-MS2 scan.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Apex trigger")]
		[DescriptionName("Apex trigger", typeof(CeresDescriptions))]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[ShowIf("ShowApexTrigger")]
		public IUiRange LcHoldoffMsMs
		{
			get
			{
				// A new IUiRange is built from the stored holdoff on every read. Edits take effect
				// through the setter, which copies the range back into the parent with Set.
				return this.lcHoldoffTimeFactory.CreateFrom(this.parent.LcHoldoff);
			}
			set
			{
				this.parent.LcHoldoff.Set(value);
			}
		}

		#endregion

		#region Dynamic exclusion

		/// <summary>
		/// Gets the Minimum maximum dynamic exclusion of the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal DynamicExclusionMaximum
		{
			get
			{
				return this.instrumentValues.DynamicExclusionMaximum;
			}
		}

		/// <summary>
		/// Gets the Minimum minimum dynamic exclusion of the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal DynamicExclusionMinimum
		{
			get
			{
				return this.parent.DynamicExclusionMinimum;
			}
		}

		/// <summary>
		/// Gets the Minimum increment for the dynamic exclusion of the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public decimal DynamicExclusionMinimumIncrement
		{
			get
			{
				return this.instrumentValues.DynamicExclusionEpsilon;
			}
		}

		/// <summary>
		/// Defines if the dynamic exclusion setting should be displayed for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		public bool ShowDynamicExclusion
		{
			get
			{
				// The row stays hidden for non-admins while the exclusion equals the parent's
				// minimum. That minimum is also the value the "auto" minimum substitute resolves
				// to.
				return this.DynamicExclusionMsMs != this.DynamicExclusionMinimum || this.parent.UserRole == UserRole.Admin;
			}
		}

		/// <summary>
		/// Gets/sets the dynamic exclusion setting of the dd-MS2 scan.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Dynamic exclusion")]
		[DescriptionName("Dynamic exclusion", typeof(CeresDescriptions))]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		[NumericCheck("DynamicExclusionMinimum", "DynamicExclusionMaximum", 1, "1", "DynamicExclusionMinimumIncrement", Units = Units.Seconds, MinimumSubstitutes = "auto", Substitutes = Constants.NoKey + "=0;" + Constants.AutoKey + "=0")]
		[ShowIf("ShowDynamicExclusion")]
		public decimal DynamicExclusionMsMs
		{
			get
			{
				return this.parent.DynamicExclusionGui;
			}
			set
			{
				this.parent.DynamicExclusionGui = value;
			}
		}

		#endregion

		#region Spectrum Data Type

		/// <summary>
		/// Defines if the spectrum data type setting should be displayed for the dd-MS2 scan.
		/// </summary>
		[Browsable(false)]
		internal bool ShowSpectrumDataType
		{
			get
			{
				// The row is shown when the data type differs from the instrument default.
				return this.parent.UserRole == UserRole.Admin || this.SpectrumDataTypeMsMs != this.instrumentValues.SpectrumDataTypeDefault;
			}
		}

		/// <summary>
		/// Gets/sets the spectrum data type setting of the dd-MS2 scan.
		/// </summary>
		[Category("dd-MS² Confirmation")]
		[DisplayName("Spectrum data type")]
		[DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
		[ShowIf("ShowSpectrumDataType")]
		[Lend(typeof(Sim_FullscanView), ParentCollect = true)]
		public SpectrumDataType SpectrumDataTypeMsMs
		{
			get
			{
				return this.parent.SpectrumDataType;
			}
			set
			{
				this.parent.SpectrumDataType = value;
			}
		}

		#endregion

		#endregion

		#region IReportable Members

		public override void Inform(Reporter reporter)
		{
			// Reporting is not provided for this view, and any call throws.
			throw new NotImplementedException("This class should not have the need to implement this functionality.");
		}

		#endregion


		#region PrometheusActionView Members

		/// <summary>
		/// Gets the PrometheusActionBase associated with this PrometheusActionBaseView.
		/// </summary>
		/// <value>The PrometheusActionBase associated with this PrometheusActionBaseView.</value>
		[Browsable(false)]
		public override PrometheusAction Node
		{
			get
			{
				// The node is always the Sim_MsMs passed to the constructor.
				return this.parent;
			}
		}
		#endregion
	}
}
