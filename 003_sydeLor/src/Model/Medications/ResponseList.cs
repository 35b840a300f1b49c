/*
 * Keeps an ordered list of Response objects and looks them up by prompt ID and instance number,
 * returning the external or internal value of the match.
 */
using System.Collections.Generic;

namespace sydeLor.Model.Medications
{
    public class ResponseList
    {
        public void Add(Response response)
        {
            Items.Add(response);
        }

        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// Returns an empty string when no Response matches; a matching Response whose EValue is
        /// null still yields null.
        /// </summary>
        public string EValueFor(string prompt, int instance = 1)
        {
            string value = "";
            Response responseObj = ResponseByName( prompt, instance );
            if (responseObj != null)
            {
                value = responseObj.EValue;
            }

            return value;
        }

        public string IValueFor(string prompt, int instance = 1)
        {
            string value = "";
            Response responseObj = ResponseByName( prompt, instance );
            if (responseObj != null)
            {
                value = responseObj.IValue;
            }

            return value;
        }

        /// <summary>
        /// Linear scan that returns the first Response whose PromptID and Instance both equal the
        /// arguments, so with duplicates the earliest added wins; null when nothing matches.
        /// </summary>
        public Response ResponseByName(string prompt, int instance = 1)
        {
            Response responseObj = null;
            foreach (Response dataModel in Items)
            {
                if (dataModel.PromptID == prompt && dataModel.Instance == instance)
                {
                    responseObj = dataModel;
                    break;
                }
            }

            return responseObj;
        }

        public readonly IList<Response> Items = new List<Response>();
    }
}
