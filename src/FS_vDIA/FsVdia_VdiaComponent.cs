/*
 * Keeps a vDIA component in step with a sibling scan that it mirrors, called its clone source.
 * Setting CompoundMaster moves the ContentChanged subscription to the new master and calls
 * LinkCloneSource. LinkCloneSource finds the source through GetCurrentCloneSource, subscribes to
 * its Disposing and ContentChanged events and copies its data at once. Each later content change
 * copies the relevant data again, or relinks or unlinks when the sender no longer matches the
 * component's current position. The component has no core view, accepts no children and can be
 * linked only under a Fullscan.
 */
using System;
using System.Drawing.Design;
using Brimerel.MethodEditor.Ceres.Editors;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Generic.Reporter;

namespace Brimerel.MethodEditor.Ceres.FS_vDIA
{
    /// <summary>
    /// A scan that takes its settings from a sibling instead of holding its own, so its copied
    /// values are replaced whenever the source changes.
    /// </summary>
    internal class FsVdia_VdiaComponent : FsVdia_Vdia
    {
        internal FsVdia_VdiaComponent(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
            // Starts unlinked; LinkCloneSource attaches a source later.
            CloneSource = null;
        }

        /// <summary>
        /// The sibling whose content is copied; null while unlinked. This field and the event
        /// subscriptions on that object belong together, so change it only through LinkCloneSource
        /// and UnlinkCloneSource.
        /// </summary>
        private FsVdia_Vdia CloneSource
        {
            get;
            set;
        }

        /// <summary>
        /// Clears the field before detaching the handlers, so the old source is no longer current
        /// while it is being released. Calling this when already unlinked does nothing.
        /// </summary>
        internal override void UnlinkCloneSource()
        {
            if (CloneSource != null)
            {
                FsVdia_Vdia cloneSource = CloneSource;
                CloneSource = null;

                if (cloneSource != null)
                {
                    cloneSource.Disposing -= CloneSource_Disposing;
                    cloneSource.ContentChanged -= CloneSource_ContentChanged;
                }
            }
        }

        /// <summary>
        /// Works out which scan to mirror from this component's position in the compound tree.
        /// Returns null when the master is not a live Fullscan or no suitable sibling exists.
        /// </summary>
        private FsVdia_Vdia GetCurrentCloneSource()
        {
            FsVdia_Fullscan compoundMaster = CompoundMaster as FsVdia_Fullscan;

            if (compoundMaster != null && !compoundMaster.Disposed)
            {
                FsVdia_Fullscan compoundMasterParent = compoundMaster.Parent as FsVdia_Fullscan;
                FsVdia_Vdia cloneSource = null;

                // A disposed grandparent yields no source, rather than a child of a tree that is
                // being torn down.
                if (compoundMasterParent != null && compoundMasterParent.Disposed)
                {
                    return null;
                }

                if (compoundMasterParent != null)
                {
                    // A component not yet in its master's list is treated as if appended; with 3
                    // children the index becomes 3.
                    int myIndex = compoundMaster.CompoundChildren.IndexOf(this);

                    if (myIndex == -1)
                    {
                        myIndex = compoundMaster.CompoundChildren.Count;
                    }

                    // Index 0 is never mirrored from the parent. Example: at index 2, with a
                    // parent master holding 4 children, parent child 2 becomes the source if it is
                    // another component.
                    if (myIndex > 0 && compoundMasterParent.CompoundChildren.Count > myIndex)
                    {
                        cloneSource = compoundMasterParent.CompoundChildren[myIndex] as FsVdia_VdiaComponent;

                        if (cloneSource != this && cloneSource != null)
                        {
                            return cloneSource;
                        }
                    }
                }
                else if (compoundMaster.CompoundChildren.Count > 0)
                {
                    // For a top-level master, only the first child is used, and only if it is a
                    // plain vDIA and not a component.
                    cloneSource = compoundMaster.CompoundChildren[0] as FsVdia_Vdia;

                    if (cloneSource != this && cloneSource != null && !(cloneSource is FsVdia_VdiaComponent))
                    {
                        return cloneSource;
                    }
                }
            }

            return null;
        }

        internal override void LinkCloneSource()
        {
            // Drops any existing link first, so handlers are never attached twice.
            UnlinkCloneSource();
            FsVdia_Vdia cloneSource = GetCurrentCloneSource();

            // No link is made during deserialization, so loaded values are not overwritten from
            // the source.
            if (cloneSource != null && !InDeserialization)
            {
                cloneSource.Disposing += CloneSource_Disposing;
                cloneSource.ContentChanged += CloneSource_ContentChanged;
                CloneSource = cloneSource;
                // Copies once right away, so the component matches its source without waiting for
                // an event.
                CloneSource_ContentChanged(cloneSource);
            }
        }

        private void CloneSource_Disposing(object sender, EventArgs e)
        {
            UnlinkCloneSource();
        }

        /// <summary>
        /// Recomputes the expected source first. A null or mismatched sender means the tree has
        /// moved: it relinks when both are known, otherwise unlinks, and copies nothing in either
        /// case.
        /// </summary>
        private void CloneSource_ContentChanged(FsVdia_Vdia source)
        {
           FsVdia_Vdia cloneSource = GetCurrentCloneSource();

           if (source == null || source != cloneSource)
            {
                if (source != null && cloneSource != null)
                {
                    LinkCloneSource();
                }
                else
                {
                    UnlinkCloneSource();
                }

                return;
            }

            // UiLevel and Upload are never copied. UserRole is copied from another component but
            // kept local when the source is a plain vDIA.
            if (source is FsVdia_VdiaComponent)
            {
                PrometheusAction.CopyRelevantData(
                    source,
                    this,
                    Relevant &
                    ~(PrometheusElements.UiLevel |
                    PrometheusElements.Upload));
            }
            else
            {
                PrometheusAction.CopyRelevantData(
                    source,
                    this,
                    Relevant &
                    ~(PrometheusElements.UiLevel |
                    PrometheusElements.Upload |
                    PrometheusElements.UserRole));
            }

            // Recheck clamps the copied isolation and mass ranges to this scan's instrument
            // limits.
            if (ProtectedView != null)
            {
                ProtectedView.Recheck();
            }
        }

        /// <summary>
        /// Adapts the event signature; a sender that is not a vDIA arrives as null and causes an
        /// unlink.
        /// </summary>
        private void CloneSource_ContentChanged(object sender, EventArgs e)
        {
            CloneSource_ContentChanged(sender as FsVdia_Vdia);
        }

        /// <summary>
        /// Forwards the master's event to the parameterless CompoundMaster_ContentChanged.
        /// </summary>
        private void CompoundMaster_ContentChanged(object sender, EventArgs e)
        {
            CompoundMaster_ContentChanged();
        }

        #region Implementation of the Abstract Base Class

        protected override string XmlName
        {
            get
            {
                return "FsVdia.DiaComponent.2";
            }
        }

        public override IPrometheusActionView CoreView
        {
            get
            {
                return null;
            }
        }

        protected override bool InheritParentsMasterId
        {
            get
            {
                return true;
            }
        }

        public override PrometheusElements Check
        {
            get
            {
                // An empty flag set: Check reports no elements for this scan.
                return 0;
            }
        }

        protected override PrometheusAction CreateNewInstance()
        {
            // A fresh instance sharing this toolbox and these instrument values.
            return new FsVdia_VdiaComponent(Toolbox, InstrumentValues);
        }

        public override bool AcceptsInCompound(IAction orphan)
        {
            return false;
        }
        
        public override bool CanLinkTo(IAction parentCandidate)
        {
            // Only a Fullscan may be the parent; null or any other action is refused.
            if (parentCandidate == null)
            {
                return false;
            }

            if (parentCandidate is FsVdia_Fullscan)
            {
                return true;
            }

            return false;
        }

        public override ICompoundMaster CompoundMaster 
        {
            get
            {
                return base.CompoundMaster;
            }

            set
            {
                // On a real change, order matters. Unlink the source tied to the old position,
                // move the subscription from the old master to the new one, run the master handler
                // once, then link a source for the new position. Assigning the same master skips
                // all rewiring.
                if (CompoundMaster != value)
                {
                    UnlinkCloneSource();

                    if (CompoundMaster != null)
                    {
                        CompoundMaster.ContentChanged -= CompoundMaster_ContentChanged;
                    }

                    base.CompoundMaster = value;

                    if (CompoundMaster != null)
                    {
                        CompoundMaster.ContentChanged += CompoundMaster_ContentChanged;
                        CompoundMaster_ContentChanged();
                    }

                    LinkCloneSource();
                }
                else
                {
                    base.CompoundMaster = value;
                }
            }
        }

        public override bool Accepts(INode orphan)
        {
            return false;
        }

        public override string PublicName
        {
            get
            {
                return "Full MS - vDIA DIA component";
            }
        }

        #endregion
    }
}
