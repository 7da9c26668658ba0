// Stand-in of the method editor's framework, written from the plug-in's calls: the node
// interfaces of a method tree (method, segment, template, actions) and the signalling lists.
using System;
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Data;

namespace Brimerel.MethodEditor.Link
{
	/// <summary>
	/// A node of the method tree.
	/// </summary>
	public interface INode
	{
		event EventHandler ContentChanged;
		event EventHandler Disposing;

		/// <summary>The node above, as the tree holds it (parent or compound master).</summary>
		INode UpNode { get; }

		/// <summary>The nodes below (children, compound children and other leaves).</summary>
		IEnumerable<INode> DownNodes { get; }
	}

	/// <summary>
	/// A node that holds compound children: nodes that form one experiment with it.
	/// </summary>
	public interface ICompoundMaster : INode
	{
		ISignallingList<IAction> CompoundChildren { get; }
	}

	/// <summary>
	/// A node that holds actions as children.
	/// </summary>
	public interface IAction : ICompoundMaster
	{
		IAction Parent { get; set; }
		ICompoundMaster CompoundMaster { get; set; }
		ISignallingList<IAction> Children { get; }
		bool CanLinkTo(IAction parentCandidate);
		bool Accepts(INode orphan);
		bool AcceptsInCompound(IAction orphan);
		void FireContentChanged();
	}

	/// <summary>A segment of a method: its children are the experiments.</summary>
	public interface ISegment : IAction
	{
	}

	/// <summary>A template's root.</summary>
	public interface ITemplate : IAction
	{
	}

	/// <summary>The method: root of the tree.</summary>
	public interface IMethod : INode
	{
	}
}

namespace Brimerel.MethodEditor.Link.Data
{
	/// <summary>
	/// The method's inclusion list.
	/// </summary>
	public interface ITableInclusion : INode
	{
		int DataRows { get; }

		/// <summary>The value of one field of one row (null where the row has none).</summary>
		object CellValueNeeded(int row, TableField field, ref string text);
	}

	/// <summary>The fields of a table row.</summary>
	public enum TableField
	{
		QuantMass,
	}

	/// <summary>
	/// What changed in a signalling list.
	/// </summary>
	public interface ISignallingListEventArgs<T>
	{
		IList<T> Added { get; }
		IList<T> Removed { get; }
	}

	/// <summary>
	/// A list that tells its owner of each change.
	/// </summary>
	public interface ISignallingList<T> : IList<T>
	{
		event EventHandler<SignallingListEventArgs<T>> Changed;

		/// <summary>
		/// Reorders the list: the item at position permutation[i] moves to position i.
		/// </summary>
		void Rearrange(int[] permutation);
	}

	public class SignallingListEventArgs<T> : EventArgs, ISignallingListEventArgs<T>
	{
		public SignallingListEventArgs(IList<T> added, IList<T> removed)
		{
			Added = added;
			Removed = removed;
		}

		public IList<T> Added { get; private set; }
		public IList<T> Removed { get; private set; }
	}

	public class SignallingList<T> : List<T>, ISignallingList<T>
	{
		public event EventHandler<SignallingListEventArgs<T>> Changed;

		public new void Add(T item)
		{
			base.Add(item);
			Fire(new[] { item }, new T[0]);
		}

		public new void Insert(int index, T item)
		{
			base.Insert(index, item);
			Fire(new[] { item }, new T[0]);
		}

		public new bool Remove(T item)
		{
			if (!base.Remove(item))
			{
				return false;
			}
			Fire(new T[0], new[] { item });
			return true;
		}

		public new void RemoveAt(int index)
		{
			Remove(this[index]);
		}

		public new void Clear()
		{
			T[] removed = ToArray();
			base.Clear();
			if (removed.Length > 0)
			{
				Fire(new T[0], removed);
			}
		}

		public void Rearrange(int[] permutation)
		{
			T[] old = ToArray();
			for (int i = 0; i < permutation.Length; ++i)
			{
				base[i] = old[permutation[i]];
			}
			Fire(new T[0], new T[0]);
		}

		void ICollection<T>.Add(T item) { Add(item); }
		bool ICollection<T>.Remove(T item) { return Remove(item); }
		void ICollection<T>.Clear() { Clear(); }
		void IList<T>.Insert(int index, T item) { Insert(index, item); }
		void IList<T>.RemoveAt(int index) { RemoveAt(index); }

		private void Fire(IList<T> added, IList<T> removed)
		{
			Changed?.Invoke(this, new SignallingListEventArgs<T>(added, removed));
		}
	}
}
