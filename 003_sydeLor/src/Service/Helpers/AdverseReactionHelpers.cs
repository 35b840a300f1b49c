/*
 * Turns raw reaction strings into RPMSAdverseViewModel entries. Each string is split into lines,
 * and every line that contains a colon adds one new, empty view model per colon-separated segment;
 * no parsed text is copied into the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using sydeLor.ViewModel.Allergies;

namespace sydeLor.Service.Helpers
{
    public static class AdverseReactionHelpers
    {
        public static IList<RPMSAdverseViewModel> GetRpmsAdverseReactionInfoForViewModel(IList<string> data)
        {
            IList<RPMSAdverseViewModel> reactions = new List<RPMSAdverseViewModel>();
            foreach (string line in data)
            {
                string[] splitTextLines = line.Split('\n');
                try
                {
                    foreach (string splitText in splitTextLines)
                    {
                        if (!splitText.Contains(":"))
                            continue;
                        // For example "Severity: Mild" yields two segments and so two entries.
                        string[] colon = splitText.Split(':');
                        foreach (string s in colon)
                        {
                            reactions.Add(new RPMSAdverseViewModel());
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure skips the rest of that string's lines and goes on with the next
                    // string.
                    MessageBox.Show(e.InnerException.ToString());
                }
            }

            return reactions;
        }
    }
}
