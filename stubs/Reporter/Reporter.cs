// Stand-in of the method editor's framework (reporting), written from the plug-in's calls.
namespace Brimerel.MethodEditor.Generic.Reporter
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using Brimerel.MethodEditor.Generic;
	using Brimerel.MethodEditor.Link.Toolbox;

	/// <summary>
	/// Collects what a view's Inform adds: values with their backups, in named groups.
	/// Run a view with <see cref="Report(IPrometheusActionView)"/> (or a node with Report(PrometheusAction)); subclasses decide what to keep.
	/// </summary>
	public abstract class Reporter
	{
		private readonly List<string> m_groups = new List<string>();
		private bool? m_supportsCfr21;

		protected Reporter(CultureInfo culture, IToolbox toolbox)
		{
			Culture = culture ?? CultureInfo.CurrentCulture;
			Helper = new SummaryHelper(Culture, toolbox);
		}

		/// <summary>Culture of the texts.</summary>
		public CultureInfo Culture { get; private set; }

		/// <summary>Names and formats the values.</summary>
		public SummaryHelper Helper { get; private set; }

		/// <summary>True for a reporter that lists audit-trail entries (a Cfr21Reporter).</summary>
		public virtual bool IsCfr21Reporter
		{
			get { return false; }
		}

		/// <summary>True when the report is for an audit-trail (CFR 21) system; defaults to IsCfr21Reporter.</summary>
		public bool SupportsCfr21
		{
			get { return m_supportsCfr21 ?? IsCfr21Reporter; }
			set { m_supportsCfr21 = value; }
		}

		/// <summary>The view being reported (set by Report).</summary>
		public IPrometheusActionView CurrentView { get; private set; }

		/// <summary>The node of the view being reported.</summary>
		public PrometheusAction CurrentNode { get; private set; }

		/// <summary>The open groups, outermost first.</summary>
		public ReadOnlyCollection<string> Groups
		{
			get { return m_groups.AsReadOnly(); }
		}

		/// <summary>The innermost open group, or empty.</summary>
		public string CurrentGroup
		{
			get { return m_groups.Count == 0 ? string.Empty : m_groups[m_groups.Count - 1]; }
		}

		/// <summary>The open groups joined by " / ".</summary>
		public string GroupPath
		{
			get { return string.Join(" / ", m_groups); }
		}

		/// <summary>Reports a view: makes it current and calls its Inform(this). Groups it opens are closed afterwards.</summary>
		public void Report(IPrometheusActionView view)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}
			IPrometheusActionView oldView = CurrentView;
			PrometheusAction oldNode = CurrentNode;
			int depth = m_groups.Count;
			CurrentView = view;
			CurrentNode = view.Node;
			try
			{
				view.Inform(this);
			}
			finally
			{
				m_groups.RemoveRange(depth, m_groups.Count - depth);
				CurrentView = oldView;
				CurrentNode = oldNode;
			}
		}

		/// <summary>Reports the view of a node (its PropertyContent, else its CoreView); false when it has none.</summary>
		public bool Report(PrometheusAction node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			IPrometheusActionView view = node.PropertyContent as IPrometheusActionView ?? node.CoreView;
			if (view == null)
			{
				return false;
			}
			Report(view);
			return true;
		}

		/// <summary>Opens a new group inside the current one.</summary>
		public void StackNewGroups(string group)
		{
			m_groups.Add(group ?? string.Empty);
		}

		/// <summary>Closes the innermost group and opens <paramref name="group"/> in its place.</summary>
		public void PopStackNewGroups(string group)
		{
			if (m_groups.Count > 0)
			{
				m_groups.RemoveAt(m_groups.Count - 1);
			}
			m_groups.Add(group ?? string.Empty);
		}

		/// <summary>Display name of a property of a view (or of a node's view): [DisplayName], else the name.</summary>
		public string GetDisplayName(object view, string propertyName)
		{
			object target = SummaryHelper.ViewOf(view) ?? CurrentView;
			return target == null ? propertyName : Helper.GetName(target.GetType(), propertyName);
		}

		// The property of the current view, its value and backup from the current node.

		/// <summary>Adds the element's value and backup of the current node under the current view's property.</summary>
		public void AddValue(string propertyName, PrometheusElements element)
		{
			AddElement(CurrentNode, propertyName, element, null, null);
		}

		/// <summary>As AddValue(string, PrometheusElements), with the limits of the value.</summary>
		public void AddValue(string propertyName, PrometheusElements element, decimal minimum, decimal maximum)
		{
			AddElement(CurrentNode, propertyName, element, minimum, maximum);
		}

		// The element of another node; the property is on that node's view (or lent to the current one).

		/// <summary>Adds the element's value and backup of <paramref name="node"/>, named by its view's property.</summary>
		public void AddValue(PrometheusAction node, string propertyName, PrometheusElements element)
		{
			AddElement(node, propertyName, element, null, null);
		}

		/// <summary>As AddValue(PrometheusAction, string, PrometheusElements), with the limits of the value.</summary>
		public void AddValue(PrometheusAction node, string propertyName, PrometheusElements element, decimal minimum, decimal maximum)
		{
			AddElement(node, propertyName, element, minimum, maximum);
		}

		// Values given directly.

		/// <summary>Adds a value and its backup, named and formatted by the property of <paramref name="view"/>.</summary>
		public void AddValue(object view, string propertyName, object current, object backup)
		{
			AddDirect(view, propertyName, current, backup, null, null);
		}

		/// <summary>As AddValue(object, string, object, object), with the limits of the value.</summary>
		public void AddValue(object view, string propertyName, object current, object backup, decimal minimum, decimal maximum)
		{
			AddDirect(view, propertyName, current, backup, minimum, maximum);
		}

		/// <summary>
		/// Adds a value already formatted: <paramref name="text"/> is shown (<paramref name="backupText"/> for the
		/// backup, null = <paramref name="backup"/>); <paramref name="current"/> and <paramref name="backup"/>
		/// are the invariant texts compared for a modification.
		/// </summary>
		public void AddValue(object view, string propertyName, string text, string backupText, string current, string backup)
		{
			object target = TargetView(view, propertyName);
			var value = NewValue(target, propertyName, null);
			value.Current = current;
			value.Backup = backup;
			value.CurrentText = text ?? current ?? string.Empty;
			value.BackupText = backupText ?? backup ?? string.Empty;
			value.CurrentInvariant = current ?? string.Empty;
			value.BackupInvariant = backup ?? string.Empty;
			value.IsModified = !string.Equals(current, backup, StringComparison.Ordinal);
			Add(value);
		}

		/// <summary>Receives each value that Inform adds.</summary>
		protected abstract void Add(ReportValue value);

		private void AddElement(PrometheusAction node, string propertyName, PrometheusElements element, decimal? minimum, decimal? maximum)
		{
			if (node == null)
			{
				return; // nothing is being reported
			}
			object current = node.GetElementValue(element);
			object backup = node.GetElementBackup(element);
			var value = Fill(TargetView(node, propertyName), propertyName, current, backup, minimum, maximum);
			value.Node = node;
			value.Element = element;
			Add(value);
		}

		private void AddDirect(object view, string propertyName, object current, object backup, decimal? minimum, decimal? maximum)
		{
			Add(Fill(TargetView(view, propertyName), propertyName, current, backup, minimum, maximum));
		}

		private ReportValue Fill(object view, string propertyName, object current, object backup, decimal? minimum, decimal? maximum)
		{
			var value = NewValue(view, propertyName, minimum);
			value.Maximum = maximum;
			value.Current = current;
			value.Backup = backup;
			value.CurrentText = Helper.FormatValue(view, propertyName, current);
			value.BackupText = Helper.FormatValue(view, propertyName, backup);
			SummaryHelper invariant = InvariantHelper;
			value.CurrentInvariant = invariant.FormatValue(view, propertyName, current);
			value.BackupInvariant = invariant.FormatValue(view, propertyName, backup);
			value.IsModified = !AreEqual(current, backup, value.CurrentInvariant, value.BackupInvariant);
			decimal number;
			if (SummaryHelper.TryGetNumber(current, out number) && !(current is Enum) && !(current is bool))
			{
				value.IsOutsideLimits = (minimum.HasValue && number < minimum.Value) || (maximum.HasValue && number > maximum.Value);
			}
			return value;
		}

		private ReportValue NewValue(object view, string propertyName, decimal? minimum)
		{
			return new ReportValue
			{
				Group = CurrentGroup,
				GroupPath = GroupPath,
				PropertyName = propertyName,
				DisplayName = view == null ? propertyName : Helper.GetName(view.GetType(), propertyName),
				View = view,
				Node = CurrentNode,
				Minimum = minimum,
			};
		}

		private SummaryHelper m_invariant;

		private SummaryHelper InvariantHelper
		{
			get
			{
				if (m_invariant == null)
				{
					m_invariant = Equals(Culture, CultureInfo.InvariantCulture) ? Helper : new SummaryHelper(CultureInfo.InvariantCulture, Helper.Toolbox);
				}
				return m_invariant;
			}
		}

		/// <summary>The view that declares the property: the given view (a node's view for a node), else the current view.</summary>
		private object TargetView(object viewOrNode, string propertyName)
		{
			object view = SummaryHelper.ViewOf(viewOrNode);
			if (view != null && SummaryHelper.FindProperty(view.GetType(), propertyName) != null)
			{
				return view;
			}
			if (CurrentView != null && SummaryHelper.FindProperty(CurrentView.GetType(), propertyName) != null)
			{
				return CurrentView;
			}
			return view ?? CurrentView;
		}

		private static bool AreEqual(object current, object backup, string currentText, string backupText)
		{
			if (current == null || backup == null)
			{
				return current == null && backup == null;
			}
			decimal a, b;
			if (!(current is Enum) && !(backup is Enum) && SummaryHelper.TryGetNumber(current, out a) && SummaryHelper.TryGetNumber(backup, out b)
				&& !(current is string) && !(backup is string))
			{
				return a == b;
			}
			if (current.GetType().IsValueType || current is string)
			{
				return current.Equals(backup);
			}
			// Reference types (ranges, lists): equal objects or equal texts.
			return current.Equals(backup) || string.Equals(currentText, backupText, StringComparison.Ordinal);
		}
	}

	/// <summary>One value that a view reported.</summary>
	public class ReportValue
	{
		/// <summary>Innermost group at the time of the call.</summary>
		public string Group { get; set; }

		/// <summary>All open groups joined by " / ".</summary>
		public string GroupPath { get; set; }

		/// <summary>Name of the view property.</summary>
		public string PropertyName { get; set; }

		/// <summary>[DisplayName] of the view property, else its name.</summary>
		public string DisplayName { get; set; }

		/// <summary>The view that declares the property (may be null).</summary>
		public object View { get; set; }

		/// <summary>The node whose value it is.</summary>
		public PrometheusAction Node { get; set; }

		/// <summary>The element read from the node, when the value came from one.</summary>
		public PrometheusElements? Element { get; set; }

		/// <summary>Current and backup values as given.</summary>
		public object Current { get; set; }

		public object Backup { get; set; }

		/// <summary>Current and backup texts in the reporter's culture.</summary>
		public string CurrentText { get; set; }

		public string BackupText { get; set; }

		/// <summary>Current and backup texts in the invariant culture.</summary>
		public string CurrentInvariant { get; set; }

		public string BackupInvariant { get; set; }

		/// <summary>Limits given with the value.</summary>
		public decimal? Minimum { get; set; }

		public decimal? Maximum { get; set; }

		/// <summary>True when the current value is outside the given limits.</summary>
		public bool IsOutsideLimits { get; set; }

		/// <summary>True when the current value differs from the backup.</summary>
		public bool IsModified { get; set; }

		public override string ToString()
		{
			return GroupPath + " / " + DisplayName + " / " + CurrentText;
		}
	}
}
