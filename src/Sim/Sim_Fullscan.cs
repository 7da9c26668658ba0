/*
 * Models a targeted SIM experiment node that can own a Sim_MsMs confirmation child and a
 * Sim_Fullscan child acting as its polarity copy. A child Sim_Fullscan links to its parent as
 * clone source: it subscribes to the parent's Disposing and ContentChanged events, copies the
 * parent's relevant settings, mirrors its confirmation and takes the opposite polarity. It
 * destroys itself when the parent is disposed. Linking is redone whenever Parent changes, after
 * Clone and after deserialization, and it is undone in Dispose. Painting is done only for the
 * experiment head, and the core view is given only to the head and its direct polarity copy.
 * Sim_Fullscan1 differs only in its XML name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Brimerel.Framework.Utilities;
using Brimerel.MethodEditor.Ceres.FS;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.DockingForm.ImplementationBases;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.Prometheus;

namespace Brimerel.MethodEditor.Ceres.Sim
{
  /// <summary>
  /// SIM.
  /// </summary>
  /// <remarks>SIM</remarks>
  class Sim_Fullscan : CannedExperiment, IGanttItem
  {
    #region GUI

    /// <summary>
    /// Built in the constructor; it is told to recheck whenever the isolation range changes outside
    /// deserialization.
    /// </summary>
    private Sim_FullscanView m_view;

    #endregion
    internal const string ExperimentName = "SIM";
    /// <summary>
    /// Used as the middle segment of the path reported for an empty inclusion list in
    /// GetStorageState.
    /// </summary>
    internal const string Templates = "General";

    internal Sim_Fullscan(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues, null)
    {
      // PolarityBase is part of Relevant but is left out of both Check and the data a polarity
      // copy takes from its master.
      Relevant = PrometheusElements.CeresInclusion | PrometheusElements.PrecursorMassRange |
        PrometheusElements.Ce | PrometheusElements.Resolution | PrometheusElements.DdMasterScan |
        PrometheusElements.MaximumScanTime | PrometheusElements.AgcTarget | PrometheusElements.ChargeStateRequirement |
        PrometheusElements.DdScanPrediction | PrometheusElements.PolarityBase;

      m_view = new Sim_FullscanView(this);

      // Detached again in Dispose.
      IsolationRange.Changed += Range_Changed;
    }

    /// <summary>
    /// Parent Sim_Fullscan whose Disposing and ContentChanged events this instance handles; null
    /// while unlinked.
    /// </summary>
    private Sim_Fullscan m_cloneSource;

    protected override void Dispose(bool disposeEvenManagedStuff)
    {
      // Each cleanup step has its own try block, so a failure in one still lets the rest and
      // base.Dispose run.
      if (disposeEvenManagedStuff)
      {
        try
        {
          IsolationRange.Changed -= Range_Changed;
        }
        catch { } // fall through
        // Also unlinks the Sim_MsMs child from its own clone source.
        UnlinkCloneSource();
        Image image;
        try
        {
          // The field is cleared before disposing, so a later Image call loads a fresh resource
          // instead of returning a disposed one.
          image = m_standardImage;
          m_standardImage = null;

          if (image != null)
            image.Dispose();
        }
        catch { } // fall thru
        try
        {
          image = m_confirmationImage;
          m_confirmationImage = null;

          if (image != null)
            image.Dispose();
        }
        catch { } // fall thru
      }
      base.Dispose(disposeEvenManagedStuff);
    }

    private void Range_Changed(object sender, EventArgs e)
    {
      // Range changes arriving while values are being deserialized do not trigger a view recheck.
      if (InDeserialization)
        return;
      m_view.Recheck();
    }

    public override object Clone()
    {
      // The clone links to its Parent only if that parent is a Sim_Fullscan; otherwise
      // LinkCloneSource just leaves it unlinked.
      object result = base.Clone();

      ((Sim_Fullscan)result).LinkCloneSource();

      return result;
    }

    private void UnlinkCloneSource()
    {
      var msms = MsMs;

      if (msms != null)
        msms.UnlinkCloneSource();

      if (m_cloneSource != null)
      {
        // The field is cleared before the handlers are removed, so a reentrant call sees it as
        // already unlinked.
        Sim_Fullscan cloneSource = m_cloneSource;
        m_cloneSource = null;

        if (cloneSource != null)
        {
          try
          {
            cloneSource.Disposing -= CloneSource_Disposing;
            cloneSource.ContentChanged -= CloneSource_ContentChanged;
          }
          catch {}
        }
      }
    }

    private void LinkCloneSource()
    {
      // Unlinking first keeps handlers from being attached twice, since this runs from the Parent
      // setter, Clone and FinishDeserialization.
      UnlinkCloneSource();

      var master = Parent as Sim_Fullscan;
      // Nothing is linked during deserialization; FinishDeserialization calls this again
      // afterwards.
      if (master != null && !InDeserialization)
      {
        master.Disposing += CloneSource_Disposing;
        master.ContentChanged += CloneSource_ContentChanged;

        m_cloneSource = master;

        var msms = MsMs;

        if (msms != null)
          msms.LinkCloneSource();

        // Syncs the copy with its master at once instead of waiting for the master's next change.
        CloneSource_ContentChanged(master);
      }
    }

    private void CloneSource_Disposing(object sender, EventArgs e)
    {
      UnlinkCloneSource();

      // A polarity copy cannot outlive its master, so it removes itself through the toolbox.
      Toolbox.Destroy(this);
    }

    private void CloneSource_ContentChanged(Sim_Fullscan master)
    {
      // If the sender is no longer this node's parent (for example after reparenting), the stale
      // link is dropped instead of copying data.
      if (master == null || !ReferenceEquals(master, Parent))
      {
        UnlinkCloneSource();
        return;
      }

      master.CopyRelevantData(this, Relevant & ~PrometheusElements.PolarityBase);
      MsMsConfirmation = master.MsMsConfirmation;
      // Inverts the master: a Positive master gives a Negative copy, and any other master polarity
      // gives a Positive copy.
      Polarity = (master.Polarity == InstrumentPolarity.Positive ? InstrumentPolarity.Negative : InstrumentPolarity.Positive);
    }

    private void CloneSource_ContentChanged(object sender, EventArgs e)
    {
      // Adapts the event signature; a sender that is not a Sim_Fullscan arrives as null and causes
      // an unlink.
      CloneSource_ContentChanged(sender as Sim_Fullscan);
    }

    /// <summary>
    /// Returns the first child of type T in Children order, or null if Children is null or nothing
    /// matches.
    /// </summary>
    private T GetChild<T>() where T : class, IAction
    {
      if (Children != null)
      {
        foreach (IAction child in Children)
        {
          T result = child as T;

          if (result != null)
            return result;
        }
      }

      return null;
    }
    
    internal Sim_MsMs MsMs
    {
      get { return GetChild<Sim_MsMs>(); }
    }

    internal Sim_Fullscan PolarityCopy
    {
      get { return GetChild<Sim_Fullscan>(); }
    }

    internal bool IsExperimentHead
    {
      // True when the parent is anything other than a Sim_Fullscan, including no parent at all.
      get { return !(Parent is Sim_Fullscan); }
    }

    protected virtual Sim_MsMs CreateMsMs()
    {
      return new Sim_MsMs(Toolbox, InstrumentValues);
    }

    internal int MsMsConfirmation
    {
      get
      {
        // Counts confirmation as 1 when a Sim_MsMs child exists and 0 otherwise.
        return (MsMs != null ? 1 : 0);
      }
      set
      {
        using (GetDelayedUpdate())
        {
          if (MsMsConfirmation != value)
          {
            // Zero destroys the MsMs child; any other value that differs from the current count
            // creates and links a new one.
            if (value == 0)
              Toolbox.Destroy(MsMs);
            else
            {
              var item = CreateMsMs();
              Toolbox.EstablishLink(this, item, false);

              var polarityCopy = PolarityCopy;

              if (polarityCopy != null)
              {
                int index = Children.IndexOf(polarityCopy);

                if (index >= 0)
                {
                  // Builds the old indices in ascending order with the polarity copy's index moved
                  // to the end. With three children and the copy at index 1: the last entry is 1,
                  // read 0 gives 0, and read 1 skips write 1 and gives 2, so the result is
                  // [0,2,1].
                  int[] permutation = new int[Children.Count];

                  permutation[permutation.Length - 1] = index;

                  int write = 0;
                  for (int read = 0; read < permutation.Length - 1; ++read)
                  {
                    if (write == index)
                      ++write;
                    permutation[read] = write;
                    ++write;
                  }

                  Children.Rearrange(permutation);
                }
              }
            }

            Toolbox.SelectionUpdated(true);
          }
        }
      }
    }

    internal int MsMsConfirmationBackup
    {
      get
      {
        // Same test as MsMsConfirmation but over ChildrenBackup.
        foreach (IAction child in ChildrenBackup)
        {
          if (child is Sim_MsMs)
            return 1;
        }

        return 0;
      }
    }

    internal int DefaultAgcTarget
    {
      get
      {
        // Default applied by New.
        return 50000;
      }
    }

    internal int DefaultMaxInjectTime
    {
      get
      {
        // Default applied by New through the MaxInjectTime setter.
        return -1;
      }
    }

    #region implementation of IFullscanOrbitrap

    public override decimal MaxInjectTimeMinimum
    {
      get
      {
        // Lowered by the epsilon so the exact instrument minimum still passes a comparison against
        // it.
        return (InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon);
      }
    }

    public override decimal MaxInjectTime
    {
      get
      {
        // Forwards to MaxInjectTimeAuto in both directions.
        return MaxInjectTimeAuto;
      }
      set
      {
        MaxInjectTimeAuto = value;
      }
    }

    public override PolarityState PolarityState
    {
      get
      {
        // A polarity copy always reports AlternatingStart, and a head with a copy reports
        // SwitchingStart.
        if (Parent is Sim_Fullscan)
          return PolarityState.AlternatingStart;

        if (PolarityCopy != null)
          return PolarityState.SwitchingStart;

        return base.PolarityState;
      }
      set
      {
        // Polarity copies ignore writes; their polarity comes from the master.
        if (Parent is Sim_Fullscan)
          return;

        if (value == PolarityState)
          return;

        switch(value)
        {
          // A change between Positive and Negative with no copy present is written straight to the
          // base.
          case PolarityState.Positive:
          case PolarityState.Negative:
            switch(PolarityState)
            {
              case PolarityState.Positive:
              case PolarityState.Negative:
                base.PolarityState = value;
                return;
            }
            break;
          // AlternatingStart is reserved for copies and cannot be requested.
          case PolarityState.AlternatingStart:
            return;
        }

        if (PolarityState == PolarityState.AlternatingStart)
          return;

        using(GetDelayedUpdate())
        {
          // Leaving switching mode destroys the copy, then stores the requested polarity.
          if (PolarityCopy != null)
          {
            Toolbox.Destroy(PolarityCopy);

            base.PolarityState = value;

            return;
          }

          // Entering switching mode fixes the head at Positive and adds a new instance as child,
          // which becomes Negative when it syncs with this node as its master.
          base.PolarityState = PolarityState.Positive;

          var duplicate = CreateNewInstance();

          Toolbox.EstablishLink(this, duplicate, false);
          FireContentChanged();
        }
      }
    }

    public override PolaritySwitching PolaritySwitching
    {
      get
      {
        return PolarityHelper.AsSwitching(PolarityState);
      }
      set
      {
        // Only the head applies this: Off maps to Positive, Constant to Negative and During to
        // SwitchingStart.
        if (!IsExperimentHead)
          return;

        switch(value)
        {
          case PolaritySwitching.Off:
            PolarityState = PolarityState.Positive;
            break;
          case PolaritySwitching.Constant:
            PolarityState = PolarityState.Negative;
            break;
          case PolaritySwitching.During:
            PolarityState = PolarityState.SwitchingStart;
            break;
        }
      }
    }

    public override PolaritySwitching PolaritySwitchingBackup
    {
      get
      {
        // Reports During when this node is a copy or when the backed-up children contain a copy.
        if (Parent is Sim_Fullscan)
          return PolaritySwitching.During;

        foreach (IAction child in ChildrenBackup)
        {
          if (child is Sim_Fullscan)
            return PolaritySwitching.During;
        }

        return PolarityHelper.AsSwitching(PolarityBackup);
      }
    }

    #endregion

    #region IPrometheusAction

    private Image m_standardImage;
    private Image m_confirmationImage;

    public override Image Image
    {
      get
      {
        // Picks the confirmation icon when an MsMs child exists and caches each icon separately.
        if (MsMs != null)
        {
          if (m_confirmationImage == null)
            m_confirmationImage = Resources.MethodCeresSimConfirmation;
          return m_confirmationImage;
        }
        else
        {
          if (m_standardImage == null)
            m_standardImage = Resources.MethodCeresSim;
          return m_standardImage;
        }
      }
    }

    protected override void Children_Changed(object sender, ISignallingListEventArgs<IAction> e)
    {
      // Child changes raise ContentChanged, which linked polarity copies use to resync.
      FireLayoutNeeded();
      FireContentChanged();
    }

    protected override void CompoundChildren_Changed(object sender, ISignallingListEventArgs<IAction> e)
    {
      FireLayoutNeeded();
      FireContentChanged();
    }

    #region GUI

    protected override string XmlName
    {
      // Sim_Fullscan1 overrides this with the ".1" name.
      get { return "Sim.Fullscan.2"; }
    }

    public override IPrometheusActionView CoreView
    {
      // Only the head and a copy whose parent is the head get the view; deeper nodes get null.
      get { return (IsExperimentHead || ((Parent is Sim_Fullscan) && ((Sim_Fullscan) Parent).IsExperimentHead)) ? m_view : null; }
    }

    protected override bool InheritParentsMasterId
    {
      get
      {
        return false;
      }
    }

    #endregion

    public override PrometheusElements Check
    {
      get
      {
        return Relevant & ~(PrometheusElements.PolarityBase);
      }
    }

    protected override PrometheusAction CreateNewInstance()
    {
      return new Sim_Fullscan(Toolbox, InstrumentValues);
    }

    protected override void DeserializeValues(ISerializationDictionary values)
    {
      base.DeserializeValues(values);

      // Start is always the dummy width; only End is read from the stored "Isolation_high" value.
      IsolationRange.Start = InstrumentValues.IsolationWidthDummy;

      ISerializationAttributes attributes;

      IsolationRange.End = values.RetrieveDecimal("Isolation_high", out attributes, UnitsMz);
    }

    public override void GetStorageState(Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
    {
      if ((desired & (Cfr21Entry.Type.Orbitrap | Cfr21Entry.Type.Quant)) != 0)
      {
        // For Orbitrap or Quant checks, looks up the inclusion table in the enclosing method.
        ITableInclusion inclusion = Toolbox.FindUp<IMethod>(this).FindLeaf<ITableInclusion>();

        if (inclusion != null)
        {
          if (inclusion.DataRows < 1)
          {
            string path = Get(DescriptionType.MasterTemplate) + '.' + Sim_Fullscan.Templates + '.' + SummaryHelperInvariant.GetName(typeof(Sim_MsMsView), nameof(MsMsConfirmation));

            items.Add(new Cfr21Entry(Cfr21Entry.Type.Orbitrap, "Inclusion list is empty", path));
          }
          else
          {
            // Starting at the extremes means that when no row has a QuantMass, min stays above max
            // and no span check runs.
            decimal min = decimal.MaxValue, max = decimal.MinValue;
            string dummy = null;

            for (int i = 0; i < inclusion.DataRows; ++i)
            {
              decimal? value = (decimal?)inclusion.CellValueNeeded(i, TableField.QuantMass, ref dummy);

              if (value.HasValue)
              {
                min = Math.Min(min, value.Value);
                max = Math.Max(max, value.Value);
              }
            }

            decimal ratio = InstrumentValues.MassRangeRatioMaximum;

            // Equal masses skip the check. With made-up numbers min 200, ratio 3 and max 700, 600
            // < 700 adds an entry, but only when MsxCount exceeds 1.
            if (min < max)
            {
              if (min * ratio < max)
              {
                if (MsxCount > 1)
                  items.Add(new Cfr21Entry(Cfr21Entry.Type.SecurityOrder,
                    string.Format(NumberFormatInfo.CurrentInfo, "Inclusion masses span exceeds factor {0}", ratio),
                    Get(DescriptionType.MasterTemplate)));
              }
            }
          }
        }
      }

      // Base entries are added whatever was found above.
      base.GetStorageState(desired, items, reset);
    }

    #endregion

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
        // Acts only on a real change: unlink from the old parent, set it, then relink to the new
        // one.
        if (!ReferenceEquals(Parent, value))
        {
          UnlinkCloneSource();

          base.Parent = value;

          LinkCloneSource();
        }
      }
    }

    protected override bool AcceptAsPredecessor(CeresAction action)
    {
      // Exact type match, so subclasses of Fs_Fullscan are not accepted.
      return action.GetType().Equals(typeof (Fs_Fullscan));
    }

    public override bool CanLinkTo(IAction parentCandidate)
    {
      var fullscan = parentCandidate as Sim_Fullscan;
      if (fullscan != null)
        return (fullscan.IsExperimentHead && fullscan.PolarityCopy == null);
      return base.CanLinkTo(parentCandidate);
    }

    public override bool Accepts(INode orphan)
    {
      if (orphan == null)
        return false;

      var fullscan = orphan as Sim_Fullscan;
      if (fullscan != null)
      {
        // A second Sim_Fullscan is refused if either side already has a copy, a Sim_MsMs only if
        // none exists yet, and anything else is refused.
        if (PolarityCopy != null || fullscan.PolarityCopy != null)
          return false;

        return true;
      }

      if (orphan is Sim_MsMs)
      {
        if (MsMs != null)
          return false;
        return true;
      }

      return false;
    }

    public override void New()
    {
      using (GetDelayedUpdate())
      {
        base.New();

        HcdEnergies = new CollisionEnergies(InstrumentValues, new decimal[] { 0.0M });
        Resolution = 35000;
        AgcTarget = DefaultAgcTarget;
        MaxInjectTime = DefaultMaxInjectTime;
        DdMasterId = 0;

        IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
        IsolationRange.End = InstrumentValues.QuantIsolationWidthDefault;

        Runtime.Set(0.0M, InstrumentValues.MethodTimeMaximum);

        DefaultChargeState = 1;
        Inclusion = 1;
        TargetSorting = 0;
        AutoMsxDetectMassRange = 1.0M;

        // Destroys any MsMs child left from earlier settings.
        MsMsConfirmation = 0;
        
        // Runs last so the defaults above do not count as modifications.
        ResetModified();
      }
    }

    #region implementation of IGanttItem

    IRange IGanttItem.Runtime
    {
      // Wraps Runtime in a fresh toolbox range for the Gantt view.
      get { return Toolbox.CreateRange(Runtime); }
    }

    #endregion

    #region Basics

    public override string PublicName
    {
      get { return ExperimentName; }
    }

    public override string Get(DescriptionType description)
    {
      switch (description)
      {
        case DescriptionType.ExperimentBackground:
        case DescriptionType.ExperimentRisk:
          return "Targeted Single Ion Monitoring with optional HCD requires an inclusion list";
        case DescriptionType.ExperimentGenericName:
          return "Targeted SIM";
      }
      return base.Get(description);
    }

    #endregion

    #region paint

    public override bool FinishDeserialization()
    {
      base.FinishDeserialization();

      // Makes the link that LinkCloneSource skipped during deserialization.
      LinkCloneSource();

      return true;
    }

    public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
    {
      // Copies are not drawn separately; only the head paints its link, item and icon.
      if (IsExperimentHead)
        base.PaintLink(g, parent, child, region, scale);
    }

    public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
    {
      if (IsExperimentHead)
        base.PaintItem(g, node, region, scale);
    }

    public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
    {
      if (IsExperimentHead)
        base.PaintIcon(g, node, position, state, scale);
    }

    #endregion
  }

  /// <summary>
  /// SIM.
  /// </summary>
  /// <remarks>
  /// SIM.1
  /// </remarks>
  class Sim_Fullscan1 : Sim_Fullscan
  {
    /// <summary>
    /// Same behaviour as Sim_Fullscan; only the XML name differs.
    /// </summary>
    internal Sim_Fullscan1(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues)
    {
      // NOP
    }

    protected override string XmlName
    {
      get { return "Sim.Fullscan.1"; }
    }
  }
}
