/*
 * Checks that a method written by save comes back through load unchanged. The cases are a mixed
 * method, a SIM with follow-up, the polarity copies and their links, older and unknown XML node
 * names, and two stored values of a follow-up. Most tests save to a TempFile, edit the XML as text
 * where needed, and load it into a fresh Host, so nothing from the writing host carries over.
 */
using System;
using System.IO;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Ceres.Example;
using Xunit;
using static Ceres.Tests.Script;

namespace Ceres.Tests
{
	public class SaveLoadTests
	{

		/// <summary>Full MS (3 ranges, switched, Confirmation) with a PRM; its grid, summary and settings.</summary>
		static Host MixedMethod(string file)
		{
			Host host = new Host();
			// The Full MS is selected again before saving, so callers that go on using this host
			// start from the Full MS.
			Run(host, "add Full MS", "role ApplicationSpecialist", "set Polarity = PositiveAndNegative", "set # Scan ranges = 3",
				"set Scan range 2 = 300-800", "set dd-MS² = Confirmation", "set Isolation window = 3.0", "set (N)CE / stepped (N)CE = 25, 30, 35",
				"add PRM", "set Isolation window = 4.0", "inclusion 400 500", "global Run end = 4", "select 1", "save " + file);
			return host;
		}

		[Fact]
		public void MixedMethodRoundTripsThroughTheFile()
		{
			string file = TempFile();
			Host host = MixedMethod(file);
			string[] view = { "select 1", "show", "summary", "select 2", "show" };
			// The same view lines run on both hosts, so the comparison covers both experiments'
			// grids and the summary.
			string before = Run(host, view);

			Host loaded = new Host();
			Assert.Contains("loaded", loaded.Execute("load " + file));
			// A freshly loaded method counts as unchanged.
			Assert.Equal("0 entries", loaded.Execute("changes").Trim());
			// Loading the settings sets the role back to User.
			loaded.Execute("role ApplicationSpecialist");
			Assert.Equal(before, Run(loaded, view));
			Run(loaded, "select 1", "set Resolution = 17500");
			// The old value 70,000 comes from the file as loaded, so the changes baseline is the
			// loaded content.
			Assert.Contains("Resolution = 17,500 (was 70,000)", loaded.Execute("changes"));
		}

		[Fact]
		public void SimWithFollowUpRoundTrips()
		{
			string file = TempFile();
			Host host = new Host();
			Run(host, "add SIM", "set dd-MS² = Confirmation", "set Isolation window = 3.0", "save " + file);
			Host loaded = new Host();
			loaded.Execute("load " + file);
			Assert.Equal(host.Execute("summary"), loaded.Execute("summary"));
		}

		[Fact]
		public void PolarityCopiesFollowTheirHeadsAfterLoading()
		{
			string file = TempFile();
			MixedMethod(file);
			Host loaded = new Host();
			loaded.Execute("load " + file);
			PrometheusAction head = loaded.Selected;
			// Nothing linked while reading: exactly the one copy of the file, with its own follow-up.
			PrometheusAction copy = head.Children.OfType<PrometheusAction>().Single(child => child.GetType() == head.GetType());
			// Only the head is edited. The asserts show that the copy and the copy's own follow-up
			// pick up the edits, so the links are rebuilt once reading ends.
			Run(loaded, "role ApplicationSpecialist", "set Resolution = 17500", "set Isolation window = 5.0");
			Assert.Equal(17500, copy.Resolution);
			PrometheusAction copyFollowUp = copy.Children.OfType<PrometheusAction>().Single();
			Assert.Equal(5.0m, copyFollowUp.IsolationRange.End);
		}

		[Fact]
		public void OlderXmlNamesLoadIntoTheCurrentClasses()
		{
			string file = TempFile();
			Run(NewHost("add Full MS", "set dd-MS² = Discovery", "set Resolution = 35000", "add PRM"), "save " + file);
			// Turning every .2 that ends a quoted name into .1 gives older node type names such as
			// FullMS.Fullscan.1, which load must map onto the current classes.
			File.WriteAllText(file, File.ReadAllText(file).Replace(".2\"", ".1\""));
			Host loaded = new Host();
			Assert.Contains("Full MS with Discovery, PRM", loaded.Execute("load " + file));
			loaded.Execute("role ApplicationSpecialist");
			Assert.Contains("dd-MS² Discovery | Resolution | 17,500", loaded.Execute("show"));
			// The value "switching" is accepted and echoed as PositiveAndNegative.
			Assert.Equal("Polarity = PositiveAndNegative", loaded.Execute("set Polarity = switching").Trim());
			Assert.NotNull(Copy(loaded.Selected));
			loaded.Execute("save " + file);
			// Saving again writes only current names, so no .1 suffix survives.
			Assert.DoesNotContain(".1\"", File.ReadAllText(file));
		}

		[Fact]
		public void UnknownXmlNameIsRefusedAndTheMethodKept()
		{
			string file = TempFile();
			Host host = new Host();
			Run(host, "add SIM", "save " + file);
			File.WriteAllText(file, File.ReadAllText(file).Replace("Sim.Fullscan.2", "Sim.Fullscan.7"));
			// The resolution changes after saving, so the method that is kept can be told apart
			// from the file's.
			Run(host, "set Resolution = 70000");
			Assert.Contains("refused: No tool knows the node type Sim.Fullscan.7", host.Execute("load " + file));
			// The refused load leaves the host's method as it was, with the 70,000 set after
			// saving.
			Assert.Contains("Resolution | 70,000", host.Execute("show"));
		}

		[Fact]
		public void FollowUpStoresItsParentsIdAsDdMasterId()
		{
			string file = TempFile();
			MixedMethod(file);
			string text = File.ReadAllText(file);
			// The search runs only from the follow-up node to its closing tag, so a DdMasterId
			// belonging to another node cannot satisfy the assert.
			string followUp = text.Substring(text.IndexOf("FullMS.Confirmation.2", StringComparison.Ordinal));
			Assert.Contains("<Value Name=\"DdMasterId\">1</Value>", followUp.Substring(0, followUp.IndexOf("</Node>", StringComparison.Ordinal)));
		}

		[Fact]
		public void FollowUpTakesOnlyTheUpperIsolationValue()
		{
			string file = TempFile();
			MixedMethod(file);
			string text = File.ReadAllText(file);
			int node = text.IndexOf("FullMS.Confirmation.2", StringComparison.Ordinal);
			int low = text.IndexOf("<Value Name=\"Isolation_low\">", node, StringComparison.Ordinal);
			// Replaces the follow-up's Isolation_low line with 7 and keeps the file from the next
			// newline on.
			File.WriteAllText(file, text.Substring(0, low) + "<Value Name=\"Isolation_low\">7</Value>" + text.Substring(text.IndexOf('\n', low)));
			Host loaded = new Host();
			loaded.Execute("load " + file);
			PrometheusAction followUp = loaded.Selected.Children.OfType<PrometheusAction>().First(child => child.GetType() != loaded.Selected.GetType());
			// The stored lower value is ignored. The start reads back as the host's
			// IsolationWidthDummy, and only the end, 3.0 as set, is taken from the file.
			Assert.Equal(loaded.Values.IsolationWidthDummy, followUp.IsolationRange.Start);
			Assert.Equal(3.0m, followUp.IsolationRange.End);
		}
	}
}
