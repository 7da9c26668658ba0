/*
 * Checks global settings and value formats through the host. It covers showing, setting,
 * summarizing and resetting globals, and the order in which loading settings resets, restores
 * features and then reads values. It also covers tooltip text, collision energies of one to three
 * values within limits, and charge exclusion as a set of charges.
 */
using System;
using System.IO;
using System.Linq;
using Ceres.Example;
using Xunit;
using static Ceres.Tests.Script;

namespace Ceres.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void GlobalSettingsShowSetSummarizeAndReset()
		{
			Host host = new Host();
			string globals = host.Execute("globals");
			Assert.Contains("General | Chrom. peak width (FWHM) | 6.0 s", globals);
			Assert.Contains("Time | Run end | 5.00 min", globals);
			Assert.Contains("Options | Quadrupole isolation (MS²) | on", globals);
			// The set echoes the value with two decimals, 4.00 min.
			Assert.Contains("Run end = 4.00 min", host.Execute("global Run end = 4"));
			Assert.Contains("Run end: 4.00 min", host.Execute("summary"));
			Assert.Contains("Run end = 4.00 min (was 5.00 min)", host.Execute("changes"));
			host.Execute("save " + TempFile());
			// Saving makes the current state the baseline, so the changes list is empty again.
			Assert.Equal("0 entries", host.Execute("changes").Trim());
		}

		[Fact]
		public void LoadingSettingsResetsThenRestoresFeaturesThenReads()
		{
			string file = TempFile();
			// The hand-written file holds only a feature entry and one setting, and the empty
			// Segment gives a method with no experiments.
			File.WriteAllText(file, "<Method><Settings><Value Name=\"FeatureLoadSets\">vDia</Value><Value Name=\"ChromPeakWidth\">8</Value></Settings><Segment /></Method>");
			Host host = new Host();
			Run(host, "global Run end = 4", "load " + file);
			string globals = host.Execute("globals");
			Assert.Contains("Chrom. peak width (FWHM) | 8.0 s", globals);
			// RunEnd is not in the file: the reset to defaults comes first.
			Assert.Contains("Run end | 5.00 min", globals);
			// The feature named in the file is restored, so check reports its missing licence.
			Assert.Contains("Method requires license of", host.Execute("check"));
		}

		[Fact]
		public void TooltipsComeFromCeresDescriptions()
		{
			Host host = new Host();
			Run(host, "add Full MS", "role ApplicationSpecialist");
			// Each tooltip is matched only by its opening text or a fragment of it.
			Assert.StartsWith("Up to 8 scan ranges are selectable", host.Execute("tooltip # Scan ranges"));
			Assert.Contains("'auto' is optimized", host.Execute("tooltip Maximum IT"));
			Assert.StartsWith("Resolving power", host.Execute("tooltip Resolution"));
		}

		[Fact]
		public void CollisionEnergiesReadAndWriteOneToThreeValues()
		{
			Host host = new Host();
			Run(host, "add PRM");
			Assert.Contains("= 25.0, 30.0, 35.0", host.Execute("set (N)CE / stepped (N)CE = 25, 30, 35"));
			// A trailing eV unit is accepted and dropped.
			Assert.Contains("= 30.0", host.Execute("set (N)CE / stepped (N)CE = 30 eV"));
			// Energies are echoed with one decimal, so 27.25 shows as 27.3.
			Assert.Contains("= 27.3", host.Execute("set (N)CE / stepped (N)CE = 27.25"));
		}

		[Fact]
		public void CollisionEnergiesRefuseAFourthValue()
		{
			Host host = new Host();
			Run(host, "add PRM");
			Assert.Contains("at most 3", host.Execute("set (N)CE / stepped (N)CE = 20, 30, 40, 50"));
		}

		[Fact]
		public void CollisionEnergiesRefuseValuesOutsideTenToTwoHundred()
		{
			Host host = new Host();
			Run(host, "add PRM");
			Assert.Contains("below the minimum 10", host.Execute("set (N)CE / stepped (N)CE = 5"));
			Assert.Contains("above the maximum 200", host.Execute("set (N)CE / stepped (N)CE = 250"));
			// Both refused values leave the template's 30.0 in place.
			Assert.Contains("(N)CE / stepped (N)CE | 30.0", host.Execute("show"));
		}

		[Fact]
		public void ChargeExclusionReadsAndWritesChargeSets()
		{
			string file = TempFile();
			Host host = new Host();
			Run(host, "add Full MS", "set dd-MS² = Discovery", "role Engineer", "set Charge exclusion = >= 2");
			// Charge exclusion starts at the dash, and the set makes it >= 2.
			Assert.Contains("Charge exclusion = >= 2 (was ―)", host.Execute("changes"));
			host.Execute("save " + file);
			// Charges 1, 3, 4 and 5 as a mask, written by hand.
			File.WriteAllText(file, File.ReadAllText(file).Replace(">67108860<", ">58<"));
			Host loaded = new Host();
			loaded.Execute("load " + file);
			// 58 is 2 + 8 + 16 + 32, which sets bits 1, 3, 4 and 5. These read back as 1, 3-5,
			// with the run 3 to 5 joined by a dash.
			Assert.Contains("dd-MS² Discovery / Charge exclusion / 1, 3-5", loaded.Execute("summary"));
		}
	}
}
