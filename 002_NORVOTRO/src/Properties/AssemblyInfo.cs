// The tests reach the pick-list dialogs' view models, which are internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
