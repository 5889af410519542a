/*
 * Base view model for tree nodes. It provides change-notifying IsExpanded, IsSelected and Name,
 * plus a list of commands. Its entry enumeration for a subtree is built on the abstract
 * RecursChildNodes walk that subclasses supply.
 */
using AsoboMisc;
using AsoboMisc.WpfForms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace AlnoBex.Models
{
    public abstract class NodeBase : ViewModel
    {
        private bool _IsExpanded = false;
        private bool _IsSelected = false;
        private string _Name;

        /// <summary>
        /// Subclasses return this node and all its descendants. RecursChildEntries depends on this
        /// walk.
        /// </summary>
        public abstract IEnumerable<EntryNode> RecursChildNodes();

        public virtual bool IsExpanded
        {
            get { return _IsExpanded; }
            set { SetProperty(ref _IsExpanded, value); }
        }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }

        /// <summary>
        /// Virtual, so subclasses can cascade the call down to their children.
        /// </summary>
        public virtual void Expand(bool expanded)
        {
            IsExpanded = expanded;
        }

        public ObservableCollection<AppCommandBinding> CommandBindings { get; } = new ObservableCollection<AppCommandBinding>();

        public NodeBase() { }

        public string Name
        {
            get { return _Name; }
            // Only subclasses can set the name.
            protected set { SetProperty(ref _Name, value); }
        }

        public IEnumerable<EntryDescriptor> RecursChildEntries()
        {
            // Concatenates the Entries of every node from the walk, in walk order.
            return RecursChildNodes().SelectMany(childNode=> childNode.Entries);
        }
           
    }
}
