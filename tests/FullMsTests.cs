/*
 * Checks the Full MS experiment through the Host's text commands. It covers the rows the grid
 * shows per role, value limits and formatting, and several scan ranges kept as compound children.
 * It also covers the mirrored copy made for PositiveAndNegative polarity and how an automatic
 * Maximum IT is stored. Grid rows are read from show, and stored values straight from the node.
 */
using System.IO;
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Ceres.Example;
using Xunit;
using static Ceres.Tests.Script;

namespace Ceres.Tests
{
	public class FullMsTests
	{
		[Fact]
		public void FullMsIsEditedThroughTheTemplate()
		{
			Host host = new Host();
			Assert.StartsWith("added Full MS", host.Execute("add Full MS"));
			string shown = host.Execute("show");
			Assert.Contains("General | Polarity | positive", shown);
			Assert.Contains("Full MS | Resolution | 70,000", shown);
			Assert.Contains("Full MS | Scan range | 120-1000", shown);
			// The default role hides Microscans and AGC target; they appear after switching to
			// ApplicationSpecialist.
			Assert.DoesNotContain("Microscans", shown);
			Assert.DoesNotContain("AGC target", shown);

			// 100-2000 spans a factor of 20 and is refused with a reply naming factor 15.
			Assert.Contains("factor 15", host.Execute("set Scan range = 100-2000"));
			// An empty value is refused rather than clearing the row.
			Assert.StartsWith("refused", host.Execute("set Resolution ="));

			host.Execute("role ApplicationSpecialist");
			Assert.Contains("Full MS | AGC target | 1e6", host.Execute("show"));
			Assert.Contains("above the maximum 10", host.Execute("set Microscans = 20"));
			Assert.Contains("above the maximum 8", host.Execute("set # Scan ranges = 9"));
			host.Execute("set Resolution = 35000");
			host.Execute("set # Scan ranges = 3");
			// With three ranges the rows become Scan range 1 to 3. The change log lists range 3 as
			// Added with 120-1000, so a new range starts from that value.
			host.Execute("set Scan range 2 = 300-800");
			Assert.Equal("Microscans = 2", host.Execute("set Microscans = 2").Trim());
			Assert.Equal("In-source CID = 10.0 eV", host.Execute("set In-source CID = 10").Trim());
			Assert.Equal("Spectrum data type = Centroid", host.Execute("set Spectrum data type = Centroid").Trim());

			string summary = host.Execute("summary");
			// The first line of the summary counts the scan ranges.
			Assert.StartsWith("Full MS in 3 scan ranges", summary);
			Assert.Contains("Full MS / Scan range 2 / 300-800", summary);
			Assert.Contains("General / In-source CID / 10.0 eV", summary);
			string changes = host.Execute("changes");
			Assert.Contains("Modified: Full MS.Full MS.Resolution = 35,000 (was 70,000)", changes);
			Assert.Contains("Added: Full MS.Full MS.Scan range 3 = 120-1000", changes);
			Assert.Contains("Modified: Full MS.Full MS.Microscans = 2 (was 1)", changes);
		}

		[Fact]
		public void PolarityCopyMirrorsTheHeadUntilOneSignIsChosen()
		{
			Host host = new Host();
			host.Execute("add Full MS");
			host.Execute("set Polarity = PositiveAndNegative");
			// The copy is taken before the edits and shows them afterwards, so later changes on
			// the head reach the existing copy.
			PrometheusAction copy = Copy(host.Selected);
			Assert.Equal(InstrumentPolarity.Negative, copy.Polarity);
			Assert.Equal(InstrumentPolarity.Positive, host.Selected.Polarity);

			host.Execute("role ApplicationSpecialist");
			host.Execute("set Resolution = 17500");
			host.Execute("set Maximum IT = 50");
			host.Execute("set # Scan ranges = 3");
			host.Execute("set Scan range 2 = 300-800");
			Assert.Equal(17500, copy.Resolution);
			Assert.Equal("50 ms", Row(copy, "Maximum IT"));
			Assert.Equal("300-800", Row(copy, "Scan range 2"));
			Assert.Equal("120-1000", Row(copy, "Scan range 3"));
			Assert.Equal(InstrumentPolarity.Negative, copy.Polarity);

			// Choosing one sign disposes the copy, while the head's edits stay in the change log.
			host.Execute("set Polarity = positive");
			Assert.Null(Copy(host.Selected));
			Assert.True(copy.Disposed);
			Assert.Contains("Modified: Full MS.Full MS.Resolution", host.Execute("changes"));
		}

		[Fact]
		public void EachScanRangeKeepsItsOwnValue()
		{
			Host host = new Host();
			host.Execute("add Full MS");
			host.Execute("role ApplicationSpecialist");
			// The ranges are set in reverse order to check that each row writes only its own
			// compound child.
			host.Execute("set # Scan ranges = 3");
			host.Execute("set Scan range 3 = 200-900");
			host.Execute("set Scan range 2 = 300-800");
			host.Execute("set Scan range 1 = 150-1200");
			string shown = host.Execute("show");
			Assert.Contains("Scan range 1 | 150-1200", shown);
			Assert.Contains("Scan range 2 | 300-800", shown);
			Assert.Contains("Scan range 3 | 200-900", shown);

			// After the save, the change log gives 300-800, the value at saving, as the old value
			// of range 2.
			string path = TempFile();
			host.Execute("save " + path);
			File.Delete(path);
			host.Execute("set Scan range 2 = 310-810");
			Assert.Contains("Modified: Full MS.Full MS.Scan range 2 = 310-810 (was 300-800)", host.Execute("changes"));

			// Going back to one range removes every compound child, and the single row keeps the
			// first range's 150-1200.
			host.Execute("set # Scan ranges = 1");
			Assert.Empty(host.Selected.CompoundChildren);
			Assert.Contains("Full MS | Scan range | 150-1200", host.Execute("show"));
		}

		[Fact]
		public void MinimumMaximumItIsStoredAsAuto()
		{
			Host host = new Host();
			host.Execute("add Full MS");
			// Maximum IT is stored as -1 before any edit and again after entering auto, while 100
			// is stored as 100.
			Assert.Equal(-1m, host.Selected.GetElementValue(PrometheusElements.MaxInjectTime));
			host.Execute("role ApplicationSpecialist");
			Assert.Equal("Maximum IT = 100 ms", host.Execute("set Maximum IT = 100").Trim());
			Assert.Equal(100m, host.Selected.GetElementValue(PrometheusElements.MaxInjectTime));
			Assert.Equal("Maximum IT = auto", host.Execute("set Maximum IT = auto").Trim());
			Assert.Equal(-1m, host.Selected.GetElementValue(PrometheusElements.MaxInjectTime));
			host.Execute("role User");
			// In the User role the Maximum IT row is not shown at all.
			Assert.DoesNotContain("Maximum IT", host.Execute("show"));
		}
	}
}
