/*
 * Checks the data dependent MS² follow-up of a Full MS. Choosing Confirmation or Discovery in the
 * General dd-MS² row adds a child node of another type below the full scan. The follow-up's
 * settings are edited through the full scan's grid, under a dd-MS² category. The tests cover value
 * formatting and limits, the hand-over of shared settings when the kind changes, the follow-up of
 * a polarity copy, and an inclusion list check that only Confirmation triggers.
 */
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Ceres.Example;
using Xunit;

namespace Ceres.Tests
{
	public class DdMs2Tests
	{
		/// <summary>
		/// The follow-up is the one child whose type differs from its parent's, so a polarity copy
		/// of the same type is skipped. SingleOrDefault gives null when no follow-up exists and
		/// throws if there are two.
		/// </summary>
		private static PrometheusAction FollowUp(PrometheusAction node)
		{
			return node.Children.OfType<PrometheusAction>().SingleOrDefault(child => child.GetType() != node.GetType());
		}

		/// <summary>
		/// Reads another node's grid rows directly, in the same Category | Name | Text form that
		/// show prints, with the ApplicationSpecialist role.
		/// </summary>
		private static string Rows(PrometheusAction node)
		{
			return string.Join("\n", PropertyGridRows.GetRows(node.PropertyContent, UserRole.ApplicationSpecialist).Select(row => row.Category + " | " + row.DisplayName + " | " + row.Text));
		}

		[Fact]
		public void ConfirmationIsEditedInTheFullMsGrid()
		{
			Host host = new Host();
			host.Execute("add Full MS");
			host.Execute("role ApplicationSpecialist");
			host.Execute("set dd-MS² = Confirmation");
			string shown = host.Execute("show");
			foreach (string row in new[] { "Resolution | 17,500", "AGC target | 5e4", "(N)CE / stepped (N)CE | 30.0", "Isolation window | 2.0 m/z", "Loop count | 1", "Dynamic exclusion | auto", "Intensity threshold | 5.0e+5" })
			{
				Assert.Contains("dd-MS² Confirmation | " + row, shown);
			}
			// Three energies are accepted and echoed with one decimal, and a fourth is refused as
			// too many.
			Assert.Equal("(N)CE / stepped (N)CE = 25.0, 30.0, 35.0", host.Execute("set (N)CE / stepped (N)CE = 25, 30, 35").Trim());
			Assert.Contains("too many", host.Execute("set (N)CE / stepped (N)CE = 25, 30, 35, 40"));
			Assert.Equal("Isolation window = 3.5 m/z", host.Execute("set Isolation window = 3.5").Trim());
			Assert.Contains("above the maximum", host.Execute("set Isolation window = 100"));
			// Writing the range end straight on the node skips the maximum that the set command
			// applies. The grid then shows 50.0 m/z, not 100.
			FollowUp(host.Selected).IsolationRange.End = 100m;
			Assert.Contains("dd-MS² Confirmation | Isolation window | 50.0 m/z", host.Execute("show"));
			Assert.Equal("Isolation offset = 0.5 m/z", host.Execute("set Isolation offset = 0.5").Trim());
			Assert.Equal("Loop count = 3", host.Execute("set Loop count = 3").Trim());
			Assert.Equal("Apex trigger = 2.0-6.0 s", host.Execute("set Apex trigger = 2-6").Trim());
			Assert.Equal("Dynamic exclusion = 10.0 s", host.Execute("set Dynamic exclusion = 10").Trim());
			Assert.Equal("Minimum AGC target = 1.00e+4", host.Execute("set Minimum AGC target = 1e4").Trim());
			// Lowering Maximum IT to 50 and raising AGC target to 1e5 changes the shown intensity
			// threshold from 5.0e+5 to 2.0e+4.
			host.Execute("set dd-MS² Confirmation | Maximum IT = 50");
			host.Execute("set dd-MS² Confirmation | AGC target = 1e5");
			Assert.Contains("dd-MS² Confirmation | Intensity threshold | 2.0e+4", host.Execute("show"));

			string summary = host.Execute("summary");
			Assert.StartsWith("Full MS with Confirmation", summary);
			Assert.Contains("dd-MS² Confirmation / (N)CE / stepped (N)CE / 25.0, 30.0, 35.0", summary);
			string changes = host.Execute("changes");
			// Before the first choice the dd-MS² row holds ―, which the change log gives as the
			// old value.
			Assert.Contains("Modified: Full MS.General.dd-MS² = Confirmation (was ―)", changes);
			Assert.Contains("Modified: Full MS.dd-MS² Confirmation.Loop count = 3 (was 1)", changes);

			// Choosing ― removes the follow-up node and its category from the grid.
			host.Execute("set dd-MS² = ―");
			Assert.Null(FollowUp(host.Selected));
			Assert.DoesNotContain("dd-MS² Confirmation", host.Execute("show"));
		}

		[Fact]
		public void DiscoveryTakesOverTheSharedSettings()
		{
			Host host = new Host();
			host.Execute("add Full MS");
			host.Execute("role ApplicationSpecialist");
			host.Execute("set dd-MS² = Confirmation");
			host.Execute("set Resolution = 35000");
			host.Execute("set dd-MS² Confirmation | Resolution = 35000");
			host.Execute("set Isolation window = 3.5");
			host.Execute("set Loop count = 2");
			// Switching kind replaces the Confirmation node with one of type Fs_Discovery. The new
			// node keeps resolution 35000, window 3.5 and loop count 2 set before the switch.
			host.Execute("set dd-MS² = Discovery");
			Assert.Equal("Fs_Discovery", FollowUp(host.Selected).GetType().Name);
			string shown = host.Execute("show");
			Assert.Contains("dd-MS² Discovery | Resolution | 35,000", shown);
			Assert.Contains("dd-MS² Discovery | Isolation window | 3.5 m/z", shown);
			Assert.Contains("dd-MS² Discovery | Loop count | 2", shown);
			Assert.DoesNotContain("dd-MS² Confirmation", shown);
			Assert.Equal("Charge exclusion = >= 2", host.Execute("set Charge exclusion = >= 2").Trim());
			Assert.Equal("Exclude isotopes = ―", host.Execute("set Exclude isotopes = ―").Trim());
			string summary = host.Execute("summary");
			Assert.StartsWith("Full MS with Discovery", summary);
			Assert.Contains("dd-MS² Discovery / Charge exclusion / >= 2", summary);
			// Exclude isotopes starts on for Discovery, as the old value in the change log shows.
			Assert.Contains("Discovery.Exclude isotopes = ― (was on)", host.Execute("changes"));
			// Only one child remains, so the Confirmation node is replaced rather than kept beside
			// the new one.
			Assert.Single(host.Selected.Children);
		}

		[Fact]
		public void PolarityCopyHasItsOwnMirroredFollowUp()
		{
			Host host = new Host();
			host.Execute("add Full MS");
			host.Execute("role ApplicationSpecialist");
			host.Execute("set dd-MS² = Confirmation");
			// With one negative polarity, the follow-up takes the head's polarity.
			host.Execute("set Polarity = negative");
			Assert.Equal(InstrumentPolarity.Negative, FollowUp(host.Selected).Polarity);
			host.Execute("set Polarity = PositiveAndNegative");
			host.Execute("set Loop count = 3");
			// The copy is the child of the head's own type. With PositiveAndNegative, the head
			// turns Positive and the copy Negative, each with its own follow-up.
			PrometheusAction copy = host.Selected.Children.OfType<PrometheusAction>().Single(child => child.GetType() == host.Selected.GetType());
			PrometheusAction headFollowUp = FollowUp(host.Selected);
			PrometheusAction copyFollowUp = FollowUp(copy);
			Assert.NotSame(headFollowUp, copyFollowUp);
			Assert.Equal(InstrumentPolarity.Positive, headFollowUp.Polarity);
			Assert.Equal(InstrumentPolarity.Negative, copyFollowUp.Polarity);
			// A loop count set on the head after the split reaches the copy's follow-up.
			Assert.Equal(3, copyFollowUp.Loop_Count);

			host.Execute("set dd-MS² = Discovery");
			host.Execute("set Isolation window = 4");
			// The copy's follow-up is looked up again because the switch to Discovery replaced the
			// node found before.
			copyFollowUp = FollowUp(copy);
			Assert.Equal("Fs_Discovery", copyFollowUp.GetType().Name);
			Assert.Equal(InstrumentPolarity.Negative, copyFollowUp.Polarity);
			Assert.Contains("dd-MS² Discovery | Isolation window | 4.0 m/z", Rows(copy));
			Assert.Contains("dd-MS² Discovery | Loop count | 3", Rows(copy));

			host.Execute("set dd-MS² = ―");
			Assert.Null(FollowUp(copy));
		}

		[Fact]
		public void EmptyInclusionListIsReportedOnlyForConfirmation()
		{
			Host host = new Host();
			host.Execute("add Full MS");
			// check prints 0 entries when it finds nothing: a plain Full MS and Discovery give
			// none.
			Assert.Equal("0 entries", host.Execute("check").Trim());
			host.Execute("set dd-MS² = Discovery");
			Assert.Equal("0 entries", host.Execute("check").Trim());
			host.Execute("set dd-MS² = Confirmation");
			// Confirmation with an empty inclusion list gives one entry, and adding two masses
			// clears it.
			Assert.Contains("Full MS.General.MsMsConfirmation: Inclusion list is empty", host.Execute("check"));
			host.Execute("inclusion 300.5 400");
			Assert.Equal("0 entries", host.Execute("check").Trim());
		}
	}
}
