using System.Windows.Forms;
using Xunit;
public class SmokeTest { [Fact] public void Opens() { using (var f = new bgoEyeExam.frmEyeExam()) { Assert.StartsWith("New", f.Text); } } }
