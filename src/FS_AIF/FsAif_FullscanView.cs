/*
 * Presents the settings of an FsAif_Fullscan head in a property grid, grouped as General, Full MS
 * and AIF. Each property reads and writes straight through to the action it was built for. ShowIf
 * flags hide a value that equals its default unless the user role is Development. Inform writes
 * the same values to a reporter, adding an AIF group from the first FsAif_Aif compound child when
 * that child's property content is an FsAif_AifView.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

using Brimerel.MethodEditor.Ceres.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Xml;

namespace Brimerel.MethodEditor.Ceres.FS_AIF
{
	[CategorySort("General;Full MS;AIF")]
	internal class FsAif_FullscanView : PrometheusActionView
	{
		internal const string GEN = "General";
		internal const string FS = "Full MS";
		internal const string AIF = "AIF";

		private FsAif_Fullscan m_parent;
		private IUiRange m_massFactory;
		private CeresValues m_instrumentValues;
		private ChargeSetConverter m_chargeStateConverter = new ChargeSetConverter();

		internal FsAif_FullscanView(FsAif_Fullscan parent)
		{
			m_parent = parent;
			m_instrumentValues = (CeresValues)m_parent.InstrumentValues;

			// The limits are passed as method groups, so the presenter receives functions over the
			// instrument values rather than fixed numbers.
			m_massFactory = new MassRangePresenterWithLowerCutOff(
				   MassRangeMinimum,
				   MassRangeMaximum,
				   IsolationRangeMinimumCutOff,
				   MinimumRangeWidth,
				   m_instrumentValues.MassRangeFractionsRange,
				   m_instrumentValues.MassRangeRatioMaximum,
				   true);
		}

		[Browsable(false)]
		decimal MassRangeMinimum() { return m_instrumentValues.MassRangeMinimum; }
		[Browsable(false)]
		decimal MassRangeMaximum() { return m_instrumentValues.ReducedMassRangeMaximum; }
		/// <summary>
		/// Caps the lower cut-off at the reduced mass range maximum, so it never lies above the top
		/// of the allowed scan range. For example, a cut-off of 50 with a maximum of 6000 stays 50,
		/// while a maximum of 40 would give 40.
		/// </summary>
		[Browsable(false)]
		decimal IsolationRangeMinimumCutOff() { return Math.Min(m_instrumentValues.IsolationRangeMinimumCutOff, m_instrumentValues.ReducedMassRangeMaximum); }
		[Browsable(false)]
		decimal MinimumRangeWidth() { return m_instrumentValues.IsolationRangeSwitchingSpan; }

		/// <summary>
		/// Goes through PolaritySwitching, whose setter only a head applies.
		/// </summary>
		[Category(FsAif_FullscanView.GEN)]
		[DisplayName("Polarity")]
		[DescriptionName("Polarity", typeof(CeresDescriptions))]
		public PolaritySwitching Polarity
		{
			[DebuggerStepThrough] get { return m_parent.PolaritySwitching; }
			[DebuggerStepThrough] set { m_parent.PolaritySwitching = value; }
		}

		/// <summary>
		/// Shown when a positive in-source energy is set, or for Development users.
		/// </summary>
		[Browsable(false)]
		internal bool ShowSourceEnergy { get { return (SourceEnergy > 0) || (m_parent.UserRole == UserRole.Development); } }
		[Category(FsAif_FullscanView.GEN)]
		[DisplayName("In-source CID")]
		[DescriptionName("In-source CID", typeof(CeresDescriptions))]
		[NumericCheck("0", "100", 1, Units = "eV", MinimumSubstitutes = "―;")]
		[ShowIf("ShowSourceEnergy")]
		public decimal? SourceEnergy
		{
			// A missing energy is shown as 0.
			get { decimal? sourceEnergy = m_parent.SourceEnergy; return sourceEnergy != null ? sourceEnergy : 0; }
			set { m_parent.SourceEnergy = value; }
		}

		[Category("Full MS")]
		[DisplayName("Resolution")]
		[DescriptionName("Resolution", typeof(CeresDescriptions))]
		[NumericSelection(17500, "{0:N0}")]
		[NumericSelection(35000, "{0:N0}")]
		[NumericSelection(70000, "{0:N0}")]
		public decimal Resolution
		{
			[DebuggerStepThrough] get { return m_parent.Resolution; }
			// The grid value is a decimal but the action stores an int, so any fraction is
			// dropped.
			[DebuggerStepThrough] set { m_parent.Resolution = (int)value; }
		}

		/// <summary>
		/// Each read wraps the action's current range in a new presenter from m_massFactory. A
		/// write copies the values into the action's existing range object rather than replacing
		/// it.
		/// </summary>
		[Category("Full MS")]
		[DisplayName("Scan range")]
		[DescriptionName("Scan range", typeof(CeresDescriptions))]
		[RefreshProperties(RefreshProperties.Repaint)]
		public IUiRange MassRange
		{
			[DebuggerStepThrough]
			get { return m_massFactory.CreateFrom(m_parent.MassRange); }
			[DebuggerStepThrough]
			set { m_parent.MassRange.Set(value); }
		}

		/// <summary>
		/// Hidden while the target equals the 1000000 from DefaultAgcTarget, unless the user role
		/// is Development.
		/// </summary>
		[Browsable(false)]
		internal bool ShowAgcTarget { get { return AgcTarget != m_parent.DefaultAgcTarget || m_parent.UserRole == UserRole.Development; } }
		[Category("Full MS")]
		[DisplayName("AGC target")]
		[DescriptionName("AGC target", typeof(CeresDescriptions))]
		[NumericSelection(20000, "{0:0e0}")]
		[NumericSelection(50000, "{0:0e0}")]
		[NumericSelection(100000, "{0:0e0}")]
		[NumericSelection(200000, "{0:0e0}")]
		[NumericSelection(500000, "{0:0e0}")]
		[NumericSelection(1000000, "{0:0e0}")]
		[NumericSelection(3000000, "{0:0e0}")]
		[ShowIf("ShowAgcTarget")]
		public int AgcTarget
		{
			[DebuggerStepThrough] get { return m_parent.AgcTarget; }
			[DebuggerStepThrough] set { m_parent.AgcTarget = value; }
		}

		[Browsable(false)]
		internal decimal MaxInjectTimeMaximum { get { return m_instrumentValues.MaxInjectTimeMaximum; } }
		/// <summary>
		/// Hidden while the value equals the action's minimum, unless the user role is Development.
		/// </summary>
		[Browsable(false)]
		internal bool ShowMaxInjectTime { get { return m_parent.UserRole == UserRole.Development || MaxInjectTime != MaxInjectTimeMinimum; } }
		[Browsable(false)]
		internal decimal MaxInjectTimeMinimum { get { return m_parent.MaxInjectTimeMinimum; } }
		[Category("Full MS")]
		[DisplayName("Maximum IT")]
		[DescriptionName("Maximum IT", typeof(CeresDescriptions))]
		[NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
		[ShowIf("ShowMaxInjectTime")]
		public decimal MaxInjectTime
		{
			get { return m_parent.MaxInjectTimeAutoGui; }
			set { m_parent.MaxInjectTimeAutoGui = value; }
		}

		/// <summary>
		/// Shown only for more than one microscan, or for Development users.
		/// </summary>
		[Browsable(false)]
		internal bool ShowMicroscans { get { return (Microscans > 1) || (m_parent.UserRole == UserRole.Development); } }
		[Category("Full MS")]
		[DisplayName("Microscans")]
		[DescriptionName("Microscans", typeof(CeresDescriptions))]
		[NumericCheck("1", "10", 0)]
		[ShowIf("ShowMicroscans")]
		public int Microscans
		{
			[DebuggerStepThrough] get { return m_parent.Microscans; }
			[DebuggerStepThrough] set { m_parent.Microscans = value; }
		}

		/// <summary>
		/// Hidden while the type equals the instrument default, unless the user role is
		/// Development.
		/// </summary>
		[Browsable(false)]
		internal bool ShowSpectrumDataType { get { return m_parent.UserRole == UserRole.Development || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault; } }
		[Category("Full MS")]
		[DisplayName("Spectrum data type")]
		[DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
		[ShowIf("ShowSpectrumDataType")]
		public SpectrumDataType SpectrumDataType
		{
			[DebuggerStepThrough] get { return m_parent.SpectrumDataType; }
			[DebuggerStepThrough] set { m_parent.SpectrumDataType = value; }
		}

		/// <summary>
		/// Takes the first FsAif_Aif among the compound children. The AIF group is reported only if
		/// that child's property content is an FsAif_AifView, but its values are read from the
		/// child action itself.
		/// </summary>
		public override void Inform(Reporter reporter)
		{
			FsAif_Aif aif = null;
			foreach (IAction element in m_parent.CompoundChildren)
			{
				aif = element as FsAif_Aif;
				if (aif != null)
					break;
			}
			FsAif_AifView aifView = null;
			if (aif != null)
				aifView = aif.PropertyContent as FsAif_AifView;

			// Values are reported under General first, then Full MS, then AIF, following the order
			// of the group calls.
			reporter.StackNewGroups(FsAif_FullscanView.GEN);
			// Polarity is reported together with PolaritySwitchingBackup.
			reporter.AddValue(this, "Polarity", m_parent.PolaritySwitching, m_parent.PolaritySwitchingBackup);
			reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);
			reporter.PopStackNewGroups(FsAif_FullscanView.FS);
			reporter.AddValue("Resolution", PrometheusElements.Resolution);
			reporter.AddValue("MassRange", PrometheusElements.MassRange);
			reporter.AddValue("AgcTarget", PrometheusElements.AgcTargetOf);
			reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);
			reporter.AddValue("Microscans", PrometheusElements.MicroscanCount);
			reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);

			if (aifView != null)
			{
				reporter.PopStackNewGroups(AIF);
				reporter.AddValue(aif, "ResolutionAif", PrometheusElements.Resolution);
				reporter.AddValue(aif, "MassRangeAif", PrometheusElements.MassRange);
				reporter.AddValue(aif, "HcdEnergyAif", PrometheusElements.HcdEnergy);
				reporter.AddValue(aif, "AgcTargetAif", PrometheusElements.AgcTargetOf);
				// The AIF maximum injection time is checked against the full-scan bounds taken
				// from this view.
				reporter.AddValue(aif, "MaxInjectTimeAif", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);
				reporter.AddValue(aif, "MicroscansAif", PrometheusElements.MicroscanCount);
				reporter.AddValue(aif, "SpectrumDataTypeAif", PrometheusElements.SpectrumDataType);
			}
		}

		/// <summary>
		/// Returns the action this view edits.
		/// </summary>
		[Browsable(false)]
		public override PrometheusAction Node { get { return m_parent; } }
	}
}
