// Stand-in of the method editor's framework (Cfr21Entry), written from the plug-in's calls.
// The nested [Flags] enum Type lives in stubs/Generic/Enums.cs.
namespace Brimerel.MethodEditor.Link.Data
{
	using System.Text;

	/// <summary>
	/// One entry of the audit trail (CFR 21 part 11): a state note or a modification.
	/// </summary>
	public partial class Cfr21Entry
	{
		/// <summary>Cause of an entry for something that was added (e.g. a scan range).</summary>
		public static readonly string CauseAdded = "Added";

		/// <summary>Cause of an entry for something that was removed.</summary>
		public static readonly string CauseDeleted = "Deleted";

		/// <summary>Cause of an entry for a value that differs from its backup.</summary>
		public static readonly string CauseModified = "Modified";

		/// <summary>A state entry: kind, text and the scope (path) it refers to.</summary>
		public Cfr21Entry(Type kind, string text, string scope)
		{
			Kind = kind;
			Text = text;
			Scope = scope;
		}

		/// <summary>A modification entry without content (e.g. deleted).</summary>
		public Cfr21Entry(string cause, string reference)
			: this(cause, reference, null, null)
		{
		}

		/// <summary>A modification entry with the new content.</summary>
		public Cfr21Entry(string cause, string reference, string content)
			: this(cause, reference, content, null)
		{
		}

		/// <summary>A modification entry with the new content and the content before.</summary>
		public Cfr21Entry(string cause, string reference, string content, string original)
		{
			Kind = Type.MethodSettingsModified;
			Cause = cause;
			Text = cause;
			Scope = reference;
			Content = content;
			Original = original;
		}

		/// <summary>The kind of the entry.</summary>
		public Type Kind { get; private set; }

		/// <summary>The text (for modifications: the cause).</summary>
		public string Text { get; private set; }

		/// <summary>Cause of a modification entry (CauseAdded, CauseDeleted, CauseModified); null for state entries.</summary>
		public string Cause { get; private set; }

		/// <summary>The scope or reference (path of the value) the entry is about.</summary>
		public string Scope { get; private set; }

		/// <summary>Same as Scope.</summary>
		public string Reference
		{
			get { return Scope; }
		}

		/// <summary>The new content, may be null.</summary>
		public string Content { get; private set; }

		/// <summary>The content before the modification, may be null.</summary>
		public string Original { get; private set; }

		/// <summary>True for an entry made by a modification cause.</summary>
		public bool IsModification
		{
			get { return Cause != null; }
		}

		public override string ToString()
		{
			var text = new StringBuilder();
			if (IsModification)
			{
				text.Append(Cause).Append(": ").Append(Scope);
				if (Content != null)
				{
					text.Append(" = ").Append(Content);
				}
				if (Original != null)
				{
					text.Append(" (was ").Append(Original).Append(')');
				}
			}
			else
			{
				text.Append('[').Append(Kind).Append("] ");
				if (!string.IsNullOrEmpty(Scope))
				{
					text.Append(Scope).Append(": ");
				}
				text.Append(Text);
			}
			return text.ToString();
		}
	}
}
