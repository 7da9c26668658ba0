/*
 * Supplies the editor's Ceres node catalogue: GetNodes creates hidden tools for the experiment
 * action classes and ready-made templates, some of which are prebuilt trees of linked actions. The
 * Toolbox property must be set before GetNodes is called, because every action is created from it
 * and from its instrument values, which are cast to CeresValues. Setting the toolbox also stores
 * it on those values.
 */
using System.Collections.Generic;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Management;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Ceres.Sim;

namespace Brimerel.MethodEditor.Ceres
{
	class CeresFactory : IFactory
	{
		private IToolbox m_toolbox;


		public string Name { get { return "Ceres"; } }

		/// <summary>
		/// Every call creates fresh action instances, so the returned list shares no action with
		/// lists from earlier calls.
		/// </summary>
		public IList<INodeInfo> GetNodes()
		{
			var vals = (CeresValues)Toolbox.InstrumentValues;
			var list = new List<INodeInfo>();
			list.Add(new HiddenTool(new FS.Fs_FullscanComponent1(Toolbox, vals)));
			list.Add(new HiddenTool(new FS.Fs_Fullscan1(Toolbox, vals)));
			list.Add(new HiddenTool(new FS.Fs_Confirmation1(Toolbox, vals)));
			list.Add(new HiddenTool(new FS.Fs_Discovery1(Toolbox, vals)));
			list.Add(new HiddenTool(new FS.Fs_FullscanComponent(Toolbox, vals)));
			list.Add(new HiddenTool(new FS.Fs_Fullscan(Toolbox, vals)));
			list.Add(new HiddenTool(new FS.Fs_Confirmation(Toolbox, vals)));
			list.Add(new HiddenTool(new FS.Fs_Discovery(Toolbox, vals)));

			// Template
			var fsLib = new FS.Fs_Fullscan(Toolbox, vals);
			list.Add(new ToolTemplate(fsLib, FS.Fs_Fullscan.Templates));

			//SIM experiments
			list.Add(new HiddenTool(new Sim.Sim_Fullscan1(Toolbox, vals)));
			list.Add(new HiddenTool(new Sim.Sim_MsMs1(Toolbox, vals)));
			list.Add(new HiddenTool(new Sim.Sim_Fullscan(Toolbox, vals)));
			list.Add(new HiddenTool(new Sim.Sim_MsMs(Toolbox, vals)));
			// The SIM, PRM and plain AIF template roots are preset to dual negative polarity
			// switching, while the full scan template root keeps its default.
			var simFsLib = new Sim.Sim_Fullscan(Toolbox, vals) { PolaritySwitching = PolaritySwitching.DualNegative };
			list.Add(new ToolTemplate(simFsLib, Sim.Sim_Fullscan.Templates));

			//PRM experiments
			list.Add(new HiddenTool(new PRM.Prm_Fullscan1(Toolbox, vals)));
			list.Add(new HiddenTool(new PRM.Prm_Fullscan(Toolbox, vals)));
			var prmFsLib = new PRM.Prm_Fullscan(Toolbox, vals) { PolaritySwitching = PolaritySwitching.DualNegative };
			list.Add(new ToolTemplate(prmFsLib, PRM.Prm_Fullscan.Templates));

			list.Add(new HiddenTool(new FS_AIF.FsAif_Aif1(Toolbox, vals)));
			list.Add(new HiddenTool(new FS_AIF.FsAif_Fullscan1(Toolbox, vals)));
			list.Add(new HiddenTool(new FS_AIF.FsAif_Aif(Toolbox, vals)));
			list.Add(new HiddenTool(new FS_AIF.FsAif_Fullscan(Toolbox, vals)));

			var aifScan = new FS_AIF.FsAif_Aif(Toolbox, vals);
			var aifFs = new FS_AIF.FsAif_Fullscan(Toolbox, vals);

			// The AIF template is a two-level tree: the AIF scan is linked to the full scan root
			// before that root is wrapped in the template.
			Toolbox.EstablishLink(aifFs, aifScan);

			list.Add(new ToolTemplate(aifFs, FS_AIF.FsAif_Fullscan.Templates));

			// Hidden tools of variable data independent acquisition template
			list.Add(new HiddenTool(new FS_vDIA.FsVdia_Vdia1(Toolbox, vals)));
			list.Add(new HiddenTool(new FS_vDIA.FsVdia_VdiaComponent1(Toolbox, vals)));
			list.Add(new HiddenTool(new FS_vDIA.FsVdia_Fullscan1(Toolbox, vals)));

			list.Add(new HiddenTool(new FS_vDIA.FsVdia_Vdia(Toolbox, vals)));
			list.Add(new HiddenTool(new FS_vDIA.FsVdia_VdiaComponent(Toolbox, vals)));
			list.Add(new HiddenTool(new FS_vDIA.FsVdia_Fullscan(Toolbox, vals)));
			
			// Template of vDIA
			if (vals.HasVariableDia)
			{
				var vDiaFsLibObj = new FS_vDIA.FsVdia_Fullscan(Toolbox, vals);
				var vDiaWindow = new FS_vDIA.FsVdia_Vdia(Toolbox, vals);
				// Five windows are linked to one full scan root: 120–205, 195–305, 295–405,
				// 395–505 and 495–1000, so neighbouring windows overlap by 10 and together they
				// span 120 to 1000. Only the first is an FsVdia_Vdia; the rest are components.
				vDiaWindow.IsolationRange.Set(120, 205);
				Toolbox.EstablishLink(vDiaFsLibObj, vDiaWindow);
				// vDiaWindow is reused for each new component after the previous one has been
				// linked; each link keeps its own instance.
				vDiaWindow = new FS_vDIA.FsVdia_VdiaComponent(Toolbox, vals);
				vDiaWindow.IsolationRange.Set(195, 305);
				Toolbox.EstablishLink(vDiaFsLibObj, vDiaWindow);
				vDiaWindow = new FS_vDIA.FsVdia_VdiaComponent(Toolbox, vals);
				vDiaWindow.IsolationRange.Set(295, 405);
				Toolbox.EstablishLink(vDiaFsLibObj, vDiaWindow);
				vDiaWindow = new FS_vDIA.FsVdia_VdiaComponent(Toolbox, vals);
				vDiaWindow.IsolationRange.Set(395, 505);
				Toolbox.EstablishLink(vDiaFsLibObj, vDiaWindow);
				vDiaWindow = new FS_vDIA.FsVdia_VdiaComponent(Toolbox, vals);
				vDiaWindow.IsolationRange.Set(495, 1000);
				Toolbox.EstablishLink(vDiaFsLibObj, vDiaWindow);
				list.Add(new ToolTemplate(vDiaFsLibObj, FS_vDIA.FsVdia_Fullscan.Templates));
			}

			// Hidden tools of simplified Aif template
			list.Add(new HiddenTool(new AIF.PlainAif_Aif(Toolbox, vals)));

			var plainAifLibObjWithNeg = new AIF.PlainAif_Aif(Toolbox, vals) { PolaritySwitching = PolaritySwitching.DualNegative };
			list.Add(new ToolTemplate(plainAifLibObjWithNeg, AIF.PlainAif_Aif.Templates));
			return list;

		}

		public IToolbox Toolbox
		{
			get { return m_toolbox; }
			set
			{
				// The field is assigned first so that the Toolbox getter used in the check and the
				// cast returns the new value; a null toolbox is stored but not passed on to the
				// values.
				m_toolbox = value;
				if (Toolbox != null)
				{
					((CeresValues)Toolbox.InstrumentValues).Toolbox = Toolbox;
				}
			}
		}
	}
}
