/*
 * A section rule that compares how many records of one type CIR parsed from a document with the
 * number of entry nodes found in the source section. It fails whenever the two counts differ.
 */
using sydeLor.Model.Document;
using CDACommon.Document;
using CDACommon.Extensions;
using MSC.VC.Common.Extensions;
using MSC.VC.Common.Service.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace sydeLor.Service.Sanity
{
    public class AllEntriesParsedRule : SectionSanityCheckRule
    {
        private Func<CdaDocumentRecord, int> _getParsedRecordCount;
        private string _recordType;

        /// <summary>
        /// The delegate gives the parsed count for the document record; recordType is used only in
        /// the message.
        /// </summary>
        public AllEntriesParsedRule(Func<CdaDocumentRecord, int> getParsedRecordCount, string recordType)
        {
            _getParsedRecordCount = getParsedRecordCount;
            _recordType = recordType;
        }

        public override bool IsErrorState(CdaDocumentRecord cda, XmlNode section, List<XmlNode> entries, out string errorMessage)
        {
            int parsedCount = _getParsedRecordCount.Invoke(cda);

            // For example, 3 parsed records against 4 source entries gives "...found by CIR (3)
            // does not match ... (4)", unless CustomMessage replaces it.
            if (parsedCount != entries.Count)
            {
                errorMessage = CustomMessage ?? $"The number of {_recordType} records found by CIR ({parsedCount}) does not match the number of records in the source document ({entries.Count})";
                return true;
            }

            errorMessage = null;
            return false;
        }
    }
}
