/*
 * Drives a Host through text commands and checks the AIF experiment in two forms. In the Full MS -
 * AIF template, the AIF node is the single compound child of the full scan. The stand-alone AIF is
 * added after a Full MS. Each test reads the grid rows from show, the node properties and the
 * summary and change log, so it covers the whole path from command text to stored values and
 * reports.
 */
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Ceres.Example;
using Xunit;
using static Ceres.Tests.Script;

namespace Ceres.Tests
{
	public class AifTests
	{
		/// <summary>
		/// Single throws unless the full scan has exactly one compound child, so each call also
		/// asserts that the template keeps exactly one AIF below it.
		/// </summary>
		private static PrometheusAction Aif(PrometheusAction fullScan)
		{
			return (PrometheusAction)fullScan.CompoundChildren.Single();
		}

		[Fact]
		public void FullMsAifIsEditedThroughTheTemplate()
		{
			Host host = new Host();
			Assert.StartsWith("added Full MS - AIF", host.Execute("add Full MS - AIF"));
			string shown = host.Execute("show");
			foreach (string row in new[] { "Full MS | Resolution | 70,000", "Full MS | Scan range | 120-1000", "AIF | Scan range | 80-1000", "AIF | (N)CE / stepped (N)CE | 30.0" })
			{
				Assert.Contains(row, shown);
			}
			// Right after adding, the AIF isolation range already equals the full scan's 120-1000,
			// while the AIF's own scan range row shows 80-1000.
			Assert.Equal("120-1000", Aif(host.Selected).IsolationRange.ToString());

			// The AGC target row is checked only after switching role, since the default role does
			// not show it.
			host.Execute("role ApplicationSpecialist");
			Assert.Contains("AIF | AGC target | 3e6", host.Execute("show"));
			foreach (string cmd in new[] { "AIF | Resolution = 35000", "AIF | Scan range = 100-900", "AIF | (N)CE / stepped (N)CE = 20, 30, 40", "AIF | AGC target = 1e6", "AIF | Maximum IT = 100", "AIF | Microscans = 3", "AIF | Spectrum data type = Centroid" })
			{
				// Each setting only has to be accepted here; the text of the reply is checked
				// through the show below.
				Assert.DoesNotContain("refused", host.Execute("set " + cmd));
			}
			shown = host.Execute("show");
			// Values come back in display form: 35000 as 35,000, energies with one decimal, and
			// Maximum IT with its unit.
			foreach (string row in new[] { "AIF | Resolution | 35,000", "AIF | Scan range | 100-900", "AIF | (N)CE / stepped (N)CE | 20.0, 30.0, 40.0", "AIF | AGC target | 1e6", "AIF | Maximum IT | 100 ms", "AIF | Microscans | 3", "AIF | Spectrum data type | Centroid" })
			{
				Assert.Contains(row, shown);
			}
			Assert.Contains("above the maximum 10", host.Execute("set AIF | Microscans = 20"));

			string summary = host.Execute("summary");
			Assert.Contains("Full MS / Scan range / 120-1000", summary);
			Assert.Contains("AIF / Resolution / 35,000", summary);
			// The change log names experiment, category and row, with the template's 80-1000 as
			// the old value.
			Assert.Contains("Modified: Full MS - AIF.AIF.Scan range = 100-900 (was 80-1000)", host.Execute("changes"));
			Assert.Equal("Full MS scan followed by All Ion Fragmentation scan", host.Selected.Get(DescriptionType.Explicit));
		}

		[Fact]
		public void AifIsEditedThroughTheTemplateAndFollowsAFullMs()
		{
			Host host = new Host();
			host.Execute("add Full MS");
			Assert.Equal("added All Ion Fragmentation of whole scan range as experiment 2", host.Execute("add AIF").Trim());
			Assert.Contains("General | Polarity | PositiveAndNegative", host.Execute("show"));
			// 200-2800 spans a factor of 14 and is accepted, while 100-3000 spans 30 and gets a
			// reply naming factor 15.
			Assert.Equal("Scan range = 200-2800", host.Execute("set Scan range = 200-2800").Trim());
			host.Execute("set (N)CE / stepped (N)CE = 25, 35");
			// For a stand-alone AIF the isolation range follows its own scan range.
			Assert.Equal("200-2800", host.Selected.IsolationRange.ToString());
			// With PositiveAndNegative polarity, the copy is negative and carries the same
			// 200-2800 range.
			PrometheusAction copy = Copy(host.Selected);
			Assert.Equal("200-2800", copy.MassRange.ToString());
			Assert.Equal(InstrumentPolarity.Negative, copy.Polarity);
			Assert.Contains("factor 15", host.Execute("set Scan range = 100-3000"));
			Assert.Contains("AIF / (N)CE / stepped (N)CE / 25.0, 35.0", host.Execute("summary"));
			Assert.Contains("Modified: AIF.AIF.Scan range = 200-2800 (was 80-1000)", host.Execute("changes"));
			Assert.Equal("All Ion Fragmentation of whole scan range", host.Selected.Get(DescriptionType.Description));
			// A second AIF after the first is refused.
			Assert.StartsWith("refused", host.Execute("add AIF"));
		}

		[Fact]
		public void AifIsolationAndScanRangeFollowTheFullScan()
		{
			Host host = new Host();
			host.Execute("add Full MS - AIF");
			host.Execute("set Scan range = 1600-1900");
			PrometheusAction aif = Aif(host.Selected);
			Assert.Equal("1600-1900", aif.IsolationRange.ToString());
			// The lowest AIF mass is the full scan's end over 15 (126.7 -> 127); the end stays.
			Assert.Equal("127-1000", aif.MassRange.ToString());
			host.Execute("set Scan range = 150-1000");
			// Once the full scan starts at 150, an AIF scan range starting at 160 is refused with
			// the cut-off in the reply.
			Assert.Contains("above the cut-off 150", host.Execute("set AIF | Scan range = 160-900"));
		}

		[Fact]
		public void PolarityCopyGetsItsOwnMirroredAif()
		{
			Host host = new Host();
			host.Execute("add Full MS - AIF");
			// Switching polarity makes a copy of the full scan, and the copy gets its own AIF
			// rather than sharing the head's.
			host.Execute("set Polarity = Switching");
			PrometheusAction copy = Copy(host.Selected);
			PrometheusAction headAif = Aif(host.Selected);
			PrometheusAction copyAif = Aif(copy);
			Assert.NotSame(headAif, copyAif);
			Assert.NotEqual(headAif.Polarity, copyAif.Polarity);

			// Edits on the head's AIF reach the copy's AIF, so resolution and energies match
			// afterwards.
			host.Execute("set AIF | Resolution = 17500");
			host.Execute("set AIF | (N)CE / stepped (N)CE = 25, 35");
			Assert.Equal(17500, copyAif.Resolution);
			Assert.Equal(headAif.HcdEnergies.ToString(), copyAif.HcdEnergies.ToString());

			host.Execute("set Polarity = Positive");
			// Choosing one sign removes the copy, and both the copy and its AIF end up disposed.
			Assert.Null(Copy(host.Selected));
			Assert.True(copy.Disposed && copyAif.Disposed);
		}
	}
}
