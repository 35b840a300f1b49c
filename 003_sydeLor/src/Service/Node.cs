/*
 * A node of the document tree that TreeViewSvc builds: its text.
 */
namespace sydeLor.Service
{
    public class Node
    {
        public string Text { get; set; }
    }
}
