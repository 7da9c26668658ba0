using System;
using System.IO;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Ceres.Example;

namespace Ceres.Tests
{
	/// <summary>
	/// What the tests do through the example host: run command lines and read the grid.
	/// </summary>
	internal static class Script
	{
		/// <summary>A new host that has run the lines.</summary>
		internal static Host NewHost(params string[] lines)
		{
			Host host = new Host();
			Run(host, lines);
			return host;
		}

		/// <summary>Runs the lines and returns what they printed.</summary>
		internal static string Run(Host host, params string[] lines)
		{
			return string.Concat(lines.Select(host.Execute));
		}

		/// <summary>The polarity copy under a head, if it has one.</summary>
		internal static PrometheusAction Copy(PrometheusAction head)
		{
			return head.Children.OfType<PrometheusAction>().SingleOrDefault(child => child.GetType() == head.GetType());
		}

		/// <summary>The shown text of the row named "display name" or "category | display name".</summary>
		internal static string Row(PrometheusAction node, string name)
		{
			return PropertyGridRows.GetRows(node.PropertyContent, UserRole.ApplicationSpecialist).Single(row => row.DisplayName == name || row.Category + " | " + row.DisplayName == name).Text;
		}

		internal static string TempFile()
		{
			return Path.Combine(Path.GetTempPath(), "ceres-" + Guid.NewGuid().ToString("N") + ".xml");
		}
	}
}
