// Stand-in of the method editor's framework (report reporter), written from the plug-in's calls.
namespace Brimerel.MethodEditor.Generic.Reporter
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using Brimerel.MethodEditor.Link.Toolbox;

	/// <summary>
	/// Collects every reported value as a row "group / display name / value", in the order given.
	/// </summary>
	public class ReportReporter : Reporter
	{
		private readonly List<ReportValue> m_rows = new List<ReportValue>();

		/// <summary>A report in the current culture.</summary>
		public ReportReporter()
			: this(CultureInfo.CurrentCulture, null)
		{
		}

		public ReportReporter(CultureInfo culture, IToolbox toolbox)
			: base(culture, toolbox)
		{
		}

		/// <summary>The rows so far.</summary>
		public ReadOnlyCollection<ReportValue> Rows
		{
			get { return m_rows.AsReadOnly(); }
		}

		/// <summary>The rows so far.</summary>
		public IList<ReportValue> GetRows()
		{
			return m_rows.ToList();
		}

		/// <summary>The group paths in the order of their first row.</summary>
		public IList<string> GetGroups()
		{
			return m_rows.Select(r => r.GroupPath).Distinct().ToList();
		}

		/// <summary>Forgets the rows.</summary>
		public void Clear()
		{
			m_rows.Clear();
		}

		protected override void Add(ReportValue value)
		{
			m_rows.Add(value);
		}

		/// <summary>One row a line: "group / display name / value".</summary>
		public override string ToString()
		{
			return ToString(false);
		}

		/// <summary>
		/// One row a line: "group / display name / value"; with <paramref name="details"/> a modified value
		/// adds " (was backup)" and a value outside its limits " (outside min-max)".
		/// </summary>
		public string ToString(bool details)
		{
			var text = new StringBuilder();
			foreach (ReportValue row in m_rows)
			{
				text.Append(row.ToString());
				if (details && row.IsModified)
				{
					text.Append(" (was ").Append(row.BackupText).Append(')');
				}
				if (details && row.IsOutsideLimits)
				{
					text.Append(" (outside ").Append(FormatLimit(row.Minimum)).Append('-').Append(FormatLimit(row.Maximum)).Append(')');
				}
				text.AppendLine();
			}
			return text.ToString();
		}

		private string FormatLimit(decimal? limit)
		{
			return limit.HasValue ? Helper.FormatNumber(limit.Value) : string.Empty;
		}
	}
}
