/*
 * Picks the responsible-party text for a CdaDocumentRecord, blanking it when EqualsI says it
 * matches the Source so the same name is not shown twice; non-record values pass through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using sydeLor.Model.Document;
using MSC.VC.Common.Extensions;

namespace sydeLor.Views
{
    public class ResponsiblePartyDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cda = value as CdaDocumentRecord;
            if (cda == null)
                return value;
            if (cda.Source.EqualsI(cda.ResponsibleParty))
                return String.Empty;
            return cda.ResponsibleParty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; display text is never turned back into a record.
            throw new NotSupportedException();
        }
    }
}
