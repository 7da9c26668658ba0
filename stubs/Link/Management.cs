// Stand-in of the method editor's framework, written from the plug-in's calls: what a plug-in
// hands the host's toolbox (factories, hidden tools, templates).
using System.Collections.Generic;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link.Management
{
	/// <summary>
	/// What an assembly's Factories.Get() hands out.
	/// </summary>
	public interface IFactoryProvider
	{
		IList<IFactory> MethodEditorFactories { get; }
	}

	/// <summary>
	/// One instrument's supply of toolbox entries.
	/// </summary>
	public interface IFactory
	{
		string Name { get; }
		IToolbox Toolbox { get; set; }
		IList<INodeInfo> GetNodes();
	}

	/// <summary>
	/// One entry of the toolbox.
	/// </summary>
	public interface INodeInfo
	{
		/// <summary>The prototype node.</summary>
		PrometheusAction Node { get; }
		string Name { get; }
		string Category { get; }
		string XmlName { get; }
		bool Visible { get; }
	}

	/// <summary>
	/// A node type the toolbox does not show: it lets saved methods be loaded by XML name.
	/// </summary>
	public class HiddenTool : INodeInfo
	{
		public HiddenTool(PrometheusAction node)
		{
			Node = node;
		}

		public PrometheusAction Node { get; private set; }

		public string Name
		{
			get { return Node.PublicName; }
		}

		public virtual string Category
		{
			get { return ""; }
		}

		public string XmlName
		{
			get { return Node.XmlNameOf; }
		}

		public virtual bool Visible
		{
			get { return false; }
		}
	}

	/// <summary>
	/// A ready-made experiment the toolbox shows in a category.
	/// </summary>
	public class ToolTemplate : HiddenTool
	{
		private readonly string m_category;

		public ToolTemplate(PrometheusAction node, string category)
			: base(node)
		{
			m_category = category;
		}

		public override string Category
		{
			get { return m_category; }
		}

		public override bool Visible
		{
			get { return true; }
		}
	}
}
