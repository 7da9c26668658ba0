/*
 * Adds behaviour shared by the Ceres actions on top of PrometheusAction. GUI-facing properties
 * translate between a stored sentinel of -1 and the displayed minimum for maximum inject time and
 * dynamic exclusion. A linking rule lets an action join a segment or template only as its first
 * child, or as an accepted follower of the existing first child. Subclasses choose their allowed
 * predecessors by overriding AcceptAsPredecessor.
 */
using System;
using System.Xml.Serialization;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Toolbox.Arithmetic;
using Brimerel.MethodEditor.Link.Toolbox.Drawing;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Model;
using Brimerel.Prometheus.Data;

namespace Brimerel.MethodEditor.Ceres
{
    internal abstract class CeresAction : PrometheusAction
    {
        internal CeresAction(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        #region MaximumIT
        public virtual decimal MaxInjectTimeAutoGui
        {
            // A stored -1 is shown as the minimum, and setting the minimum through
            // MaxInjectTimeAuto stores -1, so the two values round-trip.
            get { return MaxInjectTime == -1 ? MaxInjectTimeMinimum : MaxInjectTime; }
            set { MaxInjectTime = value; }
        }
        public virtual decimal MaxInjectTimeAuto
        {
            get { return base.MaxInjectTime; }
            set { base.MaxInjectTime = value == MaxInjectTimeMinimum ? -1 : value; }
        }
        #endregion
        #region DynamicExclusion
        public virtual decimal DynamicExclusionGui
        {
            get { return DynamicExclusion == -1 ? DynamicExclusionMinimum : DynamicExclusion; }
            set { DynamicExclusion = value; }
        }
        public override decimal DynamicExclusion
        {
            get { return base.DynamicExclusion; }
            // Setting exactly DynamicExclusionMinimum stores -1, which reads back as -1 here while
            // DynamicExclusionGui turns it back into the minimum for display.
            set { base.DynamicExclusion = value == DynamicExclusionMinimum ? -1 : value; }
        }
        public override decimal DynamicExclusionMinimum
        {
            // The minimum sits one epsilon below the instrument's own minimum.
            get { return InstrumentValues.DynamicExclusionMinimum - InstrumentValues.DynamicExclusionEpsilon; }
        }
        #endregion
        #region UnderfillRatio
        public override decimal UnderfillRatioGui
        {
            get { return UnderfillRatio; }
            set { UnderfillRatio = value; }
        }
        #endregion

        protected virtual bool AcceptAsPredecessor(CeresAction action)
        {
            // No action is accepted by default, so a parent that already has a first child rejects
            // this action unless a subclass overrides this.
            return false;
        }

        /// <summary>
        /// Checks whether this Action can be linked to the passed Action.
        /// </summary>
        /// <param name="parentCandidate">The item suspected to be the parent for this Action.</param>
        /// <returns>
        /// Returns True if this Action can be added as child of the given Action.
        /// </returns>
        public override bool CanLinkTo(IAction parentCandidate)
        {
            if (parentCandidate is null)
                return false;
            if (!(parentCandidate is ISegment) && !(parentCandidate is ITemplate))
                return false;
            if (parentCandidate.Children.Count == 0)
                return true;
            // A parent with two children is full; with one child, or more than two, the decision
            // rests on the first child.
            if (parentCandidate.Children.Count == 2)
                return false;
            var firstChild = parentCandidate.Children[0] as CeresAction;
            if (firstChild is null)
                return false;
            return AcceptAsPredecessor(firstChild);
        }
    }
}
