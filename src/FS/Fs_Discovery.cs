/*
 * An action that sits under a full-scan parent and takes no space in the drawn graph. It copies
 * the parent's polarity and source energy whenever the parent's content changes. It also forwards
 * its own changes up to the parent. When the parent's own parent is also an Fs_Fullscan whose
 * Discovery is another instance, this one becomes a clone of it. As a clone it copies that
 * instance's relevant data, takes the opposite polarity and is destroyed when the source is
 * disposed. Linking is held back during deserialization until FinishDeserialization, and
 * Fs_Discovery1 differs only in its XML name.
 */
using System;
using System.Drawing;

using Brimerel.MethodEditor.Link;

using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.XmlNonVisual;
using Brimerel.MethodEditor.Link.Toolbox.Resources;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Toolbox.XmlToolbox;

using Brimerel.MethodEditor.Generic;

using Brimerel.MethodEditor.Ceres;


namespace Brimerel.MethodEditor.Ceres.FS
{
  #region interface Fs_Discovery

  internal class Fs_Discovery : CeresAction
  {
    #region construction

    internal Fs_Discovery( IToolbox toolbox, InstrumentValues instrumentValues )
    : base( toolbox, instrumentValues )
    {
      // Relevant lists the element groups this action takes part in; Check reuses it minus
      // precursor limitations and source energy.
      Relevant =  PrometheusElements.PrecursorLimitations
	        | PrometheusElements.SourceEnergy
	        | PrometheusElements.Ranges
	        | PrometheusElements.Teasers
          ;

      m_view = new Fs_DiscoveryView( this );
      m_view.Recheck();

      ContentChanged += Fs_Discovery_ContentChanged;
      IsolationRange.Changed += Range_Changed;
    }

    protected override void Dispose(bool disposeEvenManagedStuff)
    {
	    if (disposeEvenManagedStuff)
	    {
        // Unlinking first removes the source's Disposing handler, so a source disposed later
        // cannot call Toolbox.Destroy on this already disposed instance.
        UnlinkCloneSource();
	      try
	      {
          IsolationRange.Changed -= Range_Changed;
          ContentChanged -= Fs_Discovery_ContentChanged;
	      }
	      catch
	      {
	      }
	    }
	    base.Dispose(disposeEvenManagedStuff);
    }

    internal void UnlinkCloneSource()
    {
      if (m_cloneSource != null)
      {
        // The field is cleared before unsubscribing, so a nested call made while unhooking finds
        // no source and does nothing.
        Fs_Discovery cloneSource = m_cloneSource;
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

    /// <summary>
    /// A source exists only when the parent is an Fs_Fullscan whose own parent is an Fs_Fullscan;
    /// that grandparent's Discovery is the source unless it is this very instance. During
    /// deserialization no link is made, and FinishDeserialization calls this again. The direct call
    /// at the end copies the source's current state at once.
    /// </summary>
    internal void LinkCloneSource()
    {
      UnlinkCloneSource();
      Fs_Fullscan parent = Parent as Fs_Fullscan;
      if (parent != null)
      {
        parent = parent.Parent as Fs_Fullscan;
        if (parent != null)
        {
          Fs_Discovery discovery = parent.Discovery;
          if (discovery == this) return;

          if (discovery != null)
          {
            if (!InDeserialization)
            {
              discovery.Disposing += CloneSource_Disposing;
              discovery.ContentChanged += CloneSource_ContentChanged;
              m_cloneSource = discovery;
              CloneSource_ContentChanged(discovery);
            }
          }
        }
      }
    }

    /// <summary>
    /// A clone never outlives its source: it unlinks and has the toolbox destroy it.
    /// </summary>
    private void CloneSource_Disposing( Object sender, EventArgs e )
    {
      UnlinkCloneSource();
      Toolbox.Destroy( this );
    }

    /// <summary>
    /// The expected source is derived again from the grandparent on each change. If the sender is
    /// null or is no longer that grandparent's Discovery, the link is dropped instead of copying.
    /// Otherwise data is copied without the KeepClone elements and polarity is flipped: a Positive
    /// master gives a Negative clone, and any other value gives Positive.
    /// </summary>
    void CloneSource_ContentChanged( Fs_Discovery master )
    {
      Fs_Discovery cloneSource = null;
      Fs_Fullscan parent = Parent as Fs_Fullscan;
      if (parent != null)
      {
        parent = parent.Parent as Fs_Fullscan;
        if (parent != null)
        {
          cloneSource = parent.Discovery;
        }
      }

      if( master == null || master != cloneSource )
      {
        UnlinkCloneSource();
      }
      else
      {
        master.CopyRelevantData( this, Relevant & ~PrometheusElements.KeepClone );
        Polarity = master.Polarity == InstrumentPolarity.Positive ? InstrumentPolarity.Negative : InstrumentPolarity.Positive;
      }
    }

    private void CloneSource_ContentChanged(Object sender, EventArgs e)
    {
      CloneSource_ContentChanged( sender as Fs_Discovery );
    }

    /// <summary>
    /// While a clone source is linked it governs the content, so parent changes are ignored here;
    /// otherwise the view is rechecked and polarity and source energy follow the parent.
    /// </summary>
    void Parent_ContentChanged()
    {
      if (InDeserialization || m_cloneSource != null)
        return;

      if( m_view != null )
      {
        m_view.Recheck();
      }

      Fs_Fullscan parent = Parent as Fs_Fullscan;
      if( parent != null )
      {
        Polarity = parent.Polarity;
        SourceEnergy = parent.SourceEnergy;
      }
    }

    void Parent_ContentChanged( Object sender, EventArgs e )
    {
      Parent_ContentChanged();
    }

    /// <summary>
    /// Raises the parent's ContentChanged so changes made here reach whatever listens on the
    /// parent.
    /// </summary>
    void Fs_Discovery_ContentChanged( Object sender, EventArgs e )
    {
      if( Parent != null )
        Parent.FireContentChanged();
    }

    void Range_Changed( Object sender, EventArgs e)
    {
      if( InDeserialization )
        return;

      m_view.Recheck();
    }

    #endregion // construction

    #region access

    internal const int DefaultExcludeIsotopes = 1;

    /// <summary>
    /// Reported one epsilon below the instrument minimum, so a value exactly at that minimum still
    /// lies above the bound.
    /// </summary>
    public override decimal MaxInjectTimeMinimum { get { return InstrumentValues.MaxInjectTimeMinimum - InstrumentValues.MaxInjectTimeEpsilon; } }
    public override decimal MaxInjectTime { get { return MaxInjectTimeAuto; } set { MaxInjectTimeAuto = value; } }
    
    internal int DefaultAgcTarget { get { return 50000; } }
    internal int DefaultMinimumAgcTarget { get { return InstrumentValues.MinimumAgcTargetDefault; } }

    protected override string XmlName { get { return "FullMS.Discovery.2"; } }

    static internal readonly decimal DefaultNce = 30M;
    static internal readonly decimal DefaultUnderFill = 1M;

    private Fs_DiscoveryView m_view;
    private Fs_Discovery m_cloneSource;

    public override IPrometheusActionView CoreView { get { return m_view; } }
    /// <summary>
    /// The parent's master id is not inherited; SerializationPrepare stores it as DdMasterId
    /// instead.
    /// </summary>
    protected override bool InheritParentsMasterId { get { return false; } }
    
    public override PrometheusElements Check { get { return Relevant & ~(PrometheusElements.PrecursorLimitations | PrometheusElements.SourceEnergy); } }

    #endregion // access

    #region operation

    protected override PrometheusAction CreateNewInstance()
    {
      return new Fs_Discovery( Toolbox, InstrumentValues );
    }

    public override bool CanCollapse()
    {
      return true;
    }

    public override bool CanExpand()
    {
      return false;
    }

    public override bool AcceptsInCompound( IAction orphan )
    {
      return false;
    }

    /// <summary>
    /// The order matters: the clone link and the old parent's handler are dropped first. The new
    /// parent is then attached and synced at once. Relinking comes last because it needs the new
    /// grandparent.
    /// </summary>
    public override IAction Parent
    {
      get { return base.Parent; }

      set
      {
        UnlinkCloneSource();
        if (Parent != null)
          Parent.ContentChanged -= Parent_ContentChanged;

        base.Parent = value;

        if (Parent != null)
        {
          Parent.ContentChanged += new EventHandler( Parent_ContentChanged );
          Parent_ContentChanged();
        }
        LinkCloneSource();
      }
    }

    /// <summary>
    /// Only a full-scan parent qualifies, and Fs_FullscanComponent is excluded even though it
    /// passes the first type test.
    /// </summary>
    public override bool CanLinkTo(IAction parentCandidate)
    {
      if (parentCandidate == null)
        return false;

      if ((parentCandidate is Fs_Fullscan) && !(parentCandidate is Fs_FullscanComponent))
        return true;

      return false;
    }


    public override bool Accepts( INode orphan )
    {
	    return false;
    }
    public override void Layout( IPosition upperLeft )
    {
	    // A range starting at -1 with length 0 leaves both bounds empty; the paint methods below
	    // draw nothing either.
	    IRange empty = Toolbox.CreateRange( -1, 0 );
	    CoreBounds.RangeX = empty;
	    CoreBounds.RangeY = empty;

	    Bounds.RangeX = empty;
	    Bounds.RangeY = empty;
    }

    public override void New()
    {
      // Defaults are applied under one delayed update, and ResetModified at the end keeps them
      // from counting as edits.
      using (GetDelayedUpdate())
      {
        base.New();
        
        HcdEnergies = new CollisionEnergies(InstrumentValues, new Decimal[1] { DefaultNce });

        Resolution = 17500;
        int oldMin = MinimumAgcTarget;
        AgcTarget = DefaultAgcTarget;
        // For example, an old minimum of 100000 against AgcTarget 50000 becomes 50000, while an
        // old minimum of 20000 stays 20000.
        MinimumAgcTarget = Math.Min( AgcTarget, oldMin ); // weaker only if wanted
        MaxInjectTime = -1;
        DdMasterId = 0;

        // Start holds a placeholder; only End carries the isolation width, and deserialization
        // likewise reads only "Isolation_high".
        IsolationRange.Start = InstrumentValues.IsolationWidthDummy;
        IsolationRange.End = InstrumentValues.QuantIsolationWidthDefault;
        Runtime.Set( 0, InstrumentValues.MethodTimeMaximum );

        DefaultChargeState = 1;
        Inclusion = 1;
        Loop_Count = 1;
        DynamicExclusion = -1;
        ExcludeIsotopes = DefaultExcludeIsotopes;
        PickOtherIfIdle = 1;
        ResetModified();
      }
    }


    public override string PublicName { get { return "Full MS discovery component"; } }

    public override void SerializationPrepare( ICounter counter )
    {
      base.SerializationPrepare( counter );
      Fs_Fullscan parent = Parent as Fs_Fullscan;

      if (parent != null)
      {
        DdMasterId = parent.MasterId;
      }
    }

    protected override void DeserializeValues( ISerializationDictionary values )
    {
      base.DeserializeValues( values );

      // Start is reset to the placeholder because only the upper value is stored.
      IsolationRange.Start = InstrumentValues.IsolationWidthDummy;

      ISerializationAttributes dummy;
      IsolationRange.End = values.RetrieveDecimal( "Isolation_high", out dummy, UnitsMz );

      Inclusion = 1;
    }

    /// <summary>
    /// Parent and clone handlers return early during deserialization, so the parent's values are
    /// pulled in now, and the clone link is made afterwards.
    /// </summary>
    public override bool FinishDeserialization()
    {
      base.FinishDeserialization();
      Parent_ContentChanged(); // set yourself right
      LinkCloneSource();
      return true;
    }
    #endregion // operation

    #region Paintable
    public override void PaintLink(Graphics g, IActivityNode parent, IActivityNode child, Region region, decimal scale)
    {
    }

    public override void PaintItem(Graphics g, IActivityNode node, Region region, decimal scale)
    {
    }

    public override void PaintIcon(Graphics g, IActivityNode node, IArea position, INodeVisualState state, decimal scale)
    {
    }
    #endregion // Paintable
  }


  /// <summary>
  /// Behaves as Fs_Discovery but is read and written under the XML name "FullMS.Discovery.1".
  /// </summary>
  internal class Fs_Discovery1 : Fs_Discovery
  {
    internal Fs_Discovery1( IToolbox toolbox, InstrumentValues instrumentValues )
    : base( toolbox, instrumentValues )
    {
    }

    protected override string XmlName { get { return "FullMS.Discovery.1"; } }
  }
  #endregion // interface Fs_Discovery
}
