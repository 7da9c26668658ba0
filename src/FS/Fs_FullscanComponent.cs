/*
 * Represents one extra scan range attached as a compound child of an Fs_Fullscan. It follows a
 * source chosen through its compound master: the master itself when that master is the head, or
 * else the component at the same index under the head. On each source change it copies the
 * source's data in, and it destroys itself when the source is disposed. It is never a head, offers
 * no view or checks, and accepts no children.
 */
using System;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Ceres.FS
{
	internal class Fs_FullscanComponent
		: Fs_Fullscan
	{
		internal Fs_FullscanComponent(Link.Toolbox.IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}


		#region CloneSource support
		/// <summary>
		/// A component has no confirmation, discovery or components of its own, so only its own
		/// subscription is dropped.
		/// </summary>
		protected override void UnlinkCloneSource()
		{
			if (CloneSource != null)
			{
				Fs_Fullscan cloneSource = CloneSource;

				CloneSource = null;

				if (cloneSource != null)
				{
					cloneSource.Disposing -= CloneSource_Disposing;
					cloneSource.ContentChanged -= CloneSource_ContentChanged;
				}
			}
		}

		/// <summary>
		/// A component at index 1 under a polarity copy resolves to the head's CompoundChildren[1].
		/// It resolves to null if the head is missing, disposed or has fewer ranges.
		/// </summary>
		private Fs_Fullscan GetCurrentCloneSource()
		{
			Fs_Fullscan master = CompoundMaster as Fs_Fullscan;

			if ((master != null) && ( !master.Disposed ))
			{
				if (master.IsExperimentHead)
				{
					if (!master.Disposed)
					{
						return master;
					}
				}
				else
				{
					int index = master.CompoundChildren.IndexOf(this);

					if (index >= 0)
					{
						Fs_Fullscan head = master.Parent as Fs_Fullscan;

						if ((head != null) && ( head.IsExperimentHead ) && ( !head.Disposed ) && ( head.CompoundChildren.Count > index ))
						{
							return head.CompoundChildren[index] as Fs_FullscanComponent;
						}
					}
				}
			}

			return null;
		}

		protected override void LinkCloneSource()
		{
			// Unlinking first prevents duplicate subscriptions, and the initial sync pulls the
			// source's state at once.
			UnlinkCloneSource();

			Fs_Fullscan fullscan = GetCurrentCloneSource();

			if ((fullscan != null) && ( !InDeserialization ))
			{
				fullscan.Disposing += CloneSource_Disposing;
				fullscan.ContentChanged += CloneSource_ContentChanged;

				CloneSource = fullscan;

				CloneSource_ContentChanged(fullscan);
			}
		}

		private void CloneSource_Disposing(object sender, EventArgs e)
		{
			UnlinkCloneSource();
			Toolbox.Destroy(this);
		}

		private void CloneSource_ContentChanged(Fs_Fullscan master)
		{
			// If the source has moved since subscribing, the component relinks to the current one,
			// or unlinks when there is none.
			Fs_Fullscan current = GetCurrentCloneSource();

			if ((master == null) || (master != current))
			{
				if ((master != null) && (current != null))
				{
					LinkCloneSource();
				}
				else
				{
					UnlinkCloneSource();
				}

				return;
			}

			// A component source yields everything except Runtime and Name plus the opposite
			// polarity; a head source yields Relevant minus a fixed mask.
			if (master is Fs_FullscanComponent)
			{
				PrometheusAction.CopyRelevantData(master, this, Relevant & ~(PrometheusElements.Runtime | PrometheusElements.Name));
				Polarity = (master.Polarity == InstrumentPolarity.Negative) ? InstrumentPolarity.Positive : InstrumentPolarity.Negative;
			}
			else
			{
				PrometheusAction.CopyRelevantData(master, this, Relevant & ~((PrometheusElements)0x0CL));
			}
		}

		private void CloneSource_ContentChanged(object sender, EventArgs e)
		{
			CloneSource_ContentChanged(sender as Fs_Fullscan);
		}
		#endregion


		protected override string XmlName
		{
			get
			{
				return "FullMS.FullscanComponent.2";
			}
		}

		public override IPrometheusActionView CoreView
		{
			get
			{
				return null;
			}
		}

		protected override bool InheritParentsMasterId
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Components report nothing to check.
		/// </summary>
		public override PrometheusElements Check
		{
			get
			{
				return 0;
			}
		}

		protected override PrometheusAction CreateNewInstance()
		{
			return new Fs_FullscanComponent(Toolbox, InstrumentValues);
		}

		public override bool AcceptsInCompound(IAction orphan)
		{
			return false;
		}

		/// <summary>
		/// Only a non-component Fs_Fullscan can host a component.
		/// </summary>
		public override bool CanLinkTo(IAction parentCandidate)
		{
			if (parentCandidate == null)
			{
				return false;
			}

			if ((parentCandidate is Fs_Fullscan) && !(parentCandidate is Fs_FullscanComponent))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public override ICompoundMaster CompoundMaster
		{
			get
			{
				return base.CompoundMaster;
			}
			set
			{
				if (Parent != value)
				{
					if (GetType() == typeof(Fs_Fullscan))
					{
						base.Parent = (IAction)value;
					}
					else
					{
						// Relinks around the change so the subscriptions follow the new master.
						UnlinkCloneSource();
						base.CompoundMaster = value;
						LinkCloneSource();
					}
				}
			}
		}

		public override bool Accepts(INode orphan)
		{
			return false;
		}

		public override string PublicName
		{
			get
			{
				return "Full MS component";
			}
		}
	}
}
