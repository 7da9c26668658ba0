// Stand-in of the method editor's framework, written from the plug-in's calls: the ranges that
// nodes keep (mass, isolation, runtime, holdoff) and the Changed notification they raise.
using System;
using System.Globalization;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;

namespace Brimerel.MethodEditor.Link.Data
{
	/// <summary>
	/// Raised by a value holder when its value really changes.
	/// </summary>
	public interface IChanged
	{
		event EventHandler Changed;
	}
}

namespace Brimerel.MethodEditor.Link.Toolbox
{
	/// <summary>
	/// A range of two decimals.
	/// </summary>
	public interface IRange
	{
		decimal Start { get; set; }
		decimal End { get; set; }
		void Set(decimal start, decimal end);
	}

	/// <summary>
	/// The range a node keeps. Changed is raised only when a bound really changes.
	/// </summary>
	public class Range : IRange, IChanged
	{
		private decimal m_start;
		private decimal m_end;

		public Range()
		{
		}

		public Range(decimal start, decimal end)
		{
			m_start = start;
			m_end = end;
		}

		public event EventHandler Changed;

		public decimal Start
		{
			get { return m_start; }
			set { Set(value, m_end); }
		}

		public decimal End
		{
			get { return m_end; }
			set { Set(m_start, value); }
		}

		/// <summary>
		/// The same bounds under the names the grid uses.
		/// </summary>
		public decimal Low { get { return m_start; } }

		public decimal High { get { return m_end; } }

		public void Set(decimal start, decimal end)
		{
			if (start == m_start && end == m_end)
			{
				return;
			}
			m_start = start;
			m_end = end;
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public void Set(IRange other)
		{
			Set(other.Start, other.End);
		}

		public void Set(IUiRange other)
		{
			Set(other.Low, other.High);
		}

		public Range Copy()
		{
			return new Range(m_start, m_end);
		}

		public override bool Equals(object obj)
		{
			IRange other = obj as IRange;
			return other != null && other.Start == m_start && other.End == m_end;
		}

		public override int GetHashCode()
		{
			return m_start.GetHashCode() ^ m_end.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", m_start, m_end);
		}
	}
}
