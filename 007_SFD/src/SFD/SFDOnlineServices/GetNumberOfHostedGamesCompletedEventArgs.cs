using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SFD.SFDOnlineServices;

[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.34209")]
[DebuggerStepThrough]
[DesignerCategory("code")]
public partial class GetNumberOfHostedGamesCompletedEventArgs : AsyncCompletedEventArgs
{
    internal GetNumberOfHostedGamesCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
    }
}
