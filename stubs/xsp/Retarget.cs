// Host fix tool: copies xsp4.exe and points its references to the five removed Mono.Security TLS types
// at the XspTlsTypes assembly (TlsTypes.cs). Usage: mono Retarget.exe <xsp4.exe in> <xsp4.exe out>
using System;
using System.Linq;
using Mono.Cecil;

class Retarget
{
	static readonly string[] Moved = {
		"Mono.Security.Protocol.Tls.SecurityProtocolType",
		"Mono.Security.Protocol.Tls.PrivateKeySelectionCallback",
		"Mono.Security.Protocol.Tls.CertificateValidationCallback",
		"Mono.Security.Protocol.Tls.SslStreamBase",
		"Mono.Security.Protocol.Tls.SslServerStream",
	};

	static int Main (string[] args)
	{
		var module = ModuleDefinition.ReadModule (args [0]);
		var target = new AssemblyNameReference ("XspTlsTypes", new Version (1, 0, 0, 0));
		module.AssemblyReferences.Add (target);
		int n = 0;
		foreach (var tr in module.GetTypeReferences ()) {
			if (Moved.Contains (tr.FullName) && tr.Scope.Name == "Mono.Security") {
				tr.Scope = target;
				n++;
			}
		}
		module.Write (args [1]);
		Console.WriteLine ("retargeted {0} type references into {1}", n, args [1]);
		return n == Moved.Length ? 0 : 1;
	}
}
