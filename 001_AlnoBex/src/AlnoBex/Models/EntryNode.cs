/*
 * Tree node that groups the entry descriptors of one loc file under a path of names. Each node
 * owns its child nodes and its entries. Once both collections are empty, the node removes itself
 * from its parent, so empty branches fold away upward. Setting IsExpanded to true also expands the
 * parent, and Expand cascades down through all descendants. FinishInit creates the sorted child
 * view, the collection handlers and the commands. The constructor calls it unless finishInit is
 * false, in which case the caller must call it before the node is used. Dragging over a node shows
 * a move effect, and Drop does nothing.
 */
using AsoboMisc;
using AsoboMisc.DragDrop;
using AsoboMisc.WpfForms;
using AlnoBex.Exports;
using AlnoBex.Models;
using AlnoBex.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AlnoBex.Models
{
    public class EntryNode : NodeBase, IEntryNodeParent, IDropTarget
    {
        public override bool IsExpanded
        {
            get { return base.IsExpanded; }
            set
            {
                if (value)
                {
                    // Expanding a node also expands its parent, so a node made visible is never
                    // hidden inside a collapsed ancestor.
                    Parent.IsExpanded = true;
                }
                base.IsExpanded = value;
            }
        }

        public override void Expand(bool expanded)
        {
            base.Expand(expanded);
            // Each child runs this same override, so the whole subtree is expanded or collapsed.
            ChildNodes.ForEach(node => node.Expand(expanded));
        }

        /// <summary>
        /// Pre-order walk that yields this node first, then each child's subtree in ChildNodes
        /// order. For a node A with children B and C, where B has child D, the order is A, B, D, C.
        /// </summary>
        public override IEnumerable<EntryNode> RecursChildNodes()
        {
            yield return this;
            foreach (var node in ChildNodes.SelectMany(childNode => childNode.RecursChildNodes()))
            {
                yield return node;
            }
        }

        public int Level { get; private set; }

        public void RemoveEntry(EntryDescriptor entry)
        {
            Entries.Remove(entry);
            // Removing the last entry from a node with no children detaches the node from its
            // parent. The parent may then detach itself in turn.
            if (Entries.Count == 0 && ChildNodes.Count == 0)
            {
                Parent.RemoveChildNode(this);
            }
        }
        public IEntryNodeParent Parent { get; private set; }


        public ObservableCollection<EntryNode> ChildNodes { get; private set; }

        public ICollectionView ChildNodesView { get; private set; }

        public ObservableCollection<EntryDescriptor> Entries { get; set; }

        public PackageViewModel Package => LocFile?.Package;

        public LocFileViewModel LocFile { get; private set; }

        public void RemoveChildNode(EntryNode node)
        {
            ChildNodes.Remove(node);
            // Same rule as RemoveEntry, so removing a child can cascade empty ancestors out of the
            // tree.
            if(Entries.Count == 0 && ChildNodes.Count == 0)
            {
                Parent.RemoveChildNode(this);
            }
        }

        public Project Project => Package.Project;

        public IEnumerable<string> Path
        {
            // Built from the parent's path plus this name. A node "Menu" under a parent whose path
            // is ["UI"] gives ["UI", "Menu"].
            get { return Parent.Path.Append(Name); }
        }

        public bool IsLeafNode { get; private set; }

        #region ctor
        public EntryNode(string name, int level, IEntryNodeParent parent, LocFileViewModel locFile, bool isLeafNode, bool finishInit = true)
        {
            Name = name;
            Level = level;
            Parent = parent;
            LocFile = locFile;
            IsLeafNode = isLeafNode;
            ChildNodes = new ObservableCollection<EntryNode>();
            Entries = new ObservableCollection<EntryDescriptor>();

            if (finishInit)
            {
                FinishInit();
            }
        }
        #endregion

        public void FinishInit()
        {
            // ChildNodesView stays null until FinishInit runs.
            ChildNodesView = CollectionViewSource.GetDefaultView(ChildNodes);
            // Sorts children by Name in the view only. ChildNodes itself keeps its insertion
            // order.
            ChildNodesView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            ChildNodes.CollectionChanged += Children_CollectionChanged;
            // One handler serves both collections, because both decide whether the node is empty.
            Entries.CollectionChanged += Children_CollectionChanged;

            if (!IsLeafNode)
            {
                // Expand and Collapse are added only to non-leaf nodes.
                this.CommandBindings.Add(new AppCommandBinding("Expand", (s, e) => Expand(true), p => !IsLeafNode));
                this.CommandBindings.Add(new AppCommandBinding("Collapse", (s, e) => Expand(false), p => !IsLeafNode));
            }

            var exportCommand = new AppCommandBinding("Export");

            // Export is a parent command, and its only child is the Excel export.
            exportCommand.Children.Add(new AppCommandBinding("ExportToExcel", (s, e) => ExportToExcel()));

            this.CommandBindings.Add(exportCommand);
        }

        private void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // After any change to either collection, a node left with no children and no entries
            // removes itself from its parent's ChildNodes.
            if (!ChildNodes.Any() && !Entries.Any())
            {
                Parent.ChildNodes.Remove(this);
            }
            RaisePropertyChanged("IsLeafNode");
        }
        public void ExportToExcel()
        {
            var exporter = new ExcelExporter(Project);
            // Exports the entries of this node and all its descendants, gathered in the order of
            // the RecursChildNodes walk.
            exporter.Export(RecursChildEntries());
        }

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // When the data cannot be accepted, Effects and the adorner are left unchanged.
            bool canAcceptData = DefaultDropHandler.CanAcceptData(dropInfo);
            if (canAcceptData)
            {
                dropInfo.Effects = DragDropEffects.Move;
                // A drop on the centre of the item highlights it. A drop near its edges shows an
                // insertion line.
                if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                }
                else
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                }
            }
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
        }
    }
}
