/*
 * Fetches a patient's clinical documents, as XML or PDF, through a fetch service found on the
 * session. It classifies each document and builds grid records for the caller. GetPatientCdaDocs
 * drives the flow: it lists the patient's images and drops internal entries, then fetches each
 * stream. GetStyleSheetType gives each XML document its type, XmlSvc helpers fill in the grid
 * fields, and GetTableOfContents adds section titles for CCDA documents. Failures for single
 * documents are collected and shown in one dialog after the loop. The content of the first CCDA
 * document is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using sydeLor.Model;
using sydeLor.Util;
using sydeLor.ViewModel;
using MSC.VC.Common;

namespace sydeLor.Service
{
    public class XmlSvcExt
    {
        #region Private Member Variables
        /// <summary>
        /// Scratch slot for the record built in the current pass of the GetPatientCdaDocs loop; it
        /// is overwritten for each document and read right after it is built.
        /// </summary>
        private CdaDocumentRecord _cdaDocumentRecord;
        #endregion


        #region Private Properties
        /// <summary>
        /// Gets the ICSS_Patient.
        /// </summary>
        /// <value>
        /// The ICSS_Patient.
        /// </value>
        private CSS_Patient.ICSS_Patient Patient
        {
            get
            {
                // Calls VCInit on every access, with no caching, so each use of Patient.Handle or
                // Patient.Name asks for the patient again.
                return VCInit.VCPatient();
            }
        }

        /// <summary>
        /// Gets the ICSS_Session.
        /// </summary>
        /// <value>
        /// The ICSS_Session.
        /// </value>
        private CIA_CSS.ICSS_Session Session
        {
            get
            {
                // Calls VCInit on every access, the same way Patient does.
                return VCInit.VCSession();
            }
        }

        #endregion


        #region Fetch Services Methods
        /// <summary>
        /// Gets the cda document.
        /// </summary>
        /// <param name="imageIen">The image ien.</param>
        /// <returns></returns>
        public string GetCdaDocument(string imageIen)
        {
            // The lookup result is cast with "as", so a missing service and a service of another
            // type both give null and end the call with a warning and "".
            ISI_Fetch_Service.ISI_Fetch fetchService = Session.FindServiceByProgID(Keys.FetchService.FetchServiceProgId) as ISI_Fetch_Service.ISI_Fetch;
            if (fetchService == null)
            {
                Utility.ShowWarning("VI Fetch Service Unavailable", "CIR Tool Warning");
                return "";
            }
            object xmlReturnInfo = null;
            object fetchResult = fetchService.GetImageStream(Patient.Handle.ToString(), imageIen, Keys.FetchService.Xml, ref xmlReturnInfo); 
            // The return info starts with "0" on failure. Then the error is shown and an empty
            // string is returned.
            if (xmlReturnInfo.ToString().Substring(0, 1) == "0")
            {
                string errorMsg = "Error retrieving CCDA image (" + VCInit.VCSession().HostDateTime + ") for Patient (" + Patient.Name + ").  Please contact your administrator.";
                Utility.ShowError(errorMsg, "CIR Error Messages");
                return "";
            }
            // The stream object is cast to byte[] and decoded as UTF-8; trimming removes
            // whitespace around the document text before it is returned.
            string resultStr = Encoding.UTF8.GetString((byte[])fetchResult);
            resultStr = resultStr.Trim();
            return resultStr;
        }

        /// <summary>
        /// Gets the patient cda docs.
        /// </summary>
        /// <param name="cirData">The cir data.</param>
        /// <returns></returns>
        public string GetPatientCdaDocs(ref List<CdaDocumentRecord> cirData)
        {
            // Stays empty until the first CCDA document is found; it becomes the method's return
            // value.
            string xmlDoc = "";

            ISI_Fetch_Service.ISI_Fetch fetchService = VCInit.VCSession().FindServiceByProgID(Keys.FetchService.FetchServiceProgId) as ISI_Fetch_Service.ISI_Fetch;
            if (fetchService == null)
            {
                Utility.ShowWarning("VI Fetch Service Unavailable", "CIR Tool Warning");
                return "";
            }
            object patientInfo = null;
            fetchService.GetPatientInfo("1", ref patientInfo);
            // Only the status that this second call, made with the patient handle, leaves in
            // patientInfo is checked below.
            fetchService.GetPatientInfo(Patient.Handle.ToString(CultureInfo.InvariantCulture), ref patientInfo);
            if (patientInfo.ToString().Substring(0, 1) == "0")
            {
                // The first two characters of the status are cut off, so a status such as "0^Not
                // found" is shown as "Not found".
                Utility.ShowError("Error getting Patient Info: " + patientInfo.ToString().Substring(2, patientInfo.ToString().Length - 2), "CIR Tool Error");
                return "";
            }
            object imgList;
            object imageInfo = null;
            object imageStreamInfo = null;
            // The list comes back as a plain object, and its status is written into imageInfo,
            // which is checked only after filtering.
            var tmpImgList = fetchService.GetPatientImageList(Patient.Handle.ToString(), Keys.FetchService.TypeIndex, ref imageInfo);
            #region set up linq expressions to to filter the List
            var imageItems = tmpImgList as IEnumerable;
            // A result that is null or not enumerable counts as "no images" and ends the call
            // before any status check.
            if (imageItems == null)
            {
                Utility.ShowInfo("There are no images to display for patient (" + Patient.Name + ") for the CIR tool.", "CIR Tool");
                return "";
            }
            List<string> filteredImageItems = new List<string>();
            // Each non-null entry is turned into a string, and entries containing the internal
            // CCDA marker are dropped; the second loop then sees only these strings.
            foreach (var imgItem in (IEnumerable)tmpImgList)
            {
                imgList = imgItem;
                if (imgList != null)
                {
                    if (!imgList.ToString().Contains(Keys.FetchService.FilterInternalCcdaType))
                        filteredImageItems.Add(imgList.ToString());
                }
            }
            tmpImgList = filteredImageItems;
            #endregion
            // The status is checked only after filtering, so a status starting with "0" ends the
            // call even when entries were returned.
            if (imageInfo.ToString().Substring(0, 1) == "0")
            {
                Utility.ShowInfo("There are no images to display for patient (" + Patient.Name + ") for the CIR tool.", "CIR Tool");
                return "";
            }
            bool errorFound = false;
            string errorMsgs = "";
            foreach (var imgItem in (IEnumerable)tmpImgList)
            {
                imgList = imgItem;
                if (imgList != null)
                {
                    // Entries are caret-delimited. Fields 0 and 4 are "key=value" pairs, and only
                    // the part after "=" is used; for example, a field "x=123" gives "123". An
                    // entry with fewer than seven fields throws here, and nothing in this loop
                    // catches it.
                    string[] tmp = imgList.ToString().Split('^');
                    var imgIen = tmp[0].Split('=');
                    var imagedt = tmp[4].Split('=');

                    // Only field 6 decides the format: containing "." plus the PDF key means PDF,
                    // and every other entry is fetched as XML.
                    var pdfOrXml = tmp[6].Contains("."+Keys.FetchService.Pdf) ? Keys.FetchService.Pdf : Keys.FetchService.Xml;

                    // Get document xml or pdf
                    var fetchResult = fetchService.GetImageStream(Patient.Handle.ToString(), imgIen[1], pdfOrXml, ref imageStreamInfo);
                    // A failed fetch is appended to the message list and skipped with continue, so
                    // the remaining documents are still processed.
                    if (imageStreamInfo.ToString().Substring(0, 1) == "0")
                    {
                        errorMsgs += "Error retrieving CCDA image (" + imagedt[1] + ") for Patient (" + Patient.Name + ").\r\n";
                        errorFound = true;
                        continue;
                    }
                    var xmlContentStr = Encoding.UTF8.GetString((byte[])fetchResult).Trim();

				string docType; 
					
					try
				{ 				
                    // PDF documents skip XML parsing. For XML, GetStyleSheetType parses the
                    // content outside its own try, so malformed XML throws here; the catch records
                    // it and skips the document.
                    docType = (pdfOrXml == Keys.FetchService.Pdf) ? pdfOrXml : GetStyleSheetType(xmlContentStr);
                }
                catch (Exception ex)
                {
                    errorMsgs = errorMsgs + "Unable to determine the Style Sheet Type for CCDA image (" + imagedt[1] + ") for Patient (" + Patient.Name + ").\n  " + ex.Message + "\r\n";
                    errorFound = true;
                    continue;
                }


                // An empty docType means the type is unknown; no header is added, none of the
                // class branches below match, and the record is still added with an empty Class.
                if (docType.Length > 0)
            {
                // The header is inserted only when the content lacks the stylesheet marker, so a
                // document that already references one is left as it is.
                if (!xmlContentStr.Contains(Keys.FetchService.XmlStyleSheet))
                    XmlSvc.InsertStyleSheetHeader(ref xmlContentStr, docType);
            }
                    string source = "";
                    string responsibleParty = "";
                    // Only the CCR and CCD helpers can change this default.
                    string providerType = "Clinician";
                    string encounterDate = "";
        
            // The encounter date is read only from XML content; PDF records keep an empty
            // encounter date.
            if (pdfOrXml == Keys.FetchService.Xml)
                        encounterDate = XmlSvc.GetEffectiveTime(xmlContentStr);
                    if (docType == Keys.FetchService.CCDA)
                    {
                        XmlSvc.GetCcdaGridElements(xmlContentStr, ref source, out responsibleParty);
                        // Only the first CCDA document is kept as the return value; later ones
                        // still get records.
                        if (xmlDoc.Length == 0)
                            xmlDoc = xmlContentStr;
                    }
                if (docType == Keys.FetchService.CCR)
                        XmlSvc.GetGridElementsForCcr(xmlContentStr, ref source, out responsibleParty, ref providerType);
                    if (docType == Keys.FetchService.CCD)
                        XmlSvc.GetGridElementsForCcd(xmlContentStr, ref source, out responsibleParty, ref providerType);
                    if (docType == Keys.FetchService.Pdf)
                    {
                        source = Keys.FetchService.PDFSource;
                        responsibleParty = Keys.FetchService.PDFResponsibleParty;
                    }
                    // Fallback for when the type-specific helpers left the responsible party
                    // empty, including documents of unknown type.
                    if (responsibleParty.Length == 0)
                    {
                        if (pdfOrXml == Keys.FetchService.Xml)
                    responsibleParty = XmlSvc.GetAssignedAuthorResponsibleParty(xmlContentStr);
                        else if( pdfOrXml == Keys.FetchService.Pdf)
                            responsibleParty = Keys.FetchService.PDFResponsibleParty;
                    }
                    // For XML, an empty source takes the responsible party value found above.
                    if (source.Length == 0)
                    {
                        if (pdfOrXml == Keys.FetchService.Xml)
                        source = responsibleParty;
                        else if (pdfOrXml == Keys.FetchService.Pdf)
                        responsibleParty = Keys.FetchService.PDFSource;
                    }
                    // IEN is the image IEN with "N" in front. Created is parsed from the list's
                    // date field using the invariant culture, and a bad date throws out of the whole
                    // method.
                    _cdaDocumentRecord = new CdaDocumentRecord
                                             {
                                                 IEN = "N" + imgIen[1],
                                                Class = docType,
                                                 ImageIen = imgIen[1],
                                                 EncounterDate = encounterDate,
                                                 ResponsibleParty = responsibleParty,
                                                 ProviderType = providerType,
                                                 Created = Convert.ToDateTime(imagedt[1], CultureInfo.InvariantCulture),
                                                 Source = source,
                                                 Select = false,
                                             };
                    // The table of contents is built from the content after the header insertion,
                    // and only for CCDA records.
                    if (_cdaDocumentRecord.Class == Keys.FetchService.CCDA)
                        _cdaDocumentRecord.TableOfContents = GetTableOfContents(xmlContentStr);
                    // cirData is only appended to, so records already in the list when the method
                    // is called stay in it.
                    cirData.Add(_cdaDocumentRecord);
                }
            }// end for loop
            #region if errorFound
            // All per-document failures are reported together in one dialog after the loop.
            if (errorFound)
                Utility.ShowError(errorMsgs + "\r\nPlease contact your administrator.", "Error Messages");
            #endregion
            // The count includes records the caller had in the list before the call, so these also
            // suppress the "no images" message.
            if (cirData.Count == 0)
            {
                Utility.ShowInfo("There are no images to display for patient (" + Patient.Name + ") for the CIR tool.", "CIR Tool");
                return "";
            }
            // Returns "" when records were added but none was CCDA.
            return xmlDoc;
        }
        #endregion

        /// <summary>
        /// Strips the HTML.
        /// </summary>
        /// <param name="inputString">The input string.</param>
        /// <returns></returns>
        private string StripHTML(string inputString)
        {
            var rmSpan = Regex.Replace(inputString, "<span *>", string.Empty);
            return Regex.Replace(rmSpan, "<div*?>", string.Empty);
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="toSerialize">To serialize.</param>
        /// <returns></returns>
        public string SerializeObject<T>(T toSerialize)
        {
            // Uses the runtime type rather than T, so an object passed as object, as
            // ObjectToByteArray does, serializes as its actual class; a null argument throws at
            // GetType.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());
            var textWriter = new StringWriter();
            xmlSerializer.Serialize(textWriter, toSerialize);
            return textWriter.ToString();
        }

        /// <summary>
        /// Objects to byte array.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        private byte[] ObjectToByteArray(object obj)
        {
            if (obj == null)
                return null;
            // Null returns null before serialization; otherwise the XML text is encoded as UTF-8
            // bytes.
            return Encoding.UTF8.GetBytes(SerializeObject(obj));
        }

        /// <summary>
        /// Bytes the array to string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        private string ByteArrayToString(byte[] input)
        {
            var encoding = new System.Text.UTF8Encoding();
            // Decodes UTF-8, the reverse of the encoding in ObjectToByteArray.
            return encoding.GetString(input);
        }

        /// <summary>
        /// Gets the table of contents.
        /// </summary>
        /// <param name="xmlContent">Content of the XML.</param>
        /// <returns></returns>
        public List<CdaTocVm> GetTableOfContents(string xmlContent)
        {
            var toc = new List<CdaTocVm>();
            var xmlDoc = new XmlDocument();
            // Parsing happens before the try, so malformed XML throws to the caller and only the
            // tree walk is guarded.
            xmlDoc.LoadXml(xmlContent);
            try
            {
                // Walks the exact path
                // ClinicalDocument/component/structuredBody/component/section/title through direct
                // children only, comparing qualified names. Each title found at that depth becomes
                // one entry, in document order, and titles of deeper nested sections are not
                // listed.
                foreach (XmlNode body in xmlDoc.ChildNodes)
                {
                    if (body.Name != Keys.CcdaXmlNodes.ClinicalDocument)
                        continue;
                    foreach (XmlNode component in body.ChildNodes)
                    {
                        if (component.Name != Keys.CcdaXmlNodes.component)
                            continue;
                        foreach (XmlNode structBody in component.ChildNodes)
                        {
                            if (structBody.Name != Keys.CcdaXmlNodes.structuredBody)
                                continue;
                            foreach (XmlNode comp in structBody.ChildNodes)
                            {
                                if (comp.Name != Keys.CcdaXmlNodes.component)
                                    continue;
                                foreach (XmlNode section in comp.ChildNodes)
                                {
                                    if (section.Name != Keys.CcdaXmlNodes.section)
                                        continue;
                                    foreach (XmlNode title in section.ChildNodes)
                                    {
                                        if (title.Name != Keys.CcdaXmlNodes.title)
                                            continue;
                                        var tocVm = new CdaTocVm { Title = title.InnerText };
                                        toc.Add(tocVm);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex.Message, "CIR Error Messages");
            }
            return toc;
        }

        /// <summary>
        /// Gets the type of the style sheet.
        /// </summary>
        /// <param name="cdaDoc">The CDA_DOC.</param>
        /// <returns></returns>
        public string GetStyleSheetType(string cdaDoc)
        {
            var xmlDoc = new XmlDocument();
            // Parsing is outside the try, so malformed XML throws to the caller, which
            // GetPatientCdaDocs catches.
            xmlDoc.LoadXml(cdaDoc);
            try
            {
                // The root's schema location attribute is tested first, specific XSD keys before
                // substring checks. "c32_cda" must be tested before the generic "cda" check: a
                // value such as "c32_cda.xsd" gives CCD here but would also match the CCDA test
                // below.
                foreach (XmlNode node in xmlDoc.ChildNodes)
                {
                    if (node.Name != Keys.CcdaXmlNodes.ClinicalDocument)
                        continue;
                    if (node.Attributes == null) continue;
                    if (node.Attributes[Keys.FetchService.SchemaLocation] == null) continue;
                    var xsdValue = node.Attributes[Keys.FetchService.SchemaLocation].Value;
                    if (xsdValue.ToLower().Contains(Keys.FetchService.CCD_XSD))
                        return Keys.FetchService.CCD;
                    if (xsdValue.ToLower().Contains(Keys.FetchService.CDA_XSD))
                        return Keys.FetchService.CCDA;
                    if (xsdValue.ToLower().Contains(Keys.FetchService.CCR_XSD))
                        return Keys.FetchService.CCR;
                    if (xsdValue.ToLower().Contains("c32_cda") && xsdValue.ToLower().Contains(".xsd"))
                        return Keys.FetchService.CCD;
                    if (xsdValue.ToLower().Contains("cda") && xsdValue.ToLower().Contains(".xsd"))
                        return Keys.FetchService.CCDA;
                    if (xsdValue.ToLower().Contains("ccrv1") && xsdValue.ToLower().Contains(".xsd"))
                        return Keys.FetchService.CCR;
                }
            }
            catch (Exception ex)
            {
                Utility.ShowError("Error reading style sheet\n" + ex.Message, "CIR Error Messages");
            }
            // Used when the root has no schema location attribute or it matched nothing. The
            // document text is searched for stylesheet type names, then for the XSD keys in the
            // order CCR, CCD, CDA; "" means the type is unknown.
            if (cdaDoc.Contains(Keys.FetchService.XmlStyleSheet))
            {
                if (cdaDoc.ToLower().Contains(Keys.FetchService.CdaStyleSheetType))
                    return Keys.FetchService.CCDA;
                if (cdaDoc.ToLower().Contains(Keys.FetchService.CcdStyleSheetType))
                    return Keys.FetchService.CCD;
                if (cdaDoc.ToLower().Contains(Keys.FetchService.CcrStyleSheetType))
                    return Keys.FetchService.CCR;
            }
            if (cdaDoc.ToLower().Contains(Keys.FetchService.CCR_XSD))
                return Keys.FetchService.CCR;
            if (cdaDoc.ToLower().Contains(Keys.FetchService.CCD_XSD))
                return Keys.FetchService.CCD;
            return cdaDoc.ToLower().Contains(Keys.FetchService.CDA_XSD)
                       ? Keys.FetchService.CCDA
                       : "";
        }

        /// <summary>
        /// Determines whether [is file locked] [the specified file].
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>
        ///   <c>true</c> if [is file locked] [the specified file]; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool FileIsLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // Opening with FileShare.None succeeds only if no other handle is open;
                // FileMode.Open never creates the file.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Gets the last date.
        /// </summary>
        /// <param name="xmlContents">The XML contents.</param>
        /// <returns></returns>
        public string GetLastDate(string xmlContents)
        {
            XmlDocument xmlDocument = new XmlDocument();
            string date = "";
            // As in the other parsers, a load failure is outside the try and reaches the caller.
            xmlDocument.LoadXml(xmlContents);
            try
            {
                #region ClinicalDocument/effectiveTime
                // Selects the effectiveTime elements directly under the root that have attributes;
                // the loop returns on its first pass, so only the first one is used.
                var effectiveTimeNodes =
                    xmlDocument.ChildNodes.Cast<XmlNode>()
                        .Where(node => node.Name == Keys.CcdaXmlNodes.ClinicalDocument)
                        .SelectMany(node => node.ChildNodes.Cast<XmlNode>()
                                                .Where(node2 => node2.Name == Keys.CcdaXmlNodes.effectiveTime)
                                                .Where(node2 => node2.Attributes != null),
                                    (node, node2) => node2);
                foreach (var effectiveTimeNode in effectiveTimeNodes)
                {
                    // A missing "value" attribute throws here, and the catch shows the error and
                    // the method returns "".
                    if (effectiveTimeNode.Attributes != null)
                        date = effectiveTimeNode.Attributes["value"].Value;
                    // The date is reformatted as "MM/DD/YYYY". From 20200102 the 8-digit date
                    // gives "01/02/2020". The time branch below checks the original value, and
                    // the hour, minutes and seconds are taken from the original digits.
                    string rawDate = date;
                    if (date.Length > 7)
                    {
                        string Y = date.Substring(0, 4);
                        string M = date.Substring(4, 2);
                        string D = date.Substring(6, 2);
                        date = M + "/" + D + "/" + Y;
                    }
                    // For example, "20200102153045" has 14 characters and gives "01/02/2020
                    // 15:30:45"; 8 to 13 characters give the date alone.
                    if (rawDate.Length > 13)
                    {
                        string H = rawDate.Substring(8, 2);
                        string N = rawDate.Substring(10, 2);
                        string S = rawDate.Substring(12, 2);
                        date = date + " " + H + ":" + N + ":" + S;
                    }
                    return XmlSvc.FormatEffectiveTime(date);
                }
                #endregion
            }
            catch (Exception ex)
            {
                Utility.ShowError(ex.Message, "CIR Error Messages");
            }
            // Reached when the root has no effectiveTime with attributes, or after an error.
            return "";
        }
    }
}
