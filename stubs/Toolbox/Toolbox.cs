// Stand-in of the method editor's framework, written from the plug-in's calls: the toolbox that
// links and destroys nodes, and the method, segment and inclusion list that the host keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link.Toolbox
{
	/// <summary>
	/// The host's services that nodes call.
	/// </summary>
	public interface IToolbox
	{
		InstrumentValues InstrumentValues { get; }
		SerializeToolbox SerializeToolbox { get; }

		/// <summary>Links child under parent, in compound where the parent accepts it.</summary>
		bool EstablishLink(IAction parent, IAction child);

		/// <summary>Links child under parent: as compound child when compound is true.</summary>
		bool EstablishLink(IAction parent, IAction child, bool compound);

		/// <summary>Unlinks and disposes a node and everything below it.</summary>
		void Destroy(IAction node);

		/// <summary>Tells the host that the selected node's grid must be rebuilt.</summary>
		void SelectionUpdated(bool investigate);

		IRange CreateRange(IRange range);
		IRange CreateRange(decimal start, decimal end);
		T FindUp<T>(INode node) where T : class;
		IList<IUnit> CreateUnitList(string units);
	}

	/// <summary>
	/// The toolbox of one method editor, over one instrument's values.
	/// </summary>
	public class Toolbox : IToolbox
	{
		private readonly HashSet<IAction> m_destroying = new HashSet<IAction>();

		public Toolbox(InstrumentValues instrumentValues)
		{
			InstrumentValues = instrumentValues;
			SerializeToolbox = new SerializeToolbox(this);
		}

		public InstrumentValues InstrumentValues { get; private set; }

		public SerializeToolbox SerializeToolbox { get; private set; }

		/// <summary>While true, links are made as asked, without the nodes' rules (loading, copying).</summary>
		public bool Unchecked { get; set; }

		public bool EstablishLink(IAction parent, IAction child)
		{
			return EstablishLink(parent, child, parent.AcceptsInCompound(child));
		}

		public bool EstablishLink(IAction parent, IAction child, bool compound)
		{
			if (!Unchecked)
			{
				bool allowed = compound ? parent.AcceptsInCompound(child) : child.CanLinkTo(parent) && parent.Accepts(child);
				if (!allowed)
				{
					return false;
				}
			}
			if (compound)
			{
				parent.CompoundChildren.Add(child);
				child.CompoundMaster = parent;
			}
			else
			{
				parent.Children.Add(child);
				child.Parent = parent;
			}
			return true;
		}

		public void Destroy(IAction node)
		{
			if (node == null || !m_destroying.Add(node))
			{
				return;
			}
			try
			{
				foreach (IAction child in node.Children.ToList())
				{
					Destroy(child);
				}
				foreach (IAction child in node.CompoundChildren.ToList())
				{
					Destroy(child);
				}
				if (node.Parent != null)
				{
					node.Parent.Children.Remove(node);
					node.Parent = null;
				}
				if (node.CompoundMaster != null)
				{
					node.CompoundMaster.CompoundChildren.Remove(node);
					node.CompoundMaster = null;
				}
				IDisposable disposable = node as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			finally
			{
				m_destroying.Remove(node);
			}
		}

		/// <summary>The host has no grid open that would need rebuilding: each command reads the rows anew.</summary>
		public void SelectionUpdated(bool investigate)
		{
		}

		public IRange CreateRange(IRange range)
		{
			return new Range(range.Start, range.End);
		}

		public IRange CreateRange(decimal start, decimal end)
		{
			return new Range(start, end);
		}

		public T FindUp<T>(INode node) where T : class
		{
			return NodeTools.FindUp<T>(node);
		}

		public IList<IUnit> CreateUnitList(string units)
		{
			return Unit.ParseUnits(units);
		}

		/// <summary>
		/// A new node tree like the one below prototype: each node cloned with its relevant data,
		/// linked as in the prototype.
		/// </summary>
		public PrometheusAction CopyTree(PrometheusAction prototype)
		{
			bool wasUnchecked = Unchecked;
			Unchecked = true;
			try
			{
				PrometheusAction copy = prototype.CreateInstance();
				PrometheusAction.CopyRelevantData(prototype, copy, prototype.Relevant);
				foreach (PrometheusAction child in prototype.CompoundChildren.OfType<PrometheusAction>())
				{
					EstablishLink(copy, CopyTree(child), true);
				}
				foreach (PrometheusAction child in prototype.Children.OfType<PrometheusAction>())
				{
					EstablishLink(copy, CopyTree(child), false);
				}
				copy.ResetModified();
				return copy;
			}
			finally
			{
				Unchecked = wasUnchecked;
			}
		}
	}

	/// <summary>
	/// The method: one segment of experiments and the inclusion list.
	/// </summary>
	public class Method : IMethod
	{
		public Method()
		{
			Segment = new Segment(this);
			Inclusion = new InclusionTable(this);
		}

		public event EventHandler ContentChanged;
		public event EventHandler Disposing;

		public Segment Segment { get; private set; }

		public InclusionTable Inclusion { get; private set; }

		INode INode.UpNode
		{
			get { return null; }
		}

		IEnumerable<INode> INode.DownNodes
		{
			get { return new INode[] { Segment, Inclusion }; }
		}
	}

	/// <summary>
	/// The inclusion list of a method: the masses that data dependent scans look for.
	/// </summary>
	public class InclusionTable : ITableInclusion
	{
		private readonly Method m_method;

		internal InclusionTable(Method method)
		{
			m_method = method;
			Masses = new List<decimal>();
		}

		public event EventHandler ContentChanged;
		public event EventHandler Disposing;

		public List<decimal> Masses { get; private set; }

		public int DataRows
		{
			get { return Masses.Count; }
		}

		INode INode.UpNode
		{
			get { return m_method; }
		}

		IEnumerable<INode> INode.DownNodes
		{
			get { return new INode[0]; }
		}

		public object CellValueNeeded(int row, TableField field, ref string text)
		{
			text = Masses[row].ToString(System.Globalization.CultureInfo.InvariantCulture);
			return (decimal?)Masses[row];
		}

		public void Set(IEnumerable<decimal> masses)
		{
			Masses = masses.ToList();
			ContentChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A segment of a method; its children are the experiments.
	/// </summary>
	public class Segment : ISegment
	{
		private readonly Method m_method;
		private readonly SignallingList<IAction> m_children = new SignallingList<IAction>();
		private readonly SignallingList<IAction> m_compoundChildren = new SignallingList<IAction>();

		internal Segment(Method method)
		{
			m_method = method;
		}

		public event EventHandler ContentChanged;
		public event EventHandler Disposing;

		public IAction Parent { get { return null; } set { } }

		public ICompoundMaster CompoundMaster { get { return null; } set { } }

		public ISignallingList<IAction> Children
		{
			get { return m_children; }
		}

		public ISignallingList<IAction> CompoundChildren
		{
			get { return m_compoundChildren; }
		}

		INode INode.UpNode
		{
			get { return m_method; }
		}

		IEnumerable<INode> INode.DownNodes
		{
			get { return m_children; }
		}

		public bool CanLinkTo(IAction parentCandidate)
		{
			return false;
		}

		public bool Accepts(INode orphan)
		{
			return orphan is PrometheusAction;
		}

		public bool AcceptsInCompound(IAction orphan)
		{
			return false;
		}

		public void FireContentChanged()
		{
			ContentChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
