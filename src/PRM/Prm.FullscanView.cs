/*
 * Presents a Prm_Fullscan action's settings in a property grid: each visible property reads and
 * writes straight through to the owning action, and the attributes give each one its category,
 * limits and visibility. Limits come from the action's instrument values, cast once to
 * CeresValues. Recheck clamps the isolation window and offset into those limits; the action calls
 * it after deserialization and whenever its isolation range changes outside deserialization.
 * Inform lists the same values for a reporter in two groups. The Show… properties hide advanced
 * settings from non-administrators while they still hold their usual value.
 */
namespace Brimerel.MethodEditor.Ceres.PRM
{
	using System;
	using System.ComponentModel;
	using System.Drawing.Design;

	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.PropertyGrids;
	using Brimerel.MethodEditor.Generic;
	using Brimerel.MethodEditor.Generic.Editors;
	using Brimerel.MethodEditor.Generic.Reporter;
	using Brimerel.MethodEditor.Ceres.Editors;


	/// <summary>
	/// Gives the display order of the two category names, which are the same strings as GEN and MS2
	/// below.
	/// </summary>
	[CategorySort("General;Targeted-MS²")]
	internal class Prm_FullscanView : PrometheusActionView
	{
		/// <summary>
		/// Category names shared by the Category attributes and by the reporter groups in Inform.
		/// </summary>
		private const string GEN = "General";
		private const string MS2 = "Targeted-MS²";

		#region Fields

		/// <summary>
		/// The action this view edits; every grid property forwards to it and Node returns it.
		/// </summary>
		private Prm_Fullscan m_parent;
		private IUiRange m_massFactory;
		/// <summary>
		/// Explicit cast of the action's instrument values; it throws InvalidCastException if the
		/// action was built with any other InstrumentValues type.
		/// </summary>
		private CeresValues m_instrumentValues;

		#endregion Fields

		#region Construction

		internal Prm_FullscanView(Prm_Fullscan parent)
		{
			m_parent = parent;
			m_instrumentValues = (CeresValues)m_parent.InstrumentValues;


			// The four limits are passed as delegates to the methods below, so the presenter reads
			// them from m_instrumentValues whenever it invokes them.
			m_massFactory = new MassRangePresenterWithLowerCutOff(new ValueProxy(MassRangeMinimum), new ValueProxy(MassRangeMaximum), new ValueProxy(IsolationRangeMinimumCutOff), new ValueProxy(MinimumRangeWidth), m_instrumentValues.MassRangeFractionsRange, m_instrumentValues.MassRangeRatioMaximum, true);
		}

		#endregion Construction

		#region Ranges

		[Browsable(false)]
		private decimal MassRangeMinimum()
		{
			// The lower limit of a mass range
			return m_instrumentValues.MassRangeMinimum;
		}

		[Browsable(false)]
		private decimal MassRangeMaximum()
		{
			// A reduced maximum mass range is used for Ceres
			return m_instrumentValues.ReducedMassRangeMaximum;
		}

		/// <summary>
		/// With a cut-off of 2000 and a reduced maximum of 1500 this returns 1500, so the cut-off
		/// never lies above the top of the usable mass range.
		/// </summary>
		[Browsable(false)]
		private decimal IsolationRangeMinimumCutOff()
		{
			// Make sure that the upper end of the isolation range cannot
			// drop below the lower end of the isolation range
			return Math.Min(m_instrumentValues.IsolationRangeMinimumCutOff, m_instrumentValues.ReducedMassRangeMaximum);
		}

		[Browsable(false)]
		private decimal MinimumRangeWidth()
		{
			// IsolationRangeMinimumSpan is used as the minimum width of a mass range
			return m_instrumentValues.IsolationRangeMinimumSpan;
		}

		/// <summary>
		/// Clamps in place: the window (IsolationRange.End) to
		/// IsolationWindowMinimum…IsolationWindowMaximum and the offset to ±IsolationOffsetMaximum;
		/// with a maximum offset of 5, an offset of 7 becomes 5 and -9 becomes -5. If a minimum
		/// ever exceeded its maximum, the window would end at the maximum but the offset at the
		/// minimum, because the Min/Max nesting differs.
		/// </summary>
		internal void Recheck()
		{
			// Make sure the isolation window and offset are within limits.
			m_parent.IsolationRange.End = Math.Min(Math.Max(m_parent.IsolationRange.End, IsolationWindowMinimum), IsolationWindowMaximum);
			m_parent.IsolationOffset = Math.Max(Math.Min(m_parent.IsolationOffset, IsolationOffsetMaximum), IsolationOffsetMinimum);
		}

		#endregion Ranges

		// From IReportChange
		public override void Inform(Reporter reporter)
		{
			// Values are reported under GEN first, then after PopStackNewGroups(MS2) under MS2,
			// matching the Category attribute of each property.
			reporter.StackNewGroups(GEN);
			reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);

			reporter.PopStackNewGroups(MS2);
			reporter.AddValue("Resolution", PrometheusElements.Resolution);

			// The isolation window is passed as explicit current and backup End values with its
			// limits, whereas the other entries are identified by an element flag.
			reporter.AddValue(this, "IsolationWindow", m_parent.IsolationRange.End, m_parent.IsolationRangeBackup.End, IsolationWindowMinimum, IsolationWindowMaximum);
			reporter.AddValue("IsolationOffset", PrometheusElements.IsolationOffset, IsolationOffsetMinimum, IsolationOffsetMaximum);

			reporter.AddValue("HcdEnergyMsMs", PrometheusElements.HcdEnergy);

			reporter.AddValue("DdFirstMassMsMs", PrometheusElements.DdFirstMass);

			// The lower bound 1 matches the NumericCheck on DefaultChargeState.
			reporter.AddValue("DefaultChargeState", PrometheusElements.DefaultChargeState, 1, DefaultChargeStateMaximum);
			reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
			reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);
			reporter.AddValue("Microscans", PrometheusElements.Microscans);
			reporter.AddValue("SpectrumDataType", PrometheusElements.SpectrumDataType);
		}

		[Browsable(false)]
		public override Brimerel.MethodEditor.Generic.PrometheusAction Node
		{
			get { return m_parent; }
		}

		/// <summary>
		/// A null energy reads as 0 through SourceEnergy, so for non-administrators the field is
		/// hidden until a positive energy is set.
		/// </summary>
		[Browsable(false)]
		internal bool ShowSourceEnergy
		{
			get
			{
				return SourceEnergy > 0 || m_parent.UserRole == UserRole.Administrator;
			}
		}

		[Category(GEN)]
		[DisplayName("In-source CID")]
		[DescriptionName("In-source CID", typeof(CeresDescriptions))]
		[ShowIf("ShowSourceEnergy")]
		[NumericCheck("0", "100", 1, Units = "eV", MinimumSubstitutes = "―;")]
		public decimal? SourceEnergy
		{
			// Null on the action is shown as 0, but the setter forwards the value unchanged,
			// including null.
			get { return m_parent.SourceEnergy ?? 0; }
			set { m_parent.SourceEnergy = value; }
		}

		[Category(MS2)]
		[DisplayName("Resolution")]
		[DescriptionName("Resolution", typeof(CeresDescriptions))]
		[NumericSelection(17500, "{0:N0}")]
		[NumericSelection(35000, "{0:N0}")]
		[NumericSelection(70000, "{0:N0}")]
		public decimal Resolution
		{
			get { return m_parent.Resolution; }
			// The cast drops any fractional part; the offered selections are whole numbers.
			set { m_parent.Resolution = (int)value; }
		}

		#region Isolation range related things

		[Browsable(false)]
		public decimal IsolationWindowMinimum
		{
			// The same span the mass presenter uses as its minimum range width.
			get {
				return m_instrumentValues.IsolationRangeMinimumSpan;
			}
		}

		[Browsable(false)]
		public decimal IsolationWindowMaximum
		{
			get { return m_instrumentValues.IsolationWindowExtendedMaximum; }
		}

		[Category(MS2)]
		[DisplayName("Isolation window")]
		[DescriptionName("Isolation window", typeof(CeresDescriptions))]
		[NumericCheck("IsolationWindowMinimum", "IsolationWindowMaximum", 1, Units = "m/z")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public decimal IsolationWindow
		{
			get { return m_parent.IsolationRange.End; }
			set { m_parent.IsolationRange.End = value; }
		}

		[Browsable(false)]
		public decimal IsolationOffsetMinimum
		{
			get
			{
				// Offset limits are symmetric around zero: a maximum of 2 gives the range -2 to 2.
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

		[Browsable(false)]
		private bool ShowIsolationOffset
		{
			get
			{
				// A non-zero offset stays visible to every user, so a set value is never hidden; a
				// zero offset is shown only to administrators.
				return IsolationOffset != 0 || m_parent.UserRole == UserRole.Administrator;
			}
		}

		[Browsable(false)]
		internal decimal DefaultValueIsolationOffset
		{
			get { return 0m; }
		}

		[Category(MS2)]
		[DisplayName("Isolation offset")]
		[DescriptionName("Isolation offset", typeof(CeresDescriptions))]
		[ShowIf("ShowIsolationOffset")]
		[NumericCheck("IsolationOffsetMinimum", "IsolationOffsetMaximum", 1, Units = "m/z", Substitutes = "―=0;=0")]
		public decimal IsolationOffset
		{
			get { return m_parent.IsolationOffset; }
			set { m_parent.IsolationOffset = value; }
		}

		#endregion

		#region HCD energies specific things

		[Browsable(false)]
		internal decimal DefaultValueHcd
		{
			// The same constant New() uses for the action's initial HCD energies.
			get
			{
				// The presenter must know the default energy
				return Prm_Fullscan.DefaultNce;
			}
		}

		[Category(MS2)]
		[DisplayName("(N)CE / stepped (N)CE")]
		[DescriptionName("(N)CE / stepped (N)CE", typeof(CeresDescriptions))]
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
		[Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
		[Editor(typeof(Brimerel.MethodEditor.Ceres.Editors.CollisionEnergyConverter), typeof(TypeConverter))]
		public CollisionEnergies HcdEnergyMsMs
		{
			get { return m_parent.HcdEnergies; }
			set { m_parent.HcdEnergies = value; }
		}

		#endregion

		#region 'Fixed First Mass' related things

		[Browsable(false)] // New as presenter for DD-MS2 First Mass Value
		public decimal DdFirstMassMinimum
		{
			get { return m_instrumentValues.DdFirstMassMinimum; }
		}

		[Browsable(false)] // New as presenter for DD-MS2 First Mass Value
		public decimal DdFirstMassMaximum
		{
			get { return m_instrumentValues.CeresDdFirstMassMaximum; }
		}

		[Category(MS2)]
		[DisplayName("Fixed first mass")]
		[DescriptionName("Fixed first mass", typeof(CeresDescriptions))]
		[NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z")]
		public decimal DdFirstMassMsMs
		{
			// Forwards unchanged; range checking is left to the NumericCheck attribute.
			get { return m_parent.DdFirstMass; }
			set { m_parent.DdFirstMass = value; }
		}
		#endregion

		#region 'Default Charge State' related things

		[Browsable(false)]
		private bool ShowDefaultChargeState
		{
			get
			{
				// 1 is the value New() gives the action, so only a changed charge state is shown
				// to non-administrators.
				return (DefaultChargeState != 1 || m_parent.UserRole == UserRole.Administrator);
			}
		}

		[Browsable(false)]
		public decimal DefaultChargeStateMaximum
		{
			get
			{
				return m_instrumentValues.DefaultChargeStateMaximum;
			}
		}

		[Category(MS2)]
		[DisplayName("Default charge state")]
		[DescriptionName("Default charge state", typeof(CeresDescriptions))]
		[NumericCheck("1", "DefaultChargeStateMaximum", 0)]
		[ShowIf("ShowDefaultChargeState")]
		public int DefaultChargeState
		{
			get { return m_parent.DefaultChargeState; }
			set { m_parent.DefaultChargeState = value; }
		}
		#endregion

		#region 'ACG' related things

		[Browsable(false)]
		internal bool ShowAgcTarget
		{
			// The default is the action's DefaultAgcTarget of 50000, also set by New(); a target
			// of 100000 is therefore shown to everyone, 50000 only to administrators.
			get
			{
				// AGC needs to be shown if it differs from the default or for admins
				return AgcTarget != m_parent.DefaultAgcTarget || m_parent.UserRole == UserRole.Administrator;
			}
		}

		[Category(MS2)]
		[DisplayName("AGC target")]
		[DescriptionName("AGC target", typeof(CeresDescriptions))]
		[NumericSelection(20000, "{0:0e0}")]
		[NumericSelection(50000, "{0:0e0}")]
		[NumericSelection(100000, "{0:0e0}")]
		[NumericSelection(200000, "{0:0e0}")]
		[NumericSelection(500000, "{0:0e0}")]
		[NumericSelection(1000000, "{0:0e0}")]
		[ShowIf("ShowAgcTarget")]
		public int AgcTarget
		{
			get { return m_parent.AgcTarget; }
			set { m_parent.AgcTarget = value; }
		}

		#endregion

		#region 'IT' related things


		// New as spead out from 'MaxInjectTimeAuto' also resused in TargetedMS2
		[Browsable(false)]
		internal decimal MaxInjectTimeMaximum
		{
			get { return m_instrumentValues.MaxInjectTimeMaximum; }
		}

		// New as spead out from 'MaxInjectTimeAuto' also resused in TargetedMS2
		[Browsable(false)]
		internal decimal MaxInjectTimeMinimum
		{
			// The action returns the instrument minimum minus MaxInjectTimeEpsilon, a value just
			// below the smallest real setting.
			get { return m_parent.MaxInjectTimeMinimum; }
		}

		[Browsable(false)]
		internal bool ShowMaxInjectTime
		{
			get
			{
				// IT needs to be shown if it was tuned (>0) or for admins.
				return m_parent.UserRole == UserRole.Administrator || MaxInjectTime != MaxInjectTimeMinimum;
			}
		}

		// Spread this out of 'MaxInjectTimeAuto'
		[Category(MS2)]
		[DisplayName("Maximum IT")]
		[DescriptionName("Maximum IT", typeof(CeresDescriptions))]
		[NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
		[ShowIf("ShowMaxInjectTime")]
		public decimal MaxInjectTime
		{
			// Uses MaxInjectTimeAutoGui rather than the action's MaxInjectTime, which Prm_Fullscan
			// maps to MaxInjectTimeAuto.
			get { return m_parent.MaxInjectTimeAutoGui; } // It is an GUI Property.
			set { m_parent.MaxInjectTimeAutoGui = value; }
		}

		#endregion

		#region 'Microscans' related things

		[Browsable(false)]
		internal bool ShowMicroscans
		{
			get
			{
				// Microscans need to be shown if it set to a value (>1) or for admins.
				return Microscans > 1 || m_parent.UserRole == UserRole.Administrator;
			}
		}

		[Category(MS2)]
		[DisplayName("Microscans")]
		[DescriptionName("Microscans", typeof(CeresDescriptions))]
		[NumericCheck("1", "10", 0)]
		[ShowIf("ShowMicroscans")]
		public int Microscans
		{
			get { return m_parent.Microscans; }
			set { m_parent.Microscans = value; }
		}


		#endregion

		#region 'Focused Profile' related things

		[Browsable(false)]
		internal bool ShowSpectrumDataType
		{
			// Compared with the instrument default, not with a value stored on the action.
			get
			{
				// Profling needs to be shown if it differs from the default or for admins.
				return m_parent.UserRole == UserRole.Administrator || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault;
			}
		}

		[Category(MS2)]
		[DisplayName("Spectrum data type")]
		[DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
		[ShowIf("ShowSpectrumDataType")]
		public SpectrumDataType SpectrumDataType
		{
			// Forwards unchanged; the action owns the stored value and its backup.
			get { return m_parent.SpectrumDataType; }
			set { m_parent.SpectrumDataType = value; }
		}


		#endregion

	}
}
