using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Infragistics.Controls.Menus
{
	/// <summary>
	/// Indexed view over the child items of either a tree item or, when the owner is null, the tree
	/// itself. Entries are resolved to XamTreeItem containers on demand.
	/// </summary>
	public class XamTreeItemsCollection : IEnumerable<XamTreeItem>
	{
        #region Members

		private XamTree _tree;
		private XamTreeItem _owner;

        #endregion //Members	
    
		#region Constructor

		public XamTreeItemsCollection( XamTree tree, XamTreeItem owner )
		{
			_tree = tree;
			_owner = owner;
		}

		#endregion // Constructor

		#region Tree

		internal XamTree Tree
		{
			get { return _tree; }
			set { _tree = value; }
		}


		#endregion // Tree

		#region Default [] Operator

		/// <summary>
		/// Returns the XamTreeItem at the given index.
		/// </summary>
		/// <param name="index">The index of the item.</param>
		/// <returns>The item, a temporary item if it has no container yet, or null if the index is out of range.</returns>
		public XamTreeItem this[ int index ]
		{
			get
			{
				ItemsControl owningControl = _owner as ItemsControl;
				if ( owningControl == null )
					owningControl = _tree;

				if ( index < 0 || index >= owningControl.Items.Count )
					return null;

				object item = owningControl.Items[index];

				// An item declared in XAML has no tree until its parent is expanded.
				if ( _tree == null )
					return item as XamTreeItem;

				// Attempt to get it via the resolve method
				//
				XamTreeItem temp = _tree.ResolveItem( item );

				// If the resolve failed, attempt to obtain it from the panel container
				//
				if ( temp == null )
				{
					// Resolving failed, so the realized panel child at the same index is tried
					// next. This assumes the panel children line up with the Items order.
					Panel panel = _tree.ResolveItemItemsPanel(_owner);

					if ( panel != null && panel.Children.Count > index )
					{
						temp = panel.Children[index] as XamTreeItem;
						if ( temp != null )
							return temp;
					}

					// If the item is already a tree item use it
					//
					temp = item as XamTreeItem;

					// When the data item is not itself a XamTreeItem, a container is made from the
					// owner's template, or from the tree's template at top level. A plain
					// XamTreeItem is the last resort.
					if (temp == null)
                    {
                        if (_owner != null)
                        {
                            if (_owner.DefaultItemsContainer != null) 
                                temp = _owner.DefaultItemsContainer.LoadContent() as XamTreeItem;
                        }
                        else if (_tree.DefaultItemsContainer != null)
                            temp = _tree.DefaultItemsContainer.LoadContent() as XamTreeItem;
                    }

                    if (temp == null)
                        temp = new XamTreeItem();

					// The returned container is flagged as temporary and prepared for the item,
					// but it is not attached to the panel.
					temp.IsTempItem = true;

					// Finally ensure that the temp item is prepared for the given item and its owner
					//
                    
					if (_owner != null)
                        _owner.CallPrepareContainerForItemOverride(temp, item);
					else
                        _tree.CallPrepareContainerForItemOverride(temp, item);
				}

				return temp;
			}
		}

		#endregion // Default [] Operator 

        #region IEnumerable<XamTreeItem> Members

		public IEnumerator<XamTreeItem> GetEnumerator()
		{
			return new Enumerator( this, _tree, _owner );
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}


        #endregion
					
		#region Enumerator

		/// <summary>
		/// Each Current read goes back through the indexer. With unrealized items, every access can
		/// create a fresh temporary container.
		/// </summary>
		struct Enumerator : IEnumerator<XamTreeItem>
		{
			int _index;
			XamTreeItemsCollection _list;
			XamTree _tree;
			XamTreeItem _owner;

			public Enumerator( XamTreeItemsCollection list, XamTree tree, XamTreeItem owner )
			{
				_index = -1;
				_list = list;
				_tree = tree;
				_owner = owner;
			}

			#region IEnumerator<XamTreeItem> Members

			XamTreeItem IEnumerator<XamTreeItem>.Current
			{
				get { return _list[_index]; }
			}

			public object Current
			{
				get { return _list[_index]; }
			}

			public bool MoveNext()
			{
				_index++;

				// The count is read again on every step, so the enumeration follows any changes
				// made to Items while it is running.
				if ( _owner == null )
					return _index < _tree.Items.Count;

				return ( _index < _owner.Items.Count );
			}

			public void Reset()
			{
				_index = -1;
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
			}

			#endregion
		}
		#endregion // Enumerator
	}
}
