/*
 * Wraps the server calls for note templates and template fields in static methods. Each method
 * sends its arguments under a fixed RPC name through RpcClient.CallString or CallList, then
 * returns the reply as a string, list, number, bool or TemplateAccess value. Several methods also
 * send the current user, patient and encounter taken from Context, so those must be set before the
 * methods are called. TemplateIDInfo combines two of the other calls: it walks the user's roots
 * and then each root's children. The class keeps one shared instance reachable through Get,
 * although it has no instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVOTRO.Templates;
using NORVOTRO.Util;
using MSC.VC.Common;
using CDACommon.VueCentric;
using CDACommon.Service.Message;

namespace NORVOTRO.Model.Repository
{
    public class TemplateRepo
    {
        #region Singleton
        //See: https://en.wikipedia.org/wiki/Singleton_pattern
        private static readonly TemplateRepo Instance;

        static TemplateRepo() { Instance = new TemplateRepo(); }

        private TemplateRepo() { }

        public static TemplateRepo Get() { return Instance; }
        #endregion

        //********************************************************
        #region  RPC methods
        /// <summary> function used by ORWUOBJ ExternalName method. </summary>
        /// <param name="ien">ien of the specified entry</param>
        /// <param name="fileNumber">file number or element within file number-the file of an item that text is to be derived </param>
        /// <returns>RPC result string</returns>
        public static string ExternalName(long ien, double fileNumber)
        {
            return RpcClient.CallString("ORWU EXTNAME", ien, fileNumber);
        }

        /// <summary> function used by ORWTPL GetBoilerplate method. </summary>
        public static List<string> GetTemplateBoilerplate(string id)
        {
            var rst = RpcClient.CallList("TIU TEMPLATE GETBOIL", id);
            // ToList copies the IList from CallList into a new List<string>, so callers get the
            // concrete list type and can change it freely.
            return rst.ToList();
        }

        /// <summary> function used by ORWTPL GetTemplateLink method. </summary>
        public static string GetLinkedTemplateData(string aLink)
        {
            return RpcClient.CallString("TIU TEMPLATE GETLINK", aLink);
        }

        /// <summary> function used by ORWTPL Access method. </summary>
        public static TemplateAccess GetTemplateAccess(string id)
        {
            // When the user handle is 0, the server is not called and TaAll is returned. Otherwise
            // the server decides, using the template id, user, patient and encounter location.
            if (Context.User.Handle == 0) return TemplateAccess.TaAll;

            var access = RpcClient.CallString("TIU TEMPLATE ACCESS LEVEL", id, Context.User.Handle, Context.Patient.Handle, Context.Encounter.Location);
            // The reply goes through ToIntDef(0) and is cast straight to TemplateAccess: 0 is
            // TaAll, 1 TaReadOnly, 2 TaNone and 3 TaEditor. A number outside 0 to 3 casts to a
            // value that has no named member.
            return (TemplateAccess)access.ToIntDef(0);
        }

        /// <summary> function used by ORWTPL GetTemplates method. </summary>
        public static List<string> GetTemplateChildren(string id)
        {
            var rst = RpcClient.CallList("TIU TEMPLATE GETITEMS", id);
            return rst.ToList();
        }

        /// <summary> function used by ORWTPL GetRoots method. </summary>
        public static List<string> GetTemplateRoots(int userIEN)
        {
            var rst = RpcClient.CallList("TIU TEMPLATE GETROOTS", userIEN);
            return rst.ToList();
        }

        /// <summary> function used by ORWTPL ApplyBoilerplate method. </summary>
        public static List<string> GetTemplateText(IEnumerable<string> boilerplate)
        {
            // The boilerplate lines are gathered in a WPList so they can be sent as one parameter
            // list through GetAsParamList.
            WPList list = new WPList();

            foreach (var text in boilerplate)
                list.Add(text);

            try
            {
                // The visit argument joins VisitStr and VisitID with ';'. For example, VisitStr
                // "A" and VisitID 5 give "A;5".
                var callResult = RpcClient.CallList("TIU TEMPLATE GETTEXT", Context.Patient.Handle.ToString(),
                    Context.Encounter.VisitStr + ";" + Context.Encounter.VisitID, list.GetAsParamList());

                var templateText = new List<string>();
                // The loop starts at index 1, so the first reply line is always dropped. A reply
                // of zero or one line gives an empty list.
                for (int i = 1; i < callResult.Count; i++)
                    templateText.Add(callResult[i]);

                return templateText;
            }
            catch (Exception ex)
            {
                // Any failure, including a server error, is reported through MessageService, and
                // the method then returns null. Callers must therefore handle null as well as an
                // empty list.
                MessageService.ErrorMessage(ex, "GetTemplateText");
            }

            return null;
        }

        /// <summary> function used by ORWTPL IDInfo method. </summary>
        public static string TemplateIDInfo(string id)
        {
            // The search goes root by root, then child by child, with one GetTemplateChildren call
            // per root. The first child whose record starts with id and '^', or whose first '^' piece
            // equals id, is returned. Roots themselves are never compared, and "" means no child
            // matched.
            var objects = GetTemplateRoots(Context.User.Handle);

            foreach (var obj in objects)
            {
                var objId = obj.Piece("^", 1);
                var objLst = GetTemplateChildren(objId);
                foreach (var childObj in objLst)
                {
                    var childId = childObj.Piece("^",1);
                    if (childObj.StartsWith(id + "^"))
                        return childObj;
                    else if (childId == id)
                        return childObj;
                }
            }

            return "";
        }

        /// <summary> function used by ORWTPL IsEditor method. </summary>
        public static bool IsUserTemplateEditor(string id, int userID)
        {
            // The && short-circuits: an id whose ToIntDef(0) value is 0 or less returns false
            // without a server call. Otherwise the user counts as an editor only when the first
            // '^' piece of the reply is "1".
            return id.ToIntDef(0) > 0 && RpcClient.CallString("TIU TEMPLATE ISEDITOR", id, userID).Piece("^", 1) == "1";
        }

        /// <summary> function used by ORWTPL XUnMarshalFields method. </summary>
        public static string UpdateTemplate(string id, TMultList fields)
        {
            // All fields go in one call as a TMultList, and the reply string comes back unparsed
            // for the caller to read.
            return RpcClient.CallString("TIU TEMPLATE CREATE/MODIFY", id, fields);
        }

        /// <summary> function used by ORWTPL XUnMarshalFields method. </summary>
        public static IList<string> UpdateChildren(string id, List<string> children)
        {
            return RpcClient.CallList("TIU TEMPLATE SET ITEMS", id, children);
        }
        /// <summary> function used by ORWTPL DeleteTemplates method. </summary>
        public static void DeleteTemplates(List<string> deleted)
        {
            // An empty list returns without calling the server. The delete reply is discarded, and
            // a null list throws NullReferenceException on Count.
            if (deleted.Count > 0)
                RpcClient.CallString("TIU TEMPLATE DELETE", deleted);
        }

        //for TemplateForm to display
        public static string CallRPCStr(string rpcName, int templateIEN)
        {
            // Calls whatever RPC the caller names, with the template IEN as its only argument.
            return RpcClient.CallString(rpcName, templateIEN);
        }

        public static string LoadTemplateDescription(string templateIEN)
        {
            return RpcClient.CallString("TIU TEMPLATE GET DESCRIPTION", templateIEN);
        }

        public static bool LockTemplateField(string id)
        {
            // The lock counts as obtained only when the reply is exactly "1". Any other reply
            // returns false.
            return RpcClient.CallString("TIU FIELD LOCK", id) == "1";
        }

        public static List<string> LoadTemplateField(string dlgField)
        {
            var result = RpcClient.CallList("TIU FIELD LOAD", dlgField);
            return result.ToList();
        }

        /// <summary>
        /// Differs from LoadTemplateField only in the RPC name it calls.
        /// </summary>
        public static List<string> LoadTemplateFieldByIEN(string dlgField)
        {
            var result = RpcClient.CallList("TIU FIELD LOAD BY IEN", dlgField);
            return result.ToList();
        }

        public static bool IsTemplateFieldNameUnique(string fldName, string ien)
        {
            // The ien is sent along with the name, and the result is true only when the reply is
            // exactly "1".
            return RpcClient.CallString("TIU FIELD NAME IS UNIQUE", fldName, ien) == "1";
        }

        public static void UnlockTemplateField(string id)
        {
            // The reply is discarded, so the caller cannot tell whether the unlock succeeded.
            RpcClient.CallString("TIU FIELD UNLOCK", id);
        }

        public static string UpdateTemplateField(string aid, TMultList fields)
        {
            return RpcClient.CallString("TIU FIELD SAVE", aid, fields);
        }

        /// <summary>
        /// Load a list of objects (component objects) available.
        /// </summary>
        public static List<string> GetObjectList()
        {
            var result = RpcClient.CallList("TIU GET LIST OF OBJECTS");
            return result.ToList();
        }

        /// <summary>
        /// Determines the display group by its name.
        /// </summary>
        public static int DisplayGroupByName(string consults)
        {
            // The reply is converted with ToIntDef and a default argument of 0, whereas
            // IsRemDlgAllowed passes -1.
            return RpcClient.CallString("ORWDX DGNM", consults).ToIntDef(0);
        }
        public static List<string> GetAllowedPersonalObjects()
        {
            var recs = RpcClient.CallList("TIU TEMPLATE PERSONAL OBJECTS");
            return recs.ToList();
        }

        public static int IsRemDlgAllowed(string reminderDialogIEN)
        {
            // Passes -1 as the ToIntDef default, where DisplayGroupByName passes 0.
            return RpcClient.CallString("TIU REM DLG OK AS TEMPLATE", reminderDialogIEN).ToIntDef(-1);
        }

        // Returns details for a COM object with the given IEN. This includes the object type and access details.
        public static string GetCOMObjectDetails(int ien)
        {
            return RpcClient.CallString("ORWCOM DETAILS", ien);
        }
        #endregion
    }
}
