/*
 * Holds one answer to a prompt, identified by prompt ID and instance number, with internal and
 * external forms of its value plus a separate string list.
 */
using System.Collections.Generic;

namespace sydeLor.Model.Medications
{
   public class Response
   {
      public int PromptIEN { get; set; }
      public string PromptID { get; set; }
      public int Instance { get; set; }
      public string IValue { get; set; } // Internal
      public string EValue { get; set; } // External
      /// <summary>
      /// The list cannot be replaced, but callers can add to or clear it through this getter.
      /// </summary>
      public IList<string> TValue
      {
         get
         {
            return _tValue;
         }
      }

      /// <summary>
      /// Copies the scalar fields only; TValue is not copied, so this object keeps its own list
      /// contents.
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
