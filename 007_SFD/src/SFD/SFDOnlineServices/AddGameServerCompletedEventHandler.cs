using System.ComponentModel;
using System.Security.Permissions;

namespace SFD.SFDOnlineServices;

[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.34209")]
public delegate void AddGameServerCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
