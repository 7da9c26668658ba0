using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;


namespace Brimerel.MethodEditor.Ceres.FS_AIF
{
    /// <summary>
    /// This file is the core of our action, here the basic functions has been implemented.
    /// </summary>
    internal class FsAif_Aif : CeresAction
    {
        private FsAif_AifView m_view;

		#region Constructor(s) and destructor
        /// <summary>
		/// Constructor
        /// </summary>
        /// <param name="toolbox">A pointer to the toolbox.</param>
        /// <param name="instrumentValues">Pointer to the GUI specific instrument values.</param>
        internal FsAif_Aif(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
		{
            // Only these elements take part in copying from the clone source and, minus inject
            // time and isolation range, in checking; mass range and the enabled flag stay in the
            // set but are masked out when copying.
            Relevant = PrometheusElements.ActionEnabled | PrometheusElements.Polarity | PrometheusElements.NoisebandCapture | PrometheusElements.SourceEnergy | PrometheusElements.IonTransferTube |
                PrometheusElements.VaporizerTemperature | PrometheusElements.Resolution | PrometheusElements.MicroScans | PrometheusElements.Runtime |
                PrometheusElements.InjectTime | PrometheusElements.InjectTimeAuto | PrometheusElements.MassRange | PrometheusElements.HcdEnergies;
			// The view is built before Recheck because Recheck goes through it; the view's
			// constructor reads InstrumentValues, so the base constructor must already have run.
			m_view = new FsAif_AifView(this);
			ProtectedView.Recheck();
		}

        /// <summary>
        /// Releases the link to the clone source.
        /// </summary>
        /// <param name="disposeEvenManagedStuff">flag indicating if this finalisation was by call or by garbage collection</param>
        protected override void Dispose(bool disposeEvenManagedStuff)
        {
            // Event handlers are only detached on an explicit dispose; during finalisation the
            // clone source may already be gone.
            if (disposeEvenManagedStuff)
            {
                UnlinkCloneSource();
            }
            base.Dispose(disposeEvenManagedStuff);
        }
        #endregion

        #region Initialisation stuff
        /// <summary>
        /// internal method used to deliver the protected View.
        /// </summary>
        protected FsAif_AifView ProtectedView
        {
            get { return m_view; }
        }

        /// <summary>
        /// Returns the XML element name for the <see cref="Serialize"/>d/<see cref="Deserialize">ised</see> item of this node.
        /// </summary>
        protected override string XmlName
        {
            get { return "FsAif.Aif.2"; }
        }
        #endregion

        #region link to clone source
        private FsAif_Aif CloneSource { get; set; }

        /// <summary>
        /// Breaks the link between the master and the clone.
        /// </summary>
        internal virtual void UnlinkCloneSource()
        {
            // The property is read once and cleared before detaching, so a handler fired during
            // the detach sees no clone source and cannot recurse into this method.
            var cloneSrc = CloneSource;
            if (cloneSrc != null)
            {
                CloneSource = null;
                try
                {
                    cloneSrc.Disposing -= CloneSource_Disposing;
                    cloneSrc.ContentChanged -= CloneSource_ContentChanged;
                }
                catch
                {
                    // hmm - wrong execution path - but I can not do anything about it except ignore it
                }
            }
        }

        /// <summary>
        /// Builds up the link between the  master and the clone
        /// </summary>
        internal virtual void LinkCloneSource()
        {
			// Any previous link is dropped first, so linking twice never subscribes the same
			// handlers twice.
			UnlinkCloneSource();
			FsAif_Fullscan fullscan = CompoundMaster as FsAif_Fullscan;
			if (fullscan != null)
			{
				// A clone source exists only when this step's full scan hangs under another full
				// scan; the first child of that outer full scan is taken as the source.
				fullscan = fullscan.Parent as FsAif_Fullscan;
				// ReSharper disable LocalizableElement
				if (fullscan != null && fullscan.CompoundChildren.Count > 0)
				{
					FsAif_Aif cloneSrc = fullscan.CompoundChildren[0] as FsAif_Aif; // ASSUME that the first child is the clone source
													   // ReSharper restore LocalizableElement
					if (cloneSrc == this)
					{
						// how did this happen?
						return; // just forget the wrong bind
					}
					// No link is built while deserializing; FinishDeserialization calls this again
					// once loading is done.
					if ((cloneSrc != null) && (!InDeserialization))
					{
						cloneSrc.Disposing += CloneSource_Disposing;
						cloneSrc.ContentChanged += CloneSource_ContentChanged;
						CloneSource = cloneSrc;
						// The initial copy runs at once so the clone matches its source without
						// waiting for the source to change.
						CloneSource_ContentChanged(cloneSrc);
					}
				}
			}
		}

        private void CloneSource_Disposing(object sender, EventArgs e)
        {
            UnlinkCloneSource();
            // A clone cannot outlive its source, so this step is destroyed along with it.
            Toolbox.Destroy(this);
        }

        private void CloneSource_ContentChanged(FsAif_Aif source)
        {
            FsAif_Aif cloneSrc = null;
            FsAif_Fullscan fullscanParent = CompoundMaster as FsAif_Fullscan;
            if (fullscanParent != null)
            {
                fullscanParent = fullscanParent.Parent as FsAif_Fullscan;
                // ReSharper disable LocalizableElement
                if (fullscanParent != null && fullscanParent.CompoundChildren.Count > 0)
                {
                    // The expected source is looked up again on every change, because the tree may
                    // have moved this step since the link was made.
                    cloneSrc = fullscanParent.CompoundChildren[0] as FsAif_Aif; // ASSUME that the first child is the clone source
                    // ReSharper restore LocalizableElement
                }
            }

            // A null sender or a source that is no longer the first child of the outer full scan
            // ends the link instead of copying stale data.
            if (source == null || source != cloneSrc)
            {
                UnlinkCloneSource();
            }
            else
            {
                // copy everything from the master but the mass range and its check box
                source.CopyRelevantData(this, Relevant & ~(PrometheusElements.ActionEnabled|PrometheusElements.MassRange));
                // invert polarity
                Polarity = source.Polarity == InstrumentPolarity.Positive ? InstrumentPolarity.Negative : InstrumentPolarity.Positive;
            }

            if (ProtectedView != null)
            {
                ProtectedView.Recheck();
            }
        }

        /// <summary>
        /// Event adapter; a sender that is not an FsAif_Aif arrives as null and unlinks.
        /// </summary>
        private void CloneSource_ContentChanged(object sender, EventArgs e)
        {
            CloneSource_ContentChanged(sender as FsAif_Aif);
        }

        private void CompoundMaster_ContentChanged()
        {
            if (InDeserialization)
            {
                // do not update anything while Deserialization - because Compound will be set inbetween and IsolationRange is not yet loaded
                return;
            }
            if (ProtectedView != null)
            {
                ProtectedView.Recheck();
            }
            // A linked clone takes polarity and source energy from its clone source with inverted
            // polarity, so the full scan's values must not overwrite them.
            if (CloneSource != null)
            {
                return;
            }
            FsAif_Fullscan fullscanMaster = CompoundMaster as FsAif_Fullscan;
            if (fullscanMaster != null)
            {
                // An unlinked step follows the full scan it belongs to in polarity and in-source
                // CID.
                Polarity = fullscanMaster.Polarity;
                SourceEnergy = fullscanMaster.SourceEnergy;
            }
        }

        private void CompoundMaster_ContentChanged(object sender, EventArgs e)
        {
            CompoundMaster_ContentChanged();
        }

        private void MassRange_Changed(object sender, EventArgs e)
        {
            // Recheck reads the isolation range, which is not loaded yet during deserialization.
            if (InDeserialization)
            {
                //do not react during deserialization! Will crash...
                return;
            }
            ProtectedView.Recheck();
        }
        #endregion

        #region overrides and stubs
        /// <summary>
        /// Return the smallest allowed processing time.
        /// </summary>
        public override decimal MaxInjectTimeMinimum
        {
            // Subtracting the epsilon puts the minimum just below the lowest real value, which the
            // grid shows as "auto".
            get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; }
        }

        /// <summary>
        /// Return or set the processing time.
        /// For Ceres this is taken from MaxInjectTimeAuto.
        /// </summary>
        public override decimal MaxInjectTime
        {
            // This step has no separate inject time; both getter and setter go through the
            // automatic one.
            get { return MaxInjectTimeAuto; }
            set { MaxInjectTimeAuto = value; }
        }

        /// <summary>
        /// Default value for AGC Target.
        /// </summary>
        internal int DefaultAgcTarget
        {
            get { return 3000000; }
        }
        #endregion

        /// <summary>
        /// The name of this node as shown to the user.
        /// </summary>
        public override string PublicName
        {
            get { return "Full MS - AIF primary AIF component"; }
        }

        #region IPrometheusAction methods
        /// <summary>
        /// This method gets called when the activity node gets created and was not derived from an existing one.
        /// </summary>
        public override void New()
        {
            // The delayed update gathers all the changes below into one notification instead of
            // one per setter.
            using (GetDelayedUpdate())
            {
                base.New();

                HcdEnergies = new CollisionEnergies(InstrumentValues, new Decimal[] { DefaultNce });
                Resolution = 70000;
                AgcTarget = DefaultAgcTarget;

                // A negative inject time is assigned here.
                MaxInjectTime = -1.0M;
                IsolationRange.Set(120, 1000);
                MassRange.Set(80, 1000);
                Runtime.Set(0, InstrumentValues.MethodTimeMaximum);

                // Defaults set by New do not count as user edits.
                ResetModified();
            }
        }

        /// <summary>
        /// Support for the 'Edit Runtime' command menu item.
        /// </summary>
        public override bool CanCollapse()
        {
            return true;
        }

        /// <summary>
        /// Support for the 'Edit Runtime' command menu item.
        /// </summary>
        public override bool CanExpand()
        {
            return false;
        }

        /// <summary>
        /// The content for this node is generated from other parts of the structure.
        /// </summary>
        /// <param name="orphan">The node to test for acceptance.</param>
        /// <returns>False.</returns>
        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }

        /// <summary>
        /// Vetos links to nodes that are not based on the FsAif_Fullscan class.
        /// </summary>
        /// <param name="parentCandidate">Parent candidate for a link.</param>
        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate == null)
            {
                return false;
            }
            return parentCandidate is FsAif_Fullscan;
        }

        /// <summary>
        /// Method used to integrate action activity node into the tree.
        /// </summary>
        public override ICompoundMaster CompoundMaster
        {
            get { return base.CompoundMaster; }
            set
            {
                // Subclasses and a repeated assignment only pass the value on, without touching
                // event subscriptions or the clone link.
                if (CompoundMaster == value || this.GetType() != typeof(FsAif_Aif))
                {
                    base.CompoundMaster = value;
                    return;
                }
                // Order matters: unlink from the old tree and old master before switching, then
                // subscribe, pull the master's values, and relink in the new position.
                UnlinkCloneSource();
                if (CompoundMaster != null)
                {
                    CompoundMaster.ContentChanged -= CompoundMaster_ContentChanged;
                }
                base.CompoundMaster = value;
                if (CompoundMaster != null)
                {
                    CompoundMaster.ContentChanged += CompoundMaster_ContentChanged;
                    // The new master's values are pulled at once rather than waiting for its next
                    // change.
                    CompoundMaster_ContentChanged();
                }
                LinkCloneSource();
            }
        }

        /// <summary>
        /// Method used to create an instance.
        /// </summary>
        /// <returns>A new instance.</returns>
        protected override PrometheusAction CreateNewInstance()
        {
            return new FsAif_Aif(Toolbox, InstrumentValues);
        }

        /// <summary>
        /// Method used to obtain the view of the node, or null, if it has none.
        /// </summary>
        public override IPrometheusActionView CoreView
        {
            get
            {
                // Only the first level gets GUI
                // SIC as the FsAif_AIF gui has been implemented totally within FsAif_Fullscan implementation.
                var aifTop = CompoundMaster as FsAif_Fullscan;
                // Only a step whose full scan is at the top level gets a view; steps under a
                // nested full scan are clones and return null.
                if (aifTop != null && !(aifTop.Parent is FsAif_Fullscan))
                {
                    return ProtectedView;
                }
                return null;
            }
        }

        /// <summary>
        /// This node inherits the master id of its parent.
        /// </summary>
        protected override bool InheritParentsMasterId
        {
            get { return true; }
        }

        /// <summary>
        /// The elements of this node that get checked.
        /// </summary>
        public override PrometheusElements Check
        {
            // Inject time and isolation range are not checked here; the isolation range is always
            // taken from the full scan.
            get { return Relevant & ~(PrometheusElements.InjectTime | PrometheusElements.IsolationRange); }
        }
        #endregion
        #region IPrometheusAction methods in relation to visualisation

        /// <summary>
        /// This method is used to signal links to fail that are not sustainable.
        /// </summary>
        /// <param name="orphan">The node to test for acceptance.</param>
        /// <returns>False.</returns>
        public override bool Accepts(INode orphan)
        {
            return false;
        }

        /// <summary>
        /// This method is used to layout the visible components of an activity node.
        /// </summary>
        /// <param name="upperLeft">The reference point for the layout.</param>
        public override void Layout(IPosition upperLeft)
        {
            // A range from -1 to 0 gives this node no visible area in the tree.
            IRange empty = Toolbox.CreateRange(-1, 0);
            CoreBounds.RangeX = empty;
            CoreBounds.RangeY = empty;
            Bounds.RangeX = empty;
            Bounds.RangeY = empty;
        }

        /// <summary>
        /// Updates the node from its compound master and links it to its clone source after deserialization.
        /// </summary>
        public override bool FinishDeserialization()
        {
            base.FinishDeserialization();
            // Master values are applied before linking, so a linked clone then overwrites polarity
            // and source energy with its source's values.
            CompoundMaster_ContentChanged();
            LinkCloneSource();
	        return true;
        }

        /// <summary>
        /// Receive the link points of the filled graphics node from the framework and paint the lines that belong to it.
        /// </summary>
        /// <param name="g">The graphics environment.</param>
        /// <param name="parent">The node's parent.</param>
        /// <param name="child">The node's child.</param>
        /// <param name="region">Region for our new graphics</param>
        /// <param name="scale">The current scaling factor.</param>
        public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
        {
        }

        /// <summary>
        /// Initiate the painting of the action icons.
        /// </summary>
        /// <param name="g">The graphics environment.</param>
		/// <param name="node">The activity node.</param>
        /// <param name="region">Region where it gets painted</param>
		/// <param name="scale">The current scaling factor.</param>
        public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
        {
		}

        /// <summary>
        /// Initiate the painting of the action icons.
        /// </summary>
        /// <param name="g">The graphics environment.</param>
		/// <param name="node">The activity node.</param>
		/// <param name="position">Position of the item.</param>
		/// <param name="state">The activity node's visual state</param>
		/// <param name="scale">The current scaling factor.</param>
        public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
        {
		}
        #endregion

	    /// <summary>
	    /// A single fixed NCE is used as the default collision energy for new steps.
	    /// </summary>
	    internal static readonly decimal DefaultNce = 30; // SIC 7.7.2 Issue 4, AIF dependent CE is not supported
    }
}
