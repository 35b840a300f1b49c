/*
 * Retrieves a patient's externally received clinical documents and turns each one into a grid
 * record, either through the fetch service found in the session or from local debug samples.
 * GetPatientCdaDocsAsync queues the work on a thread pool thread. The worker first hands
 * placeholder records to the caller through the given synchronization context, then fills those
 * same record objects in place, one image at a time, as each stream is fetched, cleaned, parsed
 * and classified. Problems with single documents are collected and shown in one error message
 * after the loop, and the finished handler is sent after the records. CleanXmlDocument,
 * GetDocumentType and GetCcdaVersion are shared by the live and debug paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using sydeLor.Model.Document;
using CDACommon.Document;
using CDACommon.Extensions;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using CDACommon.Debug;
using MSC.VC.Common.Service.Logging;
using CDACommon.Service.Message;
using CDACommon.VueCentric;

namespace sydeLor.Service
{
    public class XmlSvcExt
    {
        /// <summary>
        /// Entity forms of a non-breaking space; CleanXmlDocument swaps each one for a plain space
        /// before the text is parsed.
        /// </summary>
        private static readonly string[] encodedSpaces = new string[]
        {
            "&nbsp;",
            "&#xA0;"
        };

        /// <summary>
        /// Normalizes raw document text before parsing. Null or whitespace input gives an empty
        /// string. Any text before the first "&lt;?xml " header is dropped, so "abc&lt;?xml
        /// version=..." becomes "&lt;?xml version=...". The entity spaces are replaced, and the
        /// result is trimmed.
        /// </summary>
        public static string CleanXmlDocument(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return input?.Trim() ?? "";

            string xml = input;

            // There are situations where the concatenated document leads to
            // multiple "<?xml" headers.  This section will cut the xml down 
            // to start with the first "<?xml".
            //
            // Since the xml is also HTML encoded, it is ok to just cut the string
            //
            int start = xml.IndexOf("<?xml ");
            // The test is start > 0 rather than >= 0: a header at index 0 needs no cut, and -1
            // means there is no header, where Substring would throw.
            if (start > 0) xml = xml.Substring(start);

            // Each entity form is replaced through ReplaceI with a single space.
            foreach (string e in encodedSpaces) 
                xml = xml.ReplaceI(e, " ");

            return xml.Trim();
        }

        /// <summary>
        /// Reports whether the file can be opened for exclusive read/write access; with
        /// FileShare.None the open fails with IOException while another handle holds the file.
        /// FileNotFoundException derives from IOException, so a missing file also reports true.
        /// Other exceptions, such as access being denied, are not caught and reach the caller.
        /// </summary>
        public virtual bool FileIsLocked(System.IO.FileInfo file)
        {
            System.IO.FileStream stream = null;

            try
            {
                stream = file.Open(System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
            }
            catch(System.IO.IOException)
            {
                //the file is unavailable because it is:
                //still being written to or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally 
            { 
                // The probe stream is closed at once so that the check itself does not leave the
                // file locked.
                if (stream != null) stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Fetches one image of the current patient by its IEN as XML, then returns its bytes
        /// decoded as UTF-8 and trimmed. Returns "" when the fetch service cannot be found in the
        /// session or the fetch fails.
        /// </summary>
        public string GetCdaDocument(string imageIen)
        {
            //Set up return code and message variables
            object rtnErrInfo, cccdaXml;
            rtnErrInfo = null;
            cccdaXml = null;

            string cdaDoc = null;
            using (PerformanceTrack.Track())
            {
                ISI_Fetch_Service.ISI_Fetch fetchSvc = Context.Session.FindServiceByProgID("ISI_Fetch_Service.ISI_Fetch") as ISI_Fetch_Service.ISI_Fetch;

                if (fetchSvc == null)
                {
                    MessageService.WarnMessage("VI Fetch Service Unavailable", "CIR Tool Warning");
                    return "";
                }

                using (PerformanceTrack.Track().Comment("imageIen: " + imageIen))
                    cccdaXml = fetchSvc.GetImageStream(Context.Patient.Handle.ToString(), imageIen, "XML", out rtnErrInfo);

                // Displayed error message for database error VC-9757
                if (rtnErrInfo.ToString().Substring(0, 1) == "0")
                {
                    // The first character of the status string is the result code, and "0" means
                    // the fetch failed. The user is told, with the host time and the patient name.
                    string msgError = "Error retrieving CCDA image (" + Context.Session.HostDateTime.ToString() + ") for Patient (" + Context.Patient.Name + ").  Please contact your administrator.";
                    MessageService.ErrorMessage(msgError, "CIR Error Messages");
                    return "";
                }
            
                // First convert the bytes to a String
                cdaDoc = System.Text.Encoding.UTF8.GetString((byte[])cccdaXml);

                cdaDoc = cdaDoc.Trim();
            }
            
            return cdaDoc;
        }

        /// <summary>
        /// Classifies a parsed document as "CCDA" when IsCcda finds one of its two known root
        /// template ids, and as "Unsupported" otherwise; this method returns no other value.
        /// </summary>
        public string GetDocumentType(FlatXml xDoc)
        {
            string type;
            if (IsCcda(xDoc)) type = "CCDA";
            else type = "Unsupported";
            return type;
        }

        /// <summary>
        /// Returns at once; the load runs on a thread pool thread. Every callback goes through
        /// context.Send, so context must not be null. When debug is set, local sample documents are
        /// loaded in place of the fetch service.
        /// </summary>
        public void GetPatientCdaDocsAsync(Action<List<CdaDocumentRecord>> recordStubsGenerated, Action finishedHandler, SynchronizationContext context, bool debug = false)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(GetCdaDocsAsyncCallback, new CdaDocAsyncArgs(recordStubsGenerated, finishedHandler, context, debug));
        }

        /// <summary>
        /// Derives a version string from the root attributes of the document's top-level templateId
        /// elements. The result is "1.0", "1.1", "2.0", "2.1" or "Unrecognized".
        /// </summary>
        private string GetCcdaVersion(FlatXml xDoc)
        {
            string version = null;
            List<XmlNode> xmlTemplateIds = ((XmlNode)xDoc).SelectNodes("/ClinicalDocument/templateId").Cast<XmlNode>().ToList();
            // A templateId with this root gives "1.0" and outranks every other templateId in the
            // document.
            if (xmlTemplateIds.Any(x => x.Attributes["root"]?.Value == "2.16.840.1.113883.10.20.1"))
                version = "1.0";
            else
            {
                IEnumerable<XmlNode> v1Ids = xmlTemplateIds.Where(x => x.Attributes["root"]?.Value == "2.16.840.1.113883.10.20.22.1.1");
                IEnumerable<XmlNode> v1WithExtension = v1Ids.Where(x => x.Attributes["extension"] != null);
                // Only ids with the second root that carry an extension attribute can give a later
                // version. The first extension that matches one of the two known values picks
                // "2.1" or "2.0" and ends the loop; unknown extensions are skipped.
                if (v1WithExtension.Any())
                {
                    foreach (XmlNode item in v1WithExtension)
                    {
                        string extVersion = item.Attributes["extension"].Value;
                        if (extVersion == "2015-08-01") { version = "2.1"; break; }
                        else if (extVersion == "2014-06-09") { version = "2.0"; break; }
                    }
                }
                // A second-root id with no recognized extension falls back to "1.1". If neither
                // root is present, the whole source is logged and "Unrecognized" is returned.
                if (version == null && v1Ids.Any()) version = "1.1";
                else if (version == null)
                {
                    LogService.Debug("Unrecognized document version for document: " + xDoc.SourceXml, null);
                    version = "Unrecognized";
                }
            }
            return version;
        }

        /// <summary>
        /// Thread pool entry point; it unpacks the single state object into the worker's arguments.
        /// </summary>
        private void GetCdaDocsAsyncCallback(object param)
        {
            var args = (CdaDocAsyncArgs)param;
            InternalGetCdaDocsAsync(args.RecordStubsGenerated, args.FinishedHandler, args.Context, args.Debug);
        }

        /// <summary>
        /// Worker for the live load. First it checks the patient through the fetch service. Then it
        /// gets and filters the image list, sends one stub per image, and fills each stub from its
        /// fetched and parsed document.
        /// </summary>
        private void InternalGetCdaDocsAsync(Action<List<CdaDocumentRecord>> recordStubsGenerated, Action finishedHandler, SynchronizationContext context, bool debug)
        {
            List<CdaDocumentRecord> docs = new List<CdaDocumentRecord>();

            using (var th = PerformanceTrack.Track().Comment($"Retrieving debug documents: {debug}"))
            {
                // Set once the stubs have been sent, so that finally does not send them a second
                // time. If the load stops earlier, finally sends the current list, which may be
                // empty, so the caller still gets the stub callback before the finished callback.
                bool contextHasBeenUsed = false; // Keeps track of whether or not the synchronization context has been used yet.
                if (debug)
                {
                    // The debug loader sends its own callbacks. This return comes before the try
                    // block, so the finally below does not run for the debug path.
                    LoadCdaDocsAsyncDebug(recordStubsGenerated, finishedHandler, context);
                    return;
                }

                try
                {
                    ISI_Fetch_Service.ISI_Fetch fetchSvc = Context.Session.FindServiceByProgID("ISI_Fetch_Service.ISI_Fetch") as ISI_Fetch_Service.ISI_Fetch;

                    if (fetchSvc == null)
                    {
                        MessageService.ErrorMessage("VI Fetch Service Unavailable", "CIR Tool Warning");
                        return;
                    }

                    object rtnErrInfo;
                    using (PerformanceTrack.Track().Comment("Pulling patient documents from ISI fetch service"))
                        fetchSvc.GetPatientInfo(Context.Patient.Handle.ToString(CultureInfo.InvariantCulture), out rtnErrInfo);
                    // A status starting with "0" means the patient lookup failed; the text after
                    // the first two characters is shown as the reason. Because this return is
                    // inside try, finally still sends an empty stub list and the finished handler.
                    if (rtnErrInfo.ToString().Substring(0, 1) == "0")
                    {
                        MessageService.ErrorMessage("Error getting Patient Info: " + rtnErrInfo.ToString().Substring(2), "CIR Tool Error");
                        return;
                    }

                    object rtnErrInfo2;
                    object patientImageListRslt = null;
                    using (PerformanceTrack.Track().Comment("Getting PatientImageList from ISI fetch service"))
                    {
                        // The call returns a plain object; the next check decides whether it can
                        // be enumerated.
                        patientImageListRslt = fetchSvc.GetPatientImageList(Context.Patient.Handle.ToString(), "CCD-SUMMARY^CCD|110", out rtnErrInfo2);
                    }

                    // A result that cannot be enumerated, such as null, is treated as "no images".
                    // It is logged with the status, and the method returns.
                    if (!(patientImageListRslt is System.Collections.IEnumerable loopable))
                    {
                        LogService.Debug($"Exiting {nameof(InternalGetCdaDocsAsync)} early - Fetch Service returned no images ({nameof(fetchSvc)}.{nameof(fetchSvc.GetPatientImageList)} returned '{rtnErrInfo2}')");
                        return;
                    }

                    // Convert this back to a List of strings by getting only the okay images and skipping over any CCDA classified images.
                    List<string> validPatientImageListRslt = new List<string>();
                    foreach (var item in loopable)
                    {
                        if (item != null)
                        {
                            // Entries whose text contains "ImgDesc=CLIN" are left out and noted in
                            // both the log and the performance trace. Null items are dropped
                            // without a note.
                            if (item.ToString().Contains("ImgDesc=CLIN"))
                            {
                                string skipReason = $"Skipping patient document: matched internal CCDA type. {item}";
                                LogService.Debug(skipReason);
                                th.Comment(skipReason);
                            }
                            else validPatientImageListRslt.Add(item.ToString());
                        }
                    }

                    // Replace the old items with the newly filtered list.
                    patientImageListRslt = validPatientImageListRslt;

                    // The status of the list call is checked only after filtering. A null status
                    // or one starting with "0" is a failure. The message drops the two-character
                    // prefix; a status of two characters or fewer is shown whole.
                    string errCode = rtnErrInfo2?.ToString();
                    if (errCode is null || errCode.StartsWith("0"))
                    {
                        string errMsg = "Error retrieving patient image list. Status message: ";
                        // Check to make sure that the status message has at least two characters, otherwise just send the whole
                        // status message (as the prefix error code is trimmed off below).
                        if (errCode != null) errMsg += errCode.Length > 2 ? errCode.Substring(2) : errCode;

                        MessageService.ErrorMessage(errMsg);
                        return;
                    }

                    // Each entry holds '^'-separated fields in key=value form. The value of field
                    // 0 is the image IEN and the value of field 4 is the date.
                    IEnumerable<string> imageList = patientImageListRslt as IEnumerable<string>;
                    List<string> cdaDocErrors = new List<string>();
                    using (PerformanceTrack.Track().Comment("Looping through patientImageListRslt contents"))
                    {
                        // Give all records to the form right away so they can show them in the grid.
                        using (PerformanceTrack.Track().Comment("Generating stubs..."))
                        {
                            // One stub is made per image, in list order, so docs[i] matches
                            // element i of imageList in the second pass. Convert.ToDateTime parses
                            // with the current culture and throws on text it cannot read, which
                            // ends the whole load in the outer catch.
                            foreach (string str1 in imageList)
                            {
                                string[] array1 = str1.ToString().Split('^');
                                string[] array2 = array1[0].Split('=');
                                string str2 = array2[1];
                                string[] array5 = array1[4].Split('=');
                                string histdatetime = array5[1];

                                docs.Add(new CdaDocumentRecord() {Source = "Loading...", CreatedDate = Convert.ToDateTime(histdatetime) });
                            }
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
                            // Send blocks until the handler has run on the context's thread. The
                            // caller receives the same record objects that the loop below fills
                            // in.
                            context.Send(_ => recordStubsGenerated?.Invoke(docs), null);
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
                            contextHasBeenUsed = true;
                        }

                        // Second pass. A record that cannot be filled gets Source "Error",
                        // "Unsupported" or "Unrecognized", and the loop continues, so one bad
                        // image does not stop the others.
                        for (int i = 0; i < imageList.Count(); i++)
                        {
                            string str1 = imageList.ElementAt(i);
                            if (str1 is null) continue;
                            
                            string responsibleParty = "";
                            string responsiblePartyXmlCata = "";
                            string providerType = "Clinician";
                            string encounterDate = "";
                            string sourceCategory = "";

                            CdaDocumentRecord cur = docs[i];

                            string[] aryInfo = str1.ToString().Split('^');
                            string[] aryInfo1 = aryInfo[0].Split('=');
                            string fn_imageIen = aryInfo1[1];
                            string[] aryInfo4 = aryInfo[4].Split('=');
                            string histdatetime = aryInfo4[1];

                            // Field 6 must be longer than "FileExt=." (9 characters) to hold an
                            // extension; for example "FileExt=.XML" gives "XML". The comparisons
                            // below are case-sensitive.
                            if (aryInfo[6].Length <= "FileExt=.".Length)
                            {
                                string err = "Unexpected file extension data from Fetch Service: " + aryInfo[6];
                                cdaDocErrors.Add(err);
                                LogService.Debug(err + "\n\n" + str1);
                                cur.Source = "Error";
                                continue;
                            }

                            string fileExt = aryInfo[6].Substring("FileExt=.".Length);
                            // A PDF gets fixed external labels and no parsed document, and its
                            // stream is not fetched.
                            if (fileExt == "PDF")
                            {
                                cur.IEN = "N" + fn_imageIen;
                                cur.Class = "PDF";
                                cur.ImageIen = fn_imageIen;
                                cur.EncounterDate = encounterDate;
                                cur.ResponsibleParty = "External Responsible Party";
                                cur.ProviderType = providerType;
                                cur.CreatedDate = Convert.ToDateTime(histdatetime);
                                cur.Source = "External Organization";
                                cur.Select = false;
                                continue;
                            }
                            else if (fileExt != "XML")
                            {
                                LogService.Debug("File extension for image is not supported: " + fileExt + "\n\n" + str1);
                                cur.Source = "Unsupported";
                                continue;
                            }

                            //sequence part 4 GetImageStream
                            object rtnInfo = null;
                            object imageStreamRslt = null;

                            // Only XML images reach this point; the stream is requested with the
                            // same extension.
                            using (PerformanceTrack.Track().Comment("Fetching image stream with IEN '" + fn_imageIen + "' from ISI fetch service"))
                            {
                                imageStreamRslt = fetchSvc.GetImageStream(Context.Patient.Handle.ToString(), fn_imageIen, fileExt, out rtnInfo);
                            }

                            // Check the return value
                            if (rtnInfo.ToString().StartsWith("0"))
                            {
                                // The part of the status shown to the user is the second piece,
                                // split by MFunctions.U.
                                string err = $"Error retrieving CCDA image ({histdatetime}) for Patient (ID {Context.Patient.Handle}): {rtnInfo.ToString().Piece(MFunctions.U, 2)}";
                                cdaDocErrors.Add(err);
                                cur.Source = "Error";
                                continue;
                            }
                            // Added for traperror, VC-6664
                            string classification = "CCDA";
                            // The bytes are decoded as UTF-8 and cleaned. A document that begins
                            // directly with <ClinicalDocument gets an XML declaration put in
                            // front, so that it passes the header check below.
                            string cdaDoc = (Encoding.UTF8.GetString((byte[])imageStreamRslt)) ?? "";
                            cdaDoc = CleanXmlDocument(cdaDoc);
                            if (cdaDoc.StartsWith("<ClinicalDocument")) cdaDoc = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + cdaDoc;
                            // Anything that still does not start with "<?xml ", for example an
                            // empty stream, is logged with its content and marked "Error".
                            if (!cdaDoc.StartsWith("<?xml "))
                            {
                                LogService.Error("IEN " + fn_imageIen + " is not a valid XML document:\n\n" + cdaDoc, "Bad Format");
                                cdaDocErrors.Add("Not a valid XML document (IEN " + fn_imageIen + ", Date " + histdatetime + ").");
                                cur.Source = "Error";
                                continue;
                            }
                            FlatXml doc = null;
                            string ccdaVersion = string.Empty;
                            try
                            {
                                // An XmlException raised while building or reading the document is
                                // caught below as "Error". A failure during classification alone
                                // is caught by the inner handler and marked "Unrecognized".
                                doc = new FlatXml(cdaDoc);
                                try
                                {
                                    classification = GetDocumentType(doc);
                                }
                                catch (Exception e)
                                {
                                    string msg = "Unable to determine the Style Sheet Type for image (" + histdatetime + ") for Patient (" + Context.Patient.Name + ").\n  " + e.Message;
                                    cdaDocErrors.Add(msg);
                                    cur.Source = "Unrecognized";
                                    continue;
                                }
                                // The version is derived only for CCDA documents.
                                if (classification == "CCDA")
                                    ccdaVersion = GetCcdaVersion(doc);
                                else if (classification == "Unsupported")
                                {
                                    string err = "The document dated '" + histdatetime + "' is not in a supported format.";
                                    cdaDocErrors.Add(err);
                                    cur.Source = "Unsupported";
                                    continue;
                                }
                            }
                            catch (XmlException ex)
                            {
                                LogService.Error("Document " + fn_imageIen + " encountered an exception while loading:\n\n" + ex.Unroll() + "\n\n" + cdaDoc, "Exception");
                                cdaDocErrors.Add("Error reading xml document (IEN " + fn_imageIen + "): " + ex.Message);
                                cur.Source = "Error";
                                continue;
                            }

                            // The effective time is read for every parsed document, whatever its
                            // classification.
                            encounterDate = XmlSvc.GetEffectiveTime(doc);

                            if (classification == "CCDA")
                            {
                                responsibleParty = XmlSvc.GetResponsibleParty(doc);
                                sourceCategory = XmlSvc.GetDocumentSource(doc);
                                cur.TableOfContents = XmlSvc.GetTableOfContents(doc);
                            }
                            if (classification == "CCR") XmlSvc.GetGridElementsForCcr(cdaDoc, ref sourceCategory, out responsibleParty, ref responsiblePartyXmlCata);  //responsiblePartyXmlCata value is not used.
                            if (classification == "CCD") XmlSvc.GetGridElementsForCcd(cdaDoc, ref sourceCategory, out responsibleParty, ref responsiblePartyXmlCata); //responsiblePartyXmlCata value is not used.
                            // Fallback chain: a blank responsible party is taken from the assigned
                            // author, and a blank source takes the responsible party. So a
                            // document with no source still shows a name.
                            if (string.IsNullOrEmpty(responsibleParty))
                            {
                                responsibleParty = XmlSvc.GetAssignedAuthorResponsibleParty(doc);
                            }
                            if (string.IsNullOrEmpty(sourceCategory))
                            {
                                sourceCategory = responsibleParty;
                            }

                            // This is the object already handed to the caller, so these
                            // assignments fill in that grid row's data. CreatedDate is parsed
                            // again from the same date text used for the stub.
                            CdaDocumentRecord target = cur;
                            target.IEN = "N" + fn_imageIen;
                            target.Class = classification;
                            target.ImageIen = fn_imageIen;
                            target.EncounterDate = encounterDate;
                            target.ResponsibleParty = responsibleParty;
                            target.ProviderType = providerType;
                            target.CreatedDate = Convert.ToDateTime(histdatetime);
                            target.Source = sourceCategory;
                            target.Select = false;
                            target.xDoc = doc;
                            target.DocumentVersion = ccdaVersion;
                        }
                    }

                    // All document errors are joined into one message after the loop, rather than
                    // one dialog per document.
                    if (cdaDocErrors.Count > 0)
                        MessageService.ErrorMessage(string.Join("\n\n", cdaDocErrors.ToArray()) + "\n\nPlease contact your administrator.", "Error Messages");
                }
                catch (Exception exc)
                {
                    // Any other exception, including failures while splitting the list fields, is
                    // shown and ends the loop. Records not yet reached keep the Source
                    // "Loading...".
                    MessageService.ErrorMessage(exc);
                }
                finally
                {
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
                    // Both callbacks go through Send: the stubs only if they were not sent above,
                    // then the finished handler.
                    if (!contextHasBeenUsed) context.Send(_ => recordStubsGenerated?.Invoke(docs), null);
                    context.Send(_ => finishedHandler?.Invoke(), null);
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
                }
            }
        }

        /// <summary>
        /// True when the root ClinicalDocument has a templateId with either known root. These are
        /// the same two roots GetCcdaVersion looks for.
        /// </summary>
        private bool IsCcda(FlatXml doc)
        {
            XmlNode n = ((XmlNode)doc).SelectSingleNode("/ClinicalDocument[templateId/@root='2.16.840.1.113883.10.20.22.1.1']");
            if (n != null) return true;
            n = ((XmlNode)doc).SelectSingleNode("/ClinicalDocument[templateId/@root='2.16.840.1.113883.10.20.1']");
            return n != null;
        }

        /// <summary>
        /// Builds records from the DocumentDebug samples with their list index as IEN. It cleans
        /// and classifies them the same way as the live path, but fetches nothing and uses the
        /// current time as CreatedDate.
        /// </summary>
        private void LoadCdaDocsAsyncDebug(Action<List<CdaDocumentRecord>> recordStubsGenerated, Action finishedHandler, SynchronizationContext context)
        {
            List<CdaDocumentRecord> docs = new List<CdaDocumentRecord>();
            List<string> cdaDocErrors = new List<string>();
            List<DebugDocument> debugDocs = DocumentDebug.GetDebugDocuments();

            for (int i = 0; i < debugDocs.Count; i++)
            {
                DebugDocument item = debugDocs[i];
                docs.Add(new CdaDocumentRecord()
                {
                    IEN = "N" + i,
                    Source = debugDocs[i].FileName
                });
            }
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
            // Stubs are sent before any parsing, so the grid shows file names while the samples
            // load.
            context.Send(_ => recordStubsGenerated?.Invoke(docs), null);
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void

            for (int i = 0; i < debugDocs.Count; i++)
            {
                try
                {
                    string cdaDoc = debugDocs[i].Content;
                    cdaDoc = CleanXmlDocument(cdaDoc);
                    if (cdaDoc.StartsWith("<ClinicalDocument")) cdaDoc = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + cdaDoc;
                    if (!cdaDoc.StartsWith("<?xml "))
                    {
                        cdaDocErrors.Add("Not a valid XML document (" + debugDocs[i].FileName + ").");
                        MSC.VC.Common.Service.Logging.LogService.Error("File (" + debugDocs[i].FileName + ") is not a valid XML document:\n\n" + cdaDoc, "Bad Format");
                        docs[i].Source = "Error";

                        continue;
                    }
                    FlatXml doc = new FlatXml(cdaDoc);
                    string classification = GetDocumentType(doc);
                    // An unsupported sample is reported, but its record keeps only the stub's IEN
                    // and file name.
                    if (classification == "Unsupported")
                    {
                        string err = "The document is not in a supported format - " + debugDocs[i].FileName;
                        cdaDocErrors.Add(err);
                        
                        continue;
                    }
                    string ccdaVersion = GetCcdaVersion(doc);
                    string responsibleParty = "";
                    string sourceCategory = "";
                    string providerType = "Clinician";
                    string responsiblePartyXmlCata = "";
                    string encounterDate = "";

                    #region Parse Header Fields
                    encounterDate = XmlSvc.GetEffectiveTime(doc);

                    if (classification == "CCDA")
                    {
                        responsibleParty = XmlSvc.GetResponsibleParty(doc);
                        sourceCategory = XmlSvc.GetDocumentSource(doc);
                    }
                    if (classification == "CCR") XmlSvc.GetGridElementsForCcr(cdaDoc, ref sourceCategory, out responsibleParty, ref responsiblePartyXmlCata);  //responsiblePartyXmlCata value is not used.
                    if (classification == "CCD") XmlSvc.GetGridElementsForCcd(cdaDoc, ref sourceCategory, out responsibleParty, ref responsiblePartyXmlCata); //responsiblePartyXmlCata value is not used.
                    if (classification == "PDF")
                    {
                        sourceCategory = "External Organization";
                        responsibleParty = "External Responsible Party";
                    }
                    if (responsibleParty.Length == 0)
                    {
                        responsibleParty = XmlSvc.GetAssignedAuthorResponsibleParty(doc);
                    }
                    if (sourceCategory.Length == 0)
                    {
                        sourceCategory = responsibleParty;
                    }
                    // Source is not set here, so a sample that loads keeps its file name from the
                    // stub as Source.
                    CdaDocumentRecord target = docs[i];
                    target.IEN = "N" + i.ToString();
                    target.Class = classification;
                    target.ImageIen = i.ToString();
                    target.EncounterDate = encounterDate;
                    target.ResponsibleParty = responsibleParty;
                    target.ProviderType = providerType;
                    target.CreatedDate = DateTime.Now;
                    target.Select = false;
                    target.xDoc = doc;
                    target.DocumentVersion = ccdaVersion;
                    if (target.Class == "CCDA")
                        target.TableOfContents = XmlSvc.GetTableOfContents(doc);

                    #endregion Parse Header Fields
                }
                catch (Exception ex)
                {
                    // Any exception for one sample marks it "Load Error", records the message, and
                    // moves on to the next sample.
                    docs[i].Source = "Load Error";
                    cdaDocErrors.Add("Error loading document at " + debugDocs[i].FileName + ": " + ex.Message);
                }
            }

            if (cdaDocErrors.Count > 0)
                MessageService.ErrorMessage(string.Join("\n\n", cdaDocErrors.ToArray()) + "\n\nPlease contact your administrator.", "Error Messages");
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
            context.Send(_ => finishedHandler?.Invoke(), null);
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
        }

        /// <summary>
        /// Carries the four arguments through the single state object that
        /// ThreadPool.QueueUserWorkItem passes to its callback.
        /// </summary>
        private class CdaDocAsyncArgs
        {
            public Action<List<CdaDocumentRecord>> RecordStubsGenerated;
            public Action FinishedHandler;
            public SynchronizationContext Context;
            public bool Debug;

            public CdaDocAsyncArgs(Action<List<CdaDocumentRecord>> recordStubsGenerated, Action finishedHandler, SynchronizationContext context, bool debug)
            {
                RecordStubsGenerated = recordStubsGenerated;
                FinishedHandler = finishedHandler;
                Context = context;
                Debug = debug;
            }
        }
    }
}
