/*
 * Carries one answer to a prompt, identified by prompt ID, prompt IEN and instance number, with
 * internal and external values plus a list of text lines.
 */
using System.Collections.Generic;

namespace sydeLor.Model.Medications
{
    public class Response
    {
        public string EValue { get; set; }
        public int Instance { get; set; }
        public string IValue { get; set; }
        public string PromptID { get; set; }
        public int PromptIEN { get; set; }

        public IList<string> TValue
        {
            get { return _tValue; }
        }

        /// <summary>
        /// Copies the scalar fields only; TValue is not copied, so this instance keeps its own
        /// lines.
        /// </summary>
        public void Assign(Response response)
        {
            PromptIEN = response.PromptIEN;
            PromptID = response.PromptID;
            Instance = response.Instance;
            IValue = response.IValue;
            EValue = response.EValue;
        }

        private readonly IList<string> _tValue = new List<string>();
    }
}
