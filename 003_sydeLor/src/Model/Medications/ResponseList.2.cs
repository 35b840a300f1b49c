/*
 * Keeps Response objects in insertion order and finds one by prompt ID and instance, returning the
 * response itself or its internal or external value.
 */
using System.Collections.Generic;

namespace sydeLor.Model.Medications
{
   public class ResponseList
   {
      /// <summary>
      /// The field cannot be reassigned, but callers can change the list directly without going
      /// through Add.
      /// </summary>
      public readonly IList<Response> Items = new List<Response>();

      public void Add(Response response)
      {
         Items.Add(response);
      }

      public void Clear()
      {
         Items.Clear();
      }

      /// <summary>
      /// Returns an empty string when nothing matches; a match whose EValue is null still yields
      /// null.
      /// </summary>
      public string EValueFor(string prompt, int instance = 1)
      {
         string evalue = "";
         Response response = ResponseByName(prompt, instance);
         if (response != null) evalue = response.EValue;
         return evalue;
      }

      /// <summary>
      /// Scans in order and returns the first item matching both prompt and instance, so a
      /// duplicate added later is never found; null when none match.
      /// </summary>
      public Response ResponseByName(string prompt, int instance = 1)
      {
         Response response = null;

         foreach (Response item in Items)
         {
            if ((item.PromptID == prompt) && (item.Instance == instance))
            {
               response = item;
               break;
            }
         }
         return response;
      }

      /// <summary>
      /// Same empty-string fallback as EValueFor, applied to the internal value.
      /// </summary>
      public string IValueFor(string prompt, int instance = 1)
      {
         string ivalue = "";
         Response response = ResponseByName(prompt, instance);
         if (response != null) ivalue = response.IValue;
         return ivalue;
      }
   }
}
