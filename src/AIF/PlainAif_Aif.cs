/*
 * Defines the AIF canned experiment, which fragments all ions over the whole scan range, and
 * implements polarity switching by pairing an experiment head with a child copy of the same type.
 * Setting the head's polarity state to switching creates the copy through the toolbox. The copy's
 * Parent setter then subscribes it to the head's ContentChanged and Disposing events, so each head
 * change is copied over with the polarity flipped, and disposing the head destroys the copy. Only
 * the head exposes a property view, paints itself and reacts to polarity settings, while a copy
 * reports itself as disabled. A MassRange.Changed subscription made in the constructor keeps the
 * isolation range equal to the mass range.
 */
using System;
using System.Drawing;
using System.Xml.Schema;

using ME.ILink;

using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Templates;
using Brimerel.MethodEditor.Link.Toolbox;

using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Generic.AlignmentAttributes;
using Brimerel.MethodEditor.Ceres;
using Brimerel.MethodEditor.Ceres.Editors;
using Brimerel.MethodEditor.Ceres.FS;

namespace Brimerel.MethodEditor.Ceres.AIF
{
    internal class PlainAif_Aif
        : CannedExperiment
        , IGanttItem
    {
        /// <summary>
        /// Property view created once per instance; CoreView hands it out only while this instance
        /// is the experiment head.
        /// </summary>
        private PlainAif_AifView m_view;
        internal const string ExperimentName = "AIF";
        internal const string Templates = "General";
        internal const decimal DefaultNce = 30.0M;

        internal PlainAif_Aif(IToolbox toolbox, Generic.InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues, Brimerel.Prometheus.Resources.MethodAif)
        {
            // Elements this experiment carries; the same mask, minus Polarity, selects what a
            // polarity copy takes over from its head in CloneSource_ContentChanged.
            Relevant = PrometheusElements.MassRange
                       | PrometheusElements.HcdEnergy
                       | PrometheusElements.AgcTarget
                       | PrometheusElements.MaxInjectTime
                       | PrometheusElements.Microscans
                       | PrometheusElements.Resolution
                       | PrometheusElements.Polarity
                       | PrometheusElements.SpectrumDataType
                       | PrometheusElements.SourceEnergy;
            CloneSource = null;
            m_view = new PlainAif_AifView(this);
            // Removed again in Dispose, so the instance does not stay subscribed to its own range
            // after disposal.
            MassRange.Changed += MassRange_Changed;
        }

        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            if (disposeEvenManagedStuff)
            {
                // Unsubscribing is wrapped so that a failure here cannot stop the clone-source
                // unlink and the base disposal that follow.
                try
                {
                    MassRange.Changed -= MassRange_Changed;
                }
                catch { }
                UnlinkCloneSource();
            }
            base.Dispose(disposeEvenManagedStuff);
        }

        public override object Clone()
        {
            var clone = base.Clone();
            // Links the returned clone to its current parent of this type.
            ((PlainAif_Aif)clone).LinkCloneSource();
            return clone;
        }

        /// <summary>
        /// The head this instance currently mirrors; set only by LinkCloneSource, cleared by
        /// UnlinkCloneSource, and null on a head or an unlinked instance.
        /// </summary>
        private PlainAif_Aif CloneSource
        {
            get;
            set;
        }

        protected void UnlinkCloneSource()
        {
            if (CloneSource != null)
            {
                PlainAif_Aif cloneSource = CloneSource;
                // The property is cleared before unsubscribing, so a failure while detaching still
                // leaves the instance unlinked.
                CloneSource = null;
                if (cloneSource != null)
                {
                    try
                    {
                        cloneSource.Disposing -= CloneSource_Disposing;
                        cloneSource.ContentChanged -= CloneSource_ContentChanged;
                    }
                    catch { }
                }
            }
        }

        protected virtual void LinkCloneSource()
        {
            // Any earlier link is dropped first, so calling this repeatedly never subscribes twice
            // to the same head.
            UnlinkCloneSource();

            var parent = Parent as PlainAif_Aif;
            // During deserialization the link is deferred; FinishDeserialization calls this again
            // once loading is done.
            if (parent != null && !this.InDeserialization)
            {
                parent.Disposing += CloneSource_Disposing;
                parent.ContentChanged += CloneSource_ContentChanged;
                CloneSource = parent;
                // Pulls the head's current values at once instead of waiting for its next
                // ContentChanged.
                CloneSource_ContentChanged(parent);
            }
        }

        /// <summary>
        /// A copy does not outlive its head: when the head is disposed, the copy detaches and asks
        /// the toolbox to remove it.
        /// </summary>
        private void CloneSource_Disposing(object sender, EventArgs e)
        {
            this.UnlinkCloneSource();
            this.Toolbox.Destroy(this);
        }

        private void CloneSource_ContentChanged(PlainAif_Aif master)
        {
            // An event from an instance that is no longer the parent ends the link instead of
            // copying its data.
            if (master == null || master != Parent)
            {
                this.UnlinkCloneSource();
                return;
            }

            // Every relevant element except polarity is copied into this instance.
            master.CopyRelevantData(this, Relevant & ~PrometheusElements.Polarity);

            // Example: head Positive gives copy Negative, head Negative gives copy Positive, and
            // any other head polarity also gives Negative.
            Polarity = (master.Polarity == InstrumentPolarity.Negative)
                ? InstrumentPolarity.Positive
                : InstrumentPolarity.Negative;
        }

        private void CloneSource_ContentChanged(object sender, EventArgs e)
        {
            CloneSource_ContentChanged(sender as PlainAif_Aif);
        }

        private void MassRange_Changed(object sender, EventArgs e)
        {
            // Keeps the isolation range equal to the mass range after every change; for example, a
            // mass range of 80–1000 gives an isolation range of 80–1000.
            IsolationRange.Set(MassRange);
        }

        /// <summary>
        /// Returns the first child of type T in Children order, or null when there is none or
        /// Children is null.
        /// </summary>
        private T GetChild<T>()
            where T : class, IAction
        {
            if (this.Children != null)
                foreach (IAction child in this.Children)
                {
                    T childAsGiven = child as T;
                    if (childAsGiven != null)
                        return childAsGiven;
                }
            return default(T);
        }

        /// <summary>
        /// The polarity copy, found as the first child of this type; non-null only on a head that
        /// is switching.
        /// </summary>
        internal PlainAif_Aif PolarityCopy
        {
            get { return GetChild<PlainAif_Aif>(); }
        }

        internal bool IsExperimentHead
        {
            get { return !(Parent is PlainAif_Aif); }
        }

        /// <summary>
        /// 3,000,000 is also the value the view compares AgcTarget against when deciding whether to
        /// show it.
        /// </summary>
        internal int DefaultAgcTarget { get { return 3000000; } }

        /// <summary>
        /// Lies one epsilon below the instrument minimum; the view uses it as the lower bound whose
        /// value is displayed as auto.
        /// </summary>
        public override decimal MaxInjectTimeMinimum
        {
            get
            {return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon;}
        }

        /// <summary>
        /// All reads and writes are routed through MaxInjectTimeAuto, including the -1 stored by
        /// New.
        /// </summary>
        public override decimal MaxInjectTime
        {
            get
            { return MaxInjectTimeAuto; }
            set
            { MaxInjectTimeAuto = value; }
        }

        /// <summary>
        /// True only during the EstablishLink call that attaches a new polarity copy, letting
        /// CanLinkTo accept it whatever its polarity.
        /// </summary>
        private bool ProgrammaticallyAdded { get; set; }

        public override PolarityState PolarityState
        {
            get
            {
                // A copy always reports Disabled; a head with a copy reports Switching; otherwise
                // the base state applies.
                return (Parent is PlainAif_Aif)
                    ? PolarityState.Disabled
                    : (PolarityCopy != null)
                        ? PolarityState.Switching
                        : base.PolarityState;
            }
            set
            {
                // Only a head reacts; setting the state on a copy is ignored.
                if (!(Parent is PlainAif_Aif))
                {
                    if (value == PolarityState)
                        return;
                    switch (value)
                    {
                        case Generic.PolarityState.Positive:
                        case Generic.PolarityState.Negative:
                            // Going from Positive or Negative to Positive or Negative is a plain
                            // change that involves no copy.
                            switch (PolarityState)
                            {
                                case Generic.PolarityState.Positive:
                                case Generic.PolarityState.Negative:
                                    base.PolarityState = value;
                                    return;
                                default:
                                    break;
                            }
                            break;
                        case Generic.PolarityState.Disabled:
                            return;
                        default:
                            break;
                    }
                    // A disabled head never gains or loses a copy here.
                    if (PolarityState == Generic.PolarityState.Disabled)
                        return;

                    // Wraps the structural change so that updates are delayed until the copy and
                    // state are both settled.
                    using (GetDelayedUpdate())
                    {
                        // Example: a switching head set to Negative destroys its copy and stores
                        // Negative.
                        if (PolarityCopy != null)
                        {
                            Toolbox.Destroy(PolarityCopy);
                            base.PolarityState = value;
                            return;
                        }

                        // Example: a Positive or Negative head set to Switching stores Positive
                        // here and then adds a copy; linking gives the copy Negative, and the
                        // getter then reports Switching.
                        base.PolarityState = PolarityState.Positive;

                        PlainAif_Aif copy = CreateNewInstance() as PlainAif_Aif;
                        // The flag is raised only around EstablishLink, so CanLinkTo treats this
                        // copy as added by the code rather than by the user.
                        copy.ProgrammaticallyAdded = true;
                        Toolbox.EstablishLink(this, copy, false);
                        copy.ProgrammaticallyAdded = false;
                    }
                }
            }
        }

        public override PolaritySwitching PolaritySwitching
        {
            get
            { return PolarityHelper.AsSwitching(PolarityState); }
            set
            {
                // Only the head maps the three switching values onto PolarityState; any other
                // value, or a call on a copy, does nothing.
                if (IsExperimentHead)
                {
                    switch (value)
                    {
                        case PolaritySwitching.Positive:
                            PolarityState = PolarityState.Positive;
                            return;
                        case PolaritySwitching.Negative:
                            PolarityState = PolarityState.Negative;
                            return;
                        case PolaritySwitching.Switching:
                            PolarityState = PolarityState.Switching;
                            return;
                    }
                }
            }
        }

        public override PolaritySwitching PolaritySwitchingBackup
        {
            get
            {
                // The backup counts as switching when this is a copy or any backed-up child is of
                // this type; otherwise the backed-up polarity decides.
                if (Parent is PlainAif_Aif)
                    return PolaritySwitching.Switching;

                foreach (var child in ChildrenBackup)
                    if (child is PlainAif_Aif)
                        return PolaritySwitching.Switching;
                return PolarityHelper.AsSwitching(PolarityBackup);
            }
        }

        protected override void Children_Changed
                (object sender, ISignallingListEventArgs<IAction> e)
        {
            // Adding or removing a copy changes PolarityState and the drawing, so both layout and
            // content change are signalled.
            FireLayoutNeeded();
            FireContentChanged();
        }

        /// <summary>
        /// Element name under which this experiment is written to and read from XML.
        /// </summary>
        protected override string XmlName { get { return "PlainAif.1"; } }

        public override IPrometheusActionView CoreView
        {
            // A copy exposes no view, so its values are edited only through the head.
            get { return IsExperimentHead ? m_view : null; }
        }

        protected override bool InheritParentsMasterId
        {
            get
            { return false; }
        }

        public override PrometheusElements Check
        {
            get
            {
                // Checks cover every relevant element except IdShared.
                return base.Relevant
                       & ~PrometheusElements.IdShared;
            }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            return new PlainAif_Aif(Toolbox, InstrumentValues);
        }

        public override bool CanCollapse()
        {
            return true;
        }

        public override bool CanExpand()
        {
            return false;
        }

        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }

        public override IAction Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                // Re-linking on every parent change keeps CloneSource pointing at the current
                // parent; setting the same parent again does nothing.
                if (Parent != value)
                {
                    this.UnlinkCloneSource();
                    base.Parent = value;
                    this.LinkCloneSource();
                }
            }
        }

        protected override bool AcceptAsPredecessor(CeresAction action)
        {
            // Exact type match: only Fs_Fullscan itself, not a type derived from it, is accepted
            // as predecessor.
            return action.GetType().Equals(typeof (Fs_Fullscan));
        }

        public override bool CanLinkTo(IAction parentCandidate)
        {
            PlainAif_Aif parent = parentCandidate as PlainAif_Aif;
            if (parent != null)
            {
                // An AIF parent takes a child only if it is a head without a copy yet, which
                // limits a head to one copy; a user-added instance must also be positive.
                if (!parent.IsExperimentHead || (parent.PolarityCopy != null))
                    return false;
                return this.ProgrammaticallyAdded
                       || (Polarity == InstrumentPolarity.Positive);
            }
            return base.CanLinkTo(parentCandidate);
        }

        public override bool Accepts(INode orphan)
        {
            if (orphan == null)
                return false;

            PlainAif_Aif other = orphan as PlainAif_Aif;
            if (other != null)
            {
                // Another AIF is accepted only when neither side already has a polarity copy; any
                // other node, and null, is refused.
                if ((this.PolarityCopy != null) || (other.PolarityCopy != null))
                    return false;
                return true;
            }
            return false;
        }

        public override void New()
        {
            // Defaults: 30 NCE, resolution 70,000, AGC target 3,000,000, mass range 80–1000 with a
            // matching isolation range, and a runtime from 0 to the method maximum.
            using (GetDelayedUpdate())
            {
                base.New();

                HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { DefaultNce });
                Resolution = 70000;
                AgcTarget = DefaultAgcTarget;
                MaxInjectTime = -1;
                MassRange.Set(80, 1000);
                IsolationRange.Set(MassRange);
                Runtime.Set(0, InstrumentValues.MethodTimeMaximum);

                // Marking the defaults as unmodified makes a fresh experiment count as unchanged.
                ResetModified();
            }
        }

        public override string PublicName
        {
            get
            { return ExperimentName; }
        }

        public override string Get(DescriptionType description)
        {
            switch (description)
            {
                case DescriptionType.Description:
                case DescriptionType.Accessibility:
                    return "All Ion Fragmentation of whole scan range";
                case DescriptionType.Abbreviation:
                    return ExperimentName;
                default:
                    return base.Get(description);
            }
        }

        public override bool FinishDeserialization()
        {
            base.FinishDeserialization();
            // Links to a head parent now that loading is over, since LinkCloneSource skips linking
            // while InDeserialization is set.
            this.LinkCloneSource();
            return true;
        }

        IRange IGanttItem.Runtime
        {
            get
            {
                // The Gantt view gets a toolbox range built from this experiment's Runtime.
                return Toolbox.CreateRange(Runtime);
            }
        }

        public override void PaintLink(Graphics g, IActivityNode parent,
                                       IActivityNode child, Region region, decimal scale)
        {
            // The paint methods draw only the head, so a polarity copy is not drawn separately.
            if(IsExperimentHead)
                base.PaintLink(g, parent, child, region, scale);
        }

        public override void PaintItem(Graphics g, IActivityNode node,
                                       Region region, decimal scale)
        {
            if(IsExperimentHead)
                base.PaintItem(g, node, region, scale);
        }

        public override void PaintIcon(Graphics g, IActivityNode node, IArea position,
                                       INodeVisualState state, decimal scale)
        {
            if(IsExperimentHead)
                base.PaintIcon(g, node, position, state, scale);
        }
    }
}
