using System;
using System.Drawing;
using Brimerel.Generic.DependencyProperties.Core;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Ceres.FS
   {
   #region Documentation comments


   /// <summary xml:lang="en">
   /// <para>
   /// The toplevel IAction implementation of a Full Scan action component, 
   /// which determines param for a Full MS MS experiment via multi-purpose API.
   /// </para>
   /// </summary>
   internal class Fs_Confirmation : CeresAction
      {
      /// <summary>The public name of this action</summary>
      public override String PublicName { get { return "Full MS confirmation component"; } }
      #endregion


      #region General information


      /// <summary>
      /// The NCeList in... is always a single, non-stepped NCE
      /// </summary>
      internal static readonly decimal DefaultNce = 30;
      internal static readonly decimal DefaultUnderFill = 1.0M;
      #endregion


      #region Construction / Disposal
      internal Fs_Confirmation (IToolbox toolbox, InstrumentValues instrumentValues)
         : base (toolbox, instrumentValues)
         {
         // Bit set of the elements this action uses; the clone copy and Check below mask bits out
         // of it.
         Relevant = (PrometheusElements) 0x445FA0FBFAL;
         // The view is created and rechecked before any handler is attached, so Range_Changed and
         // Parent_ContentChanged can assume m_view is non-null.
         m_view = new Fs_ConfirmationView (this);
         m_view.Recheck ();
         ContentChanged += Fs_Confirmation_ContentChanged;
         IsolationRange.Changed += Range_Changed;
         }



      protected override void Dispose (Boolean disposeEvenManagedStuff)
         {
         // Unlinks before the base dispose so the former source no longer holds handlers that
         // point at this instance.
         if (disposeEvenManagedStuff)
            {
            // Unapply from CloneSource
            UnlinkCloneSource ();
            // Handler removal errors are swallowed so disposal always reaches base.Dispose.
            try
               {
               IsolationRange.Changed -= Range_Changed;
               ContentChanged -= Fs_Confirmation_ContentChanged;
               }
            catch
               {
               }
            }
         base.Dispose (disposeEvenManagedStuff);
         }
      #endregion


      #region Private attributes
      private Fs_ConfirmationView m_view;
      private Fs_Confirmation m_cloneSource;
      #endregion


      #region Cloning
      internal void UnlinkCloneSource ()
         {
         if (m_cloneSource != null)
            {
            // Clears the field before detaching handlers so that a re-entrant call (for example
            // from the Disposing handler) finds no source and returns at once.
            Fs_Confirmation cloneSource = m_cloneSource;
            m_cloneSource = null;
            if (cloneSource != null)
               {
               try
                  {
                  cloneSource.Disposing -= CloneSource_Disposing;
                  cloneSource.ContentChanged -= CloneSource_ContentChanged;
                  }
               catch
                  {
                  }
               }
            }
         }


      internal void LinkCloneSource ()
         {
         // Drops any previous subscription first, so calling this again (every Parent set, every
         // deserialization finish) never leaves two handler pairs on the old or new source.
         UnlinkCloneSource ();
         // Am I really a confirmation of a FS experiment?
         Fs_Fullscan myExperiment = Parent as Fs_Fullscan;
         if (myExperiment != null)
            {
            // The clone source is found two levels up: the parent full scan must itself be a child
            // of another Fs_Fullscan, whose Confirmation is the sibling to mirror.
            myExperiment = myExperiment.Parent as Fs_Fullscan;
            if (myExperiment != null)
               {
               Fs_Confirmation confirmation = myExperiment.Confirmation;
               // If the grandparent's confirmation is this very object there is nothing to mirror,
               // and linking would make the instance follow its own changes.
               if (confirmation == this)
                  return;
               // Am I really the confirmation of the FS experiment which is my parent?
               // Did I really mate my complementary part?
               if (confirmation != null && !InDeserialization)
                  {
                  confirmation.Disposing += CloneSource_Disposing;
                  confirmation.ContentChanged += CloneSource_ContentChanged;
                  m_cloneSource = confirmation;
                  // Pulls the source's current settings at once instead of waiting for its next
                  // change, so a fresh link starts in sync.
                  CloneSource_ContentChanged (confirmation);
                  }
               }
            }
         }
      #endregion


      #region Master/Clone - specific event handlers
      private void CloneSource_Disposing (System.Object sender, System.EventArgs e)
         {
         UnlinkCloneSource ();
         // A clone has no meaning without its source, so it is removed from the toolbox together
         // with it.
         Toolbox.Destroy (this);
         }


      private void CloneSource_ContentChanged (Fs_Confirmation master)
         {
         // my complementary part is the confirmation experiment of my FS component,
         // and the other's confirmation experiment is the clone source:
         Fs_Confirmation cloneSource = null;
         Fs_Fullscan myExperiment = Parent as Fs_Fullscan;
         if (myExperiment != null)
            {
            myExperiment = myExperiment.Parent as Fs_Fullscan;
            if (myExperiment != null)
               {
               cloneSource = myExperiment.Confirmation;
               }
            }

         // Am I a clone of a confirmation of a FS experiment?
         if (master == null || master != cloneSource)
            {
            UnlinkCloneSource ();
            return;
            }
         // update clone with master's data, except polarity
         master.CopyRelevantData (this, Relevant & ~(PrometheusElements) 0x40000101L);
         Polarity = (master.Polarity == InstrumentPolarity.Positive)
                    ? InstrumentPolarity.Negative
                    : InstrumentPolarity.Positive;
         }


      private void CloneSource_ContentChanged (System.Object sender, System.EventArgs e)
         {
         CloneSource_ContentChanged (sender as Fs_Confirmation);
         }
      #endregion


      #region Parent-specific event handlers
      private void Parent_ContentChanged ()
         {
         // In the data model part of being cloned, no consistency checks, please
         if (InDeserialization || m_cloneSource != null)
            return;
         // Alert the view!
         if (m_view != null)
            {
            m_view.Recheck ();
            }
         // Update components
         Fs_Fullscan experiment = Parent as Fs_Fullscan;
         if (experiment != null)
            {
            // Polarity and source energy always follow the parent full scan when not cloned.
            Polarity = experiment.Polarity;
            SourceEnergy = experiment.SourceEnergy;
            }
         }


      private void Parent_ContentChanged (System.Object sender, System.EventArgs e)
         {
         Parent_ContentChanged ();
         }


      private void Fs_Confirmation_ContentChanged (System.Object sender, System.EventArgs e)
         {
         // Propagate
         if (Parent != null)
            Parent.FireContentChanged ();
         }
      #endregion


      #region Event handlers
      private void Range_Changed (System.Object sender, System.EventArgs e)
         {
         // In the data model part of being cloned, no consistency checks, please
         if (InDeserialization)
            return;
         m_view.Recheck ();
         }
      #endregion


      #region IPrometheusActionHelper implementation

      /// <summary>The maximum IT for computer "auto" is a bit lower than maximum IT</summary>
      public override Decimal MaxInjectTimeMinimum
         {
         get
            {
            // The auto maximum lies one epsilon below the instrument's minimum maximum inject
            // time.
            return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon;
            }
         }


      /// <summary>Delegated to <see cref="MaxInjectTimeMinimum"/> if set to <see cref="MaxInjectTimeMinimum"/></summary>
      public override Decimal MaxInjectTime
         {
         get
            {
            // Both the getter and the setter go through MaxInjectTimeAuto; a value of -1 set in
            // New is stored there as given.
            return MaxInjectTimeAuto;
            }
         set
            {
            MaxInjectTimeAuto = value;
            }
         }


      /// <summary>see <see cref="AgcTarget"/></summary>
      internal Int32 DefaultAgcTarget { get { return 50000; } }


      /// <summary>see <see cref="MinimumAgcTarget"/></summary>
      internal Int32 DefaultMinimumAgcTarget { get { return InstrumentValues.MinimumAgcTargetDefault; } }
      #endregion


      #region IPersistence implementation
      protected override String XmlName
         {
         get
            {
            return "FullMS.Confirmation.2";
            }
         }
      #endregion


      #region IPrometheusActionEx implementation


      /// <summary>
      /// See <see cref="IPrometheusActionEx.CoreView"/>.
      /// </summary>
      public override IPrometheusActionView CoreView
         {
         get
            {
            return m_view;
            }
         }


      protected override Boolean InheritParentsMasterId
         {
         get
            {
            // Independent
            return false;
            }
         }


      /// <summary>See <see cref="IPrometheusActionEx.Check"/>.</summary>
      public override PrometheusElements Check
         {
         get
            {
            // Check covers the relevant elements minus the bits masked out here.
            return Relevant & ~(PrometheusElements) 0x40000040L;
            }
         }


      /// <inheritdoc />
      protected override PrometheusAction CreateNewInstance ()
         {
         return new Fs_Confirmation (Toolbox, InstrumentValues);
         }
      #endregion


      #region IVisualAction implementation

      /// <summary>
      /// Does this node allow its contents to be viewed in a compact form?
      /// </summary>
      /// <returns>True</returns>
      public override Boolean CanCollapse ()
         {
         return true;
         }


      /// <summary>
      /// Does this node allow its contents to be viewed in a maximized form?
      /// </summary>
      /// <returns>False - lives fully in the upper level node</returns>
      public override Boolean CanExpand ()
         {
         return false;
         }
      #endregion


      #region IActivityNode specialization for Fs_Confirmation_ compatibility with Prometheus

      #region Parent/child relation management


      /// <summary>
      /// Disable compounds. This action lives in the compound, it is not a compound itself.
      /// </summary>
      /// <param name="orphan">A candidate child to be in a compound with us, just to disable it</param>
      /// <returns>Never</returns>
      public override Boolean AcceptsInCompound (IAction orphan)
         {
         return false;
         }


      /// <summary>
      /// The node above in the logical tree structure of this node. Normally this node is not the top-
      /// level action nor the rootNode, so the parent is a valid IAction. Nevertheless, it is set to any
      /// IActivityNode, in particular null, and the setter takes care of a correct back-link.<br/>
      /// When it has non-null value and is set to null, remove this node from the tree.<br/>
      /// When data are corrupt, don't care.
      /// </summary>
      /// <remarks>This implementation is derived from the other IActivityNode implementations. Please,
      /// DO NOT CHANGE unless YOU REALLY KNOW IT!</remarks>
      public override IAction Parent
         {
         set
            {
            // Order matters: unlink from the old sibling and old parent events, attach to the new
            // parent, sync from it, and only then look for a clone source under the new
            // grandparent, so the source's data wins over the parent sync.
            UnlinkCloneSource ();
            if (Parent != null)
               Parent.ContentChanged -= Parent_ContentChanged;
            base.Parent = value;
            if (Parent != null)
               {
               Parent.ContentChanged += Parent_ContentChanged;
               // Syncs immediately with the new parent instead of waiting for its next change
               // event.
               Parent_ContentChanged ();
               }
            LinkCloneSource ();
            }
         get
            {
            return base.Parent;
            }
         }


      /// <summary>
      /// Tell if another node is allowed to be our parent.
      /// </summary>
      /// <param name="parentCandidate">The node which is the candidate for our parent.</param>
      /// <returns>True if yes.</returns>
      public override Boolean CanLinkTo (IAction parentCandidate)
         {
         if (parentCandidate == null)
            {
            return false;
            }
         // Only a plain full scan can hold a confirmation; the component subtype is excluded even
         // though it is an Fs_Fullscan.
         if ( ( parentCandidate is Fs_Fullscan )
         && ! ( parentCandidate is Fs_FullscanComponent ) )
            {
            return true;
            }
         return false;
         }


      /// <summary>
      /// This node does not accept children, ever, because it lives in
      /// the compound and cannot accept additional elements.
      /// </summary>
      /// <param name="orphan">A child to be checked, to be disabled as a child</param>
      /// <returns>Always false</returns>
      public override Boolean Accepts (INode orphan)
         {
         return false;
         }


      /// <summary>
      /// <para xml:lang="en">
      /// Applies the layout specified in the current visual theme, 
      /// based on the upper left position provided as the argument.
      /// This controlling node layouts itself and from there, all 
      /// the nodes of the entirely private tree, but none of the 
      /// sibling actions.
      /// This node <b>!DOES NOT!</b> use the theme or interfere with the
      /// process that uses the layout.
      /// </para>
      /// </summary>
      /// <param name="upperLeft">The position which should be assumed as
      ///	arranged bounds of the outer border of this node.</param>
      public override void Layout (IPosition upperLeft)
         {
         // The start -1 and end 0 give a degenerate range for both axes; this node takes no space
         // of its own because it is never drawn on its own.
         IRange zero = Toolbox.CreateRange (-1, 0);
         CoreBounds.RangeX = zero;
         CoreBounds.RangeY = zero;
         Bounds.RangeX = zero;
         Bounds.RangeY = zero;
         }


      /// <summary>
      /// Prepare a new default experiment of the correct subtype of
      /// IPrometheusAction. IPrometheusActions are IActions,
      /// IActions are INodes, so New can override INode.New.
      /// 
      /// Default: empty, nothing can be done, this node has been fully initialized.
      /// </summary>
      public override void New ()
         {
         // All defaults are applied under one delayed update, so listeners see a single change
         // rather than one per property.
         using ( GetDelayedUpdate() )
            {
            base.New ();
               {
               HcdEnergies = new CollisionEnergies (InstrumentValues, new decimal[] { DefaultNce });
               Resolution = 17500;
               // The minimum AGC target is read before AgcTarget is set, then capped at AgcTarget,
               // so the minimum never exceeds the target (for example 50000 and 100000 give
               // 50000).
               Int32 minAgcTarget = MinimumAgcTarget;
               AgcTarget = DefaultAgcTarget;
               MinimumAgcTarget = Math.Min ( AgcTarget, minAgcTarget );
               MaxInjectTime = -1;
               DdMasterId = 0;
               IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
               IsolationRange.End = InstrumentValues.QuantIsolationWidthDefault;
               Runtime.Set (0, InstrumentValues.MethodTimeMaximum);
               DefaultChargeState = 1;
               Inclusion = 1;
               Loop_Count = 1;
               DynamicExclusion = -1;
               PickOtherIfIdle = 0;
               ExcludeIsotopes = 0;
               // Defaults set here do not count as user edits.
               ResetModified();
               }
            }
         }
      #endregion


      #region Draw Methods
      /// <summary>
      /// Paints a connection forming a link.
      /// </summary>
      /// <param name="g">Graphics to draw on</param>
      /// <param name="parent">Parent node that is connected, i.e. upper end</param>
      /// <param name="child">Child node that is connected, i.e. lower end</param>
      /// <param name="region"><see cref="System.Drawing.Region"/> to draw within or null</param>
      /// <param name="scale">Scale of intended size over actual size of this node</param>
      public override void PaintLink (Graphics g, IActivityNode parent, IActivityNode child, Region region, Decimal scale)
         {
         }


      /// <summary>
      /// Paints the content of a node.
      /// </summary>
      /// <param name="g">Graphics to draw on</param>
      /// <param name="node">Object representing the node being drawn</param>
      /// <param name="region"><see cref="System.Drawing.Region"/> to draw within or null</param>
      /// <param name="scale">Scale of intended size over actual size of this node</param>
      public override void PaintItem (Graphics g, IActivityNode node, Region region, Decimal scale)
         {
         }


      /// <summary>
      /// Paints an icon of a node.
      /// </summary>
      /// <param name="g">Graphics to draw on</param>
      /// <param name="node">Object representing the node being drawn</param>
      /// <param name="position">Position and size to be used</param>
      /// <param name="state">The state of the node, e.g. selected</param>
      /// <param name="scale">Scale of intended size over actual size of this node</param>
      public override void PaintIcon (Graphics g, IActivityNode node, IArea position, INodeVisualState state,
         decimal scale)
         {
         }
      #endregion


      /// <summary>
      /// Complete the object after the XML deserialization has finished:
      /// bring it in line with its parent and link it to its clone source.
      /// </summary>
      ///<returns>Always true</returns>
      public override bool FinishDeserialization ()
         {
         base.FinishDeserialization ();
         // Handlers skip checks while InDeserialization is set, so the parent sync and clone link
         // are done here once loading has finished.
         Parent_ContentChanged ();
         LinkCloneSource ();
         return true;
         }


      /// <summary>
      /// Prepare serialization of a new instrument experiment.
      /// Put the index and an appropriate name into it.
      /// Propagate preparing of serialization into sub objects.
      /// Prepare commands / methods to be serialized.
      /// </summary>
      public override void SerializationPrepare (ICounter counter)
         {
         base.SerializationPrepare (counter);
         Fs_Fullscan myExperiment = Parent as Fs_Fullscan;
         if (myExperiment != null)
            {
            // Stores the parent's id as DdMasterId at save time, since InheritParentsMasterId is
            // false and the link would otherwise not be kept.
            DdMasterId = myExperiment.MasterId;
            }
         }


      /// <summary>
      /// Override fetching values to load an independent
      /// set of storage parameters from the file, soon to
      /// be stored in the actual storage containers.
      /// </summary>
      protected override void DeserializeValues (ISerializationDictionary values)
         {
         base.DeserializeValues (values);
         // Only the upper isolation bound is loaded from the file; the start is always reset to
         // the instrument's dummy width and Inclusion to 1, whatever the file holds.
         IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
         ISerializationAttributes dummy;
         IsolationRange.End = values.RetrieveDecimal ("Isolation_high", out dummy, UnitsMz);
         Inclusion = 1;
         }
      #endregion
      }
   }
