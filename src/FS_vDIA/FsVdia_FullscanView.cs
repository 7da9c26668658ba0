/*
 * Presents a full-scan action with a variable DIA component as property-grid rows, and writes its
 * settings and changes to a reporter. Each public property reads from and writes to the parent
 * action, and the settings bounds come from the parent's instrument values. Most rows use a ShowIf
 * predicate that hides the row while its value is at the default, unless the user role is
 * Operational. Inform reports the Full MS settings first. Then, if a DIA child with a view exists,
 * it reports the DIA settings under the variable DIA group, including one isolation range per
 * compound child.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Brimerel.MethodEditor.Ceres.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Graph;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Ceres.FS_vDIA
{
	/// <summary>
	/// Orders the grid categories as General, then Full MS, then variable DIA, using the same
	/// constants the properties and Inform use.
	/// </summary>
	[CategorySort(GEN + ";" + FS + ";" + vDIA)]
	internal class FsVdia_FullscanView : PrometheusActionView
	{
		internal const string GEN = "General";
		internal const string FS = "Full MS";
		internal const string vDIA = "variable DIA";

		private FsVdia_Fullscan m_parent = null;
		private IUiRange m_massFactory = null;
		/// <summary>
		/// Cast once from the parent's instrument values in the constructor; all bound and default
		/// lookups below go through this field.
		/// </summary>
		private readonly CeresValues m_instrumentValues = null;
		private readonly ChargeSetConverter m_chargeStateConverter = new ChargeSetConverter();

		internal FsVdia_FullscanView(FsVdia_Fullscan parent)
		{
			m_parent = parent;
			m_instrumentValues = (CeresValues)m_parent.InstrumentValues;

			// The bounds are passed as delegates wrapped in ValueProxy, so the presenter reads the
			// current instrument limits each time instead of values fixed at construction.
			m_massFactory = new MassRangePresenterWithLowerCutOff(new ValueProxy(MassRangeMinimum),
				new ValueProxy(MassRangeMaximum),
				new ValueProxy(IsolationRangeMinimumCutOff),
				new ValueProxy(MinimumRangeWidth),
				m_instrumentValues.MassRangeFractionsRange, m_instrumentValues.MassRangeRatioMaximum, true);
		}

		#region Full MS

		[Browsable(false)]
		private decimal MassRangeMinimum()
		{
			return m_instrumentValues.MassRangeMinimum;
		}
		[Browsable(false)]
		private decimal MassRangeMaximum()
		{
			return m_instrumentValues.ReducedMassRangeMaximum;
		}
		[Browsable(false)]
		private decimal IsolationRangeMinimumCutOff()
		{
			// Keeps the lower cut-off from rising above the reduced maximum: a cut-off of 100 with
			// a maximum of 3000 stays 100, but 4000 becomes 3000.
			return Math.Min(m_instrumentValues.IsolationRangeMinimumCutOff, m_instrumentValues.ReducedMassRangeMaximum);
		}
		[Browsable(false)]
		private decimal MinimumRangeWidth()
		{
			return m_instrumentValues.IsolationRangeSwitchingSpan;
		}

		/// <summary>
		/// Takes a 1-based index, so Component(1) is the first compound child; the cast throws if
		/// that child is not an FsVdia_Vdia.
		/// </summary>
		private FsVdia_Vdia Component(int index)
		{
			return (FsVdia_Vdia)m_parent.CompoundChildren[index - 1];
		}

		// General
		[Category(GEN)]
		[DisplayName("Polarity")]
		[DescriptionName("Polarity", typeof(CeresDescriptions))]
		public PolaritySwitching Polarity
		{
			get { return m_parent.PolaritySwitching; }
			set { m_parent.PolaritySwitching = value; }
		}


		[Browsable(false)]
		internal bool ShowSourceEnergy
		{
			get
			{
				// The row stays visible once a positive energy is set, so a non-default value is
				// never hidden from a non-operational user.
				if (SourceEnergy > 0m)
					return true;
				if (m_parent.UserRole == UserRole.Operational)
					return true;
				return false;
			}
		}

		[Category(GEN)]
		[DisplayName("In-source CID")]
		[DescriptionName("In-source CID", typeof(CeresDescriptions))]
		[NumericCheck("0", "100", 1, Units="eV", MinimumSubstitutes = "―;")]
		[ShowIf("ShowSourceEnergy")]
		public decimal? SourceEnergy
		{
			get
			{
				// A null stored energy reads as 0, which the NumericCheck shows through its
				// minimum substitute text.
				return m_parent.SourceEnergy ?? 0m;
			}
			set
			{
				m_parent.SourceEnergy = value;
			}
		}

		[Category(FS)]
		[DisplayName("Resolution")]
		[DescriptionName("Resolution", typeof(CeresDescriptions))]
		[NumericSelection(17500, "{0:N0}")]
		[NumericSelection(35000, "{0:N0}")]
		[NumericSelection(70000, "{0:N0}")]
		public decimal Resolution
		{
			get { return m_parent.Resolution; }
			// The grid works in decimals but the parent stores an int, so any fractional part is
			// truncated; the listed selections are all whole numbers.
			set { m_parent.Resolution = (int)value; }
		}

		[Category(FS)]
		[DisplayName("Scan range")]
		[DescriptionName("Scan range", typeof(CeresDescriptions))]
		[RefreshProperties(RefreshProperties.Repaint)]
		public IUiRange MassRange
		{
			// Each read wraps the parent's current range in a new presenter, while a write copies
			// the edited bounds into the parent's existing range object.
			get { return m_massFactory.CreateFrom(m_parent.MassRange); }
			set { m_parent.MassRange.Set(value); }
		}


		[Browsable(false)]
		internal bool ShowAgcTarget
		{
			get
			{
				// Compares against the parent's default, so the row shows as soon as the target
				// differs from it.
				if (AgcTarget != m_parent.DefaultAgcTarget)
					return true;
				if (m_parent.UserRole == UserRole.Operational)
					return true;
				return false;
			}
		}

		[Category(FS)]
		[DisplayName("AGC target")]
		[DescriptionName("AGC target", typeof(CeresDescriptions))]
		[NumericSelection(20000L, "{0:0e0}")]
		[NumericSelection(50000L, "{0:0e0}")]
		[NumericSelection(100000L, "{0:0e0}")]
		[NumericSelection(200000L, "{0:0e0}")]
		[NumericSelection(500000L, "{0:0e0}")]
		[NumericSelection(1000000L, "{0:0e0}")]
		[NumericSelection(3000000L, "{0:0e0}")]
		[ShowIf("ShowAgcTarget")]
		public int AgcTarget
		{
			get { return m_parent.AgcTarget; }
			set { m_parent.AgcTarget = value; }
		}


		[Browsable(false)]
		internal decimal MaxInjectTimeMaximum
		{
			get { return m_instrumentValues.MaxInjectTimeMaximum; }
		}

		[Browsable(false)]
		internal bool ShowMaxInjectTime
		{
			get
			{
				if (m_parent.UserRole == UserRole.Operational)
					return true;
				// At the minimum the value is shown as "auto" by the NumericCheck substitute, so
				// non-operational users see this row only when a real time is set.
				return MaxInjectTime != MaxInjectTimeMinimum;
			}
		}

		[Browsable(false)]
		internal decimal MaxInjectTimeMinimum
		{
			get { return m_parent.MaxInjectTimeMinimum; }
		}

		[Category(FS)]
		[DisplayName("Maximum IT")]
		[DescriptionName("Maximum IT", typeof(CeresDescriptions))]
		[NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
		[ShowIf("ShowMaxInjectTime")]
		public decimal MaxInjectTime
		{
			// Goes through the parent's GUI-facing auto property rather than a raw time, which
			// lets the minimum stand for the automatic setting.
			get { return m_parent.MaxInjectTimeAutoGui; }
			set { m_parent.MaxInjectTimeAutoGui = value; }
		}

		[Browsable(false)]
		internal bool ShowMicroscans
		{
			get
			{
				if (Microscans > 1)
					return true;
				if (m_parent.UserRole == UserRole.Operational)
					return true;
				return false;
			}
		}

		[Category(FS)]
		[DisplayName("Microscans")]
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
			get
			{
				if (m_parent.UserRole == UserRole.Operational)
					return true;
				return SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault;
			}
		}

		[Category(FS)]
		[DisplayName("Spectrum data type")]
		[DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
		[ShowIf("ShowSpectrumDataType")]
		public SpectrumDataType SpectrumDataType
		{
			get { return m_parent.SpectrumDataType; }
			set { m_parent.SpectrumDataType = value; }
		}

		#endregion

		/// <summary>
		/// Reports one isolation range at a 0-based child index, named with index + 1, so index 1
		/// becomes "IsolationRange2". If both the current child and the backup child exist, their
		/// ranges are compared. If one is missing, a CFR21 reporter records a deleted or added
		/// entry. Any other reporter compares a present child with its own backup range, and does
		/// nothing when the child is gone.
		/// </summary>
		private void CompoundChildrenModifications(Reporter reporter, int index, FsVdia_VdiaView diaView)
		{
			var child = m_parent.CompoundChildren.ElementAtOrDefault(index) as CeresAction;
			var backup = m_parent.CompoundChildrenBackup.ElementAtOrDefault(index) as CeresAction;

			if (child == null && backup == null)
				return;

			string propertyName = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "IsolationRange{0}", index + 1);
			if (child != null && backup != null)
			{
				reporter.AddValue(diaView, propertyName, child.IsolationRange, backup.IsolationRange);
			}
			else if (reporter.IsCfr21Reporter)
			{
				// Builds the entry name from the parent's name, the variable DIA group and the
				// row's display name.
				string name = m_parent.Get(DescriptionType.Name) + ".variable DIA." + reporter.GetDisplayName(diaView, propertyName);
				// Relies on IsCfr21Reporter being true only for a Cfr21Reporter; any other type
				// would make this cast yield null.
				var cfrList = (reporter as Cfr21Reporter).CfrList;
				if (child == null)
					cfrList.Add(new Link.Data.Cfr21Entry(Link.Data.Cfr21Entry.CauseDeleted, name));
				else if (backup == null)
				{
					string cfr = null;
					string value = null;
					// With a view, the summary helper formats the range and its CFR text; without
					// one, it falls back to an invariant "start to end m/z" string.
					if (diaView != null)
						value = m_parent.SummaryHelperInvariant.GetCfr21Text(child.IsolationRange, diaView.IsolationRangeDia,
							diaView.GetType(), propertyName, out cfr);
					else
						value = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
							"{0} to {1} m/z", child.IsolationRange.Start, child.IsolationRange.End);
					cfrList.Add(new Link.Data.Cfr21Entry(Link.Data.Cfr21Entry.CauseAdded, name, value));
				}
			}
			else if (child != null)
				reporter.AddValue(diaView, propertyName, child.IsolationRange, child.IsolationRangeBackup);
		}

		/// <summary>
		/// Writes the Full MS settings in order, then the DIA settings when possible. The DIA rows
		/// are taken from the first FsVdia_Vdia among the compound children and its property view.
		/// Without such a view the whole variable DIA group is skipped.
		/// </summary>
		public override void Inform(Reporter reporter)
		{
			FsVdia_Vdia diaChild = null;
			foreach (IAction node in m_parent.CompoundChildren)
			{
				diaChild = node as FsVdia_Vdia;
				if (diaChild != null)
					break;
			}

			FsVdia_VdiaView diaView = null;
			if (diaChild != null)
				diaView = diaChild.PropertyContent as FsVdia_VdiaView;

			reporter.StackNewGroups(GEN);
			reporter.AddValue(this, "Polarity", m_parent.PolaritySwitching, m_parent.PolaritySwitchingBackup);
			reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);
			reporter.PopStackNewGroups(FS);
			reporter.AddValue("Resolution", PrometheusElements.Resolution);
			reporter.AddValue("MassRange", PrometheusElements.MassRange);
			reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
			reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime,
				MaxInjectTimeMinimum, MaxInjectTimeMaximum);
			reporter.AddValue("Microscans", PrometheusElements.Microscans);
			reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
			if (diaView != null)
			{
				reporter.PopStackNewGroups(vDIA);
				reporter.AddValue(diaChild, "ResolutionDia", PrometheusElements.Resolution);
				if (reporter.SupportsCfr21)
				{
					// The old count is never reported below 1, so an empty backup compares as a
					// single range.
					reporter.AddValue(diaView, "RangeCount",
						m_parent.CompoundChildren.Count, Math.Max(1, m_parent.CompoundChildrenBackup.Count));
					// With several children the first range is reported as IsolationRange1; with
					// one child it uses the single-range row name IsolationRangeDia.
					reporter.AddValue(diaChild,
						m_parent.CompoundChildren.Count > 1 ? "IsolationRange1" : "IsolationRangeDia",
						PrometheusElements.IsolationRange);
					// Covers child indices 1 to 7, that is ranges 2 to 8; index 0 is already
					// reported by the line above.
					for (int i = 1; i < 8; i++)
						CompoundChildrenModifications(reporter, i, diaView);
				}
				else
				{
					reporter.AddValue(diaView, "RangeCount",
						m_parent.CompoundChildren.Count, Math.Max(1, m_parent.CompoundChildrenBackup.Count));
					reporter.AddValue(diaChild,
						m_parent.CompoundChildren.Count > 1 ? "IsolationRange1" : "IsolationRangeDia",
						PrometheusElements.IsolationRange);
					for (int i = 1; i < 8; i++)
						CompoundChildrenModifications(reporter, i, diaView);
				}
				reporter.AddValue(diaChild, "HcdEnergyDia", PrometheusElements.HcdEnergy);
				reporter.AddValue(diaChild, "DdFirstMassDia", PrometheusElements.DdFirstMass);
				reporter.AddValue(diaChild, "AgcTargetDia", PrometheusElements.AgcTarget);
				reporter.AddValue(diaChild, "MaxInjectTimeDia", PrometheusElements.MaxInjectTime,
					MaxInjectTimeMinimum, MaxInjectTimeMaximum);
				reporter.AddValue(diaChild, "MicroscansDia", PrometheusElements.Microscans);
				reporter.AddValue(diaChild, "SpectrumDataTypeDia", PrometheusElements.SpectrumDataType);
			}
		}

		/// <summary>
		/// Exposes the parent action as the node this view edits.
		/// </summary>
		[Browsable(false)]
		public override PrometheusAction Node { get { return m_parent; } }
	}
}
