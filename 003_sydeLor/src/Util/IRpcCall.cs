/*
 * The older allergy and SNOMED reads of Service.RpcCall.
 */
using System.Collections.Generic;
using CIA_CSS;
using sydeLor.ViewModel.Allergies;

namespace sydeLor.Util
{
    public interface IRpcCall
    {
        List<RPMSAdverseViewModel> GetRpmsAdverseData();

        List<string> SNOMEDByConceptID(CSS_Session session, string snomedConceptID);
    }
}
