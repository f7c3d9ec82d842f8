using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SFD.SFDOnlineServices;

[System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.0.30319.34209")]
[Serializable]
[DesignerCategory("code")]
[XmlType(Namespace = SFDServices.ServiceNamespace)]
public partial class SFDGameServer
{
    public string GameName { get; set; }

    public string MapName { get; set; }

    public ushort Players { get; set; }

    public ushort MaxPlayers { get; set; }

    public int Bots { get; set; }

    public int GameMode { get; set; }

    public bool HasPassword { get; set; }

    public ushort Port { get; set; }

    public string AddressIPv4 { get; set; }
}
