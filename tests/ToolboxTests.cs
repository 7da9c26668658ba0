/*
 * Checks what the toolbox lists and what the templates build. The output of the tools command is
 * split into lines and '|' fields, and each template is added to a host to inspect its polarity
 * setup and scan.
 */
using System.Linq;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Management;
using Ceres.Example;
using Xunit;

namespace Ceres.Tests
{
	public class ToolboxTests
	{
		[Fact]
		public void GetNodesListsHiddenToolsAndTheGeneralTemplates()
		{
			Host host = new Host();
			string tools = host.Execute("tools");

			foreach (string xmlName in new[] { "FullMS.Fullscan.2", "FullMS.Fullscan.1", "FullMS.Confirmation.2", "FullMS.Discovery.1", "Sim.MsMs.2", "Prm.Fullscan.1", "FsAif.Aif.2", "FsVdia.Fullscan.2", "FsVdia.DiaComponent.1", "PlainAif.1" })
			{
				// Lines may end in \r, so both endings are matched. Each named node type must be
				// listed as a hidden tool with an empty middle field.
				Assert.Contains("hidden tool |  | ", tools.Split('\n').First(line => line.EndsWith(xmlName) || line.EndsWith(xmlName + "\r")));
			}
			string[] templates = tools.Split('\n').Where(line => line.StartsWith("template")).Select(line => line.Split('|')[2].Trim()).ToArray();
			// Template names come from the third '|' field and are compared in order.
			Assert.Equal(new[] { "Full MS", "SIM", "PRM", "Full MS - AIF", "AIF" }, templates);
		}

		[Fact]
		public void TemplatesComeWithSwitchedPolarityAndTheAifScan()
		{
			Host host = new Host();
			foreach (string name in new[] { "SIM", "PRM", "AIF" })
			{
				host.Execute("add " + name);
				Assert.Equal(PolaritySwitching.Switching, host.Selected.PolaritySwitching);
				PrometheusAction copy = host.Selected.Children.OfType<PrometheusAction>().Single(child => child.GetType() == host.Selected.GetType());
				Assert.Equal(InstrumentPolarity.Negative, copy.Polarity);
				Assert.Equal(InstrumentPolarity.Positive, host.Selected.Polarity);
			}
			Host aif = new Host();
			aif.Execute("add Full MS - AIF");
			// The AIF scan is the single compound child of the Full MS - AIF.
			Assert.Equal("FsAif.Aif.2", ((PrometheusAction)aif.Selected.CompoundChildren.Single()).XmlNameOf);
		}
	}
}
