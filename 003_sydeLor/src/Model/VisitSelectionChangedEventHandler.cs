/*
 * Handler signature for visit selection changes, receiving the previous and new visits.
 */
namespace sydeLor.Model
{
    public delegate void VisitSelectionChangedEventHandler(object sender, VisitSelectionChangedEventArgs e);
}
