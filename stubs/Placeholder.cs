// Stand-in of the method editor's framework, written from the plug-in's calls: namespaces the
// plug-in imports that hold nothing it uses; each gets one empty marker type so that it exists.
namespace Brimerel.Framework.Utilities { internal static class NamespaceMarker { } }
namespace Brimerel.Generic.DependencyProperties.Core { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Generic.AlignmentAttributes { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Generic.Collections { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Generic.Graph { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Generic.Tools { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Controls { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Controls.EditorControls { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.DockingForm.ImplementationBases { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.FileSystem { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Language { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Model { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Reports { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.SaveLoad { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Templates { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Toolbox.Arithmetic { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Toolbox.Drawing { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Toolbox.Resources { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Toolbox.Xml { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Toolbox.XmlNonVisual { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Toolbox.XmlToolbox { internal static class NamespaceMarker { } }
namespace Brimerel.MethodEditor.Link.Vial { internal static class NamespaceMarker { } }
namespace Brimerel.Prometheus.Data { internal static class NamespaceMarker { } }
namespace ME.ILink { internal static class NamespaceMarker { } }
