/*
 * One entry of a document's table of contents: a section title.
 */
namespace sydeLor.ViewModel
{
    public class CdaTocVm
    {
        public string Title { get; set; }
    }
}
