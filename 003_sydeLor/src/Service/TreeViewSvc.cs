/*
 * Returns a new collection on each call containing one root Node whose Text is the
 * Keys.CcdaXmlNodes.ClinicalDocument value.
 */
using System.Collections.ObjectModel;

namespace sydeLor.Service
{
    class TreeViewSvc
    {
        public ObservableCollection<Node> LoadNationalFile()
        {
            var nodes  = new ObservableCollection<Node>();
            
            var root = new Node() { Text = Keys.CcdaXmlNodes.ClinicalDocument };
            nodes.Add(root);
            return nodes;
        }

    }
}
