using System;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using Infragistics.Controls.Menus;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Provider;


namespace Infragistics.AutomationPeers
{
	/// <summary>
	/// XamTreeAutomationPeer is an AutomationPeer type for the XamTree control.
	/// </summary>
	public class XamTreeAutomationPeer : ItemsControlAutomationPeer, ISelectionProvider
	{

		/// <summary>
		/// Creates a new instance of the XamTreeAutomationPeer class.
		/// </summary>
		/// <param name="owner">The owning XamTree control.</param>
		public XamTreeAutomationPeer(XamTree owner) : base(owner) { }

		/// <summary>
		/// Returns a List of AutomationPeer types for all nested items of the owning XamTree.
		/// </summary>
		protected override List<AutomationPeer> GetChildrenCore()
		{
			List<AutomationPeer> automationPeerList = new List<AutomationPeer>(this.OwningTree.Items.Count);
			AutomationPeer automationPeer;

			foreach (var item in this.OwningTree.Items)
			{
				// Items that are not UIElements (such as plain data objects) are skipped, so they
				// never appear in the automation tree.
				if (item is UIElement)
				{
					// An existing peer is reused before a new one is created, so repeated queries
					// return the same peer for an element.
					automationPeer = UIElementAutomationPeer.FromElement((UIElement)item);
					if (automationPeer == null)
					{
						automationPeer = UIElementAutomationPeer.CreatePeerForElement((UIElement)item);
					}

					// A null peer means the element exposes no automation peer, and it is left out
					// instead of adding a null entry.
					if (automationPeer != null)
						automationPeerList.Add(automationPeer);
				}
			}

			return automationPeerList;
		}

		/// <summary>
		/// Returns the object that supports the specified control pattern of the element that is associated with this AutomationPeer.
		/// </summary>
		/// <param name="patternInterface">The pattern interface.</param>
		public override object GetPattern(PatternInterface patternInterface)
		{
			if (patternInterface == PatternInterface.Selection)
				return this;

			return base.GetPattern(patternInterface);
		}

		/// <summary>
		/// Gets the control type for the element that is associated with the UI Automation peer.
		/// </summary>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Tree;
		}

		/// <summary>
		/// Gets the class name for a given XamTree.
		/// </summary>
		protected override string GetClassNameCore()
		{
			return Owner.GetType().Name;
		}

		/// <summary>
		/// Gets the name for the element that is associated with the UI Automation peer.
		/// </summary>
		protected override string GetNameCore()
		{
			string name = base.GetNameCore();
			if (string.IsNullOrEmpty(name))
			{
				// The name falls back in order: the base name, then the name of the labelling
				// element, then the control's Name identifier.
				AutomationPeer labelPeer = this.GetLabeledByCore();
				if (labelPeer != null)
				{
					name = labelPeer.GetName();
				}
				// An empty Name is also returned unchanged, so the result may be empty when no
				// source supplies a name.
				if (string.IsNullOrEmpty(name) && this.OwningTree.Name != null)
				{
					name = this.OwningTree.Name;
				}
			}

			return name;
		}

		/// <summary>
		/// Item automation peers are not created for the items of the XamTree.
		/// </summary>
		/// <param name="item">The item.</param>
		protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
		{
			// Returning null means the base ItemsControl peer creates no item-wrapper peers, so
			// children come only from GetChildrenCore.
			return null;
		}

		private XamTree OwningTree { get { return (XamTree)base.Owner; } }
		/// <summary>
		/// Gets the currently selected item(s) of the owning XamTree.
		/// </summary>
		public IRawElementProviderSimple[] GetSelection()
		{
			List<XamTreeItem> selectedItemList = this.OwningTree.GetSelectedXamTreeItems();
			List<IRawElementProviderSimple> providers = new List<IRawElementProviderSimple>(selectedItemList.Count);
			AutomationPeer automationPeer;

			foreach (XamTreeItem selectedItem in selectedItemList)
			{
				// A selected item that has no peer is left out, so the array can hold fewer
				// entries than there are selected items.
				automationPeer = UIElementAutomationPeer.FromElement(selectedItem) ?? UIElementAutomationPeer.CreatePeerForElement(selectedItem);
				if (automationPeer != null)
					providers.Add(ProviderFromPeer(automationPeer));
			}

			return providers.ToArray();
		}

		/// <summary>
		/// Gets whether the XamTree supports multiple item selection.
		/// </summary>
		public bool CanSelectMultiple
		{
			get
			{
				// Only Extended counts as multiple selection; every other selection type reports
				// false.
				if (this.OwningTree.SelectionType == ItemSelectionType.Extended)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Gets whether at least one item in the XamTree must always be selected.
		/// </summary>
		public bool IsSelectionRequired
		{
			// Always false: the tree may report having no selected item at all.
			get { return false; }
		}
	}
}
