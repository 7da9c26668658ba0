// Stand-in of the method editor's framework, written from the plug-in's calls: the view of a node
// that the property grid shows, and the values it shows that the framework defines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// What the property grid shows for a node.
	/// </summary>
	public interface IPrometheusActionView
	{
		PrometheusAction Node { get; }
		void Inform(Reporter.Reporter reporter);
	}

	/// <summary>
	/// Base of the plug-in's views: their browsable properties are the rows of the grid.
	/// </summary>
	public abstract class PrometheusActionView : IPrometheusActionView
	{
		public abstract PrometheusAction Node { get; }

		/// <summary>Adds this view's rows to a report.</summary>
		public virtual void Inform(Reporter.Reporter reporter)
		{
		}
	}

	/// <summary>
	/// One to three collision energies of a scan. Immutable; equal when the energies are.
	/// </summary>
	public class CollisionEnergies
	{
		public CollisionEnergies(InstrumentValues instrumentValues, decimal[] energies)
		{
			InstrumentValues = instrumentValues;
			Energies = (decimal[])energies.Clone();
		}

		public InstrumentValues InstrumentValues { get; private set; }

		public decimal[] Energies { get; private set; }

		public override bool Equals(object obj)
		{
			CollisionEnergies other = obj as CollisionEnergies;
			return other != null && other.Energies.SequenceEqual(Energies);
		}

		public override int GetHashCode()
		{
			return Energies.Aggregate(17, (hash, energy) => hash * 31 + energy.GetHashCode());
		}

		public override string ToString()
		{
			return string.Join(", ", Energies.Select(energy => energy.ToString(CultureInfo.InvariantCulture)));
		}
	}

	public static class PolarityHelper
	{
		/// <summary>The switching setting that a polarity state stands for.</summary>
		public static PolaritySwitching AsSwitching(this PolarityState state)
		{
			switch (state)
			{
			case PolarityState.TargetNegativePolarity:
				return PolaritySwitching.NegativeOnly;
			case PolarityState.TargetPositivePolarity:
				return PolaritySwitching.PositiveOnly;
			default:
				return PolaritySwitching.PositiveAndNegative;
			}
		}
	}

	public static class NodeTools
	{
		/// <summary>The first node of type T at or below node, depth first.</summary>
		public static T FindLeaf<T>(this INode node) where T : class
		{
			if (node == null)
			{
				return null;
			}
			T found = node as T;
			if (found != null)
			{
				return found;
			}
			foreach (INode child in node.DownNodes)
			{
				found = FindLeaf<T>(child);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>The first node of type T at or above node.</summary>
		public static T FindUp<T>(this INode node) where T : class
		{
			for (; node != null; node = node.UpNode)
			{
				T found = node as T;
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
