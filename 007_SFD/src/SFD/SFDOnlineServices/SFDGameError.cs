using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SFD.SFDOnlineServices;

[System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.0.30319.34209")]
[Serializable]
[DesignerCategory("code")]
[XmlType(Namespace = SFDServices.ServiceNamespace)]
public partial class SFDGameError
{
    public string GameVersion { get; set; }

    public string CurrentState { get; set; }

    public bool LoadActive { get; set; }

    public string LoadStateSection { get; set; }

    public string Arch { get; set; }

    public string ArchWOW { get; set; }

    public string ErrorSource { get; set; }

    public string ErrorMessage { get; set; }
}
