using System.Xml.Serialization;
using System;

namespace sydeLor.CDA
{
    [Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:hl7-org:v3")]
    public class HXIT_CE : CE
    {
        private IVL_TS validTimeField;

        /// <remarks/>
        public IVL_TS validTime
        {
            get
            {
                return this.validTimeField;
            }
            set
            {
                this.validTimeField = value;
            }
        }
    }
}
