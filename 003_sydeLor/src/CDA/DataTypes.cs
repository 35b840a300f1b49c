/*
 * The HL7 v3 data types the CDA classes here derive from: CE (coded with equivalents), CV (coded
 * value) and IVL_TS (interval of time stamps).
 */
using System;

namespace sydeLor.CDA
{
    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "urn:hl7-org:v3")]
    public class CE
    {
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "urn:hl7-org:v3")]
    public class CV : CE
    {
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "urn:hl7-org:v3")]
    public class IVL_TS
    {
    }
}
