/*
 * Loads a hand-written Full MS - vDIA method and checks how it is shown, edited, checked,
 * summarized, tracked and saved, and that the missing licence withholds its template. Load writes
 * Method to a temp file, loads it into a new Host and deletes the file, so each test starts from
 * the same two windows as compound children of the full scan.
 */
using System.IO;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Ceres.Example;
using Xunit;

namespace Ceres.Tests
{
	/// <summary>
	/// Full MS - vDIA is licence-gated and has no template here, so each test loads a method file
	/// written by hand in the example's format.
	/// </summary>
	public class VdiaTests
	{
		/// <summary>
		/// The full scan covers 120-1000 and holds two compound window nodes, 120-405 and 395-1000,
		/// which overlap between 395 and 405.
		/// </summary>
		private const string Method =
			"<Method><Segment><Node Type=\"FsVdia.Fullscan.2\"><Value Name=\"ScanRange_low\">120</Value><Value Name=\"ScanRange_high\">1000</Value>" +
			"<Node Type=\"FsVdia.Dia.2\" Compound=\"true\"><Value Name=\"Isolation_low\">120</Value><Value Name=\"Isolation_high\">405</Value></Node>" +
			"<Node Type=\"FsVdia.DiaComponent.2\" Compound=\"true\"><Value Name=\"Isolation_low\">395</Value><Value Name=\"Isolation_high\">1000</Value></Node>" +
			"</Node></Segment></Method>";

		private static Host Load()
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, Method);
			Host host = new Host();
			// The load reply names the window count, so a file read with any other number of
			// windows fails here.
			Assert.Contains("Full MS - vDIA with 2 variable DIA ranges", host.Execute("load " + path));
			File.Delete(path);
			return host;
		}

		private static string[] Windows(PrometheusAction fullScan)
		{
			// Windows are read in compound-child order, which matches the numbered range rows:
			// range 3 is CompoundChildren[2].
			return fullScan.CompoundChildren.OfType<PrometheusAction>().Select(window => window.IsolationRange.ToString()).ToArray();
		}

		[Fact]
		public void VdiaIsLoadedEditedAndReportsTheMissingLicence()
		{
			Host host = Load();
			string shown = host.Execute("show");
			foreach (string row in new[] { "Full MS | Scan range | 120-1000", "variable DIA | Resolution | 17,500", "variable DIA | # vDIA segments | 2", "variable DIA | vDIA isolation range 1 | 120-405", "variable DIA | vDIA isolation range 2 | 395-1000", "variable DIA | (N)CE / stepped (N)CE | 30.0", "variable DIA | Fixed first mass | ―" })
			{
				Assert.Contains(row, shown);
			}

			host.Execute("set # vDIA segments = 5");
			Assert.Equal("vDIA isolation range 3 = 400-600", host.Execute("set vDIA isolation range 3 = 400-600").Trim());
			// Going from 2 to 5 segments appends windows that copy the last window, 395-1000.
			// Range 3 is set afterwards, so ranges 4 and 5 keep 395-1000.
			Assert.Equal(new[] { "120-405", "395-1000", "400-600", "395-1000", "395-1000" }, Windows(host.Selected));
			Assert.Contains("above the maximum 950", host.Execute("set Fixed first mass = 990"));
			host.Execute("set Fixed first mass = 300");
			// Window 3's mass range now starts at the fixed first mass of 300 and ends at its
			// isolation end of 600.
			Assert.Equal("300-600", ((PrometheusAction)host.Selected.CompoundChildren[2]).MassRange.ToString());

			// The licence error is the first line that check prints.
			Assert.Equal("[Feature_License] Full MS - vDIA: Experiment requires license of Variable Data Independent Acquisition (vDIA)", host.Execute("check").Split('\n')[0].Trim());
			string summary = host.Execute("summary");
			Assert.Contains("variable DIA / vDIA isolation range 5 / 395-1000", summary);
			Assert.Contains("variable DIA / Fixed first mass / 300.0 m/z", summary);
			host.Execute("set vDIA isolation range 2 = 395-700");
			string changes = host.Execute("changes");
			// Range 2 and the segment count existed at loading and show as Modified. Range 3 is
			// new since loading and shows as Added.
			Assert.Contains("Modified: Full MS - vDIA.variable DIA.vDIA isolation range 2 = 395-700 (was 395-1000)", changes);
			Assert.Contains("Modified: Full MS - vDIA.variable DIA.# vDIA segments = 5 (was 2)", changes);
			Assert.Contains("Added: Full MS - vDIA.variable DIA.vDIA isolation range 3 = 400-600", changes);
			Assert.Equal("Full MS scan followed by 5 Data Independent Acquisitions", host.Selected.Get(DescriptionType.Caption));
		}

		[Fact]
		public void NewWindowsContinueFromThePreviousAndAreRemovedFromTheEnd()
		{
			Host host = Load();
			host.Execute("set vDIA isolation range 2 = 395-700");
			host.Execute("set # vDIA segments = 4");
			// The two new windows copy 395-700, the last window at that time, not the loaded
			// 395-1000.
			Assert.Equal(new[] { "120-405", "395-700", "395-700", "395-700" }, Windows(host.Selected));
			host.Execute("set vDIA isolation range 4 = 700-1000");
			// Dropping to 3 segments removes window 4 from the end, and its 700-1000 goes with it.
			host.Execute("set # vDIA segments = 3");
			Assert.Equal(new[] { "120-405", "395-700", "395-700" }, Windows(host.Selected));
		}

		[Fact]
		public void PolarityCopyWindowsMirrorTheHead()
		{
			Host host = Load();
			host.Execute("set # vDIA segments = 3");
			// Switching gives the head a single copy child. Later window ranges and window
			// resolution set on the head reach the copy's windows, which are all negative.
			host.Execute("set Polarity = Switching");
			PrometheusAction copy = host.Selected.Children.OfType<PrometheusAction>().Single();
			host.Execute("set vDIA isolation range 3 = 600-900");
			host.Execute("set variable DIA | Resolution = 35000");
			Assert.Equal(Windows(host.Selected), Windows(copy));
			Assert.All(copy.CompoundChildren.OfType<PrometheusAction>(), window => Assert.Equal(InstrumentPolarity.Negative, window.Polarity));
			Assert.Equal(35000, ((PrometheusAction)copy.CompoundChildren[2]).Resolution);

			host.Execute("set Polarity = Positive");
			// Going back to positive disposes the copy.
			Assert.True(copy.Disposed);
		}

		[Fact]
		public void ASavedMethodRecordsTheFeatureItNeeds()
		{
			string path = Path.GetTempFileName();
			Load().Execute("save " + path);
			// The save records vDia under FeatureLoadSets. On load this restores the feature, so
			// check reports the licence against the global settings.
			Assert.Contains("<Value Name=\"FeatureLoadSets\">vDia</Value>", File.ReadAllText(path));
			Host loaded = new Host();
			loaded.Execute("load " + path);
			Assert.Contains("[Feature_License] Global settings: Method requires license of Variable Data Independent Acquisition (vDIA)", loaded.Execute("check"));
		}

		[Fact]
		public void TheTemplateIsWithheldWithoutTheLicence()
		{
			Host host = new Host();
			string[] vdia = host.Execute("tools").Split('\n').Where(line => line.Contains("FsVdia.")).ToArray();
			// Six FsVdia node types are listed, all as hidden tools, and no template is offered,
			// so adding it is answered with "no template".
			Assert.Equal(6, vdia.Length);
			Assert.All(vdia, line => Assert.StartsWith("hidden tool", line));
			Assert.Equal("no template Full MS - vDIA", host.Execute("add Full MS - vDIA").Trim());
		}
	}
}
