/*
 * Exposes the settings of an FsAif_Aif action as property-grid properties, each reading and
 * writing straight through to the owning action, so the view holds no values of its own. The
 * constructor builds a mass range presenter and hands it the limit methods below as references, so
 * the presenter can ask for limits taken from the action's current FsAif_Fullscan compound master.
 * Recheck, called by the action after it is built and after its master or clone source changes,
 * copies the master's isolation range and clamps the action's scan range through that presenter.
 * Most properties are shown only when they differ from their default, or always for the demo user
 * role.
 */
using System;
using System.ComponentModel;
using Brimerel.MethodEditor.Ceres.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Ceres.FS_AIF
{
    /// <summary>
    /// This class provides the GUI for the FS-AIF.
    /// </summary>
    internal class FsAif_AifView : PrometheusActionView
    {
        #region fields
        /// <summary>
        /// The action that owns this view, set once in the constructor; every property, limit and
        /// Recheck goes through it.
        /// </summary>
        private FsAif_Aif m_parent;
        /// <summary>
        /// The cast throws InvalidCastException if the action's instrument values are not
        /// CeresValues.
        /// </summary>
        private CeresValues m_instrumentValues;
        /// <summary>
        /// Serves twice: it builds the scan range shown in the grid and clamps the stored range in
        /// Recheck.
        /// </summary>
        private IUiRange m_massFactory;
        #endregion

        #region construction and initialisation
        internal FsAif_AifView(FsAif_Aif parent)
        {
            m_parent = parent;
            m_instrumentValues = (CeresValues)m_parent.InstrumentValues;

            // The limits are passed as method groups, not as values, so a limit that depends on
            // the master follows later changes to the master.
            m_massFactory = new MassRangePresenterWithLowerCutOff(MassRangeMinimum, MassRangeMaximum, IsolationRangeMinimumCutOff, MinimumRangeWidth, m_instrumentValues.MassRangeFractionsRange, m_instrumentValues.MassRangeRatioMaximum, true);
        }

        [Browsable(false)]
        private decimal MassRangeMinimum()
        {
            // Lower scan limit: one fifteenth of the master's scan range end plus half the range
            // epsilon, rounded to the allowed fraction digits, but never below the instrument
            // minimum. With an end of 1500, an epsilon of 0.02 and 2 digits this gives 100 + 0.01
            // = 100.01. Math.Round without a mode rounds midpoints to even.
            if (m_parent != null)
            {
                FsAif_Fullscan fsAif = m_parent.CompoundMaster as FsAif_Fullscan;
                if (fsAif != null)
                {
                    return Math.Max(Math.Round(fsAif.MassRange.End / 15 + m_instrumentValues.MassRangeEpsilonRange / 2, m_instrumentValues.MassRangeFractionsRange), m_instrumentValues.MassRangeMinimum);
                }
            }
            // Used when there is no action or the master is not an FsAif_Fullscan.
            return m_instrumentValues.MassRangeMinimum;
        }

        [Browsable(false)]
        private decimal MassRangeMaximum()
        {
            // The upper limit does not depend on the master.
            return m_instrumentValues.ReducedMassRangeMaximum;
        }

        [Browsable(false)]
        private decimal IsolationRangeMinimumCutOff()
        {
            if (m_parent != null)
            {
                FsAif_Fullscan fsAif = m_parent.CompoundMaster as FsAif_Fullscan;
                if (fsAif != null)
                {
                    // The cut-off follows the master's scan start but is capped at the reduced
                    // maximum, so it never lies above the upper limit.
                    return Math.Min(fsAif.MassRange.Start, m_instrumentValues.ReducedMassRangeMaximum);
                }
            }
            return Math.Min(m_instrumentValues.MassRangeMinimum, m_instrumentValues.ReducedMassRangeMaximum);
        }

        [Browsable(false)]
        private decimal MinimumRangeWidth()
        {
            // The narrowest allowed scan range equals the isolation range switching span.
            return m_instrumentValues.IsolationRangeSwitchingSpan;
        }

        /// <summary>
        /// Does nothing unless the master is an FsAif_Fullscan.
        /// </summary>
        internal void Recheck()
        {
            // re-evaluating values
            var parent = m_parent;
            if (parent != null)
            {
                var fsAif = parent.CompoundMaster as FsAif_Fullscan;
                if (fsAif != null)
                {
                    // The isolation range is not edited here; it always mirrors the master's.
                    m_parent.IsolationRange.Set(fsAif.IsolationRange);
                    // ensure that the MassRange of the 'fsAif' stays within limits
                    decimal massRangeStart = m_parent.MassRange.Start;
                    decimal massRangeEnd = m_parent.MassRange.End;
                    // Check may move start and end in place to fit the limits above; the result is
                    // written back whether it changed or not.
                    m_massFactory.Check(ref massRangeStart, ref massRangeEnd, RangeEditBox.EditBoxCount);
                    // copy data to fsAif
                    parent.MassRange.Set(massRangeStart, massRangeEnd);
                }
            }
        }
        #endregion
        #region GUI properties

        ////*****************************************************************************************

        [Browsable(false)]
        internal bool ShowSourceEnergy
        {
            // The getter below turns a null energy into 0, so a null or zero energy hides the row
            // unless the user role is demo.
            get { return (SourceEnergy > 0) || m_parent.UserRole == UserRole.demo; }
        }

        /// <summary>
        /// Gets or sets(Internal only) the source energy.
        /// </summary>
        [Category("General")]
        [DisplayName("In-source CID")]
        [DescriptionName("In-source CID", typeof(CeresDescriptions))]
        [NumericCheck("0", "100", 1,
            Units = "eV", MinimumSubstitutes = "―;")]
        [ShowIf("ShowSourceEnergy")]
        [Lend(typeof(FsAif_FullscanView), ParentCollect = true)]
        public decimal? SourceEnergy
        {
            // A null energy on the action reads as 0, but the setter passes null on unchanged.
            get { var sourceEnergy = m_parent.SourceEnergy; return sourceEnergy.HasValue ? sourceEnergy.Value : 0; }
            set { m_parent.SourceEnergy = value; }
        }

        ////*****************************************************************************************

        [Category("AIF")]
        [DisplayName("Resolution")]
        [DescriptionName("Resolution", typeof(CeresDescriptions))]
        [NumericSelection(17500, "{0:N0}")]
        [NumericSelection(35000, "{0:N0}")]
        [NumericSelection(70000, "{0:N0}")]
        [Lend(typeof(FsAif_FullscanView), ParentCollect = true)]
        public decimal ResolutionAif
        {
            get { return m_parent.Resolution; }
            // The cast to int drops any fraction; the selection list offers only whole values.
            set { m_parent.Resolution = (int)value; }
        }

        /////*****************************************************************************************

        [Category("AIF")]
        [DisplayName("Scan range")]
        [DescriptionName("Scan range", typeof(CeresDescriptions))]
        [Lend(typeof(FsAif_FullscanView), ParentCollect = true)]
        public IUiRange MassRangeAif
        {
            // Each read builds a new presenter range from the action's mass range, so editing that
            // object does not change the action until it is assigned back through the setter.
            get { return m_massFactory.CreateFrom(m_parent.MassRange); }
            set
            {
                m_parent.MassRange.Set(value);
            }
        }

        /////*****************************************************************************************

        [Browsable(false)]
        internal decimal DefaultValueHcd { get { return FsAif_Aif.DefaultNce; } } // meta type AIF based NCE not yet supported

        /// <summary>
        /// The setter replaces the action's CollisionEnergies object; the default offered is
        /// DefaultNce, 30.
        /// </summary>
        [Category("AIF")]
        [DisplayName("(N)CE / stepped (N)CE")]
        [DescriptionName("(N)CE / stepped (N)CE", typeof(CeresDescriptions))]
        [Lend(typeof(FsAif_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValueFor(typeof(decimal), "DefaultValueHcd", Indirect = true)]
        [Editor(typeof(CollisionEnergyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Editor(typeof(Brimerel.MethodEditor.Ceres.Editors.CollisionEnergyConverter), typeof(System.ComponentModel.TypeConverter))]
        public CollisionEnergies HcdEnergyAif
        {
            get { return m_parent.HcdEnergies; }
            set { m_parent.HcdEnergies = value; }
        }

        /////*****************************************************************************************

        [Browsable(false)]
        private bool ShowAgcTarget
        {
            // The row is hidden while the target equals DefaultAgcTarget, 3000000, unless the user
            // role is demo.
            get { return (m_parent.AgcTarget != m_parent.DefaultAgcTarget) || m_parent.UserRole == UserRole.demo; }
        }

        [Category("AIF")]
        [DisplayName("AGC target")]
        [DescriptionName("AGC target", typeof(CeresDescriptions))]
        [NumericSelection(20000, "{0:0e0}")]
        [NumericSelection(50000, "{0:0e0}")]
        [NumericSelection(100000, "{0:0e0}")]
        [NumericSelection(200000, "{0:0e0}")]
        [NumericSelection(500000, "{0:0e0}")]
        [NumericSelection(1000000, "{0:0e0}")]
        [NumericSelection(3000000, "{0:0e0}")]
        [Lend(typeof(FsAif_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ShowIf("ShowAgcTarget")]
        public int AgcTargetAif
        {
            get { return m_parent.AgcTarget; }
            set { m_parent.AgcTarget = value; }
        }

        /////*****************************************************************************************

        [Browsable(false)]
        internal decimal MaxInjectTimeMaximum { get { return m_instrumentValues.MaxInjectTimeMaximum; } }

        [Browsable(false)]
        internal bool ShowMaxInjectTime
        {
            // The row is hidden while the time sits at its minimum, which the check shows as
            // "auto", unless the user role is demo. That minimum is the instrument minimum less
            // its epsilon, so it lies just below any real time.
            get { return !((MaxInjectTimeAif == MaxInjectTimeMinimum) && (m_parent.UserRole != UserRole.demo)); }
        }

        [Browsable(false)]
        internal decimal MaxInjectTimeMinimum { get { return m_parent.MaxInjectTimeMinimum; } }

        [Category("AIF")]
        [DisplayName("Maximum IT")]
        [DescriptionName("Maximum IT", typeof(CeresDescriptions))]
        [NumericCheck("MaxInjectTimeMinimum", "MaxInjectTimeMaximum", 0, Units = "ms;s=1000", MinimumSubstitutes = "auto;")]
        [Lend(typeof(FsAif_FullscanView), ParentCollect = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        [ShowIf("ShowMaxInjectTime")]
        public decimal MaxInjectTimeAif
        {
            // Goes through MaxInjectTimeAutoGui, not through the action's MaxInjectTime override.
            get { return m_parent.MaxInjectTimeAutoGui; }
            set { m_parent.MaxInjectTimeAutoGui = value; }
        }
        /////*****************************************************************************************

        [Browsable(false)]
        internal bool ShowMicroscans
        {
            // With one microscan the row is hidden unless the user role is demo.
            get { return (MicroscansAif > 1) || (m_parent.UserRole == UserRole.demo); }
        }

        [Category("AIF")]
        [DisplayName("Microscans")]
        [DescriptionName("Microscans", typeof(CeresDescriptions))]
        [NumericCheck("1", "10", 0)]
        [ShowIf("ShowMicroscans")]
        [Lend(typeof(FsAif_FullscanView), ParentCollect = true)]
        public int MicroscansAif
        {
            get { return m_parent.Microscans; }
            set { m_parent.Microscans = value; }
        }

        /////*****************************************************************************************

        [Browsable(false)]
        internal bool ShowSpectrumDataType
        {
            // Shown only when the type differs from the instrument default, or for the demo user
            // role.
            get { return (m_parent.UserRole == UserRole.demo) || (SpectrumDataTypeAif != m_instrumentValues.SpectrumDataTypeDefault); }
        }

        /// <summary>
        /// Gets or sets the spectrum data type (profile or centroid).
        /// </summary>
        [Category("AIF")]
        [DisplayName("Spectrum data type")]
        [DescriptionName("Spectrum data type", typeof(CeresDescriptions))]
        [ShowIf("ShowSpectrumDataType")]
        [Lend(typeof(FsAif_FullscanView), ParentCollect = true)]
        public SpectrumDataType SpectrumDataTypeAif
        {
            get { return m_parent.SpectrumDataType; }
            set { m_parent.SpectrumDataType = value; }
        }

        #endregion

        #region MS PlugableActionView stuff
        /// <summary>
        /// Pass *future* planed information to the user - optional feature
        /// </summary>
        /// <param name="reporter">The reporter to output information to.</param>
        public override void Inform(Reporter reporter)
        {
            // Always throws, so callers must not call Inform on this view.
            throw new NotImplementedException("This class should not have the need to implement this functionality.");
        }
        #endregion
        #region IPrometheusActionView Members

        /// <summary>
        /// The Core-Action of this Element-Pair.
        /// </summary>
        [Browsable(false)]
        public override PrometheusAction Node
        {
            // Gives the framework the action this view edits.
            get { return m_parent; }
        }
        #endregion
    }
}
