using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AlnoBex.Models
{
    /// <summary>
    /// What holds entry nodes in the key tree: a loc file or an entry node.
    /// </summary>
    public interface IEntryNodeParent
    {
        /// <summary>
        /// Names from the package down to this parent.
        /// </summary>
        IEnumerable<string> Path { get; }

        ObservableCollection<EntryNode> ChildNodes { get; }

        bool IsExpanded { get; set; }

        void RemoveChildNode(EntryNode node);
    }
}
