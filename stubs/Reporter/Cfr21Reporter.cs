// Stand-in of the method editor's framework (audit-trail reporter), written from the plug-in's calls.
namespace Brimerel.MethodEditor.Generic.Reporter
{
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using Brimerel.MethodEditor.Generic;
	using Brimerel.MethodEditor.Link.Data;
	using Brimerel.MethodEditor.Link.Toolbox;

	/// <summary>
	/// Lists a Cfr21Entry (cause Modified) for each reported value whose current differs from its backup.
	/// The reference is "node display name.group.property display name"; the texts are in the reporter's
	/// culture (invariant by default).
	/// </summary>
	public class Cfr21Reporter : Reporter
	{
		private readonly List<Cfr21Entry> m_entries = new List<Cfr21Entry>();

		/// <summary>An invariant-culture audit-trail reporter.</summary>
		public Cfr21Reporter()
			: this(CultureInfo.InvariantCulture, null)
		{
		}

		public Cfr21Reporter(CultureInfo culture, IToolbox toolbox)
			: base(culture ?? CultureInfo.InvariantCulture, toolbox)
		{
		}

		public override bool IsCfr21Reporter
		{
			get { return true; }
		}

		/// <summary>The entries, in the order they were found; views add their own (Added, Deleted) here too.</summary>
		public IList<Cfr21Entry> CfrList
		{
			get { return m_entries; }
		}

		/// <summary>Adds the node's own storage state entries (node.GetStorageState) of the kinds desired.</summary>
		public void AddStorageState(PrometheusAction node, Cfr21Entry.Type desired)
		{
			if (node != null)
			{
				node.GetStorageState(desired, m_entries, Cfr21Entry.Type.Unset);
			}
		}

		/// <summary>The reference of a value: "node display name.group.display name".</summary>
		public string GetReference(string displayName)
		{
			string node = string.Empty;
			if (CurrentNode != null)
			{
				node = CurrentNode.Get(DescriptionType.DisplayName);
				if (string.IsNullOrEmpty(node))
				{
					node = CurrentNode.PublicName;
				}
			}
			var parts = new List<string>();
			if (!string.IsNullOrEmpty(node))
			{
				parts.Add(node);
			}
			if (!string.IsNullOrEmpty(CurrentGroup))
			{
				parts.Add(CurrentGroup);
			}
			parts.Add(displayName);
			return string.Join(".", parts);
		}

		protected override void Add(ReportValue value)
		{
			if (value.IsModified)
			{
				m_entries.Add(new Cfr21Entry(Cfr21Entry.CauseModified, GetReference(value.DisplayName), value.CurrentText, value.BackupText));
			}
		}

		/// <summary>One entry a line.</summary>
		public override string ToString()
		{
			var text = new StringBuilder();
			foreach (Cfr21Entry entry in m_entries)
			{
				text.AppendLine(entry.ToString());
			}
			return text.ToString();
		}
	}
}
