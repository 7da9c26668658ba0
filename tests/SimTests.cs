/*
 * Checks the Targeted SIM experiment: template values under the Developer role, and edits mirrored
 * onto the polarity copy. It also covers the dd-MS² follow-up and how it is summarized and
 * tracked, the inclusion list checks with multiplexing, and the copy's own follow-up, which goes
 * away with the head's.
 */
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Ceres.Example;
using Xunit;
using static Ceres.Tests.Script;

namespace Ceres.Tests
{
	public class SimTests
	{
		[Fact]
		public void SimWithDdMs2ThroughTheTemplate()
		{
			Host host = NewHost("add SIM", "role Developer");
			// Rows are named with their SIM category. Row uses Single, so a bare name that also
			// appears under dd-MS² would throw.
			Assert.Equal("35,000", Row(host.Selected, "SIM | Resolution"));
			Assert.Equal("5e4", Row(host.Selected, "SIM | AGC target"));
			Assert.Equal("2.0 m/z", Row(host.Selected, "SIM | Isolation window"));
			Assert.Equal("auto", Row(host.Selected, "SIM | Maximum IT"));
			// The bare Resolution name works here because dd-MS² is only set near the end of this
			// list.
			foreach (string line in new[] { "set Resolution = 70000", "set SIM | Isolation offset = 0.5", "set SIM | Loop count = 2", "set MSX count = 3", "set Microscans = 4", "set SIM | Spectrum data type = Centroid", "set dd-MS² = Confirmation", "set Dynamic exclusion = 20" })
			{
				Assert.DoesNotContain("refused", host.Execute(line));
			}
			// Setting Dynamic exclusion back to auto leaves no entry in changes, as checked below.
			Assert.Equal("Dynamic exclusion = auto", host.Execute("set Dynamic exclusion = auto").Trim());
			PrometheusAction copy = Copy(host.Selected);
			Assert.Equal(InstrumentPolarity.Negative, copy.Polarity);
			// Only the SIM rows are compared between head and copy.
			foreach (string row in new[] { "SIM | Resolution", "SIM | Isolation offset", "SIM | Loop count", "SIM | MSX count", "SIM | Microscans", "SIM | Spectrum data type" })
			{
				Assert.Equal(Row(host.Selected, row), Row(copy, row));
			}
			string summary = host.Execute("summary");
			Assert.Contains("SIM / MSX count / 3", summary);
			Assert.Contains("dd-MS² Confirmation / Resolution / 17,500", summary);
			string changes = host.Execute("changes");
			Assert.Contains("Targeted SIM.General.dd-MS² = Confirmation (was ―)", changes);
			Assert.DoesNotContain("Dynamic exclusion", changes);
		}

		[Fact]
		public void InclusionListEmptyOrSpanningMoreThanTheRatioWithMultiplexing()
		{
			Host host = NewHost("add SIM", "role Developer");
			Assert.Contains("Inclusion list is empty", host.Execute("check"));
			host.Execute("inclusion 200 4000");
			Assert.Equal("0 entries", host.Execute("check").Trim());
			host.Execute("set MSX count = 2");
			// 200 to 4000 passed without multiplexing, but with MSX count 2 a span over factor 15
			// (4000 / 200 = 20) is reported. 200 to 2900 passes, since 2900 / 200 = 14.5.
			Assert.Contains("Inclusion masses span exceeds factor 15", host.Execute("check"));
			host.Execute("inclusion 200 2900");
			Assert.Equal("0 entries", host.Execute("check").Trim());
		}

		[Fact]
		public void TheCopyGetsItsOwnMirroredDdMs2ChildAndLosesItWithTheHead()
		{
			Host host = NewHost("add SIM", "set dd-MS² = Confirmation", "set Fixed first mass = 150", "set (N)CE / stepped (N)CE = 25, 35");
			PrometheusAction copy = Copy(host.Selected);
			PrometheusAction headMsMs = host.Selected.Children.OfType<PrometheusAction>().Single(child => child != copy);
			PrometheusAction copyMsMs = copy.Children.OfType<PrometheusAction>().Single();
			// The copy's follow-up is a separate object that takes negative polarity plus the head
			// follow-up's first mass and energies.
			Assert.NotSame(headMsMs, copyMsMs);
			Assert.Equal(InstrumentPolarity.Negative, copyMsMs.Polarity);
			Assert.Equal(150m, copyMsMs.DdFirstMass);
			Assert.Equal(new[] { 25m, 35m }, copyMsMs.HcdEnergies.Energies.ToArray());
			// Clearing dd-MS² on the head also removes and disposes the copy's follow-up.
			host.Execute("set dd-MS² = ―");
			Assert.Empty(copy.Children);
			Assert.True(copyMsMs.Disposed);
		}
	}
}
