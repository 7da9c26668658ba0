// The host's part of the method editor, as a console program: it loads the plug-in through
// Factories.Get(), hands the factory a toolbox over the instrument's values and runs commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Brimerel.MethodEditor;
using Brimerel.MethodEditor.Ceres;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Generic.Reporter;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Ceres.Example
{
	/// <summary>
	/// Keeps one method, the tool list and the selected experiment across calls. It turns each
	/// command line into calls on the factory's tools, the toolbox and the instrument values. The
	/// show and set commands need an experiment chosen first by select, add or load.
	/// </summary>
	public class Host
	{
		private readonly IFactory m_factory;
		private readonly IList<INodeInfo> m_tools;

		public Host()
		{
			// This takes the first factory over all providers in order. With no factory at all,
			// First throws and no host is made.
			m_factory = Factories.Get().SelectMany(provider => provider.MethodEditorFactories).First();
			Values = new CeresValues("", new InstrumentProperties(InstrumentType.Ceres));
			Toolbox = new Toolbox(Values);
			// The toolbox is set before GetNodes is called. The node list is read only here and
			// reused by tools, add and load.
			m_factory.Toolbox = Toolbox;
			m_tools = m_factory.GetNodes();
			Method = new Method();
		}

		public InstrumentValues Values { get; private set; }

		public Toolbox Toolbox { get; private set; }

		public Method Method { get; private set; }

		/// <summary>
		/// Show, set and tooltip work on this experiment. It stays null until select, add or a load
		/// that has experiments.
		/// </summary>
		public PrometheusAction Selected { get; private set; }

		/// <summary>Runs one command line and returns what it prints.</summary>
		public string Execute(string line)
		{
			StringBuilder output = new StringBuilder();
			line = line.Trim();
			// Blank lines and lines starting with # are comments and print nothing.
			if (line.Length == 0 || line.StartsWith("#"))
			{
				return "";
			}
			// The command is the text up to the first space and the argument is the trimmed rest.
			// For example, "set  Scan = 400" gives "set" and "Scan = 400".
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
			try
			{
				Run(command, argument, output);
			}
			catch (Exception e)
			{
				// Calls made through reflection wrap the real exception in
				// TargetInvocationException. Unwrapping every layer reports the inner message as
				// one refused line.
				while (e is TargetInvocationException && e.InnerException != null)
				{
					e = e.InnerException;
				}
				output.AppendLine("refused: " + e.Message);
			}
			return output.ToString();
		}

		private IEnumerable<PrometheusAction> Experiments
		{
			// Only the segment's children that are PrometheusAction count, kept in segment order.
			// Select numbers and the painted rows follow this order.
			get { return Method.Segment.Children.OfType<PrometheusAction>(); }
		}

		private void Run(string command, string argument, StringBuilder output)
		{
			switch (command)
			{
			case "tools":
				foreach (INodeInfo tool in m_tools)
				{
					output.AppendLine(string.Format("{0} | {1} | {2} | {3}", tool.Visible ? "template" : "hidden tool", tool.Category, tool.Name, tool.XmlName));
				}
				break;
			case "add":
				Add(argument, output);
				break;
			case "select":
				// Numbers start at 1, so "select 2" picks the second experiment. Zero, a number
				// past the end or non-numeric text throws and is reported as refused.
				Selected = Experiments.ElementAt(int.Parse(argument, CultureInfo.InvariantCulture) - 1);
				output.AppendLine("selected " + Selected.Get(DescriptionType.Summary));
				break;
			case "show":
				foreach (GridRow row in Rows(Selected.PropertyContent))
				{
					output.AppendLine(string.Format("{0} | {1} | {2}", row.Category, row.DisplayName, row.Text));
				}
				break;
			case "set":
				Set(Rows(Selected.PropertyContent), argument, output);
				break;
			case "role":
				// Enum.Parse accepts a UserRole name or number. Every later Rows call passes this
				// role to GetRows.
				Values.UserRole = (UserRole)Enum.Parse(typeof(UserRole), argument);
				output.AppendLine("role " + argument);
				break;
			case "summary":
				Summary(output);
				break;
			case "changes":
				Entries(Cfr21Entry.Type.MethodSettingsModified, output);
				break;
			case "check":
				// The four entry types are combined with | so that one pass collects all of them.
				Entries(Cfr21Entry.Type.Content | Cfr21Entry.Type.Output | Cfr21Entry.Type.Feature_License | Cfr21Entry.Type.SystemSettingsModified, output);
				break;
			case "inclusion":
				// Masses are space-separated invariant-culture decimals, so "inclusion 445.12
				// 519.14" gives two. The parsing runs lazily while Set enumerates them.
				Method.Inclusion.Set(argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(mass => decimal.Parse(mass, CultureInfo.InvariantCulture)));
				output.AppendLine("inclusion list: " + Method.Inclusion.DataRows + " masses");
				break;
			case "save":
				MethodFile.Save(Method, Toolbox, argument);
				output.AppendLine("saved " + argument);
				break;
			case "load":
				Method = MethodFile.Load(argument, Toolbox, m_tools);
				// Load replaces the whole method. The selection moves to the first loaded
				// experiment, or to null when there is none.
				Selected = Experiments.FirstOrDefault();
				output.AppendLine("loaded " + argument + ": " + string.Join(", ", Experiments.Select(node => node.Get(DescriptionType.Summary))));
				break;
			case "paint":
				TimelinePainter.Paint(Experiments, argument);
				output.AppendLine("painted " + argument);
				break;
			case "globals":
				foreach (GridRow row in Rows(GlobalView))
				{
					output.AppendLine(string.Format("{0} | {1} | {2}", row.Category, row.DisplayName, row.Text));
				}
				break;
			case "global":
				Set(Rows(GlobalView), argument, output);
				break;
			case "tooltip":
				output.AppendLine(Tooltip(argument));
				break;
			default:
				output.AppendLine("unknown command " + command);
				break;
			}
		}

		private object GlobalView
		{
			// Segment 0's settings view lets globals and global work without a selected
			// experiment.
			get { return Values.GetSegmentSettingsUi(0, null); }
		}

		private IList<GridRow> Rows(object view)
		{
			if (view == null)
			{
				// A null view means that no experiment is selected.
				throw new InvalidOperationException("no experiment is selected");
			}
			return PropertyGridRows.GetRows(view, Values.UserRole);
		}

		private void Add(string name, StringBuilder output)
		{
			// Only visible tools can be added, matched by exact Name. Hidden tools that tools
			// lists are not offered.
			INodeInfo tool = m_tools.FirstOrDefault(info => info.Visible && info.Name == name);
			if (tool == null)
			{
				output.AppendLine("no template " + name);
				return;
			}
			// The template's node tree is copied, so the template stays as it was. When the link
			// is refused, the copy is destroyed and the method is unchanged.
			PrometheusAction experiment = Toolbox.CopyTree(tool.Node);
			if (!Toolbox.EstablishLink(Method.Segment, experiment, false))
			{
				Toolbox.Destroy(experiment);
				output.AppendLine("refused: " + name + " can't follow " + string.Join(", ", Experiments.Select(node => node.PublicName)) + " in the segment");
				return;
			}
			Selected = experiment;
			output.AppendLine("added " + experiment.Get(DescriptionType.Summary) + " as experiment " + Method.Segment.Children.Count);
		}

		private static void Set(IList<GridRow> rows, string argument, StringBuilder output)
		{
			// The argument splits at the first '=', so "Scan | Resolution = 60000" gives the name
			// "Scan | Resolution" and the text "60000". Without '=', the text is empty.
			int equals = argument.IndexOf('=');
			string name = (equals < 0 ? argument : argument.Substring(0, equals)).Trim();
			string text = equals < 0 ? "" : argument.Substring(equals + 1).Trim();
			// "<category> | <row>" picks a row whose name is also used in another category.
			GridRow row = rows.FirstOrDefault(candidate => candidate.DisplayName == name || candidate.Category + " | " + candidate.DisplayName == name);
			if (row == null)
			{
				output.AppendLine("no row " + name);
				return;
			}
			row.SetText(text);
			// This echoes the row's Text as read back after SetText, which may differ from what
			// was typed.
			output.AppendLine(name + " = " + row.Text);
		}

		private void Summary(StringBuilder output)
		{
			foreach (PrometheusAction experiment in Experiments)
			{
				output.AppendLine(experiment.Get(DescriptionType.Summary));
				// A new reporter is made for each experiment, so each appended report holds only
				// that experiment.
				ReportReporter reporter = new ReportReporter(CultureInfo.InvariantCulture, Toolbox);
				reporter.Report((PrometheusActionView)experiment.PropertyContent);
				output.Append(reporter.ToString());
			}
			StringBuilder settings = new StringBuilder();
			// The full instrument settings of segment 0 follow all experiment reports.
			Values.Summarize(0, settings, CultureInfo.InvariantCulture, SummaryMode.Full, 0);
			output.Append(settings);
		}

		private void Entries(Cfr21Entry.Type desired, StringBuilder output)
		{
			List<Cfr21Entry> items = new List<Cfr21Entry>();
			foreach (PrometheusAction experiment in Experiments)
			{
				// Every experiment, and then the values, append to one shared list, so the count
				// covers them all.
				experiment.GetStorageState(desired, items, Cfr21Entry.Type.Unset);
			}
			Values.GetStorageState(0, desired, items, Cfr21Entry.Type.Unset);
			foreach (Cfr21Entry item in items)
			{
				output.AppendLine(item.ToString());
			}
			output.AppendLine(items.Count + " entries");
		}

		private string Tooltip(string name)
		{
			// The selected experiment's rows are searched first and the global rows after them;
			// the first matching display name wins.
			GridRow row = (Selected == null ? new List<GridRow>() : Rows(Selected.PropertyContent)).Concat(Rows(GlobalView)).FirstOrDefault(candidate => candidate.DisplayName == name);
			DescriptionNameAttribute description = row == null ? null : row.Property.GetCustomAttributes(typeof(DescriptionNameAttribute), true).OfType<DescriptionNameAttribute>().FirstOrDefault();
			if (description == null)
			{
				// When there is no row or no DescriptionNameAttribute, the name itself is looked
				// up in the instrument descriptions.
				return new InstrumentDescriptions().Lookup(name);
			}
			// The attribute gives a descriptions type, created through its parameterless
			// constructor, and a key to look up.
			return ((InstrumentDescriptions)Activator.CreateInstance(description.DescriptionsType)).Lookup(description.Key);
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			Host host = new Host();
			// Commands are read from the file named by the first argument, or else from standard
			// input.
			TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			string line;
			while ((line = input.ReadLine()) != null)
			{
				// Each non-blank, non-comment line is echoed with "> " before its output, using
				// the same test as Execute.
				if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
				{
					Console.WriteLine("> " + line.Trim());
				}
				Console.Write(host.Execute(line));
			}
			// The result is 0 even when commands were refused.
			return 0;
		}
	}
}
