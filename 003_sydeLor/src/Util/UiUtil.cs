/*
 * Copies the selection state of one list of matchable items onto other lists. The non-generic
 * overload casts every list to IMatchable and calls the generic one. The generic one marks each
 * target item selected when any selected source item matches it, and deselects it otherwise. A
 * per-thread flag makes a nested call do nothing while a mirror is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using sydeLor.Model;

namespace sydeLor.Util
{
    public static class UiUtil
    {
        /// <summary>
        /// One flag per thread, so a call on another thread is never blocked by this one.
        /// </summary>
        [ThreadStatic]
        private static bool _processing;

        /// <summary>
        /// Toggles matching selections in target lists based on a source list
        /// </summary>
        public static void MirrorSelections(IEnumerable source, params IEnumerable[] targets)
        {
            // Cast is lazy, so an element that is not IMatchable throws only when the generic
            // overload enumerates it.
            MirrorSelections(source.Cast<IMatchable>(), targets.Select(x => x.Cast<IMatchable>()).ToArray());
        }

        /// <summary>
        /// Toggles matching selections in target lists based on a source list
        /// </summary>
        public static void MirrorSelections(IEnumerable<IMatchable> source, params IEnumerable<IMatchable>[] targets)
        {
            // A selection change made below can call back into this method on the same thread, and
            // that inner call returns at once.
            if (_processing) return; // guard against wild recursion

            try
            {
                _processing = true;                               // Prevent wild recursion

                // Where is deferred, so this filter runs again for every target item. Source items
                // are never changed here, because a target that shares any item with the source is
                // skipped.
                var selectedSource = source.Where(x => x.IsSelected);                  // NKA Rx's can cause all to be selected. Ignore if selected
                foreach (var target in targets)
                {
                    // Skip this target list if it is the same as the source list.
                    if (target.Any(x => source.Contains(x)))
                    {
                        // A single shared item, found with default equality, is enough to skip the
                        // whole target.
                        continue;
                    }

                    // Example: source A is selected and A.IsMatch(B) is true, so target item B
                    // becomes selected and target item C is cleared.
                    foreach (var item in target)
                    {
                        // Toggle selection based on contents of source list
                        if (selectedSource.Any(x => x.IsMatch(item)))
                            item.IsSelected = true;
                        else
                        {
                            item.IsSelected = false;
                        }
                    }    
                }

            }
            finally
            {
                _processing = false;
            }
        }

    }

}
