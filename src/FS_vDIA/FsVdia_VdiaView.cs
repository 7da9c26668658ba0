/*
 * Presents one vDIA scan's settings in a property grid, reading and writing each value straight
 * through to the owning FsVdia_Vdia. Every property is lent to the Fullscan view, and several are
 * shown only when they differ from a default or the user has the developer role. Isolation ranges
 * 2 to 8 address sibling scans by their 1-based position in the Fullscan master's compound
 * children, and the segment count resizes that list. Setting the first mass, which also follows
 * every isolation range change, ends in Recheck. Recheck clamps the isolation range to instrument
 * limits and derives the scan's mass range from it.
 */
using System;
using System.Drawing.Design;
using System.Linq;
using Brimerel.MethodEditor.Ceres.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Generic.Tools;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Ceres.FS_vDIA
{
    /// <summary>
    /// Holds no scan values of its own; everything is stored on the parent scan or its siblings.
    /// </summary>
    internal class FsVdia_VdiaView : PrometheusActionView
    {
        #region Constructor

        private FsVdia_Vdia m_parent;
        /// <summary>
        /// A direct cast, so the parent's instrument values must be CeresValues or construction
        /// throws InvalidCastException.
        /// </summary>
        private CeresValues m_instrumentValues;
        /// <summary>
        /// Turns stored ranges into editable range objects bounded by the limit methods below.
        /// </summary>
        private IUiRange m_massFactory;

        internal FsVdia_VdiaView(FsVdia_Vdia parent)
        {
            m_parent = parent;
            m_instrumentValues = (CeresValues)m_parent.InstrumentValues;
            // The limit methods are passed as delegates, so the presenter can query the current
            // instrument values instead of numbers captured here.
            m_massFactory = new MassRangePresenterWithLowerCutOff(
                MassRangeMinimum,
                MassRangeMaximum,
                IsolationRangeMinimumCutOff,
                MinimumRangeWidth,
                m_instrumentValues.MassRangeFractionsRange,
                m_instrumentValues.MassRangeRatioMaximum,
                true);
        }

        #endregion

        #region Global

        [System.ComponentModel.Browsable(false)]
        private decimal MassRangeMinimum()
        {
            return m_instrumentValues.MassRangeMinimum;
        }

        [System.ComponentModel.Browsable(false)]
        private decimal MassRangeMaximum()
        {
            return m_instrumentValues.ReducedMassRangeMaximum;
        }

        [System.ComponentModel.Browsable(false)]
        private decimal IsolationRangeMinimumCutOff()
        {
            // Caps the lower cutoff at the reduced maximum, so the cutoff never lies above the top
            // of the allowed range.
            return Math.Min(m_instrumentValues.IsolationRangeMinimumCutOff, m_instrumentValues.ReducedMassRangeMaximum);
        }

        [System.ComponentModel.Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            return m_instrumentValues.IsolationRangeSwitchingSpan;
        }

        /// <summary>
        /// Brings the isolation range inside instrument limits, then sets the mass range from a
        /// start mass up to the clamped isolation end.
        /// </summary>
        internal void Recheck()
        {
            if (m_parent != null)
            {
                decimal isolationStart = m_parent.IsolationRange.Start;
                decimal isolationEnd = m_parent.IsolationRange.End;

                // Clamps both ends, e.g. a stored start below MassRangeMinimum is raised to that
                // minimum.
                isolationStart = Math.Max(isolationStart, MassRangeMinimum());
                isolationEnd = Math.Min(isolationEnd, MassRangeMaximum());
                m_parent.IsolationRange.Set(isolationStart, isolationEnd);

                // A first mass of 0 means the start is derived: one fifteenth of the isolation
                // end, but never below 50. An end of 900 gives 60, and an end of 600 gives 50.
                decimal start =
                    m_parent.DdFirstMass == 0 ?
                        Math.Max(50, isolationEnd / 15) :
                        m_parent.DdFirstMass;
                // MassRangeFractionsRange is used as the number of decimal places.
                start = Math.Round(start, m_parent.InstrumentValues.MassRangeFractionsRange);

                // Nudges a start that was rounded down. With an end of 1001 and one decimal place,
                // 1001/15 is about 66.733 and rounds to 66.7; that is below 66.733 and below an
                // isolation start of 400, so epsilon is added.
                if (start < (m_parent.IsolationRange.End / 15) && (start < m_parent.IsolationRange.Start))
                {
                    start += m_parent.InstrumentValues.MassRangeEpsilonRange;
                }

                // The mass range always ends where the clamped isolation range ends.
                m_parent.MassRange.Set(
                    start,
                    isolationEnd);
            }
        }

        #endregion

        #region Source Energy

        [System.ComponentModel.Browsable(false)]
        internal bool ShowSourceEnergy
        {
            get
            {
                // Hidden at 0 unless the user is a developer.
                return (SourceEnergy > 0) ||
                       (m_parent.UserRole == UserRole.Developer);
            }
        }

        [System.ComponentModel.Category("General")]
        [System.ComponentModel.DisplayName("In-source CID")]
        [DescriptionName("In-source CID", typeof(CeresDescriptions))]
        [NumericCheck("0", "100", 1, Units = "eV", MinimumSubstitutes = "―;")]
        [ShowIf("ShowSourceEnergy")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        public decimal? SourceEnergy
        {
            get
            {
                // A null energy reads as 0, so the grid never gets null, but the setter still
                // stores whatever it is given.
                return m_parent.SourceEnergy ?? 0;
            }

            set
            {
                m_parent.SourceEnergy = value;
            }
        }

        #endregion
     
        #region Resolution

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("Resolution")]
        [DescriptionName("Resolution", typeof(CeresDescriptions))]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        public decimal ResolutionDia
        {
            get
            {
                return m_parent.Resolution;
            }

            set
            {
                // The cast truncates any fractional part.
                m_parent.Resolution = (int)value;
            }
        }
    
        #endregion
    
        #region Range Count

        /// <summary>
        /// A 1-based lookup: Component(2) is the master's second child. Returns null without a
        /// Fullscan master, when the index exceeds the child count, or when the child is not a
        /// vDIA.
        /// </summary>
        internal FsVdia_Vdia Component(int index)
        {
            FsVdia_Fullscan master = m_parent.CompoundMaster as FsVdia_Fullscan;

            if (master != null && master.CompoundChildren.Count >= index)
            {
                return master.CompoundChildren[index - 1] as FsVdia_Vdia;
            }

            return null;
        }

        [System.ComponentModel.Browsable(false)]
        internal bool ShowRangeCount
        {
            get
            {
                // A single segment is hidden unless the user is a developer.
                return (RangeCount > 1) || m_parent.UserRole == UserRole.Developer;
            }
        }

        /// <summary>
        /// RefreshProperties.All rebuilds the grid, so the isolation range rows whose ShowIf checks
        /// read this count appear or disappear with it.
        /// </summary>
        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("# vDIA segments")]
        [DescriptionName("# vDIA segments", typeof(CeresDescriptions))]
        [NumericCheck("2", "8", 0, MinimumSubstitutes = "2;")]
        [ShowIf("ShowRangeCount")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        public int RangeCount
        {
            get
            {
                // The count is the master's number of compound children, including non-vDIA ones;
                // 0 when the scan is not under a Fullscan.
                FsVdia_Fullscan master = m_parent.CompoundMaster as FsVdia_Fullscan;

                if (master != null)
                {
                    return master.CompoundChildren.Count;
                }

                return 0;
            }

            set
            {
                FsVdia_Fullscan master = m_parent.CompoundMaster as FsVdia_Fullscan;

                if (master != null)
                {
                    // Resizing is delegated to the master; without a master the value is dropped.
                    master.SetCompoundChildren(value);
                }
            }
        }

        #endregion
 
        #region Isolation Range

        /// <summary>
        /// Edits this scan's own range when there is exactly one segment; IsolationRange1 edits the
        /// same range when there are more.
        /// </summary>
        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("vDIA isolation range")]
        [DescriptionName("vDIA isolation range", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.Equal, "1")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        public IUiRange IsolationRangeDia
        {
            get
            {
                return m_massFactory.CreateFrom(m_parent.IsolationRange);
            }

            set
            {
                // A shorter range can lower DdFirstMassMaximum, so the first mass is clamped
                // again. Assigning through DdFirstMassDia also runs Recheck.
                m_parent.IsolationRange.Set(value);
                DdFirstMassDia = Math.Min(DdFirstMassDia, DdFirstMassMaximum);
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("vDIA isolation range 1")]
        [DescriptionName("vDIA isolation range 1", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThan, "1")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        public IUiRange IsolationRange1
        {
            get
            {
                // Same range as IsolationRangeDia, under the label used when several segments are
                // listed.
                return m_massFactory.CreateFrom(m_parent.IsolationRange);
            }

            set
            {
                m_parent.IsolationRange.Set(value);
                DdFirstMassDia = Math.Min(DdFirstMassDia, DdFirstMassMaximum);
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("vDIA isolation range 2")]
        [DescriptionName("vDIA isolation range 2", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "2")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        public IUiRange IsolationRange2
        {
            get
            {
                // ShowIf hides this row below 2 segments, the case in which Component(2) finds no
                // child.
                return m_massFactory.CreateFrom(Component(2).IsolationRange);
            }

            set
            {
                // Writes to the sibling scan, not to this view's parent.
                Component(2).IsolationRange.Set(value);
                DdFirstMassDia = Math.Min(DdFirstMassDia, DdFirstMassMaximum);
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("vDIA isolation range 3")]
        [DescriptionName("vDIA isolation range 3", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "3")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        public IUiRange IsolationRange3
        {
            get
            {
                // Same pattern as range 2, addressing the master's third child.
                return m_massFactory.CreateFrom(Component(3).IsolationRange);
            }

            set
            {
                Component(3).IsolationRange.Set(value);
                DdFirstMassDia = Math.Min(DdFirstMassDia, DdFirstMassMaximum);
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("vDIA isolation range 4")]
        [DescriptionName("vDIA isolation range 4", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "4")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        public IUiRange IsolationRange4
        {
            get
            {
                // Addresses the fourth child; shown from 4 segments up.
                return m_massFactory.CreateFrom(Component(4).IsolationRange);
            }

            set
            {
                Component(4).IsolationRange.Set(value);
                DdFirstMassDia = Math.Min(DdFirstMassDia, DdFirstMassMaximum);
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("vDIA isolation range 5")]
        [DescriptionName("vDIA isolation range 5", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "5")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        public IUiRange IsolationRange5
        {
            get
            {
                // Addresses the fifth child; shown from 5 segments up.
                return m_massFactory.CreateFrom(Component(5).IsolationRange);
            }

            set
            {
                Component(5).IsolationRange.Set(value);
                DdFirstMassDia = Math.Min(DdFirstMassDia, DdFirstMassMaximum);
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("vDIA isolation range 6")]
        [DescriptionName("vDIA isolation range 6", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "6")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        public IUiRange IsolationRange6
        {
            get
            {
                // Addresses the sixth child; shown from 6 segments up.
                return m_massFactory.CreateFrom(Component(6).IsolationRange);
            }

            set
            {
                Component(6).IsolationRange.Set(value);
                DdFirstMassDia = Math.Min(DdFirstMassDia, DdFirstMassMaximum);
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("vDIA isolation range 7")]
        [DescriptionName("vDIA isolation range 7", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "7")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        public IUiRange IsolationRange7
        {
            get
            {
                // Addresses the seventh child; shown from 7 segments up.
                return m_massFactory.CreateFrom(Component(7).IsolationRange);
            }

            set
            {
                Component(7).IsolationRange.Set(value);
                DdFirstMassDia = Math.Min(DdFirstMassDia, DdFirstMassMaximum);
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("vDIA isolation range 8")]
        [DescriptionName("vDIA isolation range 8", typeof(CeresDescriptions))]
        [ShowIf("RangeCount", ShowIfComparison.GreaterThanOrEqual, "8")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        public IUiRange IsolationRange8
        {
            get
            {
                // Addresses the eighth child, the highest count that NumericCheck on RangeCount
                // allows.
                return m_massFactory.CreateFrom(Component(8).IsolationRange);
            }

            set
            {
                Component(8).IsolationRange.Set(value);
                DdFirstMassDia = Math.Min(DdFirstMassDia, DdFirstMassMaximum);
            }
        }

        #endregion

        #region Collision Energy

        /// <summary>
        /// Looked up by name through DefaultValueFor on HcdEnergyDia.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        internal decimal DefaultValueHcd
        {
            get
            {
                return FsVdia_Vdia.DefaultNce;
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(CeresDescriptions))]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [System.ComponentModel.Editor(typeof(CollisionEnergyEditor), typeof(UITypeEditor))]
        [System.ComponentModel.Editor(typeof(Brimerel.MethodEditor.Ceres.Editors.CollisionEnergyConverter), typeof(System.ComponentModel.TypeConverter))]
        public CollisionEnergies HcdEnergyDia
        {
            get
            {
                // Reads and writes the parent's energies object directly; editing happens through
                // CollisionEnergyEditor and its converter.
                return m_parent.HcdEnergies;
            }

            set
            {
                m_parent.HcdEnergies = value;
            }
        }

        #endregion
     
        #region First Scan

        /// <summary>
        /// Lower bound for the first mass, named in NumericCheck on DdFirstMassDia.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public decimal DdFirstMassMinimum
        {
            get
            {
                return m_instrumentValues.DdFirstMassMinimum;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public decimal DdFirstMassMaximum
        {
            get
            {
                // Starts at the minimum, so the result is never below it unless the instrument cap
                // is lower.
                decimal maximum = DdFirstMassMinimum;
                FsVdia_Fullscan master = m_parent.CompoundMaster as FsVdia_Fullscan;

                if (master != null)
                {
                    foreach (IAction child in master.CompoundChildren)
                    {
                        FsVdia_Vdia vdiaChild = child as FsVdia_Vdia;

                        if (vdiaChild != null)
                        {
                            // Each segment allows a first mass up to its isolation end minus the
                            // switching span. With ends of 600 and 1000 and a span of 20, the
                            // maximum becomes 980.
                            maximum = Math.Max(maximum, vdiaChild.IsolationRange.End - MinimumRangeWidth());
                        }
                    }
                }

                // The instrument's Ceres first mass limit caps the result.
                return Math.Min(maximum, m_instrumentValues.CeresDdFirstMassMaximum);
            }
        }

        /// <summary>
        /// The bounds are property names, resolved on this view when the value is checked.
        /// </summary>
        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("Fixed first mass")]
        [DescriptionName("Fixed first mass", typeof(CeresDescriptions))]
        [NumericCheck("DdFirstMassMinimum", "DdFirstMassMaximum", 1, Substitutes = "―=0;=0;dynamic first mass=0", Units = "m/z")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        public decimal DdFirstMassDia
        {
            get
            {
                return m_parent.DdFirstMass;
            }

            set
            {
                m_parent.DdFirstMass = value;
                // Storing the value and then calling Recheck keeps the mass range start in step; a
                // value of 0 makes Recheck derive the start.
                Recheck();
            }
        }

        #endregion

        #region AGC Target

        [System.ComponentModel.Browsable(false)]
        private bool ShowAgcTarget
        {
            get
            {
                // Shown when the target differs from the parent's default, or to developers.
                return (AgcTargetDia != m_parent.DefaultAgcTarget) ||
                       (m_parent.UserRole == UserRole.Developer);
            }
        }

        /// <summary>
        /// The preset targets are formatted as a mantissa and exponent, e.g. 200000 shows as 2e5.
        /// </summary>
        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("AGC target")]
        [DescriptionName("AGC target", typeof(CeresDescriptions))]
        [NumericSelection(20000, "{0:0e0}")]
        [NumericSelection(50000, "{0:0e0}")]
        [NumericSelection(100000, "{0:0e0}")]
        [NumericSelection(200000, "{0:0e0}")]
        [NumericSelection(500000, "{0:0e0}")]
        [NumericSelection(1000000, "{0:0e0}")]
        [NumericSelection(3000000, "{0:0e0}")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        [ShowIf("ShowAgcTarget")]
        public int AgcTargetDia
        {
            get
            {
                return m_parent.AgcTarget;
            }

            set
            {
                m_parent.AgcTarget = value;
            }
        }

        #endregion
     
        #region IT

        [System.ComponentModel.Browsable(false)]
        internal decimal MaxInjectTimeMaximum
        {
            get
            {
                // Upper bound for Maximum IT, named in its NumericCheck.
                return m_instrumentValues.MaxInjectTimeMaximum;
            }
        }

        [System.ComponentModel.Browsable(false)]
        internal bool ShowMaxInjectTime
        {
            get
            {
                // Hidden while the value equals its minimum, unless the user is a developer.
                return
                    m_parent.UserRole == UserRole.Developer ||
                    (MaxInjectTimeDia != MaxInjectTimeMinimum);
            }
        }

        [System.ComponentModel.Browsable(false)]
        internal decimal MaxInjectTimeMinimum
        {
            get
            {
                // Lower bound for Maximum IT; its display text comes from MinimumSubstitutes.
                return m_parent.MaxInjectTimeMinimum;
            }
        }

        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT", typeof(CeresDescriptions))]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.Repaint)]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTimeDia
        {
            get
            {
                // Maps to MaxInjectTimeAutoGui on the parent.
                return m_parent.MaxInjectTimeAutoGui;
            }

            set
            {
                m_parent.MaxInjectTimeAutoGui = value;
            }
        }

        #endregion
    
        #region Microscans

        [System.ComponentModel.Browsable(false)]
        internal bool ShowMicroscans
        {
            get
            {
                // A single microscan is hidden unless the user is a developer.
                return MicroscansDia > 1 ||
                       m_parent.UserRole == UserRole.Developer;
            }
        }

        /// <summary>
        /// NumericCheck limits microscans to 1 to 10 with no decimals.
        /// </summary>
        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("Microscans")]
        [DescriptionName("Microscans", typeof(CeresDescriptions))]
        [NumericCheck("1", "10", 0)]
        [ShowIf("ShowMicroscans")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        public int MicroscansDia
        {
            get
            {
                return m_parent.Microscans;
            }

            set
            {
                m_parent.Microscans = value;
            }
        }

        #endregion
 
        #region Spectrum Data Type

        [System.ComponentModel.Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            get
            {
                // Hidden at the instrument's default data type unless the user is a developer.
                return m_parent.UserRole == UserRole.Developer || SpectrumDataTypeDia != m_instrumentValues.SpectrumDataTypeDefault;
            }
        }
    
        [System.ComponentModel.Category("variable DIA")]
        [System.ComponentModel.DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
        [ShowIf("ShowSpectrumDataType")]
        [Lend(typeof(FsVdia_FullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataTypeDia
        {
            get
            {
                return m_parent.SpectrumDataType;
            }

            set
            {
                m_parent.SpectrumDataType = value;
            }
        }

        #endregion
     
        #region Inform

        /// <summary>
        /// Throws NotImplementedException on every call, so reporting must not go through this
        /// view.
        /// </summary>
        public override void Inform(Reporter reporter)
        {
            throw new NotImplementedException("This class should not have the need to implement this functionality.");
        }

        #endregion
     
        #region Implementation of the Abstract Base Class

        [System.ComponentModel.Browsable(false)]
        public override PrometheusAction Node
        {
            // The scan that this view edits and that its own-scan properties write to.
            get
            {
                return m_parent;
            }
        }

        #endregion
     }
}
