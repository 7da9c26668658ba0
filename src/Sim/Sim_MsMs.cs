namespace Brimerel.MethodEditor.Ceres.Sim
{
    using System;
    using System.Drawing;

    using global::Brimerel.MethodEditor.Generic;
    using global::Brimerel.MethodEditor.Link;
    using global::Brimerel.MethodEditor.Link.Data;
    using global::Brimerel.MethodEditor.Link.Toolbox;
    using global::Brimerel.MethodEditor.Link.Toolbox.Serialization;

    /// <summary>
    /// A Mass spectrometer action.
    /// </summary>
    internal class Sim_MsMs : CeresAction
    {
        /// <summary>
        /// Default NCE for dd-MS2
        /// </summary>
        internal static readonly decimal DefaultNce = 30m;

        /// <summary>
        /// The underfull ratio default is 1, as a plain decimal factor.
        /// </summary>
        internal static readonly decimal DefaultUnderfullRatio = 1m;
        private Sim_MsMsView m_view;

        /// <summary>
        /// Local copy of Parent/dd-MS2/master:
        /// - In case of a scan with dd-MS2 child, this is a reference to the master
        /// - In case of a MS2 scan, this is a reference to its parent, provided it is a master.
        /// </summary>
        private Sim_MsMs m_cloneSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="Sim_MsMs"/> class.
        /// </summary>
        internal Sim_MsMs(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
            // Relevant selects which elements are copied, checked and serialized. Subclasses trim
            // it after this constructor runs.
            Relevant = PrometheusElements.MaxInjectTimeAuto |
                PrometheusElements.SpecDataType |
                PrometheusElements.Mass | PrometheusElements.ChargeStates |
                PrometheusElements.Polarity |
                PrometheusElements.CollisionEnergyType | PrometheusElements.HigherChargeStates |
                PrometheusElements.DynamicExclusion | PrometheusElements.IsolationRange |
                PrometheusElements.Radius | PrometheusElements.IsolationOffset | PrometheusElements.StepEnergy |
                PrometheusElements.CollisionEnergies | PrometheusElements.AgcTarget | PrometheusElements.SourceEnergy |
                PrometheusElements.Inclusion | PrometheusElements.Exclusion | PrometheusElements.InclusionOutsideExclusion |
                PrometheusElements.MaxInjectTime | PrometheusElements.Loop_Count |
                PrometheusElements.LcHoldoff | PrometheusElements.DdMasterId | PrometheusElements.ExcludeIsotopes |
                PrometheusElements.MsxCount;

            m_view = new Sim_MsMsView(this);
            // Values are clamped to the instrument limits right after the view exists, before any
            // handler is attached.
            m_view.Recheck();

            ContentChanged += new EventHandler(Sim_MsMs_ContentChanged); 
            IsolationRange.Changed += new EventHandler(this.Range_Changed);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposeEvenManagedStuff">disposeEvenManagedStuff</param>
        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            if (disposeEvenManagedStuff)
            {
                // The link to the clone source is released first, so a master's events no longer
                // reach a disposed object.
                UnlinkCloneSource();
                try
                {
                    ContentChanged -= new EventHandler(Sim_MsMs_ContentChanged);
                    IsolationRange.Changed -= new EventHandler(Range_Changed);
                }
                catch
                {
                }
            }

            base.Dispose(disposeEvenManagedStuff);
        }

        private void Range_Changed(object sender, EventArgs e)
        {
            // While deserializing, the range is not yet complete, and clamping at that point would
            // alter values that are still loading.
            if (InDeserialization)
            {
                return;
            }

            m_view.Recheck();
        }

        /// <summary>
        /// Unlinks the CloneSource event and sets the local reference to <c>null</c>
        /// </summary>
        internal void UnlinkCloneSource()
        {
            // The field is cleared before handlers are removed, so a handler that fires during
            // removal sees no source.
            if (m_cloneSource != null)
            {
                Sim_MsMs cloneSource = m_cloneSource;
                m_cloneSource = null;
                if (cloneSource != null)
                {
                    try
                    {
                        cloneSource.Disposing -= new EventHandler(CloneSource_Disposing);
                        cloneSource.ContentChanged -= new EventHandler(CloneSource_ContentChanged);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Links the CloneSource event; also checks whether we're the master (in case no MS2 scan exists)
        /// </summary>
        internal void LinkCloneSource()
        {
            // Any previous master link is dropped, so the handlers are never attached twice.
            UnlinkCloneSource();

            Sim_Fullscan fullscan = Parent as Sim_Fullscan;
            if (fullscan != null)
            {
                // The master sits two levels up: the parent Sim_Fullscan, then that scan's own
                // Sim_Fullscan parent.
                fullscan = fullscan.Parent as Sim_Fullscan;
                if (fullscan != null)
                {
                    Sim_MsMs newMaster = fullscan.MsMs;
                    if (newMaster == this)
                    {
                        // We're the (or a possibly real) master: Nothing to do.
                        return;
                    }

                    // Linking is skipped during deserialization; FinishDeserialization calls this
                    // method again once the tree is complete.
                    if (newMaster != null && !InDeserialization)
                    {
                        // Control is cloned
                        newMaster.Disposing += new EventHandler(this.CloneSource_Disposing);
                        newMaster.ContentChanged += new EventHandler(CloneSource_ContentChanged);
                        m_cloneSource = newMaster;
                        // Copies the master's settings immediately, instead of waiting for its
                        // next change.
                        CloneSource_ContentChanged(newMaster);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the master has been disposed, this might be because it has been moved into another scan (maybe it's a Fullscan)
        /// </summary>
        /// <param name="sender">master</param>
        /// <param name="e">empty</param>
        private void CloneSource_Disposing(object sender, EventArgs e)
        {
            UnlinkCloneSource();
            // When the master is disposed, this clone is destroyed as well, so no orphaned copy
            // remains.
            Toolbox.Destroy(this);
        }

        /// <summary>
        /// Handles an update in the Clone source as well as the concrete MSMS itself
        /// </summary>
        /// <param name="master">dd-MS2 node which generated clone source event</param>
        private void CloneSource_ContentChanged(Sim_MsMs master)
        {
            #region Figure out if we're dd-MS2 and if we clone the right action

            Sim_MsMs expectedMaster = null;
            Sim_Fullscan fullscan = Parent as Sim_Fullscan;
            if (fullscan != null)
            {
                fullscan = fullscan.Parent as Sim_Fullscan;
                if (fullscan != null)
                {
                    expectedMaster = fullscan.MsMs;
                }
            }

            #endregion

            // The sender must still be the master found two levels up. Otherwise the link is stale
            // and gets dropped.
            if (master == null || master != expectedMaster)
            {
                UnlinkCloneSource();
            }
            else
            {
                // Polarity, the auto injection time and the runtime are excluded from the copy:
                // polarity is inverted on the next line, and the other two stay local.
                master.CopyRelevantData(this, Relevant & ~(PrometheusElements.Polarity | PrometheusElements.MaxInjectTimeAuto | PrometheusElements.Runtime));
                // Anything that is not Positive, including other enum values, becomes Positive.
                Polarity = (master.Polarity == InstrumentPolarity.Positive) ? InstrumentPolarity.Negative : InstrumentPolarity.Positive;
            }
        }

        private void CloneSource_ContentChanged(object sender, EventArgs e)
        {
            CloneSource_ContentChanged(sender as Sim_MsMs);
        }

        private void Parent_ContentChanged()
        {
            // A clone takes its settings from the master, so following the parent would overwrite
            // the copied values.
            if (InDeserialization || m_cloneSource != null)
            {
                return;
            }

            if (m_view != null)
            {
                m_view.Recheck();
            }

            Sim_Fullscan fullscan = Parent as Sim_Fullscan;
            if (fullscan != null)
            {
                // An unlinked confirmation scan follows its parent's polarity and in-source
                // energy.
                Polarity = fullscan.Polarity;
                SourceEnergy = fullscan.SourceEnergy;
            }
        }

        private void Parent_ContentChanged(object sender, EventArgs e)
        {
            Parent_ContentChanged();
        }

        private void Sim_MsMs_ContentChanged(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                // Edits propagate upward, so the parent scan and its views refresh.
                Parent.FireContentChanged();
            }
        }

        /// <summary>
        /// Gets the minimum of the maximum allowed value for an injection time. This
        /// is the instrument dependent minimum over all possible maximum injection times.
        /// </summary>
        public override decimal MaxInjectTimeMinimum
        {
            get
            {
                // Lowered by an epsilon so that a value exactly at the instrument minimum still
                // passes the range check.
                return this.InstrumentValues.MaxInjectTimeMinimum - this.InstrumentValues.MaxInjectTimeEpsilon;
            }
        }

        #region IPrometheusAction Members

        /// <summary>
        /// Sets/gets MaxInjectTime
        /// </summary>
        public override decimal MaxInjectTime // msec
        {
            get
            {
                // MaxInjectTime and MaxInjectTimeAuto share one stored value here.
                return MaxInjectTimeAuto;
            }

            set
            {
                MaxInjectTimeAuto = value;
            }
        }

        #endregion

        /// <summary>
        /// Gets the default system agc target.
        /// </summary>
        internal int DefaultAgcTarget
        {
            get
            {
                return 50000;
            }
        }

        internal decimal DefaultSteppedCollisionEnergy
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// Gets the default minimum agc target.
        /// </summary>
        internal int DefaultMinimumAgcTarget
        {
            get
            {
                return this.InstrumentValues.MinimumAgcTargetDefault;
            }
        }

        #region Strings

        #region Serialization

        /// <summary>
        /// Gets the name of the Xml.
        /// </summary>
        protected override string XmlName
        {
            get
            {
                // The XML tag identifies this type on load. Changing it breaks reading of saved
                // methods.
                return "Sim.MsMs.2";
            }
        }

        #endregion

        /// <summary>
        /// Gets the property Content of this object.
        /// </summary>
        public override IPrometheusActionView CoreView
        {
            get
            {
                return m_view;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this PrometheusAction inherits its parents master ID.
        /// This is always false for this action.
        /// </summary>
        protected override bool InheritParentsMasterId
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the plausibility level of this action.
        /// </summary>
        public override PrometheusElements Check
        {
            get
            {
                // Polarity is derived, either inverted or taken from the parent, and the master
                // scan is implicit, so neither is validated.
                return Relevant & ~(PrometheusElements.Polarity | PrometheusElements.MasterScan);
            }
        }

        #endregion

        /// <summary>
        /// The create new instance.
        /// </summary>
        /// <returns>
        /// A new Sim_MsMs
        /// </returns>
        protected override PrometheusAction CreateNewInstance()
        {
            return new Sim_MsMs(this.Toolbox, this.InstrumentValues);
        }

        /// <summary>
        /// Determines if this action can be collapsed into its parent.
        /// </summary>
        /// <returns>Returns <c>True</c> is the action is collapsible, <c>False</c> otherwise.</returns>
        public override bool CanCollapse()
        {
            return true;
        }

        /// <summary>
        /// Determines if this action can be expanded in its childs.
        /// </summary>
        /// <returns>Returns <c>True</c> is the action is expandable, <c>False</c> otherwise.</returns>
        public override bool CanExpand()
        {
            return false;
        }

        /// <summary>
        /// Determines if this action accepts a compound action as a child.
        /// </summary>
        /// <param name="orphan">
        /// The action to be inserted in this Swimlane
        /// </param>
        /// <returns>
        /// <c>True</c> if the given action is accepted, otherwise <c>False</c>.
        /// </returns>
        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }

        /// <summary>
        /// Gets/sets the parent of this Action.
        /// </summary>
        public override IAction Parent
        {
            get
            {
                return base.Parent;
            }

            set
            {
                // Any clone link belongs to the old position in the tree. It is relinked after the
                // new parent is set.
                UnlinkCloneSource(); // Only dd-MS2 have CloneSource, so we can always unlink it

                if (Parent != null)
                {
                    Parent.ContentChanged -= new EventHandler(this.Parent_ContentChanged);
                }

                base.Parent = value;

                if (Parent != null)
                {
                    Parent.ContentChanged += new EventHandler(this.Parent_ContentChanged);
                    // Parent values are applied immediately, without waiting for the parent's next
                    // change.
                    Parent_ContentChanged();
                }

                // Must run after base.Parent is set, because the master is looked up through the
                // new parent chain.
                LinkCloneSource();
            }
        }

        #region LinkGui

        /// <summary>
        /// Checks if this instance can be linked to the parent candidate.
        /// </summary>
        /// <param name="parentCandidate">
        /// The parent candidate.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate == null)
            {
                return false;
            }

            if (parentCandidate is Sim_Fullscan)
            {
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        ///  Returns if in given container the child can be accepted. 
        /// </summary>
        /// <param name="orphan">The child being asked if it can enter parent container.</param>
        /// <returns>
        /// Returns Accepted or Denied.
        /// </returns>
        public override bool Accepts(INode orphan)
        {
            return false;
        }

        /// <summary>
        /// Collapses the bounds of this Action, which is not drawn.
        /// </summary>
        /// <param name="upperLeft">The position of this Action.</param>
        public override void Layout(IPosition upperLeft)
        {
            // A -1..0 range on both axes gives an empty, off-screen box, so the action takes no
            // space in the diagram.
            var negRange = Toolbox.CreateRange(-1, 0);

            CoreBounds.RangeX = negRange;
            CoreBounds.RangeY = negRange;
            Bounds.RangeX = negRange;
            Bounds.RangeY = negRange;
        }

        /// <summary>
        /// Sets the values to their default values.
        /// </summary>
        public override void New()
        {
            using (GetDelayedUpdate())
            {
                base.New();
                // 30 matches DefaultNce.
                HcdEnergies = new CollisionEnergies(InstrumentValues, new[] { 30.0m });

                Resolution = 17500;
                AgcTarget = DefaultAgcTarget;
                // -1 stands for auto, mirroring the "auto" minimum substitute shown in the grid.
                MaxInjectTime = -1;
                DdMasterId = 0;
                IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
                IsolationRange.End = InstrumentValues.QuantIsolationWidthDefault;
                // Active for the whole method, from 0 up to the instrument's method-time maximum.
                Runtime.Set(0, InstrumentValues.MethodTimeMaximum);
                DefaultChargeState = 1;
                Inclusion = 1;

                Exclusion = 0;
                Loop_Count = 1;
                DynamicExclusion = -1;
                PickOtherIfIdle = 0;
                ExcludeIsotopes = 0;
                // Defaults do not count as user edits.
                ResetModified();
            }
        }

        #region Drawing

        /// <summary>
        /// The public name.
        /// </summary>
        /// <returns>
        /// The string.
        /// </returns>
        public override string PublicName
        {
            get
            {
                return "SIM confirmation component";
            }
        }

        /// <summary>
        /// Performs the necessary increments of the <paramref name="counter"/>
        /// </summary>
        /// <param name="counter">
        /// The counter for serialization.
        /// </param>
        public override void SerializationPrepare(ICounter counter)
        {
            base.SerializationPrepare(counter);

            var fullscan = Parent as Sim_Fullscan;
            if (fullscan != null)
            {
                // Records the parent's master ID, so the relation between master and dependent
                // scans survives serialization.
                DdMasterId = fullscan.MasterId;
            }
        }

        /// <summary>
        /// To restore the content of this object from a given serialiation dictionary.
        /// </summary>
        /// <param name="values">
        /// The Id-value pairs are the content to be interpreted by the object itself.
        /// </param>
        protected override void DeserializeValues(ISerializationDictionary values)
        {
            base.DeserializeValues(values);

            // Only the upper end is stored; the start is always the instrument's dummy width.
            IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
            ISerializationAttributes attributes;
            IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attributes, UnitsMz);
        }

        /// <summary>
        /// Invoked according to which object was assigned to it.
        /// </summary>
        /// <returns>
        /// The deserialized object has to check if it has all obligatory objects set to perform.
        /// </returns>
        public override bool FinishDeserialization()
        {
            base.FinishDeserialization();
            // Re-syncs with the parent first; the clone link then overrides parent values when a
            // master exists.
            Parent_ContentChanged();

            // Connect clone source if applicable
            LinkCloneSource();

            return true;
        }

        /// <summary>
        /// Let the subclasses paint the link between 'parent' and 'child' in the scale 'scale' into the graphics area.
        /// </summary>
        /// <param name="g">
        /// The graphics area into which the link between 'parent' and 'child' has to be painted.
        /// </param>
        /// <param name="parent">
        /// The TopLevelNode owning the 'child'.
        /// </param>
        /// <param name="child">
        /// The TopLevelNode to which the 'parent' wants to connect to.
        /// </param>
        /// <param name="region">
        /// The <see cref="Region"/> in which the <see cref="IAction"/> has to check drawing.
        /// </param>
        /// <param name="scale">
        /// To apply for this <see cref="IAction"/>'s drawing.
        /// </param>
        public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
        {
        }

        /// <summary>
        /// Let the subclasses paint themselves into the graphics area.
        /// </summary>
        /// <param name="g">
        /// The graphics area into which the node has to be painted.
        /// </param>
        /// <param name="node">
        /// The node itself.
        /// </param>
        /// <param name="region">
        /// The <see cref="Region"/> in which the <see cref="IAction"/> has to check drawing.
        /// </param>
        /// <param name="scale">
        /// To apply for this <see cref="IAction"/>'s drawing.
        /// </param>
        public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
        {
        }

        /// <summary>
        /// Let the subclasses paint themselves into the graphics area.
        /// </summary>
        /// <param name="g">
        /// The graphics area into which the node has to be painted.
        /// </param>
        /// <param name="node">
        /// The node itself, which ConnectionPoint to the Parent is desired.
        /// </param>
        /// <param name="position">
        /// The <see cref="IArea"/> in which the <see cref="IAction"/> has to check drawing.
        /// </param>
        /// <param name="scale">
        /// To apply for this <see cref="IAction"/>'s drawing.
        /// </param>
        public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
        {
        }
        #endregion
    }
}
