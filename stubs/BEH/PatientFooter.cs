// Stand-in for the shared BEH patient footer (GalvoZa.BEH.MDAO.FORMS.ctlALVOVIKPatientFooter): a
// line at the foot of a form naming the host's current patient, read from the PATIENT file
// through the data-access library (IHSCMDAOLib).
using System.Windows.Forms;
using IHSCMDAOLib;
using MSC.VC.Common;

namespace GalvoZa.BEH.MDAO.FORMS
{
    public class ctlALVOVIKPatientFooter : Label
    {
        public ctlALVOVIKPatientFooter(Form owner)
        {
            Dock = DockStyle.Bottom;
            BorderStyle = BorderStyle.Fixed3D;
            var patient = VCInit.VCPatient();
            Text = "Patient: " + patient.Name;
            IServer server = new ServerClass();
            var file = (MFile)server.CreateFileObject();
            file.File = "PATIENT";
            file.IEN = patient.Handle.ToString();
            file.set_Field("NAME", ".01");
            file.set_Field("SEX", ".02");
            file.set_Field("DOB", ".03");
            if (server.Connect() && file.OpenFile() && file.RecordCount == 1)
                Text = "Patient: " + file.get_Value("NAME") + "   Sex: " + file.get_Value("SEX") + "   DOB: "
                       + DateFunctions.FMDateStrToDate(file.get_Value("DOB")).ToShortDateString() + "   (" + patient.Handle + ")";
        }
    }
}
