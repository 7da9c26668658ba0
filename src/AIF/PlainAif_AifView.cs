/*
 * Presents a PlainAif_Aif in a property grid, passing each property straight through to the
 * experiment and grouping them under General and AIF. Several fields carry ShowIf conditions that
 * hide them unless the user role is Application or the value differs from its default or minimum.
 * The scan range editor is built with delegate-based limits that read the instrument values on
 * each use. Inform writes the same properties into a report, in the same two groups.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Schema;

using ME.ILink;

using Brimerel.MethodEditor.Generic;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Controls;
using Brimerel.MethodEditor.Link.Controls.EditorControls;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Reports;
using Brimerel.MethodEditor.Link.Templates;
using Brimerel.MethodEditor.Link.Toolbox;

using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.AlignmentAttributes;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Ceres;
using Brimerel.MethodEditor.Ceres.Editors;

namespace Brimerel.MethodEditor.Ceres.AIF
{
    /// <summary>
    /// Categories are sorted General first, then AIF.
    /// </summary>
    [CategorySort(PlainAif_AifView.GEN + ";" + PlainAif_AifView.AIF)]
    internal class PlainAif_AifView : PrometheusActionView
    {
        internal const string GEN = "General";
        internal const string AIF = "AIF";

        private PlainAif_Aif m_parent;
        private IUiRange m_massFactory;
        private CeresValues m_instrumentValues;
        private Brimerel.MethodEditor.Ceres.Editors.ChargeSetConverter m_chargeStateConverter = new Brimerel.MethodEditor.Ceres.Editors.ChargeSetConverter();

        internal PlainAif_AifView(PlainAif_Aif parent)
        {
            m_parent = parent;
            m_instrumentValues = (CeresValues)m_parent.InstrumentValues;
            // Limits are passed as delegates wrapped in ValueProxy, so each use reads the
            // instrument's current values rather than a copy taken here.
            m_massFactory = new MassRangePresenterWithLowerCutOff(
                new ValueProxy(MassRangeMinimum),
                new ValueProxy(MassRangeMaximum),
                new ValueProxy(IsolationRangeMinimumCutOff),
                new ValueProxy(MinimumRangeWidth),
                m_instrumentValues.MassRangeFractionsRange,
                m_instrumentValues.MassRangeRatioMaximum,
                true);
        }

        [Browsable(false)]
        private decimal MassRangeMinimum() { return m_instrumentValues.MassRangeMinimum; }

        [Browsable(false)]
        private decimal MassRangeMaximum() { return  m_instrumentValues.MassRangeMaximum; }

        /// <summary>
        /// Keeps the cutoff within the scan maximum; for example, a cutoff of 2500 with a maximum
        /// of 2000 gives 2000.
        /// </summary>
        [Browsable(false)]
        private decimal IsolationRangeMinimumCutOff()
        { return Math.Min(m_instrumentValues.IsolationRangeMinimumCutOff, MassRangeMaximum()); }

        [Browsable(false)]
        private decimal MinimumRangeWidth()
        { return m_instrumentValues.IsolationRangeSwitchingSpan; }

        [Category(GEN)]
        [DisplayName("Polarity")]
        [DescriptionName("Polarity", typeof(CeresDescriptions))]
        public Generic.PolaritySwitching Polarity
        {
            get
            {return m_parent.PolaritySwitching;}
            // Goes through PolaritySwitching, so a change takes effect only on the experiment
            // head.
            set { m_parent.PolaritySwitching = value; }
        }

        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            // Shown when an energy above zero is set or the user role is Application.
            get
            { return (SourceEnergy > 0.0M) || (m_parent.UserRole == UserRole.Application); }
        }

        [Category(GEN)]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID", typeof(CeresDescriptions))]
        [NumericCheck("0", "100", 1, Units = "eV", MinimumSubstitutes = "―;")]
        [ShowIf("ShowSourceEnergy")]
        public decimal? SourceEnergy
        {
            // A null energy is shown as 0, which the minimum substitute displays as a dash.
            get
            { return m_parent.SourceEnergy ?? 0.0M; }
            set
            { m_parent.SourceEnergy = value; }
        }

        [Category(AIF)]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution", typeof (CeresDescriptions))]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        public decimal Resolution
        {
            get
            {return m_parent.Resolution;}
            // The cast truncates, so 17500.9 is stored as 17500.
            set
            {m_parent.Resolution = (int) value;}
        }


        [Category(AIF)]
        [DisplayName("Scan range")]
        [DescriptionName("Scan range Wide", typeof(CeresDescriptions))]
        [RefreshProperties(RefreshProperties.Repaint)]
        public IUiRange MassRange
        {
            get
            { return m_massFactory.CreateFrom(m_parent.MassRange); }
            set
            { m_parent.MassRange.Set(value); }
        }

        [Browsable(false)]
        internal decimal DefaultValueHcd
        { get { return PlainAif_Aif.DefaultNce; } }

        [Category(AIF)]
        [DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(CeresDescriptions))]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
        [Editor(typeof(Brimerel.MethodEditor.Ceres.Editors.CollisionEnergyConverter), typeof(TypeConverter))]
        public CollisionEnergies HcdEnergy
        {
            get { return m_parent.HcdEnergies; }
            set {m_parent.HcdEnergies = value;}
        }

        [Browsable(false)]
        internal bool ShowAgcTarget
        {
            // Shown when the target differs from 3,000,000 or the user role is Application.
            get { return AgcTarget != m_parent.DefaultAgcTarget || m_parent.UserRole == UserRole.Application;}
        }

        [Category(AIF)]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target", typeof (CeresDescriptions))]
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
            get { return m_parent.AgcTarget; }
            set { m_parent.AgcTarget = value; }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            get
            { return m_instrumentValues.MaxInjectTimeMaximum; }
        }

        [Browsable(false)]
        internal bool ShowMaxInjectTime
        {
            // Hidden while at its minimum, which displays as auto, unless the user role is
            // Application.
            get { return m_parent.UserRole == UserRole.Application || MaxInjectTime != MaxInjectTimeMinimum; }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum
        {
            get {return m_parent.MaxInjectTimeMinimum;}
        }

        [Category(AIF)]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT", typeof (CeresDescriptions))]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTime
        {
            // Uses MaxInjectTimeAutoGui rather than the experiment's MaxInjectTime property.
            get
            { return m_parent.MaxInjectTimeAutoGui; }
            set
            { m_parent.MaxInjectTimeAutoGui = value; }
        }

        [Browsable(false)]
        internal bool ShowMicroscans
        {
            // Shown when more than one microscan is set or the user role is Application.
            get { return Microscans > 1 || m_parent.UserRole == UserRole.Application;}
        }

        [Category(AIF)]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans", typeof (CeresDescriptions))]
        [NumericCheck("1", "10")]
        [ShowIf("ShowMicroscans")]
        public int Microscans
        {
            get {return m_parent.Microscans;}
            set {m_parent.Microscans = value;}
        }

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // Shown for the Application role or when the type differs from the instrument
                // default.
                return m_parent.UserRole == UserRole.Application
                    || SpectrumDataType != m_instrumentValues.SpectrumDataTypeDefault;
            }
        }

        [Category(AIF)]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
        [ShowIf("ShowSpectrumDataType")]
        public SpectrumDataType SpectrumDataType
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }

        public override void Inform(Brimerel.MethodEditor.Generic.Reporter.Reporter reporter)
        {
            // Report order: the General group with polarity, given as current value against
            // backup, and source energy, then the AIF group with the scan values.
            reporter.StackNewGroups(GEN);
            reporter.AddValue(this, "Polarity", m_parent.PolaritySwitching, m_parent.PolaritySwitchingBackup);
            reporter.AddValue("SourceEnergy", PrometheusElements.SourceEnergy);

            reporter.PopStackNewGroups(AIF);
            reporter.AddValue("Resolution", PrometheusElements.Resolution);
            reporter.AddValue("MassRange", PrometheusElements.ScanRange);
            reporter.AddValue("HcdEnergy", PrometheusElements.Dissociation);
            reporter.AddValue("AgcTarget", PrometheusElements.AgcTarget);
            // Maximum IT is reported together with its lower and upper bounds.
            reporter.AddValue("MaxInjectTime", PrometheusElements.MaxInjectTime, MaxInjectTimeMinimum, MaxInjectTimeMaximum);
            reporter.AddValue("Microscans", PrometheusElements.Microscans);
            reporter.AddValue("SpectrumDataType", PrometheusElements.DataType);
        }

        [Browsable(false)]
        public override PrometheusAction Node
        {
            // The edited node is the experiment this view was created for.
            get
            { return m_parent; }
        }
    }
}
