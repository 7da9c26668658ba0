/*
 * Drives the example host through command lines to check the PRM experiment. It covers the PRM
 * template's defaults and edits, the polarity copy that mirrors the head, what a PRM may follow, a
 * loaded file with multiplexing and an oversized window, and the empty inclusion list check.
 */
using System.IO;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Ceres.Example;
using Xunit;
using static Ceres.Tests.Script;

namespace Ceres.Tests
{
	public class PrmTests
	{
		[Fact]
		public void PrmThroughTheTemplate()
		{
			Host host = NewHost("add PRM", "role Administrator");
			Assert.Equal("35,000", Row(host.Selected, "Resolution"));
			Assert.Equal("30.0", Row(host.Selected, "(N)CE / stepped (N)CE"));
			Assert.Equal("auto", Row(host.Selected, "Maximum IT"));
			// Setting In-source CID to the dash must leave no entry in the changes list checked at
			// the end.
			foreach (string line in new[] { "set Isolation window = 80", "set Isolation offset = 1.5", "set (N)CE / stepped (N)CE = 25, 35", "set Fixed first mass = 120", "set Default charge state = 3", "set AGC target = 2e5", "set Maximum IT = 120", "set Microscans = 2", "set Spectrum data type = Centroid", "set In-source CID = ―" })
			{
				Assert.DoesNotContain("refused", host.Execute(line));
			}
			// 80 was accepted above but 120 is refused, so the isolation window has an upper limit
			// between the two.
			Assert.Contains("refused", host.Execute("set Isolation window = 120"));
			// The PRM template comes with polarity switching, so the head has one PrometheusAction
			// child, the negative copy. Single throws if there is none or more than one.
			PrometheusAction copy = host.Selected.Children.OfType<PrometheusAction>().Single();
			Assert.Equal(InstrumentPolarity.Negative, copy.Polarity);
			// Every edited row except In-source CID must read the same on the copy, which shows
			// that edits on the head reach it.
			foreach (string row in new[] { "Isolation window", "Isolation offset", "(N)CE / stepped (N)CE", "Fixed first mass", "Default charge state", "AGC target", "Maximum IT", "Microscans", "Spectrum data type" })
			{
				Assert.Equal(Row(host.Selected, row), Row(copy, row));
			}
			Assert.Contains("Targeted-MS² / Isolation window / 80.0 m/z", host.Execute("summary"));
			string changes = host.Execute("changes");
			Assert.Contains("PRM.Targeted-MS².Maximum IT = 120 ms (was auto)", changes);
			Assert.DoesNotContain("In-source CID", changes);
		}

		[Fact]
		public void LoadedMultiplexingAndAnIsolationWindowPastItsLimit()
		{
			string file = Path.GetTempFileName();
			NewHost("add PRM", "save " + file);
			// MsxCount goes from 1 to 3 and Isolation_high from 2.0 to 150. The replacements only
			// work if the saver writes these values in exactly this form.
			string xml = File.ReadAllText(file).Replace("<Value Name=\"MsxCount\">1</Value>", "<Value Name=\"MsxCount\">3</Value>").Replace("<Value Name=\"Isolation_high\">2.0</Value>", "<Value Name=\"Isolation_high\">150</Value>");
			File.WriteAllText(file, xml);
			Host host = NewHost("load " + file);
			File.Delete(file);
			Assert.Equal("PRM multiplexed 3 times", host.Selected.Get(DescriptionType.Summary));
			Assert.Equal("Parallel Reaction Monitoring multiplexed 3 times requires an inclusion list", host.Selected.Get(DescriptionType.Descriptive));
			// The loaded 150 is shown as 100.0 m/z, so reading limits the window to 100 instead of
			// refusing the file.
			Assert.Equal("100.0 m/z", Row(host.Selected, "Isolation window"));
		}

		[Fact]
		public void PrmFollowsOnlyAFullMs()
		{
			// A PRM is accepted right after a plain Full MS. It is refused after Full MS - AIF,
			// after another PRM, or after a Full MS that already has a PRM.
			Assert.Contains("added PRM as experiment 2", NewHost("add Full MS").Execute("add PRM"));
			Assert.Contains("refused", NewHost("add Full MS - AIF").Execute("add PRM"));
			Assert.Contains("refused", NewHost("add PRM").Execute("add PRM"));
			Assert.Contains("refused", NewHost("add Full MS", "add PRM").Execute("add PRM"));
		}

		[Fact]
		public void EmptyInclusionListIsReported()
		{
			Host host = NewHost("add PRM");
			// A new PRM has no inclusion entries. A single mass is enough to clear the report.
			Assert.Contains("PRM: Inclusion list is empty", host.Execute("check"));
			host.Execute("inclusion 500.3");
			Assert.Equal("0 entries", host.Execute("check").Trim());
		}
	}
}
